/*
 * A confirmation dialog for overwriting that adds an Always button to the OK and Cancel buttons of
 * its base form. Callers set the wording through Message, show the form, then read Always, which
 * is true only when the Always button was the last one pressed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.Utility;

using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for OverwriteForm.
	/// </summary>
	public class OverwriteForm : OKCancelForm
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnAlways;
		private System.Windows.Forms.Label lblMessage;
		private System.ComponentModel.IContainer components = null;

		public bool Always
		{
			get {return m_Always;}
		}

		public System.Windows.Forms.Label Message
		{
			get { return lblMessage; }
		}

		bool m_Always = false;

		public OverwriteForm() : base()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverwriteForm));
			this.label2 = new System.Windows.Forms.Label();
			this.btnAlways = new System.Windows.Forms.Button();
			this.lblMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// btnAlways
			// 
			resources.ApplyResources(this.btnAlways, "btnAlways");
			this.btnAlways.Name = "btnAlways";
			this.btnAlways.Click += new System.EventHandler(this.btnAlways_Click);
			// 
			// lblMessage
			// 
			resources.ApplyResources(this.lblMessage, "lblMessage");
			this.lblMessage.Name = "lblMessage";
			// 
			// OverwriteForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.btnAlways);
			this.Controls.Add(this.label2);
			this.Name = "OverwriteForm";
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnAlways, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.lblMessage, 0);
			this.ResumeLayout(false);

		}

		private void btnAlways_Click(object sender, System.EventArgs e)
		{
			m_Always = true;
			// Hides the form rather than closing it, so the caller can still read Always and
			// Message afterwards.
			Hide();
		}

		protected override void btnOK_Click(object sender, System.EventArgs e)
		{
			// OK clears the flag, so a dialog that ends with OK never reports Always.
			m_Always = false;
			base.btnOK_Click (sender, e);
		}

	}
}
