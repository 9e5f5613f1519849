/*
 * Stores the HPUX inventory schedule by reusing the shared Unix inventory object under its own XML
 * element name, so it saves and loads apart from other platforms.
 */
namespace ClientConfig
{
	/// <summary>
	///	Class to hold HPUX inventory data
	/// </summary>
	public class HPUXInventoryDataObject : NixInventoryDataObject
	{
		/// <summary>
		/// This constructor will set the tagName to HPUXInventory.
		/// </summary>
		public HPUXInventoryDataObject()
		{
			tagName = "HPUXInventory";
		}				
	} // class HPUXInventoryDataObject
} // namespace ClientConfig
