/*
 * Stores the Solaris inventory schedule by reusing the shared Unix inventory object under its own
 * XML element name, so it saves and loads separately from other platforms.
 */
namespace ClientConfig
{
	/// <summary>
	///	Class to hold Solaris inventory data
	/// </summary>
	public class SolarisInventoryDataObject : NixInventoryDataObject
	{
		/// <summary>
		/// This constructor will set the tagName to SolarisInventory.
		/// </summary>
		public SolarisInventoryDataObject()
		{
			tagName = "SolarisInventory";
		}				
	} // class SolarisInventoryDataObject
} // namespace ClientConfig
