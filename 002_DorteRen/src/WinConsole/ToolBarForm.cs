/*
 * Base of the console windows that carry a toolbar; also answers whether a product is licensed
 * on this core, through the licence keys the database holds.
 */
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.Licensing;

namespace DorteRen.WinConsole
{
	public class ToolBarForm : Form
	{
		/// <summary>
		/// True only when the core's licence keys hold a valid key for the product and version.
		/// Any failure reading the keys answers false.
		/// </summary>
		public static bool IsLicensed(PRODUCTNAMES product, PRODUCTVERSION version)
		{
			try
			{
				SingleDatabase db = new SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
				return db.IsLicensed(-1, product, version);
			}
			catch
			{
				return false;
			}
		}
	}
}
