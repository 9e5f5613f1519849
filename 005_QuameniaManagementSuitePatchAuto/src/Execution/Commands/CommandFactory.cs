/*
 * Turns a command type plus an optional receiver into a saved patch-automation command with status
 * Unresolved. Each public method picks a factory for its kind of receiver and builds the command
 * instance from it. It then hands the instance to one shared internal routine. That routine wraps
 * the instance in a PatchAutomationCommand record, stamps its start time and status, saves it
 * through the injected command service and, on success, tells the dispatcher that data changed.
 * Any exception from the factory, the save or the dispatcher call is logged and turned into a
 * false return rather than rethrown.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Execution;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Diagnostics;
using System;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    public class CommandFactory : ICommandFactory
    {
        /// <summary>
        /// Injected command service that stores every wrapped command; it is the only state the
        /// factory keeps, and each call otherwise builds its own short-lived factory for the
        /// receiver kind.
        /// </summary>
        private IPatchAutomationCommandService _commandService;
        public CommandFactory(IPatchAutomationCommandService commandService)
        {
            _commandService = commandService;
        }        

        /// <summary>
        /// Builds a command chosen only by its type, with no receiver entity. Returns false if
        /// creation or saving throws, after logging the command type's name.
        /// </summary>
        public bool CreateNoReceiverCommand(CommandType commandType, DateTime? startTime = null)
        {
            try
            {
                var noReceiverFactory = new PatchAutomationNoReceiverCommandFactory();
                IPatchAutomationCommand instance = noReceiverFactory.CreateCommand(commandType);
                return CreatePatchAutomationCommandInternal(instance, startTime);
            }

            catch (Exception e)
            {
                PatchAutomationLog.Log.Error("Exception in CreateNoReceiverCommand method when creating " + Enum.GetName(typeof(CommandType), commandType) + "  -> " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Same flow with a patch campaign as receiver; the receiver's name and ID go into the
        /// error log so a failure can be traced to that campaign.
        /// </summary>
        public bool CreatePatchCampaignCommand(Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign receiver, CommandType commandType, DateTime? startTime = null)
        {
            try
            {
                var patchCampaignFactory = new PatchCampaignCommandFactory<Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign>();
                IPatchAutomationCommand instance = patchCampaignFactory.CreateCommand(receiver, commandType);
                return CreatePatchAutomationCommandInternal(instance, startTime);
            }

            catch (Exception e)
            {
                PatchAutomationLog.Log.Error($"Exception in {nameof(CreatePatchCampaignCommand)} method when creating {Enum.GetName(typeof(CommandType), commandType)} command for {receiver.Name} (ID:{receiver.ID}) -> {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Step-level counterpart: the step is passed to a step factory that builds the command for
        /// it.
        /// </summary>
        public bool CreatePatchCampaignStepCommand(PatchCampaignStep receiver, CommandType commandType, DateTime? startTime = null)
        {
            try
            {
                var patchCampaignStepFactory = new PatchCampaignStepCommandFactory<PatchCampaignStep>();
                IPatchAutomationCommand instance = patchCampaignStepFactory.CreateCommand(receiver, commandType);
                return CreatePatchAutomationCommandInternal(instance, startTime);
            }

            catch (Exception e)
            {
                PatchAutomationLog.Log.Error($"Exception in {nameof(CreatePatchCampaignStepCommand)} method when creating {Enum.GetName(typeof(CommandType), commandType)} command for {receiver.Name} (ID:{receiver.ID}) -> {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Vulnerability-level counterpart of the campaign and step methods.
        /// </summary>
        public bool CreatePatchCampaignStepVulnerabilityCommand(PatchCampaignStepVulnerability receiver, CommandType commandType, DateTime? startTime = null)
        {
            try
            {
                var patchCampaignStepVulnerabilityFactory = new PatchCampaignStepVulnerabilityCommandFactory<PatchCampaignStepVulnerability>();
                IPatchAutomationCommand instance = patchCampaignStepVulnerabilityFactory.CreateCommand(receiver, commandType);
                return CreatePatchAutomationCommandInternal(instance, startTime);
            }

            catch (Exception e)
            {
                PatchAutomationLog.Log.Error($"Exception in {nameof(CreatePatchCampaignCommand)} method when creating {Enum.GetName(typeof(CommandType), commandType)} command for {receiver.Name} (ID:{receiver.ID}) -> {e.Message}");
                return false;
            }
        }


        /// <summary>
        /// Template-level counterpart; a failure is logged with the template's name and ID.
        /// </summary>
        public bool CreatePatchCampaignTemplateCommand(PatchCampaignTemplate receiver, CommandType commandType, DateTime? startTime = null)
        {
            try
            {
                var patchCampaignTemplateFactory = new PatchCampaignTemplateCommandFactory<PatchCampaignTemplate>();
                IPatchAutomationCommand instance = patchCampaignTemplateFactory.CreateCommand(receiver, commandType);
                return CreatePatchAutomationCommandInternal(instance, startTime);
            }

            catch (Exception e)
            {
                PatchAutomationLog.Log.Error($"Exception in {nameof(CreatePatchCampaignTemplateCommand)} method when creating {Enum.GetName(typeof(CommandType), commandType)} command for {receiver.Name} (ID:{receiver.ID}) -> {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Shared tail of every public method. It has no try block of its own, so a throw from Save
        /// or from the dispatcher call propagates to the caller's catch and becomes false there.
        /// </summary>
        private bool CreatePatchAutomationCommandInternal(IPatchAutomationCommand commandInstance, DateTime? startTime = null)
        {           
           
                // The record's Name is the full runtime type name of the concrete command class,
                // including its namespace, not the CommandType enum value.
                var patchAutomationCommand = new PatchAutomationCommand()
                {
                    Name = commandInstance.GetType().ToString(),
                    Status = CommandStatus.Unresolved,
                };


                // A null startTime is replaced by the current local time; any other value is kept
                // as given.
                commandInstance.StartTime = startTime ?? DateTime.Now;
                patchAutomationCommand.CommandInstance = commandInstance;
                // The wrapper and the inner instance are both set to Unresolved, so the record and
                // its payload carry the same status when saved.
                commandInstance.CommandStatus = CommandStatus.Unresolved;

                // The receiver ID is read from the instance its factory built, so this routine
                // needs no separate receiver argument.
                patchAutomationCommand.ReceiverId = commandInstance.ReceiverId;

                var res =  _commandService.Save(patchAutomationCommand);
                PatchAutomationLog.Log.Info($"CreatePatchAutomationCommandInternal returned {res} for {patchAutomationCommand.Name}, ID: {patchAutomationCommand.ID}, receiver ID: {patchAutomationCommand.ReceiverId}");

                // The dispatcher is notified only after a successful save; a false result returns
                // without any notification.
                if (res)
                {
                    DispatcherController.SendCommandAction(DispatcherCommands.DATA_WAS_CHANGED);
                }

            return res;

        }
    }
}
