/*
 * Lets an administrator set the order of an attribute's values. A tree lists the attributes. One
 * list shows the selected attribute's values in stored order, and a second list, shown only when
 * it has items, holds values not yet ordered. Selecting a node reloads both lists through
 * SortDatabase. Dropping unsorted values into the sorted list adds them, and dragging or
 * cut-and-paste within it moves entries; after either, only the sorted list is reloaded and the
 * handled item is reselected by name. The later list view classes drag values between an assigned
 * and an unassigned list, and each accepts only the other's item array type.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.WinConsole;
using DorteRen.Database;

namespace DorteRen.ERP
{
	/// <summary>
	/// The tree is filled only through ReloadData, and that runs only after Database has been set
	/// to a non-null value.
	/// </summary>
	public class SortCtl : ELToolBarCtl
	{
		private System.Windows.Forms.TreeView tvAttrs;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListView lvSorted;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.ListView lvUnsorted;
		/// <summary>
		/// Indices into imageList1, which the designer fills with three images; sort items and tree
		/// nodes all use TEXTIMAGE.
		/// </summary>
		public const int TEXTIMAGE = (int)0;
		public const int NUMIMAGE = (int)1;
		public const int DATEIMAGE = (int)2;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		/// <summary>
		/// Toolbar buttons are recognised by comparing their tooltip text with this resource
		/// string, in both GetSmallImageName and toolBar1_ButtonClick.
		/// </summary>
		private string REFRESH = DorteRen.ERP.Properties.Resources.Refresh;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton btnRefresh;
		private System.ComponentModel.IContainer components = null;
		
		private DorteRen.Database.SingleDatabase m_db = null;
		/// <summary>
		/// Built from m_db in the Database setter; every read and write of sort order goes through
		/// it, and its LastError supplies the text of each error box.
		/// </summary>
		private SortDatabase m_Sortdb = null;

		private string CUT = DorteRen.ERP.Properties.Resources.Cut;
		private string PASTE = DorteRen.ERP.Properties.Resources.Paste;

		protected System.Windows.Forms.ContextMenu ctxMenu = new System.Windows.Forms.ContextMenu();

		public DorteRen.Database.SingleDatabase Database
		{
			get { return m_db; }
			// A null value only clears m_db, leaving m_Sortdb and the loaded lists as they were; a
			// non-null value builds a new SortDatabase and reloads everything.
			set
			{
				m_db = value;
				if (m_db != null)
				{
					m_Sortdb = new SortDatabase(ref m_db);
					ReloadData();
				}
			}
		}

		/// <summary>
		/// Item chosen by Cut and waiting for Paste; it is a reference to a list item, stays set
		/// after a paste and is cleared only when another attribute is selected.
		/// </summary>
		private SortEntryListViewItem m_Cut = null;

		/// <summary>
		/// One-shot name that LoadValues selects and scrolls to after a reload; it is set just
		/// before each reload that follows a move or add, and LoadValues always resets it.
		/// </summary>
		private string m_FindName = "";

		/// <summary>
		/// The sorted list is both drag source and drop target and carries the right-click menu;
		/// the unsorted list is only a drag source.
		/// </summary>
		public SortCtl(System.Windows.Forms.ToolBar tb, string sName) : base(tb, sName)
		{
			InitializeComponent();
			BuildButtons();

			LoadSmallImageList(Application.StartupPath + "\\resources\\ERP\\gifs\\");

			lvUnsorted.ItemDrag += new ItemDragEventHandler(lvUnsorted_ItemDrag);
			lvSorted.DragEnter += new DragEventHandler(lvSorted_DragEnter);
			lvSorted.DragDrop += new DragEventHandler(lvSorted_DragDrop);
			lvSorted.ItemDrag += new ItemDragEventHandler(lvSorted_ItemDrag);
			lvSorted.MouseDown += new MouseEventHandler(lvSorted_MouseDown);
			lvSorted.MouseUp += new MouseEventHandler(lvSorted_MouseUp);
		}

		/// <summary>
		/// Rebuilt on every right-button press so the menu matches the current state: Cut needs a
		/// selection, Paste needs a prior Cut, and with neither the menu is empty.
		/// </summary>
		private void BuildCtxMenu()
		{
			ctxMenu.MenuItems.Clear();
			if (lvSorted.SelectedItems.Count != 0)
				ctxMenu.MenuItems.Add(CUT, new EventHandler(CutEvent));
			if (m_Cut != null)
				ctxMenu.MenuItems.Add(PASTE, new EventHandler(PasteEvent));
		}

		/// <summary>
		/// Only records the first selected item; nothing changes in the database until Paste.
		/// </summary>
		private void CutEvent(object sender, System.EventArgs e)
		{
			if (lvSorted.SelectedItems.Count != 0)
			{
				m_Cut = (SortEntryListViewItem)lvSorted.SelectedItems[0];
			}
			else
				m_Cut = null;
		}

		/// <summary>
		/// Moves the cut entry to the order of the first selected item, or passes NOT_EXIST when
		/// nothing is selected. On success the moved name goes into m_FindName so the reload
		/// reselects it; on failure the list stays as it was and LastError is shown.
		/// </summary>
		private void PasteEvent(object sender, System.EventArgs e)
		{
			SortAttributeTreeNode sa = (SortAttributeTreeNode)tvAttrs.SelectedNode;
			if (sa != null)
			{
				if (m_Cut != null)
				{
					if (lvSorted.SelectedItems.Count != 0)
					{
						if (m_Sortdb.MoveEntry(sa.Attribute, m_Cut.Entry, ((SortEntryListViewItem)lvSorted.SelectedItems[0]).Entry.Order))
						{
							m_FindName = m_Cut.Text;
							LoadValues(false);
						}
						else
							MessageBox.Show(DorteRen.ERP.Properties.Resources.Error_moving_item + m_Sortdb.LastError);
					}
					else
					{
						if (m_Sortdb.MoveEntry(sa.Attribute, m_Cut.Entry, SolneNix.QuabeRex.QuabeRex.NOT_EXIST))
						{
							m_FindName = m_Cut.Text;
							LoadValues(false);
						}
						else
							MessageBox.Show(DorteRen.ERP.Properties.Resources.Error_moving_item + m_Sortdb.LastError);
					}
				}
			}
		}

		/// <summary>
		/// A right click first moves the selection to the item under the pointer, so Cut and Paste
		/// act on that item, then builds the menu that MouseUp shows.
		/// </summary>
		private void lvSorted_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// Runs backwards because deselecting removes the item from SelectedItems, and a
				// forward loop would skip entries.
				for(int i = lvSorted.SelectedItems.Count - 1; i >= 0; i--)
				{
					if(lvSorted.SelectedItems[i].Selected)
						lvSorted.SelectedItems[i].Selected = false;
				}
				// Over empty space GetItemAt returns null, IndexOf gives -1 and the indexer
				// throws; the empty catch leaves nothing selected, which makes Paste target
				// NOT_EXIST.
				try
				{
					lvSorted.Items[lvSorted.Items.IndexOf(lvSorted.GetItemAt(e.X, e.Y))].Selected = true;
				}
				catch
				{
				}
				BuildCtxMenu();
			}
		}

		private void lvSorted_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// Shown on release, after MouseDown has rebuilt its items.
				ctxMenu.Show(lvSorted, new System.Drawing.Point(e.X, e.Y));
			}
		}

		/// <summary>
		/// The payload is a typed array; lvSorted_DragDrop tells an addition from a move by the
		/// array's type.
		/// </summary>
		private void lvUnsorted_ItemDrag(object sender, ItemDragEventArgs e)
		{
			if (lvUnsorted.SelectedItems.Count > 0)
			{
				UnsortListViewItem[] items = new UnsortListViewItem[lvUnsorted.SelectedItems.Count];
				for (int i = 0; i < lvUnsorted.SelectedItems.Count; i++)
					items[i] = (UnsortListViewItem)lvUnsorted.SelectedItems[i];
				DoDragDrop(items, DragDropEffects.Move);
			}
		}

		/// <summary>
		/// Sends SortEntryListViewItem[], which the drop handler treats as a reorder of existing
		/// entries.
		/// </summary>
		private void lvSorted_ItemDrag(object sender, ItemDragEventArgs e)
		{
			if (lvSorted.SelectedItems.Count > 0)
			{
				SortEntryListViewItem[] items = new SortEntryListViewItem[lvSorted.SelectedItems.Count];
				for (int i = 0; i < lvSorted.SelectedItems.Count; i++)
					items[i] = (SortEntryListViewItem)lvSorted.SelectedItems[i];
				DoDragDrop(items, DragDropEffects.Move);
			}
		}

		private void lvSorted_DragEnter(object sender, DragEventArgs e)
		{
			// Any other data leaves Effect at None, so the drop is refused.
			if (e.Data.GetDataPresent(typeof(UnsortListViewItem[])) ||
				e.Data.GetDataPresent(typeof(SortEntryListViewItem[])))
				e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// Drop coordinates arrive in screen space and are converted before hit-testing. Both
		/// branches remember the first dragged name and then reload only the sorted list, so
		/// removals made here from the unsorted list are kept and not re-read from the database.
		/// </summary>
		private void lvSorted_DragDrop(object sender, DragEventArgs e)
		{
			if (tvAttrs.SelectedNode == null)
				return;
			SortAttributeTreeNode sa = (SortAttributeTreeNode)tvAttrs.SelectedNode;
			Point MousePoint = lvSorted.PointToClient(new Point(e.X, e.Y));

			if (e.Data.GetDataPresent(typeof(UnsortListViewItem[])))
			{
				UnsortListViewItem[] items = (UnsortListViewItem[])e.Data.GetData(typeof(UnsortListViewItem[]));
				ListViewItem lvi = lvSorted.GetItemAt(MousePoint.X, MousePoint.Y);
				
				m_FindName = items[0].Text;
				if (lvi != null)
				{
					// Dropped on an item: values are added from last to first, each at that item's
					// order, read from the list as it was before the drop because the reload waits
					// until the end. A value that fails is reported and stays in the unsorted
					// list, and the loop goes on.
					for (int i = items.Length-1; i >= 0; i--)
					{
						if (m_Sortdb.AddValue(	items[i].Text,
							sa.Attribute.Table,
							((SortEntryListViewItem)lvi).Entry.Order)
							)
							lvUnsorted.Items.Remove(items[i]);
						else
							MessageBox.Show(DorteRen.ERP.Properties.Resources.Could_not_add_item + items[i].Text + ".  " + m_Sortdb.LastError);
					}
				}
				else
				{
					// Dropped on empty space: values are added first to last with no order given.
					for (int i = 0; i < items.Length; i++)
					{
						if (m_Sortdb.AddValue(items[i].Text,
							sa.Attribute.Table)
							)
							lvUnsorted.Items.Remove(items[i]);
						else
							MessageBox.Show(DorteRen.ERP.Properties.Resources.Could_not_add_item1 + m_Sortdb.LastError);
					}
				}
				// Once the last value is gone the unsorted panel is hidden and the sorted list
				// fills the space.
				if (lvUnsorted.Items.Count == 0)
					HideUnsorted(true);
			}
			else if (e.Data.GetDataPresent(typeof(SortEntryListViewItem[])))
			{
				SortEntryListViewItem[] items = (SortEntryListViewItem[])e.Data.GetData(typeof(SortEntryListViewItem[]));
				ListViewItem lvi = lvSorted.GetItemAt(MousePoint.X, MousePoint.Y);
				
				m_FindName = items[0].Text;
				if (lvi != null)
				{
					// Same pattern as additions: entries go from last to first to the target's
					// pre-drop order, a drop on empty space passes NOT_EXIST, and each failure is
					// reported without stopping the loop.
					for (int i = items.Length-1; i >= 0; i--)
					{
						if (!m_Sortdb.MoveEntry(sa.Attribute,
							items[i].Entry,
							((SortEntryListViewItem)lvi).Entry.Order)
							)
							MessageBox.Show(DorteRen.ERP.Properties.Resources.Error_moving_item + m_Sortdb.LastError);
					}
				}
				else
				{
					for (int i = 0; i < items.Length; i++)
					{
						if (!m_Sortdb.MoveEntry(sa.Attribute,
							items[i].Entry,
							SolneNix.QuabeRex.QuabeRex.NOT_EXIST)
							)
							MessageBox.Show(DorteRen.ERP.Properties.Resources.Error_moving_item + m_Sortdb.LastError);
					}
				}
			}
			LoadValues(false);
		}

		/// <summary>
		/// The buttons are created once; later calls reuse them and only pass on to the base.
		/// </summary>
		protected override void BuildButtons()
		{
			if (btnRefresh == null)
			{
				btnRefresh = new ToolBarButton();
				toolBarButton1 = new ToolBarButton();
				toolBarButton1.Style = ToolBarButtonStyle.Separator;
				btnRefresh.ToolTipText = REFRESH;
			}
			base.BuildButtons();
		}
		
		/// <summary>
		/// The separator is added only when the toolbar already holds other buttons, so Refresh
		/// never starts with a separator.
		/// </summary>
		public override void ShowButtons()
		{
			if (toolBar1.Buttons.Count == 0)
				toolBar1.Buttons.AddRange(new ToolBarButton[]{btnRefresh});
			else
			{
				toolBar1.Buttons.AddRange(
								new ToolBarButton[]{
												   toolBarButton1,
												   btnRefresh});
			}
			base.ShowButtons();
		}

		/// <summary>
		/// Maps the Refresh tooltip to its image name for LoadSmallImageList; other names go to the
		/// base.
		/// </summary>
		protected override string GetSmallImageName(string sName)
		{
			if (String.Compare(sName, REFRESH) == 0)
				return "Refresh";
			else
				return base.GetSmallImageName (sName);
		}

		/// <summary>
		/// Clicks are ignored while this control is hidden; Refresh rebuilds the tree and lists.
		/// </summary>
		protected override void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (Visible)
			{
				if (String.Compare(e.Button.ToolTipText, REFRESH) == 0)
					ReloadData();
				else
					base.toolBar1_ButtonClick(sender, e);
			}
		}
		
		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SortCtl));
			this.tvAttrs = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.lvSorted = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.lvUnsorted = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// tvAttrs
			// 
			resources.ApplyResources(this.tvAttrs, "tvAttrs");
			this.tvAttrs.HideSelection = false;
			this.tvAttrs.ImageList = this.imageList1;
			this.tvAttrs.Name = "tvAttrs";
			this.tvAttrs.ShowRootLines = false;
			this.tvAttrs.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAttrs_AfterSelect);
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
			// lvSorted
			// 
			this.lvSorted.AllowDrop = true;
			this.lvSorted.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.columnHeader1});
			resources.ApplyResources(this.lvSorted, "lvSorted");
			this.lvSorted.FullRowSelect = true;
			this.lvSorted.HideSelection = false;
			this.lvSorted.Name = "lvSorted";
			this.lvSorted.SmallImageList = this.imageList1;
			this.lvSorted.UseCompatibleStateImageBehavior = false;
			this.lvSorted.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// splitter2
			// 
			resources.ApplyResources(this.splitter2, "splitter2");
			this.splitter2.Name = "splitter2";
			this.splitter2.TabStop = false;
			// 
			// lvUnsorted
			// 
			this.lvUnsorted.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeader2});
			resources.ApplyResources(this.lvUnsorted, "lvUnsorted");
			this.lvUnsorted.FullRowSelect = true;
			this.lvUnsorted.HideSelection = false;
			this.lvUnsorted.Name = "lvUnsorted";
			this.lvUnsorted.UseCompatibleStateImageBehavior = false;
			this.lvUnsorted.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// SortCtl
			// 
			this.Controls.Add(this.lvUnsorted);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.lvSorted);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.tvAttrs);
			this.Name = "SortCtl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Refills the tree, then the lists, including the unsorted one, for whichever node is
		/// selected afterwards.
		/// </summary>
		public void ReloadData()
		{
			LoadAttributes();
			LoadValues();
		}

		/// <summary>
		/// Every node added is a SortAttributeTreeNode, which the casts in the paste and drop
		/// handlers rely on; a null result leaves the tree empty.
		/// </summary>
		private void LoadAttributes()
		{
			tvAttrs.Nodes.Clear();
			SortAttribute[] sas;
			sas = m_Sortdb.GetAllAttributes();
			if (sas != null)
			{
				for (int i = 0; i < sas.Length; i++)
					tvAttrs.Nodes.Add(new SortAttributeTreeNode(sas[i]));
			}
		}

		private void LoadValues()
		{
			LoadValues(true);
		}

		/// <summary>
		/// Clears the sorted list even when no attribute is selected. A null result with an empty
		/// LastError counts as an attribute with no entries, and only a non-empty LastError shows
		/// an error. The first item whose text equals m_FindName exactly is selected and scrolled
		/// into view, and m_FindName is reset on every path.
		/// </summary>
		private void LoadValues(bool bLoadUnsorted)
		{
			lvSorted.Items.Clear();
			if (tvAttrs.SelectedNode != null)
			{
				if (tvAttrs.SelectedNode.GetType() == typeof(SortAttributeTreeNode))
				{
					SortAttribute sa = ((SortAttributeTreeNode)tvAttrs.SelectedNode).Attribute;
					SortEntry[] ses = m_Sortdb.GetAllEntries(sa);
					if (ses != null)	
					{
						for (int i = 0; i < ses.Length; i++)
							lvSorted.Items.Add(new SortEntryListViewItem(ses[i]));
					}
					else if (m_Sortdb.LastError != "")
					{
						MessageBox.Show(DorteRen.ERP.Properties.Resources.Could_not_load_sort_values + m_Sortdb.LastError);
					}
					if (m_FindName != null && m_FindName.Length > 0)
					{
						for (int i = 0; i < lvSorted.Items.Count; i++)
						{
							if (lvSorted.Items[i].Text == m_FindName)
							{
								lvSorted.Items[i].Selected = true;
								lvSorted.Select();
								lvSorted.EnsureVisible(i);
								break;
							}
						}
					}

					// Callers that have just changed the unsorted list themselves pass false so it
					// is not reloaded.
					if (bLoadUnsorted)
						LoadUnsortedValues();
				}
			}
			m_FindName = "";
		}

		/// <summary>
		/// The panel is hidden first and shown only when missing values come back, so a null or
		/// empty result leaves it hidden.
		/// </summary>
		private void LoadUnsortedValues()
		{
			lvUnsorted.Items.Clear();
			HideUnsorted(true);
			if (tvAttrs.SelectedNode != null)
			{
				if (tvAttrs.SelectedNode.GetType() == typeof(SortAttributeTreeNode))
				{
					SortAttribute sa = ((SortAttributeTreeNode)tvAttrs.SelectedNode).Attribute;
					string[] ss = m_Sortdb.GetAllMissingEntries(sa);
					if (ss != null && ss.Length > 0)
					{
						for (int i = 0; i < ss.Length; i++)
							lvUnsorted.Items.Add(new UnsortListViewItem(ss[i]));
						HideUnsorted(false);
					}
				}
			}
		}

		/// <summary>
		/// A column width of -2 sizes the column to fill the list's remaining width. Showing halves
		/// the sorted list's current width: 800 pixels while filling becomes 400 docked left.
		/// LoadUnsortedValues always hides first, so the width is halved from the full fill width
		/// each time and not halved again.
		/// </summary>
		private void HideUnsorted(bool bHide)
		{
			if (bHide)
			{
				lvUnsorted.Visible = splitter2.Visible = false;
				lvSorted.Dock = DockStyle.Fill;
				lvSorted.Columns[0].Width = -2;
			}
			else
			{
				int w = lvSorted.Width;
				lvSorted.Dock = DockStyle.Left;
				lvSorted.Width = w/2;
				lvSorted.Columns[0].Width = -2;
				lvUnsorted.Visible = splitter2.Visible = true;
				lvUnsorted.Columns[0].Width = -2;
			}
		
		}

		/// <summary>
		/// The cut item belongs to the previous attribute, so it is dropped on every change of
		/// selection.
		/// </summary>
		private void tvAttrs_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			LoadValues();
			m_Cut = null;
		}
	}

	/// <summary>
	/// Holds only the value text; it has no SortEntry until it is added to the sorted list.
	/// </summary>
	public class UnsortListViewItem : System.Windows.Forms.ListViewItem
	{
		public UnsortListViewItem(string sText)
		{
			Text = sText;
			ImageIndex = SortCtl.TEXTIMAGE;
		}
	}

	/// <summary>
	/// Wraps a SortEntry; its text mirrors the entry's Value, and Entry.Order gives the target
	/// position for moves and inserts.
	/// </summary>
	public class SortEntryListViewItem : System.Windows.Forms.ListViewItem
	{
		private SortEntry m_se = null;
		public SortEntry Entry
		{
			get { return m_se; }
			// Text is cleared first so that a null entry shows as empty and does not keep the old
			// value.
			set
			{
				Text = "";
				m_se = value;
				if (m_se != null)
					Text = m_se.Value;
			}
		}

		public SortEntryListViewItem(SortEntry se)
		{
			Entry = se;
			ImageIndex = SortCtl.TEXTIMAGE;
		}
	}

	/// <summary>
	/// Node for one SortAttribute; its text is the attribute name, and Attribute.Table is used when
	/// adding values.
	/// </summary>
	public class SortAttributeTreeNode : System.Windows.Forms.TreeNode
	{
		private SortAttribute m_sa = null;

		public SortAttribute Attribute
		{
			get { return m_sa; }
			set
			{
				m_sa = value;
				Text = "";
				if (m_sa != null)
					Text = m_sa.Attribute;
			}
		}

		public SortAttributeTreeNode(SortAttribute sa)
		{
			Attribute = sa;
			ImageIndex = SelectedImageIndex = SortCtl.TEXTIMAGE;
		}
	}

	/// <summary>
	/// It drags UnassignedValuesListViewItem[] and accepts ValuesListViewItem[], the reverse of
	/// ValuesListView, so each list accepts drags only from the other kind.
	/// </summary>
	public class UnassignedValuesListView : ValuesListView
	{
		public UnassignedValuesListView()
		{
		}

		public override void AddValues(DorteRen.Database.OrgValue[] vals)
		{
			if (vals == null)
				return;

			for (int i = 0; i < vals.Length; i++)
			{
				Items.Add(new UnassignedValuesListViewItem(vals[i]));
			}
		}

		private UnassignedValuesListViewItem[] BuildValues()
		{
			UnassignedValuesListViewItem[] items = new UnassignedValuesListViewItem[SelectedItems.Count];
			for (int i = 0; i < SelectedItems.Count; i++)
				items[i] = (UnassignedValuesListViewItem)SelectedItems[i];
			return items;
		}

		/// <summary>
		/// The format string is the full type name of the dragged array; a drag from a list of this
		/// same type has a different type name and is refused.
		/// </summary>
		protected override void ValuesListView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent("DorteRen.ERP.ValuesListViewItem[]"))
				e.Effect = DragDropEffects.All;
		}

		/// <summary>
		/// Repeats the base drag start only to send the derived item type; the base constructor's
		/// handler reaches this override through virtual dispatch.
		/// </summary>
		public override void ValuesListView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				if (rDragFrom != Rectangle.Empty &&
					!rDragFrom.Contains(e.X, e.Y))
				{
					screenOffset = SystemInformation.WorkingArea.Location;
					if (SelectedItems.Count > 0)
					{
						UnassignedValuesListViewItem[] items = BuildValues();
						DragDropEffects dde = DoDragDrop(items,
						DragDropEffects.All);
					}
				}
			}
		}
	}

	/// <summary>
	/// A drag starts only once the pointer, with the left button down, leaves a small rectangle
	/// around the press point, so a plain click never starts one.
	/// </summary>
	public class ValuesListView : System.Windows.Forms.ListView
	{
		//class level field to hold the drag rect
		protected System.Drawing.Rectangle rDragFrom = Rectangle.Empty;

		//class level field to hold the form's offset 
		//on the screen
		protected System.Drawing.Point screenOffset;
	
		/// <summary>
		/// The MouseMove and DragEnter handlers are virtual, so subscribing here also routes those
		/// events to a subclass's overrides.
		/// </summary>
		public ValuesListView()
		{
			MouseDown += new MouseEventHandler(ValuesListView_MouseDown);
			MouseUp += new MouseEventHandler(ValuesListView_MouseUp);
			MouseMove += new MouseEventHandler(ValuesListView_MouseMove);
			DragEnter += new DragEventHandler(ValuesListView_DragEnter);
		}

		/// <summary>
		/// Centres a DragSize rectangle on the press point; a 4 by 4 size at (100, 50) gives a box
		/// from (98, 48) to (102, 52). With nothing selected it stays empty and no drag can begin.
		/// </summary>
		public void ValuesListView_MouseDown(object sender, 
			System.Windows.Forms.MouseEventArgs e)
		{
			if (SelectedItems.Count > 0)
			{
				Size dragSize = SystemInformation.DragSize;
				rDragFrom = new Rectangle(new Point(
					e.X - (dragSize.Width / 2), 
					e.Y - (dragSize.Height / 2)),dragSize);
			}
			else
				rDragFrom = Rectangle.Empty;
		}

		public void ValuesListView_MouseUp(object sender, 
			System.Windows.Forms.MouseEventArgs e)
		{
			//regardless of whether or not a drag  was taking 
			//place, on mouse up we need to reset the drag 
			//rectangle
			rDragFrom = Rectangle.Empty;
		}

		public virtual void ValuesListView_MouseMove(object sender, 
			System.Windows.Forms.MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				// An empty rectangle means no press is pending.
				if (rDragFrom != Rectangle.Empty && 
					!rDragFrom.Contains(e.X, e.Y))
				{
                    screenOffset = SystemInformation.WorkingArea.Location;
	
					if (SelectedItems.Count > 0)
					{
						ValuesListViewItem[] items = BuildValues();

						DragDropEffects dde = DoDragDrop(items,
							DragDropEffects.All); 
					}
				}
			}
		}

		private ValuesListViewItem[] BuildValues()
		{
			ValuesListViewItem[] items = new ValuesListViewItem[SelectedItems.Count];
			for (int i = 0; i < SelectedItems.Count; i++)
				items[i] = (ValuesListViewItem)SelectedItems[i];
			return items;
		}

		protected virtual void ValuesListView_DragEnter(object sender, 
			System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent("DorteRen.ERP.UnassignedValuesListViewItem[]"))
				e.Effect = DragDropEffects.All;
		}

		/// <summary>
		/// Returns null for a null or empty array, otherwise each item's Value in the same order.
		/// </summary>
		protected virtual DorteRen.Database.OrgValue[] GetValues(ValuesListViewItem[] items)
		{
			if (items == null)
				return null;
			if (items.Length == 0)
				return null;
			
			DorteRen.Database.OrgValue[] vals = new DorteRen.Database.OrgValue[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				vals[i] = items[i].Value;
			}
			return vals;
		}

		public virtual void AddValues(DorteRen.Database.OrgValue[] vals)
		{
			if (vals == null)
				return;

			for (int i = 0; i < vals.Length; i++)
			{
				Items.Add(new ValuesListViewItem(vals[i]));
			}
		}
	}

	public class ValuesListViewItem : System.Windows.Forms.ListViewItem
	{
		private DorteRen.Database.OrgValue m_Val = null;

		public ValuesListViewItem()
		{
			// The default image is DATEIMAGE, unlike the sort items.
			ImageIndex = SortCtl.DATEIMAGE;
		}

		public ValuesListViewItem(string sText) : this()
		{
			Value = new DorteRen.Database.OrgValue(sText);
		}

		public ValuesListViewItem(DorteRen.Database.OrgValue val) : this()
		{
			Value = val;
		}

		public DorteRen.Database.OrgValue Value
		{
			get { return m_Val; }
			// A null value leaves the current Text unchanged.
			set
			{
				m_Val = value;
				if (m_Val != null)
					Text = m_Val.Value;
			}
		}
	}

	/// <summary>
	/// A separate type so that its drag format string differs from the base item's.
	/// </summary>
	public class UnassignedValuesListViewItem : ValuesListViewItem
	{
		public UnassignedValuesListViewItem() : base()
		{
		}

		public UnassignedValuesListViewItem(DorteRen.Database.OrgValue val) : base(val)
		{
		}
	}
}
