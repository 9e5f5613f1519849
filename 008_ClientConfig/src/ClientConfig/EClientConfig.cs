using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using CyviVia.ManagementSuite;
using CyviVia.ManagementSuite.Diagnostics;
using RollingLog = CyviVia.ManagementSuite.Diagnostics.RollingLog;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.AlertBiz;
using CyviVia.ManagementSuite.WinConsole;
using CyviVia.ManagementSuite.ScanAndBlock.Winconsole;

using PanelManager;
using CyviVia.Auditing.Proxy;
using CyviVia.PWM.Data;

using System.Data.SqlClient;


namespace ClientConfig
{
	/// <summary>
	/// This defines a client configuration. The LDMS Agent and its
	/// plug-in modules are configurable, and the settings are accessible from
	/// the winconsole.
	/// </summary>
	
	public class EClientConfig : Exportable
	{
		private bool _done = false;

		[EColumn]
		public int DefaultConfig = 0;

		[EColumn]
		public OSType OSType = OSType.Unknown;

		[EColumn, XmlIgnore]
		public string Settings;

		[EColumn]
		public int? ProductType = null;

		[EColumn]
		public string LinuxPrerequisitesLocation = null;

		[EColumn]
		public int? Tenant_Idn = null;

		private List<EAgentBehavior> _referencedBehaviors = null;

		private List<EXDD> _referencedXdds = null;

		private EAgentWatcher _referencedAgentWatcher = null;

		private List<ECustomDataForm> _referencedCustomDataForms = null;

		private List<AlertRuleset> _referencedAlertRulesets = null;

		private List<PolicyDef> _referencedPowerManagementDef = null;

		private bool _localSave = false;

        public bool RebuildConfigs = true;			// default to yes

		public EClientConfig()
		{
			MustSaveAtCore = true;
		}

		public EClientConfig( DataRow row )
		{
			DB.FillFromRow(this, row, DBLoadSaveLevel.None);
		}

		public bool AlreadyAudited
		{
			get { return _done; }
			set { _done = value; }
		}

		public override GroupMemberType GroupMemberType
		{
			get
			{
				return GroupMemberType.AgentConfig;
			}
		}

		public override string TableName
		{
			get
			{
				return "ClientConfig";
			}
		}

