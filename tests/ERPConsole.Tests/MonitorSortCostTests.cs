using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.ERP;
using DorteRen.SoftwareCost;
using DorteRen.WinConsole;
using Xunit;

namespace ERPConsole.Tests
{
	/// <summary>Monitor Tasks, Power Sort and Software Cost, driven as a user's drops and clicks reach them.</summary>
	public class MonitorSortCostTests : IClassFixture<ConsoleUserRights>
	{
		private readonly ConsoleUserRights m_Rights;
		private readonly SingleDatabase m_Db;

		public MonitorSortCostTests(ConsoleUserRights rights)
		{
			m_Rights = rights;
			m_Db = rights.Db;
		}

		/// <summary>What WinForms calls on the target when the user lets go of a drag over it (screen coordinates).</summary>
		private static void Drop(Control target, IDataObject data, Point screen)
		{
			DragEventArgs e = new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.None);
			Invoke(target, "OnDragEnter", e);
			Assert.NotEqual(DragDropEffects.None, e.Effect);
			Invoke(target, "OnDragDrop", e);
		}

		private static void Invoke(Control c, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
		}

		/// <summary>A click on the toolbar button with this tooltip.</summary>
		private static void Click(ToolBar bar, string tooltip)
		{
			ToolBarButton b = bar.Buttons.Cast<ToolBarButton>().Single(x => x.ToolTipText == tooltip);
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(b) });
		}

		/// <summary>A string of the console's resources (toolbar buttons are told apart by them).</summary>
		private static string R(string name)
		{
			return new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(DorteRen.ERP.ERPConsole).Assembly).GetString(name);
		}

		private static string[] Texts(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t).ToArray();
		}

		private static string[] Texts(ListView lv)
		{
			return lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		/// <summary>The two sample tasks dropped on the monitored tasks are listed (all tasks and their owner), one is deleted.</summary>
		[Fact]
		public void MonitorTasksListsDroppedTasksAndDeletesOne()
		{
			string before = m_Db.Get_SingleValue("SELECT COALESCE(MAX(MP_MonitorTask_Idn), 0) FROM MP_MonitorTask");
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					console.SetVisible(DorteRen.ERP.ERPConsole.MONITORTASK);
					SchedTaskCtl ctl = (SchedTaskCtl)console.CurrentControl;
					TreeView monitored = ctl.Monitor.Tasks;
					Point at = monitored.PointToScreen(new Point(10, 10));
					// A task dropped a second time is monitored once.
					foreach (string name in new[] { "Deploy office suite", "Inventory scan", "Inventory scan" })
					{
						TaskNode tn = ctl.Tasks.AllNode.Nodes.OfType<TaskNode>().First(n => n.Text == name);
						Drop(monitored, new DataObject("DorteRen.WinConsole.TaskNode", tn), at);
					}
					string[] both = { "Deploy office suite", "Inventory scan" };
					UserTaskUserNode admin = ctl.Monitor.GetUserNode(1);
					Assert.Equal(both, Texts(ctl.Monitor.AllNode.Nodes));
					Assert.Equal(both, Texts(admin.Nodes));

					// Delete the user node's copy: the all-tasks copy and the row go too.
					monitored.SelectedNode = admin.Nodes.Cast<TreeNode>().First(n => n.Text == "Inventory scan");
					Click(console.Controls.OfType<ToolBar>().Single(), R("Delete"));
					Assert.Equal(new[] { "Deploy office suite" }, Texts(ctl.Monitor.AllNode.Nodes));
					Assert.Equal(new[] { "Deploy office suite" }, Texts(admin.Nodes));

					Click(console.Controls.OfType<ToolBar>().Single(), R("Refresh"));
					Assert.Equal(new[] { "Deploy office suite" }, Texts(ctl.Monitor.AllNode.Nodes));
					Assert.Equal(new[] { "Deploy office suite" }, Texts(ctl.Monitor.GetUserNode(1).Nodes));
				}
			}
			finally
			{
				m_Db.Execute_Statement("DELETE FROM MP_MonitorTask WHERE MP_MonitorTask_Idn > " + before);
			}
		}

		/// <summary>
		/// An entry whose scheduled task is gone is still listed by its name, under all tasks only. Delete ignores the
		/// all-tasks node itself and removes the entry when its node is selected.
		/// </summary>
		[Fact]
		public void MonitorTasksListsAndDeletesAnEntryWhoseTaskIsGone()
		{
			SingleDatabase db = m_Db;
			MonitorScheduledTask mst = new MonitorScheduledTask { TaskIdn = 999999, TaskName = "Removed task" };
			Assert.True(new MonitorSchedTaskDatabase(ref db).AddMonitorScheduledTask(ref mst));
			try
			{
				using (MonitorSchedTaskCtl ctl = new MonitorSchedTaskCtl())
				{
					ctl.Database = db;
					Assert.Equal(new[] { "Removed task" }, Texts(ctl.AllNode.Nodes));
					Assert.Empty(ctl.GetUserNode(1).Nodes);

					ctl.Tasks.SelectedNode = ctl.AllNode;
					ctl.DeleteTask();
					Assert.Equal(new[] { "Removed task" }, Texts(ctl.AllNode.Nodes));

					ctl.Tasks.SelectedNode = ctl.AllNode.Nodes[0];
					ctl.DeleteTask();
					Assert.Empty(ctl.AllNode.Nodes);
					Assert.Null(new MonitorSchedTaskDatabase(ref db).GetMonitorScheduledTask(MonitorScheduledTask.MONTASKTYPE.Task, 999999));
				}
			}
			finally
			{
				m_Db.Execute_Statement("DELETE FROM MP_MonitorTask WHERE MP_MonitorTask_Idn = " + mst.Idn);
			}
		}

		/// <summary>The sort screen's tree and lists, by the names its designer code gives them.</summary>
		private static T Part<T>(Control ctl, string name) where T : Control
		{
			return (T)ctl.Controls[name];
		}

		/// <summary>A value of the operating systems dragged from the unsorted list to the sorted one stays there after Refresh.</summary>
		[Fact]
		public void PowerSortMovesAValueFromUnsortedToSortedAndKeepsItAfterRefresh()
		{
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					console.SetVisible(DorteRen.ERP.ERPConsole.SORTCTL);
					SortCtl ctl = (SortCtl)console.CurrentControl;
					TreeView attrs = Part<TreeView>(ctl, "tvAttrs");
					ListView sorted = Part<ListView>(ctl, "lvSorted"), unsorted = Part<ListView>(ctl, "lvUnsorted");
					attrs.SelectedNode = attrs.Nodes.Cast<TreeNode>().Single(n => n.Text == "Computer.OS.Name");
					Assert.Equal(new[] { "Windows Server 2019", "Windows 11 Pro" }, Texts(sorted));
					Assert.Equal(new[] { "Windows 10 Enterprise" }, Texts(unsorted));
					Assert.True(unsorted.Visible);

					// Dragged onto the empty space below the values: it goes last.
					UnsortListViewItem item = (UnsortListViewItem)unsorted.Items[0];
					Drop(sorted, new DataObject(new UnsortListViewItem[] { item }), sorted.PointToScreen(new Point(5, sorted.Height - 5)));
					Assert.Equal(new[] { "Windows Server 2019", "Windows 11 Pro", "Windows 10 Enterprise" }, Texts(sorted));
					Assert.Empty(unsorted.Items);
					Assert.False(unsorted.Visible);

					Click(console.Controls.OfType<ToolBar>().Single(), R("Refresh"));
					attrs.SelectedNode = attrs.Nodes.Cast<TreeNode>().Single(n => n.Text == "Computer.OS.Name");
					Assert.Equal(new[] { "Windows Server 2019", "Windows 11 Pro", "Windows 10 Enterprise" }, Texts(sorted));
					Assert.Empty(unsorted.Items);
				}
			}
			finally
			{
				m_Db.Execute_Statement("DELETE FROM MP_Sort_OSName WHERE SortValue = 'Windows 10 Enterprise'");
			}
		}

		/// <summary>Cut on one value and Paste on another (the right-click menu) puts the first in the second's place.</summary>
		[Fact]
		public void PowerSortCutAndPasteMovesAValueBeforeAnother()
		{
			SingleDatabase db = m_Db;
			using (Form host = new Form())
			using (SortCtl ctl = new SortCtl(new ToolBar(), "Power Sort"))
			{
				host.Controls.Add(ctl);
				ctl.Visible = true;
				host.Show();
				ctl.Database = db;
				TreeView attrs = Part<TreeView>(ctl, "tvAttrs");
				ListView sorted = Part<ListView>(ctl, "lvSorted");
				attrs.SelectedNode = attrs.Nodes[0];
				ContextMenu menu = (ContextMenu)typeof(SortCtl).GetField("ctxMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ctl);
				try
				{
					RightClick(sorted, "Windows 11 Pro");
					menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == R("Cut")).PerformClick();
					RightClick(sorted, "Windows Server 2019");
					menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == R("Paste")).PerformClick();
					Assert.Equal(new[] { "Windows 11 Pro", "Windows Server 2019" }, Texts(sorted));
					Assert.Equal("Windows 11 Pro", sorted.SelectedItems[0].Text);
					SortEntry[] entries = new SortDatabase(ref db).GetAllEntries(new SortAttribute { Attribute = "Computer.OS.Name", Table = "MP_Sort_OSName" });
					Assert.Equal(new[] { 1, 2 }, entries.Select(x => x.Order).ToArray());
				}
				finally
				{
					m_Db.Execute_Statement("UPDATE MP_Sort_OSName SET OrderIdn = CASE SortValue WHEN 'Windows Server 2019' THEN 1 ELSE 2 END");
				}
			}
		}

		/// <summary>Clicks Settings; the modal dialog is filled in and closed with the named button once it is open.</summary>
		private static void SettingsDialog(ToolBar bar, string currency, int days, string button)
		{
			Timer t = new Timer { Interval = 100 };
			t.Tick += delegate
			{
				SoftwareCostSettingsForm f = Application.OpenForms.OfType<SoftwareCostSettingsForm>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				t.Stop();
				f.Controls.OfType<TextBox>().Single().Text = currency;
				f.Controls.OfType<NumericUpDown>().Single().Value = days;
				f.Controls.OfType<Button>().Single(b => b.Text == R(button)).PerformClick();
			};
			t.Start();
			Click(bar, R("System_Settings"));
			t.Dispose();
		}

		/// <summary>
		/// Software Cost shown on a host's toolbar: Settings stores the currency and unused days the dialog is given (not when cancelled),
		/// Refresh shows a product group added since, and the group's list prices its product in that currency.
		/// </summary>
		[Fact]
		public void SoftwareCostSettingsAndRefreshWorkWhenShown()
		{
			const int GROUP = 9101;
			string currency = m_Db.GetConfigurationValue("ERP_SWCOST_CURRENCY"), days = m_Db.GetConfigurationValue("ERP_SWCOST_UNUSEDDAYS");
			try
			{
				using (Form host = new Form())
				{
					ToolBar bar = new ToolBar();
					SoftwareCostCtl ctl = new SoftwareCostCtl(bar, R("Software_Cost"));
					host.Controls.Add(ctl);
					host.Controls.Add(bar);
					ctl.Visible = true;
					ctl.ShowButtons();
					host.Show();

					SettingsDialog(bar, "EUR ", 45, "OK");
					SoftwareCostSettings s = new SoftwareCost().GetConfiguration();
					Assert.Equal("EUR ", s.CurrencySymbol);
					Assert.Equal(45, s.DaysNotUsedLimit);

					// Cancelled, the dialog changes nothing.
					SettingsDialog(bar, "USD ", 7, "Cancel");
					s = new SoftwareCost().GetConfiguration();
					Assert.Equal("EUR ", s.CurrencySymbol);
					Assert.Equal(45, s.DaysNotUsedLimit);

					m_Rights.Run("INSERT INTO CustomGroup (CustomGroup_Idn, Name, Type) VALUES (" + GROUP + ", 'Cost test software', 6)");
					m_Rights.Run("INSERT INTO CustomGroupProduct (CustomGroup_Idn, Member_Idn) VALUES (" + GROUP + ", 501)");
					m_Rights.Run("INSERT INTO MP_ProductCost (Product_Idn, CustomGroup_Idn, Price, UseAlternativePrice, DaysNotUsedLimit) VALUES (501, " + GROUP + ", 120, 0, 0)");
					TreeView tree = Part<TreeView>(ctl, "tvProductTree");
					Assert.DoesNotContain("Cost test software", Texts(tree.Nodes));
					Click(bar, R("Refresh"));
					TreeNode group = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Cost test software");
					Assert.Equal(new[] { "Acme Office" }, Texts(group.Nodes));

					tree.SelectedNode = group;
					ListViewItem row = Part<ListView>(ctl, "lvProductList").Items.Cast<ListViewItem>().Single();
					Assert.Equal(new[] { "Acme Office", "2.0", "Acme Soft", "EUR " + 120m.ToString("N2"), R("no"), R("default1") },
						row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).ToArray());
				}
			}
			finally
			{
				m_Db.Execute_Statement("DELETE FROM MP_ProductCost WHERE CustomGroup_Idn = " + GROUP);
				m_Db.Execute_Statement("DELETE FROM CustomGroupProduct WHERE CustomGroup_Idn = " + GROUP);
				m_Db.Execute_Statement("DELETE FROM CustomGroup WHERE CustomGroup_Idn = " + GROUP);
				m_Db.Execute_Statement("DELETE FROM MP_Configuration WHERE Name IN ('ERP_SWCOST_CURRENCY', 'ERP_SWCOST_UNUSEDDAYS')");
				if (currency != null) m_Db.SetConfigurationValue("ERP_SWCOST_CURRENCY", currency);
				if (days != null) m_Db.SetConfigurationValue("ERP_SWCOST_UNUSEDDAYS", days);
			}
		}

		/// <summary>A product without a stored cost: the editor opened on it saves the new cost, and the group's list shows it.</summary>
		[Fact]
		public void SoftwareCostEditorStoresANewCost()
		{
			const int GROUP = 9102;
			try
			{
				m_Rights.Run("INSERT INTO CustomGroup (CustomGroup_Idn, Name, Type) VALUES (" + GROUP + ", 'Cost edit test', 6)");
				m_Rights.Run("INSERT INTO CustomGroupProduct (CustomGroup_Idn, Member_Idn) VALUES (" + GROUP + ", 502)");
				using (Form host = new Form())
				{
					SoftwareCostCtl ctl = new SoftwareCostCtl();
					host.Controls.Add(ctl);
					ctl.Visible = true;
					host.Show();
					TreeView tree = Part<TreeView>(ctl, "tvProductTree");
					ListView list = Part<ListView>(ctl, "lvProductList");
					ProductCostEditCtl editor = Part<ProductCostEditCtl>(ctl, "pceCostEdit");
					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Cost edit test").Nodes[0];
					Assert.True(editor.Visible);
					Assert.False(list.Visible);

					editor.Controls.OfType<NumericUpDown>().First().Value = 80.5m;
					editor.Controls.OfType<CheckBox>().Single().Checked = true;
					editor.Controls.OfType<Button>().Single(b => b.Text == R("Save")).PerformClick();
					Assert.False(editor.Visible);
					Assert.Equal("Cost edit test", tree.SelectedNode.Text);
					ListViewItem row = list.Items.Cast<ListViewItem>().Single();
					Assert.Equal(new SoftwareCost().FormatMoneyToString(80.5m), row.SubItems[3].Text);
					Assert.Equal(R("yes1"), row.SubItems[4].Text);
					Assert.Equal("1", m_Db.Get_SingleValue("SELECT COUNT(*) FROM MP_ProductCost WHERE Product_Idn = 502 AND CustomGroup_Idn = " + GROUP));
				}
			}
			finally
			{
				m_Db.Execute_Statement("DELETE FROM MP_ProductCost WHERE CustomGroup_Idn = " + GROUP);
				m_Db.Execute_Statement("DELETE FROM CustomGroupProduct WHERE CustomGroup_Idn = " + GROUP);
				m_Db.Execute_Statement("DELETE FROM CustomGroup WHERE CustomGroup_Idn = " + GROUP);
			}
		}

		/// <summary>The right mouse button pressed on a value, as the user opens the menu on it.</summary>
		private static void RightClick(ListView lv, string text)
		{
			Rectangle r = lv.Items.Cast<ListViewItem>().Single(i => i.Text == text).Bounds;
			Invoke(lv, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, r.X + 5, r.Y + r.Height / 2, 0));
		}
	}
}
