/*
 * A toolbar screen with a tree of add-on groups of one product (MP_AddOn_Groups) beside a list
 * of objects: selecting a group loads its objects, objects are dragged onto groups, groups are
 * added, renamed and deleted from the tree's menu. Subclasses fill the list and handle drops.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DorteRen.Database;
using SolneNix.QuabeRex;

namespace DorteRen.WinConsole
{
	/// <summary>
	/// Groups are read through GroupDatabase for the current Product, so Product should be set
	/// before LoadGroups runs.
	/// </summary>
	public class GroupCtl : ToolBarCtl
	{
		/// <summary>Full path of the favourites group, which cannot be changed.</summary>
		public static string FAVORITES = "Favorites";
		public string REMOVEGROUP = "Remove from Group";
		public string ADDGROUP = "Add Group";
		public string DELETEGROUP = "Delete Group";

		public TreeView Groups = new TreeView();
		public ListView Objects = new ListView();
		private Splitter m_Splitter = new Splitter();
		public ContextMenu ctxMenu = new ContextMenu();
		private ContextMenu m_GroupMenu = new ContextMenu();
		private ListViewColumnSorter m_Sorter = null;
		private AddonDatabase m_AddonDb = null;

		public Addon_Group.PRODUCT Product { get; set; }
		public bool AllowImportExport { get; set; }

		public GroupCtl()
		{
			// Both constructors build the same layout and wire the same handlers.
			BuildControls();
		}

		public GroupCtl(ToolBar tb, string sName) : base(tb, sName)
		{
			BuildControls();
		}

		private void BuildControls()
		{
			Groups.Dock = DockStyle.Left;
			Groups.Width = 260;
			// Keeps the chosen group highlighted while the focus is in the object list, for
			// example during a drag.
			Groups.HideSelection = false;
			Groups.LabelEdit = true;
			Groups.AllowDrop = true;
			m_Splitter.Dock = DockStyle.Left;
			Objects.Dock = DockStyle.Fill;
			Objects.View = View.Details;
			Objects.FullRowSelect = true;
			Objects.HideSelection = false;
			// Docked controls lay out from the last one added to the first, so Groups (added last)
			// takes the left edge, the splitter docks beside it, and Objects fills the rest.
			Controls.Add(Objects);
			Controls.Add(m_Splitter);
			Controls.Add(Groups);

			Groups.AfterSelect += new TreeViewEventHandler(Groups_AfterSelect);
			Groups.BeforeLabelEdit += new NodeLabelEditEventHandler(Groups_BeforeLabelEdit);
			Groups.AfterLabelEdit += new NodeLabelEditEventHandler(Groups_AfterLabelEdit);
			Groups.MouseUp += new MouseEventHandler(Groups_MouseUp);
			Groups.DragEnter += delegate(object s, DragEventArgs e) { GroupDragEnter(e); };
			Groups.DragOver += delegate(object s, DragEventArgs e) { GroupDragOver(e, NodeAt(e)); };
			Groups.DragDrop += delegate(object s, DragEventArgs e) { GroupDrop(e, NodeAt(e)); };
			Objects.ItemDrag += new ItemDragEventHandler(Objects_ItemDrag);
			Objects.SelectedIndexChanged += new EventHandler(Objects_SelectedIndexChanged);
			Objects.MouseUp += new MouseEventHandler(Objects_MouseUp);
			Objects.ColumnClick += new ColumnClickEventHandler(Objects_ColumnClick);
		}

		private TreeNode NodeAt(DragEventArgs e)
		{
			// DragEventArgs gives screen coordinates, and GetNodeAt needs client coordinates. The
			// result is null over empty space.
			Point p = Groups.PointToClient(new Point(e.X, e.Y));
			return Groups.GetNodeAt(p.X, p.Y);
		}

		/// <summary>The database that holds the groups.</summary>
		protected AddonDatabase GroupDatabase
		{
			get
			{
				// Created on first use and kept, so the connection string is read only once per
				// control.
				if (m_AddonDb == null)
					m_AddonDb = new AddonDatabase(DorteRen.Database.LDMS.ConnectionString);
				return m_AddonDb;
			}
		}

		/// <summary>Makes the list sortable by a click on a column header.</summary>
		public ListViewColumnSorter Sorter
		{
			set
			{
				m_Sorter = value;
				Objects.ListViewItemSorter = value;
			}
		}

		private void Objects_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (m_Sorter == null) return;
			// A click on the sorted column flips the order. A click on another column sorts it
			// ascending.
			if (e.Column == m_Sorter.SortColumn)
				m_Sorter.Order = m_Sorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
			else
			{
				m_Sorter.SortColumn = e.Column;
				m_Sorter.Order = SortOrder.Ascending;
			}
			Objects.Sort();
		}

		/// <summary>Reloads the group tree.</summary>
		protected virtual void LoadGroups()
		{
			// LoadGroups(bool) only appends nodes, so the tree is cleared here first. A subclass
			// can then add the system groups with a second call.
			Groups.Nodes.Clear();
			LoadGroups(false);
		}

		/// <summary>Adds the product's groups (or, with bSystem, its system groups) and their children to the tree.</summary>
		public void LoadGroups(bool bSystem)
		{
			Addon_Group[] roots = GroupDatabase.GetRootGroups(Product, bSystem);
			// A null result from the database leaves the tree unchanged.
			if (roots == null) return;
			foreach (Addon_Group g in roots)
				Groups.Nodes.Add(BuildGroupNode(g));
		}

		/// <summary>
		/// Recursive: it runs one child-group query per group, so the node tree mirrors the group
		/// hierarchy to any depth.
		/// </summary>
		private GroupAddonTreeNode BuildGroupNode(Addon_Group g)
		{
			GroupAddonTreeNode nd = new GroupAddonTreeNode(g);
			Addon_Group[] children = GroupDatabase.GetChildGroups(g.Idn);
			if (children != null)
				foreach (Addon_Group c in children)
					nd.Nodes.Add(BuildGroupNode(c));
			return nd;
		}

		protected virtual void LoadObjects(TreeNode nd)
		{
		}

		protected virtual void Groups_AfterSelect(object sender, TreeViewEventArgs e)
		{
			LoadObjects(e.Node);
		}

		protected virtual void GroupDragEnter(DragEventArgs e)
		{
			// Refuses every drop by default. A subclass that accepts drops overrides this and
			// GroupDrop.
			e.Effect = DragDropEffects.None;
		}

		protected virtual void GroupDragOver(DragEventArgs e, TreeNode nd)
		{
		}

		protected virtual void GroupDrop(DragEventArgs e, TreeNode nd)
		{
		}

		protected virtual void Objects_ItemDrag(object sender, ItemDragEventArgs e)
		{
		}

		protected virtual void Objects_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		protected virtual void BuildCtxMenu(ListViewItem lv)
		{
			// Overrides call this and then add items. Objects_MouseUp shows no menu while it stays
			// empty.
			ctxMenu.MenuItems.Clear();
		}

		private void Objects_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right) return;
			ListViewItem lv = Objects.GetItemAt(e.X, e.Y);
			// The menu appears only over a row, and only while a group is selected.
			if (lv == null || Groups.SelectedNode == null) return;
			BuildCtxMenu(lv);
			if (ctxMenu.MenuItems.Count > 0)
				ctxMenu.Show(Objects, new Point(e.X, e.Y));
		}

		private void Groups_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right) return;
			TreeNode nd = Groups.GetNodeAt(e.X, e.Y);
			// A right click first selects the node under the cursor, so Add and Delete act on it.
			// A click on empty space keeps the old selection, so a new group still goes under the
			// previously selected group.
			if (nd != null) Groups.SelectedNode = nd;
			m_GroupMenu.MenuItems.Clear();
			m_GroupMenu.MenuItems.Add(ADDGROUP, new EventHandler(AddGroup));
			// FullPath includes the parent names, so only a top-level node named Favorites is
			// protected, not a nested group of that name.
			if (nd is GroupAddonTreeNode && nd.FullPath != FAVORITES)
				m_GroupMenu.MenuItems.Add(DELETEGROUP, new EventHandler(DeleteGroup));
			m_GroupMenu.Show(Groups, new Point(e.X, e.Y));
		}

		/// <summary>Adds a new group under the selected group (or at the top) and starts renaming it.</summary>
		protected virtual void AddGroup(object sender, EventArgs e)
		{
			GroupAddonTreeNode parent = Groups.SelectedNode as GroupAddonTreeNode;
			// NOT_EXIST as the parent id makes the new group a root group.
			int iParent = parent == null ? QuabeRex.NOT_EXIST : parent.Group.Idn;
			Addon_Group g = new Addon_Group();
			g.Product = Product;
			g.Parent = iParent;
			g.Type = QuabeRex.NOT_EXIST;
			g.Name = GroupDatabase.GetNextGroupName("New Group", Product, iParent);
			// Returns the new id, or NOT_EXIST on failure, with the message in LastError. The node
			// is added only once the row exists.
			g.Idn = GroupDatabase.AddGroup(g);
			if (g.Idn == QuabeRex.NOT_EXIST)
			{
				MessageBox.Show(GroupDatabase.LastError);
				return;
			}
			GroupAddonTreeNode nd = new GroupAddonTreeNode(g);
			if (parent == null) Groups.Nodes.Add(nd); else parent.Nodes.Add(nd);
			Groups.SelectedNode = nd;
			// Starting the edit sends the user's name through Groups_AfterLabelEdit, which saves
			// it. Cancelling keeps the generated name.
			nd.BeginEdit();
		}

		/// <summary>Deletes the selected group (and its children) from the database and the tree.</summary>
		public void DeleteGroup(object sender, EventArgs e)
		{
			GroupAddonTreeNode nd = Groups.SelectedNode as GroupAddonTreeNode;
			if (nd == null || nd.FullPath == FAVORITES) return;
			if (GroupDatabase.DeleteGroup(nd.Group.Idn))
			{
				// The node (with its child nodes) leaves the tree only after the database delete
				// succeeds. The objects are then reloaded for whichever node is selected
				// afterwards.
				nd.Remove();
				LoadObjects(Groups.SelectedNode);
			}
			else
				MessageBox.Show(GroupDatabase.LastError);
		}

		private void Groups_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Only group nodes can be renamed, and never the favourites group.
			if (!(e.Node is GroupAddonTreeNode) || e.Node.FullPath == FAVORITES)
				e.CancelEdit = true;
		}

		private void Groups_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Label is null when the edit is cancelled. Blank names are refused, and CancelEdit
			// puts the old text back.
			if (e.Label == null || e.Label.Trim().Length == 0)
			{
				e.CancelEdit = true;
				return;
			}
			Addon_Group g = ((GroupAddonTreeNode)e.Node).Group;
			string old = g.Name;
			g.Name = e.Label.Trim();
			// The new name is stored on the group before saving. If the save fails, the old name
			// is restored and the edit cancelled, so the node text and the object agree again.
			if (!GroupDatabase.UpdateGroupName(g))
			{
				g.Name = old;
				e.CancelEdit = true;
				MessageBox.Show(GroupDatabase.LastError);
			}
		}
	}

	/// <summary>A tree node for one add-on group.</summary>
	public class GroupAddonTreeNode : TreeNode
	{
		public Addon_Group Group;

		public GroupAddonTreeNode(Addon_Group grp) : base(grp.Name)
		{
			Group = grp;
		}
	}
}
