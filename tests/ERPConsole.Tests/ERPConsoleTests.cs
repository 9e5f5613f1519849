using System;
using System.Linq;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.ERP;
using DorteRen.WinConsole;
using Xunit;

// One console user fixture (fixed ids) and one WinForms thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERPConsole.Tests
{
	/// <summary>
	/// Gives the test's console user (ConsoleUser of the test config) a role with view, edit and
	/// deploy on the ERP console, through the role tables the console reads; removes it afterwards.
	/// </summary>
	public class ConsoleUserRights : IDisposable
	{
		public const int USER = 9001, GROUP = 9001, PERMISSION = 9001, DEFINITION = 9001;
		public readonly SingleDatabase Db = new SingleDatabase(LDMS.ConnectionString);

		public ConsoleUserRights()
		{
			// What the core's setup records: the read-only reporting login the report screens use.
			string cs = System.Configuration.ConfigurationManager.ConnectionStrings["LDMS"].ConnectionString;
			Microsoft.Win32.Registry.SetValue(CyviVia.ManagementSuite.Database.CyviViaConnection.ReportingKey, "User", "ldms");
			Microsoft.Win32.Registry.SetValue(CyviVia.ManagementSuite.Database.CyviViaConnection.ReportingKey, "ConnectionString",
				CyviVia.ManagementSuite.Database.SecureUtility.Protect(ref cs));
			Dispose();
			Run("INSERT INTO ConsoleUser (ConsoleUser_Idn, UserName, Name, Rights) VALUES (" + USER + ", ?, 'ERP console test', 0)", MultConfigForm.ConsoleUserName);
			Run("INSERT INTO PermissionDefinition (PermissionDefinition_Idn, Id, Name) VALUES (" + DEFINITION + ", " + (int)MP_PERMISSIONDEFINITION.ERP_ADMIN + ", ?)", "ERP console test");
			Run("INSERT INTO Permission (Permission_Idn, PermissionDefinition_Idn) VALUES (" + PERMISSION + ", " + DEFINITION + ")");
			foreach (LDRIGHT r in new[] { LDRIGHT.VIEW, LDRIGHT.EDIT, LDRIGHT.DEPLOY })
			{
				Run("INSERT INTO LDRight (LDRight_Idn, Id) VALUES (" + (9001 + (int)r) + ", " + (int)r + ")");
				Run("INSERT INTO PermissionRight (Permission_Idn, LDRight_Idn) VALUES (" + PERMISSION + ", " + (9001 + (int)r) + ")");
			}
			Run("INSERT INTO CustomGroup (CustomGroup_Idn, Name, Type) VALUES (" + GROUP + ", 'ERP console test role', 19)");
			Run("INSERT INTO CustomGroupPermission (CustomGroup_Idn, Member_Idn) VALUES (" + GROUP + ", " + PERMISSION + ")");
			Run("INSERT INTO CustomGroupConsoleUser (CustomGroup_Idn, Member_Idn) VALUES (" + GROUP + ", " + USER + ")");
		}

		public void Run(string sql, string value = null)
		{
			bool ok = value == null ? Db.Execute_Statement(sql) : Db.Execute_Param(sql, "Value", (object)value);
			Assert.True(ok, sql + ": " + Db.LastError);
		}

		public void Dispose()
		{
			Db.Execute_Statement("DELETE FROM CustomGroupConsoleUser WHERE CustomGroup_Idn = " + GROUP);
			Db.Execute_Statement("DELETE FROM CustomGroupPermission WHERE CustomGroup_Idn = " + GROUP);
			Db.Execute_Statement("DELETE FROM CustomGroup WHERE CustomGroup_Idn = " + GROUP);
			Db.Execute_Statement("DELETE FROM PermissionRight WHERE Permission_Idn = " + PERMISSION);
			Db.Execute_Statement("DELETE FROM LDRight WHERE LDRight_Idn BETWEEN 9001 AND 9003");
			Db.Execute_Statement("DELETE FROM Permission WHERE Permission_Idn = " + PERMISSION);
			Db.Execute_Statement("DELETE FROM PermissionDefinition WHERE PermissionDefinition_Idn = " + DEFINITION);
			Db.Execute_Statement("DELETE FROM ConsoleUser WHERE ConsoleUser_Idn = " + USER);
		}
	}

	/// <summary>The real pointer and keyboard, through the X server (xdotool), the console handling its messages meanwhile.</summary>
	internal static class Xdo
	{
		public static void Run(string args)
		{
			using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
				for (DateTime end = DateTime.MaxValue; DateTime.Now < end; System.Threading.Thread.Sleep(10))
				{
					Application.DoEvents();
					if (p.HasExited && end == DateTime.MaxValue) end = DateTime.Now.AddSeconds(0.5);
				}
		}

		/// <summary>The screen point "x y" a few pixels into the rectangle r of the control c, halfway down.</summary>
		public static string At(Control c, System.Drawing.Rectangle r)
		{
			System.Drawing.Point p = c.PointToScreen(new System.Drawing.Point(r.X + 5, r.Y + r.Height / 2));
			return p.X + " " + p.Y;
		}
	}

	public class ERPConsoleTests : IClassFixture<ConsoleUserRights>
	{
		private readonly ConsoleUserRights m_Rights;

		public ERPConsoleTests(ConsoleUserRights rights)
		{
			m_Rights = rights;
		}

		/// <summary>The console as Main builds it opens on Run Reports and switches to each of its six screens.</summary>
		[Fact]
		public void OpensOnRunReportsAndSwitchesToEachScreen()
		{
			using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
			{
				string[] screens = { DorteRen.ERP.ERPConsole.RUNREPORTS, DorteRen.ERP.ERPConsole.REPORTS, DorteRen.ERP.ERPConsole.ORGAN,
					DorteRen.ERP.ERPConsole.INCEXC, DorteRen.ERP.ERPConsole.MONITORTASK, DorteRen.ERP.ERPConsole.SORTCTL };
				console.Show();
				ToolBar bar = console.Controls.OfType<ToolBar>().Single();
				Assert.Equal(screens, bar.Buttons.Cast<ToolBarButton>().Take(6).Select(b => b.ToolTipText).ToArray());
				Assert.Equal(screens[0], console.CurrentControl.ControlName);

				foreach (string screen in screens)
				{
					console.SetVisible(screen);
					Assert.Equal(screen, console.CurrentControl.ControlName);
					Assert.True(console.CurrentControl.Visible);
					Assert.Single(console.MPControls, c => c.Visible);
					Assert.Equal(screens, bar.Buttons.Cast<ToolBarButton>().Take(6).Select(b => b.ToolTipText).ToArray());
				}
			}
		}

		/// <summary>A console user outside every role with ERP rights gets the "no rights" message instead of the window.</summary>
		[Fact]
		public void RefusesAConsoleUserWithoutRights()
		{
			m_Rights.Db.Execute_Statement("DELETE FROM CustomGroupConsoleUser WHERE CustomGroup_Idn = " + ConsoleUserRights.GROUP);
			try
			{
				Exception e = Assert.Throws<Exception>(() => new DorteRen.ERP.ERPConsole());
				string noRights = new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(DorteRen.ERP.ERPConsole).Assembly)
					.GetString("You_do_not_have_rights_to_run");
				Assert.Equal(noRights, e.Message);
				Assert.False(DorteRen.ERP.ERPConsole.VerifyRights(null));
			}
			finally
			{
				m_Rights.Run("INSERT INTO CustomGroupConsoleUser (CustomGroup_Idn, Member_Idn) VALUES (" + ConsoleUserRights.GROUP + ", " + ConsoleUserRights.USER + ")");
			}
		}

		/// <summary>The licence check stays in force: with no key in the database the console is not licensed.</summary>
		[Fact]
		public void IsNotLicensedWithoutAKey()
		{
			Assert.False(DorteRen.ERP.ERPConsole.IsLicenseAuthorized());
		}
	}
}
