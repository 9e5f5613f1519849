/*
 * Report wizard's last page: saves the text or graph report (replacing a stored report of the
 * same product, subgroup and name); Save and Run also runs it once the wizard closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	public class CreateReportWiz6 : CreateReportForm
	{
		public const string RUNURL = "Report_Wrapper_Frame.aspx?cr=[ID]";

		private Label lblDone = new Label();
		private CheckBox chkRun = new CheckBox();

		public CreateReportWiz6()
		{
			Text = Properties.Resources.Create_Report;
			ClientSize = new Size(480, 250);
			lblDone.SetBounds(12, 12, 456, 60);
			chkRun.SetBounds(12, 84, 456, 22);
			chkRun.Text = Properties.Resources.Save_and_Run;
			Back.Text = Properties.Resources.Back;
			Next.Text = Properties.Resources.Finish;
			Cancel.Text = Properties.Resources.Cancel;
			Back.Location = new Point(220, 214);
			Next.Location = new Point(300, 214);
			Cancel.Location = new Point(393, 214);
			Controls.Add(lblDone);
			Controls.Add(chkRun);
		}

		public override void UpdateForm()
		{
			lblDone.Text = Report == null ? "" : Report.Name + Environment.NewLine + Report.Description;
			base.UpdateForm();
		}

		protected override void GoToNext()
		{
			Report.URL = RUNURL;
			Report.Type = Report[0].Type.ToString();
			// In one transaction, so a failed save keeps the stored report.
			Database.BeginTransaction();
			Database.DeleteReport(Report.Product, Report.SubGroup, Report.Name);
			// A stored report given a new name on page 2 is replaced, not kept beside the renamed one.
			if (CreateReportWiz2.EditedID > 0)
				Database.DeleteReport(CreateReportWiz2.EditedID);
			if (!Database.AddReport(Report.Product, Report.SubGroup, Report.Name, Report.Description,
				RUNURL, "", Report.Type, Report.GetReport()))
			{
				string error = Database.LastError;
				Database.RollBackTransaction();
				MessageBox.Show(Properties.Resources.Could_not_save_report_Error + error, Properties.Resources.Error);
				return;
			}
			Database.CommitTransaction();
			if (chkRun.Checked)
				RunReportsCtl.PreviewReport = Database.GetReport(Report.Name);
			base.GoToNext();
		}
	}
}
