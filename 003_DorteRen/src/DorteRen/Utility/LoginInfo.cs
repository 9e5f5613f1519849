/*
 * The account the site uses when it calls its own pages over HTTP (a saved report run by
 * MP_Report_Exec.aspx, a dashboard report): web.config appSettings LoginUser, LoginPassword,
 * LoginDomain, empty when not set (then the request goes without a named account).
 */
using System.Configuration;

namespace DorteRen.Utility
{
	public static class LoginInfo
	{
		public static string User { get { return ConfigurationManager.AppSettings["LoginUser"] ?? ""; } }
		public static string Password { get { return ConfigurationManager.AppSettings["LoginPassword"] ?? ""; } }
		public static string Domain { get { return ConfigurationManager.AppSettings["LoginDomain"] ?? ""; } }
	}
}
