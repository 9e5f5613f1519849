namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>Campaign states as the template checks see them; DEPLOYING is a running (Enabled) campaign.</summary>
    public enum PatchCampaignState
    {
        DEPLOYING = RunState.Enabled
    }
}
