/*
 * A dialog that picks a report field by section, row and column. The caller fills the sections
 * with SetSections, sets ParentFrm, and caps the column with Columns. Choosing a section asks
 * ParentFrm for that section's rows. After the dialog returns OK, the caller reads Field as one
 * delimited string.
 */
namespace DorteRen.ERP
{
	using System;
	using System.Windows.Forms;
	using DorteRen.Database;
	using SolneNix.QuabeRex;

	/// <summary>
	/// Summary description for SelectFieldForm.
	/// </summary>
	public class SelectFieldForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.NumericUpDown numField1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbRow1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbSec1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private CreateReport2Query m_Frm = null;

		public int Columns
		{
			set
			{
				// Only the upper bound is set here; the designer fixes the minimum and the
				// starting value at 1.
				numField1.Maximum = value;
			}
		}
		public string Field
		{
			get
			{
				// The column is truncated to an int; for example, section "Totals", row "Net" and
				// column 3 give "::Totals::Net::3::".
				return "::"+cbSec1.Text+"::" + cbRow1.Text + "::"+((int)numField1.Value).ToString()+"::";
			}
		}
		public CreateReport2Query ParentFrm
		{
			set
			{
				m_Frm = value;
			}
			get
			{
				return m_Frm;
			}
		}

		public void SetSections(string[] secs)
		{
			// Clears first, so each call replaces the list; a null array leaves it empty.
			cbSec1.Items.Clear();
			if(secs != null)
			{
				for(int i=0;i<secs.Length;i++)
					cbSec1.Items.Add(secs[i]);
			}
		}

		public SelectFieldForm()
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
				if(components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectFieldForm));
			this.numField1 = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cbRow1 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbSec1 = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numField1)).BeginInit();
			this.SuspendLayout();
			// 
			// numField1
			// 
			resources.ApplyResources(this.numField1, "numField1");
			this.numField1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numField1.Name = "numField1";
			this.numField1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numField1.ValueChanged += new System.EventHandler(this.numField1_ValueChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// cbRow1
			// 
			this.cbRow1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbRow1, "cbRow1");
			this.cbRow1.Name = "cbRow1";
			this.cbRow1.SelectedIndexChanged += new System.EventHandler(this.cbRow1_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbSec1
			// 
			this.cbSec1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbSec1, "cbSec1");
			this.cbSec1.Name = "cbSec1";
			this.cbSec1.SelectedIndexChanged += new System.EventHandler(this.cbSec1_SelectedIndexChanged);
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
			// SelectFieldForm
			// 
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.numField1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cbRow1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbSec1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SelectFieldForm";
			((System.ComponentModel.ISupportInitialize)(this.numField1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			// Hide keeps the form alive, so the caller can still read Field after ShowDialog
			// returns.
			Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Hide();
		}

		private void cbSec1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// ParentFrm must be set by now; the row list is rebuilt, so any earlier row choice is
			// dropped and OK is disabled until a new row is picked.
			string[] rows  = ParentFrm.GetRowsForSection(cbSec1.Text);
			cbRow1.Items.Clear();
			if(rows != null)
			{
				for(int i=0;i<rows.Length;i++)
					cbRow1.Items.Add(rows[i]);
			}
			EnableItems();
		}

		private void cbRow1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void numField1_ValueChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}
		private void EnableItems()
		{
			// The designer's minimum of 1 keeps the column check true, so in practice the section
			// and row decide.
			btnOK.Enabled = (cbSec1.Text.Length>0 && cbRow1.Text.Length>0 && numField1.Value > 0);
		}
	}
}
