using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.DTS;
using DorteRen.ERP;
using Xunit;

namespace ERPConsole.Tests
{
	/// <summary>The directory server the wizard reads: scripts/ldap.sh (slapd with database/ldap-sample.ldif); stopped afterwards if started here.</summary>
	public class LocalDirectory : IDisposable
	{
		public const string SERVER = "127.0.0.1:13389", USER = "CN=ERP Sync,CN=Users,DC=erp,DC=local", PASSWORD = "erp-sync";
		private readonly bool m_Started;

		public LocalDirectory()
		{
			m_Started = Script("status") != 0;
			if (m_Started)
				Assert.Equal(0, Script("start"));
		}

		private static int Script(string arg)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "scripts", "ldap.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			using (Process p = Process.Start(new ProcessStartInfo("bash", "scripts/ldap.sh " + arg) { WorkingDirectory = dir, UseShellExecute = false }))
			{
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		public void Dispose()
		{
			if (m_Started)
				Script("stop");
		}
	}

	public class LdapWizardTests : IClassFixture<ConsoleUserRights>, IClassFixture<LocalDirectory>
	{
		private const string CONFIG = "ERP LDAP Sync Config", ORGTYPE = "LDAP wizard test";
		private const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		private static readonly System.Collections.Generic.List<Timer> s_Timers = new System.Collections.Generic.List<Timer>();
		private readonly BUDatabase m_DB = new BUDatabase(LDMS.ConnectionString);
		private readonly AddonDatabase m_Addons = new AddonDatabase(LDMS.ConnectionString);

		private static T Get<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, ANY | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		/// <summary>Plays the user on the first visible form of type T each time the wizard waits (its pages are modal); act answers true when done with it.</summary>
		private static void When<T>(Func<T, bool> act, string typeName = null) where T : Form
		{
			Timer t = new Timer { Interval = 100 };
			s_Timers.Add(t);
			t.Tick += delegate
			{
				T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && (typeName == null || x.GetType().Name == typeName));
				if (f == null) return;
				t.Stop();
				if (!act(f)) t.Start();
			};
			t.Start();
		}

		private static bool Press(Form f, string button)
		{
			Get<Button>(f, button).PerformClick();
			return true;
		}

