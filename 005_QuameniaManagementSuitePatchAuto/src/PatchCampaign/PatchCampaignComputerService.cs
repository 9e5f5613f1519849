/*
 * Builds and maintains the per-computer rows of a patch campaign step. CreateStepComputers
 * resolves a step's targets from three sources in turn: machines resolved by TargetsService, the
 * first column of each targeted database query, and members of targeted custom groups. It fills
 * each computer's owner, OS, address and reboot flag from the inventory tables and keeps the first
 * record per Computer_Idn. GetByPatchCampaignStep reads the stored rows back, and
 * UpdateComputersPatchesTotals recounts each computer's install results for the step and writes
 * them back through BulkUpdate. The lookups order by FileDate descending and keep the first row
 * per key.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess.Repositories.Base;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class PatchCampaignComputerService : ServiceBase<PatchCampaignStepComputer>, IPatchCampaignStepComputerService
    {
        /// <summary>
        /// Recomputes the four patch totals of every computer stored for the step. It returns true
        /// without writing when the step has no computers, and otherwise returns whatever
        /// BulkUpdate returns. A computer with no vulnerability rows ends with all four totals at
        /// 0.
        /// </summary>
        public bool UpdateComputersPatchesTotals(int patchCampaignStepId)
        {
            //Compute totals for each computer
            string s = @"SELECT Computer_Idn, count(pcc.PatchCampaignStepVulnerability_Idn) total, InstallStatus
                                FROM PatchCampaignStepComputerVulnerability pcc WITH(NOLOCK) 
	                            inner join PatchCampaignStepVulnerability pc WITH(NOLOCK)  
                                on pcc.patchcampaignstepvulnerability_idn = pc.patchcampaignstepvulnerability_idn    
                                WHERE patchCampaignStep_Idn = ? 
                                group by pcc.[Computer_Idn], InstallStatus ";
            
            DataTable dt = DBCache.db.ExecuteDataTableP(s, patchCampaignStepId); //get all totals from for all computers for this campaign step
            List<PatchCampaignStepComputer> computersDB = GetByPatchCampaignStep(patchCampaignStepId).ToList();

            // Each tuple is (Computer_Idn, count, InstallStatus), with one tuple per computer and
            // status because the query groups by both.
            List<(int, int, PatchInstallStatus)> patchCampaignTotal = new List<(int, int, PatchInstallStatus)>();
            if (dt != null && dt.Rows.Count != 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Columns are read by position in SELECT order: computer, count, status.
                    patchCampaignTotal.Add((Convert.ToInt32(dr[0]), Convert.ToInt32(dr[1]), (PatchInstallStatus)Convert.ToInt32(dr[2])));
                }
            }

            foreach (var computerDB in computersDB)
            {
                var byComputer = patchCampaignTotal.FindAll(c => c.Item1 == computerDB.Computer_Idn); //find all status via the computer

                // SingleOrDefault yields 0 when there is no row for that status, and the GROUP BY
                // allows at most one. Example: rows (12, 3, Success) and (12, 1, Failed) give
                // computer 12 Succeeded 3, Failed 1, FailedDownload 0 and Unknown 0. Counts for
                // any other status are not kept.
                computerDB.TotalPatchesSucceeded = byComputer.Where(status => status.Item3 == PatchInstallStatus.Success).Select(status => status.Item2).SingleOrDefault();
                computerDB.TotalPatchesFailed = byComputer.Where(status => status.Item3 == PatchInstallStatus.Failed).Select(status => status.Item2).SingleOrDefault();
                computerDB.TotalPatchesFailedDownload = byComputer.Where(status => status.Item3 == PatchInstallStatus.FailedDownload).Select(status => status.Item2).SingleOrDefault();
                computerDB.TotalPatchesUnknown = byComputer.Where(status => status.Item3 == PatchInstallStatus.Unknown).Select(status => status.Item2).SingleOrDefault();
            }

            return computersDB.Any() ?  BulkUpdate(computersDB) : true;
        }

        /// <summary>
        /// Returns a tuple per Computer_Idn of (QualifiedUser, OSType, Address, DisplayName,
        /// RebootNeeded). Only computers with rows in all four joined tables appear. Where several
        /// joined rows exist, the values come from the first row in FileDate-descending order.
        /// </summary>
        public Dictionary<int, Tuple<string, string, string, string, bool>> GetStepComputersDetailsByComputerIdn(List<int> computerIdn)
        {
            Dictionary<int, Tuple<string, string, string, string, bool>> stepComputers = new Dictionary<int, Tuple<string, string, string, string, bool>>();

            // An empty list would leave the IN clause empty, so 0 is added. This also changes the
            // list the caller passed in.
            if (computerIdn.Count == 0)
            {
                computerIdn.Add(0);
            }

            string s = $" SELECT C.Computer_Idn, C.QualifiedUser, OS.OSType, T.Address, C.DisplayName, LD.RebootNeeded " +
                        $"FROM Computer C WITH(NOLOCK) " +
                        $"JOIN Operating_System OS WITH(NOLOCK) " +
                        $"ON C.Computer_Idn = OS.Computer_Idn " +
                        $"JOIN TCP T WITH(NOLOCK) " +
                        $"ON C.Computer_Idn = T.Computer_Idn " +
                        $"JOIN CyviVia LD ON LD.Computer_Idn = T.Computer_Idn " +
                        $" WHERE C.Computer_idn in ({string.Join(",", computerIdn)}) " + 
                        $"order by  LD.FileDate desc";
            DataTable dt = DBCache.db.ExecuteDataTableP(s);

            // Rows arrive newest FileDate first, so keeping only the first row per computer keeps
            // the latest inventory values.
            foreach (DataRow dr in dt.Rows)
            {
                if (!stepComputers.ContainsKey((int)dr[0]))
                {
                    Tuple<string, string, string, string, bool> valueTuple = new Tuple<string, string, string, string, bool>(dr[1].ToString(), dr[2].ToString(), dr[3].ToString(), dr[4].ToString(),System.Convert.ToBoolean(dr[5]));
                    stepComputers.Add((int)dr[0], valueTuple);
                }
            }

            return stepComputers;
        }

        /// <summary>
        /// The same lookup keyed by display name, returning (Computer_Idn, QualifiedUser, OSType,
        /// Address, RebootNeeded). CreateStepComputers only calls it with at least one name.
        /// </summary>
        public Dictionary<string, Tuple<int, string, string, string, bool>> GetStepComputersDetailsByDisplayName(List<string> displayNames)
        {
            Dictionary<string, Tuple<int, string, string, string, bool>> stepComputers = new Dictionary<string, Tuple<int, string, string, string, bool>>();

            string quotedDisplayNames = "";
            foreach (string displayName in displayNames)
            {
                // Each name is quoted, with embedded quotes doubled and null treated as empty. For
                // example, PC1 and LAB'01 become 'PC1','LAB''01' once the trailing comma is
                // trimmed.
                quotedDisplayNames += "'" + (displayName ?? "").Replace("'", "''") + "'" + ",";
            }
            quotedDisplayNames = quotedDisplayNames.TrimEnd(',');

            var s = $" SELECT C.DisplayName ,C.Computer_Idn, C.QualifiedUser, OS.OSType, T.Address, LD.RebootNeeded " +
                    $"FROM Computer C WITH(NOLOCK) " +
                    $"JOIN Operating_System OS WITH(NOLOCK) " +
                    $"ON C.Computer_Idn = OS.Computer_Idn " +
                    $"JOIN TCP T WITH(NOLOCK) " +
                    $"ON C.Computer_Idn = T.Computer_Idn " +
                    $"JOIN CyviVia LD ON LD.Computer_Idn = T.Computer_Idn" +
                    $" WHERE C.DisplayName in ({quotedDisplayNames}) order by  LD.FileDate desc";

            DataTable dt = DBCache.db.ExecuteDataTableP(s);

            foreach (DataRow dr in dt.Rows)
            {
                // As in the id lookup, the first row per display name, which is the newest by
                // FileDate, is kept.
                if (!stepComputers.ContainsKey((string)dr[0]))
                {
                    Tuple<int, string, string, string, bool> valueTuple = new Tuple<int, string, string, string, bool>((int)dr[1], dr[2].ToString(), dr[3].ToString(), dr[4].ToString(), Convert.ToBoolean(dr[5]));
                    stepComputers.Add((string)dr[0], valueTuple);
                }
            }

            return stepComputers;
        }

        /// <summary>
        /// Returns the Member_Idn of every row in the given custom groups, keeping repeats when a
        /// computer belongs to more than one group. An empty group list returns an empty list
        /// without querying.
        /// </summary>
        public List<int> GetDevicesIdnsFromGroups(List<int> listOfGroupIdns)
        {
            List<int> computerIdns= new List<int>();

            if (listOfGroupIdns.Count > 0)
            {
                var s = $" SELECT Member_Idn FROM customgroupcomputer WHERE " +
                   $"CustomGroup_Idn in ({string.Join(",", listOfGroupIdns)})";
                DataTable dt = DBCache.db.ExecuteDataTableP(s);

                foreach (DataRow dr in dt.Rows)
                {
                    computerIdns.Add((int)dr[0]);
                }
            }

            return computerIdns;
        }

        public List<int> GetComputersIdnsFromPatchCampaignComputer(int patchCampaignStepId)
        {
            List<int> computerIdns = new List<int>();

            var s = $" SELECT Computer_Idn FROM PatchCampaignStepComputer WHERE PatchCampaignStep_Idn = {patchCampaignStepId}";
            DataTable dt = DBCache.db.ExecuteDataTableP(s);

            foreach (DataRow dr in dt.Rows)
            {
                computerIdns.Add((int)dr[0]);
            }

            return computerIdns;
        }

        /// <summary>
        /// Loads the stored computers of a step, each with its RebootNeeded from the CyviVia table.
        /// The inner join drops step computers that have no CyviVia row. When a computer has
        /// several rows, only the first, the newest by FileDate, is kept. A null or empty result
        /// gives an empty sequence.
        /// </summary>
        public IEnumerable<PatchCampaignStepComputer> GetByPatchCampaignStep(int patchCampaignStepId)
        {
            string sql = string.Format(@"SELECT PCSC.*,
			            LD.RebootNeeded
			            FROM PatchCampaignStepComputer PCSC WITH(NOLOCK) 
	                    JOIN CyviVia LD ON LD.Computer_Idn = PCSC.Computer_Idn
	                    WHERE PCSC.PatchCampaignStep_Idn = {0} 
                        order by  LD.FileDate desc", patchCampaignStepId);

            var dt = DBCache.db.ExecuteDataTable(sql);
            var stepComputers = new List<PatchCampaignStepComputer>();

            if (dt != null && dt.Rows.Count != 0)
            {
                foreach (System.Data.DataRow row in dt.Rows)
                {
                   // Fields are read by column position, so this mapping depends on the column
                   // order of PatchCampaignStepComputer. RebootNeeded, appended after PCSC.*, is
                   // read at index 19.
                   var stepComputer = new PatchCampaignStepComputer
                    {
                        PatchCampaignStepComputer_Idn = Convert.ToInt32(row[0]),
                        PatchCampaignStep_Idn = Convert.ToInt32(row[1]),
                        Name = Convert.ToString(row[2]),
                        IPAddress = Convert.ToString(row[4]),
                        ComputerOwner = Convert.ToString(row[5]),
                        OSName = Convert.ToString(row[6]),
                        TotalPatchesSucceeded = Convert.ToInt32(row[7]),
                        TotalPatchesFailed = Convert.ToInt32(row[8]),
                        TotalPatchesFailedDownload = Convert.ToInt32(row[9]),
                        TotalPatchesUnknown = Convert.ToInt32(row[10]),
                       RebootNeeded =  Convert.ToBoolean(row[19]),
                       Computer_Idn = Convert.ToInt32(row[3])
                    };

                    if (!stepComputers.Where(sComputer => (sComputer.Computer_Idn == stepComputer.Computer_Idn)).Any())
                        stepComputers.Add(stepComputer);
                }

                
            }

            return stepComputers.AsEnumerable();
        }



        /// <summary>
        /// Builds step computer records in memory. The sources are merged in a fixed order and the
        /// first record for a Computer_Idn wins, so a machine found both directly and through a
        /// group keeps the name and details of the direct target. The records carry no
        /// PatchCampaignStep_Idn.
        /// </summary>
        public List<PatchCampaignStepComputer> CreateStepComputers(ETargets targets)
        {
            ITargetsService ts = new TargetsService();

            var stepComputers = new List<PatchCampaignStepComputer>();
            List<CyviVia.ManagementSuite.SoftwareDistribution.Business.TargetMachine> allTargetedComputers = ts.GetTargetsToComputer(targets).ToList();
            // A single query fetches details for all directly targeted machines at once.
            Dictionary<int, Tuple<string, string, string, string, bool>> stepComputersDetails = GetStepComputersDetailsByComputerIdn(allTargetedComputers.Select(c => c.Id).ToList());

            foreach (var computer in allTargetedComputers)
            {
                var stepComputerRecord = CreatePatchCampaignStepComputerRecord(computer.Id, computer.Name);

                // A directly targeted machine is kept even without a details row, with empty
                // address, OS and owner and RebootNeeded false. Machines from queries and groups
                // are only added when details exist.
                if (stepComputersDetails.ContainsKey(computer.Id))
                {
                    stepComputerRecord.IPAddress = stepComputersDetails[computer.Id].Item3;
                    stepComputerRecord.OSName = stepComputersDetails[computer.Id].Item2;
                    stepComputerRecord.ComputerOwner = stepComputersDetails[computer.Id].Item1;
                    stepComputerRecord.RebootNeeded = stepComputersDetails[computer.Id].Item5;
                }

                if(!IsStepComputerAalreadyInList(stepComputers, stepComputerRecord))
                    stepComputers.Add(stepComputerRecord);
            }

            List<string> displayNames = new List<string>();
            List<int> computerIdns = new List<int>();

            foreach (var sqlTarget in targets.TargetedDBQueries)
            {
                // Each query's first column is taken as a computer id when it parses as an integer
                // and as a display name otherwise. For example, "42" goes to computerIdns and
                // "LAB-PC7" goes to displayNames.
                DataTable dt = DBCache.db.ExecuteDataTableP(sqlTarget.GetSQL());

                foreach (DataRow dr in dt.Rows)
                {
                    if (int.TryParse(dr[0].ToString(), out int parsedIdn))
                        computerIdns.Add(parsedIdn);
                    else
                        displayNames.Add((string)dr[0]);
                }
            }

            //get the comupter IPs,OS, Owner
            if (displayNames.Count > 0)
            {
                Dictionary<string, Tuple<int, string, string, string, bool>> listOfStepComputersDetails = GetStepComputersDetailsByDisplayName(displayNames);

                foreach (var computerName in displayNames)
                {
                    if (listOfStepComputersDetails.ContainsKey(computerName))
                    {
                        // Computers found by display name take that name and the Computer_Idn from
                        // the lookup.
                        var stepComputerRecord = CreatePatchCampaignStepComputerRecord(listOfStepComputersDetails[computerName].Item1, computerName);
                        stepComputerRecord.IPAddress = listOfStepComputersDetails[computerName].Item4;
                        stepComputerRecord.OSName = listOfStepComputersDetails[computerName].Item3;
                        stepComputerRecord.ComputerOwner = listOfStepComputersDetails[computerName].Item2;
                        stepComputerRecord.RebootNeeded = listOfStepComputersDetails[computerName].Item5;

                        if (!IsStepComputerAalreadyInList(stepComputers, stepComputerRecord))
                            stepComputers.Add(stepComputerRecord);
                    }
                }

                displayNames.Clear();
            }

            List<int> listOfGroupIdnS = new List<int>();

            List<ETargets.Target> targetedGroups = targets.GetGroupTargets();

            {
                foreach (ETargets.Target target in targetedGroups)
                {
                    listOfGroupIdnS.Add(target.Id);
                }
            }

            // Group members are appended after the query ids so that both are resolved by one
            // details lookup.
            computerIdns.AddRange(GetDevicesIdnsFromGroups(listOfGroupIdnS));

            //get the comupter IPs,OS, Owner
            if (computerIdns.Count > 0)
            {
                Dictionary<int, Tuple<string, string, string, string, bool>> listOfStepComputersDetails = GetStepComputersDetailsByComputerIdn(computerIdns);

                foreach (int ComputerIdn in computerIdns)
                {
                    if (listOfStepComputersDetails.ContainsKey(ComputerIdn))
                    {
                        // Here the record's name comes from the inventory DisplayName (Item4), not
                        // from the target.
                        var stepComputerRecord = CreatePatchCampaignStepComputerRecord(ComputerIdn, listOfStepComputersDetails[ComputerIdn].Item4);
                        stepComputerRecord.IPAddress = listOfStepComputersDetails[ComputerIdn].Item3;
                        stepComputerRecord.OSName = listOfStepComputersDetails[ComputerIdn].Item2;
                        stepComputerRecord.ComputerOwner = listOfStepComputersDetails[ComputerIdn].Item1;
                        stepComputerRecord.RebootNeeded = listOfStepComputersDetails[ComputerIdn].Item5;

                        if (!IsStepComputerAalreadyInList(stepComputers, stepComputerRecord))
                            stepComputers.Add(stepComputerRecord);
                    }
                }

                computerIdns.Clear();
            }

            return stepComputers;           
        }

        /// <summary>
        /// The optional fields default to empty strings and false. Every caller here passes only
        /// the id and name and sets the rest afterwards.
        /// </summary>
        private PatchCampaignStepComputer CreatePatchCampaignStepComputerRecord(int computerIdn, string computerName, string computerIpAddress = "", string computerOwner = "", string computerOs = "", bool rebootNeeded = false)
        {
            var stepComputerRecord = new PatchCampaignStepComputer
            {
                Computer_Idn = computerIdn,
                Name = computerName,
                IPAddress = computerIpAddress,
                ComputerOwner = computerOwner,
                OSName = computerOs,
                RebootNeeded = rebootNeeded
            };

            return stepComputerRecord;
        }

        /// <summary>
        /// Two records match when their Computer_Idn values are equal, whatever their names.
        /// </summary>
        private bool IsStepComputerAalreadyInList(List<PatchCampaignStepComputer> list, PatchCampaignStepComputer pcStepComputer)
        {
            var found = list.Find(pcSC => pcSC.Computer_Idn == pcStepComputer.Computer_Idn);

            return found != null;
        }
    }
}
