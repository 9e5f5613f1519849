/*
 * Writes the master discovery XML that names the selected ARP and WAP configurations and the
 * download interval. Unlike the other EXDD types, it builds the file itself at save time under
 * DiscoverySettingsUtil.GetConfigPath(), named after the config name with no prefix.
 */
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.XDD.WinConsole;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ClientConfig
{
    public class EXDDMaster : EXDD
    {
        public EXDDMaster() : base() { }

        public EXDDMaster(string configName, string arpName, string wapName, int downloadFrequency)
        {
            this.XDDConfigName = configName;
            ARPName = arpName;
            WAPName = wapName;
            DownloadFrequency = downloadFrequency;
        }

        public string ARPName { get; set; }

        public string WAPName { get; set; }

        public int DownloadFrequency { get; set; }

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            // For "Lab", "ArpA", "WapB" and 60, the XDD-Config root holds ARPSelected ArpA,
            // WAPSelected WapB and DownloadFrequencyInMinutes 60, and the result is written to
            // Lab.xml.
            XDocument xdoc = new XDocument(
                new XElement("XDD-Config",
                new XElement("ARPSelected", ARPName),
                new XElement("WAPSelected", WAPName),
                new XElement("DownloadFrequencyInMinutes", DownloadFrequency.ToString())));

            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Encoding = Encoding.UTF8;
            using (XmlWriter writer = XmlWriter.Create(DiscoverySettingsUtil.GetConfigPath() + @"\" + XDDConfigName + ".xml", ws))
            {
                xdoc.WriteTo(writer);
                writer.Close();
            }
        }
    }
}
