/*
 * Settings of ARP-based device discovery.
 */
namespace CyviVia.ManagementSuite.XDD.WinConsole
{
    public class ARPDiscoverySettings : DiscoverySettings
    {
        public override string FilePrefix { get { return "ARPDiscovery_"; } }
    }
}
