/*
 * Reads an LD_TASK row's id, trimmed task name and console user id into fields; the parameterless
 * constructor leaves both ids at NOT_EXIST and the name empty.
 */
using System.Data;
using CyviVia.ManagementSuite.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>A scheduled task (an LD_TASK row).</summary>
    public class ScheduledTask
    {
        public int Idn = QuabeRex.NOT_EXIST;
        public string TaskName = "";
        public int ConsoleUserIdn = QuabeRex.NOT_EXIST;

        public ScheduledTask()
        {
        }

        public ScheduledTask(DataRow dr)
        {
            Idn = QuabeRex.GetInt(dr["LD_TASK_IDN"]);
            TaskName = dr["TASK_NAME"].ToString().TrimEnd();
            ConsoleUserIdn = RowHelper.GetInt(dr, "CONSOLEUSER_IDN", QuabeRex.NOT_EXIST);
        }
    }
}
