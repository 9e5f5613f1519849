/*
 * Holds how often the Unix agent runs inventory (daily, weekly or monthly) and moves that choice
 * to and from the settings document as a single CronSetting attribute. The value is written by
 * enum name, parsed back by name, and defaults to daily.
 */
using System;
using System.Xml;

namespace ClientConfig
{
	/// <summary>
	///	Class to hold nix inventory data
	/// </summary>
	public class NixInventoryDataObject : ClientConfigDataObject
	{	
		/// <summary>
		/// The inventory cron job settings.
		/// </summary>
		public enum CronInventorySettings
		{ 
			/// <summary>
			/// The agent will inventory daily.
			/// </summary>
			Daily,
			/// <summary>
			/// The agent will inventory weekly.
			/// </summary>
			Weekly,
			/// <summary>
			/// The agent will inventory monthly.
			/// </summary>
			Monthly 
		};

		private CronInventorySettings _cronSettings;

		public CronInventorySettings CronSettings
		{
			get{return _cronSettings;}
			set{_cronSettings = value;}
		}

		/// <summary>
		/// This constructor will set the default values for the data 
		/// object and set the tagName to NixInventory.
		/// </summary>
		public NixInventoryDataObject()
		{
			tagName = "NixInventory";
			SetDefaultValues();
		}

		/// <summary>
		/// This method will set the default values for all properties in
		/// this class.
		/// </summary>
		public override void SetDefaultValues() 
		{
			CronSettings = CronInventorySettings.Daily;
		}

        /// <summary>
        /// This method will add an attribute to the xml for each agent
        /// configuration setting.
        /// </summary>
        /// <param name="settings">An XmlDocument that will contain the 
        ///  data (settings) to be added to the xml of the client configuration file we will write out.</param>
        /// <returns>Returns false if the initialization of the xml document had a problem
        /// or if there was an exception thrown, otherwise it returns true.</returns>
		public override bool OnOk(XmlDocument settings)
		{												
			bool result = false;

			if(InitXmlDoc(settings) == false)
				return false;			
													
			try
			{				
				// The value is written as the enum name, such as Weekly, which is the form
				// Enum.Parse in OnLoad expects.
				AppendAttribute("CronSetting", CronSettings.ToString());				
				
				FinalizeXmlDoc();
				result = true;
			}
			catch(Exception)
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// This method will load the settings from the xml document.
		/// </summary>
		/// <param name="settings">Xml document containing the nix cfg 
		/// settings to be loaded.</param>
		/// <returns>Returns false if there was an exception thrown, otherwise it returns true.</returns>
		public override bool OnLoad(XmlDocument settings)
		{
			bool result = false;

			try
			{
				XmlNodeList listColl = settings.GetElementsByTagName(tagName);
				foreach(XmlNode cbaNode in listColl)
				{
					XmlAttributeCollection invAttributes = cbaNode.Attributes;
					XmlNode retNode = invAttributes.GetNamedItem("CronSetting");
					// Parsing is case-sensitive: weekly in lower case, or any unknown name,
					// throws, and the catch returns false.
					if(retNode != null)
						CronSettings = (CronInventorySettings)Enum.Parse(typeof(CronInventorySettings), retNode.Value, false);
									
					// A document without this element still returns true, and the schedule keeps
					// its current value.
					result = true;
				}
				result = true;
			}
			catch(Exception)
			{
				result = false;
			}
			return result;
		}
	} // class NixInventoryDataObject
} // namespace ClientConfig
