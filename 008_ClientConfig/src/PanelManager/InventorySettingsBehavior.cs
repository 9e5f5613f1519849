/*
 * Holds the inventory agent settings as behavior type 23. Most settings are public properties
 * marked [BehaviorPair], and PairName gives a different pair name where one is set. Defaults come
 * from two places, the field initializers and LoadBehaviorDefaultsInternal, and these do not
 * always agree. For example, ShouldMonitor starts false but is reset to true. UpgradeValue fills
 * specific missing pairs: the software monitoring values come from the SoftMon element of the
 * default Windows agent configuration XML, and the local scheduler comes from its "Inventory" node
 * or from stored defaults. GetLDIScanCommandLine is a stateless helper that builds a scanner
 * switch string from scan options.
 */
using System;
using System.Linq;
using System.Diagnostics;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Data.Utils;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.Diagnostics;
using RollingLog = CyviVia.ManagementSuite.Diagnostics.RollingLog;
using System.Xml;
using System.Xml.Serialization;
using CommonAgentSettingsProvider;

namespace PanelManager
{
    /// <summary>
    /// Reports the same behavior type constant as InventorySettingsBehavior, so the group and its
    /// behaviors agree on 23.
    /// </summary>
    public class InventorySettingsBehaviorGroup : EAgentBehaviorBaseGroup
    {
        override protected int BehaviorType { get { return InventorySettingsBehavior.BEHAVIOR_TYPE; } }

        public InventorySettingsBehaviorGroup() : base()
        {
        }
    }

    public class InventorySettingsBehavior : BehaviorBase<InventorySettingsBehavior, InventorySettingsBehaviorGroup>
    {
        #region BehaviorData
        /// <summary>
        /// Also passed to LoadObjectFromDefault in UpgradeValue when scheduler defaults must be
        /// loaded.
        /// </summary>
        public const int BEHAVIOR_TYPE = 23;
        override protected int __BehaviorType { get { return BEHAVIOR_TYPE; } }

        #region Searchlight

        public enum LocationReportingSetting
        {
            Disabled = 0,
            Enabled = 1
        }
        LocationReportingSetting _locationReporting = LocationReportingSetting.Disabled;
        [BehaviorPair]
        [XmlIgnore]
        public LocationReportingSetting LocationReporting { get { return _locationReporting; } set { _locationReporting = value; } }

        int _pollingIntervalNotLostMinutes = 240;
        /// <summary>
        /// Stored under the pair name PollingIntervalNotLost, not the property name. The same
        /// applies to PollingIntervalLost below.
        /// </summary>
        [BehaviorPair(PairName = "PollingIntervalNotLost")]
        [XmlIgnore]
        public int PollingIntervalNotLostMinutes { get { return _pollingIntervalNotLostMinutes; } set { _pollingIntervalNotLostMinutes = value; } }

        int _pollingIntervalLostMinutes = 15;
        [BehaviorPair(PairName = "PollingIntervalLost")]
        [XmlIgnore]
        public int PollingIntervalLostMinutes { get { return _pollingIntervalLostMinutes; } set { _pollingIntervalLostMinutes = value; } }
        
        bool _collectFileHashes = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool CollectFileHashes { get { return _collectFileHashes; } set { _collectFileHashes = value; } }

        bool _sendAllExecuted = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool SendAllExecuted { get { return _sendAllExecuted; } set { _sendAllExecuted = value; } }

        bool _sendFileUsageData = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool SendFileUsageData { get { return _sendFileUsageData; } set { _sendFileUsageData = value; } }

        bool _postToWebService = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool PostToWebService { get { return _postToWebService; } set { _postToWebService = value; } }

        /// <summary>
        /// The backing field starts at 1, and the setter clamps any value below 1 up to 1, so 0 or
        /// -5 are stored as 1.
        /// </summary>
        private int swScanFrequency = 1;
        [BehaviorPair]
        [XmlIgnore]
        public int SWScanFrequency
        {
            get
            {
                return swScanFrequency;
            }
            set
            {
                if (value < 1) value = 1;
                swScanFrequency = value;
            }
        }

