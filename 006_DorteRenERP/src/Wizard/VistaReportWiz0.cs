/*
 * The upgrade-readiness report's page: the attributes a computer is rated on with their needed
 * quantity, cost per unit and unit size; Edit changes one (VistaAttributeEditForm), Finish stores
 * the definition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	/// <summary>
	/// Lists the readiness attributes of the report's first section. Each edit is written straight
	/// into that section's list, and Finish stores the whole report.
	/// </summary>
	public class VistaReportWiz0 : VistaReportForm
	{
		private ListView lvFields = new ListView();
		private Button btnEdit = new Button();

		public VistaReportWiz0()
		{
			Text = Properties.Resources.Upgrade_computer_settings;
			lvFields.SetBounds(8, 8, 336, 220);
			lvFields.View = View.Details;
			lvFields.FullRowSelect = true;
			lvFields.MultiSelect = false;
			lvFields.Columns.Add(Properties.Resources.Attribute, 150);
			lvFields.Columns.Add(Properties.Resources.Needed_Quantity, 60);
			lvFields.Columns.Add(Properties.Resources.Cost, 60);
			lvFields.Columns.Add(Properties.Resources.Unit_size, 60);
			btnEdit.Text = Properties.Resources.Edit;
			btnEdit.SetBounds(8, 236, 75, 23);
			btnEdit.Click += new EventHandler(btnEdit_Click);
			lvFields.DoubleClick += new EventHandler(btnEdit_Click);
			Next.Text = Properties.Resources.Finish;
			Back.Enabled = false;
			Controls.Add(lvFields);
			Controls.Add(btnEdit);
		}

		public override void UpdateForm()
		{
			lvFields.Items.Clear();
			// The foreach casts each element to UpgradeFields, so the list must hold only that
			// type. Rows are added in list order, which lets a row index double as a list index.
			foreach (UpgradeFields u in Items)
				lvFields.Items.Add(new ListViewItem(new string[] { u.Attribute, Number(u.Base), Number(u.Cost), Number(u.Unit) }));
			base.UpdateForm();
		}

		/// <summary>The rated attributes of the report's readiness section.</summary>
		private System.Collections.ArrayList Items
		{
			get
			{
				// If the report has no sections or its first one is not a VistaReport, a new empty
				// list is returned. The page then shows no rows, so nothing can be edited.
				VistaReport rep = Report != null && Report.Count > 0 ? Report[0] as VistaReport : null;
				return rep == null ? new System.Collections.ArrayList() : rep.UpgradeItems;
			}
		}

		private static string Number(int i)
		{
			// A negative value shows as a blank cell: -1 gives "", and 4 gives "4".
			return i < 0 ? "" : i.ToString();
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
			// A double click on empty space with nothing selected does nothing.
			if (lvFields.SelectedIndices.Count == 0) return;
			int i = lvFields.SelectedIndices[0];
			using (VistaAttributeEditForm frm = new VistaAttributeEditForm())
			{
				frm.Item = (UpgradeFields)Items[i];
				frm.ShowDialog(this);
				if (frm.Cancelled) return;
				// Stores the edited item at the same index, then refills the list so the rows
				// match the list again.
				Items[i] = frm.Item;
			}
			UpdateForm();
		}

		protected override void GoToNext()
		{
			// Stays on the page when the save fails. With no report or no database it skips saving
			// and moves on.
			if (Report != null && Database != null && !Database.UpdateData(Report.Name, Report.GetReport()))
			{
				MessageBox.Show(Properties.Resources.Error_saving_report + " " + Database.LastError, Properties.Resources.Error);
				return;
			}
			base.GoToNext();
		}
	}
}
