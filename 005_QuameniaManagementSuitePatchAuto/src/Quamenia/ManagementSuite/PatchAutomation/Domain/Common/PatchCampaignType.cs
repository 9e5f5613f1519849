namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>Kind of template: Recurrent and Single pick bulletins by filter; the others use custom groups.</summary>
    public enum PatchCampaignType
    {
        Recurrent = 0,
        Single = 1,
        SoftwareUpdate = 2,
        OSInstall = 3,
        PatchCampaignSinglePatch = 4,
        PatchCampaignOSDeployment = 5
    }
}
