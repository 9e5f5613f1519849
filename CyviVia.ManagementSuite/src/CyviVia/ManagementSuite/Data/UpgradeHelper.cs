/*
 * Reads settings of older releases that agent behaviors take over when they are first created.
 */
using System.Data;
using System.Xml;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    public static class UpgradeHelper
    {
        /// <summary>The Settings XML of the default Windows agent configuration (OsType 1); null when there is none.</summary>
        public static XmlDocument GetSettingsXmlFromDefaultWindowsAgentConfiguration()
        {
            DataRow row = DBCache.db.ExecuteRowP("SELECT Settings FROM ClientConfig WHERE DefaultConfig = ? AND OsType = ?", 1, 1);
            if (row == null || row.IsNull("Settings"))
                return null;
            XmlDocument doc = new XmlDocument();
            object settings = row["Settings"];
            doc.LoadXml(settings is byte[] ? System.Text.Encoding.UTF8.GetString((byte[])settings) : System.Convert.ToString(settings));
            return doc;
        }
    }
}
