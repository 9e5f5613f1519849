/*
 * Adapts the Unix configuration writer to AIX. It names the AIX template file, supplies the AIX
 * config writer and resolves the core server name through fallbacks. It also adds AIX install
 * flags from the settings XML and defaults the inventory schedule to daily.
 */
using System.Xml;
using CyviVia.AgentConfig;
using CyviVia.AgentConfig.ConfigSettings;
using CyviVia.ManagementSuite.Database;

namespace ClientConfig
{
	public class AIXConfigurationWriter : NixConfigurationWriter
	{
		public AIXConfigurationWriter(string ConfigurationName, XmlDocument ldmsSettings,
				string templatePath, string destinationPath)
			: base (ConfigurationName, ldmsSettings, templatePath, destinationPath)
		{
			// Runs after the base constructor, storing the template filename in the settings map
			// and creating the writer once.
			settings[KeyNameConstants.IniTemplateFilename] = TemplateIniBaseFilename;
			configWriter = GetAgentConfigWriterInstance();
		}

		protected override string TemplateIniBaseFilename
		{
			get
			{
				return "AIXCFG.INI";
			}
		}

		public override string CoreFQDN
		{
			get
			{
				// Each source is tried only while the name is still null or empty, and a non-empty
				// result stays cached in _coreFQDN so later reads skip the lookups; if all three
				// give nothing, every read retries them.
				if (string.IsNullOrEmpty(_coreFQDN))
				{
					#region Core from AIXClientConfiguration/AIXCba

					_coreFQDN = GetAttribute("AIXCba", "CoreName");

					#endregion

					#region Core from EClientConfig

					if (string.IsNullOrEmpty(_coreFQDN)) _coreFQDN = EClientConfig.GetCoreFQDN();

					#endregion

					#region Core from NixCBADataObject

					if (string.IsNullOrEmpty(_coreFQDN)) _coreFQDN = NixCBADataObject.CoreIPAddress;
					#endregion

				}
				return _coreFQDN;
			}
		}

		protected static ConfigWriter getAIXConfigWriterInstance()
		{
			return new AixConfigWriter();
		}

		protected override ConfigWriter GetAgentConfigWriterInstance()
		{
			return getAIXConfigWriterInstance();
		}

		protected override void SetupFlags()
		{
			base.SetupFlags();
			// These run after the base flags are set, so any value the base stored under the same
			// key is replaced by the AIXClientConfiguration attribute converted through
			// XmlValToConfigSetting.
			settings[KeyNameConstants.InstallVulnerabilityReporterAgentry] =
					XmlValToConfigSetting(GetAttribute("AIXClientConfiguration", "InstallVulscan"));
			settings[KeyNameConstants.InstallMonitoringAgentry] =
					XmlValToConfigSetting(GetAttribute("AIXClientConfiguration", "InstallMonitoring"));
			settings[KeyNameConstants.InstallSoftwareManagementAgentry] =
					XmlValToConfigSetting(GetAttribute("AIXClientConfiguration", "InstallSoftwareDistribution"));
			settings[KeyNameConstants.Install64BitAgent] =
					XmlValToConfigSetting(GetAttribute("AIXClientConfiguration", "Is64Bit"));
		}

		protected override string GetInventoryScanPeriod()
		{
			string strFreq = GetAttribute("AIXInventory", "CronSetting");
			// A missing or empty CronSetting falls back to the name of the Daily member of the
			// inventory cron enum.
			if (string.IsNullOrEmpty(strFreq))
			{
				strFreq = NixInventoryDataObject.CronInventorySettings.Daily.ToString();
			}
			return strFreq;
		}
	}
}
