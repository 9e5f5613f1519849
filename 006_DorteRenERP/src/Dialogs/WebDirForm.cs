/*
 * Asks for the folder the report web site is installed in when the registry does not name it
 * (WEBDIR); an empty Path means the user cancelled.
 */
using System;
using System.Windows.Forms;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class WebDirForm : OKCancelForm
	{
		private TextBox txtPath = new TextBox();

		public WebDirForm()
		{
			ClientSize = new System.Drawing.Size(460, 70);
			int y = 12;
			DialogLayout.AddRow(this, ref y, Properties.Resources.Location, txtPath);
			DialogLayout.Finish(this, btnOK, btnCancel, y, Properties.Resources.Location);
		}

		public string Path
		{
			get { return Cancelled ? "" : txtPath.Text.Trim(); }
		}
	}
}
