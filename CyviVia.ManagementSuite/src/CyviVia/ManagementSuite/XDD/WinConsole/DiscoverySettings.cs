/*
 * The settings of one extended-device-discovery configuration, kept as an XML file named
 * <prefix><name>.xml in ldlogon's xddconfigfiles folder.
 */
using System.IO;
using System.Xml;

namespace CyviVia.ManagementSuite.XDD.WinConsole
{
    public abstract class DiscoverySettings
    {
        public string Name;

        /// <summary>The settings document; a new one holds only the root element.</summary>
        public XmlDocument Xml;

        public abstract string FilePrefix { get; }

        public string FilePath
        {
            get { return Path.Combine(DiscoverySettingsUtil.GetConfigPath(), FilePrefix + Name + ".xml"); }
        }

        public void Load(string name)
        {
            Name = name;
            Xml = new XmlDocument();
            if (File.Exists(FilePath))
                Xml.Load(FilePath);
            else
                Xml.AppendChild(Xml.CreateElement(GetType().Name));
        }
    }
}
