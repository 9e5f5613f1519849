/*
 * Declares one queuing method per receiver kind. Each takes its receiver (none for the first), a
 * CommandType that picks the command, and an optional start time, and returns a bool. The
 * dispatcher's RunUntilStopped calls CreateNoReceiverCommand with ProcessPatchCampaignStep each
 * period and ignores the returned value.
 */
using System;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>Queues a command of the given type on a receiver, to run at startTime (now when null).</summary>
    public interface ICommandFactory
    {
        bool CreateNoReceiverCommand(CommandType commandType, DateTime? startTime = null);
        bool CreatePatchCampaignCommand(Domain.PatchCampaign.Instance.PatchCampaign receiver, CommandType commandType, DateTime? startTime = null);
        bool CreatePatchCampaignStepCommand(PatchCampaignStep receiver, CommandType commandType, DateTime? startTime = null);
        bool CreatePatchCampaignStepVulnerabilityCommand(PatchCampaignStepVulnerability receiver, CommandType commandType, DateTime? startTime = null);
        bool CreatePatchCampaignTemplateCommand(PatchCampaignTemplate receiver, CommandType commandType, DateTime? startTime = null);
    }
}