		/// <summary>The Organizations screen's LDAP Synchronization, as a user clicks it.</summary>
		private static void ClickLdapSync(DorteRen.ERP.ERPConsole console)
		{
			console.SetVisible(DorteRen.ERP.ERPConsole.ORGAN);
			ToolBar bar = console.Controls.OfType<ToolBar>().Single();
			ToolBarButton b = bar.Buttons.Cast<ToolBarButton>().Single(x => x.ToolTipText == new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(OrgCtl).Assembly).GetString("LDAP_Synchronization"));
			// A wizard page left waiting for a minute is closed, so a failing run ends.
			Timer dog = new Timer { Interval = 60000 };
			s_Timers.Add(dog);
			dog.Tick += delegate { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.Hide(); };
			dog.Start();
			typeof(ToolBar).GetMethod("OnButtonClick", ANY).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(b) });
		}

		/// <summary>Server page: the local directory, bound as its sync user with this password.</summary>
		private static bool ServerPage(LDAPWiz1Form w, string password)
		{
			Get<TextBox>(w, "txtServer").Text = LocalDirectory.SERVER;
			Get<CheckBox>(w, "chkAnon").Checked = false;
			Get<TextBox>(w, "txtUser").Text = LocalDirectory.USER;
			Get<TextBox>(w, "txtPassword").Text = password;
			return Press(w, "Next");
		}

		/// <summary>Presses the sync page's Sync (and Cancel while it runs, if asked) and waits (30 s at most) until its sync has ended; answers whether it did.</summary>
		private static bool Sync(LDAPWiz3Form w, bool cancel = false)
		{
			Button sync = Get<Button>(w, "btnSync");
			sync.PerformClick();
			if (cancel) Press(w, "Cancel");
			for (DateTime end = DateTime.Now.AddSeconds(30); !sync.Enabled && DateTime.Now < end; System.Threading.Thread.Sleep(20))
				Application.DoEvents();
			return sync.Enabled;
		}

		private void Cleanup()
		{
			foreach (Timer t in s_Timers)
				t.Dispose();
			s_Timers.Clear();
			OrgType ot = m_DB.GetOrgType(ORGTYPE);
			if (ot != null) m_DB.DeleteOrgType(ot);
			ADDON_CONFIG cfg = m_Addons.GetConfig(CONFIG);
			if (cfg != null) m_Addons.DeleteConfig(cfg);
		}

		/// <summary>
		/// The wizard, pointed at the local directory, imports its organizational units as organizations of a new
		/// type (each with its DN as value) and saves its settings, which the next run of the wizard shows.
		/// </summary>
		[Fact]
		public void ImportsOrganizationalUnitsAndKeepsItsSettings()
		{
			Cleanup();
			string messages = null;
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					When<LDAPWiz0>(w => { Get<ComboBox>(w, "cbOrgTypes").Text = ORGTYPE; return Press(w, "Next"); });
					When<LDAPWiz1Form>(w => ServerPage(w, LocalDirectory.PASSWORD));
					When<LDAPWiz2Form>(w => Press(w, "Next"));
					When<LDAPWiz3Form>(w =>
					{
						Button sync = Get<Button>(w, "btnSync");
						if (messages == null) { messages = ""; return !Press(w, "btnSync"); }
						if (!sync.Enabled) return false;
						messages = Get<TextBox>(w, "txtMessages").Text;
						return Press(w, "Next");
					});
					ClickLdapSync(console);

					OrgType ot = m_DB.GetOrgType(ORGTYPE);
					Assert.NotNull(ot);
					Assert.Equal(ot.ID, m_DB.GetOrgTypeForAttribute("Computer.LDAP Container").ID);
					OrgUnit[] top = m_DB.GetChildBUs(ot.ID, 0);
					Assert.Equal(new[] { "Engineering", "Sales" }, top.Select(u => u.Name).ToArray());
					OrgUnit boston = m_DB.GetChildBUs(ot.ID, top[1].ID).Single();
					Assert.Equal("Boston", boston.Name);
					Assert.Equal("OU=Boston,OU=Sales,DC=erp,DC=local", m_DB.GetValues(boston.ID).Single().Value);
					Assert.Contains("Boston.Sales", messages);
					// The Organizations screen was refreshed after the wizard.
					TreeView tv = Get<TreeView>(console.CurrentControl, "tvOrg");
					TreeNode type = tv.Nodes.Cast<TreeNode>().Single(n => n.Text == ORGTYPE);
					Assert.Contains(type.Nodes.Cast<TreeNode>(), n => n.Text == "Sales");
				}

				// The next run shows the saved server and user.
				using (LDAPWiz1Form next = new LDAPWiz1Form())
				{
					next.UpdateForm();
					Assert.Equal(LocalDirectory.SERVER, Get<TextBox>(next, "txtServer").Text);
					Assert.Equal(LocalDirectory.USER, Get<TextBox>(next, "txtUser").Text);
					Assert.False(Get<CheckBox>(next, "chkAnon").Checked);
					Assert.Equal("DC=erp,DC=local", next.AddOn.Server.DC);

					// Syncs that Cancel stops as they run (twice) keep the units they did not reach.
					for (int i = 0; i < 2; i++)
						using (LDAPWiz3Form w = new LDAPWiz3Form { AddOn = next.AddOn })
						{
							w.Show();
							Sync(w, true);
							if (i == 0) continue;
							OrgType ot = m_DB.GetOrgType(ORGTYPE);
							Assert.Equal(new[] { "Engineering", "Sales" }, m_DB.GetChildBUs(ot.ID, 0).Select(u => u.Name).ToArray());
							Assert.Single(m_DB.GetChildBUs(ot.ID, m_DB.GetChildBUs(ot.ID, 0)[1].ID));

							// Sync pressed again after the cancelled one runs in full.
							Sync(w);
							string text = Get<TextBox>(w, "txtMessages").Text;
							text = text.Substring(0, text.IndexOf(new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(OrgCtl).Assembly).GetString("Cancelled_by_user")));
							Assert.Contains("Engineering", text);
							Assert.Contains("Boston.Sales", text);
						}
				}
			}
			finally
			{
				Cleanup();
			}
		}

		/// <summary>Browse on the container page, ou=Sales picked and OK: the page shows it and the sync imports Sales and Boston, not Engineering.</summary>
		[Fact]
		public void BrowsedContainerLimitsTheSync()
		{
			Cleanup();
			string level = null;
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					When<LDAPWiz0>(w => { Get<ComboBox>(w, "cbOrgTypes").Text = ORGTYPE; return Press(w, "Next"); });
					When<LDAPWiz1Form>(w => ServerPage(w, LocalDirectory.PASSWORD));
					When<LDAPBrowseForm>(b =>
					{
						TreeView tv = Get<TreeView>(b, "tvContainers");
						tv.SelectedNode = tv.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "ou=Sales");
						return Press(b, "btnOK");
					});
					When<LDAPWiz2Form>(w => { Press(w, "btnBrowse"); level = Get<TextBox>(w, "txtLevel").Text; return Press(w, "Next"); });
					bool synced = false;
					When<LDAPWiz3Form>(w =>
					{
						if (!synced) return !(synced = Press(w, "btnSync"));
						return Get<Button>(w, "btnSync").Enabled && Press(w, "Next");
					});
					ClickLdapSync(console);

					Assert.Equal("ou=Sales", level);
					OrgType ot = m_DB.GetOrgType(ORGTYPE);
					OrgUnit sales = m_DB.GetChildBUs(ot.ID, 0).Single();
					Assert.Equal("Sales", sales.Name);
					Assert.Equal("Boston", m_DB.GetChildBUs(ot.ID, sales.ID).Single().Name);
				}
			}
			finally
			{
				Cleanup();
			}
		}

		/// <summary>A wrong password: the server page shows the directory's refusal and stays; nothing is imported.</summary>
		[Fact]
		public void WrongPasswordStaysOnTheServerPage()
		{
			Cleanup();
			string error = null;
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					When<LDAPWiz0>(w => { Get<ComboBox>(w, "cbOrgTypes").Text = ORGTYPE; return Press(w, "Next"); });
					When<LDAPWiz1Form>(w =>
					{
						if (error == null) { error = ""; return !ServerPage(w, "wrong"); }
						if (error.Length == 0) return false;
						Press(w, "Cancel");
						return true;
					});
					When<Form>(f =>
					{
						error = Get<string>(f, "msgbox_text");
						f.Close();
						return true;
					}, "MessageBoxForm");
					ClickLdapSync(console);
					Assert.Equal("Invalid Credentials", error);
					Assert.Null(m_DB.GetChildBUs(m_DB.GetOrgType(ORGTYPE).ID, 0));
					Assert.Null(m_Addons.GetConfig(CONFIG));
				}
			}
			finally
			{
				Cleanup();
			}
		}

		/// <summary>Sync from a start container the directory does not hold: the page says so and Sync and Finish come back on.</summary>
		[Fact]
		public void SyncFromAMissingContainerReportsIt()
		{
			LDAPWiz0.OrgTypeID = -1;
			ERP_LDAPAddon addOn = new ERP_LDAPAddon { StartContainer = "OU=Nowhere" };
			addOn.Server.Name = LocalDirectory.SERVER;
			using (LDAPWiz3Form w = new LDAPWiz3Form { AddOn = addOn })
			{
				w.Show();
				Assert.True(Sync(w));
				Assert.True(Get<Button>(w, "Next").Enabled);
				Assert.Equal("Error: No Such Object.", Get<TextBox>(w, "txtMessages").Text.Trim());
			}
		}
	}
}
