/*
 * Report wizard page 2: the report's name, title and description. Next refuses an empty name with
 * its message, else goes on by the report's type: summary reports to their sections (CreateReportWiz2Summ), query reports to their grid
 * (CreateReport2Query), the others to their columns (CreateReportWiz3).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	public class CreateReportWiz2 : CreateReportForm
	{
		private Label lblName = new Label();
		private TextBox txtName = new TextBox();
		private Label lblTitle = new Label();
		private TextBox txtTitle = new TextBox();
		private Label lblDescription = new Label();
		private TextBox txtDescription = new TextBox();

		public CreateReportWiz2()
		{
			Text = Properties.Resources.Create_Report;
			ClientSize = new Size(480, 250);
			lblName.Text = Properties.Resources.Enter_the_name_of_the_report;
			lblTitle.Text = Properties.Resources.Title;
			lblDescription.Text = Properties.Resources.Description;
			lblName.SetBounds(12, 12, 456, 20);
			txtName.SetBounds(12, 34, 456, 20);
			lblTitle.SetBounds(12, 64, 456, 20);
			txtTitle.SetBounds(12, 86, 456, 20);
			lblDescription.SetBounds(12, 116, 456, 20);
			txtDescription.SetBounds(12, 138, 456, 60);
			txtDescription.Multiline = true;
			Back.Text = Properties.Resources.Back;
			Next.Text = Properties.Resources.Next;
			Cancel.Text = Properties.Resources.Cancel;
			Back.Location = new Point(220, 214);
			Next.Location = new Point(300, 214);
			Cancel.Location = new Point(393, 214);
			Controls.AddRange(new Control[] { lblName, txtName, lblTitle, txtTitle, lblDescription, txtDescription });
		}

		/// <summary>
		/// The id of the stored report being edited (its stored name is the report's name when the page
		/// is filled; a copy already carries a new name), so that a rename replaces it; 0 otherwise.
		/// </summary>
		internal static int EditedID;

		public override void UpdateForm()
		{
			EditedID = 0;
			if (Report != null)
			{
				if (Report.ID > 0 && Database != null)
				{
					DorteRen.Database.ReportSItem stored = Database.GetReport(Report.ID);
					if (stored != null && stored.Name == Report.Name) EditedID = Report.ID;
				}
				txtName.Text = Report.Name;
				txtDescription.Text = Report.Description;
				if (Report.Count > 0)
					txtTitle.Text = Report[0].ReportTitle;
			}
			base.UpdateForm();
		}

		/// <summary>A report needs a name: without one the page says so and stays.</summary>
		protected override void Next_Click(object sender, EventArgs e)
		{
			if (txtName.Text.Trim().Length == 0)
			{
				MessageBox.Show(Properties.Resources.Enter_the_name_of_the_report, Properties.Resources.Error);
				txtName.Focus();
				return;
			}
			base.Next_Click(sender, e);
		}

		protected override void UpdateObject()
		{
			Report.Name = txtName.Text.Trim();
			Report.Description = txtDescription.Text;
			if (Report.Count == 0)
				Report.Add(new SolneNix.Utility.Report());
			Report[0].ReportTitle = txtTitle.Text.Length > 0 ? txtTitle.Text : Report.Name;
			if (Report[0].PageTitle.Length == 0)
				Report[0].PageTitle = Report[0].ReportTitle;
		}

		protected override void GoToNext()
		{
			BuildItems();
			CreateReportForm frm;
			if (Report[0].Type == SolneNix.Utility.Report.TYPE.SUMMARY)
				frm = new CreateReportWiz2Summ();
			else if (Report[0].Type == SolneNix.Utility.Report.TYPE.QUERY)
				frm = new CreateReport2Query();
			else
				frm = new CreateReportWiz3();
			frm.UpdateForm();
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
	}
}
