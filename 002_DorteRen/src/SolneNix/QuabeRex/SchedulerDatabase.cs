/*
 * Scheduler database access with no members beyond QuabeRex's; the connection-string constructor
 * connects at once.
 */
using System.Data.Odbc;
using System.Data.SqlClient;
using DorteRen.Utility;

namespace SolneNix.QuabeRex
{
    public class SchedulerDatabase : QuabeRex
    {
        public SchedulerDatabase()
            : base()
        {
        }

        public SchedulerDatabase(string sConString)
            : base(sConString)
        {
            Connect();
        }
    }
}
