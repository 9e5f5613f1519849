using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.ERP;
using DorteRen.WinConsole;
using Xunit;

namespace ERPConsole.Tests
{
	public class ManageReportsTests : IClassFixture<ConsoleUserRights>
	{
		private const string WEBURL = "http://127.0.0.1:8080";
		private const BindingFlags NONPUBLIC = BindingFlags.NonPublic | BindingFlags.Instance;
		private readonly ConsoleUserRights m_Rights;
		private readonly List<string> m_Unexpected = new List<string>();

		/// <summary>The web site's install folder (registry WEBDIR), whose bin holds SCHEDREP.EXE: stubs/, whose bin holds its stand-in.</summary>
		private static readonly string WebDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));

		public ManageReportsTests(ConsoleUserRights rights)
		{
			m_Rights = rights;
		}

		private static string R(string key)
		{
			return new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(DorteRen.ERP.ERPConsole).Assembly).GetString(key);
		}

		private static void Raise(Control c, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, NONPUBLIC).Invoke(c, new object[] { e });
		}

		/// <summary>Answers the dialogs a user would meet, as the user would; anything else (a message) is noted and closed.</summary>
		private void Answer(string newName)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
			{
				TextBox[] boxes = f.Controls.OfType<TextBox>().ToArray();
				if (f is EnterURLForm) ((EnterURLForm)f).URL = WEBURL;
				else if (f is WebDirForm) boxes[0].Text = WebDir;
				else if (f is EditReportForm) { boxes[0].Text = newName; boxes[1].Text = "Edited in Manage Reports"; }
				else if (!(f is ScheduleWizForm))
				{
					m_Unexpected.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
					f.Close();
					continue;
				}
				((Button)typeof(OKCancelForm).GetField("btnOK", NONPUBLIC).GetValue(f)).PerformClick();
			}
		}

		/// <summary>
		/// Manage Reports as a user works it: a report from the store is dragged onto a group, then edited,
		/// scheduled (a core script running SCHEDREP.EXE on its execute page, and a scheduler task) and deleted.
		/// </summary>
		[Fact]
		public void GroupsEditsSchedulesAndDeletesAReport()
		{
			Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\DorteRen\ExecRP", "WEBDIR", WebDir);
			ReportListDatabase store = new ReportListDatabase(LDMS.ConnectionString);
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			string name = "Manage Reports test " + tag, file = "mrtest_" + tag;
			Assert.True(store.SaveReport(new ReportItem(-1, name, "Saved by the test", "Report_Wrapper_Frame.aspx?cr=3", "filename=" + file + "&outputType=HTML&")), store.LastError);
			int id = Convert.ToInt32(store.Get_Single_Value_Param("SELECT MP_ReportList_Idn FROM MP_ReportList WHERE ReportName = ?", "ReportName", name));
			bool urlStored = !string.IsNullOrEmpty(m_Rights.Db.GetConfigurationValue(EnterURLForm.ERP_WEBURL));
			string script = Path.Combine(ScheduleWizForm.ScriptFolder, file + ".ini");
			Timer answer = new Timer();
			answer.Interval = 100;
			answer.Tick += delegate { Answer(name + " (edited)"); };
			answer.Start();
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					console.SetVisible(DorteRen.ERP.ERPConsole.REPORTS);
					ReportsCtl ctl = Assert.IsType<ReportsCtl>(console.CurrentControl);
					ToolBar bar = console.Controls.OfType<ToolBar>().Single();
					Action<string> click = tip => typeof(ToolBar).GetMethod("OnButtonClick", NONPUBLIC)
						.Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(bar.Buttons.Cast<ToolBarButton>().Single(b => b.ToolTipText == tip && b.Enabled)) });
					Func<ReportsListViewItem> item = () => ctl.Objects.Items.Cast<ReportsListViewItem>().SingleOrDefault(i => i.Item.ID == id);

					// All Reports lists the report; it is dragged onto the sample group "Monthly reports".
					ctl.Groups.SelectedNode = ctl.Groups.Nodes.OfType<ReportAllNode>().Single();
					item().Selected = true;
					GroupAddonTreeNode group = ctl.Groups.Nodes.OfType<GroupAddonTreeNode>().Single(n => n.Group.Idn == 20);
					System.Drawing.Point p = ctl.Groups.PointToScreen(new System.Drawing.Point(group.Bounds.X + 4, group.Bounds.Y + group.Bounds.Height / 2));
					DragEventArgs drag = new DragEventArgs(new DataObject(new ReportsListViewItem[] { item() }), 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.None);
					Raise(ctl.Groups, "OnDragEnter", drag);
					Raise(ctl.Groups, "OnDragOver", drag);
					Assert.Equal(DragDropEffects.All, drag.Effect);
					Raise(ctl.Groups, "OnDragDrop", drag);
					Assert.Contains(id, Enumerable.Range(0, store.GetGroupReports(20).Count).Select(i => store.GetGroupReports(20)[i].ID));

					// The group shows it; Edit renames it.
					ctl.Groups.SelectedNode = group;
					item().Selected = true;
					click(R("Edit"));
					Assert.Equal(name + " (edited)", store.GetReport(id).Name);
					Assert.Equal("Edited in Manage Reports", store.GetReport(id).Description);

					// Schedule: the core script runs SCHEDREP.EXE from the web site's bin folder on the report's execute page.
					click(R("Schedule"));
					Assert.Equal(new[] { "[MACHINES]", "LOCEXEC=\"" + WebDir + "\\bin\\SCHEDREP.EXE\" " +
						m_Rights.Db.GetConfigurationValue(EnterURLForm.ERP_WEBURL) + "/report/MP_Report_Exec.ASPX?RunReport=" + id + ", ASYNC" }, File.ReadAllLines(script));
					Assert.Equal(file + ".ini", m_Rights.Db.Get_Single_Value_Param("SELECT C.CFG_NAME FROM LD_TASK T, LD_TASK_CONFIG C " +
						"WHERE T.LD_TASK_CONFIG_IDN = C.LD_TASK_CONFIG_IDN AND T.TASK_STATUS = 0 AND T.TASK_NAME = ?", "TASK_NAME", file + ".ini"));

					// Report Store opens the web site's store page in the browser (its stand-in, xdg-open in stubs/bin, notes the URL).
					string browserLog = Path.Combine(Path.GetTempPath(), file + ".browser.log");
					Environment.SetEnvironmentVariable("BROWSER_LOG", browserLog);
					Environment.SetEnvironmentVariable("PATH", Path.Combine(WebDir, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
					click(R("Report_Store"));
					for (int i = 0; i < 50 && !File.Exists(browserLog); i++) System.Threading.Thread.Sleep(100);
					Assert.Equal(m_Rights.Db.GetConfigurationValue(EnterURLForm.ERP_WEBURL) + "/report/MP_RLDefault.aspx", File.ReadAllText(browserLog).Trim());
					File.Delete(browserLog);

					// Delete, with the list focused, removes it from the list and the store.
					ctl.Objects.Focus();
					click(R("Delete"));
					Assert.Null(item());
					Assert.Null(store.GetReport(id));
					Assert.Empty(m_Unexpected);
				}
			}
			finally
			{
				answer.Stop();
				store.DeleteReport(id);
				m_Rights.Db.Execute_Param("DELETE FROM LD_TASK WHERE TASK_NAME = ?", "TASK_NAME", (object)(file + ".ini"));
				m_Rights.Db.Execute_Param("DELETE FROM LD_TASK_CONFIG WHERE CFG_NAME = ?", "CFG_NAME", (object)(file + ".ini"));
				File.Delete(script);
				if (!urlStored)
					m_Rights.Db.Execute_Param("DELETE FROM MP_Configuration WHERE Name = ?", "Name", (object)EnterURLForm.ERP_WEBURL);
			}
		}
	}
}
