/*
 * Scheduled tasks (LD_TASK).
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CyviVia.ManagementSuite.Data
{
    public static class Task
    {
        /// <summary>
        /// Reads every LD_TASK row. A NULL LD_TASK_CONFIG_IDN becomes cfgid 0, so a task without a
        /// configuration still appears in the result.
        /// </summary>
        public static TASK_DATA[] GetAllTasks(CyviVia.ManagementSuite.Database.Database db)
        {
            List<TASK_DATA> tasks = new List<TASK_DATA>();
            foreach (DataRow row in db.ExecuteDataTableP("select LD_TASK_IDN, LD_TASK_CONFIG_IDN from LD_TASK").Rows)
                tasks.Add(new TASK_DATA
                {
                    taskid = Convert.ToInt32(row[0]),
                    cfgid = row[1] is DBNull ? 0 : Convert.ToInt32(row[1])
                });
            return tasks.ToArray();
        }

        public static void Delete(CyviVia.ManagementSuite.Database.Database db, int taskid)
        {
            // The affected-row count is ignored, so an unknown id is not an error. A transaction
            // opened on db with BeginTransaction includes this delete.
            db.ExecuteNonQueryP("delete from LD_TASK where LD_TASK_IDN = ?", taskid);
        }
    }
}
