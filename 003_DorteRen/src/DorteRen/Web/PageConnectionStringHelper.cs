/*
 * Chooses the connection string a page uses and keeps it in session. The session value is tried
 * first. Next comes a Base64 "connectString" query value, accepted only if it decodes to the
 * default or to a configured connection string. Otherwise the default is used. The "decoded"
 * session flag records that the stored value has already been decoded.
 */
using System;
using System.Text;
using System.Configuration;

namespace DorteRen.Web
{
	public class PageConnectionStringHelper
	{
		public static string InitConnectionString(System.Web.UI.Page page)
		{
			var sessionConnectionString	=	(string)page.Session["connectString"];
			var hasBeenDecoded = (string)page.Session["decoded"];
			var connectionString = sessionConnectionString;
			if(connectionString == null || connectionString.Length == 0)
			{
				connectionString = page.Request.QueryString["connectString"];
				// A query value that fails the check is dropped, so the default below is used
				// instead.
				if (!IsConfiguredConnectionString(connectionString))
				{
					connectionString = null;
				}
			}

			if (connectionString == null || connectionString.Length == 0)
			{
				connectionString = DorteRen.Database.LDMS.ConnectionString;
				page.Session["connectString"] = connectionString;
			}
			else
                if (hasBeenDecoded !="true")
                {
					// A value from session or query is decoded here and stored decoded, with the
					// flag set so later requests skip this step.
					connectionString = Base64Decode(connectionString);
					page.Session["connectString"] = connectionString;
					page.Session["decoded"] = "true";
                }

			return connectionString;
		}

		private static bool IsConfiguredConnectionString(string encoded)
		{
			if (string.IsNullOrEmpty(encoded)) return false;
			string decoded;
			// Text that is not valid Base64 is rejected instead of throwing.
			try { decoded = Base64Decode(encoded); }
			catch (FormatException) { return false; }
			// Accepted only when the decoded text equals the default or one configured entry
			// exactly.
			if (decoded == DorteRen.Database.LDMS.ConnectionString) return true;
			foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
			{
				if (settings.ConnectionString == decoded) return true;
			}
			return false;
		}

		private static string Base64Decode(string base64EncodedData)
		{
			var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
			return Encoding.UTF8.GetString(base64EncodedBytes);
		}

	}

}
