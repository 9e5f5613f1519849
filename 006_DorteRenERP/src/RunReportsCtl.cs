/*
 * Presents report groups as a tree and the selected group's subgroups and reports as a list, and
 * turns toolbar clicks, context menus, double-click or Enter, and drag-drop into running,
 * creating, copying, editing, deleting, importing and exporting reports. Tree node FullPath
 * strings are the shared key: nodes under "Reports\User" belong to user reports, and their
 * subgroup is that path with the prefix and one backslash removed. RefreshReports rebuilds the
 * tree from every group string in the database, and RefreshList fills the list for the selected
 * node. Changes to the database are followed by one or both of these refreshes. Buttons are
 * matched by tooltip text, and after each selection change the helpers at the end recompute which
 * of Run, Edit and Delete are enabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SolneNix.Utility;
using System.IO;
using DorteRen.Database;
using DorteRen.Database.Common;
using DorteRen.WinConsole;
using DorteRen.Utility;


namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for RunReportsCtl.
	/// </summary>
	public class RunReportsCtl : ELToolBarCtl
	{
		private ToolBarButton toolBarButton1;
		private ToolBarButton btnRefresh;
		private ToolBarButton btnRun;
		private ToolBarButton btnCreate;
		private ToolBarButton btnGroup;
		private ToolBarButton btnDelete;
		private ToolBarButton btnEdit;
		private ToolBarButton btnSettings;
		/// <summary>
		/// These resource strings act as identifiers as well as labels. Each is set as a button's
		/// ToolTipText or a menu item's text, and the click handlers find the action by comparing
		/// that text again.
		/// </summary>
		private string REFRESH = DorteRen.ERP.Properties.Resources.Refresh;
		private string RUN = DorteRen.ERP.Properties.Resources.Run;
		private string CREATE = DorteRen.ERP.Properties.Resources.Create_Report;
		private string COPY = DorteRen.ERP.Properties.Resources.Copy_Report;
		private string CREATEGROUP = DorteRen.ERP.Properties.Resources.Create_Group;
		private string DELETE = DorteRen.ERP.Properties.Resources.Delete;
		private string EDIT = DorteRen.ERP.Properties.Resources.Edit_Report;
		private string EDIT2 = DorteRen.ERP.Properties.Resources.Edit;
		private string USER = DorteRen.ERP.Properties.Resources.USER;
		private string ERP = DorteRen.ERP.Properties.Resources.ERP;
		private string SETTINGS = DorteRen.ERP.Properties.Resources.Settings;
		private string EXPORT = DorteRen.ERP.Properties.Resources.Export;
		private string IMPORT = DorteRen.ERP.Properties.Resources.Import;
		/// <summary>
		/// Product name given to user-created reports, and the owner name passed to the group calls
		/// on m_Db.
		/// </summary>
		private const string USER2 = "User";
		/// <summary>
		/// Tree path of the user branch. For "Reports\User\Sales\Q1", Substring(USERPATH.Length+1)
		/// skips the 12 prefix characters plus the backslash and yields the subgroup "Sales\Q1".
		/// </summary>
		private const string USERPATH = @"Reports\User";
		/// <summary>
		/// Together with ASSETCONTROL, this prefix lets RunReport choose which license key to
		/// check.
		/// </summary>
		private const string COMBINEDPATH = @"Reports\Combined";
		private const string ASSETCONTROL = @"Reports\Asset Control";
		private DorteRen.Database.Common.ArrowTreeView tvReports;
		private Splitter splitter1;
		private ListView lvObjects;
		private ColumnHeader columnHeader1;
		private ImageList imageList1;
		private ColumnHeader columnHeader2;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// CreateReport sets this to null before showing its wizard. If it holds a report once the
		/// wizard closes, that report is run immediately.
		/// </summary>
		public static ReportSItem PreviewReport;
		
		/// <summary>
		/// Built once from the LDMS connection string and used for all group and report queries
		/// here. EditReport opens a second connection of its own.
		/// </summary>
		private ReportSDatabase m_Db = new ReportSDatabase(DorteRen.Database.LDMS.ConnectionString);
		/// <summary>
		/// Indices into imageList1, which holds three images.
		/// </summary>
		private enum IMAGEIDX {
			FOLDER = 0,
			MULTI = 1,
			REPORT = 2
		}
		/// <summary>
		/// One menu shared by the tree and the list. It is rebuilt on right mouse down and shown on
		/// right mouse up.
		/// </summary>
		protected ContextMenu ctxMenu = new ContextMenu();
		/// <summary>
		/// Holds the drop target only while a dropped report is being copied. EditReport(true)
		/// reads it to choose the copy's subgroup.
		/// </summary>
		private TreeNode m_CopyNd = null;

		public RunReportsCtl(ToolBar tb, string sName) : base(tb, sName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent because the handlers below attach to controls that
			// only exist once it has run.
			BuildButtons();
			tvReports.AfterSelect += new TreeViewEventHandler(tvReports_AfterSelect);
			lvObjects.DoubleClick += new EventHandler(lvObjects_DoubleClick);
			lvObjects.MouseDown += new MouseEventHandler(lvObjects_MouseDown);
			lvObjects.MouseUp += new MouseEventHandler(lvObjects_MouseUp);
			lvObjects.SelectedIndexChanged += new EventHandler(lvObjects_SelectedIndexChanged);
			lvObjects.KeyUp += new KeyEventHandler(lvObjects_KeyUp);
			lvObjects.ItemDrag += new ItemDragEventHandler(lvObjects_ItemDrag);
			// load image list
			base.LoadSmallImageList(Application.StartupPath + @"\resources\ERP\gifs\");
			this.tvReports.BeforeLabelEdit +=new NodeLabelEditEventHandler(tvReports_BeforeLabelEdit);
			this.tvReports.AfterLabelEdit +=new NodeLabelEditEventHandler(tvReports_AfterLabelEdit);
			tvReports.MouseDown +=new MouseEventHandler(tvReports_MouseDown);
			tvReports.MouseUp +=new MouseEventHandler(tvReports_MouseUp);

			tvReports.DragEnter +=new DragEventHandler(tvReports_DragEnter);
			tvReports.DragOver +=new DragEventHandler(tvReports_DragOver);
			tvReports.DragDrop +=new DragEventHandler(tvReports_DragDrop);

		}

		#region Drag and Drop

		/// <summary>
		/// Only a dragged report list item is accepted. Folder items never start a drag, so they
		/// never arrive here.
		/// </summary>
		void tvReports_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(ReportSSListViewItem)))
				e.Effect = DragDropEffects.All;
		}
		/// <summary>
		/// Drop feedback is allowed only over a node in the user branch. Everywhere else, including
		/// empty space, shows no effect.
		/// </summary>
		void tvReports_DragOver(object sender, DragEventArgs e)
		{
			// get our point in screen coordinates
			Point p = tvReports.PointToClient(new Point(e.X, e.Y));
			// find out if the mouse is over an item
			TreeNode nd = tvReports.GetNodeAt(p.X, p.Y);
			if (nd == null) 
				e.Effect = DragDropEffects.None;
			else
			if (nd.FullPath.StartsWith(USERPATH)) 
				e.Effect = DragDropEffects.All;
			else
				e.Effect = DragDropEffects.None;

		}
		void tvReports_DragDrop(object sender, DragEventArgs e)
		{
			// check for format support
			if (e.Data.GetDataPresent(typeof(ReportSSListViewItem))) {
				// get our point in screen coordinates
				Point p = tvReports.PointToClient(new Point(e.X, e.Y));
				// find out if the mouse is over an item
				TreeNode nd = tvReports.GetNodeAt(p.X, p.Y);
				if (nd == null) return;
				// The dropped item is handled in one of two ways. A user report is moved: dropping
				// on "Reports\User\Sales" sets its subgroup to "Sales", and dropping on
				// "Reports\User" itself gives "". Any other product is copied into the user branch
				// instead.
				if (nd.FullPath.ToUpper().StartsWith(USERPATH.ToUpper()))
				{
					ReportSSListViewItem lv = (ReportSSListViewItem)e.Data.GetData(typeof(ReportSSListViewItem));
					if (lv.Item.Product.ToUpper() == USER2.ToUpper())
					{
						if (m_Db.ChangeReportSubGroup(lv.Item.ID, nd.FullPath.Length > USERPATH.Length ? nd.FullPath.Substring(USERPATH.Length+1) : ""))
							RefreshList();
						else
							MessageBox.Show(DorteRen.ERP.Properties.Resources.Could_not_move_report + m_Db.LastError);
					}
					else
					{
						// EditReport copies the first selected list item. The dragged item is that
						// item, because ItemDrag only starts on SelectedItems[0]. m_CopyNd is
						// cleared right after so later copies do not reuse the target.
						m_CopyNd = nd;
						EditReport(true);
						m_CopyNd = null;
					}
				}
			}
		}
		/// <summary>
		/// Starts a drag only for a report item. The drag offers Copy, and the tree's DragEnter
		/// answers with All.
		/// </summary>
		private void lvObjects_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			if (lvObjects.SelectedItems.Count > 0)
			{
				if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem)) 
					DoDragDrop(lvObjects.SelectedItems[0], DragDropEffects.Copy);
			}
		}

		#endregion

		#region Start of Report Editing

		private void tvReports_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// A null label means the user left the edit without typing anything. An empty label is
			// rejected as well.
			if (e.Label == null || e.Label.Length == 0)
			{
				e.CancelEdit = true;
				return;
			}
			// During this event the node still carries its old text, so FullPath gives the old
			// path. For "Reports\User\Sales\Q1" renamed to "Q2", newstr keeps the old path
			// "Sales\Q1" and str becomes "Sales\Q2"; a top-level group is simply replaced by the
			// label.
			string str = e.Node.FullPath;
			str = str.Substring(USERPATH.Length+1);
			string newstr = str;
			if (str.IndexOf(@"\") > -1)
			{
				str = str.Substring(0, str.LastIndexOf(@"\") + 1);
				str += e.Label;
			}
			else
				str = e.Label;
			if (m_Db.DoesGroupExist(USER2, str)) 
			{
				e.CancelEdit = true;
				MessageBox.Show(Properties.Resources.Group_already_exists, DorteRen.ERP.Properties.Resources.Error);
				return;
			}
			// The old path is passed first and the new path second, and only after the duplicate
			// check has passed.
			m_Db.UpdateGroup(USER2, newstr, str);
		}

		void tvReports_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Only nodes strictly below "Reports\User" can be renamed. The root, the user node
			// itself and every other branch refuse the edit.
			if (!e.Node.FullPath.StartsWith(USERPATH) || !(e.Node.FullPath.Length > USERPATH.Length)) 
				e.CancelEdit = true;
		}


		private void lvObjects_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (lvObjects.SelectedItems.Count == 0) return;
				// Enter behaves exactly like a double-click on the selected item.
				lvObjects_DoubleClick(sender, e);
			}
		}

		private void lvObjects_DoubleClick(object sender, EventArgs e)
		{
			if (lvObjects.SelectedItems.Count == 0) return;
			// A report item runs. A folder item opens the child tree node with the same text, so
			// the list behaves like a folder browser.
			if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem)) 
				RunReport(((ReportSSListViewItem)lvObjects.SelectedItems[0]).Item);

			else
				SelectNode(lvObjects.SelectedItems[0].Text);
		}

		private string GetURL()
		{
			// Returns the web directory the report URL is built on. RunReport stops when this
			// comes back empty.
			return EnterURLForm.GetURL((SingleDatabase)Database);
		}

		private void CheckERPUser()
		{
			// When MP_Serv.IsMPCore is set and no user is logged in, the login dialog is shown
			// before the report is launched.
			if (MP_Serv.IsMPCore)
			{
				string usr = LoginInfo.User;
				if (usr == null || usr.Length == 0)
				{
					LoginInfo fm = new LoginInfo();
					fm.ShowDialog();
				}
			}
		}
		private void RunReport(ReportSItem ri)
		{
			if (ri == null) return;
			string webdir = GetURL();
			if (webdir.Length == 0) return;
			
			string str = ri.URL;
			bool bHasKey = false;
			CheckERPUser();
			// Chooses which license key to check. Reports in the user or combined branches, or
			// with the user product, check the same shared product key. The asset control branch
			// checks its own key. Every other report checks its own Product. This relies on the
			// tree having a selected node.
			if (tvReports.SelectedNode.FullPath.StartsWith(USERPATH) ||
				tvReports.SelectedNode.FullPath.StartsWith(COMBINEDPATH) ||
				ri.Product == USER2)
				bHasKey = m_Db.DoesKeyExistForProduct(Products.Product.EvALe);
			else if (tvReports.SelectedNode.FullPath.StartsWith(ASSETCONTROL)) 
				bHasKey = m_Db.DoesKeyExistForProduct(Products.Product.AssetControl);
			else
				bHasKey = m_Db.DoesKeyExistForProduct(ri.Product);

			if (!bHasKey)
			{
				// Without a key, only the sample URL can be opened, and the message says so only
				// when a sample exists.
				str = ri.SampleURL;
				string strError = DorteRen.ERP.Properties.Resources.This_product_is_not_currently;
				if (str.Length > 0)
					strError += DorteRen.ERP.Properties.Resources.You_may_only_view_sample;
				MessageBox.Show(strError, 
					DorteRen.ERP.Properties.Resources.Product_not_Installed, 
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
				str = str.Replace("[ID]", ri.ID.ToString());
			// With no key and no sample URL, str is empty and nothing is opened.
			if (str.Length > 0)
			{
				//launch the report in the web browser
				ERPFunctions.OpenURL(webdir + "/report/" + str);
			}
		}

		/// <summary>
		/// Expands the selected node and selects the first child whose text matches. Setting
		/// SelectedNode raises AfterSelect, which also updates the button state.
		/// </summary>
		private void SelectNode(string sText)
		{
			if (tvReports.SelectedNode == null) return;
			tvReports.SelectedNode.Expand();
			
			if (tvReports.SelectedNode.Nodes != null) 
			{
				for (int j=0;j<tvReports.SelectedNode.Nodes.Count;j++)
				{
					
					if (tvReports.SelectedNode.Nodes[j].Text == sText) 
					{
						tvReports.SelectedNode = tvReports.SelectedNode.Nodes[j];
						tvReports.SelectedNode.Expand();
						RefreshList();
						return;
					}
				}
			} 
		}

		#endregion

		#region Handlers for Refreshes

		private void tvReports_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (e.Node != null) 
			{
				RefreshList();
				DisableCreate(e.Node);
			}
			// Delete is enabled only for a group below "Reports\User", which are the same nodes
			// BeforeLabelEdit lets the user rename.
			if (e.Node.FullPath.StartsWith(USERPATH) && e.Node.FullPath.Length > USERPATH.Length)
				DisableButton(true, DELETE);
			else
				DisableButton(false, DELETE);
		}

		private void DisableCreate(TreeNode tn)
		{
			if (tn != null)
			{
				if (tn.FullPath.StartsWith(USERPATH))
				{
					// DisableReports recomputes Run and Edit from the current list selection and
					// tree node.
					DisableReports(true);
					return;
				}
			}
			DisableReports(false);
		}

		#endregion

		private AttributeForm2 m_AttrForm = null;
		/// <summary>
		/// Passed on to the create and edit wizards.
		/// </summary>
		public AttributeForm2 AttrForm
		{
			get { return m_AttrForm; }
			set { m_AttrForm = value; }
		}

		#region Code to Build the Tool Bar and to Refresh the System Tree and List Data

		#region auto generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunReportsCtl));
			this.tvReports = new DorteRen.Database.Common.ArrowTreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.lvObjects = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// tvReports
			// 
			this.tvReports.AllowDrop = true;
			resources.ApplyResources(this.tvReports, "tvReports");
			this.tvReports.HideSelection = false;
			this.tvReports.ImageList = this.imageList1;
			this.tvReports.LabelEdit = true;
			this.tvReports.Name = "tvReports";
			this.tvReports.ShowRootLines = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			// 
			// splitter1
			// 
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// lvObjects
			// 
			this.lvObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			resources.ApplyResources(this.lvObjects, "lvObjects");
			this.lvObjects.HideSelection = false;
			this.lvObjects.MultiSelect = false;
			this.lvObjects.Name = "lvObjects";
			this.lvObjects.SmallImageList = this.imageList1;
			this.lvObjects.UseCompatibleStateImageBehavior = false;
			this.lvObjects.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// RunReportsCtl
			// 
			this.Controls.Add(this.lvObjects);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.tvReports);
			this.Name = "RunReportsCtl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		/// <summary>
		/// Rebuilds the whole tree from the group strings in the database. Clearing it drops the
		/// selection, so RefreshList shows nothing until a node is selected again.
		/// </summary>
		private void RefreshReports()
		{
			// clear all the nodes (Mono keeps a cleared tree's selected node, whose path then fails)
			tvReports.SelectedNode = null;
			tvReports.Nodes.Clear();
			// add the root nodes to this tree
			TreeNode username = tvReports.Nodes.Add("Reports");
			username.ImageIndex = username.SelectedImageIndex = (int)IMAGEIDX.MULTI;
			// Each group is a backslash path. "User\Sales" becomes Reports > User > Sales, and
			// existing nodes are reused through MPTreeNode.NodeExists.
			string[] gps = m_Db.GetAllGroups();
			// With no groups, the method returns before expanding the root and before resetting
			// Delete.
			if (gps == null) return;
			if (gps.Length == 0) return;
			
			for (int i=0;i<gps.Length;i++)
			{
				TreeNode cur = username;
				string[] sGroups = gps[i].Split(@"\".ToCharArray());
				if (sGroups != null)
				{
					for (int x = 0;x < sGroups.Length;x++)
					{
						// Empty segments are skipped, so leading, trailing or doubled backslashes
						// add no blank nodes.
						if (sGroups[x] != null && sGroups[x].Length > 0)
						{
							// Any node that receives a child gets the multi image. Newly added
							// nodes start with the folder image.
							cur.ImageIndex = cur.SelectedImageIndex = (int)IMAGEIDX.MULTI;
							TreeNode nd = MPTreeNode.NodeExists(cur, sGroups[x]);
							if (nd == null) 
							{
								nd = cur.Nodes.Add(sGroups[x]);
								nd.ImageIndex = (int)IMAGEIDX.FOLDER;
							}
							cur = nd;
						}
					}
				}
			}
			username.Expand();
			DisableButton(false, DELETE);
		}

		/// <summary>
		/// Run is disabled first, and the list is then rebuilt. Child nodes are added as plain
		/// items that act as folders, and reports are added as ReportSSListViewItem.
		/// </summary>
		private void RefreshList()
		{
			DisableButtons(false);
			lvObjects.Items.Clear();
			if (tvReports.SelectedNode == null) return;
			if (tvReports.SelectedNode.Nodes != null) 
			{
				foreach (TreeNode nd in tvReports.SelectedNode.Nodes)
				{
					ListViewItem lv = lvObjects.Items.Add(nd.Text);
					lv.ImageIndex = nd.ImageIndex;
				}
			}
			// get reports in group
			string str = tvReports.SelectedNode.FullPath;
			if (str.IndexOf(@"\") > -1)
			{
				str = str.Substring(str.IndexOf(@"\")+1);
				string gp = str;
				string nm = "";
				if (str.IndexOf(@"\") > -1)
				{
					gp = str.Substring(0, str.IndexOf(@"\"));
					nm = str.Substring(str.IndexOf(@"\")+1);
				}
				ReportSItem[] repts = m_Db.GetReportsForGroup(gp, nm);
				if (repts == null) return;
				
				for (int i=0; i<repts.Length;i++)
				{
					// Only named reports whose SubGroup matches nm exactly are listed. Reports in
					// deeper subgroups appear under their own nodes instead.
					if (repts[i].Name != null && repts[i].Name.Length > 0 && nm == repts[i].SubGroup)
					{
						ReportSSListViewItem li = new ReportSSListViewItem();
						li.Item = repts[i]; li.ImageIndex = (int)IMAGEIDX.REPORT;
						lvObjects.Items.Add(li);
					}
				}
			}
		}
		#endregion

		#region Button processing and Actions for buttons
		protected override void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			//evaluate the Button property to determine which button was clicked
			if (this.Visible)
			{
				if (string.Compare(e.Button.ToolTipText, REFRESH) == 0)
				{
					RefreshServiceButton();
					RefreshReports();
					RefreshList();
				} 
				else if (string.Compare(e.Button.ToolTipText, RUN) == 0)
				{
					if (lvObjects.SelectedItems.Count > 0)
					{
						if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem)) 
							RunReport(((ReportSSListViewItem)lvObjects.SelectedItems[0]).Item);
					}
				} 
				else if (string.Compare(e.Button.ToolTipText, CREATE) == 0)
				{
					CreateReport(false);
				} 
				else if (string.Compare(e.Button.ToolTipText, CREATEGROUP) == 0)
				{
					CreateGroup();
				} 
				else if (string.Compare(e.Button.ToolTipText, DELETE) == 0)
				{
					DeleteItem();
				} 
				else if (string.Compare(e.Button.ToolTipText, EDIT) == 0)
				{
					EditReport();
				} 
				else if (string.Compare(e.Button.ToolTipText, SETTINGS) == 0)
				{
					SetSettings();
				}
				else
					base.toolBar1_ButtonClick(sender, e);
			}
		}

		private void SetSettings()
		{
			// Opens the settings dialog on the same Database after loading its current values.
			RunSettings rs = new RunSettings();
			rs.Database=Database;
			rs.LoadSettings();
			rs.ShowDialog(Parent);
			rs.Close();
		}

		private void EditReport()
		{
			EditReport(false);
		}

		/// <summary>
		/// Used both to edit and to copy; bCopy selects copying. The report is read again by ID
		/// through a separate connection built from Database, so the editor works on full stored
		/// data rather than the list's item.
		/// </summary>
		private void EditReport(bool bCopy)
		{
			if (lvObjects.SelectedItems.Count > 0)
			{
				if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem))
				{
					// edit the report.
					ReportSItem ri1 = ((ReportSSListViewItem)lvObjects.SelectedItems[0]).Item;
					string url = ri1.URL;
					int ndx = 0;
					if ((ndx = url.ToUpper().IndexOf("CR=")) > 0)
						url = url.Substring(ndx+3);
					else if (url.IndexOf("?") > -1)
						url = url.Substring(url.IndexOf("?"));
					if (url.IndexOf("&") > -1) 
						url = url.Substring(0, url.IndexOf("&")-1);
					int i = ri1.ID;
					ReportSItem ri = null;
					try 
					{
						ReportSDatabase db = new ReportSDatabase(((SolneNix.QuabeRex.QuabeRex)Database).GetConString());
						ri = db.GetReport(i);
						// A report whose run file is mp_vistareport.aspx gets a VistaReport as its
						// first item, unless it was already read as one.
						if (ri[0].ReportRunFile.ToUpper() == "mp_vistareport.aspx".ToUpper() && !(ri[0] is VistaReport)) // one read as such keeps its items
						{
							ri[0] = new VistaReport();
						}
					} 
					catch { 
						string webdir = ERPFunctions.GetWEBDIR(((Form)Parent).Owner);
						if (webdir.Length > 0)
						{
							
						}
					}
					if (bCopy)
					{
						// A copy of another product's report becomes a user report. It goes into
						// the drop target's subgroup when a node below "Reports\User" was given,
						// and into the user root otherwise. Copies of user reports keep their
						// subgroup.
						if (ri.Product != USER2)
						{
							ri.Product = USER2;
							if (m_CopyNd != null && m_CopyNd.FullPath.Length > USERPATH.Length)
								ri.SubGroup = m_CopyNd.FullPath.Substring(USERPATH.Length+1);
							else
								ri.SubGroup = "";
						}
						// Both the report name and the first item's title get the copy prefix.
						ri.Name = DorteRen.ERP.Properties.Resources.Copy_of + ri.Name;
						ri[0].ReportTitle = DorteRen.ERP.Properties.Resources.Copy_of + ri[0].ReportTitle;
					}
					// The exact type is compared here, so subclasses do not reach this wizard.
					// Only a plain ReportSItem or a VistaXMLReport opens an editor.
					if (ri.GetType() == typeof(ReportSItem))
					{
						if (ri[0].NoDAL)
						{
							// Defaults to No, so pressing Enter leaves the SQL-only report
							// unedited.
							DialogResult rst = MessageBox.Show(DorteRen.ERP.Properties.Resources.This_report_uses_the_SQL, DorteRen.ERP.Properties.Resources.SQL_Only, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
							if (rst == DialogResult.No) {
								return;
							}
						}
						else if (ri[0].DLLName != null && ri[0].DLLName.Length > 0)
						{
							MessageBox.Show(DorteRen.ERP.Properties.Resources.This_reports_uses_special_dll, DorteRen.ERP.Properties.Resources.Limited_mofications_allowed);
						}
						CreateReportWiz2 rwiz2 = new CreateReportWiz2();
						rwiz2.AttrForm = AttrForm;
						rwiz2.Database = m_Db; rwiz2.NoBack = false;
						rwiz2.Report = ri;
						rwiz2.UpdateForm();
						rwiz2.StartPosition = FormStartPosition.CenterParent;
						rwiz2.ShowDialog(Parent);
						// The list is refreshed after the modal wizard returns and before it is
						// closed, so saved changes show at once.
						RefreshList();
						rwiz2.Close();
					}
					if (ri.GetType() == typeof(VistaXMLReport))
					{
						VistaReportWiz0 rw0 = new VistaReportWiz0();
						// Product and subgroup come from the listed item ri1, while the report
						// content comes from ri.
						rw0.Product = ri1.Product;
						rw0.SubGroup = ri1.SubGroup;
						rw0.Report = (VistaXMLReport)ri;
						rw0.Database = m_Db;
						rw0.UpdateForm();
						rw0.ShowDialog(Parent);
						RefreshList();
						rw0.Close();
					}
				}
			}
		}

		private void DeleteFolder()
		{
			string str = "";
			TreeNode nd = tvReports.SelectedNode;

			// With a list item selected, the group to delete is the node's subgroup plus that
			// item's text. For example, node "Reports\User\Sales" with item "Q1" gives "Sales\Q1",
			// and at the user root the item text is used alone. With no list item, the node's own
			// subgroup is deleted.
			if (lvObjects.SelectedItems.Count > 0 && nd != null)
			{
				if (nd.FullPath.Length > USERPATH.Length)
					str = nd.FullPath.Substring(USERPATH.Length+1) + @"\" + lvObjects.SelectedItems[0].Text;
				else
					str = lvObjects.SelectedItems[0].Text;
			}
			else
			{
				if (nd != null)
				{
					if (nd.FullPath.Length > USERPATH.Length)
					{
						if (nd.FullPath.Length > USERPATH.Length)
							str = nd.FullPath.Substring(USERPATH.Length+1);
					}
				}
			}
			// Nothing is deleted when no subgroup was found, for example at the user root. The
			// tree is rebuilt in either case.
			if (str.Length > 0)
				m_Db.DeleteSubGroup(USER2, str);
			RefreshReports();
		}

		private void DeleteItem()
		{
			bool bdel = false;
			if (lvObjects.SelectedItems.Count > 0)
			{
				// Report items are deleted by ID. A folder item deletes its group through
				// DeleteFolder, which reads SelectedItems[0].
				for (int i=0;i<lvObjects.SelectedItems.Count;i++)
				{
					if (lvObjects.SelectedItems[i].GetType() == typeof(ReportSSListViewItem))
					{
						m_Db.DeleteReport(((ReportSSListViewItem)lvObjects.SelectedItems[i]).Item.ID);
					}
					else
					{
						DeleteFolder();
						bdel = true;
					}
				}
			}
			else if (tvReports.SelectedNode != null)
			{
				DeleteFolder();
				bdel = true;
			}
			// The tree is rebuilt again only if a group was removed. RefreshList then runs on
			// whatever node is still selected.
			if (bdel) RefreshReports();
			RefreshList();
		}

		/// <summary>
		/// Returns the next free default group name among the children of tn, or among the root
		/// nodes when tn is null. The number is one past the largest numeric suffix found, starting
		/// from 1. Suffixes 3 and 7 give 8, and no numbered siblings gives 2. Suffixes that are not
		/// numbers, and an empty suffix, make Convert throw and are ignored.
		/// </summary>
		private string GetNextGroupName(TreeNode tn)
		{
			string str = DorteRen.ERP.Properties.Resources.New_Group;
			int i = 1;
			
			TreeNodeCollection tnc=null; 
			if (tn == null) tnc = tvReports.Nodes;
			else tnc = tn.Nodes;
			for (int x=0;x<tnc.Count;x++)
			{
				if (tnc[x].Text.StartsWith(str))
				{
					try
					{
						int j = Convert.ToInt32(tnc[x].Text.Substring(str.Length));
						if (j > i) i = j;
					}
					catch { }
				}
			}
			i++;
			return str + i.ToString();
		}

		private void CreateGroup()
		{
			TreeNode nd = tvReports.SelectedNode;
			if (nd == null) return;
			// Outside the user branch, the new group goes under the "Reports\User" child of the
			// first root node. If that node cannot be found, nothing is created.
			if (!nd.FullPath.StartsWith(USERPATH))
			{
				nd = tvReports.Nodes[0];
				for (int i=0;i<nd.Nodes.Count;i++) if (nd.Nodes[i].FullPath == USERPATH) { nd = nd.Nodes[i]; break; }
				if (nd.FullPath != USERPATH) return;
			}
			string str = GetNextGroupName(nd);
			string path = nd.FullPath;
			if (path.Length > USERPATH.Length)
				path = path.Substring(USERPATH.Length+1);
			else
				path = "";
			if (path.Length > 0) path += @"\";
			// The group is stored before its node is added. The label edit started below then
			// renames it through AfterLabelEdit, which updates the stored path.
			m_Db.AddGroup(USER2, path + str);
			TreeNode cnd = nd.Nodes.Add(str);
			cnd.ImageIndex = cnd.SelectedImageIndex = (int)IMAGEIDX.FOLDER;
			cnd.Parent.Expand();
			tvReports.SelectedNode = cnd;
			tvReports.LabelEdit = true;
			cnd.BeginEdit();
		}

		/// <summary>
		/// Prepares a new user report for the wizard. The subgroup is taken from the selected node:
		/// a node under "Reports\User" sets the part after the prefix, the user root itself leaves
		/// the default, and nodes outside the user branch set "".
		/// </summary>
		private void CreateReport(bool bEdit)
		{
			CreateReportWiz1New rw1 = new CreateReportWiz1New();
			rw1.AttrForm = AttrForm;
			rw1.Report = new ReportSItem();
			TreeNode nd = tvReports.SelectedNode;
			if (nd != null)
			{
				string str = nd.FullPath;
				if (str.StartsWith(USERPATH)) 
				{
					if (str.Length > USERPATH.Length)
						rw1.Report.SubGroup = str.Substring(USERPATH.Length+1);
				}
				else
					rw1.Report.SubGroup = "";
			}
			rw1.Report.Product = USER2;
			rw1.Database = m_Db;
			rw1.UpdateForm();
			PreviewReport = null;
			rw1.ShowDialog(Parent);
			RefreshList();
			rw1.Close();
			// Runs the report chosen for preview in the wizard, if any, once the wizard has
			// closed.
			if (PreviewReport != null) 
				RunReport(PreviewReport);
		}

		#endregion

		#region Get Images for Tab Buttons
		protected override string GetSmallImageName(string sName)
		{
			// Maps a button's tooltip text to the base name of its image file. Unknown names are
			// passed to the base class.
			if (string.Compare(sName, RUN) == 0)				return "Run";
			else if (string.Compare(sName, REFRESH) == 0)		return "Refresh";
			else if (string.Compare(sName, CREATE) == 0)		return "Create";
			else if (string.Compare(sName, CREATEGROUP) == 0)	return "CreateGroup";
			else if (string.Compare(sName, DELETE) == 0)		return "Delete";
			else if (string.Compare(sName, EDIT) == 0)		return "Edit";
			else if (string.Compare(sName, SETTINGS) == 0)		return "Options";
			else return base.GetSmallImageName(sName);
		}
		#endregion

		#region Building Buttons and Context Menu
		protected override void BuildButtons()
		{
			// The guard makes repeated calls reuse the same buttons. The tooltip strings are
			// already set because field initializers run before any constructor body.
			if (btnRefresh == null) 
			{
				this.btnRefresh = new System.Windows.Forms.ToolBarButton();
				this.btnRun = new System.Windows.Forms.ToolBarButton();
				this.btnCreate = new System.Windows.Forms.ToolBarButton();
				this.btnGroup = new System.Windows.Forms.ToolBarButton();
				this.btnDelete = new System.Windows.Forms.ToolBarButton();
				this.btnEdit = new System.Windows.Forms.ToolBarButton();
				this.btnSettings = new System.Windows.Forms.ToolBarButton();
				this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();

				this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;

				// 
				// btnRefresh
				// 
				this.btnRefresh.ToolTipText = REFRESH;
				// 
				// btnRun
				// 
				this.btnRun.ToolTipText = RUN;
				// 
				// btnCreate
				// 
				this.btnCreate.ToolTipText = CREATE;
				// 
				// btnGroup
				// 
				this.btnGroup.ToolTipText = CREATEGROUP;
				// 
				// btnDelete
				// 
				this.btnDelete.ToolTipText = DELETE;
				// 
				// btnEdit
				// 
				this.btnEdit.ToolTipText = EDIT;
				// 
				// btnSettings
				// 
				this.btnSettings.ToolTipText = SETTINGS;
			}
			base.BuildButtons();
		}

		public override void ShowButtons()
		{
			// The tree and list are reloaded each time the buttons are shown. The buttons are
			// appended to the shared toolbar, with a separator first when it already has buttons.
			RefreshReports();
			RefreshList();
			if (toolBar1.Buttons.Count == 0)
				toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
					this.btnRun, this.btnCreate, this.btnGroup, this.btnEdit, this.btnDelete, this.btnRefresh, this.btnSettings});

			else
				toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
					this.toolBarButton1, this.btnRun, this.btnCreate, this.btnGroup, this.btnEdit, this.btnDelete, this.btnRefresh, this.btnSettings});

			// Run and Edit follow the current selection. With nothing selected, Run, Edit and
			// Delete all start disabled.
			if (lvObjects.SelectedItems.Count > 0) 
			{
				DisableButtons(lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem));
				DisableReports(lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem));
			}
			else
			{
				DisableReports(false);
				DisableButtons(false);
				DisableButton(false, DELETE);
			}
			base.ShowButtons();
		}

		#region Context Menu Stuff

		/// <summary>
		/// Builds the list's menu. A null item means the click landed on empty space: that offers
		/// Create when the tree node is in the user branch, and Import in every case. A report item
		/// offers Run, Copy and Export, plus Edit and Delete only when its upper-cased product
		/// equals USER.
		/// </summary>
		protected virtual void BuildCtxMenu(ListViewItem lv)
		{
			ctxMenu.MenuItems.Clear();
			if (lv == null)
			{
				TreeNode nd = tvReports.SelectedNode;
				if (nd != null)
				{
					if (nd.FullPath.StartsWith(USERPATH))
						ctxMenu.MenuItems.Add(CREATE, new System.EventHandler(Menu_Selected));
				}
				ctxMenu.MenuItems.Add(IMPORT, new System.EventHandler(Menu_Selected));
			}
			else
			{
				ctxMenu.MenuItems.Add(RUN, new System.EventHandler(Menu_Selected));
				ctxMenu.MenuItems.Add(COPY, new System.EventHandler(Menu_Selected));
				if (((ReportSSListViewItem)lv).Item.Product.ToUpper() == USER) 
				{
					ctxMenu.MenuItems.Add(EDIT2, new System.EventHandler(Menu_Selected));
					ctxMenu.MenuItems.Add(DELETE, new System.EventHandler(Menu_Selected));
				}
				ctxMenu.MenuItems.Add(EXPORT, new System.EventHandler(Menu_Selected));
			}
		}
		protected virtual void Menu_Selected(object sender, System.EventArgs e)
		{
			System.Windows.Forms.MenuItem menu = (System.Windows.Forms.MenuItem)sender;
			// Every action except Create and Import needs a selected list item. The checks below
			// assume one exists.
			if (lvObjects.SelectedItems.Count == 0 && menu.Text != CREATE && menu.Text != IMPORT) return;
			if (string.Compare(menu.Text, COPY) == 0)
				EditReport(true);
			else if (string.Compare(menu.Text, CREATE) == 0)
				CreateReport(false);
			else if (string.Compare(menu.Text, RUN) == 0)
			{
				if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem)) 
					RunReport(((ReportSSListViewItem)lvObjects.SelectedItems[0]).Item);
			}
			else if (string.Compare(menu.Text, EDIT2) == 0)
			{
				if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem))
				{
					// Edit and Delete check the product again, so they act only on reports the
					// menu offered them for.
					if (((ReportSSListViewItem)lvObjects.SelectedItems[0]).Item.Product.ToUpper() == USER) 
						EditReport();
				}
			} 
			else if (string.Compare(menu.Text, DELETE) == 0)
			{
				if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem))
				{
					if (((ReportSSListViewItem)lvObjects.SelectedItems[0]).Item.Product.ToUpper() == USER) 
						DeleteItem();
				}
			} 
			else if (string.Compare(menu.Text, EXPORT) == 0)
			{
				if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem))
				{
					ExportReport();
				}
			}
			else if (string.Compare(menu.Text, IMPORT) == 0)
				ImportReport();
		}

		/// <summary>
		/// Reads a report from an XML file. If a report with the same name exists, only its data is
		/// replaced. Otherwise it is added with the product, subgroup and fields stored in the
		/// file, and the tree and list are reloaded. A missing file does nothing.
		/// </summary>
		private void ImportReport()
		{
			FileSaveForm fm = new FileSaveForm();
			fm.Save = false;
			fm.Extensions = "Xml files|*.xml|All files|*.*";
			fm.DefaultExtension = "xml";
			fm.Text = Properties.Resources.Import_Report;
			fm.DisplayText.Text = DorteRen.ERP.Properties.Resources.Enter_the_name_of_the_report;
			if (fm.ShowDialog() == DialogResult.OK)
			{
				//instantiate the xml report...
				if (File.Exists(fm.Filename))
				{
					try
					{
						XMLReport xr = new XMLReport();
						xr.Load(fm.Filename);
						if (m_Db.GetReport(xr.Name) != null)
						{
							if (m_Db.UpdateData(xr.Name, xr.GetReport()))
								MessageBox.Show(DorteRen.ERP.Properties.Resources.Report_updated_successfully, DorteRen.ERP.Properties.Resources.Success);
							else
								MessageBox.Show(DorteRen.ERP.Properties.Resources.Error_updating_report + m_Db.LastError, DorteRen.ERP.Properties.Resources.Error,MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
						else if (xr.Name != "")
						{
							if (m_Db.AddReport(xr.Product, xr.SubGroup, xr.Name,xr.Description,xr.sURL,xr.SampleURL,xr.Type, xr.GetReport(), xr.Summary))
							{
								MessageBox.Show(DorteRen.ERP.Properties.Resources.Report_imported_successfully, DorteRen.ERP.Properties.Resources.Success);
								RefreshReports();
								RefreshList();
							}
							else
								MessageBox.Show(DorteRen.ERP.Properties.Resources.Error_importing_report + m_Db.LastError, DorteRen.ERP.Properties.Resources.Error,MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
					catch 
					{

					}
				}
			}
		}

		/// <summary>
		/// Exports the first selected report. The directory is checked or created first, and the
		/// report is read again by ID so the full stored text is written.
		/// </summary>
		private void ExportReport()
		{
			FileSaveForm fm = new FileSaveForm();
			fm.Save = true;
			fm.Extensions = "Xml files|*.xml|All files|*.*";
			fm.DefaultExtension = "xml";
			fm.Text = DorteRen.ERP.Properties.Resources.Export_Report;
			fm.DisplayText.Text = DorteRen.ERP.Properties.Resources.Enter_the_name_of_the_file_you;
			if (fm.ShowDialog() == DialogResult.OK)
			{
				if (MPFile.CheckDir(Path.GetDirectoryName(fm.Filename), true, true))
				{
					ReportSSListViewItem rl =  (ReportSSListViewItem)lvObjects.SelectedItems[0];
					ReportSItem ri = m_Db.GetReport(rl.Item.ID);
					if (FileStuff.SaveTextFile(fm.Filename, ri.GetReport()))
					{
						MessageBox.Show(DorteRen.ERP.Properties.Resources.Report_exported_successfully, DorteRen.ERP.Properties.Resources.Success);
					}
					else
						MessageBox.Show(DorteRen.ERP.Properties.Resources.Error_saving_report, DorteRen.ERP.Properties.Resources.Error,MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		private void tvReports_MouseDown(object sender, MouseEventArgs e)
		{
			// A right click selects the node under the pointer, which raises AfterSelect and
			// refreshes the list, and then builds the tree menu. If no node is under the pointer,
			// building fails inside the try and the menu stays empty.
			if(e.Button == MouseButtons.Right) 
			{
				ctxMenu.MenuItems.Clear();
				TreeNode nd=null;
				try
				{
					nd = tvReports.GetNodeAt(e.X, e.Y); 
					tvReports.SelectedNode = nd;
					BuildCtxMenuTV(nd);
				}
				catch
				{
				}
			}
		}

		protected virtual void Menu_SelectedTV(object sender, System.EventArgs e)
		{
			System.Windows.Forms.MenuItem menu = (System.Windows.Forms.MenuItem)sender;
			// Delete here goes straight to DeleteFolder. Selecting the node has already refreshed
			// the list, so with no list item selected the node's own group is the one removed.
			if (tvReports.SelectedNode == null) return;
			if (string.Compare(menu.Text, CREATE) == 0)
				CreateReport(false);
			else if (string.Compare(menu.Text, CREATEGROUP) == 0)
				CreateGroup();
			if (string.Compare(menu.Text, DELETE) == 0)
				DeleteFolder();
			if (string.Compare(menu.Text, IMPORT) == 0)
				ImportReport();
		}

		protected virtual void BuildCtxMenuTV(TreeNode nd)
		{
			ctxMenu.MenuItems.Clear();
			// Create and Create Group appear only in the user branch. Delete is left off the user
			// root node itself, and Import is always offered.
			if (nd.FullPath.StartsWith(USERPATH))
			{
				ctxMenu.MenuItems.Add(CREATE, new System.EventHandler(Menu_SelectedTV));
				ctxMenu.MenuItems.Add(CREATEGROUP, new System.EventHandler(Menu_SelectedTV));
				if (nd.FullPath != USERPATH)
					ctxMenu.MenuItems.Add(DELETE, new System.EventHandler(Menu_SelectedTV));
			}
			ctxMenu.MenuItems.Add(IMPORT, new System.EventHandler(Menu_SelectedTV));
		}

		private void tvReports_MouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right) 
			{
				// Shows the menu that was built on mouse down.
				ctxMenu.Show(tvReports, new Point(e.X, e.Y));
			}
		}

		#endregion

		#region Context Menu for List View
		private void lvObjects_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				ListViewItem lv;
				// All items are deselected first, so only the item under the pointer stays
				// selected. Clicking empty space passes -1 to the indexer, which throws and is
				// ignored, leaving nothing selected.
				for (int i=0;i<lvObjects.Items.Count;i++)
				{
					if (lvObjects.Items[i].Selected) 
						lvObjects.Items[i].Selected = false;
				}
				try
				{
					lvObjects.Items[lvObjects.Items.IndexOf(lvObjects.GetItemAt(e.X, e.Y))].Selected = true;
				}
				catch {}
				lv = lvObjects.GetItemAt(e.X, e.Y);
				if (lv != null)
				{
					// A report item gets the report menu. A folder item gets an empty menu, and
					// empty space gets the Create and Import menu.
					if (lv.GetType() == typeof(ReportSSListViewItem))
						BuildCtxMenu(lv);
					else
						ctxMenu.MenuItems.Clear();
				}
				else
					BuildCtxMenu(null);

			}
		}
		private void lvObjects_MouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right) 
			{
				ctxMenu.Show(lvObjects, new Point(e.X, e.Y));
			}
			// Button states are recomputed after every mouse button release, not only right
			// clicks.
			lvObjects_SelectedIndexChanged(sender, e);
		}
		
		protected virtual void lvObjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Run is enabled only when a report item is selected.
			if (lvObjects.SelectedItems.Count > 0) 
				DisableButtons(lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem));
			else
				DisableButtons(false);
			TreeNode nd = tvReports.SelectedNode;
			if (nd != null)
				if (nd.FullPath.StartsWith(USERPATH))
					if (lvObjects.SelectedItems.Count > 0)
					{
						DisableButton(true, DELETE);
						DisableButton(lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem), EDIT);
						return;
				}
			DisableButton(false, DELETE);
			DisableButton(false, EDIT);
		}

		#endregion

		/// <summary>
		/// Only the Run button is changed here. It is found by tooltip text.
		/// </summary>
		protected void DisableButtons(bool bEnable)
		{
			for (int i=0;i<toolBar1.Buttons.Count;i++)
			{
				if (toolBar1.Buttons[i].ToolTipText == RUN)
					toolBar1.Buttons[i].Enabled = bEnable;
			}
		}

		/// <summary>
		/// Sets the first toolbar button whose tooltip matches sName. A name with no matching
		/// button changes nothing.
		/// </summary>
		private void DisableButton(bool bEnable, string sName)
		{
			for (int i=0;i<toolBar1.Buttons.Count;i++)
			{
				if (toolBar1.Buttons[i].ToolTipText == sName)
				{
					toolBar1.Buttons[i].Enabled = bEnable;
					return;
				}
			}
		}
		private void DisableReports(bool bEnable)
		{
			// A selected report enables Run. Edit is enabled too when the selected tree node is in
			// the user branch. This relies on a node being selected whenever a report is listed.
			if (lvObjects.SelectedItems.Count > 0)
			{
				if (lvObjects.SelectedItems[0].GetType() == typeof(ReportSSListViewItem))
				{
					DisableButton(true, RUN); 
					TreeNode nd = tvReports.SelectedNode;
					if (nd.FullPath.StartsWith(USERPATH))
						DisableButton(true, EDIT);
					else
						DisableButton(false, EDIT);
				}
				else 
				{
					DisableButton(false, EDIT); 
					DisableButton(false, RUN);
				}
			}
			else
			{ 
				DisableButton(false, EDIT); 
				DisableButton(false, RUN);
			}
		}
		#endregion
	}
}
