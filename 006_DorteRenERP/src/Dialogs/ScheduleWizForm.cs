/*
 * Schedules a saved report: the job runs a program (SCHEDREP.EXE with the report's execute URL)
 * from a start time, once or every N minutes. The job is written as an INI file named Filename
 * in the console's jobs folder, which the scheduler service reads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class ScheduleWizForm : OKCancelForm
	{
		public Label lblJob = new Label();
		private DateTimePicker dtStart = new DateTimePicker();
		private CheckBox chkEvery = new CheckBox();
		private NumericUpDown numMinutes = new NumericUpDown();
		private string m_sExe = "";
		private string m_sArgs = "";

		/// <summary>Name of the job file.</summary>
		public string Filename = "";

		public ScheduleWizForm()
		{
			ClientSize = new Size(420, 140);
			dtStart.Format = DateTimePickerFormat.Custom;
			dtStart.CustomFormat = "yyyy-MM-dd HH:mm";
			numMinutes.Minimum = 1;
			numMinutes.Maximum = 100000;
			numMinutes.Value = 1440;
			chkEvery.Text = Properties.Resources.Every;
			int y = 12;
			DialogLayout.AddRow(this, ref y, Properties.Resources.Job_type, lblJob);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Start_Date, dtStart);
			DialogLayout.AddRow(this, ref y, Properties.Resources.minutes, numMinutes);
			chkEvery.SetBounds(numMinutes.Right + 8, numMinutes.Top, 90, 20);
			numMinutes.Width = 80;
			chkEvery.Left = numMinutes.Right + 8;
			Controls.Add(chkEvery);
			DialogLayout.Finish(this, btnOK, btnCancel, y, Properties.Resources.Schedule);
		}

		public void SetScript(string exe, string args)
		{
			m_sExe = exe;
			m_sArgs = args;
		}

		/// <summary>The folder the job files are written to.</summary>
		public static string JobFolder
		{
			get { return Path.Combine(Application.StartupPath, "jobs"); }
		}

		protected override void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				Directory.CreateDirectory(JobFolder);
				string file = Path.Combine(JobFolder, Path.GetFileName(Filename.Length > 0 ? Filename : "report.ini"));
				File.WriteAllText(file,
					"[Job]\n" +
					"Name=" + lblJob.Text + "\n" +
					"Program=" + m_sExe + "\n" +
					"Arguments=" + m_sArgs + "\n" +
					"Start=" + dtStart.Value.ToString("yyyy-MM-dd HH:mm") + "\n" +
					"EveryMinutes=" + (chkEvery.Checked ? ((int)numMinutes.Value).ToString() : "0") + "\n");
			}
			catch (Exception ex)
			{
				MessageBox.Show(Properties.Resources.Error1 + ex.Message, Properties.Resources.Error);
				return;
			}
			base.btnOK_Click(sender, e);
		}
	}
}
