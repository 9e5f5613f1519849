namespace Quamenia.ManagementSuite.PatchAutomation.Common.Common
{
    /// <summary>Where one computer stands with one patch of a step.</summary>
    public enum AffectedComputersStatus
    {
        ActionNeeded = 0,
        RebootNeeded = 1,
        Completed = 2
    }
}
