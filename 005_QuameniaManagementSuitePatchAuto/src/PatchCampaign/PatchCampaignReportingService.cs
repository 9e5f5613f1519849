/*
 * Builds the view models behind patch campaign reports: templates, the campaigns created from a
 * template, the steps of a campaign, the devices of a step, and the vulnerabilities of a step with
 * their deployment and report figures. Data comes from repositories constructed directly and from
 * services and models resolved through the Ninject kernel, with each domain object handed to its
 * model as a named constructor argument. Vulnerability models merge three sources: the business
 * vulnerability tuples of the step, the stored step-vulnerability rows matched by Vul_ID, and
 * calculated report counts fetched for the computers behind the step's targets. When those counts
 * are fetched live and when they are read from stored rows depends on the step's run state.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common.Resources;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaignModels;
using Ninject;
using Ninject.Parameters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    using PatchCampaign = Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign;

    public class PatchCampaignReportingService : IPatchCampaignReportingService
    {
        #region Fields

        private readonly PatchCampaignReportingRepository _patchCampaignReportingRepository = new PatchCampaignReportingRepository();
        private readonly PatchCampaignRepository _patchCampaignRepository = new PatchCampaignRepository();
        private readonly PatchCampaignComputerService _patchCampaignStepComputerService = new PatchCampaignComputerService();
        private readonly PatchCampaignStepRepository _patchCampaignStepRepository = new PatchCampaignStepRepository();
        /// <summary>
        /// The service fields below are resolved from Kernel.Instance while the instance is being
        /// initialised, so the kernel must already hold these bindings before this class is
        /// created.
        /// </summary>
        private readonly IPatchCampaignStepService _patchCampaignStepService = Kernel.Instance.Get<IPatchCampaignStepService>();
        private readonly IPatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService = Kernel.Instance.Get<IPatchCampaignStepVulnerabilityService>();
        private readonly PatchCampaignStepVulnerabilityRepository _patchCampaignStepVulnerabilityRepository = new PatchCampaignStepVulnerabilityRepository();
        private readonly IPatchCampaignTemplateService _patchCampaignTemplateService = Kernel.Instance.Get<IPatchCampaignTemplateService>();
        private readonly ITargetsService targetsService = Kernel.Instance.Get<ITargetsService>();

        #endregion Fields

        #region Methods

        public List<IPatchCampaignTemplateModel> GetAllPatchCampaignTemplatesModels()
        {
            IEnumerable<PatchCampaignTemplate> campaignTemplates = _patchCampaignTemplateService.GetAll();
            // The dictionary is keyed by template ID. A template with no entry keeps the StartDate
            // its model was built with.
            Dictionary<int, DateTime> lastStartDateTimes = _patchCampaignReportingRepository.GetMinlDateTimesDB();
            List<IPatchCampaignTemplateModel> patchCampaignTemplateModels = new List<IPatchCampaignTemplateModel>();

            foreach (PatchCampaignTemplate campaignTemplate in campaignTemplates)
            {
                // Ninject matches a ConstructorArgument by parameter name, so "campaignTemplate"
                // has to match the model constructor's parameter name exactly.
                IPatchCampaignTemplateModel patchCampaignTemplateModel = Kernel.Instance.Get<IPatchCampaignTemplateModel>(new ConstructorArgument("campaignTemplate", campaignTemplate));
                if (lastStartDateTimes.ContainsKey(campaignTemplate.ID))
                {
                    patchCampaignTemplateModel.StartDate = lastStartDateTimes[campaignTemplate.ID];
                }
                patchCampaignTemplateModels.Add(patchCampaignTemplateModel);
            }
            return patchCampaignTemplateModels;
        }

        public List<IPatchCampaignModel> GetPatchCampaignModels(
            PatchCampaignTemplate patchCampaignTemplate)
        {
            // The template ID is bound to the @1 placeholder. Pagination is off, so every matching
            // campaign is returned in one call.
            IEnumerable<PatchCampaign> campaigns = _patchCampaignRepository.GetByCriteria(
                criteria: "PatchCampaignTemplate_Idn=@1",
                usePagination: false,
                patchCampaignTemplate.ID);

            List<IPatchCampaignModel> patchCampaignModels = new List<IPatchCampaignModel>();
            // A null result from the repository gives an empty list rather than an exception.
            if (campaigns != null)
            {
                foreach (PatchCampaign campaign in campaigns)
                {
                    IEnumerable<PatchCampaignStep> steps = _patchCampaignStepService.GetByCriteria(
                        criteria: "PatchCampaign_Idn = @1",
                        usePagination: false,
                        campaign.ID);

                    // The template and the step list are attached to each campaign before it is
                    // passed to the model, so the model receives a fully populated campaign. Steps
                    // are fetched with one query per campaign.
                    campaign.PatchCampaignTemplate = patchCampaignTemplate;
                    campaign.Steps = steps;
                    IPatchCampaignModel patchCampaignModel = Kernel.Instance.Get<IPatchCampaignModel>(new ConstructorArgument("campaign", campaign));
                    patchCampaignModels.Add(patchCampaignModel);
                }
            }
            return patchCampaignModels;
        }

        public List<IPatchCampaignDeviceModel> GetPatchCampaignDeviceModels(int patchCampaignStepIdn)
        {
            List<IPatchCampaignDeviceModel> patchCampaignStepDeviceModels = new List<IPatchCampaignDeviceModel>();

            IEnumerable<PatchCampaignStepComputer> affectedComputers = _patchCampaignStepComputerService.GetByPatchCampaignStep(patchCampaignStepIdn);

            foreach (PatchCampaignStepComputer computer in affectedComputers)
            {
                IPatchCampaignDeviceModel patchCampaignDeviceModel = Kernel.Instance.Get<IPatchCampaignDeviceModel>
                    (
                        new ConstructorArgument("deviceName", computer.Name),
                        new ConstructorArgument("ipAddress", computer.IPAddress),
                        new ConstructorArgument("owner", computer.ComputerOwner),
                        new ConstructorArgument("os", computer.OSName)
                    );

                // Failed downloads count toward patches received but not toward PatchesFailed. For
                // example, 5 succeeded, 2 failed and 1 failed download gives 8 received, 5
                // deployed and 2 failed.
                patchCampaignDeviceModel.TotalPatchesReceived = computer.TotalPatchesSucceeded + computer.TotalPatchesFailed + computer.TotalPatchesFailedDownload;
                patchCampaignDeviceModel.PatchesDeployed = computer.TotalPatchesSucceeded;
                patchCampaignDeviceModel.PatchesFailed = computer.TotalPatchesFailed;
                patchCampaignDeviceModel.RebootNeeded = computer.RebootNeeded;

                patchCampaignStepDeviceModels.Add(patchCampaignDeviceModel);
            }

            return patchCampaignStepDeviceModels;
        }

        public List<IPatchCampaignVulnerabilityModel> GetPatchCampaignVulnerabilityModels(
            int patchCampaignStepIdn,
            IPatchCampaign patchCampaign)
        {
            List<IPatchCampaignVulnerabilityModel> patchCampaignStepVulnerabilityModels = new List<IPatchCampaignVulnerabilityModel>();
            int taskId = _patchCampaignStepRepository.GetTaskIDFromStep(patchCampaignStepIdn);

            PatchCampaignStep campaignStep = _patchCampaignStepService.GetById(patchCampaignStepIdn);
            // The caller's campaign is attached to the loaded step so the step model built for
            // each vulnerability can reach it.
            campaignStep.PatchCampaign = patchCampaign;

            // Each tuple holds the business vulnerability (Item1), the value stored as
            // VulnerabilityStepIdn (Item2) and the approval type (Item3).
            List<Tuple<CyviVia.ManagementSuite.PatchBiz.Vulnerability, int, VulnerabilityApprovalType>> vulList = _patchCampaignStepVulnerabilityRepository.GetBizVulnerabilities(patchCampaignStepIdn);

            IEnumerable<PatchCampaignStepVulnerability> stepVulnerabilities = _patchCampaignStepVulnerabilityRepository.GetByCriteria(
                "PatchCampaignStep_Idn=@1",
                usePagination: false,
                patchCampaignStepIdn);

            Dictionary<string, AppMonCalculatedReport> reports = null;

            if (vulList != null)
            {
                foreach (Tuple<CyviVia.ManagementSuite.PatchBiz.Vulnerability, int, VulnerabilityApprovalType> element in vulList)
                {
                    CyviVia.ManagementSuite.PatchBiz.Vulnerability bizVulnerability = element.Item1;

                    // This is the stored row for the same Vul_ID, taking the first match. When
                    // there is no match, the deployment figures below fall back to zero and
                    // NotDefined, and the stored-only counts are left unset.
                    PatchCampaignStepVulnerability vul = stepVulnerabilities.FirstOrDefault(stepVulnerability => stepVulnerability.Vul_ID == bizVulnerability.Vul_ID);

                    IPatchCampaignVulnerabilityModel patchCampaignVulnerabilityModel = Kernel.Instance.Get<IPatchCampaignVulnerabilityModel>(new ConstructorArgument("vul", bizVulnerability));

                    patchCampaignVulnerabilityModel.VulnerabilityStepIdn = element.Item2;
                    patchCampaignVulnerabilityModel.ApprovalType = element.Item3;

                    if (vul != null)
                    {
                        patchCampaignVulnerabilityModel.DeploymentSuccessRate = vul.DeploymentSuccessRate;
                        patchCampaignVulnerabilityModel.TotalDeploys = vul.TotalDeploys;
                        patchCampaignVulnerabilityModel.AcceptanceCriteria = vul.AcceptanceCriteria;
                    }
                    else
                    {
                        patchCampaignVulnerabilityModel.DeploymentSuccessRate = 0;
                        patchCampaignVulnerabilityModel.TotalDeploys = 0;
                        patchCampaignVulnerabilityModel.AcceptanceCriteria = AcceptanceCriteria.NotDefined;
                    }

                    // For a step that is not Stopped, good and bad report counts are queried live
                    // for the computers resolved from the step's targets. For a Stopped step they
                    // are copied from the stored row, and stay at the model's defaults if there is
                    // no row.
                    if (campaignStep.State != RunState.Stopped)
                    {
                        ITargetsService tService = new TargetsService();

                        List<PatchCampaignStepComputer> computersInStep = new List<PatchCampaignStepComputer>();
                        List<CyviVia.ManagementSuite.SoftwareDistribution.Business.TargetMachine> agentMachines = new List<CyviVia.ManagementSuite.SoftwareDistribution.Business.TargetMachine>();

                        // If we have any selected targets, we need the computers from that targets
                        if (campaignStep.Targets != null)
                        {
                            // Without targets, the computer ID list stays empty and is still
                            // passed to the report query.
                            agentMachines = tService.GetTargetsToComputer(campaignStep.Targets).ToList();
                        }

                        List<int> computerIdns = new List<int>();
                        if (agentMachines != null)
                        {
                            computerIdns = agentMachines.Select(c => c.Id).ToList();
                        }

                        // The result is looked up by the model's VulId. If that key is missing,
                        // the report counts and dates keep their existing values.
                        reports = _patchCampaignReportingRepository.GetAppmonCalculatedReportsByVulId(patchCampaignVulnerabilityModel.VulId, computerIdns);
                        if (reports != null && reports.ContainsKey(patchCampaignVulnerabilityModel.VulId))
                        {
                            patchCampaignVulnerabilityModel.GoodReports = reports[patchCampaignVulnerabilityModel.VulId].GoodReports;
                            patchCampaignVulnerabilityModel.BadReports = reports[patchCampaignVulnerabilityModel.VulId].BadReports;
                            patchCampaignVulnerabilityModel.FirstReceived = reports[patchCampaignVulnerabilityModel.VulId].FirstReportDate;
                            patchCampaignVulnerabilityModel.LastReceived = reports[patchCampaignVulnerabilityModel.VulId].LastReportDate;
                        }
                    }
                    else
                    {
                        if (vul != null)
                        {
                            patchCampaignVulnerabilityModel.GoodReports = vul.GoodReports;
                            patchCampaignVulnerabilityModel.BadReports = vul.BadReports;
                            patchCampaignVulnerabilityModel.FirstReceived = vul.FirstReportDate;
                            patchCampaignVulnerabilityModel.LastReceived = vul.LastReportDate;
                        }
                    }
                    patchCampaignVulnerabilityModel.TotalReportingDevices = patchCampaignVulnerabilityModel.GoodReports + patchCampaignVulnerabilityModel.BadReports;
                    // The zero check avoids dividing by zero when no device has reported; both
                    // ratios are then set to 0.
                    if (patchCampaignVulnerabilityModel.TotalReportingDevices != 0)
                    {
                        patchCampaignVulnerabilityModel.ReportedBadPatchRatio = patchCampaignVulnerabilityModel.BadReports * 100 / patchCampaignVulnerabilityModel.TotalReportingDevices;
                        patchCampaignVulnerabilityModel.ReportedGoodPatchRatio = patchCampaignVulnerabilityModel.GoodReports * 100 / patchCampaignVulnerabilityModel.TotalReportingDevices;
                    }
                    else
                    {
                        patchCampaignVulnerabilityModel.ReportedBadPatchRatio = 0;
                        patchCampaignVulnerabilityModel.ReportedGoodPatchRatio = 0;
                    }

                    // These counts and the compliance rate exist only on the stored row. Without
                    // one, they are left as the model set them.
                    if (vul != null)
                    {
                        patchCampaignVulnerabilityModel.CountPatchAlreadyDeployed = vul.CountPatchAlreadyDeployed;
                        patchCampaignVulnerabilityModel.CountPatchNotApplicable = vul.CountPatchNotApplicable;
                        patchCampaignVulnerabilityModel.ComplianceRate = vul.ComplianceRate;
                    }

                    // A separate step model is built for each vulnerability, all from the same
                    // loaded step.
                    patchCampaignVulnerabilityModel.PatchCampaignStepModel = Kernel.Instance.Get<IPatchCampaignStepModel>(new ConstructorArgument("patchCampaignStep", campaignStep));

                    patchCampaignStepVulnerabilityModels.Add(patchCampaignVulnerabilityModel);
                }
            }
            return patchCampaignStepVulnerabilityModels;
        }

        /// <summary>
        /// Wraps each step of the campaign in a step model after pointing the step back at the
        /// campaign. Steps must not be null, because the foreach enumerates them directly.
        /// </summary>
        public List<IPatchCampaignStepModel> GetPatchCampaignStepModels(PatchCampaign patchCampaign)
        {
            List<IPatchCampaignStepModel> patchCampaignStepModels = new List<IPatchCampaignStepModel>();

            foreach (IPatchCampaignStep patchCampaignStep in patchCampaign.Steps)
            {
                patchCampaignStep.PatchCampaign = patchCampaign;

                IPatchCampaignStepModel patchCampaignStepModel = Kernel.Instance.Get<IPatchCampaignStepModel>(new ConstructorArgument("patchCampaignStep", patchCampaignStep));

                patchCampaignStepModels.Add(patchCampaignStepModel);
            }
            return patchCampaignStepModels;
        }

        /// <summary>
        /// Returns, for each step vulnerability, the percentage of reporting devices that reported
        /// good, keyed by Vul_ID. Good and bad counts are summed over every entry the report query
        /// returns for the step's target computers. A Vul_ID that appears twice keeps the value
        /// from its last occurrence.
        /// </summary>
        public Dictionary<string, int> GetGoodReportingDevicesRatio(
            IPatchCampaignStep patchCampaignStep,
            IEnumerable<PatchCampaignStepVulnerability> stepVulnerabilities)
        {
            Dictionary<string, int> stepVulnerabilitiesRatios = new Dictionary<string, int>();

            foreach (PatchCampaignStepVulnerability vul in stepVulnerabilities)
            {
                // Target computers are resolved again for every vulnerability, using the same step
                // targets each time.
                ITargetsService tService = new TargetsService();

                List<PatchCampaignStepComputer> computersInStep = new List<PatchCampaignStepComputer>();
                List<CyviVia.ManagementSuite.SoftwareDistribution.Business.TargetMachine> agentMachines = new List<CyviVia.ManagementSuite.SoftwareDistribution.Business.TargetMachine>();

                // If we have any selected targets, we need the computers from that targets
                if (patchCampaignStep.Targets != null)
                {
                    agentMachines = tService.GetTargetsToComputer(patchCampaignStep.Targets).ToList();
                }

                List<int> computerIdns = new List<int>();
                if (agentMachines != null)
                {
                    computerIdns = agentMachines.Select(c => c.Id).ToList();
                }

                int badReportingDevices = 0;
                int goodReportingDevices = 0;
                int totalReportingDevices = 0;
                int goodDevicesRatio = 0;

                var vulReports = _patchCampaignReportingRepository.GetAppmonCalculatedReportsByVulId(vul.Vul_ID, computerIdns);
                foreach (var dr in vulReports)
                {
                    badReportingDevices = badReportingDevices + dr.Value.BadReports;
                    goodReportingDevices += dr.Value.GoodReports;
                    totalReportingDevices = goodReportingDevices + badReportingDevices;
                }

                // Integer division truncates the result. For example, 2 good and 1 bad gives 200 /
                // 3 = 66, and 3 good and 0 bad gives 100. With no reports, the ratio is 0 instead
                // of dividing by zero.
                goodDevicesRatio = totalReportingDevices > 0 ? goodReportingDevices * 100 / totalReportingDevices : 0;

                stepVulnerabilitiesRatios[vul.Vul_ID] = goodDevicesRatio;
            }
            return stepVulnerabilitiesRatios;
        }

        /// <summary>
        /// Forwards directly to the reporting repository, which is keyed by task ID.
        /// </summary>
        public Dictionary<string, AppMonCalculatedReport> GetAppmonCalculatedReports(int taskID)
        {
            return _patchCampaignReportingRepository.GetAppmonCalculatedReports(taskID);
        }

        /// <summary>
        /// Forwards directly to the reporting repository for one vulnerability, limited to the
        /// given computer IDs.
        /// </summary>
        public Dictionary<string, AppMonCalculatedReport> GetAppmonCalculatedReportsByVulId(string vulID, List<int> computerIdns)
        {
            return _patchCampaignReportingRepository.GetAppmonCalculatedReportsByVulId(vulID, computerIdns);
        }

        #endregion Methods
    }
}
