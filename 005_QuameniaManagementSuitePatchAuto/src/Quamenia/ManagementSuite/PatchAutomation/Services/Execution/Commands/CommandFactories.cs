/*
 * Maps a command type to the concrete command for a receiver. There is one factory for campaigns,
 * one for steps, one that refuses every type for step vulnerabilities, and one for commands with
 * no receiver. Any type a factory does not handle throws a plain Exception naming that type.
 */
using System;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    public class PatchCampaignCommandFactory<T> : ISpecializedCommandFactory<T> where T : Domain.PatchCampaign.Instance.PatchCampaign
    {
        public IPatchAutomationCommand CreateCommand(T receiver, CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.StartPatchCampaign:
                    return new ManualStartPatchCampaignCommand(receiver);
                case CommandType.EvaluatePatchCampaign:
                // ExecuteStep on a campaign is handled by evaluating the whole campaign, the same
                // as EvaluatePatchCampaign.
                case CommandType.ExecuteStep:
                    return new EvaluatePatchCampaignCommand(receiver);
                case CommandType.PausePatchCampaign:
                    return new PausePatchCampaignCommand(receiver);
                case CommandType.Finalize:
                    return new FinalizePatchCampaignCommand(receiver);
                default:
                    throw new Exception("PatchCampaignCommandFactory: received invalid enum value " + Enum.GetName(typeof(CommandType), commandType));
            }
        }
    }

    public class PatchCampaignStepCommandFactory<T> : ISpecializedCommandFactory<T> where T : PatchCampaignStep
    {
        public IPatchAutomationCommand CreateCommand(T receiver, CommandType commandType)
        {
            switch (commandType)
            {
                // Save on a step creates the start command.
                case CommandType.Save:
                    return new StartPatchCampaignStepCommand(receiver);
                case CommandType.ValidatePatchCampaignStep:
                    return new ValidatePatchCampaignStepCommand(receiver);
                case CommandType.ApprovePatchCampaignStep:
                    return new ConfirmPatchCampaignStepCommand(receiver);
                // ApprovePatchCampaignStep above gives the confirm command, while Approve and
                // ApproveStep give the approve command; these are separate commands.
                case CommandType.Approve:
                case CommandType.ApproveStep:
                    return new ApprovePatchCampaignStepCommand(receiver);
                case CommandType.Finalize:
                    return new FinalizePatchCampaignStepCommand(receiver);
                case CommandType.ProcessPatchCampaignStep:
                    return new ProcessPatchCampaignStepVulnerabilitiesCommand(receiver);
                default:
                    // Enum.GetName gives null for a value the enum does not define, so the message
                    // then ends after "value ".
                    throw new Exception("PatchCampaignStepCommandFactory: received invalid enum value " + Enum.GetName(typeof(CommandType), commandType));
            }
        }
    }

    /// <summary>No command acts on a single step vulnerability: every type is refused.</summary>
    public class PatchCampaignStepVulnerabilityCommandFactory<T> : ISpecializedCommandFactory<T> where T : PatchCampaignStepVulnerability
    {
        public IPatchAutomationCommand CreateCommand(T receiver, CommandType commandType)
        {
            // The receiver is not used; only the type appears in the message.
            throw new Exception("PatchCampaignStepVulnerabilityCommandFactory: received invalid enum value " + Enum.GetName(typeof(CommandType), commandType));
        }
    }

    public class PatchAutomationNoReceiverCommandFactory
    {
        public IPatchAutomationCommand CreateCommand(CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.ProcessPatchCampaignStep:
                    // Without a receiver this type processes every active step, while the step
                    // factory gives a single-step command for the same type.
                    return new ProcessAllActiveStepsVulnerabilities();
                default:
                    throw new Exception("PatchAutomationNoReceiverCommandFactory: received invalid enum value " + Enum.GetName(typeof(CommandType), commandType));
            }
        }
    }
}
