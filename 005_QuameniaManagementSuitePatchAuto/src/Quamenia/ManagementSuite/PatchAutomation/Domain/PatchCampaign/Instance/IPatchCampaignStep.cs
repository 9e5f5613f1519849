/*
 * One step of a running campaign. It links to its campaign both by the non-nullable
 * PatchCampaign_Idn and as an object, and to its targets both by the nullable Targets_Idn and as
 * ETargets.
 */
using System;
using System.Collections.Generic;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance
{
    public interface IPatchCampaignStep
    {
        int ID { get; set; }
        string Name { get; set; }
        string Identifier { get; set; }
        int RunOrder { get; set; }
        /// <summary>
        /// Completed and Complete share one RunState value, and so do Cancelled and Retry.
        /// State.ToString() may therefore print either name of a pair, so compare State by value,
        /// not by its text.
        /// </summary>
        RunState State { get; set; }
        DateTime? StartDate { get; set; }
        DateTime? EndDate { get; set; }
        int PatchCampaign_Idn { get; set; }
        IPatchCampaign PatchCampaign { get; set; }
        PatchCampaignStepTemplate PatchCampaignStepTemplate { get; set; }
        ETargets Targets { get; set; }
        int? Targets_Idn { get; set; }
        List<PatchCampaignStepComputer> Computers { get; set; }
        /// <summary>
        /// TaskId is nullable, so a step can have no task id.
        /// </summary>
        int? TaskId { get; set; }
        int SuccessfulDevices { get; set; }
        int DeploymentSuccessRate { get; set; }
    }
}
