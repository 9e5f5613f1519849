/*
 * Carries out approval of a step. It checks that the step's state allows Approve, records a step
 * status alert, then queues a Finalize command for the same step through the command factory. The
 * outcome depends only on queueing: the alert is written first and stays even when queueing fails.
 */
using System;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Ninject;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    /// A validated step was approved (automatically, or confirmed by a user): its vulnerabilities have
    /// been copied to the next step, so the step is finalized.
    /// </summary>
    [Serializable]
    public class ApprovePatchCampaignStepCommand : PatchCampaignStepCommand, IApprovePatchCampaignStepCommand
    {
        /// <summary>
        /// Field initializers run in both constructors, including the serialization one, so a
        /// deserialized command also gets its services from the kernel.
        /// </summary>
        private readonly IAlertService _alertService = Kernel.Instance.Get<IAlertService>();
        private readonly ICommandFactory _commandFactory = Kernel.Instance.Get<ICommandFactory>();

        public ApprovePatchCampaignStepCommand(Domain.PatchCampaign.Instance.PatchCampaignStep patchCampaignStep) : base(patchCampaignStep)
        {
        }

        protected ApprovePatchCampaignStepCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        protected override bool CanExecute()
        {
            // A refused command is logged as a warning with the step's current state and does not
            // run.
            if (!Receiver.VerifyState(CommandAction.Approve))
            {
                PatchAutomationLog.Log.Warn($"{nameof(ApprovePatchCampaignStepCommand)} Step {ReceiverName} (ID:{ReceiverId}) - Receiver State:{Receiver.State} - Command Action:{CommandAction.Approve}");
                return false;
            }
            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {
            // The alert result is not checked, so a failed alert does not stop finalizing.
            _alertService.AddAlert(AlertType.StepStatus, ReceiverType.PatchCampaignStep, ReceiverId);
            if (!_commandFactory.CreatePatchCampaignStepCommand(Receiver, CommandType.Finalize))
            {
                PatchAutomationLog.Log.Error($"{nameof(ApprovePatchCampaignStepCommand)} could not queue the finalize command for step {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.Failed;
            }
            return CommandStatus.Success;
        }
    }
}
