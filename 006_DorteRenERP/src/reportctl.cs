/*
 * Shows stored reports in a list view beside a group tree, with toolbar and context-menu actions
 * to edit, delete and schedule them or to open the web report store. Selecting All Reports or a
 * group node reloads the list through one report database object, and dragging selected reports
 * onto a group node adds them to that group. Toolbar buttons are told apart only by tooltip text,
 * so the localised resource strings act as keys for click dispatch, enabling and icon lookup.
 * Scheduling needs the web server URL and a local install path, read from the registry or asked
 * for.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Data;

using DorteRen.WinConsole;
using DorteRen.Database;
using DorteRen.Utility;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for Reports.
	/// </summary>
	public class ReportsCtl : GroupCtl
	{
		private System.Windows.Forms.ToolBarButton btnReportStore;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton btnRefresh;
		private System.Windows.Forms.ToolBarButton btnDelete;
		private System.Windows.Forms.ToolBarButton btnEdit;
		private System.Windows.Forms.ToolBarButton btnSchedule;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Each string is both a tooltip and the key that identifies its button in
		/// toolBar1_ButtonClick, DisableButtons and GetSmallImageName, so two resources with the
		/// same text would make their buttons indistinguishable.
		/// </summary>
		string HELP = DorteRen.ERP.Properties.Resources.Help;
		string REFRESH = DorteRen.ERP.Properties.Resources.Refresh;
		string DELETE = DorteRen.ERP.Properties.Resources.Delete;
		string EDIT = DorteRen.ERP.Properties.Resources.Edit;
		string SCHEDULE = DorteRen.ERP.Properties.Resources.Schedule;
		string REPORTSTORE = DorteRen.ERP.Properties.Resources.Report_Store;

		ToolBarButton btnHelp = null;
		ToolBarButton btnToolbar1 = null;
		/// <summary>
		/// Used by every load, delete, save and group-membership call in this control; it is built
		/// from LDMS.ConnectionString when the control is created.
		/// </summary>
		ReportListDatabase m_rDB = new ReportListDatabase(LDMS.ConnectionString);

		public ReportsCtl(ToolBar tb, string sName) : base(tb, sName)
		{
			Product = Addon_Group.PRODUCT.ERP;

			InitializeComponent();
			// Buttons are built before the groups load, and LoadGroups ends by clearing the report
			// list, so the control starts with no reports shown.
			BuildButtons();

			LoadSmallImageList(Application.StartupPath + "\\resources\\ERP\\gifs\\");
			LoadGroups();
			SetReportColumns();

			AllowImportExport = false;	//no import/export.  By default it is false
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportsCtl));
			this.SuspendLayout();
			// 
			// ReportsCtl
			// 
			this.Name = "ReportsCtl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}
		#region Utilities
		public override void ShowButtons()
		{
			// An empty toolbar takes the buttons as they are; when it already holds buttons, a new
			// separator is put in front so this set stands apart from them.
			if (toolBar1.Buttons.Count == 0)
				toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[]{btnReportStore, btnSchedule, btnEdit, btnDelete, btnRefresh, btnToolbar1, btnHelp});
			else
			{
				toolBarButton1 = new ToolBarButton();
				toolBarButton1.Style = ToolBarButtonStyle.Separator;
				
				toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[]{toolBarButton1, btnReportStore, btnSchedule, btnEdit, btnDelete, btnRefresh, btnToolbar1, btnHelp});
			}

			// Edit, Schedule, Refresh and Delete start enabled only if a report is already
			// selected.
			DisableButtons(Objects.SelectedItems.Count > 0);
			base.ShowButtons (); //this MUST BE LAST
		}

		private void SetReportColumns()
		{
			Objects.Columns.Clear();
			Objects.Columns.Add("ID", 50, HorizontalAlignment.Left);
			Objects.Columns.Add(DorteRen.ERP.Properties.Resources.Name1, 150, HorizontalAlignment.Left);
			Objects.Columns.Add(DorteRen.ERP.Properties.Resources.Description1, 300, HorizontalAlignment.Left);

			// Column 0 compares as a number, so IDs sort 2, 9, 10 rather than 10, 2, 9; the other
			// two compare as text. The array of three types has to match the three columns added
			// above.
			ListViewColumnSorter lvwColumnSorter = new ListViewColumnSorter();
			ListViewColumnSorter.CompareType[] ctypes = new ListViewColumnSorter.CompareType[3];
			ctypes[0] = ListViewColumnSorter.CompareType.Double;
			ctypes[1] = ListViewColumnSorter.CompareType.String;
			ctypes[2] = ListViewColumnSorter.CompareType.String; 
			lvwColumnSorter.ColumnTypes = ctypes;
			this.Sorter = lvwColumnSorter;	//make this list view sortable
		}

		protected override void LoadGroups()
		{
			Groups.Nodes.Clear();

			// All Reports is added before the base load, so it stays at the top of the tree.
			Groups.Nodes.Add(new ReportAllNode());

			LoadGroups(false);

			// A null node clears the list and loads nothing, so every reload, including Refresh,
			// leaves the report list empty.
			LoadObjects(null);
		}

		/// <summary>
		/// builds the buttons supported.  This is different in group ctl 
		/// where it isn't necessarily supports all buttons
		/// </summary>
		protected override void BuildButtons()
		{
			// The check on btnDelete means a second call reuses the existing buttons instead of
			// creating a new set with the same tooltips.
			if (btnDelete == null)
			{
				btnDelete = new ToolBarButton();
				btnEdit = new ToolBarButton();
				btnRefresh = new ToolBarButton();
				btnSchedule = new ToolBarButton();
				toolBarButton1 = new ToolBarButton();
				btnReportStore = new ToolBarButton();
				toolBarButton1.Style = ToolBarButtonStyle.Separator;

				btnDelete.ToolTipText = DELETE;
				btnEdit.ToolTipText = EDIT;
				btnRefresh.ToolTipText = REFRESH;
				btnSchedule.ToolTipText = SCHEDULE;
				btnReportStore.ToolTipText = REPORTSTORE;

				btnHelp = new ToolBarButton();
				btnHelp.ToolTipText = HELP;
				btnToolbar1 = new ToolBarButton();
				btnToolbar1.Style = ToolBarButtonStyle.Separator;
			}
			base.BuildButtons ();
		}

		protected override void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are matched by tooltip text and anything unmatched goes to the base handler;
			// nothing happens at all while the panel is hidden.
			if (Visible)
			{
				if (String.Compare(e.Button.ToolTipText, REFRESH) == 0)
				{
					RefreshServiceButton();
					LoadGroups();
				}
				else
				if (String.Compare(e.Button.ToolTipText, DELETE) == 0)
				{
					// Delete removes the group when the tree has focus and the selected reports
					// otherwise.
					if (ActiveControl == Groups)
						DeleteGroup(null, null);
					else
						DeleteItems();
				}

				else
				if (String.Compare(e.Button.ToolTipText, SCHEDULE) == 0)
				{
					Schedule();
				}
				else

				if (string.Compare(e.Button.ToolTipText, EDIT) == 0)
					Edit();
				else

				if (string.Compare(e.Button.ToolTipText, REPORTSTORE) == 0)
				{ 
					ShowReportStore();
				}
				else

				if (e.Button.ToolTipText == HELP)
				{
					try
					{
						// Any exception from opening help is swallowed, so the click never fails.
						DorteRen.Utility.Help.OpenHelp("DA_ERP");
					}
					catch {}
				}
				else
				base.toolBar1_ButtonClick (sender, e);

			}
		}

		/// <summary>
		/// opens the report store of the web server
		/// </summary>
		private void ShowReportStore()
		{
			string sURL = GetURL();
			// An empty URL ends the action without opening anything.
			if (sURL.Length == 0)
				return;

			// Opens the store page, a fixed path under the base URL, through the shell.
			ERPFunctions.OpenURL(sURL + "/report/MP_RLDefault.aspx");
		}

		/// <summary>
		/// loads up all of the reports in a group into the listview
		/// </summary>
		/// <param name="nd"></param>
		protected override void LoadObjects(TreeNode nd)
		{
			Objects.Items.Clear();
			
			ReportList ilist = null;
			// A null node, or any node that is neither All Reports nor a group, leaves the list
			// empty; the exact GetType checks mean subclasses of these node types also fall
			// through.
			if (nd == null)
			{
			}
			else
			if (nd.GetType() == typeof(ReportAllNode))
			{
				ilist = m_rDB.GetReportReports();		
			}
			else
			if (nd.GetType() == typeof(GroupAddonTreeNode))
			{
				ilist = m_rDB.GetGroupReports(((GroupAddonTreeNode)nd).Group.Idn);
			}

			if (ilist != null)
			{
				for (int i=0; i<ilist.Count; i++)
				{
					ReportsListViewItem lvitem = new ReportsListViewItem();
					// Assigning Item fills the ID, name and description columns set up by
					// SetReportColumns.
					lvitem.Item = ilist[i];
					lvitem.ImageIndex = 0;
					Objects.Items.Add(lvitem);
				}
			}
		}

		//drag drop

		protected override void GroupDragEnter(System.Windows.Forms.DragEventArgs e)
		{
			// Only an array of report items, as packed by Objects_ItemDrag, is accepted onto the
			// tree.
			if (e.Data.GetDataPresent(typeof(ReportsListViewItem[])))
				e.Effect = DragDropEffects.All;
			else
				e.Effect = DragDropEffects.None;
		}

		protected override void GroupDragOver(System.Windows.Forms.DragEventArgs e, TreeNode nd)
		{
			if (e.Data.GetDataPresent(typeof(ReportsListViewItem[])))
			{
				// Group nodes are the only targets this method marks as droppable.
				if (nd != null)
				if (nd.GetType() == typeof(GroupAddonTreeNode))
					e.Effect = DragDropEffects.All;
			}
		}

		protected override void GroupDrop(System.Windows.Forms.DragEventArgs e, TreeNode nd)
		{
			if (e.Data.GetDataPresent(typeof(ReportsListViewItem[])))
			{
				if (nd != null)
				if (nd.GetType() == typeof(GroupAddonTreeNode))
				{
					ReportsListViewItem[] lvitems = (ReportsListViewItem[])e.Data.GetData(typeof(ReportsListViewItem[]));					

					if (lvitems != null)
					{
						// Each report is added separately, and a failure shows a message and moves
						// on, so part of a drop can succeed; for example, dropping reports 3 and 7
						// where 7 fails adds only 3.
						int gid = ((GroupAddonTreeNode)nd).Group.Idn;
						for (int i=0; i<lvitems.Length; i++)
						{
							if (m_rDB.AddGroupReport(gid, ((ReportsListViewItem)lvitems[i]).Item.ID) == SolneNix.QuabeRex.QuabeRex.NOT_EXIST)
								MessageBox.Show(string.Format(DorteRen.ERP.Properties.Resources.Could_not_add_report_to, lvitems[i].Item.Name, ((GroupAddonTreeNode)nd).Group.Name, m_rDB.LastError));
						}
					}
				}
			}
		}

		protected override void Objects_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			if (Objects.SelectedItems.Count > 0)
			{
				// Selected items are copied into a typed array because the drop handlers look the
				// data up by the ReportsListViewItem[] type.
				ReportsListViewItem[] lvitems = new ReportsListViewItem[Objects.SelectedItems.Count];
				for (int i=0; i<Objects.SelectedItems.Count; i++)
					lvitems[i] = (ReportsListViewItem)Objects.SelectedItems[i]; 
				DoDragDrop (lvitems, DragDropEffects.All);
			}
		}

		protected override string GetSmallImageName(string sName)
		{
			// Maps panel names and button tooltips to image keys; names that match nothing here
			// fall back to the base lookup.
			if (string.Compare(sName, ERPConsole.EVENTLOGS) == 0)
				return "EventLog";
			else
			if (String.Compare(sName, ERPConsole.REPORTS) == 0)
				return "ManageRep";
			else
			if (String.Compare(sName, ERPConsole.RUNREPORTS) == 0)
				return "RunRep";
			else
			if (String.Compare(sName, ERPConsole.INCEXC) == 0)
				return "IncExc";
			else
			if (String.Compare(sName, ERPConsole.ORGAN) == 0)
				return "Organ";
			else
			if (String.Compare(sName, ERPConsole.SOFTWARECOST) == 0)
				return "MoneyReport";
			else
			if (String.Compare(sName, ERPConsole.MONITORTASK) == 0)
				return "Sched_All";
			else
			if (String.Compare(sName, ERPConsole.SORTCTL) == 0)
				return "PowerSort";
			else
			if (String.Compare(sName, EDIT) == 0)
				return "Edit";
			else
			if (string.Compare(sName, DELETE) == 0)
				return "Delete";
			else
			if (string.Compare(sName, REFRESH) == 0)
				return "Refresh";
			else
			if (string.Compare(sName, SCHEDULE) == 0)
				return "Schedule";
			else
			if (string.Compare(sName, REPORTSTORE) == 0)
				return "ReportStore";
			else
				return base.GetSmallImageName (sName);
		}

		protected override void Objects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (Objects.SelectedItems.Count > 0)
				DisableButtons(true);
			else
				DisableButtons(false);
		}

		protected void DisableButtons(bool bEnable)
		{
			for (int i=0; i<toolBar1.Buttons.Count; i++)
			{
				// Buttons are found by tooltip, so bEnable true enables these four and false
				// disables them; Report Store and Help are never touched.
				if (toolBar1.Buttons[i].ToolTipText == EDIT || toolBar1.Buttons[i].ToolTipText == SCHEDULE || toolBar1.Buttons[i].ToolTipText == REFRESH || toolBar1.Buttons[i].ToolTipText == DELETE)
					toolBar1.Buttons[i].Enabled = bEnable;
			}
		}
		#endregion

		#region ctxmenu related
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Delete removes the selected reports from the database, and the key still passes to
			// the base handler afterwards.
			if (e.KeyCode == Keys.Delete)
				if (Objects.SelectedItems.Count > 0)
				{
					DeleteItems();
				}
			base.OnKeyDown (e);
		}

		/// <summary>
		/// delete the selected items in the listview
		/// </summary>
		private void DeleteItems()
		{
			if (Objects.SelectedItems.Count > 0)
			{
				// Walks backwards so that removing an item does not shift those still to be
				// visited; with items 0 to 4 and items 1 and 3 selected, removing 3 leaves item 1
				// at its index. A report whose database delete fails stays in the list and a
				// message is shown.
				for (int i=Objects.Items.Count-1; i>=0; i--)
				{
					if (Objects.Items[i].Selected)
					{
						bool bRemove = false;
						int pid = ((ReportsListViewItem)Objects.Items[i]).Item.ID;
						if (!m_rDB.DeleteReport(pid))
						{
							MessageBox.Show(string.Format(DorteRen.ERP.Properties.Resources.Could_not_delete_report, pid.ToString()));
						}
						else
							bRemove = true;

						if (bRemove)
							Objects.Items.Remove(Objects.Items[i]);
					}	
				}				
			}
		}

		protected override void AddGroup(object sender, EventArgs e)
		{
			TreeNode nd = Groups.SelectedNode;
			// Adding a group is blocked while All Reports is selected; any other selection, or
			// none, goes to the base.
			if (nd != null && nd.GetType() == typeof(ReportAllNode))
			{
			}
			else
				base.AddGroup (sender, e);
		}
		
		protected override void BuildCtxMenu(ListViewItem lv)
		{
			// The menu is rebuilt on every call; group nodes get an extra remove-from-group entry,
			// and other node types get an empty menu.
			ctxMenu.MenuItems.Clear();

			TreeNode nd = Groups.SelectedNode;
			if (nd.GetType() == typeof(ReportAllNode))
			{
				ctxMenu.MenuItems.Add(DELETE, new EventHandler(DeleteReport));
				ctxMenu.MenuItems.Add(EDIT, new EventHandler(EditReport));
				ctxMenu.MenuItems.Add(SCHEDULE, new EventHandler(ScheduleReport));
			}
			else
			if (nd.GetType() == typeof(GroupAddonTreeNode))
			{
				ctxMenu.MenuItems.Add(DELETE, new EventHandler(DeleteReport));
				ctxMenu.MenuItems.Add(EDIT, new EventHandler(EditReport));
				ctxMenu.MenuItems.Add(SCHEDULE, new EventHandler(ScheduleReport));
				ctxMenu.MenuItems.Add(REMOVEGROUP, new EventHandler(RemoveFromGroup));
			}
		}

		private void DeleteReport(object sender, EventArgs e)
		{
			DeleteItems();
		}

		private void EditReport(object sender, EventArgs e)
		{
			Edit();
		}

		private void ScheduleReport(object sender, EventArgs e)
		{
			Schedule();
		}

		/// <summary>
		/// remove the selected items in the listview from the selected group
		/// </summary>
		private void RemoveFromGroup(object sender, EventArgs e)
		{
			// The selected node is cast to a group node, so this is meant to run only from the
			// menu built for group nodes.
			if (Groups.SelectedNode == null || Objects.SelectedItems.Count == 0)
				return;

			Addon_Group group = ((GroupAddonTreeNode)Groups.SelectedNode).Group;

			// Iterates backwards because removing an item from the list also drops it from the
			// selection and shifts later indices; a failed database removal keeps the item and
			// shows the error.
			for (int i=Objects.SelectedItems.Count-1; i>=0; i--)
			{
				ReportsListViewItem lvitem = (ReportsListViewItem)Objects.SelectedItems[i];
				if (m_rDB.DeleteGroupReport(group.Idn, lvitem.Item.ID))
				{					
					Objects.Items.Remove(lvitem);
				}
				else
					MessageBox.Show(string.Format(DorteRen.ERP.Properties.Resources.Could_not_remove_report, lvitem.Item.Name, m_rDB.LastError));
			}
		}

		#endregion

		#region Sub Functions
		protected override void Groups_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (Groups.SelectedNode != null)
			{
				// All Reports and a group whose full path equals the favourites path allow only
				// Refresh; other groups also allow Delete, which then acts on the group when the
				// tree has focus. Edit and Schedule stay off until a report is selected.
				if (Groups.SelectedNode.GetType() == typeof(ReportAllNode) 
					|| (Groups.SelectedNode.GetType() == typeof(GroupAddonTreeNode) 
					&& Groups.SelectedNode.FullPath == GroupCtl.FAVORITES)
					)
				{
					btnEdit.Enabled = btnSchedule.Enabled = btnDelete.Enabled = false;
					btnRefresh.Enabled = true;
				}
				else
				{
					btnDelete.Enabled = btnRefresh.Enabled = true;
					btnEdit.Enabled = btnSchedule.Enabled = false;
				}

			}
			else
				DisableButtons(false);

			base.Groups_AfterSelect (sender, e);
		}

		/// <summary>
		/// gets the base url of the web server
		/// </summary>
		/// <returns></returns>
		private string GetURL()
		{
			return EnterURLForm.GetURL (Database);
		}

		private void Schedule()
		{
			// Only the first selected report is scheduled.
			if (Objects.SelectedItems.Count == 0)
				return;

			ReportsListViewItem rlvItem = (ReportsListViewItem)Objects.SelectedItems[0];

			// The URL is checked before the install path, so an empty URL stops the action before
			// the user is asked for a path.
			string sURL = GetURL();	//returns url to web server
			if (sURL.Length == 0)
				return;

			ScheduleWizForm sform = new ScheduleWizForm();

			string sPath = GetPath();
			if (sPath.Length == 0)
				return;

			// The job file is the report's "filename" entry with ".ini" added; for example,
			// "sales" gives "sales.ini".
			sform.Filename = rlvItem.Item.Items["filename"] + ".ini";			

			// SubItems[1] is the name column filled by the item's Item setter.
			sform.lblJob.Text = rlvItem.SubItems[1].Text;
			// The job runs SCHEDREP.EXE from the install's bin folder with this report's execute
			// URL; for example, ID 42 gives the base URL followed by
			// /report/MP_Report_Exec.ASPX?RunReport=42.
			sform.SetScript(@sPath + "\\bin\\SCHEDREP.EXE", sURL   + @"/report/MP_Report_Exec.ASPX?RunReport=" + (rlvItem.Item.ID).ToString()   );
			sform.ShowDialog();

			sform.Close();
		}

		private void Edit()
		{
			if (Objects.SelectedItems.Count == 0)
				return;

			// Only the first selected report is edited, in a dialog owned by the parent control.
			ReportsListViewItem rlvItem = (ReportsListViewItem)Objects.SelectedItems[0];
			
			EditReportForm eform = new EditReportForm();
			eform.Report = rlvItem.Item;
			eform.ShowDialog(Parent);
			// The edited report is saved to the database only when the dialog was not cancelled.
			if (!eform.Cancelled)
			{
				m_rDB.SaveReport(eform.Report);
			}
			eform.Close();
		}

		private string GetPath()
		{
			// The install directory comes from the WEBDIR value under HKEY_LOCAL_MACHINE; if it is
			// empty the user is asked, and an empty answer makes Schedule stop.
			string sPath = Registry.GetStringValue ("HKEY_LOCAL_MACHINE", "Software\\DorteRen\\ExecRP", "WEBDIR");

			if (sPath.Length == 0)
			{
				WebDirForm wform = new WebDirForm();
				wform.ShowDialog(Parent);
				sPath = wform.Path;
				wform.Close();
			}
			return sPath;
		}

		#endregion

	} //end of Reports

	public class ReportAllNode : TreeNode
	{
		/// <summary>
		/// The fixed node that lists every report; its selected icon (1) differs from its normal
		/// icon (0).
		/// </summary>
		public ReportAllNode() : base()
		{
			Text = DorteRen.ERP.Properties.Resources.All_Reports;
			ImageIndex = 0;
			SelectedImageIndex = 1;
		}
	}
}
