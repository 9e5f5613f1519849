/*
 * Runs over every patch campaign step whose stored state is 6 and refreshes each step's
 * vulnerability data, raising a success or failure alert per step. It has no receiver, and
 * CanExecute always allows it. A failed update for one step does not stop the loop. An exception
 * from the query, an update or the alert service ends the whole run with Error and leaves later
 * steps unprocessed.
 */
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using Ninject;
using System;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    [Serializable()]
    public class ProcessAllActiveStepsVulnerabilities : PatchAutomationNoReceiverCommandBase,
       IProcessAllActiveStepsVulnerabilities
    {
        /// <summary>
        /// Resolved as the concrete PatchCampaignStepService and held through the interface. Both
        /// services are fetched in field initializers, so they exist whichever constructor built
        /// the object.
        /// </summary>
        private readonly IPatchCampaignStepService _patchCampaignStepService =
         Kernel.Instance.Get<PatchCampaignStepService>();

        private readonly IAlertService _alertService =
            Kernel.Instance.Get<IAlertService>();

        #region Constructors
        public ProcessAllActiveStepsVulnerabilities(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        public ProcessAllActiveStepsVulnerabilities()
        {
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// No preconditions: there is no receiver to check.
        /// </summary>
        protected override bool CanExecute()
        {
            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {            
            try
            {
                PatchAutomationLog.Log.Info(string.Format("{0} Execute Internal Process AllActiveStepsVulnerabilities", typeof(ProcessAllActiveStepsVulnerabilities).Name));
                // The criteria string comes out as "state=6". An empty result just skips the loop,
                // and the command still finishes.
                var steps = _patchCampaignStepService.GetByCriteria(@"state=" + 6, true);
                foreach (var step in steps)
                {
                    PatchAutomationLog.Log.Info(string.Format("{0} Execute Internal: Process vulnerabilities for {1} (ID:{2})", typeof(ProcessAllActiveStepsVulnerabilities).Name, step.Name,step.ID));
                    if (_patchCampaignStepService.UpdateStepVulnerabilitiesData(step))
                    {
                        _alertService.AddAlert(AlertType.ProcessVulnerabilitiesSucceeded, ReceiverType.Step, step.ID);
                        PatchAutomationLog.Log.Info(string.Format("{0} Process vulnerabilities for {1} (ID:{2}) succeeded", typeof(ProcessAllActiveStepsVulnerabilities).Name, step.Name, step.ID));
                    }
                    else
                    {
                        // A false result is recorded through a failure alert and an Info log
                        // entry, and the loop moves on to the next step.
                        _alertService.AddAlert(AlertType.ProcessVulnerabilitiesFailed, ReceiverType.Step, step.ID);
                        PatchAutomationLog.Log.Info(string.Format("{0} Process vulnerabilities for {1} (ID:{2}) failed", typeof(ProcessAllActiveStepsVulnerabilities).Name, step.Name, step.ID));
                    }
                }
                // Finished is returned even when some steps failed; per-step outcomes show only in
                // the alerts and the log.
                return CommandStatus.Finished;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its stack trace.
                PatchAutomationLog.Log.Error(typeof(ProcessAllActiveStepsVulnerabilities).Name + " exception thrown: " + ex.Message);
                return CommandStatus.Error;
            }
        }
        #endregion
    }
}