        int _changeLogDaysToKeep = 90;
        [BehaviorPair]
        [XmlIgnore]
        public int ChangeLogDaysToKeep { get { return _changeLogDaysToKeep; } set { _changeLogDaysToKeep = value; } }


        string _dataFileExtensions = "";
        [BehaviorPair]
        [XmlIgnore]
        public string DataFileExtensions { get { return _dataFileExtensions; } set { _dataFileExtensions = value; } }

        bool _autoUpdateLDAppl = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool AutoUpdateLDAppl  { get { return _autoUpdateLDAppl; } set { _autoUpdateLDAppl = value; } }

        /// <summary>
        /// Has no backing field. Reads go through GetBool with false as the fallback, and writes go
        /// through SetPair.
        /// </summary>
        [BehaviorPair]
        [XmlIgnore]
        public bool DontSendEventDates
        {
            get { return GetBool("DontSendEventDates", false); }
            set { SetPair("DontSendEventDates", value); }
        }

        #endregion

        bool _swScanModeAll = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool SWScanModeAll { get { return _swScanModeAll; } set { _swScanModeAll = value; } }

        int _clientDatabaseDaysToKeep = -1;
        [BehaviorPair]
        [XmlIgnore]
        public int ClientDatabaseDaysToKeep { get { return _clientDatabaseDaysToKeep; } set { _clientDatabaseDaysToKeep = value; } }

        int _swDInventoryScanDelay = -1;
        [BehaviorPair]
        [XmlIgnore]
        public int SWDInventoryScanDelay { get { return _swDInventoryScanDelay; } set { _swDInventoryScanDelay = value; } }

        // Software Monitoring Stuff
        bool _shouldMonitor = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool ShouldMonitor { get { return _shouldMonitor; } set { _shouldMonitor = value; } }
        bool _remoteLogging = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool RemoteLogging { get { return _remoteLogging; } set { _remoteLogging = value; } }
        string _username = "";
        [BehaviorPair]
        [XmlIgnore]
        public string Username { get { return _username; } set { _username = value; } }
        string _password = "";
        /// <summary>
        /// Stored under the pair name RemotePassword.
        /// </summary>
        [BehaviorPair(PairName = "RemotePassword")]
        [XmlIgnore]
        public string Password { get { return _password; } set { _password = value; } }
        string _uncPath = "";
        [BehaviorPair]
        [XmlIgnore]
        public string UNCPath { get { return _uncPath; } set { _uncPath = value; } }
        // Local Scheduler
        internal InventoryLocalSchedulerItem _local_scheduler_item = null;
        /// <summary>
        /// The getter never returns null: the first read creates a default
        /// InventoryLocalSchedulerItem. UpgradeValue replaces this item when the
        /// "LocalSchedulerSettings" pair is upgraded.
        /// </summary>
        [BehaviorPairInclude(UpgradeIfPairIsMissing = "LocalSchedulerSettings_Timed_Enabled")]
        [XmlIgnore]
        public InventoryLocalSchedulerItem LocalSchedulerSettings
        {
            get { if (_local_scheduler_item == null) _local_scheduler_item = new InventoryLocalSchedulerItem(); return _local_scheduler_item; }
            set { _local_scheduler_item = value; }
        }
        internal LinuxInventoryLocalSchedulerItem _linux_local_scheduler_item = null;
        [BehaviorPairInclude(UpgradeIfPairIsMissing = "LinuxLocalSchedulerSettings_Timed_Enabled")]
        [XmlIgnore]
        public LinuxInventoryLocalSchedulerItem LinuxLocalSchedulerSettings
        {
            // Created on first read like the Windows item. UpgradeValue has no branch for this
            // property.
            get { if (_linux_local_scheduler_item == null) _linux_local_scheduler_item = new LinuxInventoryLocalSchedulerItem(); return _linux_local_scheduler_item; }
            set { _linux_local_scheduler_item = value; }
        }
        bool _HardwareScan_Battery = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_Battery { get { return _HardwareScan_Battery; } set { _HardwareScan_Battery = value; } }
        bool _HardwareScan_Bluetooth = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_Bluetooth { get { return _HardwareScan_Bluetooth; } set { _HardwareScan_Bluetooth = value; } }
        bool _HardwareScan_CPU = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_CPU { get { return _HardwareScan_CPU; } set { _HardwareScan_CPU = value; } }
        bool _HardwareScan_FireWire = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_FireWire { get { return _HardwareScan_FireWire; } set { _HardwareScan_FireWire = value; } }
        bool _HardwareScan_Keyboard = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_Keyboard { get { return _HardwareScan_Keyboard; } set { _HardwareScan_Keyboard = value; } }
        bool _HardwareScan_Monitors = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_Monitors { get { return _HardwareScan_Monitors; } set { _HardwareScan_Monitors = value; } }
        bool _HardwareScan_NetworkInfo = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_NetworkInfo { get { return _HardwareScan_NetworkInfo; } set { _HardwareScan_NetworkInfo = value; } }
        bool _HardwareScan_PCI = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_PCI { get { return _HardwareScan_PCI; } set { _HardwareScan_PCI = value; } }
        bool _HardwareScan_SystemInfo = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_SystemInfo { get { return _HardwareScan_SystemInfo; } set { _HardwareScan_SystemInfo = value; } }
        bool _HardwareScan_USB = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_USB { get { return _HardwareScan_USB; } set { _HardwareScan_USB = value; } }
        bool _HardwareScan_Volumes = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool HardwareScan_Volumes { get { return _HardwareScan_Volumes; } set { _HardwareScan_Volumes = value; } }

