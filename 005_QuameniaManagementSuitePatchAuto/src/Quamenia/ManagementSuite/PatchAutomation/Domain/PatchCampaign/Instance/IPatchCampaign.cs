/*
 * The contract for a running campaign. Its template is held both as the nullable id
 * PatchCampaignTemplate_Idn and as the loaded object, and its configuration both as text and as
 * PatchCampaignConfiguration.
 */
using System;
using System.Collections.Generic;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance
{
    public interface IPatchCampaign
    {
        int ID { get; set; }
        string Name { get; set; }
        /// <summary>
        /// In RunState, Scheduled shares its value with NotStarted and Retry with Cancelled. A
        /// switch on State can list only one name of each pair, because duplicate case labels do
        /// not compile.
        /// </summary>
        RunState State { get; set; }
        DateTime? StartDate { get; set; }
        DateTime? EndDate { get; set; }
        int? PatchCampaignTemplate_Idn { get; set; }
        PatchCampaignTemplate PatchCampaignTemplate { get; set; }
        PatchCampaignConfiguration PatchCampaignConfiguration { get; set; }
        string Configuration { get; set; }
        List<PatchCampaignStepTemplate> PatchSteps { get; set; }
        IEnumerable<IPatchCampaignStep> Steps { get; set; }
        int? RepairTaskGroup_Idn { get; set; }
        IPatchCampaignStep GetNextStep(IPatchCampaignStep patchCampaignStep);
    }
}
