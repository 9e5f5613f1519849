/*
 * Specializes the Unix configuration writer for HP-UX. It picks the HPUXCFG.INI template and an
 * HpuxConfigWriter, and reads the HP-UX elements of the settings XML for the core name, the
 * install flags and the inventory schedule.
 */
using System;
using System.Xml;
using CyviVia.AgentConfig;
using CyviVia.AgentConfig.ConfigSettings;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.KeyValue;

namespace ClientConfig
{
    public class HPUXConfigurationWriter : NixConfigurationWriter
    {
        public HPUXConfigurationWriter(string ConfigurationName, XmlDocument ldmsSettings, string templatePath, string destinationPath)
            : base(ConfigurationName, ldmsSettings, templatePath, destinationPath)
        {
                // Runs after the base constructor, so the template name stored here is this
                // override's HPUXCFG.INI, and the writer instance is set only once this object is
                // built.
                settings[KeyNameConstants.IniTemplateFilename] = this.TemplateIniBaseFilename;

                this.configWriter = this.GetAgentConfigWriterInstance();
        }

        protected override string TemplateIniBaseFilename
        {
            get
            {
                return "HPUXCFG.INI";
            }
        }

        public override string CoreFQDN
        {
            get
            {
                // Cached in _coreFQDN once a value is found. The fallbacks run in order: the
                // HPUXCba CoreName attribute, then EClientConfig.GetCoreFQDN, then the CBA data
                // object's core IP address. When all three are empty, the chain runs again on the
                // next read.
                if (String.IsNullOrEmpty(_coreFQDN))
                {
                    _coreFQDN = GetAttribute("HPUXCba", "CoreName");

                    if (String.IsNullOrEmpty(_coreFQDN))
                    {
                        _coreFQDN = EClientConfig.GetCoreFQDN();
                        if (String.IsNullOrEmpty(_coreFQDN))
                        {
                            _coreFQDN = NixCBADataObject.CoreIPAddress;
                        }
                    }
                }

                return _coreFQDN;
            }
        }

        protected override CyviVia.AgentConfig.ConfigWriter GetAgentConfigWriterInstance()
        {
            return getHpuxConfigWriterInstance();  
        }

        protected static CyviVia.AgentConfig.ConfigWriter getHpuxConfigWriterInstance()
        {
            return new CyviVia.AgentConfig.HpuxConfigWriter();
        }

        protected override void SetupFlags()
        {
            // The base flags are set first, so these four HP-UX attributes overwrite any value the
            // base gave the same keys.
            base.SetupFlags();

            settings[KeyNameConstants.InstallVulnerabilityReporterAgentry] = XmlValToConfigSetting(GetAttribute("HPUXClientConfiguration", "InstallVulscan"));
            settings[KeyNameConstants.InstallMonitoringAgentry] = XmlValToConfigSetting(GetAttribute("HPUXClientConfiguration", "InstallMonitoring"));
            settings[KeyNameConstants.InstallSoftwareManagementAgentry] = XmlValToConfigSetting(GetAttribute("HPUXClientConfiguration", "InstallSoftwareDistribution"));
            settings[KeyNameConstants.Install64BitAgent] = XmlValToConfigSetting(GetAttribute("HPUXClientConfiguration", "Is64Bit"));
          
        }

        protected override string GetInventoryScanPeriod()
        {
            /* 
             *  <HPUXInventory CronSetting="Daily">
            */

            string period = GetAttribute("HPUXInventory", "CronSetting");
		    // A missing or empty CronSetting falls back to the name of the Daily enum value, the
		    // same form the attribute takes in the sample above.
		    if (string.IsNullOrEmpty(period))
		    {
			    period = NixInventoryDataObject.CronInventorySettings.Daily.ToString();
		    }

            return period;
        }

    }
}
