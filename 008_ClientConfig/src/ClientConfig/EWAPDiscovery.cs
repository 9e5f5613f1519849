/*
 * Exports one named WAP discovery configuration. The named constructor loads WAPDiscoverySettings
 * for that name, and the save override passes them to DiscoverySettingsUtil. The parameterless
 * constructor leaves settings null.
 */
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.XDD.WinConsole;

namespace ClientConfig
{
    public class EWAPDiscovery : EXDD
    {
        #region Private data
        public WAPDiscoverySettings settings = null;
        /// <summary>
        /// A config named Lab maps to the file name WAPDiscovery_Lab.xml through XDDConfigFilename.
        /// </summary>
        public override string XDDConfigFilePrefix { get { return "WAPDiscovery_"; } }
        #endregion

        #region Constructors
        public EWAPDiscovery() : base()
        {
        }

        public EWAPDiscovery(string configname)
        {
            this.XDDConfigName = configname;
            settings = new WAPDiscoverySettings();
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
