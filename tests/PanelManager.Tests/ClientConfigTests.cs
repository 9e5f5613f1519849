/*
 * Integration tests that create agent configurations through ClientCfgPanelManager for Windows,
 * Linux and Macintosh, then check what lands in the database and in the ldlogon files. They also
 * cover defaults, renaming, deletion, device assignment, licence checks, and the agent-watcher and
 * portal settings. The tests run against a live database and file system and do not clean up
 * between runs, so NewName gives each configuration a time-based name. Most tests follow one
 * order: NewConfiguration, change settings, OnOk to save, then Reload or read the written files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using ClientConfig;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using Xunit;

namespace PanelManager.Tests
{
    /// <summary>
    /// Agent configurations saved through the panel manager as the console's property sheet saves
    /// them (OnOk without panels, into the database), then read back from the database and from
    /// the files written to ldlogon.
    /// </summary>
    public class ClientConfigTests
    {
        /// <summary>
        /// Set once before any test runs, so ConfigurationWithoutANameIsRefused can find its
        /// expected error in this file.
        /// </summary>
        static ClientConfigTests()
        {
            RollingLog.LogPath = Path.Combine(Path.GetTempPath(), "PanelManager.Tests.log");
        }

        /// <summary>
        /// Appends the time to the millisecond, e.g. 14:03:07.125 gives "CCWin140307125". Names
        /// repeat only when two calls with the same prefix fall in the same millisecond of
        /// different days.
        /// </summary>
        private static string NewName(string prefix)
        {
            return prefix + DateTime.Now.ToString("HHmmssfff");
        }

        /// <summary>
        /// The name is set before OnLoad, and the returned manager is ready for settings changes
        /// and OnOk.
        /// </summary>
        private static ClientCfgPanelManager NewConfiguration(OSType os, string name)
        {
            ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(os);
            pm.EConfig.Name = name;
            pm.OnLoad(null);
            return pm;
        }

        /// <summary>Sets an inventory schedule of every 6 hours on the configuration's inventory agent setting.</summary>
        private static void ScanEverySixHours(LocalSchedulerItem schedule)
        {
            schedule.FrequencyEnabled = true;
            schedule.FrequencyType = LocalSchedulerItem.FrequencyTypeEnum.Hour;
            schedule.FrequencyValue = 6;
        }

        private static ClientCfgPanelManager Reload(OSType os, string name)
        {
            // The id is looked up by name, so this works only after OnOk has saved the
            // configuration.
            EClientConfig saved = (EClientConfig)Exportable.LoadFromDB(typeof(EClientConfig), ClientCfgPanelManager.GetConfigurationIdnFromName(name));
            Assert.NotNull(saved);
            Assert.Equal(os, saved.OSType);
            // The manager is rebuilt from the stored record, so the assertions read what the
            // database holds and not the objects that were saved.
            return ClientCfgPanelManager.LoadPanelManager(os, saved, true);
        }

        [Fact]
        public void SavedWindowsConfigurationReadsBackWithItsInventorySchedule()
        {
            string name = NewName("CCWin");
            ClientCfgPanelManager pm = NewConfiguration(OSType.Windows, name);
            // Windows uses LocalSchedulerSettings, while the Linux test sets
            // LinuxLocalSchedulerSettings on the same behaviour object.
            ScanEverySixHours(pm.inventorySettingsDataObject.Behavior.LocalSchedulerSettings);

            Assert.True(pm.OnOk(null, true));

            ClientCfgPanelManager back = Reload(OSType.Windows, name);
            LocalSchedulerItem schedule = back.inventorySettingsDataObject.Behavior.LocalSchedulerSettings;
            Assert.True(schedule.FrequencyEnabled);
            Assert.Equal(LocalSchedulerItem.FrequencyTypeEnum.Hour, schedule.FrequencyType);
            Assert.Equal(6, schedule.FrequencyValue);
        }

        [Fact]
        public void WindowsInstallFilesCarryTheScheduleAndOnlyUnlicensedProducts()
        {
            string name = NewName("CCWinFiles");
            ClientCfgPanelManager pm = NewConfiguration(OSType.Windows, name);
            ScanEverySixHours(pm.inventorySettingsDataObject.Behavior.LocalSchedulerSettings);
            Assert.True(pm.OnOk(null, true));

            string ini = File.ReadAllText(ClientCfgPanelManager.GetIniFilePath(name));
            // 21600 seconds is 6 hours × 3600, the schedule set above.
            Assert.Contains("/freq=21600", ini);
            // The configuration's installer is listed under its own name.
            Assert.Contains("FILE100=" + name + ".msi", ini);
            // No licence is installed: the licensed products are not switched on.
            Assert.DoesNotContain("PWM=", ini);
            Assert.DoesNotContain("LTA=", ini);
            Assert.DoesNotContain("BDAV=", ini);

            string msi = Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), name + ".msi");
            string dump = Path.Combine(Path.GetTempPath(), name + "_msi");
            Directory.CreateDirectory(dump);
            // msidump exports the MSI's tables as .idt text files into the dump folder. The output
            // is read to the end before waiting, so a full pipe cannot stall the process.
            using (Process p = Process.Start(new ProcessStartInfo("msidump", "-d \"" + dump + "\" \"" + msi + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            string registry = File.ReadAllText(Path.Combine(dump, "Registry.idt"));
            string guid = pm.inventorySettingsDataObject.BehaviorGuid;
            // Registry.idt is tab-separated, so this matches one row holding
            // ConfigDefaultBehaviors, OB23 and the inventory behaviour's GUID.
            Assert.Contains("ConfigDefaultBehaviors\tOB23\t" + guid, registry);
        }

        [Fact]
        public void LinuxConfigurationWritesIniAndScriptWithTheSchedule()
        {
            string name = NewName("CCLinux");
            ClientCfgPanelManager pm = NewConfiguration(OSType.Linux, name);
            ScanEverySixHours(pm.inventorySettingsDataObject.Behavior.LinuxLocalSchedulerSettings);
            Assert.True(pm.OnOk(null, true));

            // Reloading from the database confirms the Linux schedule was stored.
            Assert.Equal(6, Reload(OSType.Linux, name).inventorySettingsDataObject.Behavior.LinuxLocalSchedulerSettings.FrequencyValue);
            string dir = ClientCfgPanelManager.LDLogonDir;
            string ini = File.ReadAllText(Path.Combine(dir, name + ".ini"));
            string sh = File.ReadAllText(Path.Combine(dir, name + ".sh"));
            Assert.Contains("InventoryScanCron=0 */6 * * *", ini);
            Assert.Contains("ConfigurationName=" + name, ini);
            // The script installs the same cron line for the scan program and points CONFIG at the
            // .ini written beside it.
            Assert.Contains("echo \"0 */6 * * * /opt/agent/bin/ldiscan\"", sh);
            Assert.Contains("CONFIG=\"" + name + ".ini\"", sh);
        }

        [Fact]
        public void MacConfigurationStampsItsSettingsIntoTheAgentImage()
        {
            string name = NewName("CCMac");
            // The Macintosh manager is a subclass, and the cast exposes MacInventoryDataObject,
            // whose scheduler item is set instead of the behaviour settings.
            MacClientCfgPanelManager pm = (MacClientCfgPanelManager)NewConfiguration(OSType.Macintosh, name);
            ScanEverySixHours(pm.MacInventoryDataObject.SchedulerItem);
            Assert.True(pm.OnOk(null, true));

            string ini = File.ReadAllText(Path.Combine(MacClientCfgPanelManager.MacDir, name + ".ini"));
            Assert.Contains("[MacAppleBaseAgent]", ini);
            // The newline is part of each expected line, so the ini is expected to use bare \n
            // line endings.
            Assert.Contains("FrequencyType0=1\n", ini);
            Assert.Contains("FrequencyValue0=6\n", ini);
            // The .dmg is opened as a zip archive, and its config/ entry must match the ini file
            // exactly.
            using (ZipArchive image = ZipFile.OpenRead(Path.Combine(MacClientCfgPanelManager.MacDir, name + ".dmg")))
            {
                ZipArchiveEntry entry = image.GetEntry("config/" + name + ".ini");
                Assert.NotNull(entry);
                using (StreamReader r = new StreamReader(entry.Open()))
                    Assert.Equal(ini, r.ReadToEnd());
            }
        }

        [Fact]
        public void ConfigurationWithoutANameIsRefused()
        {
            // An empty name is set on an otherwise normal new configuration.
            ClientCfgPanelManager pm = NewConfiguration(OSType.Windows, "");

            Assert.False(pm.OnOk(null, true));
            Assert.Contains("Invalid configuration name, name cannot be null or empty", File.ReadAllText(RollingLog.LogPath));
            // No row with an empty name may exist, so the refused save wrote nothing to
            // ClientConfig.
            Assert.Equal(0, DBCache.db.ExecuteScalarP("select count(*) from ClientConfig where Name = ?", ""));
        }

        [Fact]
        public void LicensedFeaturesAreRefusedWithoutALicence()
        {
            // With no licence installed, every licensed-feature check is expected to be false.
            Assert.False(ClientConfigPanelObject.IsTrustedAgentLicensed());
            Assert.False(ClientConfigPanelObject.IsPowerManagementLicensed());
            Assert.False(ClientConfigPanelObject.IsSecurityManagementLicensed());
            Assert.False(ClientConfigPanelObject.IsLicenseRestricted());
        }

        [Fact]
        public void DefaultConfigurationsExistAndRebuild()
        {
            // Deletes any existing default for each OS type, so EnsureDefaultConfigsExist has to
            // create them again.
            foreach (OSType os in Enum.GetValues(typeof(OSType)))
            {
                EClientConfig old = ClientCfgPanelManager.GetDefaultConfiguration(os);
                if (old != null)
                    ClientCfgPanelManager.DeleteConfiguration(old.Name);
            }

            Assert.True(ClientCfgDefaultConfigBuilder.EnsureDefaultConfigsExist());

            EClientConfig windows = ClientCfgPanelManager.GetDefaultConfiguration(OSType.Windows);
            Assert.NotNull(windows);
            Assert.NotNull(ClientCfgPanelManager.GetDefaultConfiguration(OSType.Linux));
            Assert.NotNull(ClientCfgPanelManager.GetDefaultConfiguration(OSType.Macintosh));
            // Creating the Windows default is expected to write DefaultClient.ini into ldlogon.
            string defaultIni = Path.Combine(ClientCfgPanelManager.GetLdlogonPath(), "DefaultClient.ini");
            Assert.True(File.Exists(defaultIni));

            File.Delete(defaultIni);
            // After the file is deleted, a rebuild by the Windows default's name is expected to
            // write it again.
            Assert.True(EClientConfig.RebuildConfigsForNtStaCfgChange(windows.Name, false));
            Assert.True(File.Exists(defaultIni));
        }

        [Fact]
        public void CatalogueDevicesRenameAndDelete()
        {
            string name = NewName("CCCat");
            // A Linux configuration is used because it writes the .sh and .ini files that are
            // checked after rename and delete.
            Assert.True(NewConfiguration(OSType.Linux, name).OnOk(null, true));
            int idn = ClientCfgPanelManager.GetConfigurationIdnFromName(name);
            Assert.Equal(name, ClientCfgPanelManager.GetConfigurationName(idn));
            Assert.False(ClientCfgPanelManager.IsConfigurationScheduled(idn));
            // Makes the new configuration the Linux default, which IsConfigurationNameDefault then
            // reports.
            Assert.True(ClientCfgPanelManager.SetDefaultConfiguration(name, true, OSType.Linux));
            Assert.True(ClientCfgPanelManager.IsConfigurationNameDefault(name));

            // Inserts a fresh Computer row and keeps its id, so that device can be assigned to the
            // configuration.
            int computer = DBCache.db.ExecuteInsert("Computer", new[] { "DisplayName", "DeviceId" }, new object[] { name + "-pc", "{" + name + "}" });
            Assert.True(PanelManager.DeviceConfigAssignment.InsertAssignDevices(idn, new System.Collections.Generic.HashSet<int> { computer }));
            System.Collections.ArrayList devices = PanelManager.DeviceConfigAssignment.GetAssignedDevices(idn, null);
            // Exactly one device must come back, and it must be the inserted computer with its
            // display name.
            Computer assigned = (Computer)Assert.Single(devices.ToArray());
            Assert.Equal(computer, assigned.ID);
            Assert.Equal(name + "-pc", assigned.DisplayName);

            string renamed = name + "R";
            EClientConfig config = (EClientConfig)ClientCfgPanelManager.GetConfigurations()[name];
            // Renaming moves the files: the .sh exists under the new name and is gone under the
            // old one.
            Assert.True(ClientCfgPanelManager.Rename(renamed, config, false));
            Assert.True(File.Exists(Path.Combine(ClientCfgPanelManager.LDLogonDir, renamed + ".sh")));
            Assert.False(File.Exists(Path.Combine(ClientCfgPanelManager.LDLogonDir, name + ".sh")));

            // Deleting removes the configuration from the catalogue and its .ini from ldlogon.
            Assert.True(ClientCfgPanelManager.DeleteConfiguration(renamed));
            Assert.False(ClientCfgPanelManager.GetConfigurations().ContainsKey(renamed));
            Assert.False(File.Exists(Path.Combine(ClientCfgPanelManager.LDLogonDir, renamed + ".ini")));
        }

        [Fact]
        public void RenameToANameInUseIsRefusedAndChangesNothing()
        {
            // The second name adds one letter, so both names are unique to this run. It is a Linux
            // configuration so it owns an ini file to compare.
            string name = NewName("CCTaken"), taken = name + "L";
            Assert.True(NewConfiguration(OSType.Windows, name).OnOk(null, true));
            Assert.True(NewConfiguration(OSType.Linux, taken).OnOk(null, true));
            string takenIni = Path.Combine(ClientCfgPanelManager.LDLogonDir, taken + ".ini");
            string takenFile = File.ReadAllText(takenIni);

            EClientConfig config = (EClientConfig)ClientCfgPanelManager.GetConfigurations()[name];
            // Renaming onto a name already in use returns false.
            Assert.False(ClientCfgPanelManager.Rename(taken, config, false));
            Assert.Equal(takenFile, File.ReadAllText(takenIni));
            System.Collections.Hashtable all = ClientCfgPanelManager.GetConfigurations();
            // Both configurations keep their names and OS types, so neither was overwritten.
            Assert.Equal(OSType.Windows, ((EClientConfig)all[name]).OSType);
            Assert.Equal(OSType.Linux, ((EClientConfig)all[taken]).OSType);
        }

        [Fact]
        public void AgentWatcherAndPortalSettingsAreStored()
        {
            string watcherName = NewName("CCWatch");
            AgentWatcherSettings watcher = new AgentWatcherSettings();
            watcher.Name = watcherName;
            watcher.ServiceList.Add("ldavservice");
            // 5 with Minutes is expected in the ini as CheckIntervalSeconds=300, i.e. 5 × 60.
            watcher.CheckInterval = 5;
            watcher.CheckIntervalType = IntervalTypes.Minutes;
            Assert.True(AgentWatcherSettings.Save(watcher));

            AgentWatcherSettings loaded = AgentWatcherSettings.Load(watcherName);
            Assert.Equal(new object[] { "ldavservice" }, loaded.ServiceList.ToArray());
            Assert.Equal(5, loaded.CheckInterval);
            string ini = File.ReadAllText(AgentWatcherSettings.GetIniFilePath(watcherName));
            // The service added by its name is expected in the ini as Service2=LDAV.
            Assert.Contains("Service2=LDAV", ini);
            Assert.Contains("CheckIntervalSeconds=300", ini);

            string portalName = NewName("CCPortal");
            EClientManagerConfig portal = new EClientManagerConfig();
            portal.Name = portalName;
            portal.XmlTitle = "Company portal";
            portal.IsAddLinkToDesktop = true;
            // The portal settings are saved, then fetched by name to check the stored title and
            // desktop-link flag.
            Assert.True(portal.Save());
            EClientManagerConfig fetched = EClientManagerConfig.FetchClientManagerConfigByName(portalName);
            Assert.Equal("Company portal", fetched.XmlTitle);
            Assert.True(fetched.IsAddLinkToDesktop);
        }
    }
}
