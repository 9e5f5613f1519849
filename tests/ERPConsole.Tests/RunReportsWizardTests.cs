/*
 * Drives the console's Run Reports screen and its report wizard end to end against the database,
 * with DialogDriver answering each modal dialog as it comes up. A test queues steps keyed by
 * dialog type, then Run starts the action that opens the first dialog; a WinForms timer polls from
 * inside each modal loop, so each step runs while its dialog is on top and may open the next. The
 * helpers reach private fields and protected handlers by reflection to click buttons, toolbar
 * buttons, menu entries and tree labels as a user's input would. Each test deletes the reports and
 * groups it made, restores the configuration rows it changed and removes its temp files in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.ERP;
using DorteRen.WinConsole;
using Xunit;

namespace ERPConsole.Tests
{
	/// <summary>
	/// Plays the user at the console's modal dialogs: whenever a dialog of the next step's type is on top,
	/// the step answers it (fills its boxes, clicks its buttons). Message boxes are read and closed with OK.
	/// </summary>
	internal class DialogDriver
	{
		/// <summary>
		/// Steps in the order their dialogs are expected; each pairs the exact form type that must
		/// be on top with the action that answers it. Poll only looks at the head, so a dialog of
		/// another type is left alone until the deadline passes.
		/// </summary>
		private readonly Queue<KeyValuePair<Type, Action<Form>>> m_Steps = new Queue<KeyValuePair<Type, Action<Form>>>();
		/// <summary>
		/// The non-public form class that MessageBox shows, looked up by name so message boxes can
		/// be matched like any other step type.
		/// </summary>
		private static readonly Type MessageBoxForm = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
		/// <summary>
		/// Set by Run to 20 seconds after the start; the whole run shares this one deadline, not
		/// each step.
		/// </summary>
		private DateTime m_Deadline;
		/// <summary>
		/// The text of each message box closed by an OnMessage step, in the order they came up;
		/// tests compare these with resource strings.
		/// </summary>
		public readonly List<string> Messages = new List<string>();
		/// <summary>
		/// The first failure, either a step's exception or the timeout description; Run asserts it
		/// is still null.
		/// </summary>
		public string Error;

		/// <summary>
		/// The type must match exactly (GetType() ==), so a subclass of T does not satisfy the
		/// step; returning this lets steps chain in the order the dialogs appear.
		/// </summary>
		public DialogDriver On<T>(Action<T> act) where T : Form
		{
			m_Steps.Enqueue(new KeyValuePair<Type, Action<Form>>(typeof(T), f => act((T)f)));
			return this;
		}

		public DialogDriver OnMessage()
		{
			// Reads the box's text from its private msgbox_text field, then sets DialogResult to
			// OK, which ends the box's modal loop as an OK click would.
			m_Steps.Enqueue(new KeyValuePair<Type, Action<Form>>(MessageBoxForm, f =>
			{
				Messages.Add((string)MessageBoxForm.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				f.DialogResult = DialogResult.OK;
			}));
			return this;
		}

		/// <summary>Starts the action (which opens the first dialog) and checks that every step was played.</summary>
		public void Run(Action start)
		{
			m_Deadline = DateTime.Now.AddSeconds(20);
			// The timer must be armed before start, because start blocks in the first dialog's
			// modal loop and only a timer already running can act inside it.
			Arm();
			start();
			// Checked before the step count, because a failing step clears the queue; the
			// assertion message then carries the exception or the timeout text.
			Assert.True(Error == null, Error);
			// A step still queued means its dialog never came up while start ran; the message
			// names the expected form type.
			Assert.True(m_Steps.Count == 0, "dialog never shown: " + (m_Steps.Count > 0 ? m_Steps.Peek().Key.Name : ""));
		}

		// A fresh timer per poll, so that polling goes on inside the modal loop a step opens.
		private void Arm()
		{
			Timer t = new Timer { Interval = 50 };
			// The tick stops and disposes its own timer before polling, and Poll arms at most one
			// new timer per call, so only one poll is ever pending.
			t.Tick += delegate { t.Stop(); t.Dispose(); Poll(); };
			t.Start();
		}

		private void Poll()
		{
			// The last visible modal form in OpenForms is taken as the one on top.
			Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
			// A disabled form is not treated as ready, for instance while a modal dialog it opened
			// is still showing.
			if (m_Steps.Count > 0 && top != null && top.Enabled && top.GetType() == m_Steps.Peek().Key)
			{
				Action<Form> step = m_Steps.Dequeue().Value;
				// Armed before the step runs, since the step's click may open another modal dialog
				// and block in its loop; polling then goes on inside that loop.
				Arm();
				// A throwing step records only the first error and empties the queue, so no later
				// step acts on a dialog it was not meant for.
				try { step(top); }
				catch (Exception e) { Error = Error ?? e.ToString(); m_Steps.Clear(); }
				return;
			}
			if (m_Steps.Count > 0 && DateTime.Now > m_Deadline)
			{
				// The timeout text names the awaited type, the form actually on top and every
				// message read so far, to show where the flow went elsewhere.
				Error = "waited for " + m_Steps.Peek().Key.Name + ", on top: " + (top == null ? "nothing" : top.GetType().Name) + " " + string.Join(" | ", Messages);
				m_Steps.Clear();
			}
			// While steps remain, polling continues; after a failure, each tick cancels and hides
			// whatever modal form is on top, so start's nested loops unwind and Run reaches its
			// assertions instead of hanging.
			if (m_Steps.Count > 0) Arm();
			else if (Error != null && top != null) { top.DialogResult = DialogResult.Cancel; top.Hide(); Arm(); }
		}
	}

	/// <summary>
	/// Uses the ConsoleUserRights fixture for its Db (configuration reads and writes) and the site
	/// fixture for the BaseUrl that Run and Report Store pages are fetched from.
	/// </summary>
	public class RunReportsWizardTests : IClassFixture<ConsoleUserRights>, IClassFixture<DorteRen.Web.Tests.SiteFixture>
	{
		/// <summary>
		/// The configuration names the run-report test changes; their values are read before it
		/// starts and written back in its finally block.
		/// </summary>
		private static readonly string[] Settings = { EnterURLForm.ERP_WEBURL, MPEmail.ERP_SMTPSERVER, MPEmail.ERP_SMTPPORT, MPEmail.ERP_SMTPSSL,
			MPEmail.ERP_SMTPLOGIN, MPEmail.ERP_SMTPUSER, MPEmail.ERP_SMTPPASSWORD, MPEmail.ERP_SMTPFROM };
		private readonly ConsoleUserRights m_Rights;
		private readonly DorteRen.Web.Tests.SiteFixture m_Site;

		public RunReportsWizardTests(ConsoleUserRights rights, DorteRen.Web.Tests.SiteFixture site)
		{
			m_Rights = rights;
			m_Site = site;
		}

		private static T Field<T>(object o, string name)
		{
			// Walks from the runtime type up through base types with DeclaredOnly, because a
			// private field declared in a base class is not found by GetField on the derived type;
			// no match anywhere throws MissingFieldException naming type and field.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		private static void Click(Form page, string button)
		{
			Button b = Field<Button>(page, button);
			// A disabled button fails here with the form's state in the message, rather than later
			// as a dialog that never appears.
			Assert.True(b.Enabled, page.GetType().Name + "." + button + " is disabled; form enabled " + page.Enabled + ", visible " + b.Visible);
			b.PerformClick();
		}

		private static void ClickTool(ToolBar bar, string tip)
		{
			ToolBarButton b = bar.Buttons.Cast<ToolBarButton>().Single(x => x.ToolTipText == tip);
			Assert.True(b.Enabled, tip + " is disabled");
			// Calls the toolbar's protected OnButtonClick with the button whose tooltip matches,
			// which is the path a user's click takes to the console's handler.
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(b) });
		}

		/// <summary>Right-clicks the list (on an item or on nothing) and picks a menu entry.</summary>
		private static void ClickMenu(RunReportsCtl ctl, ListViewItem item, string text)
		{
			// BuildCtxMenu fills ctxMenu for the given item (null means empty space in the list),
			// as a right-click would; the entry text must then match exactly one item.
			ctl.GetType().GetMethod("BuildCtxMenu", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctl, new object[] { item });
			Field<ContextMenu>(ctl, "ctxMenu").MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
		}

		/// <summary>Create Group under the selected group; the label it opens is typed in and ended with Enter.</summary>
		private static void CreateGroup(ToolBar bar, TreeView tree, string name)
		{
			ClickTool(bar, Res("Create_Group"));
			// Create Group must leave the new node in label edit; otherwise the typed name would
			// go nowhere.
			Assert.True(tree.SelectedNode.IsEditing);
			TextBox label = Field<TextBox>(tree, "edit_text_box");
			label.Text = name;
			// Enter sent to the tree's private label box commits the edit through the tree's own
			// key handling, so the console's rename handler sees the new name.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] { new KeyEventArgs(Keys.Return) });
		}

		/// <summary>The wizard's pages from the name page on, each left as it is with Next.</summary>
		private static DialogDriver NextThroughPages()
		{
			// Pages 2 to 6 in order, each accepting what it shows; for flows that open the wizard
			// at its name page, such as Copy Report and Edit Report.
			return new DialogDriver()
				.On<CreateReportWiz2>(f => Click(f, "Next"))
				.On<CreateReportWiz3>(f => Click(f, "Next"))
				.On<CreateReportWiz4>(f => Click(f, "Next"))
				.On<CreateReportWiz5>(f => Click(f, "Next"))
				.On<CreateReportWiz6>(f => Click(f, "Next"));
		}

		private static TreeNode Node(TreeView tree, string path)
		{
			// Paths start below the first root node and split on backslashes; each level is
			// expanded before its children are searched, and each part must match exactly one
			// child. For "Asset Control\Devices" the root is expanded, Asset Control found and
			// expanded, then Devices returned.
			TreeNode n = tree.Nodes[0];
			foreach (string part in path.Split('\\'))
			{
				n.Expand();
				n = n.Nodes.Cast<TreeNode>().Single(c => c.Text == part);
			}
			return n;
		}

		private static ReportSSListViewItem Find(ListView list, string name)
		{
			// Null when no report of that name is listed; more than one match throws.
			return list.Items.OfType<ReportSSListViewItem>().SingleOrDefault(i => i.Item.Name == name);
		}

		private static void Select(ListView list, ListViewItem item)
		{
			// The old selection is cleared so the toolbar or menu action sees only this item.
			list.SelectedItems.Clear();
			item.Selected = true;
		}

		private static string Res(string name)
		{
			// Reads the console assembly's resources, so expected texts are those the console
			// shows in the current culture.
			return new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(RunReportsCtl).Assembly).GetString(name);
		}

		/// <summary>
		/// Run Reports and the report wizard as a user does them: a text report made with the wizard (no name first, which the wizard
		/// refuses with its message; two columns, a where clause, a sort) appears under Reports\User; run (the web
		/// console's URL asked for once; no product key: the licence message); settings; exported to XML, imported
		/// under a new name with a sample page, run (the sample page goes to the browser); renamed through the
		/// wizard; deleted.
		/// </summary>
		[Fact]
		public void WizardReportIsRunExportedImportedRenamedAndDeleted()
		{
			// The Guid suffix keeps names unique per run; the imported and renamed names derive
			// from it so finally can delete all three.
			string name = "ERP3 test report " + Guid.NewGuid().ToString("N").Substring(0, 6), copy = name + " imported", renamed = name + " renamed";
			string file = Path.Combine(Path.GetTempPath(), name.Replace(' ', '_') + ".xml");
			string browserLog = Path.Combine(Path.GetTempPath(), name.Replace(' ', '_') + ".browser.log");
			// BROWSER_LOG names the file the browser launch is expected to write the opened URL
			// to; its absence means no page was opened.
			Environment.SetEnvironmentVariable("BROWSER_LOG", browserLog);
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin"));
			// The stubs/bin directory, five levels above the test output, goes first on the
			// colon-separated PATH, so its programs are found before any others.
			Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
			// Each setting's current value, null when unset, kept for the restore in finally.
			var saved = Settings.ToDictionary(s => s, s => m_Rights.Db.GetConfigurationValue(s));
			ReportSDatabase db = new ReportSDatabase(LDMS.ConnectionString);
			try
			{
				// With no stored web URL, the first Run asks for it through EnterURLForm.
				db.Execute_Param("DELETE FROM MP_Configuration WHERE Name = ?", "Name", (object)EnterURLForm.ERP_WEBURL);
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					ToolBar bar = console.Controls.OfType<ToolBar>().Single();
					// The console opens on its Run Reports screen, so its current control is cast
					// to RunReportsCtl.
					RunReportsCtl ctl = (RunReportsCtl)console.CurrentControl;
					TreeView tree = ctl.Controls.OfType<TreeView>().Single();
					ListView list = ctl.Controls.OfType<ListView>().Single();

					TreeNode user = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "User");
					tree.SelectedNode = user;
					// The queue mirrors the flow: Next on page 2 with no name brings the refusal
					// message, after which page 2 is expected again and gets the name.
					DialogDriver wizard = new DialogDriver()
						.On<CreateReportWiz1New>(f =>
						{
							Field<RadioButton>(f, "rbNew").Checked = true;
							Field<RadioButton>(f, "rbText").Checked = true;
							Click(f, "Next");
						})
						.On<CreateReportWiz2>(f => Click(f, "Next"))
						.OnMessage()
						.On<CreateReportWiz2>(f =>
						{
							Field<TextBox>(f, "txtName").Text = name;
							Field<TextBox>(f, "txtDescription").Text = "Workstations by name";
							Click(f, "Next");
						})
						.On<CreateReportWiz3>(f => Click(f, "btnAdd"))
						.On<AttributeForm2DN>(f =>
						{
							f.List.SelectItem("\"Computer\".\"Device Name\"");
							TextBox box = Field<TextBox>(f, "txtDisplayName");
							// The display name is typed through Xdo.Run at the box's position
							// instead of being set on Text; the header "Device" asserted below
							// comes from this.
							Xdo.Run("mousemove " + Xdo.At(box, box.ClientRectangle) + " click 1 sleep 0.2 type Device");
							Click(f, "btnOK");
						})
						.On<CreateReportWiz3>(f => Click(f, "btnAdd"))
						.On<AttributeForm2DN>(f => { f.List.SelectItem("\"Computer\".\"Login Name\""); f.DisplayName = ""; Click(f, "btnOK"); })
						.On<CreateReportWiz3>(f => Click(f, "Next"))
						.On<CreateReportWiz4>(f => Click(f, "btnAdd"))
						.On<QueryForm>(f =>
						{
							f.Attributes.SelectItem("\"Computer\".\"Type\"");
							Field<TextBox>(f, "txtValue").Text = "Workstation";
							Click(f, "btnAdd");
							Click(f, "btnOK");
						})
						.On<CreateReportWiz4>(f => Click(f, "Next"))
						.On<CreateReportWiz5>(f =>
						{
							// The first column is selected and marked for sorting; the Sort
							// assertion below expects exactly that field's value.
							Select(Field<ListView>(f, "lvObjects"), Field<ListView>(f, "lvObjects").Items[0]);
							Click(f, "btnSort");
							Click(f, "Next");
						})
						.On<CreateReportWiz6>(f => Click(f, "Next"));
					wizard.Run(() => ClickTool(bar, Res("Create_Report")));
					// The only message in the whole wizard run is the refusal of the empty name.
					Assert.Equal(new[] { Res("Enter_the_name_of_the_report") }, wizard.Messages);
					Assert.True(console.Enabled, "the console takes input again once the wizard is done");

					// The new report is listed under Reports\User, with what the pages chose.
					ReportSSListViewItem made = Find(list, name);
					Assert.NotNull(made);
					SolneNix.Utility.Report rep = db.GetReport(made.Item.ID)[0];
					Assert.Equal(SolneNix.Utility.Report.TYPE.TEXT, rep.Type);
					// Two columns added give two headers and two fields: ["Device", "Login Name"].
					Assert.Equal(new[] { "Device", "Login Name" }, rep.ColumnHdr.Select(c => c.Name).ToArray());
					Assert.Equal(2, rep.Field.Length);
					Assert.Contains("Workstation", rep.Where);
					Assert.Equal(new[] { rep.Field[0].Value }, rep.Sort);

					// Run: the web console's URL is asked for once and kept; no product key for user reports,
					// so the licence message and no page.
					Select(list, made);
					DialogDriver run = new DialogDriver()
						.On<EnterURLForm>(f => { Field<TextBox>(f, "txtURL").Text = "http://127.0.0.1:8080/"; Click(f, "btnOK"); })
						.OnMessage();
					run.Run(() => ClickTool(bar, Res("Run")));
					// A user report has no product key, so Run shows only the licence message and
					// opens no page, which the missing browser log confirms.
					Assert.Equal(Res("This_product_is_not_currently"), run.Messages.Single());
					Assert.False(File.Exists(browserLog));

					// Settings show the kept URL; a port that is no number is refused with its message.
					DialogDriver settings = new DialogDriver()
						.On<RunSettings>(f =>
						{
							Assert.Equal("http://127.0.0.1:8080", Field<TextBox>(f, "txtURL").Text);
							// A port that is no number is refused with a message, after which a
							// RunSettings dialog is expected again and given a numeric port.
							Field<TextBox>(f, "txtPort").Text = "smtp";
							Click(f, "btnOK");
						})
						.OnMessage()
						.On<RunSettings>(f => { Field<TextBox>(f, "txtPort").Text = "2525"; Click(f, "btnOK"); });
					settings.Run(() => ClickTool(bar, Res("Settings")));
					Assert.Equal(Res("SMTP_Port_must_be_an_integer"), settings.Messages.Single());
					Assert.Equal("2525", m_Rights.Db.GetConfigurationValue(MPEmail.ERP_SMTPPORT));

					// Export to XML, then import it as a new report (the file edited: another name, a sample page).
					new DialogDriver().On<FileSaveForm>(f => { f.Filename = file; Click(f, "btnOK"); }).OnMessage()
						.Run(() => ClickMenu(ctl, made, Res("Export")));
					string xml = File.ReadAllText(file);
					Assert.Contains("NAME=\"" + name + "\"", xml);
					// The export is edited before import: the NAME attribute takes the copy's name
					// and the empty SAMPLEURL gets a sample page, so the import is a distinct
					// report with a page to open.
					File.WriteAllText(file, xml.Replace("NAME=\"" + name + "\"", "NAME=\"" + copy + "\"")
						.Replace("SAMPLEURL=\"\"", "SAMPLEURL=\"Report_Wrapper_Frame.aspx?sample=1\""));
					DialogDriver import = new DialogDriver().On<FileSaveForm>(f => { f.Filename = file; Click(f, "btnOK"); }).OnMessage();
					import.Run(() => ClickMenu(ctl, null, Res("Import")));
					Assert.Equal(Res("Report_imported_successfully"), import.Messages.Single());
					// The User node is selected again so the list shows that group's reports,
					// including the imported one.
					tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "User");
					ReportSSListViewItem imported = Find(list, copy);
					Assert.NotNull(imported);
					Assert.Equal(rep.Where, db.GetReport(imported.Item.ID)[0].Where);

					// Run the copy: still no key, but its sample page opens in the browser.
					Select(list, imported);
					run = new DialogDriver().OnMessage();
					run.Run(() => ClickTool(bar, Res("Run")));
					Assert.Equal(Res("This_product_is_not_currently") + Res("You_may_only_view_sample"), run.Messages.Single());
					// The log may be written after Run returns, so it is polled up to 100 times 50
					// ms, about five seconds.
					for (int i = 0; i < 100 && !File.Exists(browserLog); i++) System.Threading.Thread.Sleep(50);
					// The opened URL is the kept web URL, then "report/", then the sample page
					// named in the edited XML.
					Assert.Equal("http://127.0.0.1:8080/report/Report_Wrapper_Frame.aspx?sample=1", File.ReadAllText(browserLog).Trim());

					// Rename the copy through the wizard (Edit Report): the stored report takes the new name.
					Select(list, imported);
					new DialogDriver()
						.On<CreateReportWiz2>(f => { Field<TextBox>(f, "txtName").Text = renamed; Click(f, "Next"); })
						.On<CreateReportWiz3>(f => Click(f, "Next"))
						.On<CreateReportWiz4>(f => Click(f, "Next"))
						.On<CreateReportWiz5>(f => Click(f, "Next"))
						.On<CreateReportWiz6>(f => Click(f, "Next"))
						.Run(() => ClickTool(bar, Res("Edit_Report")));
					// After the rename the old name is gone from both the list and the database.
					Assert.Null(Find(list, copy));
					Assert.Null(db.GetReport(copy));
					ReportSSListViewItem renamedItem = Find(list, renamed);
					Assert.NotNull(renamedItem);

					// Delete both.
					foreach (string n in new[] { renamed, name })
					{
						Select(list, Find(list, n));
						ClickTool(bar, Res("Delete"));
						Assert.Null(Find(list, n));
						Assert.Null(db.GetReport(n));
					}
				}
			}
			finally
			{
				foreach (string n in new[] { name, copy, renamed })
					db.Execute_Param("DELETE FROM MP_Report WHERE Name = ?", "Name", (object)n);
				foreach (var kv in saved)
				{
					// Each setting row is removed, then written back only if it had a value before
					// the test, so unset settings end unset.
					db.Execute_Param("DELETE FROM MP_Configuration WHERE Name = ?", "Name", (object)kv.Key);
					if (kv.Value != null)
						db.Execute_Param("INSERT INTO MP_Configuration (Name, Value) VALUES (?, ?)", new[] { "Name", "Value" }, new object[] { kv.Key, kv.Value });
				}
				File.Delete(file);
				File.Delete(browserLog);
			}
		}

		/// <summary>
		/// Report groups under Reports\User: Create Group adds one and opens its label, the typed name renames it,
		/// a report dragged onto it moves there, and Delete removes the group with its reports.
		/// </summary>
		[Fact]
		public void GroupIsAddedRenamedFilledAndDeleted()
		{
			string group = "ERP2 group " + Guid.NewGuid().ToString("N").Substring(0, 6), report = group + " report";
			ReportSDatabase db = new ReportSDatabase(LDMS.ConnectionString);
			// The report is stored directly under User with an empty subgroup, so it starts at the
			// top of User.
			Assert.True(db.AddReport("User", "", report, "", CreateReportWiz6.RUNURL, "", "TEXT", ""), db.LastError);
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					ToolBar bar = console.Controls.OfType<ToolBar>().Single();
					RunReportsCtl ctl = (RunReportsCtl)console.CurrentControl;
					TreeView tree = ctl.Controls.OfType<TreeView>().Single();
					ListView list = ctl.Controls.OfType<ListView>().Single();
					TreeNode user = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "User");
					tree.SelectedNode = user;

					CreateGroup(bar, tree, group);
					Assert.Contains("User\\" + group, db.GetAllGroups());

					ClickTool(bar, Res("Refresh"));
					// Nodes are looked up again after Refresh instead of reusing the earlier
					// references.
					user = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "User");
					tree.SelectedNode = user;
					user.Expand();
					TreeNode target = user.Nodes.Cast<TreeNode>().Single(n => n.Text == group);
					void Drop(TreeNode node)
					{
						// DragEventArgs carries screen coordinates, so a point 2 pixels inside the
						// node's bounds is converted to screen before the tree's drop handler
						// runs.
						System.Drawing.Point p = tree.PointToScreen(new System.Drawing.Point(node.Bounds.X + 2, node.Bounds.Y + 2));
						typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree,
							new object[] { new DragEventArgs(new DataObject(Find(list, report)), 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.All) });
					}
					// dropped on the User folder itself, the report stays at its top
					Drop(user);
					// Dropped on User itself, the report's subgroup stays empty.
					Assert.Equal("", db.GetReport(report).SubGroup);
					Drop(target);
					Assert.Equal(group, db.GetReport(report).SubGroup);

					tree.SelectedNode = target;
					Assert.NotNull(Find(list, report));
					// Delete with the group selected removes the group and the report it now
					// holds.
					ClickTool(bar, Res("Delete"));
					Assert.DoesNotContain("User\\" + group, db.GetAllGroups());
					Assert.Null(db.GetReport(report));
				}
			}
			finally
			{
				// Catches the report whether or not it moved into the group, and any other report
				// left in that group.
				db.Execute_Param("DELETE FROM MP_Report WHERE Product = 'User' AND (SubGroup = ? OR Name = ?)", new[] { "SubGroup", "Name" }, new object[] { group, report });
			}
		}

		/// <summary>
		/// Run on the sample report "Devices by type" (no product key: its sample page) and Report Store open
		/// pages of the site, which answer with the report and the report list.
		/// </summary>
		[Fact]
		public void RunAndReportStoreOpenPagesOfTheSite()
		{
			string web = m_Site.BaseUrl.Substring(0, m_Site.BaseUrl.Length - "/report/".Length);
			string browserLog = Path.Combine(Path.GetTempPath(), "h21run" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".browser.log");
			Environment.SetEnvironmentVariable("BROWSER_LOG", browserLog);
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin"));
			Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
			string saved = m_Rights.Db.GetConfigurationValue(EnterURLForm.ERP_WEBURL);
			// Waits for the log, reads the URL and deletes the log so the next call waits for a
			// fresh one, then fetches the page with a two-minute timeout; the result is the URL, a
			// newline, then the body.
			Func<string> opened = () =>
			{
				for (int i = 0; i < 100 && !File.Exists(browserLog); i++) System.Threading.Thread.Sleep(50);
				string url = File.ReadAllText(browserLog).Trim();
				File.Delete(browserLog);
				using (var c = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(2) })
				{
					var answer = c.GetAsync(url).Result;
					Assert.Equal(System.Net.HttpStatusCode.OK, answer.StatusCode);
					return url + "\n" + answer.Content.ReadAsStringAsync().Result;
				}
			};
			try
			{
				m_Rights.Db.Execute_Param("DELETE FROM MP_Configuration WHERE Name = ?", "Name", (object)EnterURLForm.ERP_WEBURL);
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					ToolBar bar = console.Controls.OfType<ToolBar>().Single();
					RunReportsCtl ctl = (RunReportsCtl)console.CurrentControl;
					TreeView tree = ctl.Controls.OfType<TreeView>().Single();
					ListView list = ctl.Controls.OfType<ListView>().Single();
					tree.SelectedNode = Node(tree, @"Asset Control\Devices");
					Select(list, Find(list, "Devices by type"));
					DialogDriver run = new DialogDriver()
						.On<EnterURLForm>(f => { Field<TextBox>(f, "txtURL").Text = web; Click(f, "btnOK"); })
						.OnMessage();
					run.Run(() => ClickTool(bar, Res("Run")));
					string page = opened();
					// Run on the sample report opens its wrapper page at the site's report path,
					// which answers with the report's name.
					Assert.StartsWith(m_Site.BaseUrl + "MP_Report_Wrapper.aspx?cr=101\n", page);
					Assert.Contains("Devices by type", page);

					console.SetVisible(DorteRen.ERP.ERPConsole.REPORTS);
					// Switches to the Reports screen first; the Report Store button is picked by
					// tooltip and Enabled together, so only an enabled one counts.
					typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(
						bar.Buttons.Cast<ToolBarButton>().Single(b => b.ToolTipText == Res("Report_Store") && b.Enabled)) });
					page = opened();
					Assert.StartsWith(m_Site.BaseUrl + "MP_RLDefault.aspx\n", page);
					Assert.Contains("MP_Report_Wrapper.aspx?cr=101", page);
				}
			}
			finally
			{
				m_Rights.Db.Execute_Param("DELETE FROM MP_Configuration WHERE Name = ?", "Name", (object)EnterURLForm.ERP_WEBURL);
				if (saved != null)
					m_Rights.Db.Execute_Param("INSERT INTO MP_Configuration (Name, Value) VALUES (?, ?)", new[] { "Name", "Value" }, new object[] { EnterURLForm.ERP_WEBURL, saved });
				File.Delete(browserLog);
			}
		}

		/// <summary>A group made inside another group and named there stays inside it.</summary>
		[Fact]
		public void NestedGroupKeepsItsParent()
		{
			string group = "ERP2 parent " + Guid.NewGuid().ToString("N").Substring(0, 6);
			ReportSDatabase db = new ReportSDatabase(LDMS.ConnectionString);
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					ToolBar bar = console.Controls.OfType<ToolBar>().Single();
					TreeView tree = console.CurrentControl.Controls.OfType<TreeView>().Single();
					tree.SelectedNode = Node(tree, "User");
					CreateGroup(bar, tree, group);
					// The new group stays selected after the first CreateGroup, so SubA is created
					// under it.
					CreateGroup(bar, tree, "SubA");
					Assert.Contains("User\\" + group + "\\SubA", db.GetAllGroups());
					// Guards against the parent's name and SubA being joined without a separator.
					Assert.DoesNotContain("User\\" + group + "SubA", db.GetAllGroups());
				}
			}
			finally
			{
				// Both spellings are deleted, so cleanup holds whichever path the group ended up
				// under.
				db.DeleteSubGroup("User", group);
				db.DeleteSubGroup("User", group + "SubA");
			}
		}

		/// <summary>The sample report "Devices by type" is copied through the wizard, and the copy edited.</summary>
		[Fact]
		public void SampleReportIsCopiedAndEdited()
		{
			// The copy's name is the Copy_of resource text followed by the sample's name.
			string copy = Res("Copy_of") + "Devices by type";
			ReportSDatabase db = new ReportSDatabase(LDMS.ConnectionString);
			try
			{
				using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
				{
					console.Show();
					ToolBar bar = console.Controls.OfType<ToolBar>().Single();
					RunReportsCtl ctl = (RunReportsCtl)console.CurrentControl;
					TreeView tree = ctl.Controls.OfType<TreeView>().Single();
					ListView list = ctl.Controls.OfType<ListView>().Single();
					tree.SelectedNode = Node(tree, @"Asset Control\Devices");
					ReportSSListViewItem sample = Find(list, "Devices by type");
					Select(list, sample);
					NextThroughPages().Run(() => ClickMenu(ctl, sample, Res("Copy_Report")));
					SolneNix.Utility.Report made = db.GetReport(copy)[0];
					// The copy keeps all three of the sample's columns.
					Assert.Equal(new[] { "Device Name", "Type", "Login Name" }, made.ColumnHdr.Select(c => c.Name).ToArray());

					tree.SelectedNode = Node(tree, "User");
					Select(list, Find(list, copy));
					NextThroughPages().Run(() => ClickTool(bar, Res("Edit_Report")));
					Assert.Equal(2, db.GetReport(copy).Count);
				}
			}
			finally
			{
				db.Execute_Param("DELETE FROM MP_Report WHERE Name = ?", "Name", (object)copy);
			}
		}

		/// <summary>The sort page lists a stored report whose sort names more entries than it has fields: only the fields are marked.</summary>
		[Fact]
		public void SortPageMarksOnlyExistingFields()
		{
			ReportSItem ri = new ReportSItem();
			SolneNix.Utility.Report rep = new SolneNix.Utility.Report { Type = SolneNix.Utility.Report.TYPE.TEXT };
			// One field but two sort entries, the second naming no field of the report.
			rep.Add("FIELD", "Computer.\"Device Name\"");
			rep.Add("SORT", "Computer.\"Device Name\"");
			rep.Add("SORT", "Computer.\"Type\"");
			ri.Add(rep);
			using (CreateReportWiz5 page = new CreateReportWiz5 { Report = ri })
			{
				page.UpdateForm();
				ListView lv = Field<ListView>(page, "lvObjects");
				Assert.Equal(1, lv.Items.Count);
				// Only the existing field is listed, and it is marked as sorted.
				Assert.Equal(Res("Yes"), lv.Items[0].SubItems[1].Text);
			}
		}

		/// <summary>A line added in the where-clause dialog (Computer.Type = Server) builds SQL on the Build SQL button; the console stays up.</summary>
		[Fact]
		public void WhereClauseFromTheDialogBuildsSql()
		{
			// Set inside the page-4 step and asserted after the console is disposed.
			string sql = null;
			using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
			{
				console.Show();
				TreeView tree = console.CurrentControl.Controls.OfType<TreeView>().Single();
				tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "User");
				new DialogDriver()
					.On<CreateReportWiz1New>(f => { Field<RadioButton>(f, "rbNew").Checked = Field<RadioButton>(f, "rbText").Checked = true; Click(f, "Next"); })
					.On<CreateReportWiz2>(f => { Field<TextBox>(f, "txtName").Text = "ERP wizard test"; Click(f, "Next"); })
					.On<CreateReportWiz3>(f => Click(f, "btnAdd"))
					.On<AttributeForm2DN>(f => { f.List.SelectItem("\"Computer\".\"Device Name\""); Click(f, "btnOK"); })
					.On<CreateReportWiz3>(f => Click(f, "Next"))
					.On<CreateReportWiz4>(f => Click(f, "btnAdd"))
					.On<QueryForm>(f =>
					{
						f.Attributes.SelectItem("\"Computer\".\"Type\"");
						Field<TextBox>(f, "txtValue").Text = "Server";
						Click(f, "btnAdd");
						Click(f, "btnOK");
					})
					.On<CreateReportWiz4>(f =>
					{
						// With chkSQL checked, Build SQL writes the where clause built from the
						// dialog's line into txtWhere; Cancel then ends the wizard.
						Field<CheckBox>(f, "chkSQL").Checked = true;
						Click(f, "btnBuildSQL");
						sql = Field<TextBox>(f, "txtWhere").Text;
						Click(f, "Cancel");
					})
					.Run(() => ClickTool(console.Controls.OfType<ToolBar>().Single(), Res("Create_Report")));
				Assert.True(console.Visible && !console.IsDisposed);
			}
			Assert.EndsWith("WHERE A0.Type = 'Server'", sql);
		}
	}
}
