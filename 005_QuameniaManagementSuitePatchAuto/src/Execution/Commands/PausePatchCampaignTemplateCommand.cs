/*
 * Pauses a patch campaign template by setting its state to Paused and saving it through the
 * template service taken from the Ninject kernel. CanExecute refuses a null receiver or a state
 * that VerifyState rejects for pausing, logging a warning in each case. ExecuteInternal turns the
 * boolean result of Save into Finished or Error.
 */
using System;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using CyviVia.ManagementSuite.SoftwareDistribution.Business;
using Ninject;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    [Serializable]
    public class PausePatchCampaignTemplateCommand : PatchCampaignTemplateCommand,
        IPausePatchCampaignTemplateCommand
    {
        #region Lazy Init Variables

        /// <summary>
        /// Resolved in a field initializer, so the service is also present on instances built by
        /// the deserialization constructor.
        /// </summary>
        private readonly IPatchCampaignTemplateService _patchCampaignTemplateService = Kernel.Instance.Get<IPatchCampaignTemplateService>();

        #endregion

        public PausePatchCampaignTemplateCommand(PatchCampaignTemplate patchCampaignTemplate) : base(patchCampaignTemplate)
        {
        }

        /// <summary>
        /// Used when the command is deserialized; it only forwards to the base constructor.
        /// </summary>
        protected PausePatchCampaignTemplateCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        #region Internal Methods

        protected override bool CanExecute()
        {
            if (Receiver.IsNull())
            {
                PatchAutomationLog.Log.Warn(typeof(PausePatchCampaignTemplateCommand).Name + " Receiver property is NULL!");
                return false;
            }

            // VerifyState decides whether PausePatchCampaignTemplate is allowed from the current
            // State; a refusal is logged with the receiver's name, ID and state as a warning, not
            // an error.
            if (!Receiver.VerifyState(CommandAction.PausePatchCampaignTemplate))
            {
                PatchAutomationLog.Log.Warn(
                    $"{typeof(PausePatchCampaignTemplateCommand).Name} Command cannot run, receiver ({ReceiverName} (ID:{ReceiverId})) is in invalid state: {Receiver.State}");
                return false;
            }

            return true;
        }
        
        protected override CommandStatus ExecuteInternal()
        {
            // The state is changed in memory before saving, so if Save returns false the receiver
            // object still holds Paused while the stored copy was not updated.
            Receiver.State = TemplateState.Paused;
            if (_patchCampaignTemplateService.Save(Receiver))
            {
                PatchAutomationLog.Log.Info(typeof(PausePatchCampaignTemplateCommand).Name + " Receiver state set to Paused");                
                return CommandStatus.Finished;
            }
            else
            {
                PatchAutomationLog.Log.Error(typeof(PausePatchCampaignTemplateCommand).Name + " Receiver State couldn't be updated to Paused.");
                return CommandStatus.Error;
            }
        }

        #endregion

    }
}
