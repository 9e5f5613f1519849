/*
 * The Monitor Tasks screen: the scheduled tasks of the core on the left (all tasks and per
 * console user), the monitored tasks on the right; tasks are dragged from left to right, and
 * Delete removes the selected monitored task.
 */
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class SchedTaskCtl : ELToolBarCtl
	{
		private string REFRESH = Properties.Resources.Refresh;
		private string DELETE = Properties.Resources.Delete;
		private ToolBarButton btnSep;
		private ToolBarButton btnDelete;
		private ToolBarButton btnRefresh;
		private ScheduledTaskCtl m_Tasks = new ScheduledTaskCtl();
		private Splitter m_Splitter = new Splitter();
		private MonitorSchedTaskCtl m_Monitor = new MonitorSchedTaskCtl();

		public SchedTaskCtl(ToolBar tb, string sName) : base(tb, sName)
		{
			Dock = DockStyle.Fill;
			m_Tasks.Dock = DockStyle.Left;
			m_Tasks.Width = 320;
			m_Splitter.Dock = DockStyle.Left;
			m_Monitor.Dock = DockStyle.Fill;
			Controls.Add(m_Monitor);
			Controls.Add(m_Splitter);
			Controls.Add(m_Tasks);
			BuildButtons();
			LoadSmallImageList(Application.StartupPath + "\\resources\\ERP\\gifs\\");
		}

		/// <summary>The core database: setting it loads both trees.</summary>
		public new SingleDatabase Database
		{
			get { return m_Monitor.Database; }
			set
			{
				base.Database = value;
				m_Tasks.Database = value;
				m_Tasks.LoadAllTasks();
				m_Monitor.Database = value;
			}
		}

		/// <summary>The tree of monitored tasks.</summary>
		public MonitorSchedTaskCtl Monitor
		{
			get { return m_Monitor; }
		}

		/// <summary>The tree of the core's scheduled tasks.</summary>
		public ScheduledTaskCtl Tasks
		{
			get { return m_Tasks; }
		}

		protected override void BuildButtons()
		{
			if (btnRefresh == null)
			{
				btnSep = new ToolBarButton();
				btnSep.Style = ToolBarButtonStyle.Separator;
				btnDelete = new ToolBarButton();
				btnDelete.ToolTipText = DELETE;
				btnRefresh = new ToolBarButton();
				btnRefresh.ToolTipText = REFRESH;
			}
			base.BuildButtons();
		}

		public override void ShowButtons()
		{
			if (toolBar1.Buttons.Count > 0)
				toolBar1.Buttons.Add(btnSep);
			toolBar1.Buttons.AddRange(new ToolBarButton[] { btnDelete, btnRefresh });
			base.ShowButtons();
		}

		protected override string GetSmallImageName(string sName)
		{
			if (sName == REFRESH) return "Refresh";
			if (sName == DELETE) return "Delete";
			return base.GetSmallImageName(sName);
		}

		protected override void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (!Visible) return;
			if (e.Button.ToolTipText == REFRESH)
			{
				RefreshServiceButton();
				Database = m_Monitor.Database;
			}
			else if (e.Button.ToolTipText == DELETE)
				m_Monitor.DeleteTask();
			else
				base.toolBar1_ButtonClick(sender, e);
		}
	}
}
