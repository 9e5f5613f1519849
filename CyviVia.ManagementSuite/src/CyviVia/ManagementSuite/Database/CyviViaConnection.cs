/*
 * Connection settings of the core, kept in the registry by the core's setup.
 */
using Microsoft.Win32;

namespace CyviVia.ManagementSuite.Database
{
    public static class CyviViaConnection
    {
        public const string ReportingKey = @"HKEY_LOCAL_MACHINE\Software\CyviVia\ManagementSuite\Core\Connections\Reporting";

        /// <summary>
        /// The protected connection string of the read-only reporting login (see
        /// SecureUtility.UnProtect), or null when the core has none.
        /// </summary>
        public static string GetReportingConnectionString(string coreName)
        {
            return Registry.GetValue(ReportingKey, "ConnectionString", null) as string;
        }
    }
}
