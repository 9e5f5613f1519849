/*
 * Asks for the account the report web site is reached with on a management core; the answer
 * is kept for the rest of the session.
 */
using System.Windows.Forms;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class LoginInfo : OKCancelForm
	{
		public static string User = "";
		public static string Password = "";
		public static string Domain = "";

		private TextBox txtUser = new TextBox();
		private TextBox txtPassword = new TextBox();
		private TextBox txtDomain = new TextBox();

		public LoginInfo()
		{
			ClientSize = new System.Drawing.Size(400, 140);
			txtPassword.UseSystemPasswordChar = true;
			int y = 12;
			DialogLayout.AddRow(this, ref y, Properties.Resources.Username, txtUser).Text = User;
			DialogLayout.AddRow(this, ref y, Properties.Resources.Password, txtPassword).Text = Password;
			DialogLayout.AddRow(this, ref y, "Domain", txtDomain).Text = Domain;
			DialogLayout.Finish(this, btnOK, btnCancel, y, Properties.Resources.Core_Server);
		}

		protected override void btnOK_Click(object sender, System.EventArgs e)
		{
			User = txtUser.Text;
			Password = txtPassword.Text;
			Domain = txtDomain.Text;
			base.btnOK_Click(sender, e);
		}
	}
}
