/*
 * Scheduled-task configurations (LD_TASK_CONFIG).
 */
namespace CyviVia.ManagementSuite.Data
{
    public static class TaskConfiguration
    {
        public static void Delete(CyviVia.ManagementSuite.Database.Database db, int cfgid)
        {
            // Unknown ids pass silently, and an open transaction on db includes this delete.
            db.ExecuteNonQueryP("delete from LD_TASK_CONFIG where LD_TASK_CONFIG_IDN = ?", cfgid);
        }
    }
}
