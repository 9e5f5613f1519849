using System;
using System.Linq;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using Ninject;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    /// Runs at a new campaign's start date, and at a replacement campaign's that a template edit made: the
    /// campaign becomes Enabled, its pending (or edited, Enabled) steps become NotStarted, and the first
    /// step is started as StartPatchCampaignCommand does.
    /// </summary>
    [Serializable]
    public class EvaluatePatchCampaignCommand : StartPatchCampaignCommand, IEvaluatePatchCampaignCommand
    {
        private readonly IPatchCampaignService _campaignService = Kernel.Instance.Get<IPatchCampaignService>();

        public EvaluatePatchCampaignCommand(Domain.PatchCampaign.Instance.PatchCampaign patchCampaign) : base(patchCampaign)
        {
        }

        protected EvaluatePatchCampaignCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        protected override CommandStatus ExecuteInternal()
        {
            Receiver.State = RunState.Enabled;
            foreach (var step in Receiver.Steps.Where(s => s.State == RunState.Pending || s.State == RunState.Enabled))
                step.State = RunState.NotStarted;
            if (!_campaignService.Save(Receiver))
            {
                PatchAutomationLog.Log.Error($"{nameof(EvaluatePatchCampaignCommand)} could not save PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.Failed;
            }
            return base.ExecuteInternal();
        }
    }
}
