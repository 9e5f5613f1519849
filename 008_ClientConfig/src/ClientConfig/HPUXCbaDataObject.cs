/*
 * Stores HPUX certificate and core-name settings by reusing the shared Unix CBA object, renamed so
 * it saves and loads under its own XML element.
 */
namespace ClientConfig
{
	/// <summary>
	///	Class to hold HPUX CBA data
	/// </summary>
	public class HPUXCbaDataObject : NixCBADataObject
	{
		/// <summary>
		/// This constructor will set the tagName to HPUXCba.
		/// </summary>
		public HPUXCbaDataObject()
		{
			tagName = "HPUXCba";
		}				
	} // class HPUXCbaDataObject
} // namespace ClientConfig
