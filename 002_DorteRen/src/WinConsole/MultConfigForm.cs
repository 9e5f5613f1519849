/*
 * A console window that hosts several toolbar screens (ToolBarCtl) over one shared toolbar:
 * the form's own buttons switch screens, the visible screen adds its buttons after them. Also
 * loads the console user's rights on a permission definition from the role tables.
 */
using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DorteRen.Database;

namespace DorteRen.WinConsole
{
	public class MultConfigForm : ToolBarForm
	{
		protected ToolBar toolBar1;
		private ToolBarButton m_btnService = null;
		private ToolBarButton m_sepService = null;
		private ToolBarCtl[] m_Controls = new ToolBarCtl[0];
		private ToolBarCtl m_Current = null;
		private SingleDatabase m_Database = null;

		public bool CanView { get; private set; }
		public bool CanEdit { get; private set; }
		public bool CanDeploy { get; private set; }

		public MultConfigForm()
		{
			toolBar1 = new ToolBar();
			toolBar1.ShowToolTips = true;
			toolBar1.Dock = DockStyle.Top;
			toolBar1.Wrappable = false;
			toolBar1.ButtonClick += new ToolBarButtonClickEventHandler(OnToolBarButtonClick);
			Controls.Add(toolBar1);
		}

		private void OnToolBarButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button == m_btnService)
			{
				ToggleService();
				return;
			}
			toolBar1_ButtonClick(sender, e);
		}

		/// <summary>The core database named by the LDMS connection string.</summary>
		public SingleDatabase Database
		{
			get
			{
				if (m_Database == null)
					m_Database = new SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
				return m_Database;
			}
		}

		/// <summary>The console user: the ConsoleUser setting of the config file, else the login name.</summary>
		public static string ConsoleUserName
		{
			get
			{
				string user = ConfigurationManager.AppSettings["ConsoleUser"];
				return string.IsNullOrEmpty(user) ? Environment.UserName : user;
			}
		}

		/// <summary>
		/// The rights (LDRight ids) the console user holds on a permission definition through the
		/// roles (custom groups) the user is a member of.
		/// </summary>
		public static LDRIGHT[] GetRights(SingleDatabase db, MP_PERMISSIONDEFINITION def)
		{
			string sql = "SELECT DISTINCT L.Id FROM ConsoleUser U, CustomGroupConsoleUser CU, CustomGroupPermission CP, " +
				"Permission P, PermissionDefinition D, PermissionRight PR, LDRight L " +
				"WHERE U.UserName = ? AND CU.Member_Idn = U.ConsoleUser_Idn AND CP.CustomGroup_Idn = CU.CustomGroup_Idn " +
				"AND CP.Member_Idn = P.Permission_Idn AND P.PermissionDefinition_Idn = D.PermissionDefinition_Idn " +
				"AND D.Id = ? AND PR.Permission_Idn = P.Permission_Idn AND PR.LDRight_Idn = L.LDRight_Idn";
			DataTable dt = db.Get_TableValues_Param(sql, new string[] { "UserName", "Id" },
				new object[] { ConsoleUserName, (int)def });
			if (dt == null) return new LDRIGHT[0];
			LDRIGHT[] rights = new LDRIGHT[dt.Rows.Count];
			for (int i = 0; i < rights.Length; i++)
				rights[i] = (LDRIGHT)Convert.ToInt32(dt.Rows[i][0]);
			return rights;
		}

		public void LoadRights(MP_PERMISSIONDEFINITION def)
		{
			LDRIGHT[] rights = GetRights(Database, def);
			CanView = Array.IndexOf(rights, LDRIGHT.VIEW) >= 0;
			CanEdit = Array.IndexOf(rights, LDRIGHT.EDIT) >= 0;
			CanDeploy = Array.IndexOf(rights, LDRIGHT.DEPLOY) >= 0;
		}

		/// <summary>True when the console user holds view, edit or deploy rights on the definition.</summary>
		public static bool CanILoad(MP_PERMISSIONDEFINITION def)
		{
			try
			{
				SingleDatabase db = new SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
				LDRIGHT[] rights = GetRights(db, def);
				return Array.IndexOf(rights, LDRIGHT.VIEW) >= 0 || Array.IndexOf(rights, LDRIGHT.EDIT) >= 0
					|| Array.IndexOf(rights, LDRIGHT.DEPLOY) >= 0;
			}
			catch
			{
				return false;
			}
		}

		public ToolBarCtl[] MPControls
		{
			get { return m_Controls; }
			set { m_Controls = value ?? new ToolBarCtl[0]; }
		}

		/// <summary>The screen shown now.</summary>
		public ToolBarCtl CurrentControl
		{
			get { return m_Current; }
		}

		/// <summary>Shows the screen whose name is the given button text and rebuilds the toolbar.</summary>
		public void SetVisible(string controlName)
		{
			ToolBarCtl show = null;
			foreach (ToolBarCtl ctl in m_Controls)
				if (ctl.ControlName == controlName)
					show = ctl;
			if (show == null) return;
			foreach (ToolBarCtl ctl in m_Controls)
				if (ctl != show)
					ctl.Visible = false;
			m_Current = show;
			show.Visible = true;
			show.BringToFront();
			ShowButtons();
		}

		protected virtual void BuildButtons()
		{
		}

		/// <summary>Lets the visible screen add its buttons after the form's own.</summary>
		protected virtual void ShowButtons()
		{
			if (m_Current != null)
				m_Current.ShowButtons();
			foreach (ToolBarButton b in toolBar1.Buttons)
				if (b.Style == ToolBarButtonStyle.PushButton)
					b.Pushed = m_Current != null && b.ToolTipText == m_Current.ControlName;
		}

		protected virtual void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
		}

		protected virtual void HandleAddComputerContextMenuHandler(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// On a management core, adds the button that shows and switches the core service mode
		/// (MP_Serv.Enable); elsewhere there is no service to switch.
		/// </summary>
		public void SetServiceButton()
		{
			if (m_btnService != null)
			{
				toolBar1.Buttons.Remove(m_sepService);
				toolBar1.Buttons.Remove(m_btnService);
			}
			if (!MP_Serv.IsMPCore) return;
			if (m_btnService == null)
			{
				m_sepService = new ToolBarButton();
				m_sepService.Style = ToolBarButtonStyle.Separator;
				m_btnService = new ToolBarButton();
				m_btnService.Style = ToolBarButtonStyle.ToggleButton;
				m_btnService.ToolTipText = "Core Service";
			}
			m_btnService.Pushed = MP_Serv.Enable;
			toolBar1.Buttons.Add(m_sepService);
			toolBar1.Buttons.Add(m_btnService);
		}

		private void ToggleService()
		{
			try
			{
				MP_Serv.Enable = m_btnService.Pushed;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			m_btnService.Pushed = MP_Serv.Enable;
		}
	}
}
