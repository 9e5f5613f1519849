/*
 * Lets the user pick the fields the report is sorted on, using the first detail section instead of
 * the report itself when the type is DETAIL. Sorted fields show YES in the second column and are
 * kept as a run from the top of the list. The button marks everything down to the selected row, or
 * clears everything from it downwards, depending on whether its caption is SORT or UNSORT.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for CreateReportWiz5.
	/// </summary>
	public class CreateReportWiz5 : DorteRen.ERP.CreateReportForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView lvObjects;
		private System.Windows.Forms.Button btnSort;

        /// <summary>
        /// The button's caption is compared with these strings to choose its action, so that
        /// caption must only ever be set from them.
        /// </summary>
        string SORT = DorteRen.ERP.Properties.Resources.Sort; 
        string UNSORT = DorteRen.ERP.Properties.Resources.Unsort; 
		string YES = DorteRen.ERP.Properties.Resources.Yes; 
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public CreateReportWiz5()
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReportWiz5));
			this.lvObjects = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.btnSort = new System.Windows.Forms.Button();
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
			// lvObjects
			// 
			this.lvObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.lvObjects.FullRowSelect = true;
			this.lvObjects.HideSelection = false;
			resources.ApplyResources(this.lvObjects, "lvObjects");
			this.lvObjects.MultiSelect = false;
			this.lvObjects.Name = "lvObjects";
			this.lvObjects.UseCompatibleStateImageBehavior = false;
			this.lvObjects.View = System.Windows.Forms.View.Details;
			this.lvObjects.SelectedIndexChanged += new System.EventHandler(this.lvObjects_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnSort
			// 
			resources.ApplyResources(this.btnSort, "btnSort");
			this.btnSort.Name = "btnSort";
			this.btnSort.Click += new System.EventHandler(this.btnSort_Click);
			// 
			// CreateReportWiz5
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnSort);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lvObjects);
			this.Name = "CreateReportWiz5";
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.lvObjects, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.Controls.SetChildIndex(this.btnSort, 0);
			this.ResumeLayout(false);
		}
		#endregion

		protected override void GoToNext()
		{
			CreateReportForm frm = new CreateReportWiz6();

			// Tell the next form to load the object
			frm.UpdateForm();

			// Make sure the next form starts in the same place
			// as this one
			SetPosition(this, frm);
			base.GoToNext();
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
			string[] elems = Report[0].Sort;
			SolneNix.Utility.FieldElement[] fElems = Report[0].Field;

			if (Report[0].Type == SolneNix.Utility.Report.TYPE.DETAIL) 
			{
				elems = Report[0].Detail[0].Sort;
				fElems = Report[0].Detail[0].Field;
			}

			// Update the list box
			if (fElems!=null)
			{
				for (int i=0; i<fElems.Length; i++)
					lvObjects.Items.Add(fElems[i].Value);

				if (elems != null)
				{		
					// Saved sort fields are matched by position, not by name: a report with two
					// sort fields marks the first two rows.
					for (int i=0; i<elems.Length; i++)
					{
						if (i < fElems.Length)
						{
							lvObjects.Items[i].SubItems.Add(YES);
						}
					}
				}
			}

			EnableSort();
		}

		protected override void UpdateObject()
		{
			bool someSort = false;

			if (Report[0].Type == SolneNix.Utility.Report.TYPE.DETAIL)
				Report[0].Detail[0].Sort = null;
			else
				Report[0].Sort = null;

			// Scanning stops at the first row without YES. With rows A and B marked, C unmarked
			// and D marked, only A and B are saved.
			for (int i=0; i<lvObjects.Items.Count; i++)
			{
				if (lvObjects.Items[i].SubItems.Count == 2) 
				{
					if (lvObjects.Items[i].SubItems[1].Text == YES) 
					{
						if (Report[0].Type == SolneNix.Utility.Report.TYPE.DETAIL)
							Report[0].Detail[0].Add("SORT", lvObjects.Items[i].Text);
						else
							Report[0].Add("SORT", lvObjects.Items[i].Text);

						someSort = true;
					} 
					else
						break;
				}
				else
					break;
			}
			// ShowComputer becomes DISABLED when nothing is sorted or the report is DETAIL, and is
			// cleared otherwise.
			if ((!someSort)||(Report[0].Type == SolneNix.Utility.Report.TYPE.DETAIL))
				Report[0].ShowComputer = "DISABLED";
			else
				Report[0].ShowComputer = "";
		}

		private void btnSort_Click(object sender, System.EventArgs e)
		{
			if (lvObjects.SelectedItems.Count > 0) 
			{
				string s = YES;
				if (btnSort.Text == UNSORT) s = "";

				// With four rows, sorting at row 2 marks rows 0 to 2, and unsorting at row 1
				// afterwards leaves only row 0 marked.
				if (btnSort.Text == SORT) 
				{
					for (int i=0; i<=lvObjects.SelectedItems[0].Index; i++)
					{
						if (lvObjects.Items[i].SubItems.Count < 2)
							lvObjects.Items[i].SubItems.Add(s);
						else
							lvObjects.Items[i].SubItems[1].Text = s;
					}
					btnSort.Text = UNSORT;
				} 
				else if (btnSort.Text == UNSORT) 
				{
					for (int i=lvObjects.SelectedItems[0].Index; i<lvObjects.Items.Count; i++)
						if (lvObjects.Items[i].SubItems.Count < 2)
							lvObjects.Items[i].SubItems.Add(s);
						else
							lvObjects.Items[i].SubItems[1].Text = s;
					btnSort.Text = SORT;
				}
			}
		}

		private void lvObjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lvObjects.SelectedItems.Count > 0)
			{
				if (lvObjects.SelectedItems[0].SubItems.Count > 1)
				{
					if (lvObjects.SelectedItems[0].SubItems[1].Text == YES)
						btnSort.Text = UNSORT;
					else
						btnSort.Text = SORT;
				} 
				else
					btnSort.Text = SORT;
			}
			else
				btnSort.Text = SORT;
			
			EnableSort();
		}

		private void EnableSort() 
		{
			btnSort.Enabled = (lvObjects.SelectedItems.Count > 0);
			// On DETAIL reports the button is off for the first row. That row is marked whenever a
			// lower row is sorted, and no unsort click can start from it.
			if (Report[0].Type == SolneNix.Utility.Report.TYPE.DETAIL)
				if (btnSort.Enabled) btnSort.Enabled = (lvObjects.SelectedItems[0].Index > 0);	
		}
	}
}
