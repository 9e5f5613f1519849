/*
 * The suite's diagnostic log. It writes to the same file as the database layer's RollingLog,
 * so the console has one log.
 */
namespace CyviVia.ManagementSuite.Diagnostics
{
    public static class RollingLog
    {
        public static void Log(string format, params object[] args)
        {
            CyviVia.ManagementSuite.Database.RollingLog.Log(format, args);
        }
    }
}
