/*
 * Maps a CommandType to the concrete command that acts on a patch campaign template, handing the
 * same receiver to each. Callers get the command back through the IPatchAutomationCommand
 * interface and run it themselves.
 */
using System;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    public class PatchCampaignTemplateCommandFactory<T> : ISpecializedCommandFactory<T> where T : PatchCampaignTemplate
    {
        public IPatchAutomationCommand CreateCommand(T receiver, CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.Create:
                    return new CreatePatchCampaignTemplateCommand(receiver);
                case CommandType.Edit:
                    return new EditPatchCampaignTemplateCommand(receiver);
                case CommandType.Delete:
                    return new DeletePatchCampaignTemplateCommand(receiver);
                case CommandType.Pause:
                    return new PausePatchCampaignTemplateCommand(receiver);
                case CommandType.Resume:
                    return new ResumePatchCampaignTemplateCommand(receiver);
                // CreatePatchCampaign and CreateNextPatchCampaign build the same command class and
                // differ only in the boolean passed: true here, false for the next-campaign case.
                case CommandType.CreatePatchCampaign:
                    return new CreatePatchCampaignCommand(receiver, true);
                case CommandType.CreateNextPatchCampaign:
                    return new CreatePatchCampaignCommand(receiver, false);

                // Any other value, including an integer outside the enum for which GetName yields
                // null, ends in a plain Exception rather than a null command.
                default:
                    throw new Exception(
                        "PatchCampaignTemplateCommandFactory: received invalid enum value " +
                        Enum.GetName(typeof(CommandType), commandType));
            }
        }
    }
}
