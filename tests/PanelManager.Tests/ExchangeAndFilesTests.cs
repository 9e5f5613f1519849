/*
 * Exercises configuration exchange and file helpers against the live database and the core's logon
 * share. Linux configurations are saved through the panel manager, exported to an in-memory
 * container and imported back. The exchange tests check that export swaps the core name for a
 * placeholder and that saving the import puts this core's name back. Other tests cover the
 * inventory scan switch string, a registry value definition read from XML, form and repair-list
 * files found in the share, and INI reads and writes on a temp file.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using ClientConfig;
using ClientRegSettings;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using Xunit;

// The configurations share the database, the ldlogon folder and the log file: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PanelManager.Tests
{
    /// <summary>
    /// Configurations moved between cores as export files, and the files and definitions the
    /// configurations are built from: inventory scan options, registry values, the core's ldlogon
    /// share, INI files.
    /// </summary>
    public class ExchangeAndFilesTests
    {
        static ExchangeAndFilesTests()
        {
            RollingLog.LogPath = Path.Combine(Path.GetTempPath(), "PanelManager.Tests.log");
        }

        private static string NewName(string prefix)
        {
            // Time of day to the millisecond keeps names apart between runs on one day, so at
            // 14:05:09.123 NewName("CCExp") gives "CCExp140509123"; two calls in the same
            // millisecond give the same name.
            return prefix + DateTime.Now.ToString("HHmmssfff");
        }

        private static EClientConfig SaveLinuxConfiguration(string name)
        {
            ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(OSType.Linux);
            pm.EConfig.Name = name;
            // OnLoad runs before OnOk, and OnOk(null, true) must return true for the configuration
            // to be stored; it is then read back through GetConfigurations, keyed by name, so the
            // caller gets the saved object with its ID and settings.
            pm.OnLoad(null);
            Assert.True(pm.OnOk(null, true));
            return (EClientConfig)ClientCfgPanelManager.GetConfigurations(name)[name];
        }

        private static MemoryStream Export(EClientConfig config)
        {
            config.BeforeExport();
            ExportableContainer file = new ExportableContainer();
            file.Items.Add(config);
            MemoryStream stream = new MemoryStream();
            file.Export(stream);
            // Returns a fresh stream over the written bytes, so it starts at position zero and
            // Import reads from the beginning.
            return new MemoryStream(stream.ToArray());
        }

        private static EClientConfig Import(MemoryStream stream)
        {
            ExportableContainer file = (ExportableContainer)ExportableContainer.Import(stream, typeof(ExportableContainer));
            // Assert.Single fails unless the container holds exactly one item, which is then cast
            // to a configuration.
            return (EClientConfig)Assert.Single(file.Items);
        }

        [Fact]
        public void ExportedConfigurationImportsUnderAnotherNameWithThisCoresName()
        {
            string name = NewName("CCExp");
            EClientConfig config = SaveLinuxConfiguration(name);
            string coreName = DBCache.db.CoreName;
            // The saved settings carry this core's name; the export below must replace it with the
            // %corename% placeholder, and saving the copy must put the name back.
            Assert.Contains("CoreName=\"" + coreName + "\"", config.Settings);

            MemoryStream stream = Export(config);
            // Reads a separate copy of the bytes, so the position of stream, still needed by
            // Import, is left untouched.
            string exported = new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd();
            Assert.Contains("CoreName=\"%corename%\"", exported);
            Assert.DoesNotContain("CoreName=\"" + coreName + "\"", exported);

            EClientConfig copy = Import(stream);
            // The copy gets a new name with ID and Guid cleared; the check on differing IDs below
            // shows it was stored as a second configuration.
            copy.ID = 0;
            copy.Guid = null;
            copy.Name = name + "Copy";
            Assert.False(string.IsNullOrEmpty(copy.SaveToDB()));

            EClientConfig stored = (EClientConfig)ClientCfgPanelManager.GetConfigurations(name + "Copy")[name + "Copy"];
            Assert.NotEqual(config.ID, stored.ID);
            Assert.Contains("CoreName=\"" + coreName + "\"", stored.Settings);
            // Saving also writes a .sh file named after the configuration into the panel manager's
            // logon directory.
            Assert.True(File.Exists(Path.Combine(ClientCfgPanelManager.LDLogonDir, name + "Copy.sh")));
        }

        [Fact]
        public void SyncedConfigurationStaysDefaultOnACoreWhereItIsTheDefault()
        {
            string name = NewName("CCSync");
            MemoryStream stream = Export(SaveLinuxConfiguration(name));
            // The configuration becomes the default only after it was exported, so the imported
            // copy arrives with DefaultConfig 0.
            EClientConfig previousDefault = ClientCfgPanelManager.GetDefaultConfiguration(OSType.Linux);
            Assert.True(ClientCfgPanelManager.SetDefaultConfiguration(name, true, OSType.Linux));

            EClientConfig synced = Import(stream);
            Assert.Equal(0, synced.DefaultConfig);
            // Saving an import whose DefaultConfig is 0 must not take default status away from a
            // configuration this core already has as default.
            Assert.False(string.IsNullOrEmpty(synced.SaveToDB()));

            Assert.True(ClientCfgPanelManager.IsConfigurationNameDefault(name));
            Assert.Equal(name, ClientCfgPanelManager.GetDefaultConfiguration(OSType.Linux).Name);
            // Restores the earlier default; when there was none, the test configuration stays the
            // Linux default.
            if (previousDefault != null)
                Assert.True(ClientCfgPanelManager.SetDefaultConfiguration(previousDefault.Name, true, OSType.Linux));
        }

        [Fact]
        public void InventoryScanCommandLineFollowsTheScanOptions()
        {
            // The call with the wait argument 30 ends in /W=30, while the six-argument call has no
            // wait switch and yields only /F-; each switch is preceded by a space.
            Assert.Equal(" /NOUI /NOCD /SYNC /NODL /PT- /F /W=30",
                InventorySettingsBehavior.GetLDIScanCommandLine(true, true, false, InventorySettingsBehavior.SoftwareScanOption.ForceSoftwareScan, true, true, 30));
            Assert.Equal(" /F-",
                InventorySettingsBehavior.GetLDIScanCommandLine(false, false, true, InventorySettingsBehavior.SoftwareScanOption.SupressSoftwareScan, false, false));
        }

        [Fact]
        public void RegistryValueDefinitionTakesTheConfiguredValueAndChecksItsRange()
        {
            XmlDocument definitions = new XmlDocument();
            // Two definitions: an Int32 limited to 0..600 with default 60, and a Boolean with no
            // range or default.
            definitions.LoadXml("<configuration>" +
                "<setting type=\"System.Int32\" name=\"Timeout\" description=\"Download timeout\" key=\"SOFTWARE\\Agent\\SWD\\Timeout\" min=\"0\" max=\"600\" default=\"60\" />" +
                "<setting type=\"System.Boolean\" name=\"Flag\" description=\"Flag\" key=\"SOFTWARE\\Agent\\Flag\" />" +
                "</configuration>");
            XmlDocument settings = new XmlDocument();
            settings.LoadXml("<Settings><SWDistSettings Timeout=\"900\" /></Settings>");
            XmlNodeList configured = settings.GetElementsByTagName("SWDistSettings");

            // Takes the Int32 definition; the value 900 comes from the SWDistSettings attribute
            // named after it, not from the default 60.
            IRegValueClient timeout = RegValueClientFactory.CreateRegValueClient(configured, definitions.DocumentElement.ChildNodes[0]);
            Assert.Equal("Timeout", timeout.InternalName);
            Assert.Equal("900", timeout.Value);
            // 900 is above max 600, so Validate throws; after the value is set to 600, Validate
            // passes, so the upper bound is inclusive.
            Assert.Throws<ArgumentException>(() => timeout.Validate());
            timeout.Value = "600";
            timeout.Validate();

            // The Boolean definition, which has no matching attribute in the settings, is rejected
            // by the factory itself.
            Assert.Throws<ArgumentException>(() => RegValueClientFactory.CreateRegValueClient(configured, definitions.DocumentElement.ChildNodes[1]));
        }

        [Fact]
        public void CoreFileListsComeFromTheLdlogonShare()
        {
            string form = NewName("CCForm");
            string ldlogon = ClientCfgPanelManager.GetLdlogonPath();
            // A form file carries its display name in FormName under [Form]; the repair list only
            // needs an .ARL file to exist, so that file is written empty.
            File.WriteAllText(Path.Combine(ldlogon, form + ".FRM"), "[Form]\r\nFormName=Asset survey " + form + "\r\n");
            File.WriteAllText(Path.Combine(ldlogon, form + ".ARL"), "");

            GetCoreInfo core = new GetCoreInfo();
            Hashtable forms = new Hashtable();
            // Fills forms keyed by display name and returns how many were found; the display name
            // then maps back to the .FRM file name.
            Assert.True(core.GetCustomDataFormAvailable(forms) > 0);
            Assert.True(forms.ContainsKey("Asset survey " + form));
            Assert.Equal(form + ".FRM", core.GetCustomDataFileName("Asset survey " + form));

            ArrayList repairLists = new ArrayList();
            core.GetApplicationRepairList(repairLists);
            // Assert.Contains with a newly built item passes only if CheckedListBoxItem compares
            // by value; the item pairs the base name with the file name.
            Assert.Contains(new CheckedListBoxItem(form, form + ".ARL"), repairLists.ToArray());
        }

        [Fact]
        public void IniParserAddsNumberedKeysAndListsSections()
        {
            string ini = Path.Combine(Path.GetTempPath(), NewName("CCIni") + ".ini");
            INIParser parser = new INIParser(ini, "Files");
            System.Collections.Specialized.NameValueCollection files = new System.Collections.Specialized.NameValueCollection();
            files.Add("FILEC1", "agent.msi");
            files.Add("FILEC2", "agent.cab");
            Assert.True(parser.csWritePrivateProfileSection(files));
            // Adds the value under the FILE key with the next free number; after FILEC1 and FILEC2
            // it is read back as FILEC3.
            Assert.True(parser.csWritePrivateProfileStringWithMaxKey("FILE", "survey.frm"));
            // A second parser on the same file adds a Products section, so the section list below
            // has two entries in file order.
            new INIParser(ini, "Products").csWritePrivateProfileString("INV", "TRUE");

            Assert.Equal("survey.frm", parser.csGetPrivateProfileString("FILEC3"));
            Assert.Equal(new object[] { "FILEC1=agent.msi", "FILEC2=agent.cab", "FILEC3=survey.frm" }, parser.csGetPrivateProfileSection().ToArray());
            Assert.Equal(new object[] { "Files", "Products" }, parser.csGetPrivateProfileSectionNames().ToArray());

            Assert.True(parser.csDeletePrivateProfileKey("FILEC1"));
            // A deleted key reads back as an empty string.
            Assert.Equal("", parser.csGetPrivateProfileString("FILEC1"));
        }
    }
}
