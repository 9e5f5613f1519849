/*
 * Lets a user maintain include/exclude lists for attributes through a tree of attributes, their
 * lists and each list's included, excluded and unresolved nodes, with a list view that shows
 * whatever the selected tree node holds. RefreshAttrs rebuilds the tree from the database,
 * SetImages assigns icons, and RefreshList fills the list view from the current selection.
 * Dragging list-view values onto a sibling type node of the same list moves them in the database
 * through ChangeList. Toolbar buttons, the Insert and Delete keys and a right-click menu all lead
 * to AddList or DeleteList. A single IncExcSDatabase instance is shared, and its Column, Table and
 * Attribute properties are set before the calls that depend on them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DorteRen.WinConsole;
using DorteRen.Database;
using DorteRen.Database.Common;


namespace DorteRen.ERP
{
	/// <summary>
	/// Control for maintaining the include/exclude lists of attributes.
	/// </summary>
	public class IncExcCtl : DorteRen.WinConsole.ELToolBarCtl
	{
		private ToolBarButton toolBarButton1;
		private ToolBarButton btnRefresh;
		private ToolBarButton btnAddList;
		private ToolBarButton btnDeleteList;
		private System.Windows.Forms.Splitter splitter1;
		private DorteRen.ERP.IncExcListView lvInclude;
		private ColumnHeader columnHeader1;
		private DorteRen.Database.Common.ArrowTreeView tvAttrs;
		private ImageList imgAttribs;
		/// <summary>
		/// Values double as image indexes into imgInclude: RefreshList casts the chosen member to
		/// int for each value row.
		/// </summary>
		private enum INCEXCIMAGES
		{
			INCLUDE = 0,
			EXCLUDE = 1, 
			QUESTION = 2
		}
		private ImageList imgInclude;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// These resource strings are also the buttons' and menu items' identities: DisableButtons,
		/// toolBar1_ButtonClick, GetSmallImageName and Menu_Selected all compare tooltip or menu
		/// text against them.
		/// </summary>
		private string REFRESH = Properties.Resources.Refresh;
		private string ADDLIST = Properties.Resources.Add_List;
		private string DELETE = Properties.Resources.Delete_List;
		private string COPY = Properties.Resources.Copy_List;
		private string VALUE = Properties.Resources.Value;
		private string NAME = Properties.Resources.Name1;

		/// <summary>
		/// Shared by every handler; Column, Table and Attribute are properties on this one object,
		/// so each caller sets them immediately before the queries that read them.
		/// </summary>
		private IncExcSDatabase m_Db = new IncExcSDatabase(SolneNix.QuabeRex.QuabeRex.GetReadonlyConString);
		private string[] imgNames = null;
		protected System.Windows.Forms.ContextMenu ctxMenu = new ContextMenu();
		/// <summary>
		/// True between DragEnter and DragDrop/DragLeave; while set, AfterSelect skips its work, so
		/// hovering over nodes does not reload the list view.
		/// </summary>
		private bool m_bDragging = false;
		/// <summary>
		/// Set by ChangeList and consumed by lvInclude_MouseMove to refresh the list view once the
		/// drag has returned.
		/// </summary>
		private bool m_bRefreshAfterDrag = false;
		/// <summary>
		/// The selection at drag start, restored when the drag ends; DragOver and DragDrop also
		/// compare candidate targets against it.
		/// </summary>
		private TreeNode m_Old = null;

		#region Constructors

		/// <summary>
		/// InitializeComponent must run first, because the handlers below attach to controls it
		/// creates; the tree itself stays empty until ShowButtons calls RefreshAttrs.
		/// </summary>
		public IncExcCtl(ToolBar tb,String sName) : base(tb,sName)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			BuildButtons();

			tvAttrs.AfterSelect += new TreeViewEventHandler(tvAttrs_AfterSelect);
			tvAttrs.KeyDown += new System.Windows.Forms.KeyEventHandler(tvAttrs_KeyDown);
			tvAttrs.AfterLabelEdit += new NodeLabelEditEventHandler(tvAttrs_AfterLabelEdit);
			tvAttrs.BeforeLabelEdit +=new NodeLabelEditEventHandler(tvAttrs_BeforeLabelEdit);
			tvAttrs.MouseDown += new MouseEventHandler(tvAttrs_MouseDown);
			tvAttrs.MouseUp += new MouseEventHandler(tvAttrs_MouseUp);
			tvAttrs.DragDrop += new DragEventHandler(tvAttrs_DragDrop);
			tvAttrs.DragEnter += new DragEventHandler(tvAttrs_DragEnter);
			tvAttrs.DragOver += new DragEventHandler(tvAttrs_DragOver);
			tvAttrs.DragLeave += new EventHandler(tvAttrs_DragLeave);
			tvAttrs.AfterExpand += new TreeViewEventHandler(tvAttrs_AfterExpand);
			lvInclude.MouseMove += new MouseEventHandler(lvInclude_MouseMove);
			// Loads toolbar images from the ERP gifs folder; GetSmallImageName below maps this
			// control's tooltips to image names.
			LoadSmallImageList(Application.StartupPath + "\\resources\\ERP\\gifs\\");			
			LoadAttrImages();
		}

		#endregion

		private void tvAttrs_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// An exact type check, so only attribute nodes trigger the database work below.
			if (e.Node.GetType() == typeof(AttrTreeNode))
			{
				// set the wait cursor
				Cursor OldCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;

				AttrTreeNode node = (AttrTreeNode)e.Node;
				// If the attribute resolves to a relation, its own column and table are used;
				// otherwise the item's source column and table are used. RefreshList picks the
				// table in the same way.
				SingleAttribute att = new SingleAttribute(m_Db,node.Item.Attribute1);
				if (att.RelIdn != SingleShared.NOT_EXIST)
				{
					m_Db.Column = att.Column;
					m_Db.Table = att.Table;
				}
				else
				{
					m_Db.Column = node.Item.SourceColumn;
					m_Db.Table = node.Item.SourceTable;
				}
				m_Db.Attribute = att.BNF;
				// Check each table. We need this to update the unresolved rows
				m_Db.CheckTables();
				// Runs after CheckTables and the Column/Table/Attribute assignments, since it
				// reads the state they leave on m_Db.
				m_Db.UpdateUnresolved();
				// restore normal cursor
				this.Cursor = OldCursor;
			}
		}

		private void tvAttrs_DragLeave(object sender, System.EventArgs e)
		{
			tvAttrs.SelectedNode = m_Old;
			m_bDragging = false;
		}

		private void tvAttrs_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Screen coordinates from the drag event are converted to client coordinates before
			// the hit test.
			TreeNode tn = tvAttrs.GetNodeAt(PointToClient(new Point(e.X,e.Y)));
			if (tn != null)
			{
				if (tn.GetType() == typeof(IEUTreeNode))
				{
					// Dropping back on the node where the drag began does nothing; only a
					// different type node (for example, from included to excluded) changes the
					// list.
					if (tn.FullPath != m_Old.FullPath)
						ChangeList(((IEUTreeNode) tn).Type,
							(IncExcListViewItem[]) e.Data.GetData(typeof(IncExcListViewItem[])));
				}
			}
			// Restores the selection changed by DragOver. It runs after ChangeList, which reads
			// the selected node while the drop target is still selected.
			tvAttrs.SelectedNode = m_Old;
			m_bDragging = false;
		}

		private void tvAttrs_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only drags carrying an array of list-view value items are accepted; other data
			// leaves the effect at its default of none.
			if(e.Data.GetDataPresent("DorteRen.ERP.IncExcListViewItem[]"))
			{
				e.Effect = DragDropEffects.All;
				m_bDragging = true;
				m_Old = tvAttrs.SelectedNode;
			}
		}

		private void tvAttrs_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (tvAttrs.GetNodeAt(PointToClient(new Point(e.X,e.Y))) != null)
			{
				TreeNode temp = tvAttrs.GetNodeAt(PointToClient(new Point(e.X,e.Y)));
				if (temp.GetType() == typeof(IEUTreeNode))
				{
					if (e.Data.GetDataPresent("DorteRen.ERP.IncExcListViewItem[]")
						&& temp.Parent.FullPath == m_Old.Parent.FullPath)
					{
						e.Effect = DragDropEffects.All;
						tvAttrs.SelectedNode = temp;
						return;
					}
				}
			}
			// Clearing the selection removes the drop highlight; AfterSelect returns early while
			// m_bDragging is set, so the list view keeps its contents.
			tvAttrs.SelectedNode = null;
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Load the attribute images from the computer/list directory into ImageCollection imgAttribs
		/// </summary>
		private void LoadAttrImages()
		{
			// Computer images come first and list images after them, so a name's position in
			// imgNames is the index GetImageIndex returns.
			string sComputer = Application.StartupPath + @"\resources\inventory\bmps";
			string sList = Application.StartupPath + @"\resources\erp\bmps\";
			string[] ComputerBmps = null;
			string[] ListBmps = null;
			try
			{
				// A missing or unreadable folder is swallowed, leaving the array null and its
				// count zero below.
				ComputerBmps = System.IO.Directory.GetFiles(sComputer,"*.bmp");
			}
			catch
			{
			}
			try
			{
				ListBmps = System.IO.Directory.GetFiles(sList,"*.bmp");
			}
			catch
			{
			}

			int ComputerCount = 0;
			int ListCount = 0;
			if (ComputerBmps != null)
				ComputerCount = ComputerBmps.Length;
			if (ListBmps != null)
				ListCount = ListBmps.Length;
			// For example, with 3 computer files and 2 list files the array holds 5 names, and
			// index 3 takes ListBmps[0].
			imgNames = new string[ComputerCount + ListCount];
			for (int i=0;i<imgNames.Length;i++)
			{
				if (i < ComputerCount)
					imgNames[i] = ComputerBmps[i];
				else
					imgNames[i] = ListBmps[i - ComputerCount];
			}
			LoadImages(ref imgNames,ref imgAttribs);
			tvAttrs.ImageList = imgAttribs;
		}			

		/// <summary>
		/// The exact type check allows renaming only list nodes; attribute, root and type nodes are
		/// cancelled.
		/// </summary>
		void tvAttrs_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// Can't edit windows or attributes
			if (e.Node.GetType() != typeof(IncExcTreeNode))
				e.CancelEdit = true;
		}

		void tvAttrs_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// Can't edit windows or attributes
			if (e.Node.GetType() != typeof(IncExcTreeNode))
				return;
			// A null label means the edit ended without a new text, so nothing is saved.
			if (e.Label == null)
				return;
			IncExcSItem incexc = ((IncExcTreeNode) e.Node).Item;
			// The description is passed back unchanged; if the database rename fails, cancelling
			// the edit restores the old label.
			if (!m_Db.ChangeName(incexc.ID,e.Label,incexc.Description))
				e.CancelEdit = true;
		}

		protected void tvAttrs_KeyDown(object sender,System.Windows.Forms.KeyEventArgs e)
		{
			if (tvAttrs.SelectedNode == null) return;
			if (e.KeyCode == Keys.Delete)
			{		
				if (tvAttrs.SelectedNode.GetType() == typeof(IncExcTreeNode))
				{
					DeleteList();
				}
			}
			else if (e.KeyCode == Keys.Insert)
			{
				// Insert on a list node climbs to its attribute. Only a direct child of the root,
				// which is an attribute node, may then add a list; root and type nodes return.
				TreeNode temp = tvAttrs.SelectedNode;
				if (temp.GetType() == typeof(IncExcTreeNode))
					temp = temp.Parent;
				if (temp.Parent != tvAttrs.Nodes[0]) return;
				AddList();
			}
		}

		/// <summary>
		/// Add the selected attributes from the listview to the list
		/// </summary>
		/// <param name="iType"></param>
		/// <param name="items"></param>
		private void ChangeList(IncExcSDatabase.INCLUDED_TYPE iType, IncExcListViewItem[] items)
		{
			// Null when the drag data held no value array.
			if (items == null) return;
			// The list ID comes from the selected node's item, which during a drop is the target
			// type node.
			int index = ((IncExcTreeNode) tvAttrs.SelectedNode).Item.ID;
			// Each dragged value ID is reassigned to iType within that list, one database call per
			// item.
			for (int i=0;i<items.Length;i++)
				m_Db.ChangeList(iType,index,items[i].Data.ID);
			// The drop comes inside the list's drag (its MouseMove with the left button), and Mono's list reads the dragged
			// item again after that event: lvInclude_MouseMove queues the refresh once the drag has returned.
			m_bRefreshAfterDrag = true;
		}

		private void lvInclude_MouseMove(object sender, MouseEventArgs e)
		{
			// Acts only on the first left-button move after a drop and resets the flag, so it
			// refreshes once.
			if (!m_bRefreshAfterDrag || e.Button != MouseButtons.Left) return;
			m_bRefreshAfterDrag = false;
			// BeginInvoke defers RefreshList until the current message has finished, after the
			// drag has fully returned.
			BeginInvoke(new MethodInvoker(RefreshList));
		}

		#region EventHandlers

		/// <summary>
		/// Also called with null arguments after toolbar and menu actions, which disables Add and
		/// Delete until the next real selection.
		/// </summary>
		void tvAttrs_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (m_bDragging) return;
			if (e == null
				|| e.Node == null
				|| e.Node == tvAttrs.Nodes[0])
				DisableButtons(false);
			else
			{
				if (e.Node.GetType() == typeof(IncExcTreeNode))
				{
					DisableButtons(true);
					try
					{
						// A list node without a grandparent cannot be deleted; the empty catch
						// covers a missing Parent.
						if (e.Node.Parent.Parent == null)
							btnDeleteList.Enabled = false;
					}
					catch
					{
					}
				}
				else if (e.Node.GetType() == typeof(IEUTreeNode))
					DisableButtons(false);
				else if (e.Node.Parent != null)
				{
					// Any other node with a parent, such as an attribute node, may add a list but
					// not delete one.
					DisableButtons(true);
					btnDeleteList.Enabled = false;
				}
				else
					btnDeleteList.Enabled = false;
			}
			// Runs for every non-drag selection, including the null calls, and repopulates from
			// whatever node is still selected.
			RefreshList();
		}

		#endregion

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
		/// Overridden to add our own buttons
		/// </summary>
		protected override void BuildButtons()
		{
			// The buttons are created only once, since the base class may call this again; their
			// tooltips become the identities used by every dispatch.
			if (btnRefresh == null)
			{
				btnRefresh = new ToolBarButton();
				btnAddList = new ToolBarButton();
				btnDeleteList = new ToolBarButton();
				toolBarButton1 = new ToolBarButton();
				toolBarButton1.Style = ToolBarButtonStyle.Separator;

				btnRefresh.ToolTipText = REFRESH;
				btnAddList.ToolTipText = ADDLIST;
				btnDeleteList.ToolTipText = DELETE;
			}

			// call the base to add any that may be there
			base.BuildButtons ();
		}

		/// <summary>
		/// Refresh all attributes from the database
		/// </summary>
		public void RefreshAttrs()
		{
			// Clearing first drops the selection; callers follow with RefreshList so the list view
			// matches the empty selection.
			tvAttrs.Nodes.Clear();
			IncExcSItem [] items = m_Db.GetIncExcList();
			if (items == null) return;
			if (items.Length == 0) return;
			TreeNode nd = tvAttrs.Nodes.Add(Properties.Resources.Attributes);
			for (int i=0;i<items.Length;i++)
			{
				String att = items[i].Attribute1;
				// A leading "Computer." prefix is stripped from the node text, so
				// "Computer.OS.Name" becomes "OS.Name".
				if (att.IndexOf("Computer.") == 0)
					att = att.Substring("Computer.".Length);
				// The first item seen for an attribute text creates the attribute node and becomes
				// its Item; later items with the same text reuse it.
				TreeNode attr = MPTreeNode.NodeExists(nd,att);
				if (attr == null)
				{
					AttrTreeNode tn = new AttrTreeNode(att);
					tn.Item = items[i];
					attr = tn;
					nd.Nodes.Add(attr);
				}
				// Items with an empty Name add only the attribute node, without a list node.
				if (items[i].Name.Length > 0)
				{
					TreeNode node = MPTreeNode.NodeExists(attr,items[i].Name);
					if (node == null)
					{
						IncExcTreeNode tn = new IncExcTreeNode();
						tn.Item = items[i];
						// Every list node gets exactly these three children, in this order;
						// AddList builds the same shape.
						tn.Nodes.Add(new IEUTreeNode(IncExcSDatabase.INCLUDED_TYPE.INCLUDED,tn));
						tn.Nodes.Add(new IEUTreeNode(IncExcSDatabase.INCLUDED_TYPE.EXCLUDED,tn));
						tn.Nodes.Add(new IEUTreeNode(IncExcSDatabase.INCLUDED_TYPE.UNRESOLVED,tn));
						attr.Nodes.Add(tn);
					}
				}
			}			
			// SetImages reads tvAttrs.Nodes[0], which exists only once the root has been added, so
			// it runs after the build.
			SetImages();
			nd.Expand();
		}

		private void SetImages()
		{
			if (imgAttribs == null) return;
			if (tvAttrs.Nodes[0].Nodes == null) return;
			int img;
			TreeNode World = tvAttrs.Nodes[0];
			World.ImageIndex = img = GetImageIndex("WORLD.BMP");
			World.SelectedImageIndex = img;
			SingleObject temp = new SingleObject(m_Db);

			for (int i=0;i<tvAttrs.Nodes[0].Nodes.Count;i++)
			{
				try
				{
					if (tvAttrs.Nodes[0].Nodes[i].GetType() == typeof(AttrTreeNode))
					{
						// The object part is everything before the last dot, so "Computer.OS.Name"
						// gives "Computer.OS"; an attribute without a dot maps to "Computer".
						String att = ((AttrTreeNode) tvAttrs.Nodes[0].Nodes[i]).Item.Attribute1;
						if (att.IndexOf(".") > -1)
							temp.BNF = att.Substring(0,att.LastIndexOf("."));
						else
							temp.BNF = "Computer";
						// temp is reused across iterations, and GetDBValues loads the Bitmap name
						// read two lines below.
						temp.GetDBValues();
					}

					TreeNode attr = tvAttrs.Nodes[0].Nodes[i];
					attr.ImageIndex = img = GetImageIndex(temp.Bitmap);
					attr.SelectedImageIndex = img;
					if (tvAttrs.Nodes[0].Nodes[i].Nodes != null)
					{
						for (int j=0;j<tvAttrs.Nodes[0].Nodes[i].Nodes.Count;j++)
						{
							TreeNode incexc = tvAttrs.Nodes[0].Nodes[i].Nodes[j];
							incexc.ImageIndex = img = GetImageIndex("LIST.BMP");
							incexc.SelectedImageIndex = img;
							if (tvAttrs.Nodes[0].Nodes[i].Nodes[j].Nodes != null)
							{
								// for each included/excluded/unresolved
								for (int k=0;k<tvAttrs.Nodes[0].Nodes[i].Nodes[j].Nodes.Count;k++)
								{
									TreeNode iue = tvAttrs.Nodes[0].Nodes[i].Nodes[j].Nodes[k];
									iue.ImageIndex = img = GetImageIndex("ARROW.BMP");
									iue.SelectedImageIndex = img;
								}
							}
						}
					}
				}
				catch
				{
				}
			}
		}

		private int GetImageIndex(string sBmp)
		{
			// Names are compared case-insensitively against the whole stored entry.
			if (imgNames == null) return -1;
			for (int i=0;i<imgNames.Length;i++)
			{
				if (imgNames[i].ToUpper() == sBmp.ToUpper())
					return i;
			}
			// An unknown name falls back to COMPUTER.BMP; when that is missing too, -1 is
			// returned, which shows no image. The recursion ends because the second call passes
			// COMPUTER.BMP itself.
			if (sBmp.ToUpper() == "COMPUTER.BMP")
				return -1;
			return GetImageIndex("COMPUTER.BMP");
		}

		

		#endregion

		/// <summary>
		/// Refresh the attribute values if it's a leaf node
		/// </summary>
		public void RefreshList()
		{
			// The list is cleared first, so lvInclude.Items[i] below is the row added for child i.
			lvInclude.Items.Clear();
			if (tvAttrs.SelectedNode == null) return;
			// The root. Just show the root attributes
			if (tvAttrs.SelectedNode.GetType() == typeof(TreeNode))
			{
				lvInclude.Columns[0].Text = NAME;
				lvInclude.SmallImageList = imgAttribs;
				if (tvAttrs.SelectedNode.Nodes != null)
				{
					for (int i=0;i<tvAttrs.SelectedNode.Nodes.Count;i++)
					{
						lvInclude.Items.Add(new AttrListViewItem(tvAttrs.SelectedNode.Nodes[i].Text,
							((AttrTreeNode) tvAttrs.SelectedNode.Nodes[i]).Item));
						lvInclude.Items[i].ImageIndex =
							tvAttrs.SelectedNode.Nodes[i].ImageIndex;
					}
				}
			}
				// the attribute
			else if (tvAttrs.SelectedNode.GetType() == typeof(AttrTreeNode))
			{
				lvInclude.Columns[0].Text = NAME;
				lvInclude.SmallImageList = imgAttribs;
				if (tvAttrs.SelectedNode.Nodes != null)
				{
					for (int i=0;i<tvAttrs.SelectedNode.Nodes.Count;i++)
					{
						lvInclude.Items.Add(new IEListViewItem(tvAttrs.SelectedNode.Nodes[i].Text,
							((IncExcTreeNode) tvAttrs.SelectedNode.Nodes[i]).Item));
						lvInclude.Items[i].ImageIndex =
							tvAttrs.SelectedNode.Nodes[i].ImageIndex;
					}
				}
			}
				// the included/excluded/unknown
			else if (tvAttrs.SelectedNode.GetType() == typeof(IncExcTreeNode))
			{
				lvInclude.Columns[0].Text = NAME;
				lvInclude.SmallImageList = imgAttribs;
				if (tvAttrs.SelectedNode.Nodes != null)
				{
					for (int i=0;i<tvAttrs.SelectedNode.Nodes.Count;i++)
					{
						lvInclude.Items.Add(new IEUListViewItem(((IEUTreeNode) tvAttrs.SelectedNode.Nodes[i]).Type,
							(IncExcTreeNode) tvAttrs.SelectedNode.Nodes[i]));
						lvInclude.Items[i].ImageIndex =
							tvAttrs.SelectedNode.Nodes[i].ImageIndex;
					}
				}
			}
			else if (tvAttrs.SelectedNode.GetType() == typeof(IEUTreeNode))
			{
				lvInclude.Columns[0].Text = VALUE;
				// Value rows use the three-image include list, indexed by INCEXCIMAGES, rather
				// than the attribute icons.
				lvInclude.SmallImageList = imgInclude;
				IEUTreeNode iue = (IEUTreeNode) tvAttrs.SelectedNode;
				IncExcIDs[] list = null;
				INCEXCIMAGES img = INCEXCIMAGES.INCLUDE;
				SingleAttribute att = new SingleAttribute(m_Db, iue.Item.Attribute1);
				// The table and column are chosen as in tvAttrs_AfterExpand and must be set on
				// m_Db before the Get calls below.
				if (att.RelIdn != SingleShared.NOT_EXIST)
				{
					m_Db.Column = att.Column;
					m_Db.Table = att.Table;
				}
				else
				{
					m_Db.Column = iue.Item.SourceColumn;
					m_Db.Table = iue.Item.SourceTable;
				}
				switch (iue.Type)
				{
					case IncExcSDatabase.INCLUDED_TYPE.INCLUDED:
						list = m_Db.GetIncluded(iue.Item.ID);
						img = INCEXCIMAGES.INCLUDE;
						break;
					case IncExcSDatabase.INCLUDED_TYPE.EXCLUDED:
						list = m_Db.GetExcluded(iue.Item.ID);
						img = INCEXCIMAGES.EXCLUDE;
						break;
					case IncExcSDatabase.INCLUDED_TYPE.UNRESOLVED:
						list = m_Db.GetUnresolved(iue.Item.ID);
						img = INCEXCIMAGES.QUESTION;
						break;
				}

				// A null result from the database, or a type matching no case, leaves the list
				// empty.
				if (list != null)
				{
					for (int i=0;i<list.Length;i++)
					{
						IncExcListViewItem litem = new IncExcListViewItem(list[i]);
						litem.ImageIndex = (int) img;
						lvInclude.Items.Add(litem);
					}
				}
			}
		}

		#region Client Methods


		/// <summary>
		/// Make any additional things visible
		/// </summary>
		public override void ShowButtons()
		{
			// The tree and list are rebuilt each time the control's buttons are shown.
			RefreshAttrs();
			RefreshList();
			// if there are no buttons yet, no separator is needed
			if (toolBar1.Buttons.Count == 0)
				toolBar1.Buttons.AddRange(
					new ToolBarButton[] {btnAddList,btnDeleteList,btnRefresh});
			else
			{
				toolBar1.Buttons.AddRange(
					new ToolBarButton[] {toolBarButton1,btnAddList,btnDeleteList,btnRefresh});
			}
			// Add and Delete start disabled until a node is selected.
			DisableButtons(false);
			base.ShowButtons ();
		}
		
		/// <summary>
		/// This method is required for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IncExcCtl));
			this.tvAttrs = new DorteRen.Database.Common.ArrowTreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.lvInclude = new DorteRen.ERP.IncExcListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.imgAttribs = new System.Windows.Forms.ImageList(this.components);
			this.imgInclude = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// tvAttrs
			// 
			this.tvAttrs.AllowDrop = true;
			resources.ApplyResources(this.tvAttrs, "tvAttrs");
			this.tvAttrs.HideSelection = false;
			this.tvAttrs.LabelEdit = true;
			this.tvAttrs.Name = "tvAttrs";
			this.tvAttrs.ShowRootLines = false;
			this.tvAttrs.Sorted = true;
			// 
			// splitter1
			// 
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// lvInclude
			// 
			this.lvInclude.AllowDrop = true;
			this.lvInclude.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			resources.ApplyResources(this.lvInclude, "lvInclude");
			this.lvInclude.Name = "lvInclude";
			this.lvInclude.SmallImageList = this.imgAttribs;
			this.lvInclude.UseCompatibleStateImageBehavior = false;
			this.lvInclude.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// imgAttribs
			// 
			this.imgAttribs.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this.imgAttribs, "imgAttribs");
			this.imgAttribs.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// imgInclude
			// 
			this.imgInclude.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgInclude.ImageStream")));
			this.imgInclude.TransparentColor = System.Drawing.Color.Transparent;
			this.imgInclude.Images.SetKeyName(0, "");
			this.imgInclude.Images.SetKeyName(1, "");
			this.imgInclude.Images.SetKeyName(2, "");
			// 
			// IncExcCtl
			// 
			this.AllowDrop = true;
			this.Controls.Add(this.lvInclude);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.tvAttrs);
			this.Name = "IncExcCtl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}



		/// <summary>
		/// The parameter enables when true, despite the name. Buttons are matched by tooltip, so
		/// any button carrying the Add or Delete tooltip is affected.
		/// </summary>
		protected void DisableButtons(bool bEnable)
		{
			for (int i=0;i<toolBar1.Buttons.Count;i++)
			{
				if (toolBar1.Buttons[i].ToolTipText == ADDLIST ||
					toolBar1.Buttons[i].ToolTipText == DELETE)
					toolBar1.Buttons[i].Enabled = bEnable;
			}
		}

		/// <summary>
		/// Return the string name of the small image
		/// </summary>
		/// <param name="sName"></param>
		/// <returns></returns>
		protected override string GetSmallImageName(string sName)
		{	
			// Maps this control's tooltips to small image names; other tooltips go to the base
			// class.
			if (string.Compare(sName,DELETE) == 0)
				return "Delete";
			else if (string.Compare(sName,ADDLIST) == 0)
			{
				return "AddList";
			}
			else if (string.Compare(sName,REFRESH) == 0)
				return "Refresh";

			return base.GetSmallImageName (sName);
		}

		/// <summary>
		/// return an unused name for a new list
		/// </summary>
		/// <returns></returns>
		private string GetNewListName(TreeNode nd)
		{
			string sNew = Properties.Resources.New_List;
			string sTemp = sNew;
			int iNew = 1;
			// With no parent node the first suffix, 1, is used.
			if (nd == null) return sTemp + iNew.ToString();
			if (nd.Nodes == null) return sTemp + iNew.ToString();
			// see if there is an name already like the new list naming convention
			for (int i=0;i<nd.Nodes.Count;i++)
			{
				// Is the first part the same?
				if (nd.Nodes[i].Text.IndexOf(sNew) == 0)
				{
					// Texts that start with the prefix but do not end in a number are skipped by
					// the empty catch.
					try
					{
						// see if we can parse an integer out of the remaining text
						int j = System.Convert.ToInt32(nd.Nodes[i].Text.Substring(sNew.Length));
						// we have a new largest number
						if (j > iNew) 
							iNew = j;
					}
					catch {}
				}
			}
			// go to the next number
			iNew++;
			// The result is the largest suffix plus one; for example, children ending in 3 and 7
			// give 8, and no numbered children give 2 because iNew starts at 1.
			return sNew + iNew.ToString();
		}

		/// <summary>
		/// Add a new list for the attribute that is selected in the tree
		/// </summary>
		private void AddList()
		{
			AddList(false);
		}

		/// <summary>
		/// Expects the selection to be an attribute node or one of its list nodes; when copying,
		/// the source list is remembered before the selection climbs to its attribute.
		/// </summary>
		private void AddList (bool bCopy)
		{
			TreeNode nd = tvAttrs.SelectedNode;
			TreeNode nd2 = null;
			if (bCopy)
				if (tvAttrs.SelectedNode.GetType() == typeof(IncExcTreeNode))
					nd2 = tvAttrs.SelectedNode;
			if (nd == null) return;
			// From a list node, whose grandparent is the root, this climbs to the attribute node
			// that owns the new list.
			if (nd.Parent.Parent != null)
				nd = nd.Parent;

			string sAttr = ((AttrTreeNode) nd).Item.Attribute1;
			// find a new list name
			string sName = GetNewListName(nd);
			// The new list is created empty under that attribute; CopyList then fills it from the
			// source list's ID.
			int ID = m_Db.AddList(sName,"",sAttr,"");
			if (bCopy && nd2 != null)
				m_Db.CopyList(((IncExcTreeNode) nd2).Item.ID,ID);
			IncExcTreeNode temp = new IncExcTreeNode();
			temp.Item = m_Db.GetIncExcReport(ID);
			temp.Nodes.Add(new IEUTreeNode(IncExcSDatabase.INCLUDED_TYPE.INCLUDED,temp));
			temp.Nodes.Add(new IEUTreeNode(IncExcSDatabase.INCLUDED_TYPE.EXCLUDED,temp));
			temp.Nodes.Add(new IEUTreeNode(IncExcSDatabase.INCLUDED_TYPE.UNRESOLVED,temp));
			int img;
			// The three children added above all get the arrow icon, as SetImages gives them.
			for (int i=0;i<3;i++)
			{
				TreeNode t = temp.Nodes[i];
				temp.Nodes[i].SelectedImageIndex = img = GetImageIndex("ARROW.BMP");
				t.ImageIndex = img;				
			}
			nd.Nodes.Add(temp);
			temp.SelectedImageIndex =img = GetImageIndex("LIST.BMP");
			temp.ImageIndex = img;
			tvAttrs.SelectedNode = temp;
			// Starting a label edit lets the user rename the list at once; tvAttrs_AfterLabelEdit
			// saves the name.
			temp.BeginEdit();
		}

		#endregion

		protected override void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// only do anything if we are visible
			if (!Visible) return;
			if (string.Compare(e.Button.ToolTipText,REFRESH) == 0)
			{
				RefreshServiceButton();
				RefreshAttrs();
				RefreshList();
				// Calls AfterSelect with null arguments, which disables Add and Delete and reloads
				// the list view after the action.
				tvAttrs_AfterSelect(null,null);
			}
			else if (string.Compare(e.Button.ToolTipText,ADDLIST) == 0)
			{
				AddList();
				tvAttrs_AfterSelect(null,null);
			}
			else if (string.Compare(e.Button.ToolTipText,DELETE) == 0)
			{
				DeleteList();
				tvAttrs_AfterSelect(null,null);
			}
			else
				base.toolBar1_ButtonClick (sender, e);
		}

		/// <summary>
		/// Delete the list associated with the current attribute
		/// </summary>
		private void DeleteList()
		{
			if (tvAttrs.SelectedNode == null) return;
			if (tvAttrs.SelectedNode.GetType() != typeof(IncExcTreeNode)) return;
			IncExcSItem incexc = ((IncExcTreeNode) tvAttrs.SelectedNode).Item;
			// On success the tree is rebuilt, and the former attribute node is found again by its
			// text among the root's children so it can be expanded.
			if (m_Db.DeleteList(incexc.ID))
			{
				TreeNode parent = tvAttrs.SelectedNode.Parent;
				RefreshAttrs();
				RefreshList();
				// expand the parent
				if (parent != null)
				{
					parent = MPTreeNode.NodeExists(tvAttrs.Nodes[0],parent.Text);
					if (parent != null)
						parent.Expand();
				}
			}
			else
				MessageBox.Show(Properties.Resources.Could_not_delete_the_list + m_Db.LastError);
		}

		protected virtual void BuildCtxMenu(TreeNode tn)
		{
			ctxMenu.MenuItems.Clear();
			// add these function only if it's not the leaf node
			if (tn.GetType() != typeof(IEUTreeNode))
			{
				ctxMenu.MenuItems.Add(this.ADDLIST,new System.EventHandler(Menu_Selected));
			}
			// add these functions only if it's a list node
			if (tn.GetType() == typeof(IncExcTreeNode))
			{
				ctxMenu.MenuItems.Add(this.DELETE,new System.EventHandler(Menu_Selected));
				ctxMenu.MenuItems.Add(this.COPY,new System.EventHandler(Menu_Selected));
			}
		}

		protected virtual void Menu_Selected(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			if (tvAttrs.SelectedNode == null) return;
			if (string.Compare(mi.Text,ADDLIST) == 0)
				AddList();
			else if (string.Compare(mi.Text,DELETE) == 0)
				DeleteList();
			else if (string.Compare(mi.Text,COPY) == 0)
				AddList(true);
			tvAttrs_AfterSelect(null,null);
		}

		private void tvAttrs_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				TreeNode t = null;
				try
				{
					t = tvAttrs.GetNodeAt(e.X,e.Y);
					if (t == null)
						return;
					// A right-click selects the node under the cursor first, so the menu acts on
					// that node; the root, which has no parent and is not a list, gets an empty
					// menu.
					tvAttrs.SelectedNode = t;
					if (t.GetType() == typeof(IncExcTreeNode) || t.Parent != null)
						BuildCtxMenu(t);
					else
						ctxMenu.MenuItems.Clear();
				}
				catch
				{
				}
			}
		}

		private void tvAttrs_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// The menu is shown at mouse-up only if a node is selected.
				if (tvAttrs.SelectedNode != null)
					ctxMenu.Show(tvAttrs,new Point(e.X,e.Y));
			}
		}

		protected override void WndProc(ref Message message)
		{
			switch (message.Msg)
			{
				case 0x000F:	//WM_PAINT
					// A width of -2 makes the single column fill the list view's remaining width
					// on each paint.
					lvInclude.Columns[0].Width = -2;
					break;
			}
			base.WndProc (ref message);
		}
	}
}
