/*
 * Produces the Solaris agent configuration by specializing the Unix configuration writer. It names
 * SOLARISCFG.INI as the template and supplies a SolarisConfigWriter. It reads the core name,
 * install flags and inventory schedule from Solaris-specific elements of the settings document.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using CyviVia.AgentConfig;
using ConfigSettings = CyviVia.AgentConfig.ConfigSettings;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.KeyValue;

namespace ClientConfig
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The legacy/computational complexity of this makes it hard to simplify.")]
	public class SolarisConfigurationWriter : NixConfigurationWriter
	{
		public SolarisConfigurationWriter(string ConfigurationName, XmlDocument ldmsSettings,
											string templatePath, string destinationPath)
								  : base(ConfigurationName, ldmsSettings, templatePath, destinationPath)
		{
			// Runs after the base constructor, so these assignments replace whatever the base
			// stored under this key and in configWriter.
			settings[ConfigSettings.KeyNameConstants.IniTemplateFilename] = TemplateIniBaseFilename;
			configWriter = GetAgentConfigWriterInstance();
		}

		protected override string TemplateIniBaseFilename
		{
			get { return "SOLARISCFG.INI"; }
		}
		public override string CoreFQDN
		{
			get
			{
				// Resolved once and cached. The order is the CoreName attribute of SolarisCba,
				// then EClientConfig.GetCoreFQDN(), then the Unix CBA core IP address. An empty
				// result is not cached, so the lookup repeats on the next read.
				if (string.IsNullOrEmpty(_coreFQDN))
				{
					_coreFQDN = GetAttribute("SolarisCba", "CoreName");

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

		protected override ConfigWriter GetAgentConfigWriterInstance()
		{
			return getSolarisConfigWriterInstance();
		}

		protected static ConfigWriter getSolarisConfigWriterInstance()
		{
			return new SolarisConfigWriter();
		}
        protected override void SetupFlags()
        {
			// Base flags are set first. The four Solaris flags are assigned afterwards, so they
			// take precedence for these keys.
			base.SetupFlags();
			settings[ConfigSettings.KeyNameConstants.InstallVulnerabilityReporterAgentry] = XmlValToConfigSetting(GetAttribute("SolarisClientConfiguration", "InstallVulscan"));
			settings[ConfigSettings.KeyNameConstants.InstallMonitoringAgentry] = XmlValToConfigSetting(GetAttribute("SolarisClientConfiguration", "InstallMonitoring"));
			settings[ConfigSettings.KeyNameConstants.InstallSoftwareManagementAgentry] = XmlValToConfigSetting(GetAttribute("SolarisClientConfiguration", "InstallSoftwareDistribution"));
			settings[ConfigSettings.KeyNameConstants.Install64BitAgent] = XmlValToConfigSetting(GetAttribute("SolarisClientConfiguration", "Is64Bit"));
		}

        protected override string GetInventoryScanPeriod()
        {
			string period = GetAttribute("SolarisInventory", "CronSetting");
			if(string.IsNullOrEmpty(period))
            {
				// With no CronSetting the enum name is used, which gives "Daily".
				period = NixInventoryDataObject.CronInventorySettings.Daily.ToString();
            }
			return period;
        }


	}
}
