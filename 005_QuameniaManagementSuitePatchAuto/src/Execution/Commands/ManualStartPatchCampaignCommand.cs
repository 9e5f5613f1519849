/*
 * Starts a rollout on a manual request, building on the shared start command. CanExecute refuses
 * unless the receiver accepts a Start action. ExecuteInternal then marks the current step as
 * Resuming and saves the rollout, and returns Failed if either save fails. Otherwise it runs the
 * base start logic for a step that never ran, or returns Rescheduled.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using System;
using System.Runtime.Serialization;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    [Serializable]
    public class ManualStartPatchCampaignCommand : StartPatchCampaignCommand
    {
        public ManualStartPatchCampaignCommand(Domain.PatchCampaign.Instance.PatchCampaign patchCampaign)
            : base(patchCampaign)
        { }

        protected ManualStartPatchCampaignCommand(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }

        protected override bool CanExecute()
        {
            // A refusal only logs a warning; nothing is saved.
            if (!this.Receiver.VerifyState(CommandAction.Start))
            {
                PatchAutomationLog.Log.Warn(string.Format("{0} PatchCampaign {1} (ID:{2}) is in status {3} - start campaign can't continue - Receiver State:{4} - Command Action: {5}",
                            typeof(StartPatchCampaignCommand).Name,
                            ReceiverName,
                            ReceiverId,
                            Receiver.State,
                            Receiver.State,
                            CommandAction.Start));

                // if the campaign is already started, can't start it again
                return false;
            }
            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {
            var step = GetStep();
            if (step == null)
                return CommandStatus.Failed;

            // This is read before the step is saved as Resuming, so it reflects the step as found.
            // A null step gives false, since null never equals Created.
            var isFresh = step?.CalculateRunState() == RunState.Created;

            // An existing start date is kept; only a step without one gets the current local time.
            if (!SaveStep(RunState.Resuming, step, step?.StartDate ?? DateTime.Now))
            {
                PatchAutomationLog.Log.Error(string.Format("{0} PatchCampaignStep {1} - can't be saved",
                            typeof(ManualStartPatchCampaignCommand).Name,
                            step?.ID));
                return CommandStatus.Failed;
            }

            // This runs only after the step save succeeded.
            if (!SaveCampaign())
            {
                PatchAutomationLog.Log.Error(string.Format("{0} PatchCampaign {1} - can't be saved",
                            typeof(ManualStartPatchCampaignCommand).Name,
                            this.PatchCampaign.ID));
                return CommandStatus.Failed;
            }

            // A step that already ran, or a missing step, skips the start logic.
            if (!isFresh)
            {
                return CommandStatus.Rescheduled;
            }

            return ExecuteStartLogic(step);
        }
    }
}
