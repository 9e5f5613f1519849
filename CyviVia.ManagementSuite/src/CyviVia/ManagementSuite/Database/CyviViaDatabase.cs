/*
 * The core database of this console: the suite's Database on the configured "LDMS" connection,
 * plus the network credentials the console runs with.
 */
using System;
using System.Net;

namespace CyviVia.ManagementSuite.Database
{
    public class CyviViaDatabase : Database
    {
        private static CyviViaDatabase _instance;

        public CyviViaDatabase(string connectionString) : base(connectionString)
        {
        }

        /// <summary>Opens the configured core database under the given core server name.</summary>
        public static IOldDatabase NewOpenByCoreName(string coreName)
        {
            return new CyviViaDatabase(ConfiguredConnectionString) { CoreName = coreName };
        }

        public static CyviViaDatabase Get()
        {
            if (_instance == null)
                _instance = new CyviViaDatabase(ConfiguredConnectionString) { CoreName = Environment.MachineName };
            return _instance;
        }

        /// <summary>
        /// Credentials handed to out-of-process viewers: those of the user the console runs as.
        /// </summary>
        public static NetworkCredential GetNetworkCredentials()
        {
            return CredentialCache.DefaultNetworkCredentials;
        }
    }
}
