using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.Database.Common;
using DorteRen.ERP;
using Xunit;

namespace ERPConsole.Tests
{
	/// <summary>
	/// The Include/Exclude Lists screen as a user drives it: toolbar buttons, the tree's context menu, label edits
	/// and drops of list values onto the tree (through the screen's own handlers), on the sample list of Computer.Type.
	/// </summary>
	public class IncExcTests : IClassFixture<ConsoleUserRights>
	{
		private readonly IncExcSDatabase m_Db = new IncExcSDatabase(LDMS.ConnectionString) { Table = "Computer", Column = "Type" };

		private static string Res(string name)
		{
			return new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(IncExcCtl).Assembly).GetString(name);
		}

		private static void Raise(Control c, string method, EventArgs e)
		{
			c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
		}

		private static void Click(ToolBar bar, string tip)
		{
			ToolBarButton b = bar.Buttons.Cast<ToolBarButton>().Single(x => x.ToolTipText == tip);
			Assert.True(b.Enabled, tip);
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(b) });
		}

		/// <summary>The user drags the values of the list, one at a time with the real mouse, onto a node of the tree.</summary>
		private static void Drop(ArrowTreeView tv, ListView lv, TreeNode target)
		{
			Xdo.Run("sleep 0.2");	// the window is mapped
			for (int n = lv.Items.Count; n > 0; n--)
				Drag(lv, lv.Items[0], tv, target);
		}

		/// <summary>The user right-clicks a node and picks an item of the screen's context menu.</summary>
		private static void Menu(ArrowTreeView tv, TreeNode node, string item)
		{
			System.Drawing.Rectangle r = node.Bounds;
			Raise(tv, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, r.X + 2, r.Y + r.Height / 2, 0));
			ContextMenu menu = (ContextMenu)typeof(IncExcCtl).GetField("ctxMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tv.Parent);
			menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == Res(item)).PerformClick();
		}

		private static TreeNode Node(TreeNode parent, string text)
		{
			return parent.Nodes.Cast<TreeNode>().Single(n => n.Text == text);
		}

		private static TreeNode Sub(TreeNode list, IncExcSDatabase.INCLUDED_TYPE type)
		{
			return list.Nodes.Cast<IEUTreeNode>().Single(n => n.Type == type);
		}

		private static string[] Values(IncExcIDs[] ids)
		{
			return ids.Select(v => v.Value).OrderBy(v => v).ToArray();
		}

		private void DeleteNewLists()
		{
			m_Db.Execute_Statement("DELETE FROM MPIncComputerType WHERE IncExcIdn IN (SELECT IncExcIdn FROM MP_IncExc WHERE IncName LIKE 'New List%')");
			m_Db.Execute_Statement("DELETE FROM MP_IncExc WHERE IncName LIKE 'New List%'");
		}

		/// <summary>
		/// A new list on Computer.Type (its name edit left with Esc) gets both values moved from unresolved to excluded,
		/// is copied with them through the context menu, the copy is deleted, the values go back to unresolved,
		/// and the list is deleted; Refresh shows the sample list alone again.
		/// </summary>
		[Fact]
		public void NewListMovesValuesIsCopiedAndDeleted()
		{
			DeleteNewLists();
			using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
			{
				console.Show();
				console.SetVisible(DorteRen.ERP.ERPConsole.INCEXC);
				Control ctl = console.CurrentControl;
				ToolBar bar = console.Controls.OfType<ToolBar>().Single();
				ArrowTreeView tv = ctl.Controls.OfType<ArrowTreeView>().Single();
				ListView lv = ctl.Controls.OfType<IncExcListView>().Single();
				string addList = Res("Add_List"), deleteList = Res("Delete_List");

				TreeNode attr = Node(tv.Nodes[0], "Type");
				tv.SelectedNode = attr;
				attr.Expand();
				Click(bar, addList);
				TreeNode list = tv.SelectedNode;
				list.EndEdit(false);
				Assert.Equal("New List2", list.Text);
				int id = ((IncExcTreeNode)list).Item.ID;
				Assert.Equal("New List2", m_Db.GetIncExcReport(id).Name);

				tv.SelectedNode = Sub(list, IncExcSDatabase.INCLUDED_TYPE.UNRESOLVED);
				Assert.Equal(new[] { "Server", "Workstation" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray());
				Drop(tv, lv, Sub(list, IncExcSDatabase.INCLUDED_TYPE.EXCLUDED));
				Assert.Empty(lv.Items);
				Assert.Equal(new[] { "Server", "Workstation" }, Values(m_Db.GetExcluded(id)));

				Menu(tv, list, "Copy_List");
				TreeNode copy = Node(attr, "New List3");
				copy.EndEdit(false);
				int copyId = ((IncExcTreeNode)copy).Item.ID;
				Assert.Equal(new[] { "Server", "Workstation" }, Values(m_Db.GetExcluded(copyId)));

				Menu(tv, copy, "Delete_List");
				Assert.Null(m_Db.GetIncExcReport(copyId));
				Assert.Empty(m_Db.GetExcluded(copyId));

				attr = Node(tv.Nodes[0], "Type");
				list = Node(attr, "New List2");
				tv.SelectedNode = Sub(list, IncExcSDatabase.INCLUDED_TYPE.EXCLUDED);
				Assert.Equal(2, lv.Items.Count);
				Drop(tv, lv, Sub(list, IncExcSDatabase.INCLUDED_TYPE.UNRESOLVED));
				Assert.Empty(m_Db.GetExcluded(id));
				Assert.Equal(new[] { "Server", "Workstation" }, Values(m_Db.GetUnresolved(id)));

				tv.SelectedNode = list;
				Click(bar, deleteList);
				Click(bar, Res("Refresh"));
				Assert.Equal(new[] { "Workstations only" }, Node(tv.Nodes[0], "Type").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
				Assert.Null(m_Db.GetIncExcReport(id));
			}
		}

		/// <summary>
		/// The last value of the sample list's Included node dragged with the real mouse onto its Excluded node, as a
		/// hand does it (eight moves, pauses between): the value is excluded, the list is empty and the console stays up.
		/// Dragged back from the Excluded node, it is included again and that node's list keeps its other value.
		/// </summary>
		[Fact]
		public void DragOfTheLastValueWithTheMouse()
		{
			// An exception in the console's message handling would end the console (it has no handler of its own).
			System.Collections.Generic.List<Exception> unhandled = new System.Collections.Generic.List<Exception>();
			System.Threading.ThreadExceptionEventHandler note = (o, a) => unhandled.Add(a.Exception);
			Application.ThreadException += note;
			using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
			try
			{
				console.Show();
				console.SetVisible(DorteRen.ERP.ERPConsole.INCEXC);
				ArrowTreeView tv = console.CurrentControl.Controls.OfType<ArrowTreeView>().Single();
				ListView lv = console.CurrentControl.Controls.OfType<IncExcListView>().Single();
				TreeNode list = Node(Node(tv.Nodes[0], "Type"), "Workstations only");
				list.Expand();
				tv.SelectedNode = Sub(list, IncExcSDatabase.INCLUDED_TYPE.INCLUDED);
				Xdo.Run("sleep 0.2");	// the window is mapped
				Drag(lv, lv.Items[0], tv, Sub(list, IncExcSDatabase.INCLUDED_TYPE.EXCLUDED));
				Assert.Equal(new[] { "Server", "Workstation" }, Values(m_Db.GetExcluded(1)));
				Assert.Empty(lv.Items);
				Assert.Empty(unhandled);

				tv.SelectedNode = Sub(list, IncExcSDatabase.INCLUDED_TYPE.EXCLUDED);
				Drag(lv, lv.Items.Cast<ListViewItem>().Single(i => i.Text == "Workstation"), tv, Sub(list, IncExcSDatabase.INCLUDED_TYPE.INCLUDED));
				Assert.Equal(new[] { "Workstation" }, Values(m_Db.GetIncluded(1)));
				Assert.Equal(new[] { "Server" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
				Assert.Empty(unhandled);
			}
			finally
			{
				Application.ThreadException -= note;
				m_Db.ChangeList(IncExcSDatabase.INCLUDED_TYPE.INCLUDED, 1, 1);
			}
		}

		/// <summary>Presses on the item and moves the real pointer as a hand does: a few pixels (the drag starts over the list),
		/// then to the node in eight moves, 0.15 s apart; then releases.</summary>
		private static void Drag(ListView lv, ListViewItem item, TreeView tv, TreeNode node)
		{
			int[] from = Xdo.At(lv, item.GetBounds(ItemBoundsPortion.Label)).Split(' ').Select(int.Parse).ToArray();
			int[] to = Xdo.At(tv, node.Bounds).Split(' ').Select(int.Parse).ToArray();
			string moves = " mousemove " + (from[0] - 6) + " " + (from[1] + 2) + " sleep 0.15";
			for (int i = 1; i <= 8; i++)
				moves += " mousemove " + (from[0] + (to[0] - from[0]) * i / 8) + " " + (from[1] + (to[1] - from[1]) * i / 8) + " sleep 0.15";
			Xdo.Run("mousemove " + from[0] + " " + from[1] + " click 1 sleep 0.3 mousedown 1 sleep 0.15" + moves + " sleep 0.4 mouseup 1");
		}

		/// <summary>A name edit that ends without a name (the control's null label) keeps the list's name.</summary>
		[Fact]
		public void EditWithoutNameKeepsTheName()
		{
			DeleteNewLists();
			int id = m_Db.AddList("New List2", "", "Computer.Type", "");
			try
			{
				Assert.False(m_Db.ChangeName(id, null, ""));
				Assert.Equal("New List2", m_Db.GetIncExcReport(id).Name);
			}
			finally
			{
				m_Db.DeleteList(id);
			}
		}
	}
}
