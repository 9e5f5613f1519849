/*
 * Scheduler side of the software store: the core's scheduled tasks (LD_TASK and the rows that
 * hang off it) and the distribution packages that are not software-store tasks. Also the scheduled
 * script tasks: a task that runs a script file of the core's SCRIPTS folder (its LD_TASK_CONFIG names
 * the file) at a time, again at a period, with retries, on the given machines (LD_TASK_MACHINE);
 * the report site schedules saved reports this way.
 */
using System;
using DorteRen.Database;

namespace DorteRen.SoftwareStore
{
    /// <summary>LD_TASK.TASK_STATUS values.</summary>
    public enum TASK_STATUS { SCHEDULED = 0, IN_PROGRESS = 1, DONE = 2, FAILED = 3, PARTIALDONE = 4 }

    public class ScheduleDatabase : SingleDatabase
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

        /// <summary>How often a task runs again (LD_TASK.RESCHEDULE_TYPE).</summary>
        public enum TASK_FREQUENCY { NONE = 0, HOURLY = 1, DAILY = 2, WEEKLY = 3, MONTHLY = 4 }

        /// <summary>The scheduler's handler of script tasks (LD_SCHEDULE_EXE.EXE_NAME).</summary>
        public const string SCRIPT_HANDLER = "Custom Script";

        /// <summary>Schedules the script on the computers; false with LastError set when the task could not be made.</summary>
        public bool RunScript(int iUserIdn, string sScript, int[] iComputers, string sTaskName, DateTime dtWhen, bool bWake,
            TASK_FREQUENCY freq, int iRetries)
        {
            int iTask = AddScriptTask(iUserIdn, sScript, sTaskName, dtWhen, bWake, freq, iRetries);
            if (iTask == NOT_EXIST) return false;
            string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (int iComputer in iComputers)
                if (!AddTaskMachine(iTask, iComputer, 0, 0, 0, sNow, "", "", 0, 0, 0))
                {
                    if (LastError.Length == 0) SetError("No computer " + iComputer + " for task " + sTaskName);
                    return false;
                }
            return true;
        }

        /// <summary>Schedules the script for a machine the inventory does not know (named by its address): the task
        /// gets no machine rows, and its local commands run on the core.</summary>
        public bool RunScript(int iUserIdn, string sScript, string sMachine, string sTaskName, DateTime dtWhen, bool bWake,
            TASK_FREQUENCY freq, int iRetries)
        {
            return AddScriptTask(iUserIdn, sScript, sTaskName, dtWhen, bWake, freq, iRetries) != NOT_EXIST;
        }

        private int AddScriptTask(int iUserIdn, string sScript, string sTaskName, DateTime dtWhen, bool bWake, TASK_FREQUENCY freq, int iRetries)
        {
            SetError("");
            int iConfig = AddTaskConfig(AddScheduleExe(SCRIPT_HANDLER, "", ""), sScript, null);
            if (iConfig == NOT_EXIST)
            {
                if (LastError.Length == 0) SetError("Could not record the script " + sScript);
                return NOT_EXIST;
            }
            string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            int iTask = AddTask(sTaskName, iConfig, 0, bWake ? 1 : 0, dtWhen.ToString("yyyy-MM-dd HH:mm:ss"), sNow, null, null,
                0, 0, 0, iRetries, 0, iUserIdn, 0, 0, (int)freq, 0, 0, 0, 0, 0, 0, DateTime.MinValue, NOT_EXIST);
            if (iTask == NOT_EXIST && LastError.Length == 0) SetError("Could not add the task " + sTaskName);
            return iTask;
        }
    }
}
