using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteRen.ERP;
using DorteRen.WinConsole;
using Xunit;

namespace ERPConsole.Tests
{
	/// <summary>The report wizard's where-clause dialog as a user works it (Run Reports, Create Report).</summary>
	public class ReportWizardTests : IClassFixture<ConsoleUserRights>
	{
		private static T Field<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		private static void Click(Form page, string button)
		{
			Field<Button>(page, button).PerformClick();
		}

		/// <summary>The wizard's first pages: a new text report, named; Add on the columns page.</summary>
		private static DialogDriver ToColumns()
		{
			return new DialogDriver()
				.On<CreateReportWiz1New>(f => { Field<RadioButton>(f, "rbNew").Checked = Field<RadioButton>(f, "rbText").Checked = true; Click(f, "Next"); })
				.On<CreateReportWiz2>(f => { Field<TextBox>(f, "txtName").Text = "ERP wizard test"; Click(f, "Next"); })
				.On<CreateReportWiz3>(f => Click(f, "btnAdd"));
		}

		/// <summary>Create Report on Reports\User, played by the wizard's steps; the console stays up.</summary>
		private static void RunWizard(DialogDriver wizard)
		{
			using (DorteRen.ERP.ERPConsole console = new DorteRen.ERP.ERPConsole())
			{
				console.Show();
				TreeView tree = console.CurrentControl.Controls.OfType<TreeView>().Single();
				tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "User");
				ToolBar bar = console.Controls.OfType<ToolBar>().Single();
				ToolBarButton create = bar.Buttons.Cast<ToolBarButton>().Single(b => b.ToolTipText ==
					new System.Resources.ResourceManager("DorteRen.ERP.Properties.Resources", typeof(RunReportsCtl).Assembly).GetString("Create_Report"));
				wizard.Run(() => typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(create) }));
				Assert.True(console.Visible && !console.IsDisposed);
			}
		}

		/// <summary>A line added in the where-clause dialog (Computer.Type = Server) builds SQL on the Build SQL button.</summary>
		[Fact]
		public void WhereClauseFromTheDialogBuildsSql()
		{
			string sql = null;
			RunWizard(ToColumns()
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
					Field<CheckBox>(f, "chkSQL").Checked = true;
					Click(f, "btnBuildSQL");
					sql = Field<TextBox>(f, "txtWhere").Text;
					Click(f, "Cancel");
				}));
			Assert.EndsWith("WHERE A0.Type = 'Server'", sql);
		}
	}
}
