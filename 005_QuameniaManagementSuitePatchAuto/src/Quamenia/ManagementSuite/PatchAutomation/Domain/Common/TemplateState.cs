namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>State of a campaign template (stored as its number).</summary>
    public enum TemplateState
    {
        Draft = 0,
        Active = 1,
        Paused = 2,
        Invalid = 3
    }
}
