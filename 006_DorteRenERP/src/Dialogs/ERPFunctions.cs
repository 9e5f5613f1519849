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
