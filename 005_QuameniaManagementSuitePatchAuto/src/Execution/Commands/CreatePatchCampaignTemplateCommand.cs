/*
 * Starts a campaign from a template. It sets the template's state to Draft and saves it through
 * the template service. Only if that save succeeds does it ask the command factory for a
 * CreatePatchCampaign command on the same template, stamped with the current local time. CanExecute always returns
 * true, so a template in any state is accepted.
 */
using System;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
	/// <summary>
    /// Command to create a Campaign with the given Template. 
    /// Changes state to Draft and executes the command to create the Campaign with the given template and steps.
    /// TEMPLATE > CREATE > CAMPAIGN
	/// </summary>
    [Serializable]
	public class CreatePatchCampaignTemplateCommand : PatchCampaignTemplateCommand, ICreatePatchCampaignTemplateCommand
	{
		#region Fields
		private readonly IPatchCampaignTemplateService _patchCampaignTemplateService = IoC.Kernel.Instance.Get<IPatchCampaignTemplateService>();
		private readonly IPatchAutomationCommandService _patchAutomationCommandService = IoC.Kernel.Instance.Get<IPatchAutomationCommandService>();
		private readonly ICommandFactory _commandFactory = IoC.Kernel.Instance.Get<ICommandFactory>();

		#endregion
		#region Constructors
		public CreatePatchCampaignTemplateCommand(PatchCampaignTemplate patchCampaignTemplate) : base(patchCampaignTemplate)
		{
		}

		protected CreatePatchCampaignTemplateCommand(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}
		#endregion
		#region Methods

		protected override bool CanExecute()
		{
			return true;
		}

		protected override CommandStatus ExecuteInternal()
		{
			// A failed save logs and returns Failed before any Create command exists.
			if (!UpdateTemplate())
			{
				PatchAutomationLog.Log.Error($"{nameof(CreatePatchCampaignTemplateCommand)} could not update Template {ReceiverName} (ID:{ReceiverId})");
				return CommandStatus.Failed;
			}
			if (!CreateCommand()) return CommandStatus.Failed;
			return CommandStatus.Successful;
		}
		
		private bool UpdateTemplate()
		{
			// The state is changed on the receiver object itself, so it stays Draft in memory even
			// when Save returns false.
			Receiver.State = TemplateState.Draft;
			return _patchCampaignTemplateService.Save(Receiver);
		}

		/// <summary>
		/// DateTime.Now passes the local clock time at this call. A false result from the factory
		/// becomes Failed even though the template is already saved as Draft.
		/// </summary>
		private bool CreateCommand() => _commandFactory.CreatePatchCampaignTemplateCommand(Receiver, CommandType.CreatePatchCampaign, DateTime.Now);
		#endregion
	}
}
