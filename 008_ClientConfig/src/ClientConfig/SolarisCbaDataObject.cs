/*
 * Stores Solaris certificate and core-name settings by reusing the shared Unix CBA object, renamed
 * so it saves and loads under its own XML element.
 */
namespace ClientConfig
{
	/// <summary>
	///	Class to hold Solaris CBA data
	/// </summary>
	public class SolarisCbaDataObject : NixCBADataObject
	{
		/// <summary>
		/// This constructor will set the tagName to SolarisCba.
		/// </summary>				
		public SolarisCbaDataObject()
		{
			tagName = "SolarisCba";
		}		
	} // class SolarisCbaDataObject
} // namespace ClientConfig
