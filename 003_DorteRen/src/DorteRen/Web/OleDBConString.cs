/*
 * Builds an OLE DB connection string from the iPos-th "item" element of xml/core.asp, one folder
 * above the page. The item's server, database, user and password attributes are joined into one of
 * two provider strings, chosen by its isoracle attribute. Any failure while loading or reading
 * returns an empty string.
 */
using System.Xml;
using System.Web.UI;

namespace DorteRen.Web
{
	public class OleDBConString
	{
		public OleDBConString()
		{
		}

		static public string GetOleDBConString(int iPos, System.Web.UI.Page Page)
		{
			XmlDocument XmlDoc = new XmlDocument();
			XmlDoc.XmlResolver = null;
			string sPath = Page.Server.MapPath("../xml/core.asp");
			try
			{
				XmlDoc.Load( sPath );

				XmlElement root = XmlDoc.DocumentElement;
				XmlNodeList nodes = root.GetElementsByTagName("item");
				// iPos is zero-based; an index past the last item gives a null node, so the
				// attribute reads below throw and the catch returns "". A missing attribute fails
				// the same way.
				XmlNode node = nodes[iPos];

				string cm1 = node.Attributes["name"].Value;
				string sServer = node.Attributes["server"].Value;
				string sDatabase = node.Attributes["database"].Value;
				string sUser = node.Attributes["user"].Value;
				string sPwd = node.Attributes["password"].Value;
				string sIsOracle = node.Attributes["isoracle"].Value;
				string sIsRollup = node.Attributes["rollup"].Value;

				if(sIsOracle == "1")
					return "Provider=OraOLEDB.Oracle.1;Data Source=" + sServer +";User ID=" + sUser 
						+ ";Password=" + sPwd + ";";
				else
					return "Provider=SQLOLEDB.1;Data Source=" + sServer +";Initial Catalog=" + sDatabase 
						+ ";User ID=" + sUser + ";Password=" + sPwd + ";";
			}
			catch
			{
				return "";
			}
		}
	}
}
