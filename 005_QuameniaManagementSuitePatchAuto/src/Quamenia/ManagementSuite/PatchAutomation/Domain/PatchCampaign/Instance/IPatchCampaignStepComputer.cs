/*
 * Declares the members a step computer exposes: its own id, the step and computer it links,
 * identifying details, four patch outcome totals and whether a reboot is needed.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance
{
    public interface IPatchCampaignStepComputer
    {
        int PatchCampaignStepComputer_Idn { get; set; }
        int PatchCampaignStep_Idn { get; set; }
        int Computer_Idn { get; set; }
        string Name { get; set; }
        string IPAddress { get; set; }
        string ComputerOwner { get; set; }
        string OSName { get; set; }
        int TotalPatchesSucceeded { get; set; }
        int TotalPatchesFailed { get; set; }
        int TotalPatchesFailedDownload { get; set; }
        int TotalPatchesUnknown { get; set; }
        bool RebootNeeded { get; set; }
    }
}
