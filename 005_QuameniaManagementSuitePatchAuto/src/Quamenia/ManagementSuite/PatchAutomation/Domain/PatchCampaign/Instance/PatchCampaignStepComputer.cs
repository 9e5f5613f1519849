/*
 * Maps one step computer: the step and computer it links, details shown for the computer, its
 * patch totals and whether it needs a reboot.
 */
using CyviVia.ManagementSuite.Data;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance
{
    /// <summary>A computer a step deploys to, with its patch totals (table PatchCampaignStepComputer).</summary>
    public class PatchCampaignStepComputer : Exportable, IPatchCampaignStepComputer
    {
        /// <summary>
        /// Has no EColumn attribute and only aliases the inherited ID, so setting it changes ID.
        /// </summary>
        public int PatchCampaignStepComputer_Idn { get => ID; set => ID = value; }
        [EColumn] public int PatchCampaignStep_Idn { get; set; }
        [EColumn] public int Computer_Idn { get; set; }
        [EColumn] public string IPAddress { get; set; }
        [EColumn] public string ComputerOwner { get; set; }
        [EColumn] public string OSName { get; set; }
        [EColumn] public int TotalPatchesSucceeded { get; set; }
        [EColumn] public int TotalPatchesFailed { get; set; }
        [EColumn] public int TotalPatchesFailedDownload { get; set; }
        [EColumn] public int TotalPatchesUnknown { get; set; }
        [EColumn] public bool RebootNeeded { get; set; }
    }
}
