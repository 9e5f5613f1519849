namespace Quamenia.ManagementSuite.PatchAutomation.Common.Execution
{
    /// <summary>
    /// Outcome of a queued command, as the command itself words it; Unresolved while it waits to
    /// run. Success to OperationComplete mean it ran to its end, Error to OperationFailed that it
    /// failed, NotExecuted that its receiver refused it.
    /// </summary>
    public enum CommandStatus
    {
        Unresolved = 0,
        Success = 1,
        Successful = 2,
        Completed = 3,
        Finished = 4,
        OperationComplete = 5,
        Error = 6,
        Failed = 7,
        CommandFailed = 8,
        OperationFailed = 9,
        NotExecuted = 10,
        Rescheduled = 11
    }
}
