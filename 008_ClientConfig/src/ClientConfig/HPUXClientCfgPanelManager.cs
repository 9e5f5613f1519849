using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.KeyValue;
using CyviVia.AgentConfig;
using CyviVia.AgentConfig.ConfigSettings;

namespace ClientConfig
{
    /// <summary>
    /// Client configuration panel manager for HP-UX.
    /// Builds the configuration files from the settings sent by the configuration panel.
    /// </summary>
    public class HPUXClientCfgPanelManager : NixClientConfigPanelManager
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HPUXClientCfgPanelManager() : base()
		{
            // Set the OS type to HPUX
            EConfig.OSType = OSType.HPUX;

            InitializeDataObjects();
		}

        /// <summary>
        /// write data to server files
        /// </summary>
        /// <param name="name">the name of managed machine</param>
        /// <param name="settingsStr">the config settings encoded in XML</param>
        /// <returns>true if write data successfully</returns>
        static public bool BuildConfigurationFiles(string name, string settingsStr)
        {
            bool result = false;

            // Hpux client configuration settings file.
            string fixedIni = Path.Combine(ClientCfgPanelManager.LDLogonDir, "hpuxcfg.ini");
            // The individul INI file.
            string ini = Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".ini");
            // The unix cba script.
            string cbascript = Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".sh");

            XmlDocument ldmsSettings = new XmlDocument();
            ldmsSettings.LoadXml(settingsStr);
            HPUXConfigurationWriter writer = new HPUXConfigurationWriter(name, ldmsSettings, ClientCfgPanelManager.LDLogonDir,
                ClientCfgPanelManager.LDLogonDir);
            result = writer.Write();

            return result;
        }
    }
}
