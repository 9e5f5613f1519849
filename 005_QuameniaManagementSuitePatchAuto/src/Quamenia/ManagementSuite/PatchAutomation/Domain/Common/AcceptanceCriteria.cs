namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>Whether a step's patch met its acceptance: None = it did not (failed), Passed = it did.</summary>
    public enum AcceptanceCriteria
    {
        NotDefined = 0,
        None = 1,
        Passed = 2
    }
}
