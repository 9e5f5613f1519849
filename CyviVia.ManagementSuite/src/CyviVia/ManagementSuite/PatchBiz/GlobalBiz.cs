/*
 * Start-up of the patch business layer: checks once that the core database answers.
 */
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.PatchBiz
{
    public static class GlobalBiz
    {
        public static bool Initialized { get; private set; }

        public static void Initialize(bool force)
        {
            if (Initialized && !force)
                return;
            DBCache.db.ExecuteScalarP("SELECT COUNT(*) FROM Vulnerability", 0);
            Initialized = true;
        }
    }
}
