/*
 * Declares storage contracts for queued commands and tasks. The dispatcher reads pending rows with
 * GetByStatus(Unresolved) and records each outcome with UpdateCommandStatus. The
 * SaveCommandInstance methods queue a command of type TCommand, with an optional start date and
 * constructor arguments.
 */
using System;
using System.Collections.Generic;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Execution;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution
{
    public interface IPatchAutomationCommandService
    {
        bool Save(PatchAutomationCommand command);
        PatchAutomationCommand GetById(int id);
        IEnumerable<PatchAutomationCommand> GetByStatus(CommandStatus commandStatus);
        IEnumerable<PatchAutomationCommand> GetByCriteria(string criteria, bool usePagination, params object[] values);
        bool SaveCommandInstance<TCommand, T>(T instance, DateTime? startDate = null, params object[] constructorParameters)
            where TCommand : IPatchAutomationCommand where T : Exportable;
        /// <summary>
        /// Same inputs as SaveCommandInstance, but it also returns a PatchAutomationCommand through
        /// its out parameter.
        /// </summary>
        bool TrySaveCommandInstance<TCommand, T>(T instance, out PatchAutomationCommand command, DateTime? startDate = null, params object[] constructorParameters)
            where TCommand : IPatchAutomationCommand where T : Exportable;
        bool SaveCommandInstanceNoReceiver<TCommand>(DateTime? startDate = null, params object[] constructorParameters)
            where TCommand : IPatchAutomationCommand;
        /// <summary>
        /// The dispatcher passes as notes the logged warnings for NotExecuted, the status name for
        /// other results, or the base exception's message for Error.
        /// </summary>
        void UpdateCommandStatus(int commandId, CommandStatus commandStatus, string notes);
    }

    public interface ITaskService
    {
        bool Save(ETask task);
        ETask GetDefaultTaskTemplate();
    }
}
