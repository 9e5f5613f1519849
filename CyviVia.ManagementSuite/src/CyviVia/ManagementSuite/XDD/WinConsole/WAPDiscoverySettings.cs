/*
 * Settings of wireless-access-point discovery.
 */
namespace CyviVia.ManagementSuite.XDD.WinConsole
{
    public class WAPDiscoverySettings : DiscoverySettings
    {
        /// <summary>
        /// Files of these settings are named WAPDiscovery_&lt;name&gt;.xml in the xddconfigfiles
        /// folder.
        /// </summary>
        public override string FilePrefix { get { return "WAPDiscovery_"; } }
    }
}
