/*
 * Settings of the report runs: the web console URL and the SMTP settings that saved reports are
 * mailed with (read back by MPEmail from the configuration table).
 */
using System;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	/// <summary>
	/// Edits the configuration values under the EnterURLForm and MPEmail keys; Database must be set
	/// before LoadSettings and OK so that anything is read or saved.
	/// </summary>
	public class RunSettings : OKCancelForm
	{
		private TextBox txtURL = new TextBox();
		private TextBox txtServer = new TextBox();
		private TextBox txtPort = new TextBox();
		private CheckBox chkSSL = new CheckBox();
		private CheckBox chkLogin = new CheckBox();
		private TextBox txtUser = new TextBox();
		private TextBox txtPassword = new TextBox();
		private TextBox txtFrom = new TextBox();

		public SingleDatabase Database;

		public RunSettings()
		{
			ClientSize = new System.Drawing.Size(460, 300);
			txtPassword.UseSystemPasswordChar = true;
			// Eight rows of 28 from 12 leave y at 236, so Finish makes the client area 280 high.
			int y = 12;
			DialogLayout.AddRow(this, ref y, Properties.Resources.The_URL_for_the_web_console_is, txtURL);
			DialogLayout.AddRow(this, ref y, Properties.Resources.SMTP_Server, txtServer);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Port, txtPort);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Use_SSL, chkSSL);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Login_To_SMTP_Server, chkLogin);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Username, txtUser);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Password, txtPassword);
			DialogLayout.AddRow(this, ref y, Properties.Resources.From_Address, txtFrom);
			DialogLayout.Finish(this, btnOK, btnCancel, y, Properties.Resources.Settings);
		}

		private string Get(string name)
		{
			// A missing value becomes "", so the ToUpper and comparisons in LoadSettings never
			// meet null.
			return Database.GetConfigurationValue(name) ?? "";
		}

		public void LoadSettings()
		{
			if (Database == null) return;
			txtURL.Text = Get(EnterURLForm.ERP_WEBURL);
			txtServer.Text = Get(MPEmail.ERP_SMTPSERVER);
			txtPort.Text = Get(MPEmail.ERP_SMTPPORT);
			// The SSL value is upper-cased before it is compared with MPEmail.TRUE; the login
			// value must match it exactly.
			chkSSL.Checked = Get(MPEmail.ERP_SMTPSSL).ToUpper() == MPEmail.TRUE;
			chkLogin.Checked = Get(MPEmail.ERP_SMTPLOGIN) == MPEmail.TRUE;
			txtUser.Text = Get(MPEmail.ERP_SMTPUSER);
			txtPassword.Text = Get(MPEmail.ERP_SMTPPASSWORD);
			txtFrom.Text = Get(MPEmail.ERP_SMTPFROM);
		}

		protected override void btnOK_Click(object sender, EventArgs e)
		{
			int port;
			// An empty port is accepted; text that does not parse as an int shows an error and
			// returns before anything is saved, keeping the dialog open.
			if (txtPort.Text.Length > 0 && !int.TryParse(txtPort.Text, out port))
			{
				MessageBox.Show(Properties.Resources.SMTP_Port_must_be_an_integer, Properties.Resources.Error);
				return;
			}
			if (Database != null)
			{
				// The URL is saved trimmed and without a trailing slash, the same form
				// EnterURLForm.GetURL returns.
				Database.SetConfigurationValue(EnterURLForm.ERP_WEBURL, txtURL.Text.Trim().TrimEnd('/'));
				Database.SetConfigurationValue(MPEmail.ERP_SMTPSERVER, txtServer.Text);
				Database.SetConfigurationValue(MPEmail.ERP_SMTPPORT, txtPort.Text);
				// Check boxes are written as MPEmail.TRUE or "FALSE", which LoadSettings reads
				// back.
				Database.SetConfigurationValue(MPEmail.ERP_SMTPSSL, chkSSL.Checked ? MPEmail.TRUE : "FALSE");
				Database.SetConfigurationValue(MPEmail.ERP_SMTPLOGIN, chkLogin.Checked ? MPEmail.TRUE : "FALSE");
				Database.SetConfigurationValue(MPEmail.ERP_SMTPUSER, txtUser.Text);
				Database.SetConfigurationValue(MPEmail.ERP_SMTPPASSWORD, txtPassword.Text);
				Database.SetConfigurationValue(MPEmail.ERP_SMTPFROM, txtFrom.Text);
			}
			// The dialog closes even without a database, in which case nothing was saved.
			base.btnOK_Click(sender, e);
		}
	}
}
