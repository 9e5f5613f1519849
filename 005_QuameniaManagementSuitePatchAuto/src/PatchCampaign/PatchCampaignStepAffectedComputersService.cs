/*
 * Sets the affected-computer status of a step computer vulnerability and lists the affected
 * computers for a step and vulnerability, using SQL text run through DBCache.db.ExecuteDataTable.
 * The status check runs two queries in a fixed order: a task-machine return-code check gives
 * ActionNeeded, then a reboot check gives RebootNeeded, and otherwise the status is Completed. The
 * listing query joins step computers, step vulnerabilities and computer vulnerability rows, and
 * maps each row by column position into a device and status model.
 */
using CyviVia.ManagementSuite.Database;
using Quamenia.ManagementSuite.PatchAutomation.Common.Resources;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaignModels;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class PatchCampaignStepAffectedComputersService : IPatchCampaignStepAffectedComputersService
    {
        #region Constants

        /// <summary>
        /// Compared against the RebootNeeded column of the CyviVia table in the reboot query.
        /// </summary>
        private const int RebootNeeded = 1;

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Changes the object passed in: it overwrites Patch with the resource string and sets
        /// AffectedComputersStatus. It returns true while action or a reboot is still pending, and
        /// false once the status is Completed.
        /// </summary>
        public bool GetStepAffectedComputersStatus(
            IPatchCampaignStep step,
            ExtendedPatchCampaignStepComputerVulnerability patchCampaignStepComputerVulnerability)
        {
            int PatchCampaignStepComputerVulnerability_Idn = patchCampaignStepComputerVulnerability.PatchCampaignStepComputerVulnerability.PatchCampaignStepComputerVulnerability_Idn;
            patchCampaignStepComputerVulnerability.PatchCampaignStepComputerVulnerability.Patch = Common.Resources.PatchAutomation.Vulnerabilities_Patch;
            int Computer_Idn = patchCampaignStepComputerVulnerability.PatchCampaignStepComputerVulnerability.Computer_Idn;

            // The order sets precedence. A computer that matches both checks is reported as
            // ActionNeeded, and the reboot query is not run.
            if (GetMachinesWaitingResponse(PatchCampaignStepComputerVulnerability_Idn))
            {
                patchCampaignStepComputerVulnerability.PatchCampaignStepComputerVulnerability.AffectedComputersStatus = AffectedComputersStatus.ActionNeeded;
                return true;
            }

            if (RebootNeededByCyvivia(step.ID, Computer_Idn))
            {
                patchCampaignStepComputerVulnerability.PatchCampaignStepComputerVulnerability.AffectedComputersStatus = AffectedComputersStatus.RebootNeeded;
                return true;
            }

            patchCampaignStepComputerVulnerability.PatchCampaignStepComputerVulnerability.AffectedComputersStatus = AffectedComputersStatus.Completed;
            return false;

        }

        public PatchCampaignStepAffectedComputersListModel GetStepAffectedComputersStatusForVul(int patchCampaignStepIdn, int vulnerability_Idn)
        {
            // Rows are limited to the given step and vulnerability. The last condition pairs each
            // computer vulnerability row with the step computer that has the same Computer_Idn.
            string query = $@"SELECT PCSC.Name,
                        PCSC.IPAddress,
                        PCSC.OSName,
                        PCSC.ComputerOwner,
                        PCSCV.AffectedComputersStatus,
                        PCSCV.Patch,
                        PCSV.Vul_ID
                        from PatchCampaignStepComputer PCSC
                        INNER JOIN PatchCampaignStepVulnerability PCSV WITH(NOLOCK) on PCSV.PatchCampaignStep_Idn = PCSC.PatchCampaignStep_Idn
                        INNER JOIN PatchCampaignStepComputerVulnerability PCSCV WITH(NOLOCK) on PCSCV.PatchCampaignStepVulnerability_Idn = PCSV.PatchCampaignStepVulnerability_Idn	
	                    WHERE PCSC.PatchCampaignStep_Idn = {patchCampaignStepIdn} and PCSV.Vulnerability_Idn = {vulnerability_Idn} and PCSCV.Computer_Idn = PCSC.Computer_Idn";

            DataTable table = DBCache.db.ExecuteDataTable(query);

            PatchCampaignStepAffectedComputersListModel patchCampaignStepAffectedComputers = new PatchCampaignStepAffectedComputersListModel()
            {
                PatchCampaignStepAffectedComputersList = new List<IPatchCampaignStepAffectedComputersModel>()
            };

            if (table != null && table.Rows.Count != 0)
            {
                // The columns are read by position, so the indexes below have to follow the SELECT
                // order: Name, IPAddress, OSName, ComputerOwner, AffectedComputersStatus, Patch,
                // Vul_ID.
                foreach (DataRow row in table.Rows)
                {
                    string computerName = System.Convert.ToString(row[0]);
                    string computerIpAddress = System.Convert.ToString(row[1]);
                    string computerOs = System.Convert.ToString(row[2]);
                    string computerOwner = System.Convert.ToString(row[3]);
                    // The stored integer is cast directly to the enum.
                    AffectedComputersStatus affectedComputerStatus = (AffectedComputersStatus)System.Convert.ToInt32(row[4]);
                    string patchStepName = System.Convert.ToString(row[5]);
                    string vulID = System.Convert.ToString(row[6]);

                    PatchCampaignStepAffectedComputersModel patchCampaignStepAffectedComputersModel = new PatchCampaignStepAffectedComputersModel()
                    {
                        AffectedComputersStatus = affectedComputerStatus,
                        PatchCampaignDevice = new PatchCampaignDeviceModel(computerName, computerIpAddress, computerOwner, computerOs),
                        Patch = patchStepName

                    };
                    patchCampaignStepAffectedComputers.PatchCampaignStepAffectedComputersList.Add(patchCampaignStepAffectedComputersModel);

                    // Vul_ID is overwritten on every row, so the list keeps the value from the
                    // last row. If no rows are returned it is never set.
                    patchCampaignStepAffectedComputers.Vul_ID = vulID;
                }
            }

            return patchCampaignStepAffectedComputers;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns true when at least one step computer row for this step and computer joins to a
        /// CyviVia row whose RebootNeeded equals the constant.
        /// </summary>
        private bool RebootNeededByCyvivia(int patchCampaignStepId, int computerIDn)
        {
            string query = $@"Select PCSC.PatchCampaignStepComputer_Idn,
					LD.RebootNeeded
					from PatchCampaignStepComputer PCSC
					JOIN CyviVia LD ON LD.Computer_Idn = PCSC.Computer_Idn
					WHERE PCSC.PatchCampaignStep_Idn = {patchCampaignStepId} and PCSC.Computer_Idn = {computerIDn} and LD.RebootNeeded = {RebootNeeded}";
            DataTable table = DBCache.db.ExecuteDataTable(query);

            if (table != null && table.Rows.Count != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the task machine row for the step's task and this computer
        /// vulnerability's computer carries MAC_RETCODE 1001, and false when no such row exists.
        /// </summary>
        private bool GetMachinesWaitingResponse(int patchCampaignStepComputerVulnerability_Idn)
        {
            string query = $@"SELECT PCSCV.PatchCampaignStepComputerVulnerability_Idn
                FROM PatchCampaignStepComputerVulnerability PCSCV WITH(NOLOCK)
		        INNER JOIN PatchCampaignStepVulnerability PCSV WITH(NOLOCK) on PCSV.PatchCampaignStepVulnerability_Idn = PCSCV.PatchCampaignStepVulnerability_Idn 
	            INNER JOIN PatchCampaignStep PCS WITH(NOLOCK) on PCSV.PatchCampaignStep_Idn = PCS.PatchCampaignStep_Idn 
	            INNER JOIN LD_TASK_MACHINE LDTM WITH(NOLOCK) on PCS.TaskId = LDTM.LD_TASK_IDN and LDTM.COMPUTER_IDN = PCSCV.Computer_Idn	
	            WHERE PCSCV.PatchCampaignStepComputerVulnerability_Idn = {patchCampaignStepComputerVulnerability_Idn} and LDTM.MAC_RETCODE = {1001}";
            DataTable table = DBCache.db.ExecuteDataTable(query);

            if (table != null && table.Rows.Count != 0)
            {
                return true;
            } else
            {
                return false;
            }
        }
        #endregion Private Methods
    }
}
