/*
 * Starts a patch campaign by scheduling its first runnable step. GetStep records the campaign's
 * start date in StartTime and picks the lowest-RunOrder step that is NotStarted, Retry or Failed.
 * ExecuteStartLogic then asks the command factory for a Save command for that step. For the step
 * with RunOrder 1, it moves the step's vulnerabilities to Scanning. Finally it raises a HasStarted
 * alert for the step. The protected helpers let derived commands reuse this flow and persist step
 * or campaign state.
 */
using System;
using System.Linq;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
	
	[Serializable]
	public class StartPatchCampaignCommand : PatchCampaignCommand, IStartPatchCampaignCommand
	{
		/// <summary>
		/// Resolved from the shared kernel during field initialization, which runs for both
		/// constructors.
		/// </summary>
		private readonly IPatchAutomationCommandService _patchAutomationCommandService = IoC.Kernel.Instance.Get<IPatchAutomationCommandService>();
		private readonly PatchCampaign.IPatchCampaignService _patchCampaignService = IoC.Kernel.Instance.Get<PatchCampaign.IPatchCampaignService>();
		private readonly PatchCampaign.IPatchCampaignStepService _patchCampaignStepService = IoC.Kernel.Instance.Get<PatchCampaign.IPatchCampaignStepService>();
		private readonly PatchCampaign.IPatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService = IoC.Kernel.Instance.Get<PatchCampaign.IPatchCampaignStepVulnerabilityService>();
		private readonly Alerting.IAlertService _alertService = IoC.Kernel.Instance.Get<Alerting.IAlertService>();

		private readonly ICommandFactory _commandFactory = IoC.Kernel.Instance.Get<ICommandFactory>();

		public StartPatchCampaignCommand(PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign patchCampaign) : base(patchCampaign)
		{
		}

		protected StartPatchCampaignCommand(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}

		/// <summary>
		/// Blocks execution with a warning when the campaign's state does not permit the Start
		/// action.
		/// </summary>
		protected override bool CanExecute()
		{
			if (!Receiver.VerifyState(CommandAction.Start))
			{
				PatchAutomationLog.Log.Warn(string.Format("{0} PatchCampaign is in status {1} - start campaign can't continue - Receiver State: {2} - Command Action: {3}",
					typeof(StartPatchCampaignCommand).Name, Receiver.State, Receiver.State, CommandAction.Start));
				return false;
			}
			return true;
		}
		
		protected override PatchAutomation.Common.Execution.CommandStatus ExecuteInternal()
		{
			// Null means no step is NotStarted, Retry or Failed, so the command fails without
			// creating commands or alerts.
			var stepToBeExecuted = GetStep();
			if (stepToBeExecuted == null)
			{
				return CommandStatus.Failed;
			}
			
			return ExecuteStartLogic(stepToBeExecuted);
		}
		
		/// <summary>
		/// The command is created first. If creation fails, no vulnerability status changes and no
		/// alert is raised.
		/// </summary>
		protected CommandStatus ExecuteStartLogic(PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaignStep stepToBeExecuted)
		{
			if (!CreateStartPatchCampaignStepCommand(stepToBeExecuted))
			{
				PatchAutomationLog.Log.Error(typeof(StartPatchCampaignCommand).Name + " Cannot save " + typeof(ManualStartPatchCampaignCommand).Name);
				return CommandStatus.Failed;
			}

			// With steps of RunOrder 1 and 2, only choosing step 1 marks vulnerabilities as
			// Scanning. Picking step 2 after a retry leaves them untouched.
			if (stepToBeExecuted.RunOrder == 1)
			{ 
				SetScanStatusToAssociatedVulnerabilitiesAndDownloadPatches(stepToBeExecuted.ID, CyviVia.ManagementSuite.PatchBiz.Vulnerability.Statuses.Scanning);
			}
			// The alert targets the step, not the campaign, and is raised only after its command
			// was created.
			_alertService.AddAlert(AlertType.HasStarted, Common.Common.ReceiverType.PatchStep, stepToBeExecuted.ID);
			
			return CommandStatus.Completed;
		}
		/// <summary>
		/// Example: steps with RunOrder 1 Completed, 2 Failed and 3 NotStarted yield step 2.
		/// StartTime is set even when null is returned.
		/// </summary>
		protected PatchCampaignStep GetStep()
		{
			StartTime = Receiver.StartDate;
			return (PatchCampaignStep)Receiver.Steps.Where(s=>s.State == RunState.NotStarted || s.State == RunState.Retry || s.State == RunState.Failed)
				.OrderBy(s => s.RunOrder).FirstOrDefault();
		}

		
		protected bool CreateStartPatchCampaignStepCommand(PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaignStep stepToBeExecuted)
		{
			// The step's existing StartDate is passed along with the Save command type.
			return _commandFactory.CreatePatchCampaignStepCommand(stepToBeExecuted, Common.Common.CommandType.Save,
				 stepToBeExecuted.StartDate);
		}

		
		/// <summary>
		/// Each vulnerability is updated and saved on its own. A failed save only logs a warning
		/// and the loop continues, so some records may change while others do not.
		/// </summary>
		private void SetScanStatusToAssociatedVulnerabilitiesAndDownloadPatches(
			int stepId, CyviVia.ManagementSuite.PatchBiz.Vulnerability.Statuses status)
		{
			var bizVulnerabilities = _patchCampaignStepVulnerabilityService.GetBizVulnerabilitiesForStep(stepId).ToList();
			var bizPatches = new System.Collections.ArrayList();
			
			foreach (var bizVulnerability in bizVulnerabilities)
			{
				bizVulnerability.UpdateStatus(status);
				if (!bizVulnerability.Save())
				{
					PatchAutomationLog.Log.Warn(string.Format("{0} Couldn't update {1} status to {2}",
						typeof(StartPatchCampaignCommand), bizVulnerability.Vul_ID, status));
				}
				else
				{
					bizPatches.AddRange(bizVulnerability.GetAssociatedPatches());
				}
			}
		}
		
		/// <summary>
		/// Sets state and start date on the given step, then returns the step service's save
		/// result.
		/// </summary>
		protected bool SaveStep(RunState runState,
			PatchCampaignStep patchCampaignStep,
			DateTime startDate
		)
		{
			patchCampaignStep.State = runState;
			patchCampaignStep.StartDate = startDate;

			return _patchCampaignStepService.Save(patchCampaignStep);
		}
		/// <summary>
		/// Persists the receiver campaign and returns the service's success flag.
		/// </summary>
		protected bool SaveCampaign()
		{
			return _patchCampaignService.Save(Receiver);
		}
	}
}
