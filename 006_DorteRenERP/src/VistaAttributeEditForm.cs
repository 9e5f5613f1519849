/*
 * Dialog for one UpgradeFields record. Item's setter copies a record into a text box and three
 * number boxes, and its getter builds a new record from them. OK and Cancel set Cancelled and hide
 * the form without closing it, so the caller can read Cancelled and then Item after the dialog
 * returns.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	public class VistaAttributeEditForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown numQuantity;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numCost;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown numSize;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		
		private bool m_bCancel = false;

		public bool Cancelled
		{
			get { return m_bCancel; }
		}

		/// <summary>
		/// The getter returns a new object on each call; the decimals fit in int because no maximum
		/// exceeds one billion. In the setter a field of -1 or less leaves its control unchanged,
		/// which starts at 1; any other value must lie between 1 and the control's maximum, or the
		/// NumericUpDown throws.
		/// </summary>
		public UpgradeFields Item
		{
			get
			{
				UpgradeFields item = new UpgradeFields();
				item.Attribute = textBox1.Text;
				item.Cost = (int)numCost.Value;
				item.Unit = (int)numSize.Value;
				item.Base = (int)numQuantity.Value;
				return item;
			}
			set
			{
				if (value != null)
				{
					textBox1.Text = value.Attribute;
					if (value.Base > -1)
						numQuantity.Value = (decimal)value.Base;
					if (value.Unit > -1)
						numSize.Value = (decimal)value.Unit;
					if (value.Cost > -1)
						numCost.Value = (decimal)value.Cost;
				}
			}
		}

		public VistaAttributeEditForm()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VistaAttributeEditForm));
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.numQuantity = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.numCost = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.numSize = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numQuantity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numCost)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numSize)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// numQuantity
			// 
			resources.ApplyResources(this.numQuantity, "numQuantity");
			this.numQuantity.Maximum = new System.Decimal(new int[] {
																		1000000000,
																		0,
																		0,
																		0});
			this.numQuantity.Minimum = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			this.numQuantity.Name = "numQuantity";
			this.numQuantity.Value = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// numCost
			// 
			resources.ApplyResources(this.numCost, "numCost");
			this.numCost.Maximum = new System.Decimal(new int[] {
																	1000000,
																	0,
																	0,
																	0});
			this.numCost.Minimum = new System.Decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.numCost.Name = "numCost";
			this.numCost.Value = new System.Decimal(new int[] {
																  1,
																  0,
																  0,
																  0});
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// numSize
			// 
			resources.ApplyResources(this.numSize, "numSize");
			this.numSize.Maximum = new System.Decimal(new int[] {
																	1000000000,
																	0,
																	0,
																	0});
			this.numSize.Minimum = new System.Decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.numSize.Name = "numSize";
			this.numSize.Value = new System.Decimal(new int[] {
																  1,
																  0,
																  0,
																  0});
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// VistaAttributeEditForm
			// 
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.numSize);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.numCost);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.numQuantity);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label1);
			this.Name = "VistaAttributeEditForm";
			((System.ComponentModel.ISupportInitialize)(this.numQuantity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numCost)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			m_bCancel = false;
			this.Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			m_bCancel = true;
			this.Hide();
		}
	}
}
