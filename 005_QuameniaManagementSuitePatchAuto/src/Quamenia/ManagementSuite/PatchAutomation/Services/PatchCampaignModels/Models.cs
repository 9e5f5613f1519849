/*
 * View models the console shows for templates, campaigns, steps, devices and vulnerabilities.
 */
using System;
using System.Collections.Generic;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using BizVulnerability = CyviVia.ManagementSuite.PatchBiz.Vulnerability;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaignModels
{
    /// <summary>
    /// Template is read-only while StartDate can be set. PatchCampaignTemplateModel fixes Template
    /// in its constructor and leaves StartDate null until a caller assigns it.
    /// </summary>
    public interface IPatchCampaignTemplateModel
    {
        PatchCampaignTemplate Template { get; }
        DateTime? StartDate { get; set; }
    }

    public class PatchCampaignTemplateModel : IPatchCampaignTemplateModel
    {
        public PatchCampaignTemplateModel(PatchCampaignTemplate campaignTemplate) { Template = campaignTemplate; }
        public PatchCampaignTemplate Template { get; }
        public DateTime? StartDate { get; set; }
    }

    public interface IPatchCampaignModel
    {
        Domain.PatchCampaign.Instance.PatchCampaign Campaign { get; }
        List<IPatchCampaignStepModel> Steps { get; set; }
    }

    public class PatchCampaignModel : IPatchCampaignModel
    {
        public PatchCampaignModel(Domain.PatchCampaign.Instance.PatchCampaign campaign) { Campaign = campaign; }
        public Domain.PatchCampaign.Instance.PatchCampaign Campaign { get; }
        /// <summary>
        /// Starts as an empty list, so a campaign model with no steps added reads as empty rather
        /// than null. The setter can still replace it, including with null.
        /// </summary>
        public List<IPatchCampaignStepModel> Steps { get; set; } = new List<IPatchCampaignStepModel>();
    }

    public interface IPatchCampaignStepModel
    {
        /// <summary>
        /// Exposes the step through IPatchCampaignStep, the same interface the step commands and
        /// reporting methods use.
        /// </summary>
        IPatchCampaignStep Step { get; }
    }

    public class PatchCampaignStepModel : IPatchCampaignStepModel
    {
        public PatchCampaignStepModel(IPatchCampaignStep patchCampaignStep) { Step = patchCampaignStep; }
        public IPatchCampaignStep Step { get; }
    }

    /// <summary>
    /// The four identity strings are read-only and come from the constructor. The three counters
    /// and the reboot flag are set afterwards by whoever fills the model.
    /// </summary>
    public interface IPatchCampaignDeviceModel
    {
        string DeviceName { get; }
        string IpAddress { get; }
        string Owner { get; }
        string OS { get; }
        int TotalPatchesReceived { get; set; }
        int PatchesDeployed { get; set; }
        int PatchesFailed { get; set; }
        bool RebootNeeded { get; set; }
    }

    public class PatchCampaignDeviceModel : IPatchCampaignDeviceModel
    {
        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public PatchCampaignDeviceModel(string deviceName, string ipAddress, string owner, string os)
        {
            DeviceName = deviceName;
            IpAddress = ipAddress;
            Owner = owner;
            OS = os;
        }

        public string DeviceName { get; }
        public string IpAddress { get; }
        public string Owner { get; }
        public string OS { get; }
        /// <summary>
        /// The counters start at 0 and RebootNeeded at false until assigned.
        /// </summary>
        public int TotalPatchesReceived { get; set; }
        public int PatchesDeployed { get; set; }
        public int PatchesFailed { get; set; }
        public bool RebootNeeded { get; set; }
    }

    public interface IPatchCampaignVulnerabilityModel
    {
        string VulId { get; }
        string Name { get; }
        int VulnerabilityStepIdn { get; set; }
        VulnerabilityApprovalType ApprovalType { get; set; }
        int DeploymentSuccessRate { get; set; }
        int TotalDeploys { get; set; }
        AcceptanceCriteria AcceptanceCriteria { get; set; }
        int GoodReports { get; set; }
        int BadReports { get; set; }
        DateTime? FirstReceived { get; set; }
        DateTime? LastReceived { get; set; }
        int TotalReportingDevices { get; set; }
        /// <summary>
        /// Both ratios are plain ints, and nothing here limits their range or ties them to the
        /// report counts.
        /// </summary>
        int ReportedBadPatchRatio { get; set; }
        int ReportedGoodPatchRatio { get; set; }
        int CountPatchAlreadyDeployed { get; set; }
        int CountPatchNotApplicable { get; set; }
        int ComplianceRate { get; set; }
        /// <summary>
        /// Links the row back to its step model. It is null until a caller sets it.
        /// </summary>
        IPatchCampaignStepModel PatchCampaignStepModel { get; set; }
    }

    public class PatchCampaignVulnerabilityModel : IPatchCampaignVulnerabilityModel
    {
        /// <summary>
        /// Reads Vul_ID and Name from the vulnerability, so vul must not be null. Every other
        /// property keeps its default: 0 for the ints, null for the dates and the step model, and
        /// each enum's zero value.
        /// </summary>
        public PatchCampaignVulnerabilityModel(BizVulnerability vul)
        {
            VulId = vul.Vul_ID;
            Name = vul.Name;
        }

        public string VulId { get; }
        public string Name { get; }
        public int VulnerabilityStepIdn { get; set; }
        public VulnerabilityApprovalType ApprovalType { get; set; }
        public int DeploymentSuccessRate { get; set; }
        public int TotalDeploys { get; set; }
        public AcceptanceCriteria AcceptanceCriteria { get; set; }
        public int GoodReports { get; set; }
        public int BadReports { get; set; }
        public DateTime? FirstReceived { get; set; }
        public DateTime? LastReceived { get; set; }
        public int TotalReportingDevices { get; set; }
        public int ReportedBadPatchRatio { get; set; }
        public int ReportedGoodPatchRatio { get; set; }
        public int CountPatchAlreadyDeployed { get; set; }
        public int CountPatchNotApplicable { get; set; }
        public int ComplianceRate { get; set; }
        public IPatchCampaignStepModel PatchCampaignStepModel { get; set; }
    }

    public interface IPatchCampaignStepAffectedComputersModel
    {
        AffectedComputersStatus AffectedComputersStatus { get; set; }
        IPatchCampaignDeviceModel PatchCampaignDevice { get; set; }
        string Patch { get; set; }
    }

    /// <summary>
    /// Has no constructor, so all three properties stay null, and the status its enum's zero value,
    /// until set.
    /// </summary>
    public class PatchCampaignStepAffectedComputersModel : IPatchCampaignStepAffectedComputersModel
    {
        public AffectedComputersStatus AffectedComputersStatus { get; set; }
        public IPatchCampaignDeviceModel PatchCampaignDevice { get; set; }
        public string Patch { get; set; }
    }

    public class PatchCampaignStepAffectedComputersListModel
    {
        /// <summary>
        /// Starts null, unlike PatchCampaignModel.Steps, so readers must allow for a missing list.
        /// </summary>
        public List<IPatchCampaignStepAffectedComputersModel> PatchCampaignStepAffectedComputersList { get; set; }
        public string Vul_ID { get; set; }
    }
}
