/*
 * Writes discovery settings to their file in ldlogon's xddconfigfiles folder.
 */
using System.IO;
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ManagementSuite.XDD.WinConsole
{
    /// <summary>
    /// Holds one settings object and writes its Xml to that object's own FilePath.
    /// </summary>
    public class DiscoverySettingsUtil
    {
        private readonly DiscoverySettings _settings;

        public DiscoverySettingsUtil(DiscoverySettings settings)
        {
            _settings = settings;
        }

        public static string GetConfigPath()
        {
            return Path.Combine(DB.LDLogonPath, "xddconfigfiles");
        }

        public void Save()
        {
            // Nothing is written without settings or before Load, because Xml stays null until
            // Load runs.
            if (_settings == null || _settings.Xml == null)
                return;
            // Creates the xddconfigfiles folder if it is missing, since saving into an absent
            // folder throws.
            Directory.CreateDirectory(GetConfigPath());
            _settings.Xml.Save(_settings.FilePath);
        }
    }
}
