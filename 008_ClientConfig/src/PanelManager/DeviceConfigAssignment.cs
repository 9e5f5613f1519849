/*
 * Static helpers that read and change which computers are assigned to a client configuration, all
 * through DBCache.db. GetAssignedDevices joins computer data with ClientCfgComputer_V and can
 * filter by scope, returning Computer objects. GetConfigIdn turns a configuration name into its
 * id. InsertAssignDevices bulk-inserts new ClientCfgComputer rows. UpdateAssignDevices moves
 * existing rows to another configuration in batches inside one transaction. The two id-set readers
 * return the computers that have an assignment row, or only those with a reported name. Failures
 * are logged and reported through an empty result, -1 or false rather than thrown.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using CyviVia.ManagementSuite.Database;
using Bnf = CyviVia.ManagementSuite.Database.Bnf;
using CyviVia.ManagementSuite.WinConsole;
using CyviVia.ManagementSuite.Diagnostics;
using RollingLog = CyviVia.ManagementSuite.Diagnostics.RollingLog;
using System.Collections.Generic;

namespace PanelManager
{
    public class DeviceConfigAssignment
    {
        /// <summary>
        /// Any exception is logged and swallowed, so the caller gets whatever list was built so
        /// far, usually an empty one.
        /// </summary>
        public static ArrayList GetAssignedDevices(int configIdn, string scopeIDs)
        {
            ArrayList assignedDevices = new ArrayList();
            try
            {
                // The left outer joins keep computers that lack OS, TCP or agent rows, with nulls
                // in those columns. The single ? is bound to configIdn.
                string getAssignedDevicesSql = @"SELECT c.computer_idn, c.DisplayName, c.DeviceId, c.Type, c.PrimaryOwner, cfgc.ReportedName, cfgc.ReportedVersion, c.HWMonitoringType, o.OSTYPE, tcp.Address, ld.TargetAgentVer, ld.AgentVersion, cfgc.MarkedForUpgrade FROM computer c LEFT OUTER JOIN Operating_System o on c.computer_idn = o.computer_idn " +
                    @" LEFT OUTER JOIN TCP tcp on tcp.computer_idn = c.computer_idn " +
                    @" LEFT OUTER JOIN Cyvivia ld on ld.computer_idn = c.computer_idn " + 
                    @" LEFT OUTER JOIN ClientCfgComputer_V cfgc ON cfgc.computer_idn = c.computer_idn WHERE cfgc.ClientConfig_Idn = ?";
                DataTable dataTable = new DataTable();
                
                // The scope list is split on commas, trimmed, and stripped of entries that do not
                // parse as int. For example, "3, 7,x" becomes "3,7" before it is spliced into the
                // IN clause.
                if (!String.IsNullOrEmpty(scopeIDs))
                {
                    string safeScopeIDs = String.Join(",", scopeIDs.Split(',')
                        .Select(s => s.Trim())
                        .Where(s => { int scopeIdn; return int.TryParse(s, out scopeIdn); }));
                    getAssignedDevicesSql += " AND c.computer_idn in (select computer_idn from scopecomputer where scope_idn in (" + safeScopeIDs + "))";
                    dataTable = DBCache.db.ExecuteDataTableP(getAssignedDevicesSql, new object[] { configIdn });
                }
                else
                {
                    dataTable = DBCache.db.ExecuteDataTableP(getAssignedDevicesSql, new object[] { configIdn });
                }

                // Names the 13 selected columns in the same order as the SELECT list. This list is
                // handed to each Computer built from a row.
                ArrayList columns = new ArrayList();
                columns.Add(Bnf.Computer.ID);
                columns.Add(Bnf.Computer.DisplayName);
                columns.Add(Bnf.Computer.DeviceID);
                columns.Add(Bnf.Computer.Type);
                columns.Add(Bnf.Computer.PrimaryOwner);
                columns.Add("ReportedName");
                columns.Add("ReportedVersion");
                columns.Add(Bnf.Computer.HWMonitoringType);
                columns.Add(Bnf.Computer.OperatingSystem.Name);
                columns.Add("Address");
                columns.Add("TargetAgentVer");
                columns.Add("AgentVersion");
                columns.Add(Bnf.Computer.CyviViaManagement.AgentStatus.MarkedForUpgrade);
                // A null table leaves the list empty instead of failing.
                if (dataTable != null)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        Computer worksiteComputer = new Computer(dr, columns);
                        assignedDevices.Add(worksiteComputer);
                    }
                }
            }
            catch (Exception e)
            {
                RollingLog.Log("Exception in GetAssignedDevices: {0}", e.Message);
            }
            return assignedDevices;
        }

        /// <summary>
        /// Returns -1 if the query gives back no table and 0 if no row has that name. If several
        /// rows match, the id from the last row read is returned.
        /// </summary>
        public static int GetConfigIdn(string configName)
        {
            string getConfigIdnSql = "SELECT ClientConfig_idn FROM ClientConfig WHERE Name = ?";
            DataTable dataTable = DBCache.db.ExecuteDataTableP(getConfigIdnSql, new object[] { configName });

            int configIdn = 0;
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    configIdn = Convert.ToInt32(row[0]);
                }
            }
            else
            {
                RollingLog.Log("Unable to get configIdn for: %s, ", configName);
                return -1;
            }
            return configIdn;
        }

        /// <summary>
        /// Builds an in-memory ClientCfgComputer table with one row per computer id, all pointing
        /// at configIdn, then passes it to ExecuteBulkInsert with the parameterized insert. On any
        /// exception it rolls back, logs and returns false.
        /// </summary>
        public static bool InsertAssignDevices(int configIdn, HashSet<int> computers)
        {
            try
            {
                DataTable dt = new DataTable("ClientCfgComputer");
                dt.Columns.Add("ClientConfig_Idn", typeof(int));
                dt.Columns.Add("Computer_Idn", typeof(int));

                foreach (int computerRow in computers)
                {
                    dt.Rows.Add(new object[] { configIdn, computerRow });
                }

                string insertSql = "INSERT INTO ClientCfgComputer (ClientConfig_Idn, Computer_Idn) VALUES (?, ?)";

                DBCache.db.ExecuteBulkInsert(dt, insertSql);

            }
            catch (Exception e)
            {
                DBCache.db.RollbackTransaction();
                RollingLog.Log("Error assigning devices to agent configIdn: %d, ", configIdn, e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reassigns computers that already have rows, inside one transaction, by issuing one
        /// UPDATE per batch of up to 1000 ids. An empty set runs no UPDATE and commits, returning
        /// true.
        /// </summary>
        public static bool UpdateAssignDevices(int configIdn, HashSet<int> computers)
        {
            try
            {
                DBCache.db.BeginTransaction();

                // The batch string collects ids separated by commas until the batch is flushed
                // below.
                string idnStringToUpdate = "";
                int i = 1;
                foreach (int computeridn in computers)
                {
                    idnStringToUpdate += computeridn.ToString();

                    // A comma is appended and the loop moves on unless this is the 1000th id of a
                    // batch or the last id in the set. Example with 2500 ids: the UPDATE runs at i
                    // = 1000, 2000 and 2500, with batches of 1000, 1000 and 500 ids.
                    if (i % 1000 != 0 && i < computers.Count)
                    {
                        idnStringToUpdate += ",";
                        i++;
                        continue;
                    }
                    else
                    {
                        i++;
                    }

                    // A configIdn of 0 or less rolls back the whole transaction at the first
                    // batch, including nothing already updated, and returns false.
                    if (configIdn > 0 && !String.IsNullOrEmpty(idnStringToUpdate))
                    {
                        string existingConfigSql = String.Format("UPDATE ClientCfgComputer SET ClientConfig_Idn = ? WHERE Computer_Idn IN ({0})", idnStringToUpdate);
                        DBCache.db.ExecuteNonQueryP(existingConfigSql, new object[] { configIdn});
                    }
                    else
                    {
                        DBCache.db.RollbackTransaction();
                        RollingLog.Log("Invalid configIdn or empty computerlist to assign to configuration Idn: %d, ", configIdn);
                        return false;
                    }

                    // Starts the next batch from an empty string.
                    idnStringToUpdate = "";
                }

                // Nothing is committed until every batch has run, so a failure in any batch rolls
                // back all of them.
                DBCache.db.CommitTransaction();
            }
            catch (Exception e)
            {
                DBCache.db.RollbackTransaction();
                RollingLog.Log("Error assigning devices to agent configIdn: %s, ", configIdn, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every computer that has any ClientCfgComputer row. The HashSet collapses duplicates, and
        /// a null table gives an empty set.
        /// </summary>
        public static HashSet<int> GetAllAssignedComputerIdns()
        {
            HashSet<int> computerList = new HashSet<int>();

            string getAssignedComputersSql = "SELECT Computer_idn FROM ClientCfgComputer";
            DataTable dataTable = DBCache.db.ExecuteDataTable(getAssignedComputersSql);

            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    computerList.Add(Convert.ToInt32(row[0]));
                }
            }

            return computerList;
        }

        public static HashSet<int> GetNewAgentComputerIdns()
        {
            HashSet<int> newAgentComputerList = new HashSet<int>();

            // Only rows whose ReportedName is neither NULL nor empty are counted.
            string getAssignedComputersSql = "SELECT Computer_idn FROM ClientCfgComputer WHERE (ReportedName IS NOT NULL AND ReportedName != '')";
            DataTable dataTable = DBCache.db.ExecuteDataTable(getAssignedComputersSql);

            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    newAgentComputerList.Add(Convert.ToInt32(row[0]));
                }
            }

            return newAgentComputerList;
        }
    }
}
