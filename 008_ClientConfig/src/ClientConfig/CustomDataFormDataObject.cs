/*
 * Stores how custom data forms are updated and when they are shown, and saves and loads both
 * choices as attributes of the CustomDataForm element. When the installer is built, BuildMsi turns
 * them into INI and registry entries for the client. BuildMsi compares the two strings against
 * fixed positions of updateOptions and displayFormOptions, so the order of those arrays is part of
 * the behavior. OnOk and OnLoad use the same attribute names, and the two must stay in step.
 */
using System;
using System.Xml;
using System.Resources;
using CyviVia.ManagementSuite.Diagnostics;

namespace ClientConfig
{
	/// <summary>
	/// DataManager class for CustomDataForm WinClient Component
	/// </summary>
	public class CustomDataFormDataObject : ClientConfigDataObject
	{
		#region Private Members

        private string _updateMethod;
        private string _dispalyFormMethod;
		
        #endregion

        #region Public Members
		/// <summary>
		/// BuildMsi tests UpdateMethod against index 0 and DispalyFormMethod against indexes 0 and
		/// 1, so reordering these entries changes which install actions run.
		/// </summary>
		public static string[] updateOptions = new string[] { "manual", 
                                                              "automatic" };
		public static string[] displayFormOptions = new string[] { "startup", 
                                                                   "inventoryScanner",
                                                                   "cyviviaProgram" };
        public string UpdateMethod
        {
            get { return _updateMethod; }
            set { _updateMethod = value; }
        }
        public string DispalyFormMethod
        {
            get { return _dispalyFormMethod; }
            set { _dispalyFormMethod = value; }
        }

		#endregion

		#region Constructors

        public CustomDataFormDataObject()
		{
			tagName = "CustomDataForm";
			_updateMethod = "manual";
			_dispalyFormMethod = "cyviviaProgram";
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
				AppendAttribute("updateMethod", UpdateMethod);
				AppendAttribute("dispalyFormMethod", DispalyFormMethod);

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

				XmlNodeList nodes = settings.GetElementsByTagName(tagName);

				foreach (XmlNode node in nodes)
				{
					XmlAttributeCollection attributes = node.Attributes;

					XmlNode myAttribute = attributes.GetNamedItem("updateMethod");
                    // GetNamedItem returns null for a missing attribute, so .Value throws and the
                    // catch returns false. If dispalyFormMethod is the missing one, UpdateMethod
                    // has already been changed.
                    UpdateMethod = myAttribute.Value;

					attributes = node.Attributes;
                    myAttribute = attributes.GetNamedItem("dispalyFormMethod");
                    DispalyFormMethod = myAttribute.Value;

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
				// Nothing is added unless an MSI API object exists and the CustomDataForms
				// component is active, yet the method still returns true in those cases.
				if (Pm.msiApi != null)
				{
					if (Pm.IsComponentActive(ComponentType.CustomDataForms))
					{
                        // The comparison is exact and case-sensitive. Any value other than
                        // "manual", not only "automatic", takes the download branch, and a null
                        // UpdateMethod throws so the method returns false.
                        if (UpdateMethod.Equals( updateOptions[0]))
                            Pm.msiApi.AddIniFileEntry("ldcustom.ini", @"LDCLIENTDIR", "PARAMS", "i", " ");
                        else
                        {
                            // automatically download
                            // get our core name
                            string core;
                            core = GetCoreInfo.csGetCoreserverName();
                            // For a core named srv01 this gives \\srv01\ldlogon\*.frm as the
                            // PARAMS value.
                            string source = String.Format(@"\\{0}\ldlogon\*.frm", core);
                            Pm.msiApi.AddIniFileEntry("ldcustom.ini", @"LDCLIENTDIR", "PARAMS", "i", source);
                        }
						
                        if (DispalyFormMethod.Equals( displayFormOptions[0] )) //Display at Startup
						{
							// set up the registry
							Pm.msiApi.AddProperty("CustomDataRunKey", "\"[LDCLIENT]\\ldcstm32.exe\" /s",@"[LDCLIENT]\ldcstm32.exe");
							Pm.msiApi.AddRegistryValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "CyviViaCustomData", "[CustomDataRunKey]");	

						}
                        else if (DispalyFormMethod.Equals(displayFormOptions[1]) )// Open When Inventory Scanner Runs
						{
							// These three entries go to the EXECUTE WIN32 section of ldscnhlp.ini.
							// The default "cyviviaProgram" matches neither branch and adds no
							// entries.
							Pm.msiApi.AddIniFileEntry("ldscnhlp.ini", @"LDCLIENTDIR", @"EXECUTE WIN32", "LAUNCH1", @"[LDCLIENT]\ldcstm32.exe /s");
							Pm.msiApi.AddIniFileEntry("ldscnhlp.ini", @"LDCLIENTDIR", @"EXECUTE WIN32", "TIMEOUT1", @"600");
							Pm.msiApi.AddIniFileEntry("ldscnhlp.ini", @"LDCLIENTDIR", @"EXECUTE WIN32", "RUNASLOGGEDINUSER1", @"TRUE");					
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
