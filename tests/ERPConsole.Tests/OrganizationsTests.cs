using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.ERP;
using Xunit;

namespace ERPConsole.Tests
{
	/// <summary>
	/// The Organizations screen and its dialogs as a user works them: toolbar clicks, the context menu, label edits,
	/// drops on the tree and the answers to each dialog. Every test works on its own organization type and deletes it.
	/// </summary>
	public class OrganizationsTests : IClassFixture<ConsoleUserRights>
	{
		const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		static readonly System.Resources.ResourceManager Strings =
			new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(OrgCtl).Assembly);

		readonly string m_Type = "ERP test " + Guid.NewGuid().ToString("N").Substring(0, 8);
		readonly BUDatabase m_Db = new BUDatabase(LDMS.ConnectionString);

		static T Field<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, ANY | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		static void Raise(Control c, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, ANY).Invoke(c, new object[] { e });
		}

		/// <summary>The console as Main builds it, on its Organizations screen.</summary>
		static DorteRen.ERP.ERPConsole Open(out TreeView tv)
		{
			DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole();
			console.Show();
			console.SetVisible(DorteRen.ERP.ERPConsole.ORGAN);
			tv = Field<TreeView>(console.CurrentControl, "tvOrg");
			return console;
		}

		/// <summary>Clicks the toolbar button with this tooltip, as a user's click reaches the control.</summary>
		static void Click(DorteRen.ERP.ERPConsole console, string resource)
		{
			ToolBar bar = console.Controls.OfType<ToolBar>().Single();
			ToolBarButton b = bar.Buttons.Cast<ToolBarButton>().Single(x => x.ToolTipText == Strings.GetString(resource));
			typeof(ToolBar).GetMethod("OnButtonClick", ANY).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(b) });
		}

		/// <summary>Right-clicks the node and picks the context-menu item.</summary>
		static void Menu(OrgCtl org, TreeView tv, TreeNode node, string resource)
		{
			Rectangle r = node.Bounds;
			Raise(tv, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, r.X + 2, r.Y + 2, 0));
			Field<ContextMenu>(org, "ctxMenu").MenuItems.Cast<MenuItem>().Single(m => m.Text == Strings.GetString(resource)).PerformClick();
		}

		/// <summary>Types a new label into the open label editor of the tree or list and presses Enter, as a user does.</summary>
		static void Rename(Control owner, string text)
		{
			object editor = owner is ListView ? Field<Control>(owner, "item_control") : owner;
			TextBox box = Field<TextBox>(editor, "edit_text_box");
			box.Text = text;
			Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
		}

		/// <summary>Drops values of the available-values list on the node, through the tree's own drop handler.</summary>
		static void Drop(TreeView tv, TreeNode node, params UnassignedValuesListViewItem[] items)
		{
			Point p = tv.PointToScreen(new Point(node.Bounds.X + 2, node.Bounds.Y + 2));
			Raise(tv, "OnDragDrop", new DragEventArgs(new DataObject(items), 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.All));
		}

		/// <summary>Runs act on the next shown dialog whose type name or caption matches (the code under test opens it modally),
		/// from the dialog's message loop.</summary>
		static void OnDialog(string name, Action<Form> act)
		{
			Timer t = new Timer { Interval = 50 };
			t.Tick += (s, e) =>
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && (x.GetType().Name == name || x.Text == name));
				if (f == null) return;
				t.Stop();
				t.Dispose();
				f.BeginInvoke((Action)(() =>
				{
					try { act(f); }
					catch (Exception ex) { Console.WriteLine(ex); f.Hide(); }	// the test then fails on its asserts, not by hanging
				}));
			};
			t.Start();
		}

		static void Press(Control form, string text)
		{
			Control b = form.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>()))
				.First(c => c is Button && c.Text == text && c.Visible);
			((Button)b).PerformClick();
		}

		static TreeNode Node(TreeNodeCollection nodes, string text)
		{
			return nodes.Cast<TreeNode>().Single(n => n.Text == text);
		}

		static string[] Texts(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		void DeleteType(string name = null)
		{
			OrgType ot = m_Db.GetOrgType(name ?? m_Type);
			if (ot != null) m_Db.DeleteOrgType(ot);
		}

		/// <summary>The test's organization type with the organizations North and South (fixture rows); answers the type's ID.</summary>
		int AddTypeNorthSouth(string attribute)
		{
			int id = m_Db.AddOrgType(new OrgType { Name = m_Type });
			Assert.True(m_Db.AddBU("North", 0, id, false) > 0 && m_Db.AddBU("South", 0, id, false) > 0, m_Db.LastError);
			if (attribute != null) Assert.True(m_Db.SaveFieldText(attribute, id), m_Db.LastError);
			return id;
		}

		/// <summary>Job 1: an organization type with two organizations and a value, all shown again after a refresh.</summary>
		[Fact]
		public void AddsTypeTwoOrganizationsAndValueShownAfterRefresh()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				Click(console, "Add_Organization_Type");
				Rename(tv, m_Type);
				Click(console, "Add_Organization");
				Rename(tv, "North");
				tv.SelectedNode = Node(tv.Nodes, m_Type);
				Click(console, "Add_Organization");
				Rename(tv, "South");
				tv.SelectedNode = Node(Node(tv.Nodes, m_Type).Nodes, "North");
				Click(console, "Add_Value");
				Rename(tv, "ws-north-" + m_Type);

				Click(console, "Refresh");
				TreeNode type = Node(tv.Nodes, m_Type);
				Assert.Equal(new[] { "North", "South" }, Texts(type.Nodes));
				Assert.Equal(new[] { "ws-north-" + m_Type }, Texts(type.Nodes[0].Nodes));
				Assert.Empty(type.Nodes[1].Nodes);
			}
			finally { DeleteType(); }
		}

		/// <summary>Set Level Names: two levels added and named in the level dialog are the type's levels.</summary>
		[Fact]
		public void SetsLevelNames()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				Click(console, "Add_Organization_Type");
				Rename(tv, m_Type);
				OnDialog("LevelForm", f =>
				{
					ListView lv = Field<ListView>(f, "lvObjects");
					foreach (string name in new[] { "Region", "Site" })
					{
						Press(f, "Add");
						Rename(lv, name);
					}
					Press(f, "OK");
				});
				Click(console, "Set_Level_Names");
				OrgLevel[] levels = m_Db.GetOrgLevels(m_Db.GetOrgType(m_Type).ID);
				Assert.Equal(new[] { "Region", "Site" }, levels.Select(l => l.Name).ToArray());
			}
			finally { DeleteType(); }
		}
	
		/// <summary>Up in the level dialog swaps a name with the level listed above it, also when another type's level
		/// was added between the two.</summary>
		[Fact]
		public void MovesALevelUpPastAnotherTypesLevel()
		{
			string other = m_Type + " B";
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				int id = m_Db.AddOrgType(new OrgType { Name = m_Type }), otherId = m_Db.AddOrgType(new OrgType { Name = other });
				m_Db.RenameLevel(m_Db.AddNewLevel(id), "Region");
				m_Db.AddNewLevel(otherId);
				m_Db.RenameLevel(m_Db.AddNewLevel(id), "Site");
				Click(console, "Refresh");
				tv.SelectedNode = Node(tv.Nodes, m_Type);
				OnDialog("LevelForm", f =>
				{
					Field<ListView>(f, "lvObjects").Items[1].Selected = true;
					Press(f, "Up");
					Press(f, "OK");
				});
				Click(console, "Set_Level_Names");
				Assert.Equal(new[] { "Site", "Region" }, m_Db.GetOrgLevels(id).Select(l => l.Name).ToArray());
				Assert.Equal("LevelA 1", m_Db.GetOrgLevels(otherId).Single().Name);
			}
			finally
			{
				DeleteType();
				DeleteType(other);
			}
		}

		/// <summary>Change Attribute: after the warning, the attribute picked in the attribute picker becomes the type's attribute
		/// and its values are the available values.</summary>
		[Fact]
		public void ChangesTheAttributeThroughThePicker()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				int id = AddTypeNorthSouth(null);
				Click(console, "Refresh");
				OnDialog(Strings.GetString("Change_Attribute"), box =>
				{
					OnDialog("ChangeAttributeForm", f =>
					{
						OnDialog("AttributeForm2", picker =>
						{
							TreeView attrs = ((DorteRen.WinConsole.AttributeForm2)picker).List.Tree;
							attrs.SelectedNode = Node(attrs.Nodes, "Computer").Nodes.Cast<TreeNode>().First(n => n.Text == "Device Name");
							Press(picker, "OK");
						});
						Press(f, "Browse...");
						Press(f, "OK");
					});
					Press(box, "Yes");
				});
				Menu((OrgCtl)console.CurrentControl, tv, Node(tv.Nodes, m_Type), "Change_Attribute");

				Assert.Equal("Computer.Device Name", m_Db.GetFieldText(id));
				tv.SelectedNode = Node(tv.Nodes, m_Type);
				ListView values = Field<ListView>(console.CurrentControl, "lvValues");
				Assert.Contains("WS-ALPHA", values.Items.Cast<ListViewItem>().Select(i => i.Text));
			}
			finally { DeleteType(); }
		}

		/// <summary>Change Attribute: OK in the picker on a class (Network) is no choice, the picker stays open; cancelled,
		/// the type keeps its attribute and values and the console stays up.</summary>
		[Fact]
		public void PickerOKOnAClassIsNoChoice()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				int id = AddTypeNorthSouth("Computer.Login Name");
				int north = m_Db.GetChildBUs(id, 0).Single(u => u.Name == "North").ID;
				Assert.True(m_Db.AddValue(north, new OrgValue { Value = "alice" }, false), m_Db.LastError);
				Click(console, "Refresh");
				bool stays = false;
				OnDialog(Strings.GetString("Change_Attribute"), box =>
				{
					OnDialog("ChangeAttributeForm", f =>
					{
						OnDialog("AttributeForm2", picker =>
						{
							TreeView attrs = ((DorteRen.WinConsole.AttributeForm2)picker).List.Tree;
							attrs.SelectedNode = Node(Node(attrs.Nodes, "Computer").Nodes, "Network");
							Press(picker, "OK");
							stays = picker.Visible;
							Press(picker, "Cancel");
						});
						Press(f, "Browse...");
						Press(f, "Cancel");
					});
					Press(box, "Yes");
				});
				Menu((OrgCtl)console.CurrentControl, tv, Node(tv.Nodes, m_Type), "Change_Attribute");

				Assert.True(stays);
				Assert.Equal("Computer.Login Name", m_Db.GetFieldText(id));
				Assert.Equal("alice", m_Db.GetValues(north).Single().Value);
				Assert.True(console.Visible && !console.IsDisposed);
			}
			finally { DeleteType(); }
		}

		/// <summary>Values dropped on an organization join it; dropping one on another organization of the type asks first,
		/// naming that organization although another type holds the value too (Cancel keeps it, Overwrite Value moves it);
		/// the Delete key removes it there only.</summary>
		[Fact]
		public void DragsValuesAsksBeforeMovingAndDeletes()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				int id = AddTypeNorthSouth("Computer.Login Name");
				Click(console, "Refresh");
				TreeNode type = Node(tv.Nodes, m_Type);
				tv.SelectedNode = type;
				UnassignedValuesListViewItem alice = Field<ListView>(console.CurrentControl, "lvValues").Items
					.OfType<UnassignedValuesListViewItem>().Single(i => i.Text == "alice");
				int north = ((OrgTreeNode)Node(type.Nodes, "North")).OU.ID, south = ((OrgTreeNode)Node(type.Nodes, "South")).OU.ID;

				Drop(tv, Node(type.Nodes, "North"), alice);
				Assert.Equal(new[] { "alice" }, Texts(Node(type.Nodes, "North").Nodes));
				Assert.Equal(north, m_Db.GetMapIdnForValue("alice", id));

				string asked = null;
				OnDialog("OverwriteForm", f => { asked = ((OverwriteForm)f).Message.Text; Press(f, "Cancel"); });
				Drop(tv, Node(type.Nodes, "South"), alice);
				Assert.Equal(string.Format(Strings.GetString("The_value_already"), "alice", "North"), asked);
				Assert.Equal(north, m_Db.GetMapIdnForValue("alice", id));

				OnDialog("OverwriteForm", f => Press(f, "Overwrite Value"));
				Drop(tv, Node(type.Nodes, "South"), alice);
				Assert.Equal(south, m_Db.GetMapIdnForValue("alice", id));
				Assert.Empty(Node(type.Nodes, "North").Nodes);

				tv.SelectedNode = Node(Node(type.Nodes, "South").Nodes, "alice");
				Raise(tv, "OnKeyDown", new KeyEventArgs(Keys.Delete));
				Assert.Empty(Node(type.Nodes, "South").Nodes);
				Assert.Null(m_Db.GetValues(south));
				Assert.Equal(2, m_Db.GetMapIdnForValue("alice", 1));	// the sample type Company keeps its alice (Development)
			}
			finally { DeleteType(); }
		}

		/// <summary>Delete in the context menu removes an organization, and a type with organizations once the user agrees.</summary>
		[Fact]
		public void DeletesAnOrganizationThenTheTypeAfterAsking()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				int id = AddTypeNorthSouth(null);
				Click(console, "Refresh");
				OrgCtl org = (OrgCtl)console.CurrentControl;
				Menu(org, tv, Node(Node(tv.Nodes, m_Type).Nodes, "North"), "Delete");
				Assert.Equal(new[] { "South" }, Texts(Node(tv.Nodes, m_Type).Nodes));
				Assert.Single(m_Db.GetChildBUs(id, 0));

				OnDialog(Strings.GetString("Delete_Children"), box => Press(box, "Yes"));
				Menu(org, tv, Node(tv.Nodes, m_Type), "Delete");
				Assert.DoesNotContain(m_Type, Texts(tv.Nodes));
				Assert.Null(m_Db.GetOrgType(m_Type));
			}
			finally { DeleteType(); }
		}

		/// <summary>An organization cannot take the name of a sibling (in any case): the rename is refused and undone.</summary>
		[Fact]
		public void RefusesRenamingToASiblingsName()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				int id = AddTypeNorthSouth(null);
				Click(console, "Refresh");
				TreeNode south = Node(Node(tv.Nodes, m_Type).Nodes, "South");
				tv.SelectedNode = south;
				south.BeginEdit();
				string refused = null;
				OnDialog(Strings.GetString("Cannot_Rename"), box => { refused = box.Text; Press(box, "OK"); });
				Rename(tv, "NORTH");
				Assert.NotNull(refused);
				Assert.Equal("South", south.Text);
				Assert.Equal("South", m_Db.GetBUNameForMap(((OrgTreeNode)south).OU.ID));
			}
			finally { DeleteType(); }
		}

		/// <summary>Job 3: Scope Synchronization into a new organization type adds each sample scope as an organization
		/// holding the scope as its value, and binds the type to the attribute "Scopes".</summary>
		[Fact]
		public void ScopeSyncAddsTheSampleScopes()
		{
			TreeView tv;
			using (DorteRen.ERP.ERPConsole console = Open(out tv))
			try
			{
				string messages = null;
				OnDialog("ScopeSyncWizForm", f =>
				{
					Field<ComboBox>(f, "cbOrgTypes").Text = m_Type;
					Press(f, "Sync Now");
					messages = Field<TextBox>(f, "txtMessages").Text;
					Press(f, "Done");
				});
				Click(console, "Scope_Synchronization");

				Assert.Contains(string.Format(Strings.GetString("Added_value1"), "Head office"), messages);
				TreeNode type = Node(tv.Nodes, m_Type);
				Assert.Equal(new[] { "Branch offices", "Head office" }, Texts(type.Nodes));
				Assert.Equal(new[] { "Head office" }, Texts(type.Nodes[1].Nodes));
				Assert.Equal("Scopes", m_Db.GetFieldText(m_Db.GetOrgType(m_Type).ID));
			}
			finally { DeleteType(); }
		}
	}
}
