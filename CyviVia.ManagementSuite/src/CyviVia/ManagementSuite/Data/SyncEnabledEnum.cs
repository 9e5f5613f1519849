/*
 * Whether an object is copied to the other cores.
 */
namespace CyviVia.ManagementSuite.Data
{
    public enum SyncEnabledEnum
    {
        Disabled = 0,
        Enabled = 1
    }
}
