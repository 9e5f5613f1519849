/*
 * A remediation server that 802.1x clients are sent to, with its backup server.
 */
namespace CyviVia.ManagementSuite.ScanAndBlock.Winconsole
{
    public class RemediationServer
    {
        public string ServerName;
        public string BackupServer;
    }
}
