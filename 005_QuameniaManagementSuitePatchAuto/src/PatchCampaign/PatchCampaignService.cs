/*
 * Serves patch campaign records. It reads computer lists and counts with direct SQL, and loads
 * campaigns through the inherited GetByQuery and GetAll backed by a PatchCampaignRepository. Start
 * and pause requests go to a command factory resolved from the Ninject kernel. GetAllCampaignsInfo
 * combines campaign rows with per-step data from the step and step-vulnerability services into one
 * text summary per campaign. Each public method stands alone, with no required call order.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class PatchCampaignService : ServiceBase<Domain.PatchCampaign.Instance.PatchCampaign>, IPatchCampaignService
    {
        /// <summary>
        /// Resolved from the shared kernel when the instance is built, so the kernel must be able
        /// to supply an ICommandFactory by then.
        /// </summary>
        private readonly ICommandFactory _commandFactory = Kernel.Instance.Get<ICommandFactory>();
        /// <summary>
        /// Each service instance owns its own step services; only GetAllCampaignsInfo uses them.
        /// </summary>
        private PatchCampaignStepService _patchCampaignStepService = new PatchCampaignStepService();
        private PatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService = new PatchCampaignStepVulnerabilityService();

        public PatchCampaignService() : base(new PatchCampaignRepository()) { }

        public List<Int32> LoadComputerIdnsFromTask(int taskId)
        {
            List<Int32> result = new List<Int32>();
            // The task ID is bound to the ? placeholder. Rows come back in ascending computer
            // order, and a task with no machines gives an empty list.
            var dataTable = DBCache.db.ExecuteDataTableP(@"SELECT COMPUTER_IDN FROM LD_TASK_MACHINE WITH(NOLOCK) WHERE LD_TASK_IDN = ? ORDER BY COMPUTER_IDN", taskId);
                                                                                                                                                                                                
            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                result.Add(row.GetInt("COMPUTER_IDN"));
            }

            return result;
        }

        public int CountComputersFromStep(int patchCampaignStepId)
        {
            // COUNT on the column skips null computer IDs, and a step with no rows yields 0.
            var query = "SELECT COUNT(COMPUTER_IDN) FROM PatchCampaignStepComputer WITH(NOLOCK) WHERE PatchCampaignStep_Idn = ?";

            // Execute the query and return the count
            int count = DBCache.db.ExecuteScalarP(query, 0, new object[] { patchCampaignStepId });
            return count;
        }

        public bool CreateStartCommand(Domain.PatchCampaign.Instance.PatchCampaign patchCampaign)
        {
            // The command is stamped with local time from DateTime.Now, and the factory's success
            // flag is returned unchanged.
            return _commandFactory.CreatePatchCampaignCommand(patchCampaign, CommandType.StartPatchCampaign, DateTime.Now);
        }

        public bool CreatePauseCommand(Domain.PatchCampaign.Instance.PatchCampaign patchCampaign)
        {
            return _commandFactory.CreatePatchCampaignCommand(patchCampaign, CommandType.PausePatchCampaign, DateTime.Now);
        }

        public IEnumerable<Domain.PatchCampaign.Instance.PatchCampaign> GetByCampaignTemplate(int patchCampaignTemplateId)
        {
            // Only campaigns whose State equals 1 are returned; GetAllByCampaignTemplateId below
            // runs the same query without that filter.
            return GetByQuery("SELECT * FROM PatchCampaign WITH(NOLOCK) WHERE PatchCampaignTemplate_Idn = ? AND State IN (1)",
                DBLoadSaveLevel.TaskInstance,
                new object[] { patchCampaignTemplateId });
        }

        public IEnumerable<Domain.PatchCampaign.Instance.PatchCampaign> GetAllByCampaignTemplateId(int patchCampaignTemplateId)
        {
            return GetByQuery("SELECT * FROM PatchCampaign WITH(NOLOCK) WHERE PatchCampaignTemplate_Idn = ?",
                DBLoadSaveLevel.TaskInstance,
                new object[] { patchCampaignTemplateId });
        }

        public Dictionary<string, string> GetAllCampaignsInfo()
        {
            // A fresh service reads the campaigns, while the step data comes from this instance's
            // step services.
            PatchCampaignService patchCampaignService = new PatchCampaignService();
            Dictionary<string, string> merged_data = new Dictionary<string, string>();

            foreach (Domain.PatchCampaign.Instance.PatchCampaign campaign in patchCampaignService.GetAll(true))
            {
                // The key holds only the campaign ID, so Dictionary.Add throws if two campaigns
                // share an ID.
                string merged_campaign_string = "Campaign Id: " + campaign.ID.ToString() + " ";
                string merged_string = "";
                merged_string += " Name: " + campaign.Name + " State: " + campaign.State.ToString() + " Start date: " + campaign.StartDate.ToString() + "\n";

                // Steps arrive in RunOrder. Each adds one tab-indented line, so a campaign with
                // two steps gives a header line plus two step lines.
                foreach (Domain.PatchCampaign.Instance.PatchCampaignStep step in _patchCampaignStepService.GetByCampaign(campaign.ID))
                {
                    merged_string += "\tStep name: " + step.Name + " Device count: " + step.Targets.GetMachineTargets().Count().ToString() + " Vulnerability count: " + _patchCampaignStepVulnerabilityService.GetByStepId(step.ID, true).Count().ToString() + "\n";
                }
                merged_data.Add(merged_campaign_string, merged_string);
            }

            return merged_data;
        }
    }
}
