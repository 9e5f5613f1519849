/*
 * Exports one named ARP discovery configuration. The named constructor loads its
 * ARPDiscoverySettings. Save, through the EXDD base, reaches the override here, which passes those
 * settings to DiscoverySettingsUtil to store.
 */
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.XDD.WinConsole;

namespace ClientConfig
{
    public class EARPDiscovery : EXDD
    {
        #region Private data
        public ARPDiscoverySettings settings = null;
        /// <summary>
        /// With this prefix, a config named Lab gets the file name ARPDiscovery_Lab.xml.
        /// </summary>
        public override string XDDConfigFilePrefix { get { return "ARPDiscovery_"; } }
        #endregion

        #region Constructors
        public EARPDiscovery()
        {
        }

        public EARPDiscovery(string configname)
        {
            this.XDDConfigName = configname;
            settings = new ARPDiscoverySettings();
            settings.Load(this.XDDConfigName);
        }

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            DiscoverySettingsUtil dsutil = new DiscoverySettingsUtil(settings);
            dsutil.Save();
        }
        #endregion

    }
}
