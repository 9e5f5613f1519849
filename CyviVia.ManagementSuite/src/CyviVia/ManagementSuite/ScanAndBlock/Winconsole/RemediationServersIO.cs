/*
 * Loads and saves the list of remediation servers (ldlogon/RemediationServers.xml).
 */
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ManagementSuite.ScanAndBlock.Winconsole
{
    public static class RemediationServersIO
    {
        /// <summary>
        /// Recomputed from DB.LDLogonPath on every use, so Load and Save follow any change to that
        /// path.
        /// </summary>
        private static string FilePath { get { return Path.Combine(DB.LDLogonPath, "RemediationServers.xml"); } }

        /// <summary>The servers; an empty list when none were saved.</summary>
        public static ArrayList Load()
        {
            // A missing file gives an empty list; a file that is present but not a
            // RemediationServer array makes Deserialize throw.
            if (!File.Exists(FilePath))
                return new ArrayList();
            using (FileStream f = File.OpenRead(FilePath))
                return new ArrayList((RemediationServer[])new XmlSerializer(typeof(RemediationServer[])).Deserialize(f));
        }

        public static void Save(ArrayList servers)
        {
            // Creates the folder if needed; File.Create replaces any earlier file, and ToArray
            // throws if an item is not a RemediationServer.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (FileStream f = File.Create(FilePath))
                new XmlSerializer(typeof(RemediationServer[])).Serialize(f, servers.ToArray(typeof(RemediationServer)));
        }
    }
}
