/*
 * Reads one target row of a scheduled task: the task id through QuabeRex.GetInt, the computer id
 * and status through RowHelper.GetInt with NOT_EXIST passed, and the return-code message as text.
 */
using System.Data;
using CyviVia.ManagementSuite.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>A target of a scheduled task (an LD_TASK_MACHINE row) and its status.</summary>
    public class ScheduledTaskMachine
    {
        public int TaskIdn = QuabeRex.NOT_EXIST;
        public int ComputerIdn = QuabeRex.NOT_EXIST;
        public int Status = QuabeRex.NOT_EXIST;
        public string Message = "";

        public ScheduledTaskMachine(DataRow dr)
        {
            TaskIdn = QuabeRex.GetInt(dr["LD_TASK_IDN"]);
            ComputerIdn = RowHelper.GetInt(dr, "COMPUTER_IDN", QuabeRex.NOT_EXIST);
            Status = RowHelper.GetInt(dr, "MAC_STATUS", QuabeRex.NOT_EXIST);
            // A DBNull message becomes an empty string; trailing spaces are kept.
            Message = dr["RETCODE_MESSAGE"].ToString();
        }
    }
}