		/// <summary>
        /// Conversion is needed for reasons of export/import/synch. When another core
        /// imports a client configuration with a connectivity setting with values that 
        /// are core specific (e.g. core IP Address or core name), then the value of
        /// the core specific setting will point at the wrong core after a synch/import.
        /// This code is responsible for macrotizing the core specific settings before 
        /// exporting, importing and synching.
        /// </summary>
		public static bool MacroIzeIpAddressPattern(string input, ref string output)
		{
			bool replaced = false;
			string pattern = "CoreName=\"" +
											   @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\." +  //0-255
											   @"(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\." +    //0-255
											   @"(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\." +    //0-255
											   @"(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b"      // 0-255
											   + "\"";
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			if (regex.IsMatch(input))
			{
				output = System.Text.RegularExpressions.Regex.Replace(input, pattern, "CoreName=\"%coreipaddr%\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				replaced = true;
			}

			return replaced;
		}


        /// <summary>
        /// Conversion is needed for reasons of export/import/synch. When another core
        /// imports a client configuration with a connectivity setting with values that 
        /// are core specific (e.g. core IP Address or core name), then the value of
        /// the core specific setting will point at the wrong core after a synch/import.
        /// This code is responsible for macrotizing the core specific settings before 
        /// exporting, importing and synching.
        /// </summary>
		[XmlElement("Settings")]
		public string __SettingsForExporting
		{
			get
			{
                if (Settings == null)
                    return null;

                string ret = "";

                if (!MacroIzeIpAddressPattern(Settings, ref ret))
                {
                    // Use the FQDN with the dot as a separator
                    string basePattern = @"(CoreName="")({0}[^""\r\n]*)(["".])";
                    string pattern = string.Format(basePattern, DBCache.db.CoreShortName);
                    System.Text.RegularExpressions.Regex courtesyServerRegex = new System.Text.RegularExpressions.Regex("(CoreName=\")([^\\.]+)([\"])", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    if (courtesyServerRegex.IsMatch(Settings))
                        ret = System.Text.RegularExpressions.Regex.Replace(Settings, pattern, "$1%corename%$3", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    else
                        ret = System.Text.RegularExpressions.Regex.Replace(Settings, pattern, "$1%corefqdn%$3", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                return ret;
			}

			set
			{
				if( null == value )
					Settings = value;
				else
				{
					Settings = value.Replace("%corename%", DBCache.db.CoreName );
					Settings = Settings.Replace("%corefqdn%", GetCoreFQDN() );
					Settings = Settings.Replace("%coreipaddr%", DBCache.db.CoreIpAddress );
				
					// put the settings into the panel manager
					PanelManager.OnLoad(null);
				}
			}
		}

		private static ReferencedXDDInfo[] __referencedXDDTypes = null;
		protected static ReferencedXDDInfo[] _referencedXDDTypes
		{
			get
			{
				if(null == __referencedXDDTypes)
				{
					__referencedXDDTypes = new ReferencedXDDInfo[]
					{
						new ReferencedXDDInfo(
							XDDTypeEnum.ARPDiscovery,
							ExportableContainer.GetType("PanelManager", "ClientConfig.EARPDiscovery"),
							"Xdd", 
							"arpsel", 
							"Xdd", 
							"arp",
							"enable"),

						new ReferencedXDDInfo(XDDTypeEnum.WAPDiscovery, 
							ExportableContainer.GetType("PanelManager", "ClientConfig.EWAPDiscovery"),
							"Xdd", 
							"wapsel", 
							"Xdd", 
							"wap",
							"enable")
					};
				}
				return __referencedXDDTypes;
			}
			
			set
			{
				__referencedXDDTypes = value;
			}
		}

		/// <summary>
		/// Behaviors are used to control agent settings by both AgentWatcher
		/// and the AMTSR plugin. If this client config uses any behaviors, then we
		/// need to save them when this config is saved. In order to make sure
		/// we get all of the right tags/format, we use the XmlSerialization
		/// attributes to define the exact XML we need to produce.
		/// </summary>
		[XmlElement("ReferencedBehaviors")]
		public List<EAgentBehavior> __ReferencedBehaviors
		{
			get
			{
				if (_referencedBehaviors == null && PanelManager != null)
				{
					//get all the behaviors from the client configuration
					_referencedBehaviors = new List<EAgentBehavior>();
					Dictionary<int, string> behaviors = PanelManager.GetBehaviorsTable();

					//go through the behavior type and guid pairs and add found items to exportables
					foreach( KeyValuePair<int,string> behavior in behaviors )
					{
						FindAndAddToReferencedBehaviors(behavior.Key, behavior.Value);
					}

					// HACK Reboot Options Behavior
					FindAndAddToReferencedBehaviors(29, PanelManager.rebootOptionsDataObject.AlternateClientInstallRebootBehaviorGuid);
					FindAndAddToReferencedBehaviors(29, PanelManager.bdAntivirusDataObject.RebootBehavior);
				}

				return _referencedBehaviors;
			}

			set
			{
				_referencedBehaviors = value;
			}
		}

		/// <summary>
		/// Given a kvp from the behaviors table, determine if the behavior is already
		/// found in our list of behaviors. If it is not in that list, then find
		/// and add it.
		/// </summary>
		private void FindAndAddToReferencedBehaviors(int behaviorType, string behaviorGuid)
		{
			if(string.IsNullOrEmpty(behaviorGuid))
				return;

			foreach (AgentBehavior item in _referencedBehaviors)
				if (String.Compare(item.Guid, behaviorGuid, true) == 0)		// X. True=ignoreCase
					return;

			// If the behavior is referenced in the config, but not in our list, then
			// we need to get the behavior and save it. Otherwise, it will be deemed
			// dependent and will not be saved when saving the client configuration.
			AgentBehavior behavior = AgentBehavior.FindWithGuid(behaviorType, behaviorGuid);
			if (null != behavior)
				_referencedBehaviors.Add((EAgentBehavior)behavior);
			else
				RollingLog.Log("WARNING: Unable to find referenced behavior type {0}, guid '{1}'", behaviorType, behaviorGuid);
		}

		/// <summary>
		/// The client config may reference more than one XDD. In the case of
		/// ARPs, ARP groups are also referenced by XDDs. This code ensures that
		/// we get the appropriate XDDs into our list of exportables
		/// </summary>
		[XmlElement("ReferencedXdds")]
		public List<EXDD> __ReferencedXdds
		{
			get
			{
				if (_referencedXdds == null)
				{
					string ARPMasterXddFilename = string.Empty;
					string WAPMasterXddFilename = string.Empty;

					_referencedXdds = new List<EXDD>();

					//This loop will walk through all of our registered XDD types to see which ones are 
					//enabled in the client configuration. If it is enabled we will include the XDD file
					//as part of our exportable.
					foreach (ReferencedXDDInfo xddType in _referencedXDDTypes)
					{
						if (IsEnabled(xddType.TypeInfo.EnableElementName, xddType.TypeInfo.EnableAttrName, xddType.TypeInfo.EnableAttrValue))
						{
							EXDD exp = GetXDDExportables(xddType);
							if(null != exp)
							{
								_referencedXdds.Add(exp);

								if (exp is EARPDiscovery)
								{
									ARPMasterXddFilename = exp.XDDConfigFilename;
								}
								if (exp is EWAPDiscovery)
								{
									WAPMasterXddFilename = exp.XDDConfigFilename;
								}
							}
						}
					}

					// determine if we should show master xdd "Ldms" in client config.
					// if any xdds are enabled, then add one and give it the same name as
					// a parent configuration (the one we're exporting now).
					if (_referencedXdds.Count > 0)
					{
						// Collect settings from existing XDD
						string downloadfreq = GetAttributeValue("Xdd", "dwnldfreq");
						int _downloadfreq = 0;
						int.TryParse(downloadfreq, out _downloadfreq);

						EXDD masterXdd = new EXDDMaster(Name, ARPMasterXddFilename, WAPMasterXddFilename, _downloadfreq);

						if (null != masterXdd)
						{
							_referencedXdds.Add(masterXdd);
						}
					}
				}

				return _referencedXdds;
			}

			set
			{
				_referencedXdds = value;
			}
		}

		/// <summary>
		/// Given a reference to an xdd, determine the client configuration settings
		/// and use them to instantiate an xdd FilePath object that we can save to
		/// the database. The returned object does not represent the XDD content itself.
		/// However, when saving the object, as long as the RequireAsExportable flag
		/// is set to true, this will cause the xdd to be added to the list of exportable
		/// items.
		/// </summary>
		private EXDD GetXDDExportables(ReferencedXDDInfo x)
		{
			if (string.IsNullOrEmpty(Settings))
				return null;

			string xddFilename = GetAttributeValue(x.TypeInfo.ElementName, x.TypeInfo.AttrName);

			if(0 < xddFilename.Length)
			{
				RollingLog.Log("Agent configuration included {0} = '{1}', adding the XDD to exportable items...", x.TypeInfo.AttrName, xddFilename);

				if (x.TypeInfo.Type == typeof(EARPDiscovery))
				{
					EARPDiscovery arpDiscovery = new EARPDiscovery(xddFilename);
					if (null != arpDiscovery)
						return arpDiscovery;
				}
				else if (x.TypeInfo.Type == typeof(EWAPDiscovery))
				{
					EWAPDiscovery wapDiscovery = new EWAPDiscovery(xddFilename);
					if (null != wapDiscovery)
						return wapDiscovery;
				}
			}

			RollingLog.Log("XDD for type = {0} not included. removing the XDD from exportable items...", x.TypeInfo.Type.ToString());
			return null;
		}

		/// <summary>
		/// Given a tagname and attribute name, get that value from our
		/// XML.
		/// </summary>
		public string GetAttributeValue(string tagname, string attrname)
		{
			string returnStr = string.Empty;

			if (string.IsNullOrEmpty(Settings))
				return returnStr;

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(Settings);
			XmlNodeList nodes = xmlDoc.GetElementsByTagName(tagname);
			foreach (XmlNode node in nodes)
			{
				XmlAttributeCollection xmlAttributeCollection = node.Attributes;
				XmlNode idNode = xmlAttributeCollection.GetNamedItem(attrname);
				if (null != idNode)
					return idNode.Value;
			}

			return returnStr;
		}
		
		/// <summary>
		/// This will get all the attribute values specified in the attrname passed
		/// </summary>
		/// <param name="tagname"></param>
		/// <param name="attrname"></param>
		/// <returns></returns>
		public ArrayList GetAttributeValues(string tagname, string attrname)
		{
			if (string.IsNullOrEmpty(Settings))
				return null;

			ArrayList values = new ArrayList();

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(Settings);
			XmlNodeList nodes = xmlDoc.GetElementsByTagName(tagname);
			foreach (XmlNode node in nodes)
			{
				XmlAttributeCollection xmlAttributeCollection = node.Attributes;
				XmlNode idNode = xmlAttributeCollection.GetNamedItem(attrname);
				if (null != idNode)
					values.Add(idNode.Value);
			}

			return values;
		}

		/// <summary>
		/// Given tag name and attribute name, determine the enabled state.
		/// </summary>
		private bool IsEnabled(string elementname, string attrname, string attrvalue)
		{
			if (string.IsNullOrEmpty(Settings))
				return false;

			return attrvalue.ToLower() == GetAttributeValue(elementname, attrname).ToLower();
		}

		/// <summary>
		/// Client configurations can reference an agent watcher
		/// </summary>
		[XmlElement("ReferencedAgentWatcher")]
		public EAgentWatcher __ReferencedAgentWatcher
		{
			get
			{
				if (null == _referencedAgentWatcher)
				{
					return GetAgentWatcherExportable();
				}
				else
					return _referencedAgentWatcher;
			}

			set
			{
				_referencedAgentWatcher = value;
			}
		}
		
		/// <summary>
		/// If Agent Watcher is enabled, get the agent watcher settings
		/// from the agent configuration.
		/// </summary>
		private EAgentWatcher GetAgentWatcherExportable()
		{
			if (string.IsNullOrEmpty(Settings))
				return null;

			if (false == IsEnabled("AgentWatcher", "useWatcher", "true"))
				return null;

			string value = GetAttributeValue("AgentWatcher", "iniPath");
			string path = string.Format(@"\\{0}\ldlogon\{1}", DBCache.db.CoreName, value);

			if (false == File.Exists(path))
				return null;

			// we want to return an agent watcher object with the data populated.
			// we only want to find matching agent watchers based on the name, which
			// is why we're not using Load from DB.

			return EAgentWatcher.Load(EAgentWatcher.GetConfigName(path));
		}

		/// <summary>
		/// A client configuration can send custom data forms.
		/// </summary>
		[XmlElement("ReferencedCustomDataForms")]
		public List<ECustomDataForm> __ReferencedCustomDataForms
		{
			get
			{
				if (null == _referencedCustomDataForms)
				{
					_referencedCustomDataForms = new List<ECustomDataForm>();

					foreach (string filename in SelectedCustomDataForms)
					{
						ECustomDataForm exp = new ECustomDataForm(filename);

						if (null != exp)
							_referencedCustomDataForms.Add(exp);
					}
				}

				return _referencedCustomDataForms;
			}

			set
			{
				_referencedCustomDataForms = value;
			}
		}

		/// <summary>
		/// Determine the configured forms by reading the XML for the form filenames.
		/// </summary>
		private System.Collections.ArrayList SelectedCustomDataForms
		{
			get
			{
				System.Collections.ArrayList forms = new System.Collections.ArrayList();

				if (string.IsNullOrEmpty(Settings))
					return forms;

				int i = 0;
				while (true)
				{
					string form = GetAttributeValue("CustomFormSent", string.Format("CustomDataFormSent{0}", i));
					if (0 == form.Length)
						break;

					forms.Add(form);
					i = i + 1;
				}

				return forms;
			}
		}

		/// <summary>
		/// A client config can send an alert ruleset.
		/// </summary>
		[XmlElement("ReferencedAlertRulesets")]
		public List<AlertRuleset> __ReferencedAlertRulesets
		{
			get
			{
				if (null == _referencedAlertRulesets)
				{
					if (string.IsNullOrEmpty(Settings))
						return null;

					_referencedAlertRulesets = new List<AlertRuleset>();

					ArrayList alrConfigGuids = GetAttributeValues("ConfigItem", "Guid"); // get a list of all guids of an alert ruleset
					foreach (string guid in alrConfigGuids)
					{
						if (guid.Length > 0)
						{
							RollingLog.Log("Agent configuration included Alert ruleset = {0}, adding the behavior to exportable items...", guid);

							try
							{
								AlertRuleset reference = (AlertRuleset)Exportable.LoadFromDB(typeof(AlertRuleset), guid);
								if( null == reference )
									RollingLog.Log("ERROR: Failed to load alert ruleset for guid = {0}", guid);
								else
									_referencedAlertRulesets.Add(reference);
							}
							catch( Exception e )
							{
								RollingLog.Log("Alert ruleset not found for guid {0}: {1}", guid, e.ToString() );
							}
						}
						else
						{
							RollingLog.Log("The selected guid is empty.");
						}
					}
				}

				return _referencedAlertRulesets;
			}
			set
			{
				_referencedAlertRulesets = value;
			}
		}

		/// <summary>
		/// A client config can reference a power management config.
		/// </summary>
		[XmlElement("ReferencedPowerManagementDef")]
		public List<PolicyDef> __ReferencedPowerManagementDef
		{
			get
			{
				if (null == _referencedPowerManagementDef)
				{
					_referencedPowerManagementDef = new List<PolicyDef>();

					string policyIdn = GetAttributeValue("PowerManagement", "SelectedPolicyIDN");

					if (!string.IsNullOrEmpty(policyIdn))
					{
						PolicyDef reference = null;
						reference = (PolicyDef)Exportable.LoadFromDB(typeof(PolicyDef), policyIdn);

						if (null != reference)
							_referencedPowerManagementDef.Add(reference);
					}
					else
					{
						RollingLog.Log("__ReferencedPowerManagementDef: no selected policy");
					}

				}

				return _referencedPowerManagementDef;
			}

			set
			{
				_referencedPowerManagementDef = value;
			}
		}

		/// <summary>
		/// Get the current default configuration for the specified OS. Return null
		/// if the database query fails.
		/// </summary>
		public static EClientConfig GetDefaultConfiguration(OSType osType)
		{
			try
			{
				List<Exportable> results = LoadFromDBByFilter(typeof(EClientConfig), DBLoadSaveLevel.ToParent, "e.DefaultConfig = ? and e.OsType = ?", 1, osType);
				if (results.Count > 0)
					return results[0] as EClientConfig;
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("GetDefaultConfiguration failed: " + e.ToString());
				return null;
			}

			return null;
		}

		/// <summary>
		/// Get the previous default configuration for the specified OS. Return null
		/// if the database query fails.
		/// </summary>
		private EClientConfig GetPreviousDefaultConfiguration(OSType osType, int newID)
		{
			EClientConfig clientConfig = null;
			try
			{
				List<Exportable> results = LoadFromDBByFilter(typeof(EClientConfig), DBLoadSaveLevel.ToParent, "e.DefaultConfig = ? and e.OsType = ?", 1, osType);
				foreach (EClientConfig ec in results)
				{
					if (ec.ID != newID)
					{
						clientConfig = ec;
						break;
					}
				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("GetDefaultConfiguration failed: " + e.ToString());
                clientConfig = null;
			}
			return clientConfig;
		}

		/// <summary>
		/// Return the configuration's OS Type
		/// </summary>
		public static OSType GetConfigurationOsType(int idn)
		{
			try
			{
				DataRow row = CyviViaDatabase.Get().ExecuteRowP("select OsType from ClientConfig where ClientConfig_idn = ?", idn);
				return (ClientConfig.OSType)RowHelper.GetInt(row, "OSType", 0);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Exception retrieving configuration OS Type " + e.Message);
				return OSType.Unknown;
			}
		}


		/// <summary>
		/// Used by the user interface to indicate if this config is being
		/// saved locally (i.e. to disk), or if it is being saved as a wizard.
		/// </summary>
		[XmlIgnore]
		public bool LocalSave
		{
			get
			{
				return _localSave;
			}
			set
			{
				_localSave = value;
			}
		}

		public override Exportable FindDuplicate()
		{
			try
			{
				string filter = SelectPrefix + string.Format("WHERE e.Name LIKE ? AND e.{0} != ? {1}", IDColumn, And_EnumerateFilter);
				List<Exportable> results = LoadFromDBWithSQL(typeof(EClientConfig), filter, Name + "%", ID);
				if (0 == results.Count)
					return null;
				return (EClientConfig)results[GetHighestFileNumberIndex(results)];
			}
			catch (Exception e)
			{
				RollingLog.Log(e.ToString());
				return null;
			}
		}

		private int GetHighestFileNumberIndex(List<Exportable> results)
		{
			int value = -1;
			int htfni = 0; // index to the results list of the Exportable with the highest copy number

			for (int i = 0; i < results.Count; i++)
			{
				if (results[i].Name.EndsWith(")"))
				{
					int left_paren_index = results[i].Name.LastIndexOf('(');
					if (-1 != left_paren_index)
					{
						int temp;
						if (int.TryParse(results[i].Name.Substring(left_paren_index + 1, results[i].Name.Length - left_paren_index - 2), out temp) && temp > value )
						{
							value = temp;
							htfni = i;
						}
					}
				}
			}

			return htfni;
		}

		public override void BeforeExport()
		{
			UpdateConfigStateBeforeSaving();

			if (false == ExportableSaveState.SavingToDB)
			{
				RollingLog.Log("EClientConfig.BeforeExport ({0}): clearing referenced items to force them to reload.", Name);

				__ReferencedAgentWatcher = null;
				__ReferencedBehaviors = null;
				__ReferencedCustomDataForms = null;
				__ReferencedDesktopManagerBranding = null;
				__ReferencedAlertRulesets = null;
				__ReferencedXdds = null;
				__ReferencedPowerManagementDef = null;

				base.BeforeExport();
			}
			else
			{
				base.BeforeExport();
				RollingLog.Log("EClientConfig.BeforeExport ({0}): NOT clearing referenced items", Name);
			}
		}

		public static string GetCoreFQDN()
		{
			return DBCache.db.CoreFQDN;
		}

		/// <summary>
		/// Save any items that are referenced by this configuration.
		/// </summary>
		protected void SaveReferencedItems(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
		{
			SaveRemediationServer();

			if (DBLoadSaveLevel.AllAssociations > whatToSave)
				return;

			if (_referencedBehaviors != null)
			{
				foreach (EAgentBehavior behavior in _referencedBehaviors)
				{
					string guid = behavior.Guid;

					// Migrate settings from the agent config to the connectivity behavior
					if (behavior is global::PanelManager.AgentSettings.ClientConnectivityBehavior
						&& ((global::PanelManager.AgentSettings.ClientConnectivityBehavior)behavior).MissingSettingsFromAgentConfig())
					{
						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.LoadXml(Settings);
						((global::PanelManager.AgentSettings.ClientConnectivityBehavior)behavior).GetSettingsFromAgentConfigXml(xmlDoc);
					}

					behavior.SaveToDB(failIfCoresDontMatch, whatToSave);
				}
			}

			if (_referencedPowerManagementDef != null)
			{
				foreach (PolicyDef pmptDef in _referencedPowerManagementDef)
				{
					pmptDef.SaveToDB(failIfCoresDontMatch, whatToSave);
					
					//also update the GUID stored on the datapanel for the selected policy
					if (PanelManager.powerManagementDataObject != null)
					{
						PanelManager.powerManagementDataObject.SelectedPolicyGuid = pmptDef.Guid;
					}
				}
			}

			if (null != _referencedAgentWatcher)
				_referencedAgentWatcher.SaveToDB(failIfCoresDontMatch, DBLoadSaveLevel.All);

			if (_referencedCustomDataForms != null)
			{
				foreach (ECustomDataForm form in _referencedCustomDataForms)
					form.SaveToDB(failIfCoresDontMatch, whatToSave);
			}

			if (_referencedAlertRulesets != null)
			{
				foreach (AlertRuleset reference in _referencedAlertRulesets)
					reference.SaveToDB(failIfCoresDontMatch, whatToSave);
			}

			if (_referencedXdds != null)
			{
				foreach (EXDD xdd in _referencedXdds)
					xdd.Save();
			}
		}

		/// <summary>
		/// If the configuration is being modified, then audit those changes
		/// </summary>
		protected void CollectAuditingInfo()
		{
			string oldXML = _previousExportable != null ? ((EClientConfig)_previousExportable).Settings : "";
			string oldName = _previousExportable != null ? ((EClientConfig)_previousExportable).Name : "";

			if (false == AlreadyAudited)
			{
				try
				{
					AuditChanges(oldXML, Settings, oldName);
				}
				catch (Exception e)
				{
					RollingLog.Log("Exception thrown while auditing changes: {0}", e.Message);
				}
			}
		}

		/// <summary>
		/// If the configuration is set to be the default config, or is no longer
		/// the default config, then make sure that the current default is properly
		/// defined before moving on.
		/// </summary>
		protected void ResolveDefaultStatus()
		{
			if (DefaultConfig > 0)
			{
				if (!AlreadyExistsAndDefault())
				{
					RollingLog.Log("EClientConfig OnSaveToDB: {0} is set to be the default config, removing the exisiting default config for ostype = {1}", Name, OSType);
					RemoveDefaultValueForOSType();
				}
			}
			else
			{
				// Since a core can now pull down a client config from another core, we need to determine
				// if we're exporting an attribute from a core where a client config isn't the default,
				// but the existing config on the system we're importing to is default. If this happens,
				// then we have to change the incoming client config to be the default config.
				if (AlreadyExistsAndDefault())
				{
					RollingLog.Log("EClientConfig OnSaveToDB: {0} is not the default config on the source core, but it is on the target core. Changing it to default...", Name);
					DefaultConfig = 1;
				}
			}
		}

		/// <summary>
		/// If the configuration has changed, and the configuration has a rebuild flag
		/// set, then rebuild files according to the new configuration.
		/// </summary>
		protected void BuildFiles(DBLoadSaveLevel whatToSave)
		{
            if (whatToSave > DBLoadSaveLevel.None)
            {
                if (RebuildConfigs)
                {
                    bool webserviceOn = Exportable.SaveViaWebService;
                    Exportable.SaveViaWebService = false;
                    try
                    {
                    if ((_previousExportable != null) && (String.Compare(_previousExportable.Name, Name, true) != 0)) // X. True=ignoreCase
                    {
                        if (OSType == OSType.Windows || OSType == OSType.WinServer)
                            ClientCfgPanelManager.DeleteConfigurationFiles(_previousExportable.Name);
                        else if (OSType == OSType.WinEmbedded)
                            ClientCfgPanelManager.DeleteConfigurationFiles(_previousExportable.Name);
                        else if (OSType == OSType.Macintosh)
                            ClientCfgPanelManager.DeleteConfigurationFiles(_previousExportable.Name);
                        else if (OSType == OSType.Linux || OSType == OSType.LinuxEmbedded)
                            ClientCfgPanelManager.DeleteConfigurationFiles(_previousExportable.Name);
                        else if (OSType == OSType.HPUX)
                            ClientCfgPanelManager.DeleteConfigurationFiles(_previousExportable.Name);
                        else if (OSType == OSType.Solaris)
                            ClientCfgPanelManager.DeleteConfigurationFiles(_previousExportable.Name);
                    }
                    try
                    {
                        BuildConfigFiles(true, true);
                    }
                    catch (Exception e)
                    {
                        RollingLog.Log("Error trying to build config files for agent config: {0}, message: {1}", Name, e.Message);
                    }
                    }
                    finally
                    {
                    Exportable.SaveViaWebService = webserviceOn;
                    }
                }
            }
		}

		protected void BuildUpdatedSettingsXML()
		{
			if (null != PanelManager)
			{
				PanelManager.BuildXmlFromDataObject();
				Settings = FormatXml(PanelManager.settings);
			}
		}

		protected void UpdateConfigStateBeforeSaving()
		{
			// The method below is meant to keep the agent XML in sync with the PanelManager
			// state especially in cases where we are upgrading agent config XML from legacy
			// schemas.
			// We have put this here because the datapanel modules map back to the XML
			// which is then saved as part of the ClientConfig.Settings exportable state.
			BuildUpdatedSettingsXML();
		}

		protected override void OnHandleRemappedChildGuids()
		{
			// Some datapanels need to remap agent watchers, XDDs, custom data
			// forms, etc. This is essential when live syncing or importing an entire
			// config into a target core.
			if (null != PanelManager && null != PanelManager.DataObjects)
			{
				foreach (ClientConfigDataObject dp in PanelManager.DataObjects)
				{
					try
					{
						dp.RemapGuids();
					}
					catch
					{
						// ignore errors and continue! we don't want to quit in the middle just
						// because one thing broke.
					}
				}

				// This is a HACK. We can't seem to mark the behavior as "dependent", so we go around the
				// system and manually remap the behavior and force the config to point to it via the panel manager.
				PanelManager.rebootOptionsDataObject.AlternateClientInstallRebootBehaviorGuid = 
					GuidMapper.Lookup(null, PanelManager.rebootOptionsDataObject.AlternateClientInstallRebootBehaviorGuid);
			}

			// We MUST call the base implementation so that the client configuration data is
			// re-serialized and contains the mapped values. If we don't that the system will export
			// the configuraiton even if the live synch policy is set to Skip. So always, always, always
			// call the base.OnHandleRemappedChildGuids();
			base.OnHandleRemappedChildGuids();
		}

		protected override void BeforeSave(DBLoadSaveLevel whatToSave)
		{
			UpdateConfigStateBeforeSaving();

			if (false == LocalSave)
				RewriteAuthenticationSettings();

			base.BeforeSave(whatToSave);
		}

		protected override void OnSaveToDB( bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave )
		{
			RollingLog.Log("Entering EClientConfig.OnSaveToDB");

            if (whatToSave > DBLoadSaveLevel.None )
			{
				// Save referenced behaviors and such
				SaveReferencedItems(failIfCoresDontMatch, whatToSave);
			}

			ResolveDefaultStatus(); // before the row is written, so a default flag it sets is stored
			try
			{
				base.OnSaveToDB(failIfCoresDontMatch, whatToSave);
			}
			catch(SqlException e)
			{
				//Provide a friendly message for the tenant error
				if (e.Message.Contains("R_Tenant"))
				{
					RollingLog.Log("Error, importing or syncing agent configurations that reference a tenant is not supported");
				}
				throw e;
			}

			CollectAuditingInfo();

			BuildFiles(whatToSave);
		}

		/// <summary>
		/// If we're a default config, then point the default config files to this one for 
		/// the OS that we've edited.
		/// </summary>
		private void SetConfigAsDefault()
		{
			if (0 < DefaultConfig && (OSType.Windows == OSType || OSType.WinServer == OSType || OSType.WinEmbedded == OSType))
			{
				string src = Path.Combine(DB.LDLogonPath, this.Name + ".ini");

				string subpath = "";
				if (OSType.Windows == OSType) subpath = "Client";
				else if (OSType.WinServer == OSType) subpath = "Server";
				else if (OSType.WinEmbedded == OSType) subpath = "Embedded";

				string dst = Path.Combine(DB.LDLogonPath, "Default" + subpath + ".ini");

				RollingLog.Log("Copying " + src + " to " + dst);
				File.Copy(src, dst, true);
			}

			// nothing to do if a Linux/Macintosh/HPUX/Solaris config is set as the default.
		}

		/// <summary>
		/// Do we already have a default configuration defined? If we're exporting, then
		/// our local database is going to already have a default configuration. We can't 
		/// have multiple default configurations, so we need to change the previous default
		/// to be just a normal configuratoin. This method determines if one is already 
		/// defined as the default.
		/// </summary>
		private bool AlreadyExistsAndDefault()
		{
			return (_previousExportable != null && ((EClientConfig)_previousExportable).DefaultConfig > 0);
		}

		/// <summary>
		/// We can't have multiple default configurations for the same OS, so if we're
		/// exporting another one, we have to remove the default value from the previous one.
		/// </summary>
		private void RemoveDefaultValueForOSType()
		{
			string sql = "Update ClientConfig SET DefaultConfig = ?, Revision = Revision + 1, LastSavedDate = #CURRENT_DATE#, LastSavedBy = ? WHERE DefaultConfig = ? AND OsType = ? AND ClientConfig_Idn != ?";
			DBCache.db.ExecuteNonQueryP( sql, 0, EClientConfig.CurrentUserName, 1, (int)OSType, ID );
		}

		/// <summary>
		/// ACSBLD-143496: File->Save solution when config_gen tool is not used in Linux
		/// </summary>
		internal void ResaveSettings()
		{
			if (ID <= 0) return;
			DBCache.db.ExecuteUpdate("ClientConfig", "Settings", Settings, ID );
		}

    /// <summary>
    /// Before exporting a client config, we need to recreate a new certificate list
    /// with the most up to date information. This method determines the certificate namess.
    /// </summary>
    public void RewriteAuthenticationSettings()
		{
			// nothing to do if the OS is Windows
			if( OSType.Windows == OSType )
				return;

			XmlDocument xmlDoc = new XmlDocument();
			string xmlSource = Settings;
			xmlDoc.LoadXml(xmlSource);
			string cmd = "Agent_AuthenticationSettings";
			if (OSType.Macintosh == OSType)
				cmd = "MacCba";

			XmlNodeList nodes	= xmlDoc.GetElementsByTagName(cmd);
			XmlNode rootNode	= xmlDoc.DocumentElement;
			XmlElement newAS	= xmlDoc.CreateElement(cmd);

			foreach(XmlNode node in nodes)
			{
				//find the certs within the settings
                List<String> certsWithinSettings = new List<String>();
				foreach(XmlNode childNode in node.ChildNodes)
				{
					if(childNode.Name == "Certificates")
					{
						foreach(XmlNode attr in childNode.Attributes)
						{
                            certsWithinSettings.Add( attr.Value);
						}
					}
				}
				// get the items from the trusted core list
				// they get stored in cert0, cert1, cert2, etc
                GetCoreInfo gci = new GetCoreInfo();
                ArrayList list = new ArrayList();
				gci.GetTrustedCertificateList(list);
				int num = 0;

				XmlElement Certificates = xmlDoc.CreateElement("Certificates");

				foreach(CheckedListBoxItem item in list)
				{
                    // If the cert is also in the settings
                    if( certsWithinSettings.Contains( item.KEY ) )
                    {
					    // create a new attribute with the new name
					    string name = string.Format(@"CERT{0}",num);
					    Certificates.SetAttribute(name,item.KEY);
					    ++num;
                    }
				}

				// create the replacement element
				newAS.AppendChild(Certificates);
				// copy the attributes from the old element to the new element
				XmlAttributeCollection attrs = node.Attributes;
				foreach(XmlNode attr in attrs)
					newAS.SetAttribute(attr.Name,attr.Value);
				// replace the node with the new node
                rootNode.ReplaceChild(newAS, node);
                break;
			}

			// format the xml
			Settings = EClientConfig.FormatXml(xmlDoc);
		}

		/// <summary>
		/// Takes an XmlDocument instance and writes it into a
		/// string setting our DB string exportable value so that
		/// it can be saved to DB.
		/// 
		/// The string written is written in the default XML writer
		/// with indentations for easier human readability
		/// </summary>
		public static string FormatXml(XmlDocument xmldoc)
		{
			//get the xml
			StringBuilder out1 = new StringBuilder();
			StringWriter out2  = new StringWriter(out1);

			//write the file
			XmlTextWriter writer = new XmlTextWriter(out2);
			writer.Formatting = Formatting.Indented; // X. indent the format
            xmldoc.WriteTo(writer);

			//flush and close
			writer.Flush();
			writer.Close();

			return out1.ToString();
		}

		public override void OnDeleteFromDB()
		{
			string configName = Name;
			base.OnDeleteFromDB();

			// LDMS-1362
			AuditLDMS.Add(
				LastSavedBy,
				String.IsNullOrEmpty(RemoteConsole) ? Environment.MachineName : RemoteConsole,
				"Agent Configuration", "Delete Configuration", configName, DBCache.db.CoreName);

			ClientCfgPanelManager.DeleteConfigurationFiles(Name);
		}

		/// <summary>
		/// Get the identity value for the specified client configuration name.
		/// </summary>
		public static int GetClientConfigIdn(string configname)
		{
			string sql = "SELECT * FROM ClientConfig WHERE Name = ?";
			DataTable dt = DBCache.db.ExecuteDataTableP(sql, configname);

			if (null != dt)
			{
				foreach (DataRow dr in dt.Rows)
				{
					return Convert.ToInt32(dr["ClientConfig_Idn"]);
				}
			}

			return -1;
		}

		public static void BuildDefaultRequiredObjects()
		{
			RollingLog.Log("Ensuring default agent configurations exist");

			try
			{
				ClientCfgDefaultConfigBuilder.EnsureDefaultConfigsExist();
			}
			catch (Exception e)
			{
				RollingLog.Log("Error ensuring default agent configurations, message: {0}", e.Message);
			}
		}

		/// <summary>
		/// Rebuild the configs after a network interface or certificate change. For a full rebuild, specify
		/// null or an empty string for the configName.
		/// </summary>
		/// <param name="configurationName">the name of the configuration to rebuild. Null or empty string for all</param>
		public static bool RebuildConfigsForNtStaCfgChange( string configurationName, bool resetCertList )
		{
			return RebuildConfigsForNtStaCfgChange( configurationName, resetCertList, false );
		}

		/// <summary>
		/// Rebuild the configs after a network interface or certificate change. For a full rebuild, specify
		/// null or an empty string for the configName.
		/// </summary>
		/// <param name="configurationName">the name of the configuration to rebuild. Null or empty string for all</param>
		public static bool RebuildConfigsForNtStaCfgChange( string configurationName, bool resetCertList, bool alreadyAudited )
		{
			bool returnResytlt = true;

			//publish default configurations, if needed
			ProgressEvent.TriggerEvent( ProgressEventTypes.PEVENT_Information, Strings.RebuildAll_EnsureDefaultConfigExist );
			BuildDefaultRequiredObjects();

			//get the configs that need to rebuilt
			Hashtable configs = ClientCfgPanelManager.GetConfigurations( configurationName );
			int configCount = configs.Count;
			int i=0;
			

			if( configurationName != null && configurationName.Length > 0 )
				RollingLog.Log("Entering RebuildConfigsForNtStaCfgChange for " + configurationName);
			else
				ProgressEvent.TriggerEvent( ProgressEventTypes.PEVENT_Information, string.Format( CyviVia.ManagementSuite.WinConsole.Resources.GetString("ProgressEvent.RebuildingClientConfigs"), configCount ));

			//process configs
			foreach( string key in configs.Keys )
			{
                bool success = true;
				EClientConfig config = (EClientConfig)configs[key];
				try
				{
					ProgressEvent.TriggerEvent(ProgressEventTypes.PEVENT_WorkingIndeterminate, config.Name);

                    RollingLog.Log("Publish windows OS type client install Vul Def files");

					int value = (100*(++i))/configCount;
					ProgressEvent.TriggerEvent( ProgressEventTypes.PEVENT_Progress, value.ToString() );

					success = config.SaveConfig( alreadyAudited );
				}
				catch(Exception e)
				{
					success = false;
					if( e is System.Threading.ThreadAbortException )
						throw e;
					else
						ProgressEvent.TriggerEvent( ProgressEventTypes.PEVENT_Failure,
							string.Format( CyviVia.ManagementSuite.WinConsole.Resources.GetString("ProgressEvent.FailedToRebuildConfig"), e.Message ) );
				}

				if( success )
					ProgressEvent.TriggerEvent( ProgressEventTypes.PEVENT_WorkingIndeterminate, string.Format( Strings.SavedConfig, config.Name));
				else
				{
					ProgressEvent.TriggerEvent( ProgressEventTypes.PEVENT_Failure, string.Format( Strings.FailedToSaveConfig, config.Name ));
					returnResytlt = false;
				}
			}

			return returnResytlt;
		}

        /// <summary>
        /// Given an agent configuration rebuild the supporting configuration
        /// and settings files.
        /// </summary>
		private bool SaveConfig(bool alreadyAudited)
		{
			RollingLog.Log("SaveConfig for: {0} ", Name );

            // Create Panel Manager State from the current Agent Configuration Settings XML
            CyviVia.ManagementSuite.ldPropertySheet.ldPropertySheetDialog p = ClientCfgDefaultConfigBuilder.LoadClientConfiguration( this );
			ClientCfgPanelManager pm = (ClientCfgPanelManager)p.panelManager;
			if(pm.HasRightsToAllAgentSettings())
			{
                // Build the supporting ini/config files and save them.
				p.okButton_Click( null, null );
			}
			else
			{
				RollingLog.Log("Unable to save this config because the console user does not have rights to all agent settings.");
				return false;
			}

			return true;
		}

		private ClientCfgPanelManager _pm = null;

		/// <summary>
		/// during a save, this object needs to act the exportable, and
		/// as the panel manager. This needs to return the panel manager.
		/// </summary>
		[XmlIgnore]
		public ClientCfgPanelManager PanelManager
		{
			get 
			{
				if (null == _pm && OSType.Unknown != OSType)
				{
					RollingLog.Log("Loading new panel manager for config: {0}", Name);
					_pm = ClientCfgPanelManager.LoadPanelManager(OSType, this, this.AlreadyAudited);
				}

				return _pm;
			}

			set
			{
				_pm = value;
			}
		}

		[XmlIgnore]
		public string CoreName
		{
			get 
			{ 
				return PanelManager.CoreName;
			}
		}

		/// <summary>
		/// Appropriately call into the panel manager based on the os type of this
		/// configuration, and force the report files to be rebuilt.
		/// </summary>
		public bool BuildConfigFiles(bool resetCertList, bool alreadyAudited)
		{
			bool success = true;
			RollingLog.Log("Entering BuildConfigFiles for: {0} OSType: {1}", Name, OSType);
			try
			{
				switch (OSType)
				{
					case OSType.Windows:
					case OSType.WinServer:
					case OSType.WinEmbedded:
						success = SaveWindowsTypeConfigFiles(resetCertList, alreadyAudited);
						break;

					case OSType.Macintosh:
						success = SaveMacTypeConfigFiles(alreadyAudited);
						break;

					case OSType.Linux:
						success = LinuxClientCfgPanelManager.BuildConfigurationFiles(Name, Settings);
						break;

                    case OSType.AIX:
                        success = AIXClientCfgPanelManager.BuildConfigurationFiles(Name, Settings);
                        break;

                    case OSType.LinuxEmbedded:
						success = LinuxEmbeddedClientCfgPanelManager.BuildConfigurationFiles(Name, Settings);
						break;

					case OSType.HPUX:
						success = HPUXClientCfgPanelManager.BuildConfigurationFiles(Name, Settings);
						break;

					case OSType.Solaris:
						success = SolarisClientCfgPanelManager.BuildConfigurationFiles(Name, Settings);
						break;

					default:
						RollingLog.Log("Unable to build configuration files for {0} unknown OS type: {1}", Name, OSType);
						success = false;
						break;
				}
			}
			catch (Exception e)
			{
				RollingLog.Log("Error building config files for: {0} message: {1}", Name, e.Message);
				success = false;
			}

			RollingLog.Log("Building config files for: {0} {1}", Name, success ? "complete" : "failed");
			return success;
		}

		private bool SaveWindowsTypeConfigFiles(bool resetCertList, bool alreadyAudited)
		{
			bool success = true;

			// This is a HACK to make the RemediationServersIO and
			// RemediateServer data objects work correctly for server configs.
			if (OSType.WinServer == OSType)
			{
				for (int j = 0; j < PanelManager.DataObjects.Length; j++)
				{
					if (typeof(StartDataObject) == PanelManager.DataObjects[j].GetType())
					{
						((StartDataObject)PanelManager.DataObjects[j]).RTPlus = true;
						break;
					}
				}
			}
			
			// Add this for auditing purposes.
			PanelManager.EConfig.AlreadyAudited = false;

			if (PanelManager.BuildMsiFromDataObject())
			{
				success = PanelManager.CreateIni();
				if (!success)
					RollingLog.Log("Failed to create ini");

				if( success && DefaultConfig > 0)
				{
					SetConfigAsDefault();
				}
			}
			else
			{
				RollingLog.Log("Failed to create msi");
				success = false;
			}

			return success;
		}

		private bool SaveMacTypeConfigFiles(bool alreadyAudited)
		{
			bool success = false;
			PanelManager.CreateConfigFilesOnly = true;
			success = ((MacClientCfgPanelManager)(PanelManager)).BuildMacConfigFiles();

			// Add this for auditing purposes.
			PanelManager.EConfig.AlreadyAudited = false;

			return success;
		}

		private void AuditChanges(string originalXML, string currentXML, string originalName)
		{
			string auditEvent = "Create Configuration";
			string auditEventSubOps = string.Empty;
			string oldCfgName = string.Empty;
			string newCfgName = string.Empty;

			bool done = false;

			if (!string.IsNullOrEmpty(originalXML))
			{
				auditEventSubOps = AuditLDMS.GetXMLChanges(originalXML, currentXML);

				auditEvent = "Edit Configuration";
				done = true;

				if (Name != originalName)
				{
					newCfgName = Name;
					oldCfgName = originalName;
				}

				if (((EClientConfig)_previousExportable).OwnerShort != OwnerShort)
				{
					string owner = string.Format("<Owner><OldValue>{0}</OldValue><NewValue>{1}</NewValue></Owner>", "1" == ((EClientConfig)_previousExportable).OwnerShort ? "Public" : ((EClientConfig)_previousExportable).OwnerShort, "1" == OwnerShort ? "Public" : OwnerShort);

					//This piece of XML needs to be added to the corresponding section in AuditEventSubOps.
					auditEventSubOps = InsertAuditEvent(auditEventSubOps, owner);
				}

				if (DefaultConfig > 0)
				{
					if (!AlreadyExistsAndDefault())
					{
						EClientConfig prevDefaultConfig = GetPreviousDefaultConfiguration(OSType, ID);
						string defaultConfiguration = string.Format("<DefaultConfiguration><OldValue>{0}</OldValue><NewValue>{1}</NewValue></DefaultConfiguration>", prevDefaultConfig != null ? prevDefaultConfig.Name : "", Name);

						//This piece of XML needs to be added to the corresponding section in AuditEventSubOps.
						auditEventSubOps = InsertAuditEvent(auditEventSubOps, defaultConfiguration);
					}
				}
			}

			if( ( !done || auditEventSubOps.Contains("<NewValue>") ==true ) || string.IsNullOrEmpty(oldCfgName) == false )
			{
				if (auditEventSubOps.Contains("<NewValue>") == false)
					auditEventSubOps = "";

				AuditLDMS.Add(LastSavedBy, String.IsNullOrEmpty(RemoteConsole) ? Environment.MachineName : RemoteConsole, "Agent Configuration", auditEvent, Name, oldCfgName, newCfgName, auditEventSubOps, DBCache.db.CoreName);
			}
		}

		private string InsertAuditEvent(string xmlChanges, string toInsert)
		{
			string temp = xmlChanges;
			int insertIndex = temp.IndexOf("</Changes>");
			if (-1 != insertIndex)
			{
				temp = temp.Substring(0, insertIndex);
			}
			temp += toInsert;
			if (-1 != insertIndex)
			{
				temp += "</Changes>";
			}
			return temp;
		}


		#region RemediationServer/Backupserver processing
		/// <summary>
		/// the remediation server is needed for some exportables built from the advance security panel
		/// in the agent config.
		/// </summary>
		private RemediationServer _remediationServer = null;
		[XmlElement("ReferencedRemediationServer")]
		public RemediationServer __ReferencedRemediationServer
		{
			get 
			{
				_remediationServer = null;
				string lta8021xSupport = GetAttributeValue("Lta8021xSupport", "Lta8021x");
				if (string.IsNullOrEmpty(lta8021xSupport) || string.Compare(lta8021xSupport, "enable", true) != 0)
					return _remediationServer; // null object

				string serverName = GetAttributeValue("Lta8021xSupport", "RemediationServer");
				if (string.IsNullOrEmpty(serverName))
					return _remediationServer; // null object
				
				// load the existing remediation server so that we get the correct guid.
				ArrayList serversList = RemediationServersIO.Load();
				foreach (RemediationServer rs in serversList)
				{
					if (string.Compare(rs.ServerName, serverName, true) == 0)
					{
						_remediationServer = rs;
						break;
					}
				}

				return _remediationServer;
			}
			set
			{
				_remediationServer = value;
			}
		}


		/// <summary>
		/// save the remediation server that is part of the EConfig.
		/// </summary>
		private void SaveRemediationServer()
		{
			if(null == _remediationServer)
				return;
			
			// load the stuff from disk.
			ArrayList servers = RemediationServersIO.Load();
			if (null == servers)
				servers = new ArrayList();

			int numservers = (null == _remediationBackupServer) ? 1 : 2;
			for (int serverToSave = 0; serverToSave < numservers; ++serverToSave)
			{
				RemediationServer server = null;
				if (serverToSave == 0)
					server = _remediationServer;
				else if (serverToSave == 1) 
					server = _remediationBackupServer;

				// find ourselves
				int i = servers.Count - 1;
				for (; i >= 0; --i)	
				{
                    if (  String.Compare( ( servers[i] as RemediationServer ).ServerName, server.ServerName, true) == 0 ) 
					{
						servers[i] = server;
						break;
					}
				}
				if (i == -1) // didn't find ourselves in the list, so add us.
					servers.Add(server);
			}

			RemediationServersIO.Save(servers);
		}

		private RemediationServer _remediationBackupServer = null;
		[XmlElement("ReferencedBackupRemediationServer")]
		public RemediationServer __ReferencedBackupRemediationServer
		{
			get 
			{
				_remediationBackupServer = null;
				if (null != _remediationServer)
				{
					if (!string.IsNullOrEmpty(_remediationServer.BackupServer))
					{
						ArrayList serversList = RemediationServersIO.Load();
						foreach (RemediationServer rs in serversList)
						{
							if (string.Compare(rs.ServerName, _remediationServer.BackupServer, true) == 0)
							{
								_remediationBackupServer = rs;
								break;
							}
						}
					}
				}
				return _remediationBackupServer;
			}

			set
			{
				_remediationBackupServer = value;
			}
		}
		#endregion RemediationServer/Backupserver processing

		#region class stuff
		/// <summary>
		/// Used for keeping track of referenced settings in agent configurations.
		/// </summary>
		public class ReferencedTypeInfo
		{
			public Type Type;
			public string ElementName;
			public string AttrName;

			public string EnableElementName;
			public string EnableAttrName;
			public string EnableAttrValue;

			public ReferencedTypeInfo(Type type, string elementName, string attrName)
			{
				Type = type;
				ElementName = elementName;
				AttrName = attrName;

				EnableElementName = string.Empty;
				EnableAttrName = string.Empty;
				EnableAttrValue = string.Empty;
			}

			public ReferencedTypeInfo(Type type, string elementName, string attrName, string enableElementName, string enableAttrName, string enableAttrValue)
			{
				Type = type;
				ElementName = elementName;
				AttrName = attrName;

				EnableElementName = enableElementName;
				EnableAttrName = enableAttrName;
				EnableAttrValue = enableAttrValue;
			}

		}

		/// <summary>
		/// Used for keeping track of XDD references inside agent configurations
		/// </summary>
		public class ReferencedXDDInfo
		{
			public XDDTypeEnum XDDType;
			public ReferencedTypeInfo TypeInfo;

			public ReferencedXDDInfo(XDDTypeEnum xddType, Type type, string elementName, string attrName)
			{
				XDDType = xddType;
				TypeInfo = new ReferencedTypeInfo(type, elementName, attrName);
			}

			public ReferencedXDDInfo(XDDTypeEnum xddType, Type type, string elementName, string attrName, string enableElementName, string enableAttrName, string enableAttrValue)
			{
				XDDType = xddType;
				TypeInfo = new ReferencedTypeInfo(type, elementName, attrName, enableElementName, enableAttrName, enableAttrValue);
			}
		}
		#endregion

        [XmlElement("ReferencedDesktopManagerBranding")]
        public List<EDesktopManagerBranding> __ReferencedDesktopManagerBranding
        {
            get
            {
                return null;
            }
            set
            {
                // do nothing
            }
        }
    }
}
