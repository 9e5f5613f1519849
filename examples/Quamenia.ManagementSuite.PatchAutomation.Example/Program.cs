/*
 * Does the console's and the dispatcher's part for patch automation:
 *   template <name> <computerIdn>                                              saves a one-step template deploying to that computer
 *   queue <templateId> <Create|Edit|Delete|Pause|Resume|CreatePatchCampaign>  queues a command on a saved template
 *   run                                                                        runs the commands that are due and prints each outcome
 *   campaign [seconds]   with the dispatcher program running (scripts/dispatcher.sh start): checks rights, lists the
 *                        filters, sends a test mail, saves a two-step template over WS-ALPHA and WS-BRAVO (sample rows),
 *                        queues its commands and prints the views as the dispatcher moves the campaign on
 * Commands are kept in the database of the "LDMS" connection string.
 */
using System;
using System.Linq;
using CyviVia.ManagementSuite.Data;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;

internal static class Program
{
    private static int Main(string[] args)
    {
        var commands = Kernel.Instance.Get<IPatchAutomationCommandService>();
        if (args.Length == 3 && args[0] == "template")
        {
            var targets = new ETargets { Name = args[1] + " targets" };
            targets.Add(ETargets.Machine, int.Parse(args[2]), args[2]);
            targets.SaveToDB();
            var template = new PatchCampaignTemplate { Name = args[1] };
            template.PatchCampaignConfiguration.Type = PatchCampaignType.Single;
            template.PatchCampaignConfiguration.PatchSteps.Add(new PatchCampaignStepTemplate { Name = "Step 1", RunOrder = 1, RunTime = TimeSpan.FromHours(1), Targets_Idn = targets.ID });
            bool saved = Kernel.Instance.Get<IPatchCampaignTemplateService>().Save(template);
            Console.WriteLine(saved ? $"template {template.ID} saved" : "not saved (see PatchAutomation.log)");
            return saved ? 0 : 1;
        }
        if (args.Length == 3 && args[0] == "queue")
        {
            var template = Kernel.Instance.Get<IPatchCampaignTemplateService>().GetById(int.Parse(args[1]), true);
            if (template == null)
            {
                Console.WriteLine("no template " + args[1]);
                return 1;
            }
            var type = (CommandType)Enum.Parse(typeof(CommandType), args[2], true);
            bool queued = Kernel.Instance.Get<ICommandFactory>().CreatePatchCampaignTemplateCommand(template, type);
            Console.WriteLine(queued ? $"queued {type} for template {template.Name}" : "not queued (see PatchAutomation.log)");
            return queued ? 0 : 1;
        }
        if (args.Length == 1 && args[0] == "run")
        {
            var waiting = commands.GetByStatus(CommandStatus.Unresolved).Select(c => c.ID).ToList();
            int lastId = commands.GetByCriteria("1 = 1 ORDER BY e.PatchAutomationCommand_Idn DESC", false).Select(c => c.ID).FirstOrDefault();
            int ran = new PatchAutomationCommandDispatcher(commands).RunDueCommands();
            Console.WriteLine($"{ran} command(s) run");
            foreach (var c in commands.GetByCriteria("(e.PatchAutomationCommand_Idn > @1 OR e.Status <> @2) ORDER BY e.LastSavedDate", false, lastId, (int)CommandStatus.Unresolved)
                                      .Where(c => c.ID > lastId || waiting.Contains(c.ID)))
                Console.WriteLine($"  {c.ID} {c.Name.Split('.').Last()} receiver {c.ReceiverId}: {c.Status} {(c.Status == CommandStatus.NotExecuted ? c.Notes : "")}");
            return 0;
        }
        if (args.Length >= 1 && args[0] == "campaign")
            return Campaign.Run(args.Length > 1 ? int.Parse(args[1]) : 120);
        Console.WriteLine("usage: template <name> <computerIdn> | queue <templateId> <Create|Edit|Delete|Pause|Resume|CreatePatchCampaign> | run | campaign [seconds]");
        return 2;
    }
}
