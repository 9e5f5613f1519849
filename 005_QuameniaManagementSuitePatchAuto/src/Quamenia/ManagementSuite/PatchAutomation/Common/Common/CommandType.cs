/*
 * Kinds of request a specialized command factory builds for a receiver. The members have no
 * explicit values, so Create is 0 and ProcessPatchCampaignStep is 17, and inserting a member
 * renumbers every member after it.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Common.Common
{
    public enum CommandType
    {
        Create,
        Edit,
        Delete,
        Pause,
        Resume,
        CreatePatchCampaign,
        CreateNextPatchCampaign,
        EvaluatePatchCampaign,
        ExecuteStep,
        StartPatchCampaign,
        PausePatchCampaign,
        Finalize,
        Save,
        ValidatePatchCampaignStep,
        Approve,
        ApproveStep,
        ApprovePatchCampaignStep,
        ProcessPatchCampaignStep
    }
}
