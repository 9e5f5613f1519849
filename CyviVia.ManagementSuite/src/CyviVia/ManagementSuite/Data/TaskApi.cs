/*
 * The scheduler's task configurations (LD_TASK_CONFIG: CFG_NAME is the kind of task, CFG_PARAMS its
 * parameters as bytes).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    public class TaskApi
    {
        private Queue<TASK_CFG_DATA> _found = new Queue<TASK_CFG_DATA>();

        /// <summary>Starts going through the configurations of one kind; false when there are none.</summary>
        public bool FindFirstTaskConfiguration(string type, out TASK_CFG_DATA tcd)
        {
            _found.Clear();
            DataTable table = DBCache.db.ExecuteDataTableP(
                "select LD_TASK_CONFIG_IDN, CFG_PARAMS from LD_TASK_CONFIG where CFG_NAME = ? order by LD_TASK_CONFIG_IDN", type);
            foreach (DataRow row in table.Rows)
                _found.Enqueue(new TASK_CFG_DATA
                {
                    cfgid = Convert.ToInt32(row[0]),
                    sParams = row[1] as byte[] ?? new byte[0]
                });
            return FindNextTaskConfiguration(out tcd);
        }

        public bool FindNextTaskConfiguration(out TASK_CFG_DATA tcd)
        {
            tcd = _found.Count > 0 ? _found.Dequeue() : new TASK_CFG_DATA();
            return tcd.sParams != null;
        }

        public void ModifyTaskConfiguration(TASK_CFG_DATA tcd)
        {
            if (DBCache.db.ExecuteNonQueryP("update LD_TASK_CONFIG set CFG_PARAMS = ? where LD_TASK_CONFIG_IDN = ?",
                tcd.sParams, tcd.cfgid) == 0)
                throw new ArgumentException("No task configuration " + tcd.cfgid);
        }
    
        /// <summary>The name of the core server this console works with.</summary>
        public void GetCoreServerName(out string coreName)
        {
            coreName = DBCache.db.CoreName;
        }
}
}
