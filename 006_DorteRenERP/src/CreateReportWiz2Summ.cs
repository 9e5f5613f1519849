/*
 * Summary-report page of the wizard. It lists one row per sub-report, each held in a
 * SummaryListViewItem, and opens CreateReportWiz3Summ as a modal dialog to create or edit a
 * sub-report. UpdateForm loads the rows from the shared Report collection, and UpdateObject writes
 * them back in list order. GoToNext serializes the collection and saves it in place of any stored
 * report with the same product, subgroup and name. EnableButtons ties Edit and Delete to a
 * selected row and Finish to a non-empty list.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using SolneNix.Utility;

using DorteRen;
using DorteRen.Utility;

namespace DorteRen.ERP
{
	public class CreateReportWiz2Summ : CreateReportForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView lvItems;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnDel;
		private System.ComponentModel.IContainer components = null;

		public CreateReportWiz2Summ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// This is the last page, so the forward button reads Finish.
			Next.Text = DorteRen.ERP.Properties.Resources.Finish;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReportWiz2Summ));
			this.label1 = new System.Windows.Forms.Label();
			this.lvItems = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnDel = new System.Windows.Forms.Button();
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
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// lvItems
			// 
			this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			resources.ApplyResources(this.lvItems, "lvItems");
			this.lvItems.Name = "lvItems";
			this.lvItems.UseCompatibleStateImageBehavior = false;
			this.lvItems.View = System.Windows.Forms.View.Details;
			this.lvItems.SelectedIndexChanged += new System.EventHandler(this.lvItems_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// btnAdd
			// 
			resources.ApplyResources(this.btnAdd, "btnAdd");
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			resources.ApplyResources(this.btnEdit, "btnEdit");
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnDel
			// 
			resources.ApplyResources(this.btnDel, "btnDel");
			this.btnDel.Name = "btnDel";
			this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
			// 
			// CreateReportWiz2Summ
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnDel);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lvItems);
			this.Controls.Add(this.label1);
			this.Name = "CreateReportWiz2Summ";
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.lvItems, 0);
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.btnAdd, 0);
			this.Controls.SetChildIndex(this.btnEdit, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.Controls.SetChildIndex(this.btnDel, 0);
			this.ResumeLayout(false);
            
		}
		#endregion

		/// <summary>
		/// Edit and Delete need a selected row, and Finish needs at least one sub-report in the
		/// list.
		/// </summary>
		void EnableButtons ()
		{
			btnDel.Enabled = btnEdit.Enabled = (lvItems.SelectedItems.Count > 0);
			Next.Enabled = (lvItems.Items.Count > 0);
		}

		private void lvItems_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableButtons();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			CreateReportWiz3Summ form	= new CreateReportWiz3Summ();
			if ( form.ShowDialog ( ) == DialogResult.OK )
				lvItems.Items.Add ( new SummaryListViewItem ( form.Report ) );
			// The dialog is closed here because its Next button only hides it, so ShowDialog
			// returns with the form still alive.
			form.Close ( );
			form.Dispose ( );
			form					= null;
			EnableButtons();
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			CreateReportWiz3Summ form	= new CreateReportWiz3Summ();
			// Edit is only enabled while a row is selected, so index 0 exists here.
			SummaryListViewItem item	= (SummaryListViewItem) lvItems.SelectedItems[0];
			form.Report					= item.Report;
			if ( form.ShowDialog ( ) == DialogResult.OK )
				item.Report				= form.Report;
			form.Close ( );
			form.Dispose ( );
			form						= null;
			EnableButtons();
		}

		private void btnDel_Click(object sender, System.EventArgs e)
		{
			while ( lvItems.SelectedItems.Count > 0 )
				lvItems.Items.Remove ( lvItems.SelectedItems[0] );
			EnableButtons();
		}

		public override void UpdateForm()
		{
			for ( int i = 0; i < Report.Count; i++ )
				lvItems.Items.Add (new SummaryListViewItem(Report[i]));
		}

		protected override void UpdateObject()
		{
			// The run file is read before Clear so it carries over to whichever sub-report ends up
			// first; a null or empty value falls back to the default summary page.
			string url		= Report[0].ReportRunFile;
			if ( url == null || url.Length == 0 )
				url			= "MP_SummaryReport.aspx?cr=[ID]";
			Report.Clear();
			for ( int i = 0; i < lvItems.Items.Count; i++ )
				Report.Add ( ((SummaryListViewItem) lvItems.Items[i]).Report);
			// Only the first entry carries the summary type and the run file.
			Report[0].Type	= SolneNix.Utility.Report.TYPE.SUMMARY;
			Report[0].ReportRunFile	= url;
		}

		protected override void GoToNext()
		{
			Report.URL				= "MP_SummaryFrame.aspx?cr=[ID]";
			string	rep				= Report.GetReport();

			// Deleting first makes the save replace a stored report with the same product,
			// subgroup and name; in one transaction, so a failed save keeps the stored report.
			Database.BeginTransaction ();
			Database.DeleteReport ( Report.Product, Report.SubGroup, Report.Name );
			// On failure the message includes Database.LastError and the page stays open; only a
			// successful save calls base.GoToNext.
			if ( !Database.AddReport ( Report.Product, Report.SubGroup, Report.Name, 
				Report.Description, "MP_SummaryFrame.aspx?cr=[ID]", "", "SUMMARY", rep, true ))
			{
				string error = Database.LastError;
				Database.RollBackTransaction ();
				MessageBox.Show ( DorteRen.ERP.Properties.Resources.Could_not_save_report_Error + error, DorteRen.ERP.Properties.Resources.Error );
			}
			else
			{
				Database.CommitTransaction ();
				base.GoToNext ();
			}
		}
	}
}
