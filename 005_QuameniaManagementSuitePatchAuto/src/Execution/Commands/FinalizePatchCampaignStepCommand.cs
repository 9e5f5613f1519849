/*
 * Marks one campaign step as completed and schedules what follows it. ExecuteInternal looks up the
 * next step, saves the current step as Completed with an end time, and then asks the command
 * factory for work. A next step that has not started gets a Save command. When there is no next
 * step, the parent campaign gets a Finalize command. On success it can email the step template's
 * recipients, and it always sends end-of-execution telemetry. CanExecute gates all of this on the
 * receiver accepting the Finalize action.
 */
using System;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Ninject;
using PatchCampaignStep = Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaignStep;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
	
	[Serializable]
	public class FinalizePatchCampaignStepCommand : PatchCampaignStepCommand, IFinalizePatchCampaignStepCommand
	{
		/// <summary>
		/// Field initializers run for both constructors, including the deserialization one, so
		/// every instance resolves its services from the shared kernel when it is created.
		/// </summary>
		private readonly IPatchAutomationCommandService _patchAutomationCommandService = IoC.Kernel.Instance.Get<IPatchAutomationCommandService>();
		private readonly PatchCampaign.IPatchCampaignStepService _patchCampaignStepService = IoC.Kernel.Instance.Get<PatchCampaign.IPatchCampaignStepService>();
		private readonly PatchCampaign.IPatchCampaignService _patchCampaignService = IoC.Kernel.Instance.Get<PatchCampaign.IPatchCampaignService>();
		private readonly ICommandFactory _commandFactory = IoC.Kernel.Instance.Get<ICommandFactory>();
		private readonly Common.PatchAutomationTelemetry.PatchAutomationTelemetry _telemetry = new Common.PatchAutomationTelemetry.PatchAutomationTelemetry();
		public FinalizePatchCampaignStepCommand(PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaignStep patchCampaignStep) : base(patchCampaignStep)
		{
		}
		protected FinalizePatchCampaignStepCommand(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}

		/// <summary>
		/// Returns false and logs a warning when the receiver's current state does not allow
		/// Finalize; otherwise returns true.
		/// </summary>
		protected override bool CanExecute()
		{
			if (!Receiver.VerifyState(CommandAction.Finalize))
			{
				PatchAutomationLog.Log.Warn(string.Format("{0} Command cannot run, receiver in invalid state:{1} - Receiver State:{2} - Command Action:{3}",
					  typeof(FinalizePatchCampaignStepCommand).Name, ReceiverName, Receiver.State, CommandAction.Finalize));
				return false;
			}
			return true;
		}

		protected override PatchAutomation.Common.Execution.CommandStatus ExecuteInternal()
		{
			// The next step is fetched before SaveStep changes this step's state and end date.
			var nextStep = PatchCampaignStep.PatchCampaign.GetNextStep(PatchCampaignStep);
					
			// If persisting fails, no follow-up command is created, no mail or telemetry is sent,
			// and the command reports Failed.
			if (!SaveStep())
			{
				PatchAutomationLog.Log.Error(string.Format("{0} Save step failed for PatchCampaignStep {1} (ID:{2})",
					typeof(FinalizePatchCampaignStepCommand).Name, ReceiverName, ReceiverId));
				return CommandStatus.Failed;
			}
			
			// A next step in any other state, such as Retry or Failed, gets no new command, and
			// execution continues to notification as a success.
			if (nextStep != null && nextStep.State == RunState.NotStarted)
			{
				// The factory's boolean decides the outcome. A false result returns Failed even
				// though this step was already saved as Completed.
				if (_commandFactory.CreatePatchCampaignStepCommand(nextStep as PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaignStep, Common.Common.CommandType.Save))
				{
					PatchAutomationLog.Log.Error(string.Format("{0} Successfully created save command instance for NextStep {1} (ID:{2})",
						typeof(FinalizePatchCampaignStepCommand).Name, ReceiverName, ReceiverId));
				}
				else
				{
					PatchAutomationLog.Log.Error(string.Format("{0} Failed to create save command instance for NextStep {1} (ID:{2})",
						typeof(FinalizePatchCampaignStepCommand).Name, ReceiverName, ReceiverId));
					return CommandStatus.Failed;
				}
			}

			// Only the last step, the one with no successor, triggers finalization of the whole
			// campaign.
			if (nextStep == null)
			{
				PatchAutomationLog.Log.Info(string.Format("{0} No next step available for PatchCampaignStep {1} (ID:{2})",
						typeof(FinalizePatchCampaignStepCommand).Name, ReceiverName, ReceiverId));
				
				if (!CreateFinalizeCampaignCommand())
				{
					PatchAutomationLog.Log.Error(string.Format("{0} Failed to create FinalizePatchCampaignStepCommand for PatchCampaignStep {1} (ID:{2})",
						typeof(FinalizePatchCampaignStepCommand).Name, ReceiverName, ReceiverId));
					return CommandStatus.Failed;
				}
			}
			

			PatchAutomationLog.Log.Info(string.Format("{0} Command successfully created for PatchCampaignStep {1} (ID:{2})",
				typeof(FinalizePatchCampaignStepCommand).Name, ReceiverName, ReceiverId));
			
			
			//Sends mail if email notification is enabled
			string url = Environment.NewLine;
			PatchAutomation.Domain.PatchCampaign.Template.PatchCampaignStepTemplate pcst = PatchCampaignStep.PatchCampaignStepTemplate;
			// Mail is sent only when the step's template enables it. A failed send is logged and
			// does not change the Completed result.
			if (pcst.EmailNotification)
			{
				string subject = string.Format(Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation.Notification_Subject,
							this.PatchCampaign.Name + "/" + PatchCampaignStep.Name,
							Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation.Notification_Completed);
				string message = string.Format(Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation.Notification_MessageHeader +
							Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation.Notification_CompletedMessage +
							Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation.Notification_MessageSignature, url, PatchCampaignStep.Name);

				Services.Notifications.NotificationService nfs = new Services.Notifications.NotificationService();
				if (!nfs.SendEmail(pcst.EmailRecipients, subject, message, false))
				{
					PatchAutomationLog.Log.Info(string.Format("{0} Mail not sent for recipients {1} {2} (ID:{3})", typeof(FinalizePatchCampaignStepCommand).Name,
					pcst.EmailRecipients, ReceiverName, ReceiverId));
				}

			}

			// Reached on every successful path, whether a next step was scheduled, the campaign
			// was finalized, or neither applied.
			_telemetry.SendTelemetryData(Telemetry.Telemetry.Component.PatchCampaign,
						Telemetry.Telemetry.Functionality.CampaignExecution,
						Telemetry.Telemetry.FunctionalityAction.End,
						_patchCampaignService.GetAllCampaignsInfo());
			return CommandStatus.Completed;
		}

		/// <summary>
		/// The state and local end time are set on the in-memory step before saving, so they stay
		/// on the object even when Save returns false.
		/// </summary>
		private bool SaveStep()
		{
			PatchCampaignStep.State = RunState.Completed;
			PatchCampaignStep.EndDate = DateTime.Now;
			return _patchCampaignStepService.Save(PatchCampaignStep as PatchCampaignStep);
		}

		/// <summary>
		/// Passes the step's parent campaign with CommandType.Finalize and returns the factory's
		/// success flag.
		/// </summary>
		private bool CreateFinalizeCampaignCommand()
		{
			return _commandFactory.CreatePatchCampaignCommand(PatchCampaignStep.PatchCampaign as PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign, Common.Common.CommandType.Finalize);
		}
	}
}
