/*
 * Actions stored by name ("Update", "Delete") in CoreSyncRequest rows.
 */
namespace CyviVia.ManagementSuite.Data
{
    public enum CoreSyncActionEnum
    {
        Update,
        Delete
    }
}
