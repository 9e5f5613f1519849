/*
 * Pauses a campaign by moving its earliest scheduled step into the run state the command carries,
 * which is Cancelled unless the caller passes another value. CanExecute runs first. It needs a
 * loaded campaign and checks that the campaign's current state allows the matching Cancel or Stop
 * action. ExecuteInternal then changes the step, saves the campaign through the patch campaign
 * service and raises a campaign-status alert only if the save succeeds. RunState is written into
 * the serialized form so that a deserialized command applies the same target state.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
    using Quamenia.ManagementSuite.PatchAutomation.Common;
    using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
    using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
    using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
    using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
    using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
    using Ninject;
    using Domain.PatchCampaign.Instance;

    [Serializable]
    public class PausePatchCampaignCommand : PatchCampaignCommand, IPausePatchCampaignCommand
    {
        public RunState RunState { get; set; }

        /// <summary>
        /// These services come from the container in every constructor, including the
        /// deserialization one, because GetObjectData does not write them.
        /// </summary>
        private readonly IPatchCampaignService _patchCampaignService = Kernel.Instance.Get<IPatchCampaignService>();
        private readonly IAlertService _alertService = Kernel.Instance.Get<IAlertService>();

        public PausePatchCampaignCommand(PatchCampaign patchCampaign, RunState runState = RunState.Cancelled)
            : base(patchCampaign)
        {
            RunState = runState;
        }

        protected PausePatchCampaignCommand(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // Reads back the value stored under the same key that GetObjectData writes, so the two
            // key strings must match.
            RunState = (RunState)serializationInfo.GetValue("RunState", typeof(RunState));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("RunState", RunState);
        }

        protected override bool CanExecute()
        {
            if (PatchCampaign == null)
            {
                PatchAutomationLog.Log.Warn($"{nameof(PausePatchCampaignCommand)} couldn't get the PatchCampaign instance");
                return false;
            }

            // Only Cancelled maps to the Cancel action, and every other target state is checked as
            // Stop. For example, passing RunState.Cancelled checks Cancel, while any other value
            // checks Stop.
            var commandAction = RunState == RunState.Cancelled ? CommandAction.Cancel : CommandAction.Stop;

            if (!PatchCampaignExtensions.VerifyState(Receiver, commandAction))
            {
                PatchAutomationLog.Log.Warn($"{nameof(PausePatchCampaignCommand)} Campaign {ReceiverName} (ID:{ReceiverId}) - Receiver State:{Receiver.State} - Command Action:{commandAction}");
                return false;
            }

            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {
            // Only steps still in Scheduled are candidates, and the one with the lowest RunOrder
            // wins. With scheduled steps of RunOrder 3 and 1, the step with 1 is paused.
            var patchCampaignStep = PatchCampaign.Steps
                .Where(s => s.State == RunState.Scheduled)
                .OrderBy(s => s.RunOrder)
                .FirstOrDefault();

            if (patchCampaignStep == null)
            {
                PatchAutomationLog.Log.Warn($"{nameof(PausePatchCampaignCommand)} couldn't get a scheduled step for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.Failed;
            }

            // The state is changed in memory first, and the save below persists it as part of the
            // whole campaign.
            patchCampaignStep.State = RunState;

            // A failed save returns NotExecuted without raising the alert.
            if (!_patchCampaignService.Save(Receiver))
            {
                PatchAutomationLog.Log.Error($"{nameof(PausePatchCampaignCommand)} save campaign return value false (if empty, then saving command was not successfully done) for {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.NotExecuted;
            }

            _alertService.AddAlert(AlertType.CampaignStatus, ReceiverType.Campaign, ReceiverId);
            return CommandStatus.Success;
        }
    }
}
