/*
 * Keeps agent configurations in step across the settings XML, the ClientConfig database table and
 * the deployment files written to the ldlogon share. One manager owns a fixed set of data objects,
 * one per settings area, and all of them read and write the shared `settings` XmlDocument.
 * GetPanelManager or LoadPanelManager picks the OS-specific manager, and OnLoad lets every data
 * object read its section. OnOk validates the UI panels, copies panel values into the data objects
 * and saves through AddConfiguration; CreateIni and BuildMsiFromDataObject later turn the data
 * objects into the INI and MSI files. Static helpers look up, rename, mark as default and delete
 * configurations by name or id, and `componentState` holds the on/off flags for each
 * ComponentType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.SimpleMsi;
using CyviVia.ManagementSuite.PanelObjectInterface;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.ldPropertySheet;
using CyviVia.ManagementSuite.Database;
using CyviVia.Alerting;
using CyviVia.ManagementSuite.ConfigWriter;
using RollingLog = CyviVia.ManagementSuite.Diagnostics.RollingLog;

namespace ClientConfig
{
	/// <summary>
	/// Serves as the Windows manager and as the base for the per-OS managers returned by
	/// GetPanelManager. Its virtual members let those subclasses change component flags and the OK
	/// and load steps.
	/// </summary>
	public class ClientCfgPanelManager : CyviVia.ManagementSuite.PanelObjectInterface.PanelManager
	{
		/// <summary>
		/// Length of componentState. Every ComponentType value cast to int and used as an index
		/// must be below this count, or the array access throws IndexOutOfRangeException.
		/// </summary>
		protected static int NumberOfComponentTypes = 24;


		/// <summary>
		/// First number used for the FILE keys that AddCustomDataFormsToIniFile writes, so the keys
		/// run FILE10000, FILE10001 and so on.
		/// </summary>
		private const int RESERVED_FORM_FILE_NUMBER = 10000;
		/// <summary>
		/// First number for the paired FILE and EXEC keys in AddCertificatesToIniFile. It matches
		/// the other two starts without a clash, because each of the three writes to its own INI
		/// section.
		/// </summary>
		private const int RESERVED_TRUSTED_CERT_NUMBER = 10000;
		/// <summary>
		/// First number for the FILE keys in the Application Healing Files section that
		/// AddArlsToIniFile writes.
		/// </summary>
		private const int RESERVED_ARLS_NUMBER = 10000;
		
		/// <summary>
		/// Settings XML shared by every data object. OnLoad fills it from EConfig.Settings,
		/// BuildXmlFromDataObject writes each object's section back into it, and the INI helpers
		/// read elements from it by tag name.
		/// </summary>
		private XmlDocument _settings;
		/// <summary>
		/// Set by BuildMsiFromDataObject to the MSI being built, so data objects can reach it
		/// through this manager during BuildMsi. The using block disposes that instance when the
		/// build ends.
		/// </summary>
		private SimpleMsi _msiApi;
		/// <summary>
		/// ValidatePanels uses this dialog, or PropertySheet when the dialog is null, to bring the
		/// first failing panel into view.
		/// </summary>
		private ldPropertySheetDialog _dialog;
		private ldPropertySheetCtrl _ldPropertSheet;
		
		protected bool _NETActive;
		protected NETInstallOption _NETInstallOption;

		protected ResourceManager resources;
		private static string _ldlogonDir = "";
		/// <summary>
		/// Every data object in a fixed order. OnLoad, EnableProducts, UpdateIniFromDataObjects,
		/// BuildMsiFromDataObject and GetBehaviorsTable all walk them in this order.
		/// </summary>
		protected ClientConfigDataObject[] _dataObjects = null;
		public bool CreateConfigFilesOnly = false; // When true, only Cert files will be copied along with the new config INI
		/// <summary>
		/// One on/off flag per ComponentType, all false until a *Active setter or SetComponentState
		/// changes them. IsComponentActive reads them when the INI Products entries are written.
		/// </summary>
		protected bool[] componentState = new Boolean[NumberOfComponentTypes];
		public bool InstallCyviViaProgramGroup = true;
		public StartDataObject startDataObject = new StartDataObject();
		public RC_AgentSecureDataObject rc_AgentSecureDataObject = new RC_AgentSecureDataObject();
		public PanelManager.AgentSettings.RebootSettingsDataObject rebootOptionsDataObject = new PanelManager.AgentSettings.RebootSettingsDataObject();
        public AppHealingListDataObject appHealingListDataObject = new AppHealingListDataObject();
		public IndicatorDataObject indicatorDataObject = new IndicatorDataObject();
        public WhatToAllowDataObject whatToAllowDataObject = new WhatToAllowDataObject();
		public SoftwareDistributionDataObject swdSettingsDataObject = new SoftwareDistributionDataObject();
		public CustomDataFormDataObject customDataFormDataObject = new CustomDataFormDataObject();
		public CustomFormSentDataObject customFormSentDataObject = new CustomFormSentDataObject();
		public PanelManager.AgentSettings.DistAndPatchDataObject distAndPatchDataObject = new PanelManager.AgentSettings.DistAndPatchDataObject();
        public BDAntiVirusDataObject bdAntivirusDataObject = new BDAntiVirusDataObject();
		public FirewallDataObject firewallDataObject = new FirewallDataObject();
		public RadiusDataObject radiusDataObject = new RadiusDataObject();
		public PanelManager.AgentSettings.CustomVariableSettingsDataObject customVariablesSettingsDataObject = new PanelManager.AgentSettings.CustomVariableSettingsDataObject();
		public RealTimeInventoryDataObject realtimeinventoryDataObject = new RealTimeInventoryDataObject();
		public AgentWatcherDataObject agentWatcherDataObject = new AgentWatcherDataObject();
        public EventingDataObject eventingDataObject = new EventingDataObject();
		public PanelManager.AgentSettings.EndPointSecurityDataObject epsDataObject = new PanelManager.AgentSettings.EndPointSecurityDataObject();
		public PowerManagementDataObject powerManagementDataObject = new PowerManagementDataObject();
		public TenantDataObject tenantDataObject = new TenantDataObject();
		public PanelManager.AgentSettings.InventorySettingsDataObject inventorySettingsDataObject = new PanelManager.AgentSettings.InventorySettingsDataObject();
		public PanelManager.AgentSettings.ClientConnectivityDataObject clientConnectivityDataObject = new PanelManager.AgentSettings.ClientConnectivityDataObject();
		public PanelManager.AgentSettings.PortalManagerSettingsDataObject portalManagerSettingsDataObject = new PanelManager.AgentSettings.PortalManagerSettingsDataObject();
		public PanelManager.AgentSettings.AdaptiveSettingsDataObject adaptiveSettingsDataObject = new PanelManager.AgentSettings.AdaptiveSettingsDataObject();
        public PanelManager.AgentSettings.OtherSecuritySettingsDataObject otherSecurityDataObject = new PanelManager.AgentSettings.OtherSecuritySettingsDataObject();
        public PanelManager.AgentSettings.PWMSettingsDataObject pwmDataObject = new PanelManager.AgentSettings.PWMSettingsDataObject();
        /// <summary>
        /// Configuration record being edited. LoadPanelManager swaps in the record loaded from the
        /// database, and SaveConfiguration copies the tenant and rebuild flags into it before
        /// saving.
        /// </summary>
        public EClientConfig EConfig = new EClientConfig();

		public ClientCfgPanelManager() : base()
		{
			// Starts an empty document with a doctype and a Settings root element, so a new
			// configuration has a root for the data objects to write under.
			_settings = new XmlDocument();
			XmlDocumentType newNode = _settings.CreateDocumentType("ClientConfigurationSettings",null,null,null);
			_settings.AppendChild(newNode);
			_settings.AppendChild(_settings.CreateElement("Settings"));
			// Resource table for the message box titles and error texts shown by this manager.
			resources = new ResourceManager("PanelManager.Resource1",System.Reflection.Assembly.GetExecutingAssembly());
			EConfig.OSType = OSType.Windows;
			EConfig.PanelManager = this;
			for (int i = 0; i < NumberOfComponentTypes; i++)
			{
				componentState[i] = false;
			}
			_dataObjects = null;
			// Lists 26 data objects. Their position in this array sets the order of every later
			// pass over them, including the load pass and the later sync pass in OnLoad.
			ClientConfigDataObject[] dataObjArray = new ClientConfigDataObject[] {
																			this.startDataObject,
																			this.powerManagementDataObject,
																			this.rebootOptionsDataObject,
																			this.appHealingListDataObject,
																			this.rc_AgentSecureDataObject,
																			this.indicatorDataObject,
																			this.whatToAllowDataObject,
																			this.swdSettingsDataObject,
																			this.customDataFormDataObject,
																			this.customFormSentDataObject,
																			this.distAndPatchDataObject,
																			this.bdAntivirusDataObject,
																			this.firewallDataObject,
																			this.customVariablesSettingsDataObject,
																			this.realtimeinventoryDataObject,
																			this.agentWatcherDataObject,
																			this.radiusDataObject,   
                                                                            this.eventingDataObject,
																			this.epsDataObject,
																			this.tenantDataObject,
																			this.inventorySettingsDataObject,
																			this.clientConnectivityDataObject,
																			this.portalManagerSettingsDataObject,
																			this.adaptiveSettingsDataObject,
																			this.otherSecurityDataObject,
																			this.pwmDataObject
																		  };
			_dataObjects = dataObjArray;
			// Each data object gets a back-reference to this manager through Pm.
			foreach(ClientConfigDataObject d in _dataObjects)
				d.Pm = this;
		}

		/// <summary>
		/// Native call that releases a buffer allocated by NetShareGetInfo.
		/// </summary>
		[DllImport("netapi32.dll", ExactSpelling = true)]
		public static extern int NetApiBufferFree(
			IntPtr bufptr);

		/// <summary>
		/// Native call that fills bufptr with share information for the requested level. Level 502
		/// matches the SHARE_INFO_502 layout below.
		/// </summary>
		[DllImport("netapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int NetShareGetInfo(
			string serverName,
			string netname,
			uint level,
			ref IntPtr bufptr);
		/// <summary>
		/// Sequential layout and the Auto character set let a pointer returned by NetShareGetInfo
		/// be marshalled field by field into this struct, with strings as native wide strings.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]

		internal struct SHARE_INFO_502 
		{
			public string shi502_netname;
			public int    shi502_type;
			public string shi502_remark;
			public int    shi502_permissions;
			public int    shi502_max_uses;
			public int    shi502_current_uses;				
			public string shi502_path;
			public string shi502_passwd;
			public int    shi502_reserved;
			public IntPtr shi502_security_descriptor; 
 		}

		public static ClientCfgPanelManager GetPanelManager(OSType osType)
		{
			// Same as the two-argument overload with an empty name.
			return GetPanelManager(osType, "");
		}

		public static ClientCfgPanelManager GetPanelManager(OSType osType, string name)
		{
			// Known non-Windows and embedded OS types get their own manager class. Every other
			// value falls through to the base class, whose constructor sets Windows, so that
			// branch copies the requested OS type into EConfig.
			if ( OSType.Macintosh == osType )
				return new MacClientCfgPanelManager();
			else if ( OSType.Linux == osType )
				return new LinuxClientCfgPanelManager();
			else if ( OSType.AIX == osType )
				return new AIXClientCfgPanelManager();
			else if ( OSType.HPUX == osType )
				return new HPUXClientCfgPanelManager();
			else if ( OSType.Solaris == osType )
				return new SolarisClientCfgPanelManager();
			else if ( OSType.LinuxEmbedded == osType )
				return new LinuxEmbeddedClientCfgPanelManager();
			else if ( OSType.WinEmbedded == osType )
				return new WinEmbeddedClientCfgPanelManager();
			else
			{
				ClientCfgPanelManager winManager = new ClientCfgPanelManager();
				winManager.EConfig.OSType = osType;
				return winManager;
			}
		}

		public static ClientCfgPanelManager LoadPanelManager(OSType osType, EClientConfig ecc, bool alreadyAudited)
		{
			// The OS type picks the manager, and the loaded record replaces the fresh EConfig
			// before OnLoad runs. This order matters because OnLoad reads EConfig.Settings and
			// Tenant_Idn; the null hashtable means no UI panels take part.
			ClientCfgPanelManager curPanelManager = GetPanelManager(osType);
			curPanelManager.EConfig = ecc;
            curPanelManager.EConfig.AlreadyAudited = alreadyAudited;
			curPanelManager.OnLoad(null);
			return curPanelManager;
		}

		public XmlDocument settings
		{
			get { return _settings; }
			set { _settings = value; }
		}
		public SimpleMsi msiApi
		{
			get { return _msiApi; }
			set { _msiApi = value; }
		}
		public ldPropertySheetDialog Dialog
		{
			get { return _dialog; }
			set { _dialog = value; }
		}
		public ldPropertySheetCtrl PropertySheet
		{
			get { return _ldPropertSheet; }
			set { _ldPropertSheet = value; }
		}

		public ClientConfigDataObject[] DataObjects
		{
			get { return _dataObjects; }
			set { _dataObjects = value; }
		}

		public static string GetLdlogonPath()
		{
			return DB.LDLogonPath;
		}
		public static string LDLogonDir
		{
            get 
            {
                // A non-empty override wins. Setting it to an empty string falls back to the
                // database path again.
                if (_ldlogonDir.Length > 0)
                {
                    return _ldlogonDir;
                }
                else
                {
                    return GetLdlogonPath();
                }
            }
			set { _ldlogonDir = value; }
		}
		public string CoreName
		{
			// Forwards to the client connectivity data object, which holds the core name.
			get { return clientConnectivityDataObject.GetCoreName(); }
		}
		public bool TrustAgentActive
		{
			// Write-only flag setters like this one only store into componentState. The values are
			// read back through IsComponentActive when the INI is built.
			set { componentState[(int) ComponentType.TrustAgent] = value; }
		}
		public virtual bool XddActive
		{
			set { componentState[(int) ComponentType.Xdd] = value; }
		}
		public bool SoftwareDistributionActive
		{
			set { componentState[(int) ComponentType.SoftwareDistribution] = value; }
		}
		public bool NETActive
		{
			// Reports true in every case, so SetIncludeNET always writes 1 for the IncludeNET
			// registry value.
			get { return true; }
		}
		public NETInstallOption NETInstallOption
		{
			get { return _NETInstallOption; }
			set { _NETInstallOption = value;}
		}
		public virtual bool CustomDataFormsActive
		{
			set { componentState[(int) ComponentType.CustomDataForms] = value; }
		}
		public bool RemoteControlActive
		{
			set { componentState[(int) ComponentType.RemoteControl] = value; }
		}
		public bool ProfileMigrationActive
		{
			set { componentState[(int) ComponentType.ProfileMigration] = value; }
		}
		public bool BDAntiVirusMacActive
		{
			set { componentState[(int)ComponentType.BDAntiVirusMac] = value; }
		}
		public bool BDAntiVirusActive
		{
			set { componentState[(int)ComponentType.BDAntivirus] = value; }
		}
		public virtual bool EndpointSecurityActive
		{
			set { componentState[(int)ComponentType.EndPointSecurity] = value; }
		}
		public bool RTBaseActive
		{
			set { componentState[(int)ComponentType.RTBase] = value; }
		}
		public bool RTPlusActive
		{
			set { componentState[(int)ComponentType.RTPlus] = value; }
		}
		public bool RadiusActive
		{
			set { componentState[(int) ComponentType.Radius] = value; }
		}
		public bool IsComponentActive(ComponentType componentType)
		{
			// ComponentType.None counts as active without touching the array; any other value
			// indexes componentState directly.
			return (componentType != ComponentType.None) ? componentState[(int) componentType] : true;
		}
		public void SetComponentState(ComponentType componentType, bool IsActive)
		{
			// Writes the flag directly. Unlike IsComponentActive, None gets no special case here.
			this.componentState[(int)componentType] = IsActive;
		}
		public virtual bool PowerManagementActive
		{
			get { return componentState[(int) ComponentType.PowerManagement]; }
			set { componentState[(int) ComponentType.PowerManagement] = value; }
		}
		public virtual bool TenantPanelActive
		{
			set { componentState[(int)ComponentType.MultiTenant] = value; }
		}
        public bool HardwarePasswordManagerActive
        {
            set { componentState[(int)ComponentType.HardwarePasswordManager] = value; }
        }
		public bool EMPActive
		{
			get { return componentState[(int)ComponentType.EMP]; }
			set { componentState[(int)ComponentType.EMP] = value; }
		}
		public virtual bool PortalManagerActive
		{
			set { componentState[(int)ComponentType.PortalManager] = value; }
		}

		private CyviVia.ManagementSuite.SimpleMsi.CabFile _cab = null;
		public CyviVia.ManagementSuite.SimpleMsi.CabFile Cab
		{
			get
			{
				// Created on first access only. BuildMsiFromDataObject adds a cab to the MSI only
				// when the backing field is non-null, meaning some code has read Cab.
				if (_cab == null)
				{
					_cab = new CyviVia.ManagementSuite.SimpleMsi.CabFile();
				}
				return _cab;
			}
		}

		//Local variable for holding "NeedToDeleteCabTmpFiles"
		System.Collections.ArrayList _needToDeleteCabTmpFiles = null;
		/// <summary>
		/// Paths registered here are deleted by BuildMsiFromDataObject after the cab has been added
		/// to the MSI.
		/// </summary>
		public System.Collections.ArrayList NeedToDeleteCabTmpFiles
		{
			get 
			{
				//If the List is null, then instantiate it
				if(_needToDeleteCabTmpFiles == null)
				{
					_needToDeleteCabTmpFiles = new System.Collections.ArrayList();
				}
				return _needToDeleteCabTmpFiles;
			}
		}

		/// <summary>
		/// Get the current language used for localization.
		/// </summary>
		/// <returns>International string (such as 'CHS')</returns>
		public static string GetCurrentLanguageSetting()
		{
			// Returns null when the key or the CurrentLanguage value is missing; otherwise the
			// value is converted with ToString.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Intel");
			if (key == null)
				return null;
			object curLang = key.GetValue("CurrentLanguage");
			key.Close();
			return (curLang != null) ? curLang.ToString() : null;
		}

		/// <summary>
		/// Set the current culture and UI culture depending on the
		/// current language. This function does nothing if language packs are not installed.
		/// </summary>
		private void SetCurrentLanguage()
		{
			string curLang = GetCurrentLanguageSetting();
			if (curLang != null)
			{
				curLang = curLang.ToUpper();
				if (curLang.Equals("ENU"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-us");
				else if (curLang.Equals("CHS"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-CN");
				else if (curLang.Equals("CHT"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-TW");
				else if (curLang.Equals("FRA"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
				else if (curLang.Equals("DEU"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				else if (curLang.Equals("ITA"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
				else if (curLang.Equals("JPN"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ja-JP");
				else if (curLang.Equals("PTB"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
				else if (curLang.Equals("ESP"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
				else if (curLang.Equals("KOR"))
					Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ko-KR");
				Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
			}
		}

		private bool SaveConfiguration()
		{
			// Used by AddConfiguration. It returns true unless SaveToDB throws, and
			// AddConfiguration catches such an exception and turns it into a false result.
			RollingLog.Log("Entering ClientCfgPanelManager.UpdateConfiguration for " + this.EConfig.Name);

			if (CreateConfigFilesOnly)
			{
				RollingLog.Log ("UpdateConfiguration: CreateConfigFilesOnly was set to true, skipping SaveToDB...");
			}
			else
			{
                // The tenant chosen in the tenant panel goes into the record, and PanelManager
                // points back here, before the save runs.
                EConfig.Tenant_Idn = this.tenantDataObject.SelectedTenantID;
				EConfig.RebuildConfigs = true;	// caught in EClientConfig.SaveData, forces rebuild of config files
                EConfig.LocalSave = true;
                EConfig.PanelManager = this;

                // Saves at System level. The string that SaveToDB returns is not checked on this
                // path.
                EConfig.SaveToDB(false, DBLoadSaveLevel.System);
			}
			return true;
		}

		public static bool DeleteConfiguration(string configurationName)
		{
			try
			{
				// The row is deleted first, then the files. File errors are caught inside
				// DeleteConfigurationFiles and only make it return false, so here only database
				// errors lead to a false result.
				CyviViaDatabase db = CyviViaDatabase.Get();
				db.ExecuteNonQueryP("DELETE FROM ClientConfig WHERE Name = ?", configurationName);
				DeleteConfigurationFiles(configurationName);
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception deleting a record from ClietnConfig table " + e.Message);
				return false;
			}
			return true;
		}

		public static bool DeleteConfigurationFiles(string name)
		{
			try
			{
				// Deletes run in this order. File.Delete ignores a missing file but throws when
				// the folder is missing or the file is in use; the first exception skips the
				// remaining deletes and the method returns false.
				File.Delete(Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".ini"));
				DeleteConfigurationFilesWindows(name);
				DeleteConfigurationFilesMac(name);
				DeleteConfigurationFilesLinux(name);
				DeleteConfigurationFiles8021x(name);
				DeleteConfigurationFilesPortal(name);
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception deleting configuration " + e.Message);
				return false;
			}
			return true;
		}

		private static void DeleteConfigurationFilesWindows(string name)
		{
			File.Delete(Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".msi"));
		}

		private static void DeleteConfigurationFilesMac(string name)
		{
            // Resolves the folder with GetLdlogonPath rather than LDLogonDir, and checks each
            // package form before deleting it.
            string macFolder = Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), "mac");
			string file = Path.Combine(macFolder, name);
			if (File.Exists(file + ".ini"))
				File.Delete(file + ".ini");
			if (File.Exists(file + ".mpkg.zip"))
				File.Delete(file + ".mpkg.zip");
			if (File.Exists(file + ".pkg.zip"))
				File.Delete(file + ".pkg.zip");
			if (File.Exists(file + ".dmg"))
				File.Delete(file + ".dmg");
		}

		private static void DeleteConfigurationFilesLinux(string name)
		{
			File.Delete(Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".sh"));
		}

		private static void DeleteConfigurationFiles8021x(string name)
		{
			// For a configuration named Lab this deletes "AgentBehaviors\Lta8021x Lab.xml" under
			// the ldlogon path. The space before the name is part of the file name.
			File.Delete(Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), "AgentBehaviors\\Lta8021x " + name + ".xml"));
		}

		private static void DeleteConfigurationFilesPortal(string name)
		{
			// The portal file can exist in two places, at the ldlogon root and under
			// AgentBehaviors, and both are removed.
			File.Delete(Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), "PortalConfig " + name + ".xml"));
			File.Delete(Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), "AgentBehaviors\\PortalConfig " + name + ".xml"));
		}

		//Check if Configuration is scheduled
		public static bool IsConfigurationScheduled(int configIdn)
		{
			// Starts at true, so a failed query reports the configuration as scheduled. For idn 42
			// the task row is searched under CFG_NAME "AgentConfig 42".
			bool result = true;
			string configTargetStr = string.Format("AgentConfig {0}", configIdn);
			try
			{
				int count = CyviViaDatabase.Get().ExecuteScalarP("select count(LD_TASK_CONFIG_IDN) from LD_TASK_CONFIG where CFG_NAME = ?", configTargetStr);
				result = count > 0 ? true : false;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Exception determining if configuration is scheduled " + e.Message);
			}
			return result;
		}

		public static bool Rename(string newname, EClientConfig config, bool showui)
		{
			bool retVal = false;

			// An invalid name returns false without touching the record; the message box appears
			// only when showui is set.
			if (!IsNameValid(newname))
			{
				if(showui)
					InvalidNameMessage();
			}
			else
			{
				string oldName = config.Name;
				// The record is renamed in place before the save. An empty or null result from
				// SaveToDB means the save failed, so the old name is restored.
				config.Name = newname;
				config.RebuildConfigs = true;
				retVal = !string.IsNullOrEmpty(config.SaveToDB(false, DBLoadSaveLevel.System));
				if (!retVal)
				{
					config.Name = oldName;
					if(showui)
						NameAlreadyExistsMessage();
				}
				else
					RenameXDDConfigFile(oldName, newname);
			}
			return retVal;
		}

		// Renames the XDD config file along with the configuration
		private static bool RenameXDDConfigFile(string oldName, string newName)
		{
			bool retVal = false;
			try
			{
				// Both paths sit in the xddconfigfiles folder; for example "Old" and "New" map to
				// xddconfigfiles\Old.xml and xddconfigfiles\New.xml.
				string oldFilePath = Path.Combine(DB.LDLogonPath, string.Format(@"xddconfigfiles\{0}.xml", oldName));
				string newFilePath = Path.Combine(DB.LDLogonPath, string.Format(@"xddconfigfiles\{0}.xml", newName));
				//copy the file over then delete the old
				File.Copy(oldFilePath, newFilePath, true); //copy the file to the new name
				File.Delete(oldFilePath);       //delete the old
				
				retVal = true;
			}
			catch (Exception)
			{
				// We don't really care if it worked or not, the user should not
				// know about this.. 
			}
			return retVal;
		}

		private static bool IsWindowsType(int osType)
		{
		  // simplified to use ints so the webconfig transfer object in PWM.Data does not need to be referenced
		  // this eliminates a circular reference issue with the project files
			return ( (1 == osType) || (8 == osType) );
		}

		private static bool IsServerType(int osType)
		{
			return (6 == osType);
		}

		public static bool SetDefaultConfiguration(string name, bool setDefault, OSType osType)
		{
			// Matches both name and OS type, so a config with the same name for another OS is not
			// affected.
			List<Exportable> configs = Exportable.LoadFromDBByFilter(typeof(EClientConfig), DBLoadSaveLevel.System, "Name = ? AND OSType = ?", name, (int)osType);
			if (configs.Count == 0)
			{
				RollingLog.Log("SetDefaultConfiguration error: can't find {0}, ostype {1}", name, osType);
				return false;
			}
				
			EClientConfig config = configs[0] as EClientConfig;

			// is this config already default?
			if (config.DefaultConfig > 0)
				return true;

			config.DefaultConfig = 1;
			return !string.IsNullOrEmpty(config.SaveToDB(DBLoadSaveLevel.System));
		}

		public static Hashtable GetConfigurations()
		{
			return GetConfigurations(null);
		}

		public static Hashtable GetConfigurations(string configurationName)
        {
			Hashtable configurations = new Hashtable();
			try
			{
				bool licenseType = ClientConfigPanelObject.IsLicensePatchOnly();

				List<Exportable> ecs;
				// A null or empty name lists every configuration; otherwise only rows whose Name
				// equals the trimmed name are loaded.
				if (string.IsNullOrEmpty(configurationName))
					ecs = Exportable.EnumerateInDB(typeof(EClientConfig));
				else
					ecs = Exportable.LoadFromDBByColumn(typeof(EClientConfig), "Name", configurationName.Trim());

				foreach (EClientConfig config in ecs)
				{
					// Keyed by Name. Hashtable.Add throws on a repeated name, and the catch below
					// then returns null for the whole call.
					configurations.Add(config.Name, config);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("GetConfigurations failed: " + e.ToString());
				return null;
			}
			return configurations;
        }


		/// <summary>
		/// Gets the config that is marked for specified os as default in the DB, if there isn't one
		/// Fixes them by choosing the first in the list as default.
		/// </summary>
		/// <param name="osType">Os of the config</param>
		/// <returns>Default EClientConfig</returns>
		public static EClientConfig GetDefaultConfiguration(OSType osType)
		{
			return EClientConfig.GetDefaultConfiguration(osType);
		}

		public static string GetConfigurationName(int idn)
		{
			// Stays empty when no row matches, the Name column is NULL or the query throws.
			string configName = "";
			try
			{
				DataRow row = CyviViaDatabase.Get().ExecuteRowP("select Name from ClientConfig where ClientConfig_idn = ?", idn);
				if (row != null) 
				{
					// Need to check for a null name
					configName = ( Convert.IsDBNull( row["Name"] ) ) ? "" : row["Name"].ToString();
				}
			}
			catch (Exception error)
			{
				Trace.WriteLine("Exception retrieving configuration Name " + error.Message);
			}
			return configName;
		}
    
		public static string GetConfigurationTargetDir(int idn)
		{
			string targetDir = "";
			try
			{
				// The static mutex makes concurrent callers in this process run the lookup and the
				// XML parse one at a time. The finally block releases it on every path out of the
				// try.
				_mut.WaitOne();
				DataRow row = CyviViaDatabase.Get().ExecuteRowP("select Settings from ClientConfig where ClientConfig_idn = ?", idn);
				if (row != null) 
				{
					string settings = row["settings"].ToString().Trim(); 
					// Parses the stored Settings XML and lets a fresh StartDataObject read it, so
					// TargetDir comes from the same parser the editor uses. Malformed XML throws,
					// is traced, and leaves the result empty.
					XmlDocument domToUse = new XmlDocument();
					domToUse.LoadXml(settings);
					StartDataObject startObj = new StartDataObject();
					startObj.OnLoad(domToUse);
					targetDir = startObj.TargetDir;
				}
			}
			catch (Exception error)
			{
				Trace.WriteLine("Exception retrieving configuration Name " + error.Message);
			}
            finally { _mut.ReleaseMutex(); }

			return targetDir;
		}

		public static int GetConfigurationIdnFromName(string name)
		{
		    // Stays -1 when no row exists, the id is NULL or the query throws.
		    int idn = -1;
			try 
			{
				DataRow row = CyviViaDatabase.Get().ExecuteRowP("select ClientConfig_idn from ClientConfig where name = ?", name);

				if (row != null) 
				{
					idn = (Convert.IsDBNull(row["ClientConfig_idn"])) ? -1 : Convert.ToInt32(row["ClientConfig_idn"]);
				}
			}
			catch (Exception error)
			{
				Trace.WriteLine("Exception retrieving configurations " + error.Message);
			}
			return idn;
		}

		public static bool IsConfigurationNameDefault(string name)
		{
			bool result = false;

			try 
			{
				DataRow row = CyviViaDatabase.Get().ExecuteRowP("select DefaultConfig from ClientConfig where name = ?", name);

				if (row != null) 
				{
					// Any DefaultConfig value above zero counts as default; NULL counts as not
					// default.
					result = (Convert.IsDBNull(row["DefaultConfig"])) ? false : Convert.ToInt32(row["DefaultConfig"]) > 0;
				}
			}
			catch (Exception error)
			{
				Trace.WriteLine("Exception retrieving configurations " + error.Message);
			}
			return result;
		}

		protected void AddCertificatesToIniFile(string file)
		{
			int idx = RESERVED_TRUSTED_CERT_NUMBER;
			//create the file section and the section of commands to execute
			//Add the cert files to the file section, and the rainstall command to the command section
			XmlNodeList certNodeList = settings.GetElementsByTagName("Agent_AuthenticationSettings");
			// certNames decides everything here. A null list writes nothing, and each certificate
			// adds a FILE key and an EXEC key with the same number.
			string[] certNames = clientConnectivityDataObject.GetTrustedCertificateListString();

			if (certNames != null)
			{
				INIParser iniParser = new INIParser(file, "Common Base Agent Files");
				foreach( string certName in certNames )
				{
					iniParser.SectionName = "Common Base Agent Files";
					iniParser.csWritePrivateProfileString( string.Format("FILE{0}",idx), certName);
					iniParser.SectionName = "Common Base Agent Post Copy";
					// The counter moves only here, so FILE and EXEC stay paired. For certificates
					// a.cer and b.cer: FILE10000=a.cer and EXEC10000 runs rainstall with
					// /cert=a.cer, then FILE10001 and EXEC10001 for b.cer.
					iniParser.csWritePrivateProfileString( string.Format("EXEC{0}",idx++), string.Format(@"%DEST%\rainstall.exe, /cert={0}, INSTALLONLY", certName));
				}
			}
		}
		
		protected void AddArlsToIniFile(string file)
		{
			int idx = RESERVED_ARLS_NUMBER;
			XmlNodeList arlsNodeList = settings.GetElementsByTagName("ApplicationRepairListsSettings");
			// Every attribute value of every ApplicationRepairListsSettings element becomes a FILE
			// entry. The counter runs on across elements, so the second element continues where
			// the first stopped.
			foreach (XmlNode listnode in arlsNodeList)
			{
				INIParser iniParser = new INIParser(file, "Application Healing Files");
				foreach (XmlAttribute attribute in listnode.Attributes) 
				{
					iniParser.SectionName = "Application Healing Files";
					iniParser.csWritePrivateProfileString( string.Format("FILE{0}",idx++), attribute.Value);
				}
			}
		}

		protected void SetCoreServer(string file)
		{
			// Only the first Agent_AuthenticationSettings element is read. When its CoreName
			// attribute is missing, no REG0 entry is written.
			XmlNodeList coreServerNodeList = settings.GetElementsByTagName("Agent_AuthenticationSettings");
			if (coreServerNodeList != null && coreServerNodeList.Count > 0) 
			{
				XmlAttributeCollection attrCollection = coreServerNodeList.Item(0).Attributes;
				XmlNode coreServerNode = attrCollection.GetNamedItem("CoreName");

				if (coreServerNode != null) 
				{
					INIParser iniParser = new INIParser(file, "Common Pre Copy");
					// REG0 in Common Pre Copy writes the core name as a REG_SZ value; DONOTDELETE
					// is part of the entry text.
					iniParser.csWritePrivateProfileString("REG0", string.Format("HKEY_LOCAL_MACHINE, SOFTWARE\\Intel\\CyviVia\\LDWM\\CoreServer, {0}, , REG_SZ, DONOTDELETE", coreServerNode.Value));
				}
			}
		}

		protected void SetAgentWatcherIni(string file)
		{
			XmlNodeList agentWatcherIniList = settings.GetElementsByTagName("AgentWatcher");
			if (agentWatcherIniList != null && agentWatcherIniList.Count > 0) 
			{
				XmlAttributeCollection attrCollection = agentWatcherIniList.Item(0).Attributes;
				XmlNode iniPathNode = attrCollection.GetNamedItem("iniPath");
				XmlNode iniNameNode = attrCollection.GetNamedItem("iniName");

				// Both attributes must be present and non-empty, and the iniPath file must exist
				// under the ldlogon path.
				if (iniPathNode != null && iniPathNode.Value != "" && iniNameNode != null && iniNameNode.Value != "")
				{
					// Only include the ini file if it can be found.
					if (File.Exists(Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), iniPathNode.Value)))
					{
						INIParser iniParser = new INIParser(file, "Watcher Files");
						// The entry is the source path, a comma, then the destination under
						// %DEST%. For example, iniPath watch\a.ini and iniName b.ini give
						// "watch\a.ini,%DEST%\b.ini".
						iniParser.csWritePrivateProfileString("FILE100", iniPathNode.Value + ",%DEST%\\" + iniNameNode.Value);
					}
				}

			}
		}

		protected void SetWindowsFirewall(string file)
		{
			firewallDataObject.SetSettings(file);
		}
		protected void InstallRCDrivers(string file)
		{
		}
		protected void AddCustomDataFormsToIniFile(string file)
		{
			int idx = RESERVED_FORM_FILE_NUMBER;
			XmlNodeList custDataUpdateList = settings.GetElementsByTagName("CustomDataForm");
			bool updateMethodIsManual = false;

			// First pass: stops at the first form whose updateMethod is "manual" (case-sensitive).
			// Forms without the attribute are skipped.
			foreach (XmlNode node in custDataUpdateList)
			{
				XmlAttribute attribute = (XmlAttribute)node.Attributes.GetNamedItem("updateMethod");
				if (attribute == null)
					continue;
				if (attribute.Value.Equals("manual"))
				{
					updateMethodIsManual = true;
					break;
				}
			}

			// if at least one Data Collection Form has an update method of "manual" then
			//   the agent send list should be included in the MSI. Agents will then not
			//   update their send list and will only pick up the new Data Collection Forms
			//   when they are sent via Set Data Form Up.
			//   NOTE: indivDataCollNode represents the send lists in the form of <CustomFormSent> nodes

			if ( updateMethodIsManual )
			{
				custDataUpdateList = settings.GetElementsByTagName("CustomFormSent");
				foreach (XmlNode indivDataCollNode in custDataUpdateList)
				{
					INIParser iniParser = new INIParser(file, "Data Collection Forms Files");
					foreach (XmlAttribute attr in indivDataCollNode.Attributes) 
					{
						// Each attribute value is resolved to a form file name. A null result adds
						// nothing and does not use up a FILE number.
						GetCoreInfo coreInfo = new GetCoreInfo();
						string dataCollectionFileName = coreInfo.GetCustomDataFileName(attr.Value);
						if(dataCollectionFileName != null)
						{
							iniParser.SectionName = "Data Collection Forms Files";
							iniParser.csWritePrivateProfileString( string.Format("FILE{0}",idx++), dataCollectionFileName);
						}
					}
				}
			}
		}
		public static void WriteExistingIni(INIParser parser, string key, string value)
		{
			// Overwrites the key only when reading it from the current section gives something
			// other than an empty string, so keys the template lacks are not added.
			if (string.Empty != parser.csGetPrivateProfileString(key))
			{
				parser.csWritePrivateProfileString(key, value);
			}
		}
        
		private bool EnableProductsFromDataObjects(INIParser parser)
		{
			if (_dataObjects != null)
			{
				Log("Enable products from data objects for configuration: {0}", EConfig.Name);
				foreach (ClientConfigDataObject d in _dataObjects)
				{
					try
					{
						// Every data object gets the same Products parser and the same flag, the
						// active state of the endpoint security component. A false result or an
						// exception is logged, the loop carries on, and the method still returns
						// true.
						if (!d.EnableProduct(parser, this.IsComponentActive(epsDataObject.Component)))
						Log("Error updating ini-products from data object: {0}", d);
					}
					catch(Exception e)
					{
						Log("exception enabling ini products in data object: {0}, message: {1}", d, e.Message);
					}
				}
			}
			else
				Log("Error: trying to update ini-products file, but data object have not been loaded. Config name: {0}", EConfig.Name);
			return true;
		}

		public void EnableProducts(string file)
		{
			Log("Enabling products in ini file");
			// A plain base data object used only for its license checks.
			ClientConfigDataObject licenses = new ClientConfigDataObject();
			INIParser parser = new INIParser(file, "Products");
			// Data objects write first, so the fixed keys below override any of the same keys they
			// set.
			EnableProductsFromDataObjects(parser);
			WriteExistingIni(parser, "RC", string.Format("{0}, Remote Control", (IsComponentActive(ComponentType.RemoteControl)  ? "YES" : "NO")));
			// ESD is always enabled
			WriteExistingIni(parser, "ESD", string.Format("{0}, Enhanced Software Distribution", "YES"));
			// AH is removed from Products whatever the data objects wrote.
			parser.csDeletePrivateProfileString("AH");
			WriteExistingIni(parser, "DCF", string.Format("{0}, Data Collection Forms", (IsComponentActive(ComponentType.CustomDataForms) ? "YES" : "NO")));
			WriteExistingIni(parser, "EMT", string.Format("{0}, Enable Migration Tasks", (IsComponentActive(ComponentType.ProfileMigration) ? "YES" : "NO")));
			// Keys under a license check are written even if the template lacks them, unlike the
			// WriteExistingIni keys.
			if (licenses.IsTrustedAgentLicensed())
			{
				parser.csWritePrivateProfileString("LTA", string.Format("{0}, CyviVia Trust Agent", (IsComponentActive(ComponentType.TrustAgent) ? "YES" : "NO")));
				if (otherSecurityDataObject.RadiusServer8021xEnabledInDB)
				{
					parser.csWritePrivateProfileString("EAP", "YES, CyviVia 802.1x Support");
				}
			}
			if (licenses.IsBDAntivirusLicensed())
			{
				parser.csWritePrivateProfileString("BDAV", string.Format("{0}, BD Antivirus", (IsComponentActive(ComponentType.BDAntivirus) ? "YES" : "NO")));
				bdAntivirusDataObject.SetSettings(file);
			}
			if (licenses.IsLicensePatchOnly())
			{
				parser.csWritePrivateProfileString("RS", string.Format("{0}, Radius Server", (IsComponentActive(ComponentType.Radius) ? "YES" : "NO")));
			}
			WriteExistingIni(parser, "MON", string.Format("{0}, Monitor", (IsComponentActive(ComponentType.RTBase) ? "YES" : "NO")));
			WriteExistingIni(parser, "SVM", string.Format("{0}, Server Monitor", (IsComponentActive(ComponentType.RTPlus) ? "YES" : "NO")));

			// The section is changed only when the watcher is in use and one of the two licenses
			// is present.
			if ((agentWatcherDataObject.bUseWatcher) && ((agentWatcherDataObject.IsSecurityManagementLicensed()) || (agentWatcherDataObject.IsSecuritySuiteLicensed())))
			{
				System.Collections.ArrayList alComponentsInConfig;
				bool hasWatcher = true;
				INIParser componentparser = new INIParser(file, "Component Order");
				alComponentsInConfig = componentparser.csGetPrivateProfileSection();
				// hasWatcher stays true only when no Component Order entry contains "Watcher".
				foreach (string entry in alComponentsInConfig)
				{
					if (entry.IndexOf("Watcher") >= 0)
					{
						hasWatcher = false;
						break;
					}
				}
				// if it does not have watcher , add it...
				if (hasWatcher == true)
				{
					// The new key is one past the current entry count; with 7 entries it is
					// (WINNT)C8.
					string newkey = string.Format("(WINNT)C{0}", (alComponentsInConfig.Count + 1));
					componentparser.csWritePrivateProfileString( newkey, "Watcher");
				}
			}

            if (licenses.IsHardwarePasswordManagerLicensed())
            {
                parser.csWritePrivateProfileString("HPM", string.Format("{0}, Hardware Password Manager", (IsComponentActive(ComponentType.HardwarePasswordManager) ? "YES" : "NO")));
            }
            // The 802.1x block below runs whether or not the trust agent license check above
            // passed.
            INIParser componentOrderParser = new INIParser(file, "Component Order");
            if (otherSecurityDataObject.RadiusServer8021xEnabledInDB)
            {
                parser.csWritePrivateProfileString("EAP", "Yes, CyviVia 802.1x Support");
                componentOrderParser.csWritePrivateProfileStringWithMaxKey("(W2K, XP, VISTA)", "CyviVia 802.1x Support");
                // The root certificate is added only when EAPid8021x equals 25 and a certificate
                // file name is set. The key is one past the section's entry count; with 2 files it
                // becomes FILE3.
                if ((otherSecurityDataObject.EAPid8021x == 25) && (!string.IsNullOrEmpty(otherSecurityDataObject.TrustedRootCertFilename)) && (otherSecurityDataObject.TrustedRootCertFilename.Length > 0))
                {
                    string key;
                    System.Collections.ArrayList alFilesInConfig;
                    INIParser iniParser = new INIParser(file, "CyviVia 802.1x Support Files");
                    alFilesInConfig = iniParser.csGetPrivateProfileSection();
                    key = string.Format("FILE{0}", alFilesInConfig.Count + 1);
                    iniParser.csWritePrivateProfileString(key, otherSecurityDataObject.TrustedRootCertFilename);
                }
            }

            if (licenses.IsPowerManagementLicensed())
            {
                parser.csWritePrivateProfileString("PWM", string.Format("{0}, CyviVia Power Management", (IsComponentActive(ComponentType.PowerManagement) ? "YES" : "NO")));
            }

			// AS and EMP are written on every build, not only when the template already has them.
			parser.csWritePrivateProfileString("AS", string.Format("{0}, Adaptive Settings", (adaptiveSettingsDataObject.SettingEnabled ? "YES" : "NO")));

			parser.csWritePrivateProfileString("EMP", string.Format("{0}, Environment Manager Policy", (IsComponentActive(ComponentType.EMP) ? "YES" : "NO")));
		}

		//Run MERGEINI.EXE with Parameters 1 = target ini, 2 = temp ini file
		internal bool RunMergeIni(string dstFile, string srcFile)
		{
			// True means the process started and exited; its exit code is not checked. Both paths
			// are quoted so names with spaces pass as single arguments.
			bool result = false;
			try
			{
				using (Process process  = new Process())
				{
					process.StartInfo.FileName = System.IO.Path.Combine(DB.SetupPath, "mergeini.exe");
					process.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", dstFile, srcFile);
					if(process.Start())
					{
						process.WaitForExit();
						result = true;
					}
				}
			}
			catch (Exception e)
			{
				RollingLog.Log(e.Message);
			}
			return result;
		}

		private void SetRebootOptions(string file)
		{
			INIParser parser = new INIParser(file, "Common");
		}
		private void SetIncludeNET(string file)
		{
			INIParser parser = new INIParser(file, "Common Pre Copy");
			// REG05 in Common Pre Copy holds 1 or 0 as a REG_DWORD.
			parser.csWritePrivateProfileString("REG05", string.Format(@"HKEY_LOCAL_MACHINE, SOFTWARE\CyviVia\ManagementSuite\WinClient\IncludeNET, {0}, , REG_DWORD", (NETActive ? "1":"0") ));
			INIParser invScnParser = new INIParser(file, "Inventory Scanner Files");
			// The installer file is listed only when .NET is to be installed with the agent.
			if (NETInstallOption == NETInstallOption.DuringAgentInstall)			
			{
                invScnParser.csWritePrivateProfileString("FILE101", "ndp48-x86-x64-allos-enu.exe");
			}
		}

		// Read registry values for product version
		private string GetProductVersionValue()
		{
			string productVersion = null;
			Microsoft.Win32.RegistryKey ldmsProductVersionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\CyviVia\ManagementSuite\Setup\Version");
			// Null results when the key or the value is missing or the version has fewer than two
			// parts; "9" gives null.
			if (ldmsProductVersionKey != null)
			{
				object oProductVersion = ldmsProductVersionKey.GetValue("ProductVersion");
				ldmsProductVersionKey.Close();

				// Look for the first two elements, ex: 8.6.0 -> 8.6
				if (oProductVersion != null)
				{
					string[] fullVersion = oProductVersion.ToString().Split(new char[]{'.'});
					if (fullVersion.Length >= 2)
					{
						productVersion = fullVersion[0] + "." + fullVersion[1];
					}
				}
			}
			return productVersion;
		}

		private string GetProductVersionTripletValue()
		{
			// Works like GetProductVersionValue but needs three parts; "8.6" gives null.
			string productVersion = null;
			Microsoft.Win32.RegistryKey ldmsProductVersionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\CyviVia\ManagementSuite\Setup\Version");
			if (ldmsProductVersionKey != null)
			{
				object oProductVersion = ldmsProductVersionKey.GetValue("ProductVersion");
				ldmsProductVersionKey.Close();

				// Look for the first three elements, ex: 8.6.0.1 -> 8.6.0
				if (oProductVersion != null)
				{
					string[] fullVersion = oProductVersion.ToString().Split(new char[]{'.'});
					if (fullVersion.Length >= 3)
					{
						productVersion = fullVersion[0] + "." + fullVersion[1] + "." + fullVersion[2];
					}
				}
			}
			return productVersion;
		}

		private string GetProductServiceUpdateValue()
		{
			Microsoft.Win32.RegistryKey ldmsProductVersionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\CyviVia\ManagementSuite\Setup\Version");
			if (ldmsProductVersionKey != null)
			{
				object oServicePack = ldmsProductVersionKey.GetValue("ServiceUpdate");
				ldmsProductVersionKey.Close();

				// A missing key gives null, and then no REG11 is written. A key without
				// ServiceUpdate gives "0".
				return (oServicePack != null) ?  oServicePack.ToString() : "0";
			}
			else
				return null;
		}

		private void SetProductVersionForClient(string file)
		{
			INIParser parser = new INIParser(file, "Common Pre Copy");

			// REG10, REG11 and REG12 are each written only when their registry value was found.
			string productVersion = GetProductVersionValue();
			if (productVersion != null)	// match product version to core version
			{
				parser.csWritePrivateProfileString("REG10", string.Format(@"HKEY_LOCAL_MACHINE, SOFTWARE\CyviVia\ManagementSuite\ProductVersion, {0}, , REG_SZ", productVersion ));
			}

			string servicePack = GetProductServiceUpdateValue();
			if (servicePack != null)	// match servicepack to core
			{
				parser.csWritePrivateProfileString("REG11", string.Format(@"HKEY_LOCAL_MACHINE, SOFTWARE\CyviVia\ManagementSuite\ServicePack, {0}, , REG_SZ", servicePack));
			}

			productVersion = GetProductVersionTripletValue();
			if (productVersion != null)
			{
				parser.csWritePrivateProfileString("REG12", string.Format(@"HKEY_LOCAL_MACHINE, SOFTWARE\CyviVia\ManagementSuite\ProductVersionTriplet, {0}, , REG_SZ", productVersion ));
			}			
		}

		protected bool AddConfiguration()
		{
			RollingLog.Log("Entering ClientCfgPanelManager.AddConfiguration");
			bool retVal = false;
			try 
			{
				// A result of 0 is taken to mean the name is free. Any other id must equal this
				// record's ID, so a renamed config cannot take another config's name.
				int idn = CyviViaDatabase.Get().ExecuteScalarP("select ClientConfig_Idn from ClientConfig where Name = ?",0,EConfig.Name);
				if (idn != 0) // if name is not in database, we are ok
				{
					if (EConfig.ID != idn) // if it is in the database, check that it is the same config
					{
						NameAlreadyExistsMessage();
						return false;
					}
				}
				retVal = SaveConfiguration();
			}
			catch (Exception error) 
			{
				RollingLog.Log("Exception saving configuration in database: " + error.Message);
				retVal = false;
			}
			// The failure box appears only when the console main form exists, and is not shown for
			// headless callers.
			if (!retVal && CyviVia.ManagementSuite.WinConsole.Global.MainForm != null)
			{
				UISuppression.ShowMessageBox(String.Format(PanelManager.Strings.FailedToSaveConfig, EConfig.Name),
					resources.GetString("Title"), 
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}

			return retVal;
		}

		public bool CreateIni()
		{
			string tmpIni = string.Empty;
			bool retVal 	= false;
			try
			{
				// Every build starts from the ntstacfg.ini template and ends as "<name>.ini" in
				// the ldlogon folder; edits happen in a temp copy.
				string origFile = Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), "ntstacfg.ini");
				string configIni = Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), EConfig.Name + ".ini");
				try
				{
					// If this throws, tmpIni stays empty. The copy below then throws, and the
					// outer catch returns false.
					tmpIni = Path.GetTempFileName();
				}
				catch(Exception e)
				{
					RollingLog.Log("ERROR: GetTempFileName threw an exception. %temp% folder may be full if the message is 'the file exists': " + e.Message);
				}
				File.Copy(origFile,tmpIni,true);
				if (!File.Exists(tmpIni))
				{
					RollingLog.Log("unable to create temp file: {0}", tmpIni);
					return false;
				}
				//1.  Populate [FILE ???] sections with CERT and ARL files
				AddCertificatesToIniFile(tmpIni);
				AddArlsToIniFile(tmpIni);
				AddCustomDataFormsToIniFile(tmpIni);
				
				//2.  Set up the Ini-'Products' entries
				try
				{
					// A failure here is only logged, so the INI is still produced without the
					// Products changes that did not run.
					EnableProducts(tmpIni);
				}
				catch(Exception e)
				{
					RollingLog.Log("exception enabling products: {0}", e.Message);
				}
				//3.  Set Registry Entries for Reboots, set Remote Control Registry Keys, 
				//	  Add Firewall Exceptions, Set the CoreServer entry,
				//    Set Include .Net Entry and set ProductLevel regkeys
				SetRebootOptions(tmpIni);
				InstallRCDrivers(tmpIni);
				SetCoreServer(tmpIni);
				SetIncludeNET(tmpIni);
				SetAgentWatcherIni(tmpIni);	//   update IniPath
				SetWindowsFirewall(tmpIni);

				//5.  Update the ini file for each data object used in the configuration
				UpdateIniFromDataObjects(tmpIni);

				//6.  Write the MSI name out, as well as the msi installation command
				INIParser parser = new INIParser(tmpIni,"Common Files");
				parser.csWritePrivateProfileString("FILE100",string.Format("{0}.msi",EConfig.Name));
				parser.SectionName = "Common Base Agent Post Copy";
				// The install runs after copy and the uninstall of the same MSI runs before copy.
				// For config Lab the install line is msiexec /i "%DEST%\Lab.msi" with a verbose
				// log at "%LOGDIR%\Lab_msi.log".
				parser.csWritePrivateProfileString("EXEC100",string.Format("msiexec, /i \"%DEST%\\{0}.msi\" /L*v \"%LOGDIR%\\{0}_msi.log\" /q REBOOT=ReallySuppress, INSTALLONLY",EConfig.Name));
				parser.SectionName = "Common Pre Copy";
				parser.csWritePrivateProfileString("EXEC100",string.Format("msiexec, /x \"%DEST%\\{0}.msi\" /L*v \"%LOGDIR%\\{0}_msi.log\" /q REBOOT=ReallySuppress, DELETEONLY",EConfig.Name));
				parser.SectionName = "WSCFG32";
				// Date written as year, two-digit month and two-digit day joined by slashes.
				parser.csWritePrivateProfileString("Configured On", string.Format("{0}/{1:D2}/{2:D2}",DateTime.Today.Year,DateTime.Today.Month,DateTime.Today.Day));
				parser.SectionName = "Inventory Scanner Post Copy";
                parser.csWritePrivateProfileString("EXEC8", @"%DEST%\ldHpMgr.exe, /install, INSTALLONLY");

				// 7.  Set product version in the INI to match core server
				SetProductVersionForClient( tmpIni );
				//8.  Overwrite ini file that has same name
				
				File.Copy(tmpIni, configIni, true);
				if (!File.Exists(configIni))
				{
					RollingLog.Log("unable to copy from temp file: {0} to config file: {1}", tmpIni, configIni);
					retVal = false;
				}
				retVal = true;
			}
			catch (Exception e)
			{
				RollingLog.Log("Exception creating INI file, message: {0}", e.Message);
				retVal = false;
			}
			finally
			{
				try
				{
					// The temp file is removed on every path, including failures, as long as a
					// name was obtained.
					if (!string.IsNullOrEmpty(tmpIni) && File.Exists(tmpIni))
						File.Delete(tmpIni);
				}
				catch (Exception e)
				{
					RollingLog.Log("unable to delete temp file: {0}, message: {1}", tmpIni, e.Message);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Return the full path name for the ini filename for the specified
		///  configurationName
		/// </summary>
		public static string GetIniFilePath(int idn)
		{
			// Stays empty when no row matches the id or the query throws.
			string configFile = string.Empty;
			try 
			{
				DataRow row = CyviViaDatabase.Get().ExecuteRowP("select Name from ClientConfig where ClientConfig_idn = ?", idn);
				if (row != null) 
				{
					configFile = Path.Combine(ClientCfgPanelManager.LDLogonDir, row["Name"].ToString() + ".ini");
				}
			}
			catch (Exception error)
			{
				Trace.WriteLine("Exception retrieving configurations " + error.Message);
			}
			return configFile;
		}

		public static string GetIniFilePath(string name)
		{
			// Builds the path without checking that the file or configuration exists.
			return Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".ini");
		}

		/// <summary>
		/// IsNameValid rejects these names without regard to case, so "LDCLIENT" is refused like
		/// "ldclient".
		/// </summary>
		private static string [] IllegalNames = 
			{
				"ntstacfg",
				"DefaultClient",
				"ldcustom",
				"ldscnhlp",
				"ldappl",
				"ldappl3",
				"cba8inst",
				"ldclient",
                "LDWMCFG",
				"SDPKGB32",
			};
		protected static bool IsNameValid(string name)
		{
			CyviVia.ManagementSuite.Data.Utils.NameValidation nameValidator = new CyviVia.ManagementSuite.Data.Utils.NameValidation();
			// Checks run in order: null or empty, first character, characters refused by the
			// validator, then reserved names. The first failure is logged and returns false.
			if (name == null || "" == name)
			{
				CyviVia.ManagementSuite.Database.RollingLog.Log("Invalid configuration name, name cannot be null or empty");
				return false;
			}
			else if (char.IsLetterOrDigit(name[0]) == false) // name cannot start with special character
			{
				CyviVia.ManagementSuite.Database.RollingLog.Log("Invalid configuration name, name cannot start with a number or special character: {0}", name[0]);
				return false;
			}
			else
			{
				char[] list = null;
				if (nameValidator.Validate(name, out list) == false)
				{
					string errlst = "";
					if ((list != null) && (list.Length > 0))
					{
						foreach (char c in list)
							errlst = string.Format("{0}, {1}", errlst, c);
					}
					CyviVia.ManagementSuite.Database.RollingLog.Log("Invalid configuration name: {0}, name cannot contain the following character(s): {1}", name, errlst);
					return false;
				}
				else
				{
					foreach (string s in IllegalNames)
					{
						if (string.Compare(s, name, true) == 0)
						{
							CyviVia.ManagementSuite.Database.RollingLog.Log("Invalid configuration name: {0}, the name is reseved", name);
							return false;
						}
					}
					return true;
				}
			}
		}

        protected static bool AllowMessageBox
        {
            get
            {
                return UISuppression.CanShowUI();
            }
        }
        
        protected static void InvalidNameMessage()
        {
            // Returns silently when UI is suppressed, so callers may call it without checking.
            if( !AllowMessageBox )
            {
                return;
            }

			// Static context has no instance resources, so a new ResourceManager is made for each
			// message.
			ResourceManager resources = new ResourceManager("PanelManager.Resource1",System.Reflection.Assembly.GetExecutingAssembly());
            UISuppression.ShowMessageBox(resources.GetString("ClientConfig.BadFileName"),
                resources.GetString("Title"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
		protected static void NameAlreadyExistsMessage()
		{
            if( !AllowMessageBox )
            {
                return;
            }

			ResourceManager resources = new ResourceManager("PanelManager.Resource1",System.Reflection.Assembly.GetExecutingAssembly());
            UISuppression.ShowMessageBox(resources.GetString("ClientConfig.RenameMessage"),
                resources.GetString("Title"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);

		}

        private bool SavePanelDataToDataObject(Hashtable hashTable)
        {
            bool result = true;  // assume all's well
            if (hashTable != null)
            {
                Log("Saving panel data to data objects");
                // Every panel's OnOk runs even after one fails, so all panels get to write their
                // values. A null table counts as success.
                foreach (PanelObject currentPanel in hashTable.Values)
                {
                    if( currentPanel.OnOk() == false )
                    {
                        result = false;
                        Log("Panel: {0} returned and error saving to data object", currentPanel.TreeNodeName);
                    }
                }
            }

            if (result == false)
                Log("Panel data was saved to data objects with one or more errors");
            else
                Log("Panel data successfully saved to data objects");

            return result;
        }

		public bool BuildXmlFromDataObject()
		{
			if (_dataObjects != null)
			{
				Log("Building XML from data objects for configuration: {0}", EConfig.Name);
				foreach (ClientConfigDataObject d in _dataObjects)
				{
					// Each data object writes its own section into the shared settings document.
					// Failures are only logged, and the method returns true in every case.
					if( d.OnOk( settings ) == false)
						Log("Error building XML from data object: {0}", d);
				}
			}
			else
				Log("Error: trying to build configuration XML, but data object have not been loaded. Config name: {0}", EConfig.Name);
			return true;
		}

		private bool UpdateIniFromDataObjects(string iniFileName)
		{
			if (_dataObjects != null)
			{
				Log("Updating Ini file from data objects for configuration: {0}", EConfig.Name);
				foreach (ClientConfigDataObject d in _dataObjects)
				{
					// Each data object edits the INI file directly. Failures are logged, and the
					// method always returns true.
					if (d.UpdateIni(iniFileName) == false)
						Log("Error updating ini from data object: {0}", d);
				}
			}
			else
				Log("Error: trying to update ini file, but data object have not been loaded. Config name: {0}", EConfig.Name);
			return true;
		}

		public bool BuildMsiFromDataObject()
		{
			RollingLog.Log("Building msi");
			bool retVal = false;
			string msiFileName = EConfig.Name + ".msi";
			string temporaryMsiFullPath = "";
			try
			{
				// The MSI is built in the temp folder under "<name>.msi" and copied to ldlogon
				// only after the using block has disposed the SimpleMsi.
				temporaryMsiFullPath = Path.Combine(System.IO.Path.GetTempPath(), msiFileName);
				// The new instance is also stored in _msiApi so data objects can reach it during
				// BuildMsi.
				using(SimpleMsi msiApi = this._msiApi = new SimpleMsi())
				{
					if (!msiApi.Load(temporaryMsiFullPath))
						throw new Exception("Unable to create or initialize MSI file");
					if (_dataObjects != null)
					{
						foreach (ClientConfigDataObject d in _dataObjects)
						{
                            try
                            {
                                d.BuildMsi();
                            }
                            catch (Exception e)
                            {
                                this.Log("ERROR: BuildMsi for {0} failed!", d.tagName);
                                this.Log("EXCEPTION: \n{0}", e.Message);
                                // Rethrowing stops the whole build, so a single failing data
                                // object means no MSI is copied and the result is false.
                                throw e;
                            }
						}

						//<DefaultBehaviors>
						AddDefaultAgentSettingsToMSI(msiApi);

						// If we have a Cab-File use it
						if (this._cab != null)
						{
							_msiApi.AddCab(_cab);
						
							// In this case we need to remember to delete our created Cab-tmp-files,
							// because the csCreateCab-Command doesn't do that in only temp-dir-files.
							if (this._needToDeleteCabTmpFiles != null)
							{
								foreach (string removePath in _needToDeleteCabTmpFiles)
								{
									if (File.Exists(removePath))
									{
										File.Delete(removePath);
									}
								}
							}
						}
					}
				}
				string msiFileFullPath = Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), msiFileName);
				File.Copy(temporaryMsiFullPath, msiFileFullPath, true);
				// Success means the copied file exists in ldlogon.
				retVal = File.Exists(msiFileFullPath);
			}
			catch (Exception e)
			{
				RollingLog.Log("Error building msi file, message: {0} ", e.Message);
				retVal = false;
			}
			//	clean up
            File.Delete(temporaryMsiFullPath);
			return retVal;
		}

		private void Log(string fmt, params object[] args)
		{
			// Every message is prefixed with the configuration name, for example "Lab: Validating
			// panel: Start".
			string logMsg = string.Format(fmt, args);
			RollingLog.Log("{0}: {1}", EConfig.Name, logMsg);
		}

		protected bool ValidatePanels(Hashtable hashTable)
		{
			try
			{
				if (hashTable != null)
				{
					string outMessage = "";
					ClientConfigPanelObject tmpPanel =null;
					// Every panel is validated, but only the first failure is kept for the message
					// and the selection. A value that is not a ClientConfigPanelObject throws, and
					// the catch shows that too.
					foreach (ClientConfigPanelObject currentPanel in hashTable.Values)
					{
						Log("Validating panel: {0}", currentPanel.TreeNodeName);
						string panelMessage;
						if ((currentPanel.ValidatePanel(out panelMessage) == false) && tmpPanel == null)
						{
							Log("Validation failed for panel: {0} error: {1}", currentPanel.TreeNodeName, panelMessage);
							outMessage = panelMessage;
							tmpPanel = currentPanel;
						}
					}
					if (tmpPanel != null)
					{
						if (_dialog != null)
							_dialog.SelectPanel(tmpPanel);
						else if (_ldPropertSheet != null)
							_ldPropertSheet.SelectPanel(tmpPanel);
						// Throwing routes the failure text to the message box in the catch, which
						// then returns false.
						throw new Exception(outMessage);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				UISuppression.ShowMessageBox(e.Message, 
					resources.GetString("Title"), 
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				return false;
			}
		}

		private bool IsDotNetRequiredByComponents()
		{
			if (_dataObjects != null)
			{
				Log("Checking for .Net required: {0}", EConfig.Name);
				foreach (ClientConfigDataObject d in _dataObjects)
				{
					if (d.RequiresDotNet)
					{
						Log(".Net is required, install option: {0}", NETInstallOption);
						return true;
					}
				}
			}
			else
				Log("Error: trying to CheckForDotNetRequired, data objects have not been loaded. Config name: {0}", EConfig.Name);
			return false;
		}

		public virtual bool OnOk( Hashtable hashTable, bool useDatabase )
		{
			bool retVal = false;
			try
			{
			    // Need to trim off whitespace on config name.
                if (this.EConfig.Name != null)
				    this.EConfig.Name = this.EConfig.Name.Trim();
				if ( !IsNameValid (this.EConfig.Name) )
				{
					InvalidNameMessage();
					return retVal;
				}
				if (hashTable == null)
					Log("Warning: hashTable is null, UI panels will not be loaded, configuration: {0} may not be saved correctly", EConfig.Name);

				Cursor.Current = Cursors.Default;
				// Validation must pass before panel values reach the data objects, and the save
				// runs only after that.
				if (ValidatePanels(hashTable))
				{
					if (SavePanelDataToDataObject(hashTable))
					{
                        if (useDatabase)
                        {
                            retVal = this.AddConfiguration();
                        }
                        else
                        {
                            retVal = true;
                        }
					}
					else
					{
						Log( resources.GetString("ClientConfig.MSIGenError") );
                        // When a message box can be shown, a panel save failure stops the save and
                        // returns false. Without UI the config is still saved as far as it got.
                        if (AllowMessageBox || (CyviVia.ManagementSuite.WinConsole.Global.MainForm != null && CyviVia.ManagementSuite.WinConsole.Global.MainForm.NTUser.OnCore))
                        {
                            UISuppression.ShowMessageBox(resources.GetString("ClientConfig.MSIGenError"),
                                resources.GetString("Title"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        else
                        {
                            if (useDatabase)
                            {
                                retVal = this.AddConfiguration();
                            }
                            else
                            {
                                retVal = true;
                            }
                        }
					}
				} else
					Log("Panel validation failed, configuration: {0} will not be saved", EConfig.Name);
			}
			catch (Exception e)
			{
				Log("Error trying to save configuration: {0} message: {1}", EConfig.Name, e.Message);
			}
			Cursor.Current = Cursors.Default;
			return retVal;
		}
		public virtual bool OnOk(Hashtable hashTable)
		{
			// OnOk and OnApply both save to the database.
			bool retVal = OnOk(hashTable, true);
			return retVal;
		}

		public virtual bool OnApply(Hashtable hashTable)
		{
			return OnOk(hashTable);
		}
        
		/// <summary>
		///  sets all data objects to use the default configuration values
		/// automatically called before DataObject.OnLoad()
		/// </summary>
		///
		protected bool LoadNewConfig()
		{
			foreach (ClientConfigDataObject curDataObj in _dataObjects)
			{
				// Each data object is given the config's OS type before it sets its defaults.
				curDataObj.osType = EConfig.OSType;
				curDataObj.SetDefaultValues();
			}
			return true;
		}

		public virtual bool OnLoad(Hashtable hashTable)
		{
			bool retVal = true;

			// Stored XML replaces the shared document, and LoadXml throws on malformed text. An
			// empty Settings keeps the empty root from the constructor and resets every data
			// object to defaults.
			if (!string.IsNullOrEmpty(EConfig.Settings))
				settings.LoadXml(EConfig.Settings);
			else
				LoadNewConfig();

			// The tenant is set before the data objects load.
			this.tenantDataObject.SelectedTenantID = EConfig.Tenant_Idn;

			// Load component state always happens because we need the defaults
			if (_dataObjects != null)
			{
				// first load all data objects and let them find their sections
				foreach (ClientConfigDataObject d in _dataObjects)
					d.OnLoad(settings);

				// then sync with the rest of the dataobjects
				foreach (ClientConfigDataObject d in _dataObjects)
					d.OnEverybodyLoaded(settings);
			}

			return retVal;
		}

		public virtual bool OnCancel(Hashtable hashTable)
		{
			return true;
		}
		public object GetDataObject()
		{
			// Returns the shared document itself, so changes by the caller affect this manager.
			return settings;
		}
		public static bool NameAlreadyExist(string name)
		{
			// Uses the cached database connection; any id above zero means the name is taken.
			int idn = DBCache.db.ExecuteScalarP("select ClientConfig_Idn from ClientConfig where Name = ?", name);
			return (idn > 0);
		}

		// if user does not have all rights to agent settings, we can not use the console to update the config.
		// this check extracts the agent settings from the dataobjects and sees if they are owned by someone else (with our rights)
		public bool HasRightsToAllAgentSettings()
		{
			// fine if they have the all behaviors right
			if (CyviVia.ManagementSuite.UserManagement.Business.ResolutionFactory.CheckRights(CyviVia.ManagementSuite.UserManagement.Business.LDMSRights.AllBehaviors))
				return true;

			// otherwise, see if there are any behaviors that aren't ours
			Dictionary<int, string> behaviors = GetBehaviorsTable();
			// Entries without a guid are skipped. A behavior that is found and owned by an owner
			// id other than 1 who is not the current user's makes the result false.
			foreach (KeyValuePair<int, string> guidAgentSetting in behaviors)
			{
				if (guidAgentSetting.Value == null)
					continue;

				AgentBehavior ab = AgentBehavior.FindWithGuid(guidAgentSetting.Key, guidAgentSetting.Value);
				if (ab != null)
				{
					if ( ab.OwnerID != 1 && ! DBConsoleUser.IsMine(ab.OwnerID, DBCache.CurrentUserIdn))
						return false;
				}
			}

			return true;
		}


		public Dictionary<int, string> GetBehaviorsTable()
		{
			return GetBehaviorsTable(_dataObjects);
		}


		// given an object array, generate a table of behaviors that we'll need to handle downstream
		public Dictionary<int, string> GetBehaviorsTable (ClientConfigDataObject[] dataObjArray)
		{
			Dictionary <int, string> behaviors = new Dictionary<int, string>();

			string value;
			int type;
			bool found;

			// Data objects that report type -1 are left out. A found setting stores its guid,
			// otherwise null, and types must be unique because Add rejects a repeated key.
			foreach (ClientConfigDataObject d in _dataObjects)
			{
				value = string.Empty;
				type = -1;

				try
				{
					found = d.GetAgentSetting(out type, out value);
				}
				catch (Exception e)
				{
                    // An exception skips only that data object; type is still -1 when it is
                    // logged.
                    RollingLog.Log("Error trying to get agent setting: {0} message: {1}", type, e.Message);
					continue;
				}
				if (type == -1) // if data object does not use guid behaviors
				{
					continue;
				}
				
				// found gets set so that the default behavior is added
				if (found)
				{
					behaviors.Add(type, value);
				}
				else
					behaviors.Add(type, null);
			}
			return behaviors;
		}


		public Dictionary<string, string> GetAgentSettingDefaults()
		{
			Dictionary <int, string> behaviors = GetBehaviorsTable(_dataObjects); // defaults are set in dataObj.GetagentSetting
			Dictionary <string, string> defaults = new Dictionary<string, string>();

			string key;
			string value;
			int type;

			foreach (KeyValuePair<int, string> dv in behaviors)
			{
				key = string.Empty;
				value = dv.Value;
				type = dv.Key;
				try
				{
					// Each behavior type is turned into its registry prefix. An unknown type is
					// logged and skipped, and two types with the same prefix would make Add throw.
					key = DBBehaviorType.BehaviorTypes[type].GetOBPrefix();
				}
				catch (Exception e)
				{
					RollingLog.Log("Error trying to get behavior prefix for behavior type: {0} message: {1}", type, e.Message);
					continue;
				}

				// guid will be null if behavior does not exist, in that case set the value to empty string
				if (!string.IsNullOrEmpty(value))
				{
					defaults.Add(key, value);
				}
				else
					defaults.Add(key, string.Empty);
			}
			return defaults;
		}

		private void AddDefaultAgentSettingsToMSI(SimpleMsi msiApi)
		{
			Dictionary<string, string> defaults = GetAgentSettingDefaults();
			string value;
			foreach (string key in defaults.Keys)
			{
				value = defaults[key];
				// An empty default removes the value from the MSI, and a non-empty one adds it
				// under the same key.
				if (string.IsNullOrEmpty(value))
					msiApi.DeleteRegistryValue("SOFTWARE\\CyviVia\\ManagementSuite\\WinClient\\Vulscan\\ConfigDefaultBehaviors", key);
				else
					msiApi.AddRegistryValue("SOFTWARE\\CyviVia\\ManagementSuite\\WinClient\\Vulscan\\ConfigDefaultBehaviors", key, value);
			}
		}

		/// <summary>
		/// Unnamed, so it only coordinates threads in this process; GetConfigurationTargetDir is
		/// the code shown using it.
		/// </summary>
		private static Mutex _mut = new Mutex();
	}
}
