/*
 * Drives the patch-automation services end to end against a seeded database. SampleCore is built
 * once for the test class. It clears the campaign tables and inserts two computers, a directory
 * object, a scope and one bulletin in a custom group. Each test gets its services from the shared
 * kernel, queues commands through the factory or a service, and runs them with the dispatcher,
 * passing a later clock when a step's run time must have passed. Results are read back as command
 * statuses and notes, campaign, step and template states, and the static list of started scheduler
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.SoftwareDistribution.Business;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Alert;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using Xunit;
using Campaign = Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Tests
{
    /// <summary>
    /// The sample core the jobs run against: two computers and one bulletin in a custom group, on a
    /// patch-automation schema emptied first (queued commands run against the whole table). Disposed
    /// after the tests, it disposes the kernel, whose cache pruner timer would otherwise still be live
    /// when the test domain unloads.
    /// </summary>
    public class SampleCore : IDisposable
    {
        /// <summary>
        /// Fixed keys for the seeded rows; BulletinGroup and ScopeA share a value but key different
        /// tables, and each row is deleted before it is inserted so the fixture can run again on
        /// the same database.
        /// </summary>
        public const int ComputerA = 9101, ComputerB = 9102, BulletinGroup = 9100, ScopeA = 9100;
        /// <summary>
        /// Identity values handed back by ExecuteInsert, so they can differ between runs and tests
        /// read them from the fixture.
        /// </summary>
        public readonly int BulletinId, DirectoryObjectB;

        public SampleCore()
        {
            var db = DBCache.db;
            // In this delete order, step-level rows come before their steps, steps before
            // campaigns and campaigns before templates.
            foreach (var table in new[] { "PatchAutomationCommand", "PatchCampaignAlert", "PatchCampaignStepComputerVulnerability", "PatchCampaignStepVulnerability",
                                          "PatchCampaignStepComputer", "PatchCampaignStep", "PatchCampaign", "PatchCampaignTemplate", "DetectedVulnerability" })
                db.ExecuteNonQueryP("DELETE FROM " + table);
            db.ExecuteNonQueryP("DELETE FROM CustomGroupVulnerability WHERE CustomGroup_Idn = ?", BulletinGroup);
            db.ExecuteNonQueryP("DELETE FROM Vulnerability WHERE Vul_ID = ?", "PA-TEST-001");
            // Each computer gets rows in Computer, Operating_System, TCP and the inventory status
            // table; the reporting test reads the address, owner and OS type back from these.
            foreach (var (id, name, ip) in new[] { (ComputerA, "pa-test-a", "127.0.0.11"), (ComputerB, "pa-test-b", "127.0.0.12") })
            {
                foreach (var table in new[] { "Computer", "Operating_System", "TCP", "CyviVia" })
                    db.ExecuteNonQueryP("DELETE FROM " + table + " WHERE Computer_Idn = ?", id);
                db.ExecuteNonQueryP("INSERT INTO Computer (Computer_Idn, DisplayName, DeviceName, QualifiedUser) VALUES (?, ?, ?, ?)", id, name, name, "LOCAL\\tester");
                db.ExecuteNonQueryP("INSERT INTO Operating_System (Computer_Idn, OSType) VALUES (?, ?)", id, "Windows 10");
                db.ExecuteNonQueryP("INSERT INTO TCP (Computer_Idn, Address) VALUES (?, ?)", id, ip);
                db.ExecuteNonQueryP("INSERT INTO CyviVia (Computer_Idn, RebootNeeded, FileDate) VALUES (?, 0, ?)", id, DateTime.Now);
            }
            // The directory object's canonical name matches computer B, and a target of this
            // object resolves to computer B in the lookup test.
            db.ExecuteNonQueryP("DELETE FROM APM_POLICY_USERS WHERE CANONICAL_NAME = ?", "example.test/pa-test-b");
            DirectoryObjectB = db.ExecuteInsert("APM_POLICY_USERS", new[] { "CANONICAL_NAME", "OBJECT_TYPE", "USER_NAME" },
                new object[] { "example.test/pa-test-b", 1, "CN=pa-test-b,OU=Workstations,DC=example,DC=test" });
            db.ExecuteNonQueryP("DELETE FROM ScopeComputer WHERE Scope_Idn = ?", ScopeA);
            // The scope holds only computer A.
            db.ExecuteNonQueryP("INSERT INTO ScopeComputer (Scope_Idn, Computer_Idn) VALUES (?, ?)", ScopeA, ComputerA);
            // The bulletin is published a day back and put in BulletinGroup, the group every test
            // template draws its content from.
            BulletinId = db.ExecuteInsert("Vulnerability", new[] { "Name", "Vul_ID", "Type", "Status", "Severity", "Platform", "Category", "PublishDate" },
                new object[] { "Sample bulletin", "PA-TEST-001", 1, 1, 3, "Windows", "Security", DateTime.Now.AddDays(-1) });
            db.ExecuteNonQueryP("INSERT INTO CustomGroupVulnerability (CustomGroup_Idn, Member_Idn) VALUES (?, ?)", BulletinGroup, BulletinId);
        }

        public void Dispose() => Kernel.Instance.Dispose();
    }

    public class PatchAutomationTests : IClassFixture<SampleCore>
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so these are resolved from the shared
        /// kernel once per test, while the fixture arrives through the constructor.
        /// </summary>
        private readonly ICommandFactory _factory = Kernel.Instance.Get<ICommandFactory>();
        private readonly IPatchAutomationCommandService _commands = Kernel.Instance.Get<IPatchAutomationCommandService>();
        private readonly IPatchCampaignTemplateService _templates = Kernel.Instance.Get<IPatchCampaignTemplateService>();
        private readonly IPatchCampaignService _campaigns = Kernel.Instance.Get<IPatchCampaignService>();
        private readonly IPatchCampaignStepService _steps = Kernel.Instance.Get<IPatchCampaignStepService>();
        private readonly IPatchCampaignStepVulnerabilityService _stepVulnerabilities = Kernel.Instance.Get<IPatchCampaignStepVulnerabilityService>();
        private readonly PatchAutomationCommandDispatcher _dispatcher;

        private readonly SampleCore _core;

        public PatchAutomationTests(SampleCore core)
        {
            _core = core;
            _dispatcher = new PatchAutomationCommandDispatcher(_commands);
        }

        private static int NewTargets(int computerIdn, string name)
        {
            var targets = new ETargets { Name = name };
            targets.Add(ETargets.Machine, computerIdn, name);
            // A non-empty result from SaveToDB is taken as success; the ID it assigns becomes the
            // step's Targets_Idn.
            Assert.NotEqual("", targets.SaveToDB());
            return targets.ID;
        }

        /// <summary>
        /// Builds a single-patch template over BulletinGroup with automatic content and the given
        /// DelayedDays, one step per tuple with RunOrder 1, 2 and so on in argument order, each
        /// targeting one computer, and saves it.
        /// </summary>
        private PatchCampaignTemplate NewTemplate(string name, int delayedDays, params (int computer, TimeSpan runTime)[] steps)
        {
            var template = new PatchCampaignTemplate { Name = name };
            var config = template.PatchCampaignConfiguration;
            config.Type = PatchCampaignType.PatchCampaignSinglePatch;
            config.GroupIDs = new List<int> { SampleCore.BulletinGroup };
            config.AutomaticallyAddContent = true;
            config.DelayedDays = delayedDays;
            int order = 1;
            foreach (var (computer, runTime) in steps)
                config.PatchSteps.Add(new PatchCampaignStepTemplate
                {
                    Name = "Step " + order, RunOrder = order++, RunTime = runTime, Targets_Idn = NewTargets(computer, name + " targets " + order)
                });
            Assert.True(_templates.Save(template));
            return template;
        }

        /// <summary>
        /// Matches command names ending in a dot and the type name, newest identity first; First
        /// throws when no such command exists.
        /// </summary>
        private PatchAutomation.Domain.Execution.PatchAutomationCommand LastCommand(string typeName)
            => _commands.GetByCriteria("e.Name LIKE @1 ORDER BY e.PatchAutomationCommand_Idn DESC", false, "%." + typeName).First();

        /// <summary>
        /// Single fails if the template has no campaign or more than one, so the edit test also
        /// shows the old campaign was replaced rather than added to.
        /// </summary>
        private Campaign CampaignOf(PatchCampaignTemplate template) => _campaigns.GetAllByCampaignTemplateId(template.ID).Single();

        private PatchCampaignStep Step(Campaign campaign, int runOrder) => _steps.GetByCampaign(campaign.ID).Single(s => s.RunOrder == runOrder);

        /// <summary>
        /// Marks every machine of the task with return code 0, as an agent reporting success would;
        /// validation and processing then count the step as deployed.
        /// </summary>
        private static void AgentReports(int taskId) =>
            DBCache.db.ExecuteNonQueryP("UPDATE LD_TASK_MACHINE SET MAC_RETCODE = 0 WHERE LD_TASK_IDN = ?", taskId);

        [Fact]
        public void Template_is_created_paused_resumed_and_deleted_and_a_refused_command_says_why()
        {
            var template = NewTemplate("PA1 template", 30, (SampleCore.ComputerA, TimeSpan.FromHours(1)));

            // Create leaves the template in Draft while already producing its single campaign.
            Assert.True(_factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create));
            _dispatcher.RunDueCommands();
            Assert.Equal(TemplateState.Draft, _templates.GetById(template.ID, true).State);
            Assert.Equal(CommandStatus.Success, LastCommand(nameof(CreatePatchCampaignCommand)).Status);
            Assert.Single(_campaigns.GetAllByCampaignTemplateId(template.ID));

            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Pause);
            _dispatcher.RunDueCommands();
            Assert.Equal(TemplateState.Paused, _templates.GetById(template.ID, true).State);

            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Resume);
            _dispatcher.RunDueCommands();
            Assert.Equal(TemplateState.Active, _templates.GetById(template.ID, true).State);

            // Resuming an already Active template is refused: the command ends NotExecuted and its
            // notes name the receiver's state.
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Resume);
            _dispatcher.RunDueCommands();
            var refused = LastCommand(nameof(ResumePatchCampaignTemplateCommand));
            Assert.Equal(CommandStatus.NotExecuted, refused.Status);
            Assert.Contains("Receiver State:Active", refused.Notes);

            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Delete);
            _dispatcher.RunDueCommands();
            // Delete removes the template row, so the lookup returns null.
            Assert.Null(_templates.GetById(template.ID, true));
        }

        [Fact]
        public void Campaign_runs_both_steps_through_deploy_validate_approve_and_finalizes()
        {
            var template = NewTemplate("PA2 template", 0, (SampleCore.ComputerA, TimeSpan.FromHours(1)), (SampleCore.ComputerB, TimeSpan.FromHours(1)));
            // One RunDueCommands call runs all three queued commands; ending Active shows the
            // resume was applied after the pause.
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create);
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Pause);
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Resume);
            _dispatcher.RunDueCommands();
            Assert.Equal(TemplateState.Active, _templates.GetById(template.ID, true).State);

            // Created and started at its start date: step 1 deployed to computer A.
            var campaign = CampaignOf(template);
            Assert.Equal(RunState.Enabled, campaign.State);
            var step1 = Step(campaign, 1);
            Assert.Equal(RunState.InProgress, step1.State);
            Assert.Equal(new[] { SampleCore.ComputerA }, _campaigns.LoadComputerIdnsFromTask(step1.TaskId.Value));
            // Deploying the step starts its task through the scheduler, which records it in the
            // static StartedTasks list.
            Assert.Contains(SchedulerService.StartedTasks, t => t.TaskId == step1.TaskId);
            Assert.Equal(RunState.NotStarted, Step(campaign, 2).State);

            // The agent reports; at the end of the step's run time it is validated and waits for approval.
            AgentReports(step1.TaskId.Value);
            // The clock passed is 61 minutes ahead, just past the step's one-hour run time, so
            // validation falls due; the step then sits in Quarantine until approved.
            _dispatcher.RunDueCommands(DateTime.Now.AddMinutes(61));
            Assert.Equal(RunState.Quarantine, Step(campaign, 1).State);
            Assert.Equal(AcceptanceCriteria.Passed, _stepVulnerabilities.GetByStepId(step1.ID).Single().AcceptanceCriteria);

            // Approved: step 1 completes, its bulletin moves on and step 2 deploys to computer B.
            _steps.CreateApproveStepCommand(Step(campaign, 1));
            _dispatcher.RunDueCommands();
            Assert.Equal(RunState.Completed, Step(campaign, 1).State);
            var step2 = Step(campaign, 2);
            Assert.Equal(RunState.InProgress, step2.State);
            Assert.Equal("PA-TEST-001", _stepVulnerabilities.GetByStepId(step2.ID).Single().Vul_ID);
            Assert.Contains(SchedulerService.StartedTasks, t => t.TaskId == step2.TaskId);

            // Finalizing the campaign while step 2 runs is refused.
            _factory.CreatePatchCampaignCommand(CampaignOf(template), CommandType.Finalize);
            _dispatcher.RunDueCommands();
            var refused = LastCommand(nameof(FinalizePatchCampaignCommand));
            Assert.Equal(CommandStatus.NotExecuted, refused.Status);
            Assert.Contains("Receiver State:Enabled", refused.Notes);

            // Step 2 validated and approved: the last step queues the campaign's finalize.
            AgentReports(step2.TaskId.Value);
            _dispatcher.RunDueCommands(DateTime.Now.AddMinutes(61));
            // Approving the last step queues the campaign's finalize, which this same dispatch
            // runs, setting Completed and an end date.
            _steps.CreateApproveStepCommand(Step(campaign, 2));
            _dispatcher.RunDueCommands();
            Assert.Equal(RunState.Completed, Step(campaign, 2).State);
            var finished = CampaignOf(template);
            Assert.Equal(RunState.Completed, finished.State);
            Assert.NotNull(finished.EndDate);
        }

        [Fact]
        public void Manual_start_of_a_campaign_whose_due_step_never_ran_starts_the_step()
        {
            var template = NewTemplate("PA2 manual start template", 0, (SampleCore.ComputerA, TimeSpan.FromHours(1)));
            // With automatic content off, the saved template gives the step no bulletin when the
            // campaign starts.
            template.PatchCampaignConfiguration.AutomaticallyAddContent = false;
            Assert.True(_templates.Save(template));
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create);
            _dispatcher.RunDueCommands();

            // Without content the step's start pauses the campaign: the step waits to be started again.
            var campaign = CampaignOf(template);
            Assert.Equal(CommandStatus.Success, LastCommand(nameof(PausePatchCampaignCommand)).Status);
            var step = Step(campaign, 1);
            Assert.Equal(RunState.Cancelled, step.State);

            // The console adds the bulletin to the step and starts the campaign now.
            Assert.True(_stepVulnerabilities.BulkInsert(new List<PatchCampaignStepVulnerability> { new PatchCampaignStepVulnerability
                { PatchCampaign_Idn = campaign.ID, PatchCampaignStep_Idn = step.ID, Name = "Sample bulletin", Vul_ID = "PA-TEST-001", Vulnerability_Idn = _core.BulletinId } }));
            Assert.True(_campaigns.CreateStartCommand(campaign));
            _dispatcher.RunDueCommands();
            // A manual start reports Completed, where other commands here report Success, Finished
            // or OperationComplete; each check uses the status its own command type sets.
            Assert.Equal(CommandStatus.Completed, LastCommand(nameof(ManualStartPatchCampaignCommand)).Status);
            step = Step(campaign, 1);
            Assert.Equal(RunState.InProgress, step.State);
            Assert.Contains(SchedulerService.StartedTasks, t => t.TaskId == step.TaskId);
        }

        [Fact]
        public void Pause_holds_the_waiting_step_of_a_running_campaign_until_it_is_started_again()
        {
            var template = NewTemplate("PA2 pause template", 0, (SampleCore.ComputerA, TimeSpan.FromHours(1)), (SampleCore.ComputerB, TimeSpan.FromHours(1)));
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create);
            _dispatcher.RunDueCommands();
            var campaign = CampaignOf(template);
            var step1 = Step(campaign, 1);
            Assert.Equal(RunState.InProgress, step1.State);

            // Pausing a running campaign leaves step 1 InProgress but puts the waiting step 2 in
            // Cancelled.
            Assert.True(_campaigns.CreatePauseCommand(campaign));
            _dispatcher.RunDueCommands();
            Assert.Equal(CommandStatus.Success, LastCommand(nameof(PausePatchCampaignCommand)).Status);
            Assert.Equal(RunState.Cancelled, Step(campaign, 2).State);

            // Step 1 is validated and approved; the paused step 2 does not start.
            AgentReports(step1.TaskId.Value);
            _dispatcher.RunDueCommands(DateTime.Now.AddMinutes(61));
            _steps.CreateApproveStepCommand(Step(campaign, 1));
            _dispatcher.RunDueCommands();
            Assert.Equal(RunState.Completed, Step(campaign, 1).State);
            // Step 2 stays Cancelled after step 1 completes, so approval does not start a paused
            // step.
            Assert.Equal(RunState.Cancelled, Step(campaign, 2).State);

            // Started again (resumed), step 2 deploys.
            Assert.True(_campaigns.CreateStartCommand(CampaignOf(template)));
            _dispatcher.RunDueCommands();
            var step2 = Step(campaign, 2);
            Assert.Equal(RunState.InProgress, step2.State);
            Assert.Contains(SchedulerService.StartedTasks, t => t.TaskId == step2.TaskId);
        }

        [Fact]
        public void Edit_replaces_the_running_campaign_with_one_that_starts()
        {
            var template = NewTemplate("PA1 edit template", 0, (SampleCore.ComputerA, TimeSpan.FromHours(1)));
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create);
            _dispatcher.RunDueCommands();
            int replaced = CampaignOf(template).ID;

            // The step template's run time is changed and saved before the Edit command, which
            // finishes with OperationComplete.
            template.PatchCampaignConfiguration.PatchSteps[0].RunTime = TimeSpan.FromHours(2);
            Assert.True(_templates.Save(template));
            Assert.True(_factory.CreatePatchCampaignTemplateCommand(template, CommandType.Edit));
            _dispatcher.RunDueCommands();
            Assert.Equal(CommandStatus.OperationComplete, LastCommand(nameof(EditPatchCampaignTemplateCommand)).Status);
            var campaign = CampaignOf(template);
            // The edit replaces the campaign: a new ID, Enabled, and its step running with the
            // two-hour run time.
            Assert.NotEqual(replaced, campaign.ID);
            Assert.Equal(RunState.Enabled, campaign.State);
            var step = Step(campaign, 1);
            Assert.Equal((RunState.InProgress, TimeSpan.FromHours(2)), (step.State, step.PatchCampaignStepTemplate.RunTime));
            Assert.Contains(SchedulerService.StartedTasks, t => t.TaskId == step.TaskId);
        }

        [Fact]
        public void Vulnerabilities_of_a_running_step_and_of_all_active_steps_are_processed()
        {
            // A one-day run time, with no later clock passed, keeps the step InProgress throughout
            // this test.
            var template = NewTemplate("PA4 template", 0, (SampleCore.ComputerA, TimeSpan.FromDays(1)));
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create);
            _dispatcher.RunDueCommands();
            var step = Step(CampaignOf(template), 1);
            Assert.Equal(RunState.InProgress, step.State);
            AgentReports(step.TaskId.Value);

            // Two processing commands are queued: one for this step and one with no receiver that
            // goes over all active steps.
            Assert.True(_steps.CreateProcessStepComand(step));
            Assert.True(_factory.CreateNoReceiverCommand(CommandType.ProcessPatchCampaignStep));
            _dispatcher.RunDueCommands();

            Assert.Equal(CommandStatus.Finished, LastCommand(nameof(ProcessPatchCampaignStepVulnerabilitiesCommand)).Status);
            Assert.Equal(CommandStatus.Finished, LastCommand(nameof(ProcessAllActiveStepsVulnerabilities)).Status);
            var vulnerability = _stepVulnerabilities.GetByStepId(step.ID).Single();
            Assert.Equal(100, vulnerability.DeploymentSuccessRate);
            // Processing alone gives a deployment rate of 100 for the bulletin and the step but
            // leaves AcceptanceCriteria NotDefined; Passed appears only after validation, as in
            // the campaign run test.
            Assert.Equal(AcceptanceCriteria.NotDefined, vulnerability.AcceptanceCriteria);
            Assert.Equal(100, _steps.GetById(step.ID).DeploymentSuccessRate);
            var alerts = Kernel.Instance.Get<Alerting.IAlertService>().GetAlertsForCampaignStep(step.ID).Select(a => a.AlertType).ToList();
            // Two processing commands went over the step, and exactly two succeeded alerts are
            // expected for it.
            Assert.Equal(2, alerts.Count(a => a == AlertType.ProcessVulnerabilitiesSucceeded));
        }

        [Fact]
        public void Dispatcher_run_waits_for_a_commands_start_time_processes_active_steps_and_stops_on_signal()
        {
            var template = NewTemplate("PA5 template", 30, (SampleCore.ComputerA, TimeSpan.FromHours(1)));
            DateTime startTime = DateTime.Now.AddSeconds(2);
            // The pause is queued to start two seconds from now, so the run loop must wait for it.
            Assert.True(_factory.CreatePatchCampaignTemplateCommand(template, CommandType.Pause, startTime));
            // Highest existing ProcessAllActiveStepsVulnerabilities ID, or 0 through
            // DefaultIfEmpty when there is none, to tell a command queued during this run from
            // older ones.
            int lastProcessing = _commands.GetByCriteria("e.Name LIKE @1", false, "%." + nameof(ProcessAllActiveStepsVulnerabilities)).Select(c => c.ID).DefaultIfEmpty().Max();

            // RunUntilStopped blocks, so it runs on its own thread until the STOP signal below.
            var run = new System.Threading.Thread(() => _dispatcher.RunUntilStopped(TimeSpan.FromHours(1)));
            run.Start();
            var pause = LastCommand(nameof(PausePatchCampaignTemplateCommand));
            // Polls the pause command up to 100 times at 100 ms, about ten seconds, until it
            // leaves Unresolved.
            for (int i = 0; i < 100 && pause.Status == CommandStatus.Unresolved; i++)
            {
                System.Threading.Thread.Sleep(100);
                pause = _commands.GetById(pause.ID);
            }
            // Signals the dispatcher loop to stop; Join must return within ten seconds or the
            // assertion fails.
            Common.DispatcherController.SendCommandAction(Common.DispatcherCommands.STOP);
            Assert.True(run.Join(TimeSpan.FromSeconds(10)));

            Assert.Equal(CommandStatus.Finished, pause.Status);
            // The command was saved no earlier than its start time, with one millisecond allowed
            // below it.
            Assert.True(pause.LastSavedDate >= startTime.AddMilliseconds(-1));
            Assert.Equal(TemplateState.Paused, _templates.GetById(template.ID, true).State);
            var processing = LastCommand(nameof(ProcessAllActiveStepsVulnerabilities));
            // A higher ID shows that the run loop queued and finished its own pass over all active
            // steps.
            Assert.True(processing.ID > lastProcessing);
            Assert.Equal(CommandStatus.Finished, processing.Status);
        }

        [Fact]
        public void Console_views_show_the_campaign_steps_devices_vulnerabilities_and_affected_computers()
        {
            var template = NewTemplate("PA6 template", 0, (SampleCore.ComputerA, TimeSpan.FromDays(1)));
            _factory.CreatePatchCampaignTemplateCommand(template, CommandType.Create);
            _dispatcher.RunDueCommands();
            var reporting = Kernel.Instance.Get<IPatchCampaignReportingService>();

            var campaign = reporting.GetPatchCampaignModels(template).Single().Campaign;
            var step = reporting.GetPatchCampaignStepModels(campaign).Single().Step;
            Assert.Equal(RunState.InProgress, step.State);
            var device = reporting.GetPatchCampaignDeviceModels(step.ID).Single();
            // Address, owner and OS come from the TCP, Computer and Operating_System rows seeded
            // for computer A.
            Assert.Equal(("127.0.0.11", "LOCAL\\tester", "Windows 10"), (device.IpAddress, device.Owner, device.OS));
            var vulnerability = reporting.GetPatchCampaignVulnerabilityModels(step.ID, campaign).Single();
            Assert.Equal("PA-TEST-001", vulnerability.VulId);
            var affected = Kernel.Instance.Get<IPatchCampaignStepAffectedComputersService>().GetStepAffectedComputersStatusForVul(step.ID, _core.BulletinId);
            // Before the agent reports, computer A needs action for the bulletin; after processing
            // it shows Completed and a rate of 100.
            Assert.Equal(AffectedComputersStatus.ActionNeeded, affected.PatchCampaignStepAffectedComputersList.Single().AffectedComputersStatus);

            AgentReports(step.TaskId.Value);
            _steps.CreateProcessStepComand(_steps.GetById(step.ID));
            _dispatcher.RunDueCommands();
            Assert.Equal(100, reporting.GetPatchCampaignVulnerabilityModels(step.ID, campaign).Single().DeploymentSuccessRate);
            affected = Kernel.Instance.Get<IPatchCampaignStepAffectedComputersService>().GetStepAffectedComputersStatusForVul(step.ID, _core.BulletinId);
            Assert.Equal(AffectedComputersStatus.Completed, affected.PatchCampaignStepAffectedComputersList.Single().AffectedComputersStatus);
        }

        [Fact]
        public void Lookups_resolve_targets_keep_filters_check_rights_and_send_mail()
        {
            var targets = new ETargets { Name = "PA6 targets" };
            targets.Add(ETargets.Machine, SampleCore.ComputerA, "pa-test-a");
            targets.Add(ETargets.LdapObject, _core.DirectoryObjectB, "pa-test-b");
            targets.Add(ETargets.Scope, SampleCore.ScopeA, "scope");
            // Targets resolve in order and keep duplicates: the machine gives A, the directory
            // object gives B and the scope gives A again.
            Assert.Equal(new[] { SampleCore.ComputerA, SampleCore.ComputerB, SampleCore.ComputerA },
                Kernel.Instance.Get<ITargetsService>().GetTargetsToComputer(targets).Select(m => m.Id).ToArray());

            var filters = Kernel.Instance.Get<IFilterDefinitionService>();
            // GetByIdOrCreate(0) returns a new filter; once saved and read back by its ID it is
            // marked as a patch campaign filter.
            var filter = filters.GetByIdOrCreate(0);
            filter.Name = "PA6 filter";
            Assert.True(filters.Save(filter));
            Assert.True(filters.GetByIdOrCreate(filter.ID).IsPatchCampaignFilter);
            // Deletes by name, so filters with this name left by earlier runs go too.
            filters.DeleteFilters(filters.GetAll().Where(f => f.Name == "PA6 filter").ToList());
            Assert.DoesNotContain(filters.GetAll(), f => f.Name == "PA6 filter");

            // Console user 9100 gets only the viewer right, so the rights checks report view but
            // not edit or deploy.
            DBCache.db.ExecuteNonQueryP("DELETE FROM ConsoleUserRight WHERE ConsoleUser_Idn = ?", 9100);
            DBCache.db.ExecuteNonQueryP("INSERT INTO ConsoleUserRight (ConsoleUser_Idn, RightName) VALUES (?, ?)", 9100, "LDMS_RIGHTS_PATCH_VIEWER");
            try
            {
                DBCache.CurrentUserIdn = 9100;
                Assert.Equal((true, false, false), (Utils.HasViewRights, Utils.HasEditRights, Utils.HasDeployRights));
            }
            finally
            {
                // The current user goes back to 1 even when the assertion fails, so later tests
                // run as that user.
                DBCache.CurrentUserIdn = 1;
            }

            // A GUID in the subject picks this run's message out of the sink's mail folder.
            string subject = "PA6 test mail " + Guid.NewGuid();
            // The repository root is five directories above the test binaries; the sink script,
            // its pid file and the mail folder sit under it.
            string root = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            // A sink that is already running, shown by its pid file, is left running afterwards.
            bool sinkWasRunning = System.IO.File.Exists(System.IO.Path.Combine(root, "run/smtpsink.pid"));
            Sink(root, "start 587");
            try
            {
                Assert.True(new Notifications.NotificationService().SendTestEmail(new[] { "admin@localhost" }, subject, "body", "pa@localhost", "127.0.0.1", 587, false, "", ""));
                Assert.Contains(System.IO.Directory.GetFiles(System.IO.Path.Combine(root, "run/mail"), "*.eml"), f => System.IO.File.ReadAllText(f).Contains(subject));
            }
            finally
            {
                if (!sinkWasRunning)
                    Sink(root, "stop");
            }
            // Sending to port 2525, where no sink was started here, makes SendTestEmail return
            // false.
            Assert.False(new Notifications.NotificationService().SendTestEmail(new[] { "admin@localhost" }, subject, "body", "pa@localhost", "127.0.0.1", 2525, false, "", ""));
        }

        private static void Sink(string root, string args)
        {
            // Runs the sink script through bash from the root and waits for it to exit before
            // returning.
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "scripts/smtpsink.sh " + args) { WorkingDirectory = root, UseShellExecute = false }))
                p.WaitForExit();
        }

        [Fact]
        public void Recurrent_campaigns_start_on_the_second_Tuesday_plus_the_delay_and_download_time()
        {
            // The expected values are the month's second Tuesday plus the delay in days and the
            // time; with zero delay and time, the second Tuesday itself is returned at midnight.
            Assert.Equal(new DateTime(2026, 12, 10, 3, 0, 0), Utils.GetPatchTuesdayWithDelay(2026, 12, 2, TimeSpan.FromHours(3)));
            Assert.Equal(new DateTime(2027, 1, 12), Utils.GetPatchTuesdayWithDelay(2027, 1, 0, TimeSpan.Zero));
        }
    }
}
