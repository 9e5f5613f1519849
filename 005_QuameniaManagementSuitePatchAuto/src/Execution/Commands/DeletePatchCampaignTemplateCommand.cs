/*
 * Deletion is split into a guard and an action. CanExecute returns false, after a warning, when no
 * receiver is set or the receiver's state rejects the delete action. ExecuteInternal turns the
 * service's boolean result, or any exception, into a CommandStatus.
 */
using System;
using System.Runtime.Serialization;

using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    [Serializable]
    public class DeletePatchCampaignTemplateCommand : PatchCampaignTemplateCommand, IDeletePatchCampaignTemplateCommand
    {
        #region Constructor ============================================================

        public DeletePatchCampaignTemplateCommand(PatchCampaignTemplate patchCampaignTemplate) : base(patchCampaignTemplate)
        {
        }

        /// <summary>
        /// This serialization constructor passes the SerializationInfo to the base class, which
        /// restores the command's state.
        /// </summary>
        protected DeletePatchCampaignTemplateCommand(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        #endregion

        #region Methods ================================================================

        protected override bool CanExecute()
        {
            // The null check must come before VerifyState, because that call dereferences
            // Receiver.
            if (Receiver == null)
            {
                PatchAutomationLog.Log.Warn(typeof(DeletePatchCampaignTemplateCommand).Name + " hasn't Receiver property set!");
                return false;
            }

            if (!Receiver.VerifyState(CommandAction.Delete))
            {
                PatchAutomationLog.Log.Warn(string.Format(
                    "{0} Command cannot run, receiver ({1} (ID:{2})) is in invalid state - Receiver State:{3} - Command Action:{4}",
                    typeof(DeletePatchCampaignTemplateCommand).Name,
                    ReceiverName,
                    ReceiverId,
                    Receiver.State,
                    CommandAction.Delete));
                return false;
            }

            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {
            try
            {
                // A new service is created on each execution, so nothing carries over between
                // runs.
                var templateService = new PatchCampaignTemplateService();
                var deleted = templateService.Delete(Receiver);

                // When Delete returns false, the result is Failed with no log entry; only the
                // exception path logs.
                return deleted
                    ? CommandStatus.Success
                    : CommandStatus.Failed;
            }
            catch (Exception ex)
            {
                // The exception is logged with its message and stack trace and then swallowed, so
                // callers see only a Failed status.
                PatchAutomationLog.Log.Error(
                    typeof(DeletePatchCampaignTemplateCommand).Name +
                    " Command execution failed with following error: " + Environment.NewLine + ex.Message +
                    "; " + Environment.NewLine + "Stack trace: " + Environment.NewLine + ex.StackTrace);

                return CommandStatus.Failed;
            }
        }

        #endregion
    }
}
