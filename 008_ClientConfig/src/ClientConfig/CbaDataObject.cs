/*
 * Holds the core server name for the agent authentication section. The name defaults to the
 * current database's core name, and OnLoad replaces it from the CoreName attribute of
 * Agent_AuthenticationSettings.
 */
using System;
using System.Xml;
using CyviVia.ManagementSuite.Database;

namespace ClientConfig
{
	/// <summary>
	/// Data object for representing the Core Server Setting in the client configuration.
	/// </summary>
	public class CbaDataObject : ClientConfigDataObject
	{
		public CbaDataObject()
		{
			// Initialize it to the current database's server unless it's from the db.
			_coreName = CyviViaDatabase.Get().CoreName;

			// Construction depends on CyviViaDatabase.Get() succeeding, because the default name
			// is read through it.
			tagName = "Agent_AuthenticationSettings";
		}

		private string _coreName;

		/// <summary>
		/// Sets and returns the Core server name on the configuration page.
		/// </summary>
		public string CoreName
		{
			get {return _coreName;}
			set {_coreName = value;}
		}

		/// <summary>
		/// Loads the server name from the client configuration file.
		/// </summary>
		/// <param name="settings">The xml document to read from.</param>
		/// <returns>True if loaded successfully</returns>
		public override bool OnLoad(XmlDocument settings)
		{
			bool bResult = false;

			try
			{
				XmlNodeList nl = settings.GetElementsByTagName(tagName);
				// If the element or attribute is absent, the database default stays; with several
				// elements, the last CoreName wins.
				foreach (XmlNode node in nl)
				{
					XmlAttributeCollection attrList = node.Attributes;
					XmlNode attribute;

					attribute = attrList.GetNamedItem("CoreName");
					if (attribute != null) _coreName = attribute.Value;

				}
				bResult = true;
			}
			catch (Exception e)
			{
				// A failure returns false and leaves whatever name had already been set.
				bResult = false;
			}
			return (bResult);
		}
	}
}
