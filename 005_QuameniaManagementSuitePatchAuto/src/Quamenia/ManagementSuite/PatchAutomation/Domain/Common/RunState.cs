namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>State of a campaign or of one of its steps (stored as its number).</summary>
    public enum RunState
    {
        NotStarted = 0,
        Enabled = 1,
        Pending = 2,
        Scheduled = 3,
        Resuming = 4,
        Created = 5,
        InProgress = 6,
        Quarantine = 7,
        Completed = 8,
        Complete = Completed,
        Failed = 9,
        Retry = 10,
        Stopped = 11,
        Cancelled = 12,
        Disabled = 13
    }
}
