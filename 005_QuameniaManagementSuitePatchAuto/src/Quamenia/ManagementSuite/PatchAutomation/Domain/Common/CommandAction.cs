namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>What a command wants to do to its receiver; checked against the receiver's state.</summary>
    public enum CommandAction
    {
        Create,
        Edit,
        Delete,
        Start,
        Stop,
        Cancel,
        Pause,
        Resume,
        Confirm,
        Approve,
        Finalize,
        PatchCampaignStart,
        PausePatchCampaignTemplate,
        ResumePatchCampaignTemplate,
        Compile,
        Activate,
        Discard,
        Archive
    }
}
