/*
 * The console's part in a campaign run by the dispatcher program: what a console user sets up,
 * queues and then watches. The agents on WS-ALPHA and WS-BRAVO are played here too (marked
 * "[agent stand-in]"): the software-distribution stand-in only records a started task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.PatchManagement;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.Notifications;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;

/// <summary>
/// Sets up targets and a two-step campaign template, queues its commands, then polls the campaign's
/// reporting each second until it completes or the time runs out, playing the agents' reports for
/// steps in progress.
/// </summary>
internal static class Campaign
{
    private const int WsAlpha = 1, WsBravo = 2, BulletinGroup = 100;

    public static int Run(int seconds)
    {
        var commands = Kernel.Instance.Get<IPatchAutomationCommandService>();
        var factory = Kernel.Instance.Get<ICommandFactory>();
        var templates = Kernel.Instance.Get<IPatchCampaignTemplateService>();
        var targetsService = Kernel.Instance.Get<ITargetsService>();
        // Highest command id before this run, or 0 when none exist; the closing listing shows only
        // ids above it, the commands queued during this run.
        int firstCommand = commands.GetByCriteria("1 = 1 ORDER BY e.PatchAutomationCommand_Idn DESC", false).Select(c => c.ID).FirstOrDefault();

        Console.WriteLine($"rights of console user {DBCache.CurrentUserIdn}: view {Utils.HasViewRights}, edit {Utils.HasEditRights}, deploy {Utils.HasDeployRights}");
        // Both edit and deploy rights are needed; without them the run returns 1 before anything
        // is saved.
        if (!Utils.HasEditRights || !Utils.HasDeployRights)
            return 1;
        foreach (var filter in Kernel.Instance.Get<IFilterDefinitionService>().GetAll())
            Console.WriteLine($"filter {filter.ID} '{filter.Name}' (patch campaign filter: {filter.IsPatchCampaignFilter})");

        var settings = new EPatchSettings();
        // The test mail's result is only printed; a failed mail does not stop the campaign.
        bool mailed = new NotificationService().SendTestEmail(new[] { "admin@localhost" }, "Patch automation test mail", "Notification settings work.",
            settings.NotificationSettingsSenderAddress, settings.SMTPServer, settings.SMTPPort, settings.NotificationSettingsUseSSL, settings.NotificationSettingsUserName, settings.NotificationSettingsPassword);
        Console.WriteLine($"test mail to {settings.SMTPServer}:{settings.SMTPPort}: {(mailed ? "sent" : "failed (is scripts/smtpsink.sh started?)")}");

        // Step 1 targets WS-ALPHA, step 2 WS-BRAVO; what a directory object and a scope resolve to is shown too.
        var step1Targets = new ETargets { Name = "Campaign step 1 targets" };
        step1Targets.Add(ETargets.Machine, WsAlpha, "WS-ALPHA");
        var step2Targets = new ETargets { Name = "Campaign step 2 targets" };
        step2Targets.Add(ETargets.Machine, WsBravo, "WS-BRAVO");
        var directoryTargets = new ETargets { Name = "Directory object example.local/Workstations/WS-BRAVO" };
        // A missing directory object gives 0 as the id.
        directoryTargets.Add(ETargets.LdapObject, DBCache.db.ExecuteScalarP("SELECT APM_POLICY_USERS_IDN FROM APM_POLICY_USERS WHERE CANONICAL_NAME = ?", 0, "example.local/Workstations/WS-BRAVO"), "WS-BRAVO");
        var scopeTargets = new ETargets { Name = "Scope 1" };
        scopeTargets.Add(ETargets.Scope, 1, "Scope 1");
        // All four target sets are resolved to computers, but only the two step targets are saved
        // below.
        foreach (var targets in new[] { step1Targets, step2Targets, directoryTargets, scopeTargets })
            Console.WriteLine($"targets '{targets.Name}' -> computers {string.Join(", ", targetsService.GetTargetsToComputer(targets).Select(m => m.Name + " (" + m.Id + ")"))}");
        // Saving assigns the IDs that the step templates take as Targets_Idn, so this must happen
        // before the steps are built.
        step1Targets.SaveToDB();
        step2Targets.SaveToDB();

        var template = new PatchCampaignTemplate { Name = "Sample campaign " + DateTime.Now.ToString("HH:mm:ss") };
        var config = template.PatchCampaignConfiguration;
        config.Type = PatchCampaignType.PatchCampaignSinglePatch;
        config.GroupIDs = new List<int> { BulletinGroup };
        config.AutomaticallyAddContent = true;
        // order++ inside the initializer gives Step 1 RunOrder 1 and Step 2 RunOrder 2.
        int order = 1;
        foreach (var targets in new[] { step1Targets, step2Targets })
            config.PatchSteps.Add(new PatchCampaignStepTemplate
            {
                Name = "Step " + order, RunOrder = order++, RunTime = TimeSpan.FromSeconds(10), Targets_Idn = targets.ID,
                AutomaticApproval = true, EmailNotification = true, EmailRecipients = new List<string> { "admin@localhost" }
            });
        // A template that fails to save returns 1 before any command is queued.
        if (!templates.Save(template))
            return 1;
        Console.WriteLine($"template {template.ID} '{template.Name}' saved; queued Create: {factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create)}");
        // Its outcome shows in the closing command listing, with the notes printed when its status
        // is NotExecuted.
        Console.WriteLine($"queued Resume on the template, which is not paused: {factory.CreatePatchCampaignTemplateCommand(template, CommandType.Resume)}");

        var reporting = Kernel.Instance.Get<IPatchCampaignReportingService>();
        var affected = Kernel.Instance.Get<IPatchCampaignStepAffectedComputersService>();
        var stepVulnerabilities = Kernel.Instance.Get<IPatchCampaignStepVulnerabilityService>();
        string seen = null;
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            // The campaign may not exist until the Create command has been processed; until then
            // the loop only sleeps.
            var campaign = reporting.GetPatchCampaignModels(template).FirstOrDefault()?.Campaign;
            if (campaign != null)
            {
                var steps = campaign.Steps.OrderBy(s => s.RunOrder).ToList();
                // A signature of campaign state and step states in run order, e.g. "InProgress
                // Completed InProgress"; the detail block prints only when it differs from the
                // last one seen.
                string now = campaign.State + " " + string.Join(" ", steps.Select(s => s.State));
                if (now != seen)
                {
                    seen = now;
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss} campaign {campaign.ID} '{campaign.Name}': {campaign.State}");
                    foreach (var stepModel in reporting.GetPatchCampaignStepModels(campaign))
                    {
                        var step = stepModel.Step;
                        Console.WriteLine($"  step {step.RunOrder} '{step.Name}': {step.State}, task {step.TaskId}, deployment success {step.DeploymentSuccessRate}%");
                        foreach (var device in reporting.GetPatchCampaignDeviceModels(step.ID))
                            Console.WriteLine($"    device {device.DeviceName} {device.IpAddress} {device.Owner} {device.OS}: received {device.TotalPatchesReceived}, deployed {device.PatchesDeployed}, failed {device.PatchesFailed}, reboot needed {device.RebootNeeded}");
                        foreach (var vul in reporting.GetPatchCampaignVulnerabilityModels(step.ID, campaign))
                        {
                            Console.WriteLine($"    vulnerability {vul.VulId} '{vul.Name}': {vul.AcceptanceCriteria}, success {vul.DeploymentSuccessRate}% of {vul.TotalDeploys}, good reports {vul.GoodReports}/{vul.TotalReportingDevices}");
                            // First throws if the step has no vulnerability row with that Vul_ID.
                            int vulnerabilityIdn = stepVulnerabilities.GetByStepId(step.ID).First(v => v.Vul_ID == vul.VulId).Vulnerability_Idn;
                            foreach (var computer in affected.GetStepAffectedComputersStatusForVul(step.ID, vulnerabilityIdn).PatchCampaignStepAffectedComputersList)
                                Console.WriteLine($"      affected {computer.PatchCampaignDevice.DeviceName}: {computer.AffectedComputersStatus} ({computer.Patch})");
                        }
                    }
                }
                // The break follows the printing, so a completed campaign leaves seen starting
                // with "Completed".
                if (campaign.State == RunState.Completed)
                    break;
                // Only steps in progress that already have a task get agent reports on this pass.
                foreach (var step in steps.Where(s => s.State == RunState.InProgress && s.TaskId.HasValue))
                    AgentsReport(step.TaskId.Value, step.ID);
            }
            System.Threading.Thread.Sleep(1000);
        }

        // @1 is bound to firstCommand, and the ordering lists the new commands in the order they
        // were queued.
        foreach (var c in commands.GetByCriteria("e.PatchAutomationCommand_Idn > @1 ORDER BY e.PatchAutomationCommand_Idn", false, firstCommand))
            Console.WriteLine($"  command {c.ID} {c.Name.Split('.').Last()} receiver {c.ReceiverId}: {c.Status} {(c.Status == CommandStatus.NotExecuted ? c.Notes : "")}");
        // Exit 0 only when the last state seen was Completed; running out of time or never seeing
        // the campaign gives 1.
        return seen != null && seen.StartsWith(RunState.Completed.ToString()) ? 0 : 1;
    }

    /// <summary>[agent stand-in] The agents of the task's computers report the patches installed and the application monitor a good report.</summary>
    private static void AgentsReport(int taskId, int stepId)
    {
        // Computers of the task whose return code is still 1001.
        var waiting = DBCache.db.ExecuteDataTableP("SELECT COMPUTER_IDN FROM LD_TASK_MACHINE WHERE LD_TASK_IDN = ? AND MAC_RETCODE = 1001", taskId).Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToInt32(r[0])).ToList();
        foreach (int computer in waiting)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} [agent stand-in] computer {computer} reports task {taskId} done");
            // Setting the code to 0 removes the computer from the next poll's waiting list, so
            // each computer reports once per task.
            DBCache.db.ExecuteNonQueryP("UPDATE LD_TASK_MACHINE SET MAC_RETCODE = 0 WHERE LD_TASK_IDN = ? AND COMPUTER_IDN = ?", taskId, computer);
            // Each computer gets one good and no bad report for each vulnerability of the step.
            foreach (System.Data.DataRow vul in DBCache.db.ExecuteDataTableP("SELECT Vul_ID FROM PatchCampaignStepVulnerability WHERE PatchCampaignStep_Idn = ?", stepId).Rows)
                DBCache.db.ExecuteNonQueryP("INSERT INTO AppMonReport (Computer_Idn, Vul_ID, GoodReports, BadReports, FirstReportDate, LastReportDate) VALUES (?, ?, 1, 0, ?, ?)",
                    computer, Convert.ToString(vul[0]), DateTime.Now, DateTime.Now);
        }
    }
}
