using System;
using System.Linq;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Ninject;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution
{
    /// <summary>
    /// Runs the queued commands that are due, oldest first, and records each outcome on its row. A
    /// command refused by its receiver is recorded NotExecuted with the reason it logged.
    /// </summary>
    public class PatchAutomationCommandDispatcher
    {
        private readonly IPatchAutomationCommandService _commandService;

        public PatchAutomationCommandDispatcher(IPatchAutomationCommandService commandService)
        {
            _commandService = commandService;
        }

        /// <summary>Runs every command due by the given time (now when null), including those the runs queue; returns how many ran.</summary>
        public int RunDueCommands(DateTime? until = null)
        {
            int ran = 0;
            while (true)
            {
                var due = _commandService.GetByStatus(CommandStatus.Unresolved)
                    .Where(c => (c.StartTime ?? DateTime.MinValue) <= (until ?? DateTime.Now))
                    .ToList();
                if (due.Count == 0)
                    return ran;
                foreach (var command in due)
                {
                    Run(command);
                    ran++;
                }
            }
        }

        /// <summary>
        /// The dispatcher's run: runs the due commands, then sleeps until the next queued start time, a
        /// DATA_WAS_CHANGED signal or the next processing of all active steps (queued every processPeriod),
        /// until DispatcherController is sent STOP.
        /// </summary>
        public void RunUntilStopped(TimeSpan processPeriod)
        {
            var commandFactory = Kernel.Instance.Get<ICommandFactory>();
            DispatcherController.StopRequested = false;
            DateTime nextProcessing = DateTime.Now;
            while (!DispatcherController.StopRequested)
            {
                if (DateTime.Now >= nextProcessing)
                {
                    commandFactory.CreateNoReceiverCommand(CommandType.ProcessPatchCampaignStep);
                    nextProcessing = DateTime.Now + processPeriod;
                }
                RunDueCommands();
                DateTime wakeUp = _commandService.GetByStatus(CommandStatus.Unresolved)
                    .Select(c => c.StartTime ?? DateTime.Now)
                    .Concat(new[] { nextProcessing })
                    .Min();
                TimeSpan wait = wakeUp - DateTime.Now;
                if (wait > TimeSpan.Zero)
                    DispatcherController.CommandsChanged.WaitOne(wait);
            }
        }

        private void Run(PatchAutomationCommand command)
        {
            CommandStatus status;
            string notes;
            try
            {
                var instance = command.CommandInstance;
                PatchAutomationLog.Log.Info($"Dispatcher runs {command.Name} (ID:{command.ID}) for receiver {command.ReceiverId}");
                int warnings = PatchAutomationLog.Log.WarningCount;
                status = instance.Execute();
                notes = status == CommandStatus.NotExecuted
                    ? string.Join(" ", PatchAutomationLog.Log.WarningsSince(warnings))
                    : status.ToString();
            }
            catch (Exception e)
            {
                status = CommandStatus.Error;
                notes = e.GetBaseException().Message;
                PatchAutomationLog.Log.Error($"Dispatcher: {command.Name} (ID:{command.ID}) failed: {notes}");
            }
            _commandService.UpdateCommandStatus(command.ID, status, notes);
        }
    }
}
