/*
 * Builds the Linux client configuration panel's data objects and writes Linux agent configuration
 * files. The constructor marks the shared configuration as Linux, then fills the data-object array
 * from two new Linux objects and three inherited ones. The static builder works separately: it
 * parses a settings XML string and hands the result to LinuxConfigurationWriter, which works in
 * the logon directory.
 */
using System.Xml;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using CyviVia.ManagementSuite.Data;

namespace ClientConfig
{
    public class LinuxClientCfgPanelManager : ClientCfgPanelManager
    {
        #region Data object properties
        private LinuxConfigurationSettingsDataObject _nixConfigSettingsObject = null;
        public LinuxConfigurationSettingsDataObject NixConfigSettingsObject
        {
            get { return _nixConfigSettingsObject; } 
            set { _nixConfigSettingsObject = value; }
        }
        
        private LinuxCbaDataObject _nixCBADataObject = null;
        public LinuxCbaDataObject NixCBADataObject
        {
            get { return _nixCBADataObject; }
            set { _nixCBADataObject = value; }
        }
        #endregion

        #region Initialization methods
        /// <summary>
        /// DEFAULT Constructor
        /// </summary>
        public LinuxClientCfgPanelManager()
            : base()
        {
            EConfig.OSType = OSType.Linux;
            InitializeDataObjects();
        }
        #endregion

        /// <summary>
        /// Discards any existing array and rebuilds it on each call. The two Linux objects are
        /// created anew here, while the last three entries are inherited fields reused as they
        /// stand. The array order is Linux settings, Linux CBA, distribution and patch, inventory,
        /// connectivity.
        /// </summary>
        protected void InitializeDataObjects()
        {
            this._dataObjects = null;
            this.NixConfigSettingsObject = new LinuxConfigurationSettingsDataObject();
            this.NixCBADataObject = new LinuxCbaDataObject();
            this._dataObjects = new ClientConfigDataObject[] { this.NixConfigSettingsObject, this.NixCBADataObject, this.distAndPatchDataObject, inventorySettingsDataObject, clientConnectivityDataObject };
        }


        /// <summary>
        /// settingsStr must be well-formed XML, because LoadXml throws an XmlException otherwise,
        /// so bad input raises an exception rather than returning false. The logon directory serves
        /// as both the template path and the destination path, and the result is whatever Write
        /// reports.
        /// </summary>
        public static bool BuildConfigurationFiles(string name, string settingsStr)
        {
            bool success = false;
            
            string path = Path.Combine(ClientCfgPanelManager.LDLogonDir, "linuxcfg.ini");
            string configurationDestinationFile = Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".ini");
            string configurationCmdFile = Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".sh");

            XmlDocument settings = new XmlDocument();
            settings.LoadXml(settingsStr);

            LinuxConfigurationWriter configWriter = new LinuxConfigurationWriter(name, settings, ClientCfgPanelManager.LDLogonDir, ClientCfgPanelManager.LDLogonDir);
            success = configWriter.Write();

            return success;
        }
    }
}
