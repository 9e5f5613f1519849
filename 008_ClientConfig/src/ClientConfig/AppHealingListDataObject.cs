/*
 * Keeps a list of application repair entries and stores it as attributes of one
 * ApplicationRepairListsSettings element, each under a numbered name. OnOk writes the list in
 * order, and OnLoad rebuilds it from every attribute it finds. BuildMsi adds nothing to the
 * installer and only reports whether the installer API exists.
 */
using System;
using System.Collections;
using System.Xml;

namespace ClientConfig
{
	/// <summary>
	/// Data object for the Application Healing Window section of the client configuration UI.
	/// </summary>
	public class AppHealingListDataObject : ClientConfigDataObject
	{
		private ArrayList _repairList;

		/// <summary>
		/// Constructor that initializes the ClientConfigDataObject tagName member.
		/// </summary>
		public AppHealingListDataObject()
		{
			tagName = "ApplicationRepairListsSettings";
			_repairList = new ArrayList();
		}

		/// <summary>
		/// Sets and returns the arraylist of application repair lists.
		/// </summary>
		public ArrayList RepairList
		{
			get { return (_repairList); }
			// The setter replaces the list reference; a null list makes OnOk and OnLoad hit the
			// catch and return false.
			set { _repairList = value; }
		}

		/// <summary>
		/// Writes application healing list configuration to the xml file.
		/// </summary>
		/// <param name="settings">XML document to call AppendChild to save the configuration.</param>
		/// <returns>True if successful.</returns>
		public override bool OnOk(XmlDocument settings)
		{
			bool bResult = false;

			if (IsLicenseRestricted() == true)
				return (true);
			try
			{
				if (InitXmlDoc(settings) == false)
					return (false);

				// Names are numbered from zero in list order, so three entries become
				// ApplicationRepair0, ApplicationRepair1 and ApplicationRepair2, each written
				// through ToString.
				int i = 0;
				foreach(object lstItem in _repairList)
				{
					string attrName = string.Format("ApplicationRepair{0}", i.ToString());
					AppendAttribute(attrName, lstItem.ToString());
					i++;
				}

				FinalizeXmlDoc();

				bResult = true;
			}
			catch (Exception e)
			{
				bResult = false;
			}
			return (bResult);
		}

		/// <summary>
		/// Loads the application healing list from the client configuration file.
		/// </summary>
		/// <param name="settings">The xml document to read from.</param>
		/// <returns>True if loaded successfully</returns>
		public override bool OnLoad(XmlDocument settings)
		{
			bool bResult = false;

			try
			{
				// Cleared first so that a reload replaces the list rather than appending to it.
				_repairList.Clear();
				XmlNodeList nl = settings.GetElementsByTagName(tagName);
				foreach (XmlNode node in nl)
				{
					XmlAttributeCollection attrList = node.Attributes;
					// Every attribute is taken in document order whatever its name, so the numbers
					// in the names do not decide the order; entries from several matching elements
					// are joined into one list.
					foreach(object attrItem in attrList)
					{
						XmlNode attribute = (XmlNode)attrItem;
						_repairList.Add(attribute.Value.ToString());
					}
				}
				bResult = true;
			}
			catch (Exception e)
			{
				bResult = false;
			}
			return (bResult);
		}

		/// <summary>
		/// Adds the registry keys to the client installation MSI for the client configuration.
		/// </summary>
		/// <returns>True if the registry keys were created in the MSI successfully.</returns>
		public override bool BuildMsi()
		{
			bool bResult = false;

			try
			{
				// No registry values are added for the list; the result only tells whether the
				// installer API is available.
				if (Pm.msiApi == null)
				{
					return (false);
				}
				bResult = true;
			}
			catch (Exception e)
			{
				bResult = false;
			}
			return (bResult);
		}
	}
}
