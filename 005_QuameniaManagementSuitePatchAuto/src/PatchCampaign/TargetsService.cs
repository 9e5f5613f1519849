/*
 * Loads a stored target set and turns it into machine lists or task target arrays.
 * GetTargetsToComputer merges three sources into one sequence: direct computer targets, LDAP
 * objects or queries that ResolveComputersFromLDAPQueriesOrObjects maps to Computer rows by device
 * name, and computers in the selected scopes. The Convert methods pass the direct computers, LDAP
 * objects and targeted queries to Task converters through private helpers that treat a null target
 * set as empty. All database access goes through the shared DBCache.db connection cast to
 * Database.
 */
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.SoftwareDistribution.Business;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Task = CyviVia.ManagementSuite.SoftwareDistribution.Business.Task;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class TargetsService : ITargetsService
    {
        /// <summary>
        /// Returns null when no id is given, so callers must handle a missing target set; the
        /// as-cast also yields null if the loaded object is not an ETargets.
        /// </summary>
        public ETargets GetTargets(int? targetsId)
        {
            if (!targetsId.HasValue)
            {
                return null;
            }
            return Exportable.LoadFromDB(typeof(ETargets), targetsId.Value) as ETargets;
        }

        /// <summary>
        /// Builds one combined sequence without removing duplicates, so a computer reached directly
        /// and also through a scope or LDAP entry appears once per source. stepTargets must not be
        /// null.
        /// </summary>
        public IEnumerable<TargetMachine> GetTargetsToComputer(ETargets stepTargets)
        {
            var machinesFromComputers = stepTargets.GetMachineTargets();
            var ldapObjects = stepTargets.GetLdapObjects();
            var ldapQuery = stepTargets.GetLdapQuery();

            // Each direct computer target becomes a MACHINE_DATA whose type falls back to Computer
            // when the target has no icon type; this part stays lazy until the result is
            // enumerated.
            IEnumerable<TargetMachine> machines =
                from machine in machinesFromComputers
                from dataset in new[]
                {
                    new MACHINE_DATA()
                    {
                        szDisplayName = machine.Name,
                        objid = machine.Id,
                        szType = machine.machineIconType ?? "Computer"
                    }
                }
                select new TargetMachine(dataset, false);

            // A null result means there was nothing to resolve; otherwise the resolver is called
            // again to supply the rows that are appended.
            if (ResolveComputersFromLDAPQueriesOrObjects(ldapObjects) != null)
            {
                machines = machines.Concat(from machine in ResolveComputersFromLDAPQueriesOrObjects(ldapObjects)
                                           select new TargetMachine(null, machine, false));
            }
            if (ResolveComputersFromLDAPQueriesOrObjects(ldapQuery) != null)
            {
                machines = machines.Concat(from machine in ResolveComputersFromLDAPQueriesOrObjects(ldapQuery)
                                           select new TargetMachine(null, machine, false));
            }

            // Resolve target scopes
            var scopeIds = stepTargets.GetScopeTargets().Select(scope => scope.Id).ToList();

            // Without scope targets the query is skipped, which also keeps an empty IN () list out
            // of the SQL.
            if (scopeIds.Count > 0)
            {
                // The ids are integers joined with commas, so scopes 4 and 9 give IN (4,9); NOLOCK
                // lets the join read without waiting on locks.
                string sqlCmd = string.Format("SELECT SC.Computer_Idn, C.DisplayName ComputerName FROM ScopeComputer SC WITH(NOLOCK) JOIN Computer C WITH(NOLOCK) ON SC.Computer_Idn = C.Computer_Idn WHERE Scope_Idn IN ({0})",
                    string.Join(",", scopeIds));

                // ToList runs the query now, so scope membership is read when this method is
                // called, not when the result is enumerated.
                var scopedComputers = (DBCache.db as Database).ExecuteDataTable(sqlCmd).AsEnumerable()
                    .Select(r => new
                    {
                        ComputerIdn = r.GetInt("Computer_Idn"),
                        ComputerName = r.GetString("ComputerName")
                    })
                    .ToList();

                if (scopedComputers.Count > 0)
                {
                    // Scoped rows always get the Computer type because the query returns no icon
                    // type.
                    var scopedMachines = scopedComputers.Select(computer => new MACHINE_DATA { szDisplayName = computer.ComputerName, objid = computer.ComputerIdn, szType = "Computer" });

                    machines = machines.Concat(
                        from scpMachine in scopedMachines
                        select new TargetMachine(scpMachine, false));
                }
            }

            return machines;
        }

        /// <summary>
        /// Maps LDAP targets to Computer rows by device name and returns null when there is nothing
        /// to resolve; LDAPTargets must not be null.
        /// </summary>
        public IEnumerable<MACHINE_DATA> ResolveComputersFromLDAPQueriesOrObjects(List<ETargets.Target> LDAPTargets)
        {
            if (LDAPTargets.Count > 0)
            {
                List<int> user_Idn;
                // The first target's type decides for the whole list: query targets are expanded
                // into ids through DirectoryManager, and any other type uses the target ids
                // directly, so a list is expected to hold one kind only.
                if (LDAPTargets.First().TypeOfTarget == "LdapQuery")
                {
                    int[] results = new int[] { };
                    foreach (ETargets.Target ldapTarget in LDAPTargets)
                    {
                        // A null result from a query counts as no ids, and each query's ids are
                        // appended, so an id returned by two queries appears twice.
                        results = results.Concat(DirectoryManager.ResolveLDAPQueryEx((DBCache.db as Database).ConnectionString, ldapTarget.Id) ?? new int[0]).ToArray();
                    }
                    user_Idn = results.ToList();
                }
                else
                {
                    user_Idn = LDAPTargets.Select(t => t.Id).ToList();
                }

                // The text is built before the count check below, and that check keeps an empty IN
                // () list from being run.
                string sqlCmd = string.Format("select USER_NAME from APM_POLICY_USERS where APM_POLICY_USERS_IDN in ({0});",
                    string.Join(",", user_Idn));

                List<string> strUser_Name = new List<string>();

                if (user_Idn != null && user_Idn.Count > 0)
                {
                    strUser_Name = (DBCache.db as Database).ExecuteDataTable(sqlCmd).AsEnumerable()
                    .Select(r => r.GetString("USER_NAME")).ToList();

                    List<string> user_name = new List<string>();

                    foreach (string user in strUser_Name)
                    {
                        // Each name keeps the text from the fourth character up to the first
                        // comma, so 'CN=WKS01,OU=Lab' gives 'WKS01'; a value needs a comma at or
                        // after its fourth character for Substring to succeed.
                        int index = user.IndexOf(',');
                        string name = user.Substring(3, index - 3);
                        user_name.Add(name);
                    }

                    // Adds one LIKE test per name joined by OR, doubling single quotes so a name
                    // such as O'Neil stays inside its literal.
                    string cmd = "select computer_idn, DeviceName from Computer where DeviceName like ";

                    foreach (string device_name in user_name)
                    {
                        cmd += string.Format("'{0}'", device_name.Replace("'", "''"));
                        cmd += " OR DeviceName like ";
                    }

                    // Drops 19 of the 20 characters of the last ' OR DeviceName like ', leaving a
                    // trailing space that the SQL ignores.
                    cmd = cmd.Substring(0, cmd.Length - 19);

                    // The query only runs when at least one name was built; otherwise the method
                    // falls through to null.
                    if (user_name.Count > 0)
                    {
                        var listComputerDetails = (DBCache.db as Database).ExecuteDataTable(cmd).AsEnumerable()
                        .Select(r => new
                        {
                            ComputerIdn = r.GetInt("computer_idn"),
                            DeviceName = r.GetString("DeviceName")
                        }).ToList();

                        // Rows map to MACHINE_DATA with name and id only; szType stays unset here,
                        // unlike the direct and scoped targets.
                        return from t in listComputerDetails
                               from dataset in new[]
                               {
                                   new MACHINE_DATA()
                                   {
                                       szDisplayName = t.DeviceName,
                                       objid = t.ComputerIdn
                                   }
                               }
                               select dataset;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each converter goes through a private helper that treats a null target set as empty
        /// before calling the Task conversion.
        /// </summary>
        public Target[] ConvertToComputerTargets(ETargets targets)
        {
            return Task.ConvertToComputerTargets(GetMachineTargets(targets));
        }

        public Target[] ConvertToLdapObjectTargets(ETargets targets)
        {
            return Task.ConvertToLdapObjectTargets(GetLdapObjects(targets));
        }

        public TaskQuery[] ConvertToTargetedQueries(ETargets targets)
        {
            return Task.ConvertToTargetedQueries(GetTargetedQueries(targets));
        }

        private MACHINE_DATA[] GetMachineTargets(ETargets targets)
        {
            var machinesFromComputers = targets != null
                    ? targets.GetMachineTargets()
                    : new List<ETargets.Target>();

            return (from target in machinesFromComputers
                    from dataset in new[]
                    {
                        new MACHINE_DATA
                        {
                            szDisplayName = target.Name,
                            objid = target.Id,
                            szType = target.machineIconType == null ? "Computer" : target.machineIconType
                        }
                    }
                    select dataset)
                    .ToArray();
        }

        /// <summary>
        /// LDAP objects fill the APM policy user fields instead of the display name and id.
        /// </summary>
        private MACHINE_DATA[] GetLdapObjects(ETargets targets)
        {
            var ldapObjects = targets != null
                    ? targets.GetLdapObjects()
                    : new List<ETargets.Target>();

            return (from target in ldapObjects
                    from dataset in new[]
                    {
                        new MACHINE_DATA
                        {
                            apmPolicyUserObjectName = target.Name,
                            apmPolicyUserId = target.Id
                        }
                    }
                    select dataset)
                    .ToArray();
        }

        /// <summary>
        /// Builds a table of two integer columns, query type and query id, with one row per
        /// targeted query in list order.
        /// </summary>
        private System.Data.DataTable GetTargetedQueries(ETargets targets)
        {
            var queries = targets != null
                    ? targets.GetTargetedQueries()
                    : new List<ETargets.Target>();

            var tbl = new System.Data.DataTable();
            tbl.Columns.Add(new System.Data.DataColumn("Query_Type", typeof(int)));
            tbl.Columns.Add(new System.Data.DataColumn("Query_Idn", typeof(int)));
            queries.ForEach((t) =>
            {
                tbl.Rows.Add(new object[]
                {
                    ETaskTemplate.TypeOfTargetToInt(t.TypeOfTarget),
                    t.Id
                });
            });
            return tbl;
        }
    }
}
