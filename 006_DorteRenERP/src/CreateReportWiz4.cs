/*
 * Edits the record filter of the first report, or switches that report to hand-written SQL.
 * UpdateForm copies Where and NoDAL into the text box and check box, and UpdateObject writes them
 * back. EnableButtons keeps the controls in step after every change. Outside SQL mode the text box
 * is disabled, so the filter changes only through the query dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for CreateReportWiz4.
	/// </summary>
	public class CreateReportWiz4 : DorteRen.ERP.CreateReportForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.TextBox txtWhere;
		private System.Windows.Forms.CheckBox chkSQL;
		private System.Windows.Forms.Button btnBuildSQL;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public CreateReportWiz4()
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReportWiz4));
			this.txtWhere = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnAdd = new System.Windows.Forms.Button();
			this.chkSQL = new System.Windows.Forms.CheckBox();
			this.btnBuildSQL = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Back
			// 
			resources.ApplyResources(this.Back, "Back");
			// 
			// Next
			// 
			resources.ApplyResources(this.Next, "Next");
			// 
			// Cancel
			// 
			resources.ApplyResources(this.Cancel, "Cancel");
			// 
			// txtWhere
			// 
			resources.ApplyResources(this.txtWhere, "txtWhere");
			this.txtWhere.Name = "txtWhere";
			this.txtWhere.TextChanged += new System.EventHandler(this.txtWhere_TextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnAdd
			// 
			resources.ApplyResources(this.btnAdd, "btnAdd");
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// chkSQL
			// 
			resources.ApplyResources(this.chkSQL, "chkSQL");
			this.chkSQL.Name = "chkSQL";
			this.chkSQL.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// btnBuildSQL
			// 
			resources.ApplyResources(this.btnBuildSQL, "btnBuildSQL");
			this.btnBuildSQL.Name = "btnBuildSQL";
			this.btnBuildSQL.Click += new System.EventHandler(this.btnBuildSQL_Click);
			// 
			// CreateReportWiz4
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnBuildSQL);
			this.Controls.Add(this.chkSQL);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtWhere);
			this.Name = "CreateReportWiz4";
			this.Controls.SetChildIndex(this.txtWhere, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.btnAdd, 0);
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.chkSQL, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.Controls.SetChildIndex(this.btnBuildSQL, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		protected override void GoToNext()
		{
			CreateReportForm frm = null;
			if (chkSQL.Checked)
				frm = new CreateReportWiz4a();
			else
				frm = new CreateReportWiz5();

			// Tell the next form to load the object
			frm.UpdateForm();

			// Make sure the next form starts in the same place
			// as this one
			SetPosition(this, frm);
			base.GoToNext();
			// The next step is modal. If the user goes back from it, this form moves to where that
			// step was and shows again, and the step is closed either way.
			frm.ShowDialog(Owner);
			if (frm.GoneBack)
			{
				SetPosition(frm, this);
				Show();
			}
			frm.Close();
			frm.Dispose();
		}

		public override void UpdateForm()
		{
			txtWhere.Text = Report[0].Where;
			chkSQL.Checked = Report[0].NoDAL;
			// Once the report is SQL the box is disabled, so it cannot be switched back.
			if (chkSQL.Checked)
				chkSQL.Enabled = false;

			EnableButtons();
		}

		protected override void UpdateObject()
		{
			Report[0].Where = txtWhere.Text;
			Report[0].NoDAL = chkSQL.Checked;
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			DorteRen.Database.WhereClause where = new DorteRen.Database.WhereClause(txtWhere.Text);

			QueryForm.QueryString = where.BuildClause();
			QueryForm.ShowDialog();

			// A cancelled dialog leaves the text unchanged; otherwise the returned string is
			// parsed and stored as BuildLDClause renders it.
			if (!QueryForm.Cancelled)
			{
				// Get the new query string and build the clause from it
				where = new DorteRen.Database.WhereClause(QueryForm.QueryString);
				txtWhere.Text = where.BuildLDClause();
			}
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableButtons();
		}

		private void EnableButtons()
		{
			// Generation is offered only in SQL mode, and only while the text does not start with
			// SELECT in any letter case: "select a from b" turns it off, while " SELECT" with a
			// leading space does not.
			btnBuildSQL.Enabled = (chkSQL.Checked && (!txtWhere.Text.ToUpper().StartsWith("SELECT")));
			txtWhere.Enabled = chkSQL.Checked;
		}

		private void btnBuildSQL_Click(object sender, System.EventArgs e)
		{
			txtWhere.Text = AttrForm.List.Cache.BuildSQL(Report[0].FieldAsString, txtWhere.Text, Report[0].Sort);
		}

		private void txtWhere_TextChanged(object sender, System.EventArgs e)
		{
			EnableButtons();		
		}
	}
}
