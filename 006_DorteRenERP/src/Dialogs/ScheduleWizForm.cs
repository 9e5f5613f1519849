/*
 * Schedules a saved report: the job runs a program (SCHEDREP.EXE with the report's execute URL)
 * on the core from a start time, again at a period if one is chosen. As the report web site does when
 * it schedules a report, the job is a core script (<LDMainPath>SCRIPTS\<Filename>, a LOCEXEC line run
 * on the core) and a script task of the core's scheduler named after it (ScheduleDatabase.RunScript).
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.SoftwareStore;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class ScheduleWizForm : OKCancelForm
	{
		public Label lblJob = new Label();
		private DateTimePicker dtStart = new DateTimePicker();
		private ComboBox cbEvery = new ComboBox();
		private string m_sExe = "";
		private string m_sArgs = "";

		/// <summary>Name of the job file.</summary>
		public string Filename = "";

		public ScheduleWizForm()
		{
			ClientSize = new Size(420, 140);
			dtStart.Format = DateTimePickerFormat.Custom;
			dtStart.CustomFormat = "yyyy-MM-dd HH:mm";
			cbEvery.DropDownStyle = ComboBoxStyle.DropDownList;
			cbEvery.Items.AddRange(Enum.GetNames(typeof(ScheduleDatabase.TASK_FREQUENCY)));
			cbEvery.SelectedIndex = 0;
			int y = 12;
			DialogLayout.AddRow(this, ref y, Properties.Resources.Job_type, lblJob);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Start_Date, dtStart);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Every, cbEvery);
			DialogLayout.Finish(this, btnOK, btnCancel, y, Properties.Resources.Schedule);
		}

		public void SetScript(string exe, string args)
		{
			m_sExe = exe;
			m_sArgs = args;
		}

		/// <summary>The core's script folder, where the job's script is written.</summary>
		public static string ScriptFolder
		{
			get { return LDMS.GetLDMainPath() + "SCRIPTS"; }
		}

		protected override void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				Directory.CreateDirectory(ScriptFolder);
				string name = Path.GetFileName(Filename.Length > 0 ? Filename : "report.ini");
				File.WriteAllText(Path.Combine(ScriptFolder, name),
					"[MACHINES]\r\nLOCEXEC=\"" + m_sExe + "\" " + m_sArgs + ", ASYNC\r\n");
				ScheduleDatabase db = new ScheduleDatabase(LDMS.ConnectionString);
				if (!db.RunScript(db.GetConsoleUserIdn(MultConfigForm.ConsoleUserName), name, LDMS.CoreServer, name, dtStart.Value, false,
					(ScheduleDatabase.TASK_FREQUENCY)cbEvery.SelectedIndex, 0))
					throw new Exception(db.LastError);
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
