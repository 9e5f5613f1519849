/*
 * Holds the Solaris agent install settings by reusing the shared Unix settings object, changing
 * only its XML element name and making a 64-bit agent the default.
 */
namespace ClientConfig
{	
	/// <summary>
	///	Class to hold Solaris configuration settings data
	/// </summary>
	public class SolarisConfigurationSettingsDataObject : NixConfigurationSettingsDataObject
	{
		/// <summary>
		/// This constructor will set the default values for the data 
		/// object and set the tagName to SolarisClientConfiguration.
		/// </summary>
		public SolarisConfigurationSettingsDataObject()
		{
			// This runs after the base constructor, which has already applied this class's
			// SetDefaultValues override, so only the element name remains to be set.
			tagName = "SolarisClientConfiguration";
		}

		/// <summary>
		/// This method will set the default values for all properties in
		/// this class.
		/// </summary>
		public override void SetDefaultValues()
		{
			InstallVulscan = false;
			InstallRemoteControl = false;
			InstallSoftwareDistribution = false;
			InstallMonitoring = false;
			Is64bit = true;
		}				
	} // class SolarisConfigurationSettingsDataObject
} // namespace ClientConfig
