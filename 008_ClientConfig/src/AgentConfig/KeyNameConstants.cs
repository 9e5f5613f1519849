/*
 * Names of the settings a Unix agent configuration file holds (keys of the [Settings] section of
 * <name>.ini). IniTemplateFilename names the template the file starts from and is not written.
 */
namespace CyviVia.AgentConfig.ConfigSettings
{
	/// <summary>
	/// Each constant's value, not its name, is the key written to the [Settings] section, and the
	/// two can differ: a value of another case still matches, because NixConfigurationWriter keeps
	/// its settings in a case-insensitive dictionary.
	/// </summary>
	public static class KeyNameConstants
	{
		public const string IniTemplateFilename = "IniTemplateFilename";
		/// <summary>
		/// The NixConfigurationWriter constructor fills this key with the configuration name before
		/// any other key is set.
		/// </summary>
		public const string ConfigurationName = "ConfigurationName";
		/// <summary>
		/// The file gets the key "InstallVulnerabilityScanner", not the constant's name.
		/// </summary>
		public const string InstallVulnerabilityReporterAgentry = "InstallVulnerabilityScanner";
		public const string InstallSoftwareManagementAgentry = "InstallSoftwareDistribution";
		public const string InstallMonitoringAgentry = "InstallMonitoring";
		public const string Install64BitAgent = "Install64BitAgent";
		public const string InstallPreRequisites = "InstallPrerequisites";
		public const string UseNonRepositoryBasedInstallation = "UseNonRepositoryBasedInstallation";
		public const string InstallSearchPath = "InstallSearchPath";
		public const string EnableDebugLogging = "EnableDebugLogging";
		public const string DefaultEnvironment = "DefaultEnvironment";
		public const string DefaultShell = "DefaultShell";
		public const string PrivilegeEscalationCmd = "PrivilegeEscalationCmd";
		/// <summary>
		/// NixConfigurationWriter.SetupFlags fills this key with a comma-separated list of files
		/// that appear only once each.
		/// </summary>
		public const string CertFileList = "CertFileList";
		public const string CoreHostname = "CoreHostname";
		public const string CoreIPv4Address = "CoreIPv4Address";
		/// <summary>
		/// The Linux prefix is only in the constant's name; the key itself has no prefix.
		/// </summary>
		public const string LinuxInventoryAgentSettingGuid = "InventoryAgentSettingGuid";
		public const string LinuxDistAndPatchAgentSettingGuid = "DistAndPatchAgentSettingGuid";
		public const string LinuxClientConnectivityAgentSettingGuid = "ClientConnectivityAgentSettingGuid";
		/// <summary>
		/// Write always sets this key, while InventoryScanCron below is set only when the inventory
		/// agent setting has an enabled Linux schedule.
		/// </summary>
		public const string InventoryScanPeriod = "InventoryScanPeriod";
		public const string InventoryScanCron = "InventoryScanCron";
	}
}
