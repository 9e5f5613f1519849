/*
 * Holds the chosen power management policy (name and identifier) and three switches, and stores
 * them as attributes of the PowerManagement element. OnOk writes the identifier under
 * SelectedPolicyIDN, the same name set as IDAttributeName. OnLoad passes that attribute through
 * ConvertIDToGuid before keeping it as SelectedPolicyGuid. The booleans round-trip because
 * bool.ToString gives "True" or "False" and Convert.ToBoolean parses them in any case.
 * ExportableType reports PolicyDef, and BuildMsi adds nothing to the installer.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.KeyValue;
using CyviVia.PWM.Data;
using InventoryPanelHelpers;
using ldPropertySheet;

namespace ClientConfig
{
	/// <summary>
	/// DataManager class for PowerManagement WinClient Component
	/// </summary>
	public class PowerManagementDataObject : ClientConfigDataObject
	{
		#region Public Properties

		public string SelectedPolicyName
		{
			get{return _selectedPolicyName;}
			set{_selectedPolicyName = value;}
		}

		public string SelectedPolicyGuid
		{
			get{return _selectedPolicyGuid;}
			set{_selectedPolicyGuid = value;}
		}

		public bool EnablePWM
		{
			get{return _enablePWM;}
			set{_enablePWM = value;}
		}

		public bool EnableTracking
		{
			get{return _enableTracking;}
			set{_enableTracking = value;}
		}

		public bool StartMonitorProgram
		{
			get{return _startMonitorProgram;}
			set{_startMonitorProgram = value;}
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// This is the file name of the script file, as referenced on client machines.
		/// </summary>
		public static string PWMScriptFileName { get { return "PWMScript.ini"; } }
        /// <summary>
        /// This is the file name of the proc script file, as referenced on client machines.
        /// </summary>
        public static string ProcScriptFileName { get { return "PWMProcScript.ini"; } }
        /// <summary>
        /// This is the file name of the wakeup script file, as referenced on client machines.
        /// </summary>
        public static string WakeUpScriptFileName { get { return  "PWMWakeUpScript.ini"; } }

		#endregion
		
		#region Private Members
						

		/// <summary>
		/// Both policy fields start empty, so OnOk writes empty attributes until a policy is
		/// chosen.
		/// </summary>
		private string _selectedPolicyName = string.Empty;
		private string _selectedPolicyGuid = "";
		private bool _enablePWM = false;
		private bool _enableTracking = false;
		private bool _startMonitorProgram = false;
        
		#endregion

		#region Constructors

		public PowerManagementDataObject() 
		{
			tagName = "PowerManagement";
			// This is the attribute under which OnOk writes SelectedPolicyGuid.
			IDAttributeName = "SelectedPolicyIDN";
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
                AppendAttribute("SelectedPolicyName", SelectedPolicyName);
                AppendAttribute("SelectedPolicyIDN", SelectedPolicyGuid);
                AppendAttribute("EnablePWM", EnablePWM.ToString());
                AppendAttribute("EnableTracking", EnableTracking.ToString());
                AppendAttribute("StartMonitorProgram", StartMonitorProgram.ToString());

				FinalizeXmlDoc();
				retVal = true;
			}
			catch (Exception ex) 
			{
				RollingLog.Log("Exception in OnOk(): " + ex.StackTrace);
				retVal = false;
			}
			
			return retVal;
		}
        public override Type ExportableType
        {
            get { return typeof(PolicyDef); }
        }

        public override bool OnLoad(System.Xml.XmlDocument settings)
		{
			try
			{
				XmlNodeList nodes = settings.GetElementsByTagName(tagName);

				foreach (XmlNode node in nodes)
				{
					XmlAttributeCollection attributes = node.Attributes;

					attributes = node.Attributes;
					// Each attribute is optional and a missing one leaves its property unchanged.
					// With several PowerManagement elements, the last one present wins.
					XmlNode nodeSelectedPolicyName = attributes.GetNamedItem("SelectedPolicyName");
					if (nodeSelectedPolicyName != null)
					{
                        SelectedPolicyName = nodeSelectedPolicyName.Value;
					}

					nodeSelectedPolicyName = attributes.GetNamedItem("SelectedPolicyIDN");
					if (nodeSelectedPolicyName != null)
					{
                        // The stored value is not the raw attribute text but whatever
                        // ConvertIDToGuid returns for it.
                        SelectedPolicyGuid = ConvertIDToGuid(nodeSelectedPolicyName.Value);
					}
					
                    nodeSelectedPolicyName = attributes.GetNamedItem("EnablePWM");
					if (nodeSelectedPolicyName != null)
					{
                        // Convert.ToBoolean accepts only true or false, in any case. Other text
                        // throws, the stack trace is logged and false is returned, with earlier
                        // properties already set.
                        EnablePWM = Convert.ToBoolean(nodeSelectedPolicyName.Value);
					}

                    nodeSelectedPolicyName = attributes.GetNamedItem("EnableTracking");
                    if (nodeSelectedPolicyName != null)
                    {
                        EnableTracking = Convert.ToBoolean(nodeSelectedPolicyName.Value);
                    }

                    nodeSelectedPolicyName = attributes.GetNamedItem("StartMonitorProgram");
                    if (nodeSelectedPolicyName != null)
                    {
                        StartMonitorProgram = Convert.ToBoolean(nodeSelectedPolicyName.Value);
                    }
				}
			}
			catch (Exception ex )
			{
				RollingLog.Log( "Exception in OnLoad(): " + ex.StackTrace );
				return false;
			}
			
			return true;
		}
        
         
		/// <summary>
		/// Copies source over destination, adds the copy to the cab and to the list of temporary
		/// files to delete later, then deletes source. If source does not exist, nothing happens.
		/// If the copy cannot be found afterwards, source is still deleted and nothing is added.
		/// </summary>
		private void AddFileToCab (string source,string destination)
		{
			if (File.Exists(source))
			{
				File.Copy (source,destination,true);
				if (File.Exists(destination))
				{
					Pm.Cab.AddFile (destination);
					Pm.NeedToDeleteCabTmpFiles.Add(destination);
				}
				File.Delete (source);
			}
  
		}

		public override bool BuildMsi()
		{
            return true;
		}

		#endregion
	}
}
