using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class AddItem : DorteRen.WinConsole.OKCancelForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtItem;

		public string Item
		{
			get
			{
				return txtItem.Text;
			}
		}
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public AddItem()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddItem));
			this.label1 = new System.Windows.Forms.Label();
			this.txtItem = new System.Windows.Forms.TextBox();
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
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// txtItem
			// 
			resources.ApplyResources(this.txtItem, "txtItem");
			this.txtItem.Name = "txtItem";
			// 
			// AddItem
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.txtItem);
			this.Controls.Add(this.label1);
			this.Name = "AddItem";
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.txtItem, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
