/*
 * Stores one named agent watcher configuration in two places: an ini file in an agentwatcher
 * folder under DB.LDLogonPath, and key-value entries in the database. A save writes the ini file
 * first and then the database entries, and deletes the ini file again if the database step fails.
 * Each configuration's values live under a subkey made of the AgentWatcherSettings_ prefix plus
 * its name. The SavedSettings list under the AgentWatcher application key indexes every saved
 * name. Load rebuilds an instance from those values. Intervals are kept as a count plus a unit and
 * converted to seconds only for the ini file.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.KeyValue;

namespace ClientConfig
{
    /// <summary>
    /// Name serves as both the database subkey suffix and the ini file name suffix, so both stores
    /// are addressed by the current Name value.
    /// </summary>
    public class EAgentWatcher : Exportable
    {
        /// <summary>
        /// Ini file path this instance came from. It is excluded from XML serialization and used
        /// only to derive Name when none is set.
        /// </summary>
        [XmlIgnore]
        public string Path;

        private string _name = null;

        public override string Name
        {
            // Returns the explicit name if non-empty. Otherwise it derives one from Path and
            // caches it in _name, or returns empty when Path is also empty.
            get
            {
                if (_name != null && _name != string.Empty)
                    return _name;

                if (Path == null || Path == string.Empty)
                    return string.Empty;
                _name = GetConfigName(Path);
                return _name;
            }
            set { _name = value; }
        }

        /// <summary>
        /// Strips the directory and everything from the first ".ini" onward, then removes the
        /// AgentWatcherSettings_ prefix if the name starts with it. For example,
        /// C:\x\AgentWatcherSettings_office.ini gives office. The file name must contain ".ini". A
        /// name without the prefix is logged and returned as is.
        /// </summary>
        public static string GetConfigName(string path)
        {
            string name = System.IO.Path.GetFileName(path);
            int i = name.IndexOf(".ini");
            name = name.Substring(0, i);
            if (0 == name.IndexOf("AgentWatcherSettings_"))
            {
                name = name.Substring("AgentWatcherSettings_".Length);
            }
            else
            {
                RollingLog.Log("EAgentWatcher.GetConfigName: filename '{0}' does not contain AgentWatcherSettings_ prefix", name);
            }
            return name;
        }

        // Defaults _must_ match those in the custom task UI
        private ArrayList _serviceList = new ArrayList();
        private ArrayList _fileList = new ArrayList();

        /// <summary>
        /// Persisted as StayResident: True/False in the ini file and 1/0 in the database.
        /// </summary>
        public bool Resident = false;
        /// <summary>
        /// Starts at -1, but the parameterless constructor sets it to 10.
        /// </summary>
        public int CheckInterval = -1;
        public IntervalTypes CheckIntervalType = IntervalTypes.Minutes;

        /// <summary>
        /// When false, PullIntervalSeconds reports 0 whatever PullInterval holds.
        /// </summary>
        public bool UsePullInterval = true;
        public int PullInterval = -1;
        public IntervalTypes PullIntervalType = IntervalTypes.Hours;

        /// <summary>
        /// The turn-off configuration built by CreateTurnOffClientSetting saves this as false.
        /// </summary>
        public bool ShouldRun = true;

        /// <summary>
        /// Sets a pull every 8 hours and a check every 10 minutes, replacing the -1 field
        /// initializers.
        /// </summary>
        public EAgentWatcher()
        {
            PullInterval = 8;
            PullIntervalType = IntervalTypes.Hours;
            CheckInterval = 10;
            CheckIntervalType = IntervalTypes.Minutes;
            Guid = "fake";
            base.MustSaveAtCore = true;
        }

        /// <summary>
        /// Name is derived from the file name here, so the path must contain ".ini".
        /// </summary>
        public EAgentWatcher(string path) : this()
        {
            Path = path;
            Name = GetConfigName(path);
        }

        /// <summary>
        /// Items must be strings: saving iterates them as string and copies the list with
        /// ToArray(typeof(string)).
        /// </summary>
        public ArrayList ServiceList
        {
            get
            {
                return _serviceList;
            }

            set
            {
                _serviceList = value;
            }
        }

        public ArrayList FileList
        {
            get
            {
                return _fileList;
            }

            set
            {
                _fileList = value;
            }
        }

        /// <summary>
        /// Reads the SavedSettings string array into a new list on each call. Any exception yields
        /// an empty list, so callers cannot tell an empty store from a failed read.
        /// </summary>
        public static ArrayList AllConfigurationNames
        {
            get
            {
                KeyValue kv = new KeyValue();
                try
                {
                    string[] saved = kv.GetStringArrayValue2(DBCache.idb, keyValueApplicationName, "SavedSettings");
                    ArrayList savedList = new ArrayList(saved);
                    return savedList;
                }
                catch (Exception)
                {
                }

                return new ArrayList();
            }
        }

        private int checkIntervalSeconds = 0;
        /// <summary>
        /// Converts CheckInterval to seconds by its unit; for example, the default 10 Minutes gives
        /// 600. For a unit matching no case, the value computed on the previous call is returned,
        /// which is 0 at first.
        /// </summary>
        public int CheckIntervalSeconds
        {
            get
            {
                switch (this.CheckIntervalType)
                {
                    case IntervalTypes.Days:
                            checkIntervalSeconds = (this.CheckInterval * 60 * 60 * 24);
                        break;
                    case IntervalTypes.Hours:
                        checkIntervalSeconds = (this.CheckInterval * 60 * 60);
                        break;
                    case IntervalTypes.Minutes:
                        checkIntervalSeconds = (this.CheckInterval * 60);
                        break;
                    case IntervalTypes.Seconds:
                        checkIntervalSeconds = (this.CheckInterval);
                        break;
                    default:
                        break;
                }
                return checkIntervalSeconds;
            }
        }

        private int pullIntervalSeconds = 0;
        /// <summary>
        /// Same conversion for the pull interval, for example the default 8 Hours gives 28800, but
        /// the result is 0 whenever UsePullInterval is false.
        /// </summary>
        public int PullIntervalSeconds
        {
            get
            {
                if(UsePullInterval == false)
                {
                    return 0;
                }

                switch (this.PullIntervalType)
                {
                    case IntervalTypes.Days:
                        pullIntervalSeconds = (this.PullInterval * 60 * 60 * 24);
                        break;
                    case IntervalTypes.Hours:
                        pullIntervalSeconds = (this.PullInterval * 60 * 60);
                        break;
                    case IntervalTypes.Minutes:
                        pullIntervalSeconds = (this.PullInterval * 60);
                        break;
                    case IntervalTypes.Seconds:
                        pullIntervalSeconds = (this.PullInterval);
                        break;
                    default:
                        break;
                }
                return pullIntervalSeconds;
            }
            set
            {
                pullIntervalSeconds = value;
            }
        }

        /// <summary>
        /// Application key under which SavedSettings lists every configuration name.
        /// </summary>
        static string keyValueApplicationName = "AgentWatcher";
        /// <summary>
        /// Joined with a configuration name to form its database subkey; the ini file name uses the
        /// same prefix.
        /// </summary>
        static string keyValueRootName = "AgentWatcherSettings_";

        /// <summary>
        /// Name of the configuration CreateTurnOffClientSetting makes; ConfigurationNames leaves it
        /// out.
        /// </summary>
        static string turnOffClientHiddenScriptName = "turnoffclient";

        public static ArrayList ConfigurationNames
        {
            get
            {
                // AllConfigurationNames builds a fresh list, so removing the turn-off name here
                // leaves the stored list unchanged.
                ArrayList savedList = AllConfigurationNames;
                savedList.Remove(turnOffClientHiddenScriptName);
                
                return savedList;
            }
        }

        /// <summary>
        /// Writes the ini file first and touches the database only if that succeeds. A database
        /// failure deletes the ini file so the two stores do not disagree. Neither parameter is
        /// used.
        /// </summary>
        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            if (SaveToIniFile())
            {
                if (!SaveToDatabase())
                {
                    RollingLog.Log("EAgentWatcher.OnSaveToDB: Failed to save {0} to database. Deleting ini file...", Name);
                    DeleteIniFile();
                }
            }
        }

        /// <summary>
        /// Unregisters the name from SavedSettings, then removes the array entries. The scalar
        /// values are deleted only if both array deletions report success. The ini file is deleted
        /// whether or not they did, and any exception is logged rather than thrown.
        /// </summary>
        public override void OnDeleteFromDB()
        {
            try
            {
                KeyValue kv = new KeyValue();
                ArrayList allNames = AllConfigurationNames;
                if (allNames.Contains(Name))
                {
                    allNames.Remove(Name);
                    kv.SetStringArrayValue2(DBCache.idb, keyValueApplicationName, "SavedSettings", (string[])allNames.ToArray(typeof(string)));
                }

                string subkey = keyValueRootName + Name;

                if (kv.DeleteStringArrayValues2(DBCache.idb, subkey, "Services", (string[])ServiceList.ToArray(typeof(string)))
                    && kv.DeleteStringArrayValues2(DBCache.idb, subkey, "Files", (string[])FileList.ToArray(typeof(string))))
                {
                    kv.DeleteValue2(DBCache.idb, subkey, "Services");
                    kv.DeleteValue2(DBCache.idb, subkey, "Files");
                    kv.DeleteValue2(DBCache.idb, subkey, "Name");
                    kv.DeleteValue2(DBCache.idb, subkey, "StayResident");
                    kv.DeleteValue2(DBCache.idb, subkey, "CheckInterval");
                    // IntervalType and PullIntervalSeconds are the older keys Load falls back to,
                    // so they are removed alongside the current ones.
                    kv.DeleteValue2(DBCache.idb, subkey, "IntervalType");
                    kv.DeleteValue2(DBCache.idb, subkey, "CheckIntervalType");
                    kv.DeleteValue2(DBCache.idb, subkey, "UsePullInterval");
                    kv.DeleteValue2(DBCache.idb, subkey, "PullInterval");
                    kv.DeleteValue2(DBCache.idb, subkey, "PullIntervalType");
                    kv.DeleteValue2(DBCache.idb, subkey, "PullIntervalSeconds");
                    kv.DeleteValue2(DBCache.idb, subkey, "ShouldRun");
                }

                DeleteIniFile();
            }
            catch (Exception e)
            {
                RollingLog.Log("EAgentWatcher.OnDeleteFromDB: " + e.ToString());
            }
        }

        /// <summary>
        /// A configuration counts as existing when its stored Name value is non-empty; any
        /// exception gives false.
        /// </summary>
        public static bool Exists(string configName)
        {
            try
            {
                KeyValue kv = new KeyValue();
                return !string.IsNullOrEmpty(kv.GetStringValue2(DBCache.idb, keyValueRootName + configName, "Name"));
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Looks only at the ini file; an exception while building the path or probing gives false.
        /// </summary>
        private static bool ExistsIni(string configName)
        {
            bool returnValue = false;
            try
            {
                if(File.Exists(GetIniFilePath(configName)))
                    returnValue = true;
            }
            catch { }
            return returnValue;
        }

        /// <summary>
        /// Returns null if any read outside the inner fallback throws. ID is fixed at 1, and Name
        /// is replaced by the stored Name value. Booleans are stored as ints, and any nonzero value
        /// reads as true.
        /// </summary>
        public static EAgentWatcher Load(string configName)
        {
            EAgentWatcher setting = new EAgentWatcher();
            setting.Name = configName;
            setting.ID = 1;

            try
            {
                KeyValue kv = new KeyValue();
                string subkey = keyValueRootName + setting.Name;

                setting.ServiceList = new ArrayList(kv.GetStringArrayValue2(DBCache.idb, subkey, "Services"));
                setting.FileList = new ArrayList(kv.GetStringArrayValue2(DBCache.idb, subkey, "Files"));
                setting.Name = kv.GetStringValue2(DBCache.idb, subkey, "Name");
                setting.Resident = Convert.ToBoolean(kv.GetIntValue2(DBCache.idb, subkey, "StayResident"));
                setting.CheckInterval = kv.GetIntValue2(DBCache.idb, subkey, "CheckInterval");
                try
                {
                    setting.CheckIntervalType = (IntervalTypes)kv.GetIntValue2(DBCache.idb, subkey, "CheckIntervalType");
                    setting.UsePullInterval = Convert.ToBoolean(kv.GetIntValue2(DBCache.idb, subkey, "UsePullInterval"));
                    setting.PullInterval = kv.GetIntValue2(DBCache.idb, subkey, "PullInterval");
                    setting.PullIntervalType = (IntervalTypes)kv.GetIntValue2(DBCache.idb, subkey, "PullIntervalType");
                }
                catch
                {
                    // The base class will automatically export the above properties, so they might not all exist.
                    setting.CheckIntervalType = (IntervalTypes)kv.GetIntValue2(DBCache.idb, subkey, "IntervalType");
                    // The older key held the pull interval already in seconds, so the unit becomes
                    // Seconds to keep PullIntervalSeconds the same. UsePullInterval keeps any
                    // value read before the failure, otherwise its default true.
                    setting.PullInterval = kv.GetIntValue2(DBCache.idb, subkey, "PullIntervalSeconds");
                    setting.PullIntervalType = IntervalTypes.Seconds;
                }
                setting.ShouldRun = Convert.ToBoolean(kv.GetIntValue2(DBCache.idb, subkey, "ShouldRun"));
            }
            catch
            {
                return null;
            }

            return setting;
        }

        public static void Delete(string configName)
        {
            // Loads first so the instance carries the stored name and lists before DeleteFromDB
            // runs; a configuration that fails to load is left alone.
            EAgentWatcher setting = Load(configName);
            if (setting != null)
            {
                setting.DeleteFromDB();
            }
        }

        /// <summary>
        /// Returns false and logs when File.Delete throws.
        /// </summary>
        public bool DeleteIniFile()
        {
            try
            {
                File.Delete(GetIniFilePath(Name));
            }
            catch (Exception e)
            {
                RollingLog.Log("EAgentWatcher.DeleteIniFile: " + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds LDLogonPath\agentwatcher\AgentWatcherSettings_&lt;name&gt;.ini; for example,
        /// office gives ...\agentwatcher\AgentWatcherSettings_office.ini. It tries to create the
        /// folder on every call, and a failure there is only logged while the path is still
        /// returned.
        /// </summary>
        public static string GetIniFilePath(string configName)
        {
            string LDLogon = DB.LDLogonPath;
            string agentWatcherPath = LDLogon + "\\" + "agentwatcher";
            try
            {
                Directory.CreateDirectory(agentWatcherPath);
            }
            catch (Exception e)
            {
                RollingLog.Log("EAgentWatcher.GetIniFilePath: " + e.ToString());
            }
            return agentWatcherPath + "\\" + "AgentWatcherSettings_" + configName + ".ini";
        }

        private bool SaveToIniFile()
        {

            try
            {
                // Overwrites any existing file, using the system default encoding.
                using (StreamWriter streamWriter = new StreamWriter(GetIniFilePath(Name), false, Encoding.Default))
                {
                    streamWriter.WriteLine("[Services]");
                    // Numbering restarts at 1 in each section and advances for every line written.
                    // So services ldavservice and spooler produce Service1=ldavservice,
                    // Service2=LDAV, Service3=spooler.
                    int i = 1;
                    foreach (string item in ServiceList)
                    {
                        streamWriter.WriteLine(string.Format("Service{0}={1}",i++, item.ToString()));
                        // Compared after ToLower, so any casing of the service name adds the extra
                        // entry.
                        if(item.ToLower() == "ldavservice")
                            streamWriter.WriteLine(string.Format("Service{0}={1}",i++, "LDAV"));

                    }
                    streamWriter.WriteLine("[Files]");
                    i = 1;
                    foreach (string item2 in FileList)
                    {
                        streamWriter.WriteLine(string.Format("File{0}={1}", i++, item2.ToString()));
                    }
                    streamWriter.WriteLine("[Configuration]");
                    streamWriter.WriteLine("Name=" + Name.ToString());
                    streamWriter.WriteLine("StayResident=" + Resident.ToString());
                    // The ini file gets both intervals in seconds, while the database keeps count
                    // and unit separately.
                    streamWriter.WriteLine("CheckIntervalSeconds=" + this.CheckIntervalSeconds.ToString());
                    streamWriter.WriteLine("PullIntervalSeconds=" + this.PullIntervalSeconds.ToString());
                    streamWriter.WriteLine("ShouldRun=" + ShouldRun.ToString());
                    streamWriter.WriteLine("");
                }
            }
            catch (Exception e)
            {
                RollingLog.Log("EAgentWatcher.SaveToIniFile: " + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the name to SavedSettings only when missing, then overwrites every value under the
        /// subkey. Intervals are stored as count plus unit, not seconds. An exception is logged and
        /// reported as false, possibly after some values were already written.
        /// </summary>
        private bool SaveToDatabase()
        {
            try
            {
                KeyValue kv = new KeyValue();

                // Read here, not through AllConfigurationNames, so a failed read fails the save instead of storing this name alone.
                ArrayList allNames = new ArrayList(kv.GetStringArrayValue2(DBCache.idb, keyValueApplicationName, "SavedSettings"));

                if (!allNames.Contains(Name))
                {
                    allNames.Add(Name);
                    kv.SetStringArrayValue2(DBCache.idb, keyValueApplicationName, "SavedSettings", (string[])allNames.ToArray(typeof(string)));
                }
                string subkey = keyValueRootName + Name;

                kv.SetStringArrayValue2(DBCache.idb, subkey, "Services", (string[])ServiceList.ToArray(typeof(string)));
                kv.SetStringArrayValue2(DBCache.idb, subkey, "Files", (string[])FileList.ToArray(typeof(string)));
                kv.SetStringValue2(DBCache.idb, subkey, "Name", Name.ToString());
                kv.SetIntValue2(DBCache.idb, subkey, "StayResident", Convert.ToInt32(Resident));
                kv.SetIntValue2(DBCache.idb, subkey, "CheckInterval", CheckInterval);
                kv.SetIntValue2(DBCache.idb, subkey, "CheckIntervalType", Convert.ToInt32(this.CheckIntervalType));
                kv.SetIntValue2(DBCache.idb, subkey, "UsePullInterval", Convert.ToInt32(UsePullInterval));
                kv.SetIntValue2(DBCache.idb, subkey, "PullInterval", PullInterval);
                kv.SetIntValue2(DBCache.idb, subkey, "PullIntervalType", Convert.ToInt32(this.PullIntervalType));
                kv.SetIntValue2(DBCache.idb, subkey, "ShouldRun", Convert.ToInt32(ShouldRun));
            }
            catch (Exception e)
            {
                RollingLog.Log("EAgentWatcher.SaveToDatabase() exception: " + e.ToString());
                return false;
            }

            return true;
        }

        // Called from client configuration UI
        public static string GetRelativeIniFilePath(string configName)
        {
            // Same as the tail of GetIniFilePath without the logon folder, for example
            // agentwatcher\AgentWatcherSettings_office.ini.
            return "agentwatcher" + "\\" + "AgentWatcherSettings_" + configName + ".ini";
        }

        /// <summary>
        /// Without a database entry it does a full save. With an entry but no ini file, it rewrites
        /// only the ini file. Both paths use CheckInterval 0 and ShouldRun false, and the hidden
        /// name is returned in every case.
        /// </summary>
        public static string CreateTurnOffClientSetting()
        {
            if (!Exists(turnOffClientHiddenScriptName))
            {
                EAgentWatcher watcher = new EAgentWatcher();
                watcher.Name = turnOffClientHiddenScriptName;
                watcher.CheckInterval = 0;
                watcher.ShouldRun = false;
                watcher.SaveToDB();
            }
            else if (!ExistsIni(turnOffClientHiddenScriptName))
            {
                // This should be uncommon, but can happen if an old copy of an older client configuration dll
                //  is being run, or if someone messes with the ini file.
                // This _must_ check is separate from the above if statement because above it only creates the
                //  ini file if the db entry doesn't exist.  This means that if you leave without enabling
                //  agent watcher it won't be rewritten.
                EAgentWatcher watcher = new EAgentWatcher();
                watcher.Name = turnOffClientHiddenScriptName;
                watcher.CheckInterval = 0;
                watcher.ShouldRun = false;
                watcher.SaveToIniFile();
            }

            return turnOffClientHiddenScriptName;
        }

    }
}