        bool _SoftwareScan_Applications = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool SoftwareScan_Applications { get { return _SoftwareScan_Applications; } set { _SoftwareScan_Applications = value; } }
        bool _SoftwareScan_Drivers = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool SoftwareScan_Drivers { get { return _SoftwareScan_Drivers; } set { _SoftwareScan_Drivers = value; } }
        bool _SoftwareScan_Fonts = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool SoftwareScan_Fonts { get { return _SoftwareScan_Fonts; } set { _SoftwareScan_Fonts = value; } }
        bool  _SoftwareScan_Extensions = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool SoftwareScan_Extensions { get { return _SoftwareScan_Extensions; } set { _SoftwareScan_Extensions = value; } }
        bool _SoftwareScan_Multimedia = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool SoftwareScan_Multimedia { get { return _SoftwareScan_Multimedia; } set { _SoftwareScan_Multimedia = value; } }
        bool _SoftwareScan_DataFiles = true;
        public bool SoftwareScan_DataFiles { get { return _SoftwareScan_DataFiles; } set { _SoftwareScan_DataFiles = value; } }

        bool _ShouldSendScanToServer = true;
        [BehaviorPair]
        [XmlIgnore]
        public bool ShouldSendScanToServer { get { return _ShouldSendScanToServer; } set { _ShouldSendScanToServer = value; } }
        bool _ShouldSaveScan = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool ShouldSaveScan { get { return _ShouldSaveScan; } set { _ShouldSaveScan = value; } }
        string _SaveScanDirectory = "";
        [BehaviorPair]
        [XmlIgnore]
        public string SaveScanDirectory { get { return _SaveScanDirectory; } set { _SaveScanDirectory = value; } }

        bool _ForceSoftwareScan = false;
        [BehaviorPair]
        [XmlIgnore]
        public bool ForceSoftwareScan { get { return _ForceSoftwareScan; } set { _ForceSoftwareScan = value; } }

        /// <summary>
        /// The display name format comes from the resource string, not from any setting.
        /// </summary>
        public override string NameFormatString
        {
            get { return Strings.InventorySettingsBehavior_DefaultBehaviorName; }
        }
        #endregion

