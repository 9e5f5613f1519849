/*
 * Keeps a table that maps each custom data form name to a file name, and saves it as numbered
 * attribute pairs on the CustomFormSent element. OnLoad rebuilds the table from those pairs. When
 * a pair lacks its _filename half, it asks GetCoreInfo for the file name. BuildMsi adds nothing
 * and reports success.
 */
using System;
using System.Xml;
using System.Collections;
using System.Resources;
using CyviVia.ManagementSuite.Diagnostics;

namespace ClientConfig
{
	/// <summary>
	/// DataManager class for CustomDataFormSender WinClient Component
	/// </summary>
	public class CustomFormSentDataObject : ClientConfigDataObject
	{

		#region Private Members

		private Hashtable _customDataFormSentList = new Hashtable();
		
        #endregion

        #region Public Members

        public Hashtable CustomDataFormSentList
        {
            get { return _customDataFormSentList; }
            set { _customDataFormSentList = value; }
        }

		#endregion

		#region Constructors

        public CustomFormSentDataObject()
		{
			tagName = "CustomFormSent";
		}
		
		#endregion
		#region Public Methods

		public override bool OnOk(System.Xml.XmlDocument settings)
		{
			bool retVal = false;

			if(!InitXmlDoc(settings))
			{
				return false;
			} 
			try
			{
                int count=0;
                foreach (DictionaryEntry item in CustomDataFormSentList)
                {
                    // An entry ("FormA", "a.frm") at position 0 becomes
                    // CustomDataFormSent0="FormA" and CustomDataFormSent0_filename="a.frm".
                    // Hashtable order is not defined, so the numbering can differ between saves.
                    string keystringcount = string.Format("CustomDataFormSent{0}", count); 
                    AppendAttribute(keystringcount, item.Key.ToString());
                    keystringcount += "_filename";
                    AppendAttribute(keystringcount, item.Value.ToString());
					count++;
                }
				FinalizeXmlDoc();
				retVal = true;
			}
			catch (Exception) 
			{
				retVal = false;
			}
			
			return retVal;
		}

		public override bool OnLoad(System.Xml.XmlDocument settings)
		{
			bool retVal = false;

			try
			{
				// A fresh table is built on each load, so any existing entries are dropped even if
				// the XML contains none.
				_customDataFormSentList = new Hashtable();
				GetCoreInfo getCoreInfo = new GetCoreInfo();

				XmlNodeList nodes = settings.GetElementsByTagName(tagName);

				foreach (XmlNode node in nodes)
				{
					XmlAttributeCollection attributes = node.Attributes;
					
					foreach (XmlNode myAttribute in attributes)
					{
						// The _filename attributes are read only as partners of their name
						// attribute. Every other attribute on the element is taken as a form name.
						if (myAttribute == null || myAttribute.Name.EndsWith("_filename") )
						{
							continue;
						}

						// Hashtable.Add throws on a repeated key, so a form name seen twice, in
						// this element or an earlier one, is kept once with its first file name.
						if (_customDataFormSentList.Contains(myAttribute.Value))
							continue;

						XmlNode fileNode = attributes[myAttribute.Name + "_filename"];

						if( fileNode != null )
							_customDataFormSentList.Add(myAttribute.Value, fileNode.Value);
						else
							_customDataFormSentList.Add(myAttribute.Value, getCoreInfo.GetCustomDataFileName(myAttribute.Value));
					}
				}
                
                retVal = true;
			}
			catch (Exception) 
			{
				retVal = false;
			}

			return retVal;
		}

		public override bool BuildMsi()
		{
			bool retVal = false;

			try
			{
				if (Pm.msiApi != null)
				{
				}

				retVal = true;
			}
			catch (Exception) 
			{
				retVal = false;
			}

			return retVal;
		}

		#endregion
	}
}
