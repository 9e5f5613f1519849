/*
 * Software-distribution actions on a saved task: its targets (LD_TASK_MACHINE for computers, each
 * waiting with MAC_RETCODE 1001 until its agent reports; LD_TASK_LDAP and LD_TASK_QUERY for
 * directory objects and queries) and starting it now through the core's scheduler service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    public class Task
    {
        public const int MachineWaiting = 1001;

        private readonly ETask _task;

        public Task(ETask task)
        {
            _task = task;
        }

        /// <summary>Replaces the task's targets.</summary>
        public void UpdateTargets(List<Target> targets, List<TaskQuery> queries)
        {
            Database.Database db = DBCache.db;
            db.ExecuteNonQueryP("DELETE FROM LD_TASK_MACHINE WHERE LD_TASK_IDN = ?", _task.ID);
            db.ExecuteNonQueryP("DELETE FROM LD_TASK_LDAP WHERE LD_TASK_IDN = ?", _task.ID);
            db.ExecuteNonQueryP("DELETE FROM LD_TASK_QUERY WHERE LD_TASK_IDN = ?", _task.ID);
            foreach (TargetMachine machine in targets.OfType<TargetMachine>().GroupBy(t => t.Id).Select(g => g.First()))
                db.ExecuteNonQueryP("INSERT INTO LD_TASK_MACHINE (LD_TASK_IDN, COMPUTER_IDN, MAC_RETCODE) VALUES (?, ?, ?)", _task.ID, machine.Id, MachineWaiting);
            foreach (TargetLdapObject ldap in targets.OfType<TargetLdapObject>())
                db.ExecuteNonQueryP("INSERT INTO LD_TASK_LDAP (LD_TASK_IDN, APM_POLICY_USERS_IDN) VALUES (?, ?)", _task.ID, ldap.Id);
            foreach (TaskQuery query in queries)
                db.ExecuteNonQueryP("INSERT INTO LD_TASK_QUERY (LD_TASK_IDN, QUERY_TYPE, QUERY_IDN) VALUES (?, ?, ?)", _task.ID, query.QueryType, query.QueryId);
        }

        /// <summary>Asks the core's scheduler service to run the task on its targets now.</summary>
        public void StartNow(string coreName, int ownerId)
        {
            SchedulerService.StartTask(coreName, _task.ID, ownerId);
        }

        public static Target[] ConvertToComputerTargets(MACHINE_DATA[] machines)
        {
            return machines.Select(m => (Target)new TargetMachine(m)).ToArray();
        }

        public static Target[] ConvertToLdapObjectTargets(MACHINE_DATA[] objects)
        {
            return objects.Select(m => (Target)new TargetLdapObject(null, m)).ToArray();
        }

        /// <summary>Queries from a table with Query_Type and Query_Idn columns.</summary>
        public static TaskQuery[] ConvertToTargetedQueries(DataTable queries)
        {
            return queries.Rows.Cast<DataRow>()
                .Select(r => new TaskQuery(null, Convert.ToInt32(r["Query_Type"]), Convert.ToInt32(r["Query_Idn"])))
                .ToArray();
        }
    }
}
