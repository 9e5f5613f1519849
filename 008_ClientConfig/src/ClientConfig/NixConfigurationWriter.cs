/*
 * Turns a Unix agent configuration's settings XML into the setting keys of its agent configuration
 * file, and has the platform's ConfigWriter write <name>.ini and <name>.sh from the template.
 * Subclasses name the template, pick the writer, find the core and add their platform's flags.
 * The inventory scan runs on the Linux schedule of the configuration's inventory agent setting
 * when that schedule is enabled, else on the platform's daily/weekly/monthly period.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CyviVia.AgentConfig;
using CyviVia.AgentConfig.ConfigSettings;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Diagnostics;
using PanelManager;

namespace ClientConfig
{
	public abstract class NixConfigurationWriter
	{
		protected readonly string _configName;
		protected readonly XmlDocument _ldmsSettings;
		protected readonly string _templatePath;
		protected readonly string _destinationPath;
		protected string _coreFQDN;

		/// <summary>The setting keys of the configuration file and their values.</summary>
		protected readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		protected ConfigWriter configWriter;

		protected NixConfigurationWriter(string configName, XmlDocument ldmsSettings, string templatePath, string destinationPath)
		{
			_configName = configName;
			_ldmsSettings = ldmsSettings;
			_templatePath = templatePath;
			_destinationPath = destinationPath;
			settings[KeyNameConstants.ConfigurationName] = configName;
		}

		protected abstract string TemplateIniBaseFilename { get; }

		protected abstract ConfigWriter GetAgentConfigWriterInstance();

		/// <summary>The core the agents report to; subclasses look in their CBA element first.</summary>
		public virtual string CoreFQDN
		{
			get
			{
				if (string.IsNullOrEmpty(_coreFQDN))
					_coreFQDN = EClientConfig.GetCoreFQDN();
				return _coreFQDN;
			}
		}

		/// <summary>The attribute of the first element with that name; empty when either is missing.</summary>
		public string GetAttribute(string element, string attribute)
		{
			XmlNodeList list = _ldmsSettings.GetElementsByTagName(element);
			if (list.Count == 0)
				return string.Empty;
			return ((XmlElement)list[0]).GetAttribute(attribute);
		}

		/// <summary>"True"/"False" of the settings XML as the configuration file's 1/0; other values unchanged.</summary>
		public string XmlValToConfigSetting(string value)
		{
			bool b;
			if (bool.TryParse(value, out b))
				return b ? "1" : "0";
			return value ?? string.Empty;
		}

		/// <summary>The certificate files the agent trusts (CERTn attributes of Certificates elements), comma separated.</summary>
		public string GetCertFilesList()
		{
			List<string> certs = new List<string>();
			foreach (XmlElement e in _ldmsSettings.GetElementsByTagName("Certificates"))
				foreach (XmlAttribute a in e.Attributes)
					if (a.Name.StartsWith("CERT", StringComparison.OrdinalIgnoreCase) && !certs.Contains(a.Value))
						certs.Add(a.Value);
			return string.Join(",", certs.ToArray());
		}

		protected virtual void SetupFlags()
		{
			settings[KeyNameConstants.CoreHostname] = CoreFQDN;
			settings[KeyNameConstants.CertFileList] = GetCertFilesList();
		}

		protected virtual string GetInventoryScanPeriod()
		{
			return NixInventoryDataObject.CronInventorySettings.Daily.ToString();
		}

		/// <summary>Cron time fields of the inventory agent setting's enabled Linux schedule; null when there is none.</summary>
		protected string GetInventoryScheduleCron()
		{
			string guid = GetAttribute("InventorySettings", "InventorySettingsBehavior");
			InventorySettingsBehavior behavior = AgentBehavior.FindWithGuid(InventorySettingsBehavior.BEHAVIOR_TYPE, guid) as InventorySettingsBehavior;
			if (behavior == null || !behavior.LinuxLocalSchedulerSettings.FrequencyEnabled)
				return null;
			LocalSchedulerItem s = behavior.LinuxLocalSchedulerSettings;
			int n = Math.Max(1, s.FrequencyValue);
			switch (s.FrequencyType)
			{
				case LocalSchedulerItem.FrequencyTypeEnum.MINUTE: return string.Format("*/{0} * * * *", n);
				case LocalSchedulerItem.FrequencyTypeEnum.Hour: return string.Format("{0} */{1} * * *", s.StartTime.Minute, n);
				case LocalSchedulerItem.FrequencyTypeEnum.Weekly: return string.Format("{0} {1} * * {2}", s.StartTime.Minute, s.StartTime.Hour, (int)s.StartTime.DayOfWeek);
				case LocalSchedulerItem.FrequencyTypeEnum.Monthly: return string.Format("{0} {1} {2} * *", s.StartTime.Minute, s.StartTime.Hour, s.StartTime.Day);
				default: return string.Format("{0} {1} */{2} * *", s.StartTime.Minute, s.StartTime.Hour, n);
			}
		}

		public bool Write()
		{
			try
			{
				SetupFlags();
				settings[KeyNameConstants.InventoryScanPeriod] = GetInventoryScanPeriod();
				string cron = GetInventoryScheduleCron();
				if (cron != null)
					settings[KeyNameConstants.InventoryScanCron] = cron;
				return configWriter.Write(settings, _templatePath,
					Path.Combine(_destinationPath, _configName + ".ini"),
					Path.Combine(_destinationPath, _configName + ".sh"));
			}
			catch (Exception e)
			{
				RollingLog.Log("Error writing the agent configuration files of {0}: {1}", _configName, e.Message);
				return false;
			}
		}
	}
}
