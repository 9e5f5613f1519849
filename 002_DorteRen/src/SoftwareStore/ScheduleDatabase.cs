/*
 * Scheduler side of the software store: the core's scheduled tasks (LD_TASK and the rows that
 * hang off it) and the distribution packages that are not software-store tasks.
 */
using SolneNix.QuabeRex;

namespace DorteRen.SoftwareStore
{
    /// <summary>LD_TASK.TASK_STATUS values.</summary>
    public enum TASK_STATUS { SCHEDULED = 0, IN_PROGRESS = 1, DONE = 2, FAILED = 3, PARTIALDONE = 4 }

    public class ScheduleDatabase : QuabeRex
    {
        /// <summary>Prefix of the tasks that the software store schedules.</summary>
        public const string SSTASKPREFIX = "-ZZ-";

        public ScheduleDatabase(string sConString) : base(sConString)
        {
        }

        /// <summary>Deletes a task with its machine and content rows.</summary>
        public bool DeleteTask(int iIdn)
        {
            string sIdn = iIdn.ToString();
            Execute_Statement("DELETE FROM LD_TASK_MACHINE WHERE LD_TASK_IDN = " + sIdn);
            Execute_Statement("DELETE FROM TaskContent WHERE LD_TASK_IDN = " + sIdn);
            return Execute_Statement("DELETE FROM LD_TASK WHERE LD_TASK_IDN = " + sIdn);
        }

        /// <summary>Names of the distribution packages, leaving out the software store's own.</summary>
        public string[] GetAllDistributionNamesNotSS()
        {
            return Get_MultipleValues("SELECT DISTINCT NAME FROM PACKAGE WHERE NAME NOT LIKE '" + SSTASKPREFIX + "%'");
        }
    }
}
