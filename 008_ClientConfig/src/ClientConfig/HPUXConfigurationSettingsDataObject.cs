/*
 * Holds the HPUX agent install settings by reusing the shared Unix settings object, changing only
 * its XML element name and making a 64-bit agent the default.
 */
namespace ClientConfig
{	
	/// <summary>
	///	Class to hold HPUX configuration settings data
	/// </summary>
	public class HPUXConfigurationSettingsDataObject : NixConfigurationSettingsDataObject
	{
		/// <summary>
		/// This constructor will set the default values for the data 
		/// object and set the tagName to HPUXClientConfiguration.
		/// </summary>
		public HPUXConfigurationSettingsDataObject()
		{
			// This runs after the base constructor, which has already applied this class's
			// SetDefaultValues override, so only the element name is left to set.
			tagName = "HPUXClientConfiguration";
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
	} // class HPUXConfigurationSettingsDataObject
} // namespace ClientConfig
