/*
 * Validates a patch campaign step after it has run and moves the campaign forward. It first
 * refreshes the step's vulnerability data. If a next step exists and the step template uses
 * automatic approval, it copies the approved vulnerabilities into that next step, skipping any
 * Vul_ID already there. On the last step, it enables autofix for the approved vulnerabilities,
 * either globally or for the configured scopes. It then marks vulnerabilities whose acceptance
 * criteria are None as failed. Finally, it either asks the command factory for an ApproveStep
 * command or, without automatic approval, quarantines the step, raises alerts, optionally sends an
 * email and saves the step. An autofix failure does not stop this sequence, but it turns an
 * otherwise successful result into Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.Notifications;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using Ninject;
using Resources = Quamenia.ManagementSuite.PatchAutomation.Common.Resources;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    ///     Command to validate a PatchCampaignStep
    /// </summary>
    [Serializable]
    public class ValidatePatchCampaignStepCommand : PatchCampaignStepCommand, IValidatePatchCampaignStepCommand
    {
        private readonly PatchCampaignReportingRepository _patchCampaignReportingRepository
            = new PatchCampaignReportingRepository();

        private readonly IPatchCampaignStepComputerService _patchCampaignStepComputerService
            = Kernel.Instance.Get<IPatchCampaignStepComputerService>();

        private readonly IPatchCampaignService _patchCampaignService = Kernel.Instance.Get<IPatchCampaignService>();

        private readonly IPatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService
            = Kernel.Instance.Get<IPatchCampaignStepVulnerabilityService>();

        private readonly IPatchAutomationCommandService _patchAutomationCommandService
            = Kernel.Instance.Get<IPatchAutomationCommandService>();

        private readonly IPatchCampaignStepService _patchCampaignStepService
            = Kernel.Instance.Get<PatchCampaignStepService>();

        private readonly IAlertService _alertService = Kernel.Instance.Get<IAlertService>();
        private readonly ICommandFactory _commandFactory = Kernel.Instance.Get<ICommandFactory>();

        /// <summary>
        /// These are filled only by the deserialization constructor, and only when the step has a
        /// task id.
        /// </summary>
        private readonly List<int> computersIdns = new List<int>();
        private readonly IEnumerable<PatchCampaignStepVulnerability> stepVulnerabilities;
        private Dictionary<int, List<PatchInstallStatus>> computerPatchInstallStatus = new Dictionary<int, List<PatchInstallStatus>>();
        private List<PatchCampaignStepComputer> computers = new List<PatchCampaignStepComputer>();
        /// <summary>
        /// Set only on the last-step autofix path, and it changes the final result from Success to
        /// Failed.
        /// </summary>
        private bool autofixFailed;

        public ValidatePatchCampaignStepCommand(PatchCampaignStep patchCampaignStep)
            : base(patchCampaignStep)
        {
            // Both constructors load the step's vulnerabilities from the service as soon as the
            // command is built.
            stepVulnerabilities = _patchCampaignStepVulnerabilityService.GetByStepId(patchCampaignStep.ID);
        }

        protected ValidatePatchCampaignStepCommand(SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            stepVulnerabilities = _patchCampaignStepVulnerabilityService.GetByStepId(PatchCampaignStep.ID);
            if (PatchCampaignStep.TaskId != null)
            {
                // Builds one empty status list per computer id taken from the step's task.
                computersIdns = _patchCampaignService.LoadComputerIdnsFromTask(PatchCampaignStep.TaskId.Value);
                computersIdns.ForEach(c =>
                {
                    // Dictionary.Add throws if the task returns the same computer id twice.
                    computerPatchInstallStatus.Add(c, new List<PatchInstallStatus>());
                });
            }
            computers = _patchCampaignStepComputerService.GetByPatchCampaignStep(ReceiverId).ToList();
        }

        protected override bool CanExecute()
        {
            // if the step wasn't executed, then we can't validate it in any case.
            return PatchCampaignStep.TaskId != null;
        }

        protected override CommandStatus ExecuteInternal()
        {
            // Refreshes the step's vulnerability data before anything else, so the approved and
            // failed sets read later come from the updated data.
            if (!_patchCampaignStepService.UpdateStepVulnerabilitiesData(PatchCampaignStep, true))
            {
                PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Could not update step vulnerabilities {Receiver.Name} (ID:{ReceiverId})");
                return CommandStatus.NotExecuted;
            }

            // A null next step means this is the last step of the campaign.
            var nextPatchCampaignStep = PatchCampaignStep.PatchCampaign.GetNextStep(PatchCampaignStep);
            var passedVulnerabilities = _patchCampaignStepVulnerabilityService.GetApprovedByStepId(ReceiverId);

            if (nextPatchCampaignStep != null)
            {
                // Without automatic approval, nothing is copied forward here, and approval is left
                // to the quarantine path below.
                if (PatchCampaignStep.PatchCampaignStepTemplate.AutomaticApproval)
                {
                    if (!UpdateNextStepVulnerabilities(PatchCampaignStep.PatchCampaign.ID, nextPatchCampaignStep.ID,
                        passedVulnerabilities))
                    {
                        PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Update Next step vulnerabilities failed for {Receiver.Name} (ID:{ReceiverId})");
                        return CommandStatus.NotExecuted;
                    }
                }
            }
            else //Last step
            {
                // Failure here is recorded in autofixFailed instead of returning early, so the
                // failed-vulnerability marking and the approval or quarantine steps still run.
                SetVulnerabilitiesAutofix(PatchCampaignStep, passedVulnerabilities);
            }

            // Runs for every step, last or not, after approved vulnerabilities have been carried
            // forward or set to autofix.
            if (!SetVulnerabilitiesToFailed(PatchCampaignStep))
            {
                PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Set Vulnerabilities to failed for {Receiver.Name} (ID:{ReceiverId})");
                return CommandStatus.NotExecuted;
            }

            // Automatic approval delegates to an ApproveStep command, and otherwise the step is
            // quarantined for manual approval. Either branch returning false gives NotExecuted.
            if (PatchCampaignStep.PatchCampaignStepTemplate.AutomaticApproval
                    ? CreateCommand()
                    : ChangeStepStatus())
            {
                PatchAutomationLog.Log.Info($"{nameof(ValidatePatchCampaignStepCommand)} Validate Patch Campaign Step Command successfully completed {Receiver.Name} (ID:{ReceiverId})");
                // For steps that are not last, autofixFailed keeps its default of false, so only
                // the last step can report Failed here.
                return autofixFailed ? CommandStatus.Failed : CommandStatus.Success;
            }

            PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Validate Patch Campaign Step Command failed for {Receiver.Name} (ID:{ReceiverId})");
            return CommandStatus.NotExecuted;
        }

        private bool CreateCommand()
        {
            // The result is whatever the factory reports for creating the ApproveStep command for
            // this step.
            return _commandFactory.CreatePatchCampaignStepCommand(PatchCampaignStep as PatchCampaignStep, CommandType.ApproveStep);
        }

        private bool ChangeStepStatus()
        {
            // The state is set in memory and the alerts are queued before the save at the end, so
            // they are raised even if that save returns false.
            PatchCampaignStep.State = RunState.Quarantine;
            _alertService.AddAlert(AlertType.StepStatus, ReceiverType.PatchCampaignStep, ReceiverId);
            _alertService.AddAlert(AlertType.StepStatus, ReceiverType.Campaign, Receiver.PatchCampaign_Idn);

            var patchCampaignStepTemplate = Receiver.PatchCampaignStepTemplate;

            if (patchCampaignStepTemplate.EmailNotification)
            {
                var newLine = Environment.NewLine;
                // The subject combines the campaign name and step name separated by "/", and adds
                // the approval-needed text.
                var emailSubject = string.Format(Resources.PatchAutomation.Notification_Subject, PatchCampaign.Name + "/" + PatchCampaignStep.Name,
                    Resources.PatchAutomation.Notification_ApprovalNeeded);
                // The header, message and signature resources are joined into one format string,
                // so all three share the same two arguments: a newline and the step name.
                var emailMessage =
                    string.Format(Resources.PatchAutomation.Notification_MessageHeader +
                        Resources.PatchAutomation.Notification_ApproveNeededMessage +
                        Resources.PatchAutomation.Notification_MessageSignature, newLine,
                        PatchCampaignStep.Name);

                var notificationService = new NotificationService();
                notificationService.SendEmail(patchCampaignStepTemplate.EmailRecipients,
                    emailSubject, emailMessage);
            }

            // This save's result is what makes the non-automatic path succeed or fail.
            return _patchCampaignStepService.Save(PatchCampaignStep as PatchCampaignStep);
        }

        private void SetVulnerabilitiesAutofix(IPatchCampaignStep patchCampaignStep,
            IEnumerable<PatchCampaignStepVulnerability> passedVulnerabilities)
        {
            // Resets the flag so each run reports only its own autofix outcome.
            autofixFailed = false;
            if (!passedVulnerabilities.Any())
                return;

            // The global setting takes precedence over scopes. When it is off and no scope ids are
            // configured, nothing is changed and the flag stays false.
            if (PatchCampaign.PatchCampaignConfiguration.AutofixGlobal)
            {
                if (!_patchCampaignStepVulnerabilityService.SetVulnerabilitiesGlobalAutofix(passedVulnerabilities))
                {
                    PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Couldn't update vulnerabilities autofix to EnableAutofix after step {patchCampaignStep.Name} (ID:{ReceiverId})");
                    autofixFailed = true;
                    return;
                }
                PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Vulnerabilities autofix set to EnableAutofix after step {patchCampaignStep.Name} (ID:{ReceiverId})");
            }
            else if (PatchCampaign.PatchCampaignConfiguration.ScopeIDs.Any())
            {
                if (!_patchCampaignStepVulnerabilityService.SetVulnerabilitiesScopedAutofix(passedVulnerabilities, PatchCampaign.PatchCampaignConfiguration.ScopeIDs))
                {
                    PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Couldn't update vulnerabilities scoped autofix after step {patchCampaignStep.Name} (ID:{ReceiverId})");
                    autofixFailed = true;
                    return;
                }
                PatchAutomationLog.Log.Info($"{nameof(ValidatePatchCampaignStepCommand)} Vulnerabilities scoped autofix set after step {patchCampaignStep.Name} (ID:{ReceiverId})");
            }
        }

        private bool SetVulnerabilitiesToFailed(IPatchCampaignStep patchCampaignStep)
        {
            // Fetches the step's vulnerabilities whose acceptance criteria are None, which are the
            // ones marked as failed below.
            var failedVulnerabilities = _patchCampaignStepVulnerabilityService.GetAcceptanceCriteriaNoneByStepId(patchCampaignStep.ID);
            if (failedVulnerabilities.Any())
            {
                if (!_patchCampaignStepVulnerabilityService.SetVulnerabilitiesToFailed(failedVulnerabilities, patchCampaignStep.ID))
                {
                    PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Couldn't update vulnerabilities in None status to Failed after step {patchCampaignStep.Name} (ID:{ReceiverId})");
                    return false;
                }
                PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} Vulnerabilities in None status set to Failed after step " + patchCampaignStep.Name);
            }
            else
            {
                // Having nothing to mark still counts as success.
                PatchAutomationLog.Log.Warn($"{nameof(ValidatePatchCampaignStepCommand)} No vulnerabilities had None status after step {patchCampaignStep.Name} (ID:{ReceiverId})");
            }
            return true;
        }

        private bool UpdateNextStepVulnerabilities(int campaignId, int stepId,
            IEnumerable<PatchCampaignStepVulnerability> vulnerabilities)
        {
            // Materialized once, so the Any check in the loop does not query the service again for
            // each vulnerability.
            var nextStepVulnerabilities = _patchCampaignStepVulnerabilityService.GetByStepId(stepId).ToList();
            var newStepVulnerabilities = new List<PatchCampaignStepVulnerability>();

            foreach (var vulnerability in vulnerabilities)
            {
                // Only vulnerabilities already in the next step are skipped. Two passed entries
                // with the same Vul_ID would both be added.
                if (nextStepVulnerabilities.Any(vul => vul.Vul_ID == vulnerability.Vul_ID))
                    continue;

                // The new row copies the vulnerability's identifiers and Windows flags but is tied
                // to the given campaign and the next step.
                var patchCampaignStepVulnerability = new PatchCampaignStepVulnerability
                {
                    PatchCampaign_Idn = campaignId,
                    PatchCampaignStep_Idn = stepId,
                    Vul_ID = vulnerability.Vul_ID,
                    Vulnerability_Idn = vulnerability.Vulnerability_Idn,
                    IsWindowsUpdate = vulnerability.IsWindowsUpdate,
                    IsWindowsVulnerability = vulnerability.IsWindowsVulnerability,
                    VulGuid = vulnerability.VulGuid
                };
                newStepVulnerabilities.Add(patchCampaignStepVulnerability);
            }

            // An empty list returns true without calling BulkInsert. For example, if the next step
            // already holds A and the passed set is A and B, only B is inserted.
            return !newStepVulnerabilities.Any() || _patchCampaignStepVulnerabilityService.BulkInsert(newStepVulnerabilities);
        }
    }
}
