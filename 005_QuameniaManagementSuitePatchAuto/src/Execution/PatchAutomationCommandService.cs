/*
 * Stores and queries patch-automation commands on top of a shared base service bound to a command
 * repository. The generic save methods build a command instance by reflection from a type
 * argument, the receiver entity and any extra constructor arguments. They wrap it in a
 * PatchAutomationCommand record with status Unresolved and a start time, save it, and signal the
 * dispatcher on success. The Try variants return the saved record through an out parameter that is
 * null whenever the save failed or threw. The plain variants discard that record and return only
 * the bool.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;
using CyviVia.ManagementSuite.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution
{
    public class PatchAutomationCommandService : ServiceBase<PatchAutomationCommand>, IPatchAutomationCommandService
    {
        public PatchAutomationCommandService() : base(new PatchAutomationCommandRepository())
        {

        }

        public IEnumerable<PatchAutomationCommand> GetByStatus(CommandStatus commandStatus)
        {
            return GetByCriteria($" e.{nameof(PatchAutomationCommand.Status)} = @1 order by {nameof(PatchAutomationCommand.LastSavedDate)} asc", true, (int)commandStatus);            
        }

        /// <summary>
        /// Wrapper for callers that need only success or failure, not the saved record.
        /// </summary>
        public bool SaveCommandInstance<TCommand, T>(T instance, DateTime? startDate = null, params object[] constructorParameters) 
            where TCommand : IPatchAutomationCommand
            where T : Exportable
        {
            PatchAutomationCommand pac;
            return TrySaveCommandInstance<TCommand, T>(instance, out pac, startDate, constructorParameters);
        }

        /// <summary>
        /// TCommand needs a public constructor whose parameters match the receiver followed by
        /// constructorParameters, in that order; otherwise CreateInstance throws and the method
        /// returns false.
        /// </summary>
        public bool TrySaveCommandInstance<TCommand, T>(T instance, out PatchAutomationCommand command, DateTime? startDate = null, params object[] constructorParameters) 
            where TCommand : IPatchAutomationCommand
            where T : Exportable
        {
            bool result = false;
            command = null;
            try
            {
                command = new PatchAutomationCommand()
                {
                    Name = typeof(TCommand).ToString(),
                    Status = CommandStatus.Unresolved,
                };

                // Because constructorParameters is a params array, leaving it out gives an empty
                // array, not null, so the second branch runs with just the receiver. A call with
                // one extra value 5 builds the argument list {instance, 5}. Only an explicit null
                // takes the first branch.
                var commandInstance = constructorParameters == null ?
                    (IPatchAutomationCommand)Activator.CreateInstance(typeof(TCommand), instance) :
                    (IPatchAutomationCommand)Activator.CreateInstance(typeof(TCommand), new object[] { instance }.Concat(constructorParameters).ToArray());

                // A null startDate falls back to the current local time.
                commandInstance.StartTime = startDate ?? DateTime.Now;
                command.CommandInstance = commandInstance;
                commandInstance.CommandStatus = CommandStatus.Unresolved;

                command.ReceiverId = commandInstance.ReceiverId;

                result = Save(command);
                PatchAutomationLog.Log.Debug($"{typeof(TCommand).Name} create command return value {result} for {instance.Name} (ID:{instance.ID})");
                
                if (result)
                {
                    DispatcherController.SendCommandAction(DispatcherCommands.DATA_WAS_CHANGED);
                }
            }
            catch (Exception e)
            {
                PatchAutomationLog.Log.Error($"Exception in {nameof(TrySaveCommandInstance)} method when creating {typeof(TCommand).Name} command for {instance.Name} (ID:{instance.ID}) -> {e.Message}");
                result = false;                
            }
            finally
            {
                // Clears the out value on every failure, including a throw after the record was
                // created, so a non-null command always means a saved one.
                if(!result)
                {
                    command = null;
                }
            }

            return result;
        }


        /// <summary>
        /// Receiver-less counterpart of SaveCommandInstance, likewise discarding the saved record.
        /// </summary>
        public bool SaveCommandInstanceNoReceiver<TCommand>(DateTime? startDate = null, params object[] constructorParameters)
            where TCommand : IPatchAutomationCommand
        {
            PatchAutomationCommand pac;
            return TrySaveCommandInstanceNoReceiver<TCommand>(out pac, startDate, constructorParameters);
        }

        private bool TrySaveCommandInstanceNoReceiver<TCommand>(out PatchAutomationCommand command, DateTime? startDate = null, params object[] constructorParameters)
            where TCommand : IPatchAutomationCommand
        {
            bool result = false;
            command = null;
            try
            {
                command = new PatchAutomationCommand()
                {
                    Name = typeof(TCommand).ToString(),
                    Status = CommandStatus.Unresolved,
                };

                // With no receiver, an omitted argument list is an empty array, and CreateInstance
                // then uses TCommand's parameterless constructor.
                var commandInstance = constructorParameters == null ? 
                    (IPatchAutomationCommand)Activator.CreateInstance(typeof(TCommand)):
                    (IPatchAutomationCommand)Activator.CreateInstance(typeof(TCommand), constructorParameters);

                commandInstance.StartTime = startDate ?? DateTime.Now;
                command.CommandInstance = commandInstance;
                commandInstance.CommandStatus = CommandStatus.Unresolved;

                command.ReceiverId = commandInstance.ReceiverId;

                result = Save(command);
                PatchAutomationLog.Log.Debug($"{typeof(TCommand).Name} create command return value {result}");

                if (result)
                {
                    DispatcherController.SendCommandAction(DispatcherCommands.DATA_WAS_CHANGED);
                }
            }
            catch (Exception e)
            {
                PatchAutomationLog.Log.Error("Exception in TrySaveCommandInstance method when creating " + typeof(TCommand).Name + " command  " + e.Message);
                result = false;
            }
            finally
            {
                if (!result)
                {
                    command = null;
                }
            }

            return result;
        }

        

        /// <summary>
        /// Passes the change straight to a static repository method; unlike the save paths, it
        /// sends no dispatcher notification.
        /// </summary>
        public void UpdateCommandStatus(int commandId, CommandStatus commandStatus, string notes)
        {
            PatchAutomationCommandRepository.UpdateCommandStatus(commandId, commandStatus, notes);
        }
    }
}
