/*
 * Small helpers shared by the ERP screens.
 */
using System.Windows.Forms;

namespace DorteRen.ERP
{
	public class ERPFunctions
	{
		private ERPFunctions() { }

		/// <summary>
		/// Opens a page in the web browser. Mono 6.8 does not hand URLs to the desktop's opener
		/// (Process.Start(url) fails with "Cannot find the specified file"), so off Windows the
		/// platform's browser command, xdg-open, is started with the URL.
		/// </summary>
		public static void OpenURL(string url)
		{
			try
			{
				System.Diagnostics.Process.Start(url);
			}
			catch (System.ComponentModel.Win32Exception) when (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
			{
				System.Diagnostics.Process.Start("xdg-open", "\"" + url.Replace("\"", "%22") + "\"");
			}
		}

		/// <summary>
		/// The folder the report web site is installed in: the WEBDIR registry value, else asked
		/// for with WebDirForm. Empty when unknown.
		/// </summary>
		public static string GetWEBDIR(Form owner)
		{
			string sPath = DorteRen.Utility.Registry.GetStringValue("HKEY_LOCAL_MACHINE", "Software\\DorteRen\\ExecRP", "WEBDIR");
			if (sPath != null && sPath.Length > 0)
				return sPath;
			using (WebDirForm wform = new WebDirForm())
			{
				wform.ShowDialog(owner);
				return wform.Path;
			}
		}
	}
}
