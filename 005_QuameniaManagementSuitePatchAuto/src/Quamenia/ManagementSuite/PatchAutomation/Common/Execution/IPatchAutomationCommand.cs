using System;
using System.Runtime.Serialization;

namespace Quamenia.ManagementSuite.PatchAutomation.Common.Execution
{
    /// <summary>A command queued in the database and run by the dispatcher at or after StartTime.</summary>
    public interface IPatchAutomationCommand : ISerializable
    {
        DateTime? StartTime { get; set; }
        CommandStatus CommandStatus { get; set; }
        int ReceiverId { get; }
        string ReceiverName { get; }
        CommandStatus Execute();
    }
}
