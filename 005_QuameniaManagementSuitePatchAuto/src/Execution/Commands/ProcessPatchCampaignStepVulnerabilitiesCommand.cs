/*
 * Refreshes the vulnerability data of one patch campaign step through the step service and records
 * the outcome as an alert and a log entry. CanExecute requires the step to have a TaskId and a
 * state that VerifyState accepts for CommandAction.Pause. ExecuteInternal maps the service's
 * boolean result to Finished or Error. Unlike the all-steps command, exceptions from the services
 * are not caught here.
 */
using System;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using Ninject;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    [Serializable]
    public class ProcessPatchCampaignStepVulnerabilitiesCommand : PatchCampaignStepCommand,
       IProcessPatchCampaignStepVulnerabilitiesCommand
    {
        #region Lazy Init Variables
        /// <summary>
        /// Both services come from the global kernel in field initializers, so instances built by
        /// either constructor, including deserialization, have them.
        /// </summary>
        private readonly IPatchCampaignStepService _patchCampaignStepService =
            Kernel.Instance.Get<PatchCampaignStepService>();

        private readonly IAlertService _alertService =
            Kernel.Instance.Get<IAlertService>();
        #endregion

        #region Constructors
        public ProcessPatchCampaignStepVulnerabilitiesCommand(PatchCampaignStep patchCampaignStep) : base(patchCampaignStep)
        {
        }

        public ProcessPatchCampaignStepVulnerabilitiesCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
        #endregion

        #region Protected Methods
        protected override bool CanExecute()
        {
            // A step without a TaskId is refused silently, with no log entry, unlike the state
            // check below.
            if (PatchCampaignStep.TaskId == null)
            {
                return false;
            }

            // The state check reuses the Pause action, so the step is processed only in states
            // from which VerifyState would allow pausing.
            if (!Receiver.VerifyState(CommandAction.Pause))
            {
                PatchAutomationLog.Log.Warn($"{typeof(ProcessPatchCampaignStepVulnerabilitiesCommand).Name} Campaign {ReceiverName} (ID:{ReceiverId}) - Receiver State:{Receiver.State} - Command Action:{CommandAction.Pause}");
                return false;
            }
            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {            
            // ReceiverId and ReceiverName from the base class identify the step in the alert and
            // the log.
            if (_patchCampaignStepService.UpdateStepVulnerabilitiesData(PatchCampaignStep))
            {
                _alertService.AddAlert(AlertType.ProcessVulnerabilitiesSucceeded, ReceiverType.Step, ReceiverId);
                PatchAutomationLog.Log.Info(string.Format("{0} Process vulnerabilities for {1} (ID:{2}) succeeded", typeof(ProcessPatchCampaignStepVulnerabilitiesCommand).Name, ReceiverName, ReceiverId));
                return CommandStatus.Finished;
            }
            else
            {
                // Failure raises the failure alert and returns Error so the caller sees the
                // outcome, while the log entry stays at Info level.
                _alertService.AddAlert(AlertType.ProcessVulnerabilitiesFailed, ReceiverType.Step, ReceiverId);
                PatchAutomationLog.Log.Info(string.Format("{0} Process vulnerabilities for {1} (ID:{2}) failed", typeof(ProcessPatchCampaignStepVulnerabilitiesCommand).Name, ReceiverName, ReceiverId));
                return CommandStatus.Error;
            }
        }        

        #endregion

    }
}
