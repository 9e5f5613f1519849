/*
 * Holds a maintenance window as a start index, an end index and a days value. It persists them as
 * WriteFilter* attributes of the MaintenanceWindow element, and for the installer it writes them
 * as Window* registry values under the client's EmbeddedWriteFilter key. The constructor fills in
 * defaults through SetDefaultValues. OnLoad overrides only the attributes that are present, so
 * missing ones keep their current values.
 */
using System;
using System.Xml;
using System.Resources;
using System.Reflection;

using CyviVia.ManagementSuite.Diagnostics;

namespace ClientConfig
{
	/// <summary>
	/// DataManager class for MaintenanceWindow WinClient Component
	/// </summary>
	public class MaintenanceWindowDataObject : ClientConfigDataObject
	{
		#region Protected Members

		protected int _StartTimeIndex;
		protected int _EndTimeIndex;
		protected int _DaysOfWeek;

		#endregion

        #region Public Properties

		public int StartTimeIndex
		{
			get{return _StartTimeIndex;}
			set{_StartTimeIndex = value;}
		}

		public int EndTimeIndex
		{
			get{return _EndTimeIndex;}
			set{_EndTimeIndex = value;}
		}

		public int DaysOfWeek
		{
			get{return _DaysOfWeek;}
			set{_DaysOfWeek = value;}
		}

		#endregion
		

		#region Private Members

		private ResourceManager _resources = new ResourceManager("PanelManager.Resource1", Assembly.GetExecutingAssembly());

		#endregion

		#region Constructors

		public MaintenanceWindowDataObject() 
		{
            tagName = "MaintenanceWindow";
            SetDefaultValues();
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
                // OnLoad reads these attribute names. BuildMsi uses different registry value names
                // that map one to one: WriteFilterStartTime to WindowStartTime, WriteFilterEndTime
                // to WindowEndTime, WriteFilterDaysEnabled to WindowDaysEnabled.
                AppendAttribute("WriteFilterStartTime", StartTimeIndex.ToString());
                AppendAttribute("WriteFilterEndTime", EndTimeIndex.ToString());
                AppendAttribute("WriteFilterDaysEnabled", DaysOfWeek.ToString());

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

		public override bool OnLoad(System.Xml.XmlDocument settings)
		{
			try
			{
				XmlNodeList nodes = settings.GetElementsByTagName(tagName);

				foreach (XmlNode node in nodes)
				{
					XmlAttributeCollection attributes = node.Attributes;

					XmlNode myAttribute = attributes.GetNamedItem("WriteFilterStartTime");
					// An absent attribute keeps the current value. A non-numeric one throws, the
					// stack trace is logged and false is returned, with earlier attributes already
					// applied.
					if (myAttribute != null)
					{
						StartTimeIndex = Convert.ToInt32(myAttribute.Value);
					}

					myAttribute = attributes.GetNamedItem("WriteFilterEndTime");
					if (myAttribute != null)
					{
						EndTimeIndex = Convert.ToInt32(myAttribute.Value);
					}

					myAttribute = attributes.GetNamedItem("WriteFilterDaysEnabled");
					if (myAttribute != null)
					{
						DaysOfWeek = Convert.ToInt32(myAttribute.Value);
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

		public override bool BuildMsi()
		{
			bool retVal = false;

			try
			{
				// Without an MSI API object no registry values are written, yet the method returns
				// true.
				if (Pm.msiApi != null)
				{
					string key = @"SOFTWARE\CyviVia\ManagementSuite\WinClient\EmbeddedWriteFilter";
					Pm.msiApi.AddRegistryValue(key, "WindowStartTime", StartTimeIndex);
					Pm.msiApi.AddRegistryValue(key, "WindowEndTime", EndTimeIndex);
					Pm.msiApi.AddRegistryValue(key, "WindowDaysEnabled", DaysOfWeek);
				}

				retVal = true;
			}
			catch (Exception) 
			{
				retVal = false;
			}

			return retVal;
		}
		public override void SetDefaultValues()
		{
            // Also called by the constructor. Calling it later resets all three values and
            // discards anything loaded.
            _StartTimeIndex = 4;
            _EndTimeIndex = 255;
            _DaysOfWeek = 127;
		}

		#endregion
	}
}
