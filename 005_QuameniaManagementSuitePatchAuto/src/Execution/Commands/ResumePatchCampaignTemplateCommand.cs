/*
 * Resumes a patch campaign template. After checking that the receiver is present and allowed to
 * resume, it sets the state to Active. It then asks the command factory for the next campaign
 * instance where the campaign type needs one, and only then saves the template. If creating that
 * command fails, the template is not saved. If saving fails after the command was created, the
 * command exists while the stored template keeps its old state.
 */
using System;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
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
    public class ResumePatchCampaignTemplateCommand : PatchCampaignTemplateCommand,
        IResumePatchCampaignTemplateCommand
    {
        #region Lazy Init Variables

        private readonly IPatchCampaignTemplateService _patchCampaignTemplateService = Kernel.Instance.Get<IPatchCampaignTemplateService>();
        private readonly IPatchAutomationCommandService _patchAutomationCommandService = Kernel.Instance.Get<IPatchAutomationCommandService>();
        private readonly ICommandFactory _commandFactory = Kernel.Instance.Get<ICommandFactory>();

        #endregion

        #region Constructors

        /// <summary>
        /// Used when the command is deserialized; it only forwards to the base constructor.
        /// </summary>
        protected ResumePatchCampaignTemplateCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        public ResumePatchCampaignTemplateCommand(PatchCampaignTemplate patchCampaignTemplate) : base(patchCampaignTemplate)
        {
        }

        #endregion

        #region Protected methods
        protected override bool CanExecute()
        {
            if (Receiver.IsNull())
            {
                PatchAutomationLog.Log.Warn(typeof(ResumePatchCampaignTemplateCommand).Name + " Receiver property is NULL!");
                return false;
            }

            // VerifyState is asked about ResumePatchCampaignTemplate; a refusal is logged as a
            // warning with the receiver's name, ID and state and reported as false.
            if (!Receiver.VerifyState(CommandAction.ResumePatchCampaignTemplate))
            {
                PatchAutomationLog.Log.Warn(
                    $"{typeof(ResumePatchCampaignTemplateCommand).Name} Command cannot run, receiver ({ReceiverName} (ID:{ReceiverId})) - Receiver State:{Receiver.State} - Command Action: {CommandAction.Resume}");
                return false;
            }

            return true;
        }
        protected override CommandStatus ExecuteInternal()
        {
            // State is set in memory first, so on either failure path below the object is left
            // holding Active even though nothing was saved.
            Receiver.State = TemplateState.Active;
            // The next-instance step runs before Save, so a template whose follow-up campaign
            // cannot be created is never stored as Active.
            if (!CreateNextCampaignInstanceCommand())
            {
                PatchAutomationLog.Log.Error($"{typeof(ResumePatchCampaignTemplateCommand).Name} Couldn't resume the template ({Receiver.Name} - (ID:{ReceiverId})). CreateCampaignInstanceCommand couldn't be generated");
                return CommandStatus.Error;
            }
            else if (!_patchCampaignTemplateService.Save(Receiver))
            {
                PatchAutomationLog.Log.Error($"{typeof(ResumePatchCampaignTemplateCommand).Name} Couldn't resume the template ({Receiver.Name} - (ID:{ReceiverId})). Couldn't update the Template State to Active.");
                return CommandStatus.Error;
            }
            else
            {
                PatchAutomationLog.Log.Info($"{typeof(ResumePatchCampaignTemplateCommand).Name} Template ({Receiver.Name} - (ID:{ReceiverId})) was successfully resumed");
                return CommandStatus.Finished;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true without creating anything for single-patch and OS-deployment campaigns,
        /// which get no next instance. Every other type passes CreateNextPatchCampaign to the
        /// command factory and returns that call's boolean result.
        /// </summary>
        private bool CreateNextCampaignInstanceCommand()
        {
            if (Receiver.PatchCampaignConfiguration.Type == PatchCampaignType.PatchCampaignSinglePatch ||
                Receiver.PatchCampaignConfiguration.Type == PatchCampaignType.PatchCampaignOSDeployment)
            {
                PatchAutomationLog.Log.Info($"{typeof(ResumePatchCampaignTemplateCommand).Name} Template ({Receiver.Name} - (ID:{ReceiverId})) is single patch campaign, no new instance created");                
                return true;
            }
            else
            {
                return _commandFactory.CreatePatchCampaignTemplateCommand(Receiver, CommandType.CreateNextPatchCampaign);
            }
            

        }
        #endregion
    }
}
