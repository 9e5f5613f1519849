namespace Quamenia.ManagementSuite.PatchAutomation.Common.Common
{
    /// <summary>What an alert is about: a campaign, a step, or the users of a role.</summary>
    public enum ReceiverType
    {
        Campaign = 1,
        PatchCampaignStep = 2,
        PatchStep = 2,
        Step = 2,
        Roles = 3
    }
}
