/*
 * Turns a configuration XML document into Linux agent settings on top of the shared nix writer
 * base. The constructor records the Linux template INI name in the settings map and obtains a
 * LinuxConfigWriter through the overridable factory. SetupFlags first applies the base flags, then
 * copies attributes from the LinuxClientConfiguration, LinuxCba and behavior elements into setting
 * keys, converting flag-style values through XmlValToConfigSetting. CoreFQDN resolves the core
 * address lazily with fallbacks, and GetInventoryScanPeriod supplies the cron period with a daily
 * default.
 */
using System;
using System.Xml;

using CyviVia.AgentConfig;
using CyviVia.AgentConfig.ConfigSettings;

namespace ClientConfig
{
    public class LinuxConfigurationWriter : NixConfigurationWriter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ConfigurationName">Configuration Name</param>
        /// <param name="ldmsSettings">Configuration Xml Document</param>
        /// <param name="templatePath">LDMS directory</param>
        /// <param name="destinationPath">LDLogon Directory</param>
        public LinuxConfigurationWriter(string ConfigurationName, XmlDocument ldmsSettings, string templatePath, string destinationPath)
            : base(ConfigurationName, ldmsSettings, templatePath, destinationPath)
        {
            // Reads the overridden TemplateIniBaseFilename, so the stored template name is the
            // Linux one.
            settings[KeyNameConstants.IniTemplateFilename] = this.TemplateIniBaseFilename;
            // The virtual call resolves to this class's override, which returns a new
            // LinuxConfigWriter.
            configWriter = GetAgentConfigWriterInstance();

        }

        protected override String TemplateIniBaseFilename
        {
            get { return "LINUXCFG.INI"; }
        }

        /// <summary>
        /// Returns the core url fqdn or address
        /// </summary>
        public override string CoreFQDN
        {
            get
            {
                // Resolution order: the cached value, then the LinuxCba CoreName attribute, then
                // EClientConfig.GetCoreFQDN, then NixCBADataObject.CoreIPAddress. An empty string
                // counts as missing and moves on to the next source. If every source is empty,
                // nothing usable is cached, so the next read retries the whole chain.
                if (string.IsNullOrEmpty(_coreFQDN))
                {
                    _coreFQDN = this.GetAttribute("LinuxCba", "CoreName");

                    if (string.IsNullOrEmpty(_coreFQDN))
                    {
                        _coreFQDN = EClientConfig.GetCoreFQDN();

                        if (string.IsNullOrEmpty(_coreFQDN))
                        {
                            _coreFQDN = NixCBADataObject.CoreIPAddress;
                        }
                    }
                }
                return _coreFQDN;
            }
        }


        /// <summary>
        /// Creates and returns the correct config writer.
        /// </summary>
        /// <returns>Configuration Writer</returns>
        protected override ConfigWriter GetAgentConfigWriterInstance()
        {
            return getLinuxConfigWriterInstance();
        }

        /// <summary>
        /// Static, so the Linux writer can be created without a LinuxConfigurationWriter instance.
        /// </summary>
        protected static ConfigWriter getLinuxConfigWriterInstance()
        {
            return new LinuxConfigWriter();
        }
        protected override void SetupFlags()
        {
            // Base flags are set first, so any key assigned below replaces the base value for that
            // key.
            base.SetupFlags();

            settings[KeyNameConstants.InstallVulnerabilityReporterAgentry] = this.XmlValToConfigSetting(this.GetAttribute("LinuxClientConfiguration", "InstallVulscan"));
            settings[KeyNameConstants.InstallSoftwareManagementAgentry] = this.XmlValToConfigSetting(this.GetAttribute("LinuxClientConfiguration", "InstallSoftwareDistribution"));
            settings[KeyNameConstants.InstallPreRequisites] = this.XmlValToConfigSetting(this.GetAttribute("LinuxClientConfiguration", "InstallPrerequisites"));
            settings[KeyNameConstants.UseNonRepositoryBasedInstallation] = this.XmlValToConfigSetting(this.GetAttribute("LinuxClientConfiguration", "UseNonRepositoryBasedInstallation"));
            // The search path, environment, shell, escalation command and the three behavior
            // values are stored as raw attribute text. Only the flag and core address entries pass
            // through XmlValToConfigSetting.
            settings[KeyNameConstants.InstallSearchPath] = this.GetAttribute("LinuxClientConfiguration", "InstallSearchPath");
            settings[KeyNameConstants.EnableDebugLogging] = XmlValToConfigSetting(this.GetAttribute("LinuxClientConfiguration", "EnableDebugLogging"));

            settings[KeyNameConstants.InstallVulnerabilityReporterAgentry] = this.XmlValToConfigSetting(this.GetAttribute("LinuxClientConfiguration", "InstallVulScan"));

            settings[KeyNameConstants.DefaultEnvironment]         = this.GetAttribute("LinuxCba", "DefaultEnvironment");
            settings[KeyNameConstants.DefaultShell]               = this.GetAttribute("LinuxCba", "DefaultShell");
            settings[KeyNameConstants.PrivilegeEscalationCmd]     = this.GetAttribute("LinuxCba", "PrivilegeEscalationCmd");
            settings[KeyNameConstants.CertFileList]               = this.GetCertFilesList();
            settings[KeyNameConstants.CoreHostname]               = this.XmlValToConfigSetting(this.GetAttribute("LinuxCba", "CoreName"));
            settings[KeyNameConstants.CoreIPv4Address]            = this.XmlValToConfigSetting(this.GetAttribute("LinuxCba", "CoreIPAddress"));

            // Each agent-setting entry takes the behavior attribute of its own element: inventory,
            // VulScan and client connectivity.
            settings[KeyNameConstants.LinuxInventoryAgentSettingGuid]       = this.GetAttribute("InventorySettings", "InventorySettingsBehavior");
            settings[KeyNameConstants.LinuxDistAndPatchAgentSettingGuid]    = this.GetAttribute("VulScan", "AgentBehavior");
            settings[KeyNameConstants.LinuxClientConnectivityAgentSettingGuid] = this.GetAttribute("ClientConnectivitySettings", "ClientConnectivityBehavior"); 
        }

        protected override String GetInventoryScanPeriod()
        {
            String period = GetAttribute("LinuxInventory", "CronSetting");
            // A null or empty CronSetting attribute falls back to the enum member's name, and any
            // other text is returned unchecked.
            if ( string.IsNullOrEmpty(period) )
            {
                period = NixInventoryDataObject.CronInventorySettings.Daily.ToString(); // Daily
            }
            return period;
        }

    }

}
