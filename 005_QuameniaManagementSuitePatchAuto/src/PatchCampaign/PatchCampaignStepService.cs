/*
 * Manages patch campaign steps: it loads them in run order and issues approve and process commands
 * through the command factory. It also recomputes a step's vulnerability and deployment figures.
 * UpdateStepVulnerabilitiesData holds a per-step lock from a static map and runs four updates in
 * fixed order: computer vulnerability statuses, step vulnerabilities, computer patch totals and
 * finally UpdateStepDeploymentSuccessRate. It stops at the first update that reports failure.
 * UpdateStepDeploymentSuccessRate reads the step's computer-vulnerability rows, derives the
 * successful device count and a percentage, and writes both to the step object and the
 * PatchCampaignStep table.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using Ninject;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using CommandType = Quamenia.ManagementSuite.PatchAutomation.Common.Common.CommandType;
using System.Linq;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class PatchCampaignStepService : ServiceBase<Domain.PatchCampaign.Instance.PatchCampaignStep>, IPatchCampaignStepService
    {
        private readonly ICommandFactory _commandFactory = Kernel.Instance.Get<ICommandFactory>();

        public PatchCampaignStepService() : base(new PatchCampaignStepRepository()) { }

        public IEnumerable<Domain.PatchCampaign.Instance.PatchCampaignStep> GetByCampaign(int patchCampaignId)
        {
            // Steps come back sorted by RunOrder, so callers see them in run order.
            return this.GetByQuery("SELECT * FROM PatchCampaignStep WITH(NOLOCK) WHERE PatchCampaign_Idn = ? ORDER BY RunOrder",
                DBLoadSaveLevel.TaskInstance,
                new object[]
                {
                    patchCampaignId
                });
        }

        public bool CreateApproveStepCommand(Domain.PatchCampaign.Instance.PatchCampaignStep patchCampaignStep)
        {
            return _commandFactory.CreatePatchCampaignStepCommand(patchCampaignStep, CommandType.ApprovePatchCampaignStep);
        }

        public bool CreateProcessStepComand(Domain.PatchCampaign.Instance.PatchCampaignStep patchCampaignStep)
        {
            // The approval alert to role receivers is raised only when command creation returned
            // true; a failed command raises no alert.
            var alertService = Kernel.Instance.Get<IAlertService>();
            bool result = _commandFactory.CreatePatchCampaignStepCommand(patchCampaignStep, CommandType.ProcessPatchCampaignStep);

            if(result == true)
            {
                alertService.AddAlert(AlertType.CampaignStepRequiresApproval, ReceiverType.Roles, patchCampaignStep.ID);
            }
            return result;
        }

        public Boolean UpdateStepVulnerabilitiesData(IPatchCampaignStep patchCampaignStep, Boolean finishValidation)
        {
            // this mutex is method level and every step will have it's own access to this method allowing parallel operations while the method is not executed by other threads with a lock on the stepId
            try
            {
                // The map is static, so callers from any instance that pass the same step ID get
                // the same lock object. The lock is released on every return and on any exception
                // thrown inside the block.
                lock( GlobalLockMap.GetOrAdd(patchCampaignStep.ID, x => new object()))
                {
                    PatchAutomationLog.Log.Info("Mutex Aquired " + patchCampaignStep.ID.ToString() + " Thread: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
                    var stepVulnerabilitiesService = Kernel.Instance.Get<IPatchCampaignStepVulnerabilityService>();
                    var stepComputerService = Kernel.Instance.Get<IPatchCampaignStepComputerService>();
                    var stepComputerVulService = Kernel.Instance.Get<IPatchCampaignStepComputerVulnerabilityService>();
                    // The step's vulnerabilities are read once, and that same list feeds both of
                    // the next two updates.
                    var stepVulnerabilities = stepVulnerabilitiesService.GetByStepId(patchCampaignStep.ID, true).ToList();

                    // The first update that returns false logs a warning and ends the call with
                    // false. Later updates, including the success-rate write, are then skipped.
                    if (!stepComputerVulService.UpdateStepVulnerabilitiesStatusForComputers(patchCampaignStep, stepVulnerabilities, finishValidation))
                    {
                        PatchAutomationLog.Log.Warn(String.Format("{0} {1} Could not update step computer vulnerabilities!", patchCampaignStep.Name, patchCampaignStep.ID));
                        return false;
                    }

                    if (!stepVulnerabilitiesService.UpdateStepVulnerabilities(patchCampaignStep, stepVulnerabilities, finishValidation))
                    {
                        PatchAutomationLog.Log.Warn(String.Format("{0} {1} Could not update step vulnerabilities!", patchCampaignStep.Name, patchCampaignStep.ID));
                        return false;
                    }

                    if (!stepComputerService.UpdateComputersPatchesTotals(patchCampaignStep.ID))
                    {
                        PatchAutomationLog.Log.Warn(String.Format("{0} {1} Could not update  computer pathcs total", patchCampaignStep.Name, patchCampaignStep.ID));
                        return false;
                    }

                    // The success rate is computed last, and its result becomes the method's
                    // result.
                    bool status = UpdateStepDeploymentSuccessRate(patchCampaignStep);
                    PatchAutomationLog.Log.Info("Mutex Released" + patchCampaignStep.ID.ToString() + " Thread: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());

                    return status;
                }                
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into false; by then the lock has already been
                // released.
                PatchAutomationLog.Log.Error("Exception: " + ex.Message);
                PatchAutomationLog.Log.Error("Mutex Released" + patchCampaignStep.ID.ToString() + " Thread: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
                return false;
            }
        }

        public Boolean UpdateStepDeploymentSuccessRate(IPatchCampaignStep patchCampaignStep)
        {
            try { 
                // One row per computer and step vulnerability pair for this step, with that pair's
                // InstallStatus.
                var query = $@"SELECT pc.PatchCampaignStepVulnerability_Idn, Computer_Idn, InstallStatus FROM PatchCampaignStepComputerVulnerability pcc WITH(NOLOCK) 
                    inner join PatchCampaignStepVulnerability pc WITH(NOLOCK)  on pcc.patchcampaignstepvulnerability_idn = pc.patchcampaignstepvulnerability_idn 
                    WHERE patchCampaignStep_Idn = {patchCampaignStep.ID}";

                var db = DBCache.db;
                
                var dataTable = db.ExecuteDataTable(query);

                // Both totals count only rows that exist, so a step with no rows gives zero for
                // each. Field<int> throws on a null column, which ends in the catch below.
                int totalComputers = dataTable.AsEnumerable()
                    .Select(row => row.Field<int>("Computer_Idn"))
                    .Distinct()
                    .Count();
                PatchAutomationLog.Log.Info(String.Format("{0} {1} Step - total computers: {2} ", patchCampaignStep.Name, patchCampaignStep.ID, totalComputers));
                int totalVulnerabilities = dataTable.AsEnumerable()
                    .Select(row => row.Field<int>("PatchCampaignStepVulnerability_Idn"))
                    .Distinct()
                    .Count();
                PatchAutomationLog.Log.Info(String.Format("{0} {1} Step - total vulnerabilities: {2} ", patchCampaignStep.Name, patchCampaignStep.ID, totalVulnerabilities));
                // A computer counts only if it has as many rows as there are distinct
                // vulnerabilities and every row has InstallStatus 2. Example: with 4
                // vulnerabilities, computer A has 4 rows all 2, B has 4 rows with one not 2, and C
                // has 3 rows all 2; only A counts, giving 1.
                int successfulComputers = dataTable.AsEnumerable()
                    .GroupBy(row => row.Field<int>("Computer_Idn"))
                    .Count(group => group.Count() == totalVulnerabilities && group.All(row => row.Field<int>("InstallStatus") == 2));
                PatchAutomationLog.Log.Info(String.Format("{0} {1} Step - successfulComputers: {2} ", patchCampaignStep.Name, patchCampaignStep.ID, successfulComputers));
                // Update the property
                patchCampaignStep.SuccessfulDevices = successfulComputers;
                // The integer cast truncates: 1 of 3 computers gives 33.33, stored as 33. With no
                // computers the rate is 0 instead of a division by zero.
                patchCampaignStep.DeploymentSuccessRate = totalComputers > 0 ? (int)((double)successfulComputers / totalComputers * 100) : 0;


                // The step object is changed before the table. If this write throws, the object
                // keeps the new values, the row keeps the old ones, and false is returned.
                db.ExecuteNonQuery($"UPDATE PatchCampaignStep SET SuccessfulDevices = {patchCampaignStep.SuccessfulDevices}, DeploymentSuccessRate= {patchCampaignStep.DeploymentSuccessRate} WHERE  patchCampaignStep_Idn = {patchCampaignStep.ID}");

                return true;
            }
            catch (Exception ex)
            {
                PatchAutomationLog.Log.Error("Exception: " + ex.Message);
                PatchAutomationLog.Log.Error("Mutex Released" + patchCampaignStep.ID.ToString() + " Thread: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
                return false;
            }
        }

        /// <summary>
        /// Shared by every instance; one entry is added per step ID and none is removed here.
        /// </summary>
        private static ConcurrentDictionary<int, object> GlobalLockMap = new ConcurrentDictionary<int, object>();
    }
}
