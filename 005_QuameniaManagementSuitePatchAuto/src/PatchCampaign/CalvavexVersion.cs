/*
 * Plain data holder pairing a numeric version ID with an alias.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class CalvavexVersion
    {
        public uint VersionId { get; set; }
        public string VersionAlias { get; set; }
    }
}
