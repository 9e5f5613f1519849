/*
 * Gives queued commands a common shape. There is a generic base for commands on one Exportable
 * receiver, typed subclasses for templates, campaigns and steps, and a separate base for commands
 * with no receiver. Each implements IPatchAutomationCommand with GetObjectData and a serialization
 * constructor, so a command can be stored and rebuilt; the stored form holds the start time, the
 * status and, for receiver commands, the receiver id. Subclasses supply CanExecute and
 * ExecuteInternal. Execute calls them in that order and writes the outcome to CommandStatus as
 * well as returning it.
 */
using System;
using System.Runtime.Serialization;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    /// A command on one stored object (its receiver). Only the receiver's id, the start time and the
    /// status are serialized; the receiver is read again from the database when the command is made
    /// again. Execute runs the command only if CanExecute agrees, and says so when it does not.
    /// </summary>
    [Serializable]
    public abstract class PatchAutomationCommandBase<T> : IPatchAutomationCommand where T : Exportable
    {
        /// <summary>
        /// Kept apart from Receiver so the id is still known when Receiver is null, for example to
        /// name it in the warning Execute logs.
        /// </summary>
        private readonly int _receiverId;

        protected PatchAutomationCommandBase(T receiver)
        {
            Receiver = receiver;
            // A null receiver is stored as id 0. The serialization constructor reads 0 as "no
            // receiver" and skips the database load.
            _receiverId = receiver?.ID ?? 0;
        }

        protected PatchAutomationCommandBase(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            // The keys "ReceiverId", "StartTime" and "CommandStatus" must match those written by
            // GetObjectData. Renaming one on either side stops stored commands from being rebuilt.
            _receiverId = serializationInfo.GetInt32("ReceiverId");
            StartTime = (DateTime?)serializationInfo.GetValue("StartTime", typeof(DateTime?));
            CommandStatus = (CommandStatus)serializationInfo.GetInt32("CommandStatus");
            // The receiver is read when the command is rebuilt, so it reflects the stored row at
            // that moment, not at queuing time. The as cast gives null for anything that is not a
            // T, and Execute then returns NotExecuted.
            Receiver = _receiverId > 0 ? Exportable.LoadFromDB(typeof(T), _receiverId) as T : null;
        }

        public T Receiver { get; protected set; }

        /// <summary>
        /// Prefers the live receiver's ID and falls back to the stored one. For example, a command
        /// built with receiver ID 42 whose Receiver is later set to null still reports 42.
        /// </summary>
        public int ReceiverId => Receiver?.ID ?? _receiverId;

        public string ReceiverName => Receiver?.Name;

        public DateTime? StartTime { get; set; }

        public CommandStatus CommandStatus { get; set; }

        /// <summary>
        /// Virtual so subclasses can store more values. An override should call this base method so
        /// the three keys the constructor reads are still written.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ReceiverId", ReceiverId);
            info.AddValue("StartTime", StartTime, typeof(DateTime?));
            // Status is stored as its int value and cast back, so renumbering CommandStatus
            // changes the meaning of rows already queued.
            info.AddValue("CommandStatus", (int)CommandStatus);
        }

        protected abstract bool CanExecute();

        protected abstract CommandStatus ExecuteInternal();

        /// <summary>
        /// The null check comes before CanExecute, so CanExecute and ExecuteInternal overrides can
        /// use Receiver without checking it. Every path assigns CommandStatus before returning it.
        /// </summary>
        public CommandStatus Execute()
        {
            if (Receiver == null)
            {
                PatchAutomationLog.Log.Warn($"{GetType().Name} not executed: its receiver {typeof(T).Name} (ID:{_receiverId}) no longer exists");
                return CommandStatus = CommandStatus.NotExecuted;
            }
            if (!CanExecute())
            {
                PatchAutomationLog.Log.Warn($"{GetType().Name} not executed: {typeof(T).Name} {ReceiverName} (ID:{ReceiverId}) does not accept it in its present state");
                return CommandStatus = CommandStatus.NotExecuted;
            }
            return CommandStatus = ExecuteInternal();
        }
    }

    [Serializable]
    public abstract class PatchCampaignTemplateCommand : PatchAutomationCommandBase<PatchCampaignTemplate>
    {
        protected PatchCampaignTemplateCommand(PatchCampaignTemplate receiver) : base(receiver) { }

        protected PatchCampaignTemplateCommand(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public abstract class PatchCampaignCommand : PatchAutomationCommandBase<Domain.PatchCampaign.Instance.PatchCampaign>
    {
        protected PatchCampaignCommand(Domain.PatchCampaign.Instance.PatchCampaign receiver) : base(receiver) { }

        protected PatchCampaignCommand(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The same object as Receiver, under a campaign-specific name.
        /// </summary>
        public Domain.PatchCampaign.Instance.PatchCampaign PatchCampaign => Receiver;
    }

    [Serializable]
    public abstract class PatchCampaignStepCommand : PatchAutomationCommandBase<Domain.PatchCampaign.Instance.PatchCampaignStep>
    {
        protected PatchCampaignStepCommand(Domain.PatchCampaign.Instance.PatchCampaignStep receiver) : base(receiver) { }

        protected PatchCampaignStepCommand(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public IPatchCampaignStep PatchCampaignStep => Receiver;

        /// <summary>
        /// Reached through the step, so it is null whenever Receiver is null.
        /// </summary>
        public IPatchCampaign PatchCampaign => Receiver?.PatchCampaign;
    }

    /// <summary>A command with no receiver, such as the periodic processing of all active steps.</summary>
    [Serializable]
    public abstract class PatchAutomationNoReceiverCommandBase : IPatchAutomationCommand
    {
        protected PatchAutomationNoReceiverCommandBase() { }

        protected PatchAutomationNoReceiverCommandBase(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            StartTime = (DateTime?)serializationInfo.GetValue("StartTime", typeof(DateTime?));
            CommandStatus = (CommandStatus)serializationInfo.GetInt32("CommandStatus");
        }

        /// <summary>
        /// Always 0, the same value a receiver command stores for a null receiver.
        /// </summary>
        public int ReceiverId => 0;

        public string ReceiverName => null;

        public DateTime? StartTime { get; set; }

        public CommandStatus CommandStatus { get; set; }

        /// <summary>
        /// Writes no ReceiverId, and the matching constructor reads only these two keys.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("StartTime", StartTime, typeof(DateTime?));
            info.AddValue("CommandStatus", (int)CommandStatus);
        }

        protected abstract bool CanExecute();

        protected abstract CommandStatus ExecuteInternal();

        /// <summary>
        /// Has no receiver to check, so CanExecute alone decides whether ExecuteInternal runs.
        /// </summary>
        public CommandStatus Execute()
        {
            if (!CanExecute())
            {
                PatchAutomationLog.Log.Warn($"{GetType().Name} not executed");
                return CommandStatus = CommandStatus.NotExecuted;
            }
            return CommandStatus = ExecuteInternal();
        }
    }
}
