/*
 * Confirms a campaign step, but only when the receiver's state allows the Confirm action. The
 * step's approved vulnerabilities are copied as new records into the campaign's next step,
 * skipping any Vul_ID that step already holds. Then the ToBeConfirmed alerts of the step and of
 * its campaign are deleted, and an Approve command for the same step is requested from the command
 * factory. A failed copy stops the run before any alert is touched. A failed Approve request
 * returns Failed with the alerts already deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Alert;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
	/// <summary>
	/// Command to execute the action 'Confirm' on a Campaign Step.
	/// Moves all the approved vulnerabilities from this Campaign Step to the Next Campaign Step and creates the next command to Approve.
	/// - CREATED > CONFIRM > APPROVE
	/// </summary>
	[Serializable]
	public class ConfirmPatchCampaignStepCommand : PatchCampaignStepCommand, IConfirmPatchCampaignStepCommand
	{
		#region Fields

		/// <summary>
		/// These services are resolved from the Ninject kernel whenever an instance is built, the
		/// serialization constructor included, because field initializers run before either base
		/// call.
		/// </summary>
		private readonly IPatchAutomationCommandService _patchAutomationCommandService = IoC.Kernel.Instance.Get<IPatchAutomationCommandService>();
		private readonly IPatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService = IoC.Kernel.Instance.Get<IPatchCampaignStepVulnerabilityService>();
		private readonly IAlertService _alertService = IoC.Kernel.Instance.Get<IAlertService>();
		private readonly ICommandFactory _commandFactory = IoC.Kernel.Instance.Get<ICommandFactory>();

		#endregion
		#region Constructors
		public ConfirmPatchCampaignStepCommand(PatchCampaignStep patchCampaignStep) : base(patchCampaignStep)
		{
		}

		protected ConfirmPatchCampaignStepCommand(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}
		#endregion
		#region Methods

		/// <summary>
		/// The state check is the only gate: a false result logs a warning naming the receiver and
		/// its current state, and stops execution.
		/// </summary>
		protected override bool CanExecute()
		{
			// The receiver is in the wrong state to execute the command.
			if (!PatchCampaignStepExtensions.VerifyState(Receiver, CommandAction.Confirm))
			{
				PatchAutomationLog.Log.Warn($"{nameof(ConfirmPatchCampaignStepCommand)} Command cannot run, receiver in invalid state: {ReceiverName} (ID:{ReceiverId}) - Receiver State:{Receiver.State} - Command Action:{CommandAction.Confirm}");
				return false;
			}
            return true;
		}

		protected override CommandStatus ExecuteInternal()
		{
			// A null next step skips the copy, so the last step in a campaign still clears its
			// alerts and queues Approve.
			IPatchCampaignStep nextStep = PatchCampaignStep.PatchCampaign.GetNextStep(PatchCampaignStep);
            if (nextStep != null)
            {
				if (!MoveVulnerabilitiesToNextStep(nextStep.ID))
				{
					PatchAutomationLog.Log.Error($"{nameof(ConfirmPatchCampaignStepCommand)} could not move vulnerabilities {ReceiverName} (ID:{ReceiverId})");
					return CommandStatus.Failed;
				}
			}
			// Alerts are cleared only after the copy succeeded or was skipped.
			ClearToBeConfirmedAlerts();
			if (!CreateCommand()) return CommandStatus.Failed;
			return CommandStatus.Successful;
		}
		
		/// <summary>
		/// Removes all ToBeConfirmedAlert from the PatchCampaignStep and it's PatchCampaign 
		/// </summary>
		private void ClearToBeConfirmedAlerts()
		{
			// There are two passes: alerts tied to this step by ReceiverId, then alerts tied to
			// its campaign by PatchCampaign_Idn. Only the ToBeConfirmed type is deleted in each
			// pass; other alert types stay.
			IEnumerable<Alert> alerts = _alertService.GetAlertsForCampaignStep(ReceiverId);
			foreach(Alert alert in alerts)
			{
				if(alert.AlertType == AlertType.ToBeConfirmed) _alertService.Delete(alert);
            }

			alerts = _alertService.GetAlertsForPatchCampaign(Receiver.PatchCampaign_Idn);
			foreach (Alert alert in alerts)
			{
				if (alert.AlertType == AlertType.ToBeConfirmed) _alertService.Delete(alert);
			}
		}

		/// <summary>
		/// Approve is requested for this same step, not the next one. The factory's boolean is what
		/// ExecuteInternal turns into Failed or Successful.
		/// </summary>
		private bool CreateCommand() => _commandFactory.CreatePatchCampaignStepCommand(PatchCampaignStep as PatchCampaignStep, CommandType.Approve);

		private bool MoveVulnerabilitiesToNextStep(int nextStepId)
		{
			// Only approved entries of this step are candidates, while the next step's list is
			// used only to find Vul_IDs it already has.
			List<PatchCampaignStepVulnerability> currentVulnerabilities = _patchCampaignStepVulnerabilityService.GetApprovedByStepId(ReceiverId).ToList();
			List<PatchCampaignStepVulnerability> currentNextVulnerabilities = _patchCampaignStepVulnerabilityService.GetByStepId(nextStepId, true).ToList();
			List<PatchCampaignStepVulnerability> vulnerabilitiesToMove = new List<PatchCampaignStepVulnerability>();

			foreach (PatchCampaignStepVulnerability vulnerability in currentVulnerabilities)
			{
				// For example, approved Vul_IDs A, B and C with B already on the next step give
				// new records for A and C only. Each new record carries nextStepId and the
				// receiver's campaign. This step's own rows are left in place.
				if(!currentNextVulnerabilities.Any(vul => vul.Vul_ID == vulnerability.Vul_ID))
				{
					PatchCampaignStepVulnerability newVulnerability = new PatchCampaignStepVulnerability
					{
						PatchCampaign_Idn = Receiver.PatchCampaign_Idn,
						PatchCampaignStep_Idn = nextStepId,
						Vul_ID = vulnerability.Vul_ID,
						Vulnerability_Idn = vulnerability.Vulnerability_Idn,
						IsWindowsUpdate = vulnerability.IsWindowsUpdate,
						IsWindowsVulnerability = vulnerability.IsWindowsVulnerability,
						VulGuid = vulnerability.VulGuid
					};
					vulnerabilitiesToMove.Add(newVulnerability);
				}
			}
			// An empty list returns true without calling BulkInsert; otherwise the result is
			// whatever BulkInsert reports.
			return !vulnerabilitiesToMove.Any() || _patchCampaignStepVulnerabilityService.BulkInsert(vulnerabilitiesToMove);
		}
		#endregion
	}
}
