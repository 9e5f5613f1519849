/*
 * Finalizes a patch campaign as a queued, serializable command. CanExecute asks
 * PatchCampaignExtensions.VerifyState whether the campaign's state allows the Finalize action.
 * Only when it does will the base Execute call ExecuteInternal, which changes step and campaign
 * states, saves the campaign and raises an alert. Both services are resolved from the Ninject
 * kernel by field initializers. These run for the public constructor and for the deserialization
 * constructor alike, so the kernel must be set up before any instance is built or rebuilt.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using Ninject;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    /// Ends a campaign: steps that never ran are Disabled, the campaign is Completed with its end date,
    /// and a CampaignStatus alert is added. Refused while a step runs or waits.
    /// </summary>
    [Serializable]
    public class FinalizePatchCampaignCommand : PatchCampaignCommand, IFinalizePatchCampaignCommand
    {
        private readonly IPatchCampaignService _patchCampaignService = Kernel.Instance.Get<IPatchCampaignService>();
        private readonly IAlertService _alertService = Kernel.Instance.Get<IAlertService>();

        public FinalizePatchCampaignCommand(Domain.PatchCampaign.Instance.PatchCampaign patchCampaign) : base(patchCampaign)
        {
        }

        protected FinalizePatchCampaignCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        /// <summary>
        /// The base Execute also logs its own warning on refusal. The dispatcher joins every
        /// warning logged during a NotExecuted run into the command's notes, so both messages end
        /// up on the stored row.
        /// </summary>
        protected override bool CanExecute()
        {
            if (!PatchCampaignExtensions.VerifyState(Receiver, CommandAction.Finalize))
            {
                PatchAutomationLog.Log.Warn($"{nameof(FinalizePatchCampaignCommand)} Campaign {ReceiverName} (ID:{ReceiverId}) - Receiver State:{Receiver.State} - Command Action:{CommandAction.Finalize}");
                return false;
            }
            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {
            // Only NotStarted and Pending steps are switched to Disabled. Steps in any other state
            // keep it.
            foreach (var step in Receiver.Steps.Where(s => s.State == RunState.NotStarted || s.State == RunState.Pending))
                step.State = RunState.Disabled;
            Receiver.State = RunState.Completed;
            // The end date is local time from DateTime.Now, not UTC.
            Receiver.EndDate = DateTime.Now;
            // The state changes above exist only in memory until this save. If the save fails, the
            // command returns Failed and adds no alert, while the in-memory Receiver keeps the new
            // states.
            if (!_patchCampaignService.Save(Receiver))
            {
                PatchAutomationLog.Log.Error($"{nameof(FinalizePatchCampaignCommand)} could not save PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.Failed;
            }
            // The alert is raised only after a successful save, so a failed save never announces a
            // completed campaign.
            _alertService.AddAlert(AlertType.CampaignStatus, ReceiverType.Campaign, ReceiverId);
            PatchAutomationLog.Log.Info($"{nameof(FinalizePatchCampaignCommand)} PatchCampaign {ReceiverName} (ID:{ReceiverId}) completed");
            return CommandStatus.Completed;
        }
    }
}
