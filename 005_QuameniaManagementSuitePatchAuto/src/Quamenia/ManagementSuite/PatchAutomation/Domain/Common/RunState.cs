namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>
    /// State of a campaign or of one of its steps (stored as its number). A step waiting for its start
    /// is Scheduled (NotStarted); a step paused by PausePatchCampaignCommand (Cancelled) is one to Retry
    /// when the campaign is started again.
    /// </summary>
    public enum RunState
    {
        NotStarted = 0,
        Enabled = 1,
        Pending = 2,
        Scheduled = NotStarted,
        Resuming = 4,
        Created = 5,
        InProgress = 6,
        Quarantine = 7,
        Completed = 8,
        Complete = Completed,
        Failed = 9,
        Retry = Cancelled,
        Stopped = 11,
        Cancelled = 12,
        Disabled = 13
    }
}
