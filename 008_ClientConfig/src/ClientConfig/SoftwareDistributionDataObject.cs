/*
 * Builds a list of registry-backed client settings from a definition file next to the assembly,
 * together with values saved in the SWDistSettings element. OnLoad picks the file, and
 * LoadSettingsFromXml turns each definition into an IRegValueClient through the factory. OnOk
 * saves each setting's value under its internal name. BuildMsi writes each integer or string
 * setting as a registry value. Both work on the list OnLoad fills, so before a load, unless
 * ClientSettings is set directly, they write nothing.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.KeyValue;
using ldPropertySheet;
using ClientRegSettings;

namespace ClientConfig
{
	/// <summary>
	/// DataManager class for SoftwareDistribution WinClient Component
	/// </summary>
	public class SoftwareDistributionDataObject : ClientConfigDataObject
	{
		public ArrayList ClientSettings
		{
			get{return _clientSettings;}
			set{_clientSettings = value;}
		}

		#region Private Members

		private ArrayList _clientSettings = new ArrayList();

		#endregion

		#region Constructors

		public SoftwareDistributionDataObject() 
		{
			tagName = "SWDistSettings";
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
                foreach (IRegValueClient regValue in ClientSettings)
                {
                    AppendAttribute(regValue.InternalName, regValue.Value);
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

		protected void LoadSettingsFromXml(string xmlFilename, XmlDocument settings)
		{
			// The saved SWDistSettings elements from the caller's document are passed to the
			// factory alongside each definition node.
			XmlNodeList nodes = settings.GetElementsByTagName(tagName);
			StreamReader sr = new StreamReader(xmlFilename);
			XmlTextReader reader = new XmlTextReader(sr);
			try
			{
			// A null XmlResolver stops the reader from fetching external DTDs or entities while
			// the file loads.
			reader.XmlResolver = null;

			XmlDocument doc = new XmlDocument();
			doc.Load(reader);

			foreach(XmlNode node in doc.SelectNodes("/configuration/setting"))
			{
				// A definition the factory rejects is traced and skipped, so one bad entry does
				// not stop the rest from loading.
				try
				{
					IRegValueClient regValue = RegValueClientFactory.CreateRegValueClient(nodes, node);
                    ClientSettings.Add(regValue);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("SoftwareDistributionDataObject - LoadSettingsFromXml() - " + ex.Message);
				}
			}

			}
			finally
			{
				reader.Close();
				sr.Close();
			}
		}

		public override bool OnLoad(System.Xml.XmlDocument settings)
		{
			bool retVal = false;
            
            // Clearing first keeps repeated loads from appending duplicate settings.
            ClientSettings.Clear();

			try
			{
                // Files are tried in order: current language prefix, then enu., then no prefix.
                // With language "deu" the first candidate is
                // deu.CyviVia.SoftwareDistributionClient.Settings.xml. Only the first file found
                // is loaded. If none exists, the list stays empty and true is returned.
                string[] languagedOrder = { ClientCfgPanelManager.GetCurrentLanguageSetting() + ".CyviVia.SoftwareDistributionClient.Settings.xml", "enu.CyviVia.SoftwareDistributionClient.Settings.xml", @"CyviVia.SoftwareDistributionClient.Settings.xml" };

				

                foreach (string xmlFilename in languagedOrder)
                {
                    string seekPath = System.IO.Path.Combine(Utility.GetAssemblyPath(Assembly.GetExecutingAssembly()), xmlFilename);
                    if (File.Exists(seekPath))
                    {
                        LoadSettingsFromXml(seekPath, settings);
                        break;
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
                    foreach (IRegValueClient regValue in ClientSettings)
                    {
                        // Type holds a full type name, so only "System.Int32" and "System.String"
                        // match, and other types are skipped. A non-numeric Int32 value throws and
                        // the method returns false, with earlier settings already added.
                        if (regValue.Type == (typeof(System.Int32).ToString()))
                        {
                            Pm.msiApi.AddRegistryValue(regValue.Key, regValue.Name, Convert.ToInt32(regValue.Value));
                        }
                        else if (regValue.Type == (typeof(System.String).ToString()))
                        {
                            Pm.msiApi.AddRegistryValue(regValue.Key, regValue.Name, regValue.Value);
                        }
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

		#endregion
	}
}
