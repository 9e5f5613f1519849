/*
 * Asks for the base URL of the report web site (the web console) and keeps it in the
 * configuration table, so the console asks only once.
 */
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class EnterURLForm : OKCancelForm
	{
		/// <summary>Name of the MP_Configuration row that holds the web console URL.</summary>
		public const string ERP_WEBURL = "ERP_WEBURL";

		private TextBox txtURL = new TextBox();

		public EnterURLForm()
		{
			ClientSize = new System.Drawing.Size(460, 100);
			int y = 12;
			DialogLayout.AddRow(this, ref y, Properties.Resources.The_URL_for_the_web_console_is, txtURL);
			DialogLayout.Finish(this, btnOK, btnCancel, y, Properties.Resources.Enter_URL);
		}

		public string URL
		{
			get { return txtURL.Text.Trim().TrimEnd('/'); }
			set { txtURL.Text = value; }
		}

		/// <summary>
		/// The stored URL; when none is stored yet the user is asked and the answer is stored.
		/// An empty string means the user cancelled.
		/// </summary>
		public static string GetURL(SingleDatabase db)
		{
			string url = db == null ? null : db.GetConfigurationValue(ERP_WEBURL);
			if (url != null && url.Trim().Length > 0)
				return url.Trim().TrimEnd('/');
			using (EnterURLForm fm = new EnterURLForm())
			{
				fm.URL = "http://localhost";
				fm.ShowDialog();
				if (fm.Cancelled || fm.URL.Length == 0)
					return "";
				if (db != null)
					db.SetConfigurationValue(ERP_WEBURL, fm.URL);
				return fm.URL;
			}
		}
	}
}