        #region Database Interaction
        /// <summary>
        /// Reads SWSCANFREQ from the METASYSTEMS row with System_Idn 0. Any exception is swallowed
        /// and 1 is returned. The SWScanFrequency setter still clamps the result to at least 1.
        /// </summary>
        private int GetDefaultSWScanInterval()
        {
            int scanInterval = 1;
            try 
            {
                scanInterval = DBCache.db.ExecuteScalarP(
                    "SELECT SWSCANFREQ from METASYSTEMS WHERE System_Idn = ?", new object[] { 0 } );
            } catch { }
            return scanInterval;
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Acts only when the ShouldMonitor or RemoteLogging pair reads back empty, and fills only
        /// the one that is empty. Every SoftMon element is visited, so a later element overwrites
        /// values set by an earlier one.
        /// </summary>
        public void GetInventorySettingsFromAgentConfigXml(XmlDocument xml)
        {
            bool NULLShouldMonitor = string.IsNullOrEmpty(GetValue("ShouldMonitor"));
            bool NULLRemoteLogging = string.IsNullOrEmpty(GetValue("RemoteLogging"));
            if (NULLShouldMonitor || NULLRemoteLogging)
            {
                if (xml == null)
                {
                    // With no XML the current property values are kept.
                    RollingLog.Log("Error: Couldn't load default client config. Using Inventory Settings Behavior defaults instead");
                }
                else
                {
                    try
                    {
                        XmlNodeList xplist = xml.GetElementsByTagName("SoftMon");
                        foreach (XmlNode xp in xplist)
                        {
                            XmlAttributeCollection xpattributeCollection = xp.Attributes;
                            XmlNode item = null;
                            if (NULLShouldMonitor)
                            {
                                item = xpattributeCollection.GetNamedItem("MonitorSoftware");
                                // The comparison is exact and case-sensitive, so an attribute
                                // value of "True" sets false.
                                if (item != null) ShouldMonitor = item.Value.Equals("true");
                            }

                            if (NULLRemoteLogging)
                            {
                                item = xpattributeCollection.GetNamedItem("RemoteLogging");
                                if (item != null) RemoteLogging = item.Value.Equals("true");
                                // Tests the current RemoteLogging value, which can come from an
                                // earlier setting when the attribute is absent. The UNC path, user
                                // name and password are read only when it is true.
                                if (RemoteLogging)
                                {
                                    item = xpattributeCollection.GetNamedItem("UNCPath");
                                    if (item != null) UNCPath = item.Value.ToString();

                                    item = xpattributeCollection.GetNamedItem("Username");
                                    if (item != null) Username = item.Value.ToString();

                                    item = xpattributeCollection.GetNamedItem("Password");
                                    if (item != null) Password = item.Value.ToString();
                                }
                            }
						}
                    }
                    catch (Exception e)
                    {
                        // Values assigned before the exception stay set.
                        Trace.WriteLine("ERROR: Failed to get Inventory Settings values from the default agent configuration: " + e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Pair names are matched case-insensitively. Any pair other than ShouldMonitor,
        /// RemoteLogging or LocalSchedulerSettings is left alone.
        /// </summary>
        public override void UpgradeValue(string pairName)
        {
            if (String.Compare("ShouldMonitor", pairName, true) == 0 ||
                String.Compare("RemoteLogging", pairName, true) == 0)
            {
                // Both names take the same path, and GetInventorySettingsFromAgentConfigXml then
                // fills whichever of the two pairs is empty.
                XmlDocument defaultAgentConfig = UpgradeHelper.GetSettingsXmlFromDefaultWindowsAgentConfiguration();
                GetInventorySettingsFromAgentConfigXml(defaultAgentConfig);
            }
            
            // I. Handle LocalSchedulerSettings
            // 1. Set to .agentconfig specified value if they exist
            // 2. Default to oeLHC by calling LoadObjectFromDefault()
            if (String.Compare("LocalSchedulerSettings", pairName, true) == 0)
            {
                // 1. check .agentconfig and set accordingly
                XmlDocument xml = UpgradeHelper.GetSettingsXmlFromDefaultWindowsAgentConfiguration();
                InventoryLocalSchedulerItem inventoryLocalSchedulerItem;
                // When the "Inventory" node yields no scheduler settings, a new item is filled
                // from the stored defaults for behavior type 23.
                if (false == LocalSchedulerUpgrade.GetSchedulerSettingsFromAgentConfigNode<InventoryLocalSchedulerItem>(xml, "Inventory", out inventoryLocalSchedulerItem))
                {
                    // 2. default to oeLHC by calling LoadObjectFromDefault()
                    inventoryLocalSchedulerItem = new InventoryLocalSchedulerItem();
                    BehaviorBase.LoadObjectFromDefault(BEHAVIOR_TYPE, "LocalSchedulerSettings", inventoryLocalSchedulerItem);
                };
                // Replaces any existing scheduler item with the upgraded one.
                LocalSchedulerSettings = inventoryLocalSchedulerItem;
                return;
            }
        }

        /// <summary>
        /// Resets most settings and replaces both scheduler items with new instances. Several
        /// values differ from the field initializers: SendAllExecuted, SendFileUsageData and
        /// ShouldMonitor become true here. ShouldSaveScan, SaveScanDirectory and ForceSoftwareScan
        /// are not assigned, so they keep their current values.
        /// </summary>
        override protected void LoadBehaviorDefaultsInternal()
        {
            // Searchlight
            LocationReporting = LocationReportingSetting.Disabled;
            PollingIntervalNotLostMinutes = (int)240;
            PollingIntervalLostMinutes = (int)15;
            CollectFileHashes = false;
            SendAllExecuted = true;
            SendFileUsageData = true;
            PostToWebService = true;
            // This default comes from a database query, so loading defaults touches DBCache.db.
            SWScanFrequency = GetDefaultSWScanInterval();
            ChangeLogDaysToKeep = (int)90;
            DataFileExtensions = "";

            SWScanModeAll = false;
            ClientDatabaseDaysToKeep = (int)(-1);
            SWDInventoryScanDelay = (int)(-1);
            AutoUpdateLDAppl = true;
            DontSendEventDates = false;

            // Software Monitoring
            ShouldMonitor = true;
            RemoteLogging = false;
            UNCPath = "";
            Username = "";
            Password = "";

            // Server Scan
            HardwareScan_Battery = true;
            HardwareScan_Bluetooth = true;
            HardwareScan_CPU = true;
            HardwareScan_FireWire = true;
            HardwareScan_Keyboard = true;
            HardwareScan_Monitors = true;
            HardwareScan_NetworkInfo = true;
            HardwareScan_PCI = true;
            HardwareScan_SystemInfo = true;
            HardwareScan_USB = true;
            HardwareScan_Volumes = true;

            //Sw scan settings
            SoftwareScan_Applications = true;
            SoftwareScan_Drivers = true;
            SoftwareScan_Extensions = true;
            SoftwareScan_Fonts = true;
            SoftwareScan_Multimedia = true;
            SoftwareScan_DataFiles = true;
            
            ShouldSendScanToServer = true;

            // Local Scheduler
            LocalSchedulerSettings = new InventoryLocalSchedulerItem();
            LinuxLocalSchedulerSettings = new LinuxInventoryLocalSchedulerItem();
        }
        #endregion

        #region SWScan
        /// <summary>
        /// Every switch is added with a leading space, so the result is either empty or starts with
        /// a space. SendDeltaOnly works the other way round: /SYNC is added when it is false.
        /// UseSettings adds no scan switch, and a delay of 0 or less adds no /W. Example: suppress
        /// errors, full sync, ForceSoftwareScan and a 30 second delay give " /NOUI /SYNC /F /W=30".
        /// </summary>
        public static string GetLDIScanCommandLine(bool SupressErrors,
												   bool SupressCustomData,
												   bool SendDeltaOnly,
												   SoftwareScanOption softwareScanOption,
												   bool DisableDownloads,
												   bool HighPriorityThread,
												   int DelayStartSeconds = 0)
        {
            string args = "";

            if (SupressErrors) args += " /NOUI";
            if (SupressCustomData) args += " /NOCD";
            if (!SendDeltaOnly) args += " /SYNC";
            if (DisableDownloads) args += " /NODL";
            if (HighPriorityThread) args += " /PT-";

            switch (softwareScanOption)
            {
                case SoftwareScanOption.ForceSoftwareScan:
                    args += " /F";
                    break;
                case SoftwareScanOption.SupressSoftwareScan:
                    args += " /F-";
                    break;
            }

			if (DelayStartSeconds > 0)
				args += String.Format(" /W={0}", DelayStartSeconds);

            return args;
        }

        /// <summary>
        /// Selects the software scan switch in GetLDIScanCommandLine: none, /F or /F-.
        /// </summary>
        public enum SoftwareScanOption
        {
            UseSettings = 0,
            ForceSoftwareScan = 1,
            SupressSoftwareScan = 2
        }

        #endregion
    }
}
