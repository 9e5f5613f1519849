/*
 * First page of the LDAP wizards: the directory server and how to bind to it (anonymously or
 * with a user and password). Next binds to the server's root DSE and keeps the bind for the
 * following pages (LDAPForm.AdRootDSE and AdRoot).
 */
using System;
using System.Drawing;
using System.DirectoryServices;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.DTS
{
	public class LDAPWiz1 : WizardForm
	{
		protected TextBox txtServer = new TextBox();
		protected TextBox txtUser = new TextBox();
		protected TextBox txtPassword = new TextBox();
		protected CheckBox chkAnon = new CheckBox();

		/// <summary>A saved rule whose server is shown; null for none.</summary>
		public ADDON_CONFIG Config { get; set; }

		public LDAPWiz1()
		{
			Text = "LDAP";
			Label l1 = new Label(), l2 = new Label(), l3 = new Label();
			l1.Text = "Server";
			l2.Text = "User";
			l3.Text = "Password";
			chkAnon.Text = "Anonymous";
			l1.SetBounds(12, 14, 80, 20); txtServer.SetBounds(96, 12, 244, 20);
			chkAnon.SetBounds(96, 40, 244, 22);
			l2.SetBounds(12, 72, 80, 20); txtUser.SetBounds(96, 70, 244, 20);
			l3.SetBounds(12, 100, 80, 20); txtPassword.SetBounds(96, 98, 244, 20);
			txtPassword.UseSystemPasswordChar = true;
			chkAnon.CheckedChanged += delegate { txtUser.Enabled = txtPassword.Enabled = !chkAnon.Checked; };
			txtServer.TextChanged += delegate { EnableNext(); };
			Controls.AddRange(new Control[] { l1, txtServer, chkAnon, l2, txtUser, l3, txtPassword });
		}

		public override void UpdateForm()
		{
			txtUser.Enabled = txtPassword.Enabled = !chkAnon.Checked;
			base.UpdateForm();
		}

		protected override void EnableNext()
		{
			Next.Enabled = txtServer.Text.Trim().Length > 0;
		}

		/// <summary>Binds to the server; the page stays when the bind fails.</summary>
		protected override void Next_Click(object sender, EventArgs e)
		{
			try
			{
				string server = txtServer.Text.Trim();
				DirectoryEntry dse = chkAnon.Checked
					? new DirectoryEntry("LDAP://" + server + "/RootDSE", "", "", AuthenticationTypes.Anonymous)
					: new DirectoryEntry("LDAP://" + server + "/RootDSE", txtUser.Text, txtPassword.Text);
				// Mono's DirectoryEntry binds and reads the root DSE when its Name is first read.
				_ = dse.Name;
				string dc = (string)dse.Properties["defaultNamingContext"].Value;
				LDAPForm.AdRootDSE = dse;
				LDAPForm.AdRoot = chkAnon.Checked
					? new DirectoryEntry("LDAP://" + server + "/" + dc, "", "", AuthenticationTypes.Anonymous)
					: new DirectoryEntry("LDAP://" + server + "/" + dc, txtUser.Text, txtPassword.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Text);
				return;
			}
			base.Next_Click(sender, e);
		}
	}

	/// <summary>Editor of a rule's VBScript, with buttons that insert the common statements.</summary>
	public class ScriptControlCtl2 : UserControl
	{
		private TextBox txtScript = new TextBox();
		private FlowLayoutPanel pnlButtons = new FlowLayoutPanel();
		private Button btnTest = new Button();

		/// <summary>Attribute picker the editor inserts attribute names from; null for none.</summary>
		public AttributeForm2 AttributeForm { get; set; }

		public ScriptControlCtl2()
		{
			txtScript.Multiline = true;
			txtScript.ScrollBars = ScrollBars.Both;
			txtScript.AcceptsReturn = txtScript.AcceptsTab = true;
			txtScript.Font = new Font(FontFamily.GenericMonospace, 9f);
			txtScript.Dock = DockStyle.Fill;
			pnlButtons.Dock = DockStyle.Top;
			pnlButtons.Height = 28;
			foreach (string s in new string[] { "If  Then\r\nEnd If", "Select Case \r\nEnd Select", "Function Main()\r\nEnd Function" })
			{
				Button b = new Button();
				b.Text = s.Split(' ')[0];
				b.AutoSize = true;
				string text = s;
				b.Click += delegate { txtScript.SelectedText = text; txtScript.Focus(); };
				pnlButtons.Controls.Add(b);
			}
			btnTest.Text = "Test";
			btnTest.AutoSize = true;
			btnTest.Click += delegate { MessageBox.Show("No VBScript engine is available on this system; the script is kept as written.", Text); };
			pnlButtons.Controls.Add(btnTest);
			Controls.Add(txtScript);
			Controls.Add(pnlButtons);
		}

		/// <summary>Whether the Test button is shown.</summary>
		public bool ShowTest
		{
			get { return btnTest.Visible; }
			set { btnTest.Visible = value; }
		}

		/// <summary>Whether the statement buttons are shown.</summary>
		public bool ShowButtons
		{
			get { return pnlButtons.Visible; }
			set { pnlButtons.Visible = value; }
		}

		public string VBScript
		{
			get { return txtScript.Text; }
			set { txtScript.Text = value ?? ""; }
		}
	}
}
