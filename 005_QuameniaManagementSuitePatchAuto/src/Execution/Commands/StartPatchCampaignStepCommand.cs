/*
 * Starts one patch campaign step as a serializable command. CanExecute checks the receiver's
 * state, and ExecuteInternal then loads the step's valid scan vulnerabilities. When there are
 * none, it schedules a pause of the whole campaign. Otherwise it computes the step's run state and
 * saves it with a start date. Only when that state is InProgress does it create the campaign's
 * repair task group (first step only), build, target and start a repair task filtered to those
 * vulnerabilities, optionally send an email, schedule a validate command after the template's run
 * time, and raise an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Common.Resources;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.SoftwareDistribution.Business;
using CyviVia.SWD.Package.Data;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.Notifications;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using PatchAutomationResources = Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation;
using SwdTask = CyviVia.ManagementSuite.SoftwareDistribution.Business.Task;
using SwdTarget = CyviVia.ManagementSuite.SoftwareDistribution.Business.Target;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    /// This command takes care of the process of starting a Patch Campaign Step.
    /// </summary>
    [Serializable]
    public class StartPatchCampaignStepCommand : PatchCampaignStepCommand, IStartPatchCampaignStepCommand
    {
        /// <summary>
        /// Every service is pulled from the static IoC kernel by a field initializer, so both
        /// constructors, including the deserialization one, get their own resolved instances.
        /// </summary>
        private readonly IPatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService = IoC.Kernel.Instance.Get<IPatchCampaignStepVulnerabilityService>();
        private readonly IPatchCampaignStepService _patchCampaignStepService = IoC.Kernel.Instance.Get<IPatchCampaignStepService>();
        private readonly IPatchAutomationCommandService _patchAutomationCommandService = IoC.Kernel.Instance.Get<IPatchAutomationCommandService>();
        private readonly IPatchCampaignService _patchCampaignService = IoC.Kernel.Instance.Get<IPatchCampaignService>();
        private readonly ITaskService _taskService = IoC.Kernel.Instance.Get<ITaskService>();
        private readonly IPatchCampaignTemplateService _patchCampaignTemplateService = IoC.Kernel.Instance.Get<IPatchCampaignTemplateService>();
        private readonly IPatchCampaignStepComputerVulnerabilityService _patchCampaignStepComputerVulnerabilityService = IoC.Kernel.Instance.Get<IPatchCampaignStepComputerVulnerabilityService>();
        private readonly IPatchCampaignStepComputerService _patchCampaignStepComputerService = IoC.Kernel.Instance.Get<IPatchCampaignStepComputerService>();
        private readonly IAlertService _alertService = IoC.Kernel.Instance.Get<IAlertService>();
        private readonly ICommandFactory _commandFactory = IoC.Kernel.Instance.Get<ICommandFactory>();
        
        /// <summary>
        /// The given step becomes the command's receiver through the base class.
        /// </summary>
        public StartPatchCampaignStepCommand(PatchCampaignStep patchCampaignStep)
            : base(patchCampaignStep)
        {
        }

        /// <summary>
        /// Deserialization constructor; the service fields above are still filled by their
        /// initializers here.
        /// </summary>
        protected StartPatchCampaignStepCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        /// <summary>
        /// The check uses the PatchCampaignStart action even though this command starts a single
        /// step; a rejected state is logged as a warning and the command does not run.
        /// </summary>
        protected override bool CanExecute()
        {
            if (!Receiver.VerifyState(CommandAction.PatchCampaignStart))
            {
                PatchAutomationLog.Log.Warn($"{typeof(StartPatchCampaignStepCommand)} Command cannot run, receiver in invalid state: {ReceiverId} - Receiver State: {Receiver.State} - Command Action: {CommandAction.PatchCampaignStart}");
                return false;
            }

            return true;
        }

        protected override CommandStatus ExecuteInternal()
        {
            // The list is materialized once because it is both tested for emptiness and later
            // handed to CreateRepairTaskForStep, which takes a List.
            var validScanVulnerabilities = _patchCampaignStepVulnerabilityService.GetByStepId(ReceiverId, true).ToList();

            if (!validScanVulnerabilities.Any())
            {
                // With no valid vulnerabilities the step is neither saved nor started; a
                // PausePatchCampaign command for the parent campaign is scheduled for now, and
                // this command's status mirrors whether that scheduling succeeded.
                return CreatePauseCommand() == false ? CommandStatus.CommandFailed : CommandStatus.Completed;
            }

            // The step is saved with whatever state this returns, but task creation, email,
            // validation and alerting happen only for InProgress.
            var runState = Receiver.CalculateRunState();                                    

            // Saving first matters because CreateRepairTaskGroup copies the step's freshly set
            // StartDate onto the campaign.
            if (!SaveStep(runState))
            {
                PatchAutomationLog.Log.Error($"{nameof(StartPatchCampaignStepCommand)} couldn't save step for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.CommandFailed;
            }

            if (runState == RunState.InProgress)
            {
                // The group must exist before the task, since the task's userGroupId is read from
                // the campaign's RepairTaskGroup_Idn.
                if (!CreateRepairTaskGroup())
                {
                    PatchAutomationLog.Log.Warn($"{nameof(StartPatchCampaignStepCommand)} couldn't create repair task group for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                    return CommandStatus.CommandFailed;
                }

                if (!CreateRepairTaskForStep(validScanVulnerabilities))
                {
                    PatchAutomationLog.Log.Warn($"{nameof(StartPatchCampaignStepCommand)} couldn't create repair task for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                    return CommandStatus.CommandFailed;
                }

                PatchAutomationLog.Log.Info($"{nameof(StartPatchCampaignStepCommand)} Command successfully created for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                var patchCampaignStepTemplate = Receiver.PatchCampaignStepTemplate;

                // Email is optional per step template and is sent synchronously before validation
                // is scheduled.
                if (patchCampaignStepTemplate.EmailNotification)
                {
                    string separator = Environment.NewLine;
                    // The first format argument joins campaign and step names, e.g. campaign
                    // "March" and step "Pilot" give "March/Pilot"; the body concatenates three
                    // resource strings into one format string whose {0} is the newline and {1} the
                    // step name.
                    string emailSub = string.Format(PatchAutomationResources.Notification_Subject, PatchCampaign.Name + "/" + PatchCampaignStep.Name, PatchAutomationResources.Notification_Started);
                    string emailBody = string.Format(PatchAutomationResources.Notification_MessageHeader + PatchAutomationResources.Notification_StartedMessage + PatchAutomationResources.Notification_MessageSignature, separator, PatchCampaignStep.Name);

                    NotificationService service = new NotificationService();
                    service.SendEmail(patchCampaignStepTemplate.EmailRecipients, emailSub, emailBody, false);
                }

                // Validation is scheduled at local time now plus the template's RunTime, e.g. a
                // two-hour RunTime started at 10:00 gives 12:00; the alert is added only if that
                // scheduling succeeds.
                var startTime = DateTime.Now.Add(PatchCampaignStep.PatchCampaignStepTemplate.RunTime);
                if (CreateValidateCommand(startTime))
                {
                    PatchAutomationLog.Log.Info($"{nameof(StartPatchCampaignStepCommand)} Create validate command successfully created for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                    _alertService.AddAlert(AlertType.DeploymentStepStarted, ReceiverType.PatchCampaignStep, ReceiverId);
                    return CommandStatus.Completed;
                }

                PatchAutomationLog.Log.Warn($"{nameof(StartPatchCampaignStepCommand)} Create validate command failed created for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.CommandFailed;

            }

            // Any run state other than InProgress ends here as Completed, with only the state and
            // start date persisted.
            PatchAutomationLog.Log.Info($"{nameof(StartPatchCampaignStepCommand)} StartPatchCampaignCommand completed successfully for PatchCampaign {ReceiverName} (ID:{ReceiverId})");
            return CommandStatus.Completed;
        }

        /// <summary>
        /// Mutates the step's State and StartDate to local now, then returns the service's save
        /// result.
        /// </summary>
        private bool SaveStep(RunState runState)
        {
            PatchCampaignStep.State = runState;
            PatchCampaignStep.StartDate = DateTime.Now;

            return _patchCampaignStepService.Save(PatchCampaignStep as PatchCampaignStep);
        }

        private bool CreateValidateCommand(DateTime startTime)
        {
            // Returns whether the factory created the validate command for the given time.
            return _commandFactory.CreatePatchCampaignStepCommand(PatchCampaignStep as PatchCampaignStep, CommandType.ValidatePatchCampaignStep, startTime);
        }

        private bool CreatePauseCommand()
        {
            // Targets the parent campaign, not the step, and is scheduled for now.
            return _commandFactory.CreatePatchCampaignCommand(Receiver.PatchCampaign as Domain.PatchCampaign.Instance.PatchCampaign, CommandType.PausePatchCampaign, DateTime.Now);
        }

        private bool CreateRepairTaskGroup()
        {
            // Only the step with RunOrder 1 creates the group; later steps reuse the
            // RepairTaskGroup_Idn already stored on the campaign and return true without work. A
            // private campaign's group is owned by the configured console user, otherwise by owner
            // 1, and is named "template name - campaign name".
            if (Receiver.RunOrder == 1)
            {
                //Create the RepairTaskGroup (ETaskUserGroup)
                var repairTaskGroup = new ETaskUserGroup
                {
                    OwnerID = Receiver.PatchCampaign.PatchCampaignConfiguration.CampaignPrivate ? Receiver.PatchCampaign.PatchCampaignConfiguration.ConsoleUserId : 1,
                    Name = Receiver.PatchCampaign.PatchCampaignTemplate.Name + " - " + Receiver.PatchCampaign.Name,
                    parentID = RepairTaskGroupHelper.GetRepairTaskGroupParentID(Receiver.PatchCampaign.PatchCampaignConfiguration.CampaignPrivate, Receiver.PatchCampaign.PatchCampaignConfiguration.ConsoleUserId)
                };

                var saveResult = repairTaskGroup.SaveToDB();

                // An empty string from SaveToDB is treated as failure; any other result continues.
                if (saveResult.Equals(String.Empty))
                {
                    return false;
                }

                // The campaign is reloaded and reassigned to the receiver, so the group ID and
                // start date are written onto the fresh copy before it is saved.
                var patchCampaign = Receiver.PatchCampaign = _patchCampaignService.GetById(Receiver.PatchCampaign.ID, true);
                patchCampaign.RepairTaskGroup_Idn = repairTaskGroup.ID;
                patchCampaign.StartDate = PatchCampaignStep.StartDate;
                if (!_patchCampaignService.Save(Receiver.PatchCampaign as Domain.PatchCampaign.Instance.PatchCampaign))
                {
                    return false;
                }
            }

            return true;
        }

        private bool CreateRepairTaskForStep(List<PatchCampaignStepVulnerability> vulnerabilities)
        {
            // The scan filter is the vulnerability IDs joined by ';', e.g. IDs 7 and 9 give "7;9".
            // Any exception in this block is caught, logged, and turned into false.
            try
            {
                // Create a ';' delimited string containing all vulnerabilities
                var scanfilter = string.Join(";", vulnerabilities.Select(vul => vul.Vul_ID));

                //Create the RepairTask (ETask)
                var repairTask = _taskService.GetDefaultTaskTemplate();
                // The same template-configured console user ID is used as owner, console user and
                // scope user of the task and later to start it.
                var ownerId = _patchCampaignTemplateService.GetById((int)Receiver.PatchCampaign.PatchCampaignTemplate_Idn, true).PatchCampaignConfiguration.ConsoleUserId;
                repairTask.OwnerID = ownerId;
                repairTask.consoleuserid = ownerId;
                repairTask.ScopeUser_Idn = ownerId;
                
                // For step "Pilot" in a campaign whose StartDate falls in March this gives "Pilot
                // Task - March", using the current culture's month name.
                repairTask.Name = $"{PatchCampaignStep.Name}" + " Task" + $" - {Receiver.PatchCampaign.StartDate:MMMM}";
                // A missing group ID falls back to 0.
                repairTask.userGroupId = PatchCampaignStep.PatchCampaign.RepairTaskGroup_Idn ?? default(int);

                // The task needs a package, so a placeholder package is saved shallowly to obtain
                // an ID to link.
                var dummyPackage = new EPackage
                {
                    Name = "DummyPackage",
                    Type = 4,
                    EnableVirtualAppShortcuts = false,
                    IsCyviviaVirtualApp2 = false,
                    EnableLoggedOffUserInstall = false,
                    OwnerID = Receiver.PatchCampaign.PatchCampaignConfiguration.CampaignPrivate ? Receiver.PatchCampaign.PatchCampaignConfiguration.ConsoleUserId : 1,
                    PrimaryFile = ""
                };
                dummyPackage.SaveToDB(DBLoadSaveLevel.Shallow);

                repairTask.packageid = dummyPackage.ID;
                repairTask.package = dummyPackage;

                // The task is saved three times: first so it is persisted, then with scan
                // settings, then with a taskID setting that uses the ID present after saving. A
                // failed first save returns false without logging here.
                if (_taskService.Save(repairTask))
                {
                    var scanAction = "0";

                    repairTask.ClientPolicy.RunInfo.AddSetting("scan", scanAction);
                    repairTask.ClientPolicy.RunInfo.AddSetting("scanfilter", scanfilter);

                    if (!_taskService.Save(repairTask)) {
                        PatchAutomationLog.Log.Warn($"{nameof(StartPatchCampaignStepCommand)} error on save task for {ReceiverName} (ID:{ReceiverId})"); 
                        return false;
                    }

                    repairTask.ClientPolicy.RunInfo.AddSetting("taskID", repairTask.ID.ToString());

                    if (!_taskService.Save(repairTask))
                    {
                        PatchAutomationLog.Log.Warn($"{nameof(StartPatchCampaignStepCommand)} error on save task for {ReceiverName} (ID:{ReceiverId})");
                        return false;
                    }

                    // The task ID is stored on the step and saved before targets are attached and
                    // the task started.
                    PatchCampaignStep.TaskId = repairTask.ID;
                    if (!_patchCampaignStepService.Save(PatchCampaignStep as PatchCampaignStep))
                    {
                        PatchAutomationLog.Log.Warn($"{nameof(StartPatchCampaignStepCommand)} error on save task for {ReceiverName} (ID:{ReceiverId})");
                        return false;
                    }

                    //Add targets to RepairTask
                    var swdTask = new SwdTask(repairTask);
                    var machineTargets = PatchCampaignStep.Targets.GetMachineTargets();
                    var ldAPObjeTargets = PatchCampaignStep.Targets.GetLdapObjects();

                    // Machine targets keep name and ID, with icon type defaulting to "Computer";
                    // LDAP objects carry only name and ID.
                    var targetMachineData = machineTargets.Select(t => new MACHINE_DATA
                    {
                        szDisplayName = t.Name,
                        objid = t.Id,
                        szType = t.machineIconType ?? "Computer"                        
                    });

                    var targetLdapObjectData = ldAPObjeTargets.Select(t => new MACHINE_DATA
                    {                        
                        apmPolicyUserObjectName = t.Name,
                        apmPolicyUserId = t.Id
                    });

                    // Machines and LDAP objects are merged into one target list, the latter
                    // wrapped with a null first argument.
                    var swdTargets = targetMachineData.Select(
                            machine => new TargetMachine(machine)
                        ).Concat<SwdTarget>(targetLdapObjectData.Select(machine => new TargetLdapObject(null, machine)));

                    // TypeOfTarget must be a name of ETask.QueryType; Enum.Parse throws for an
                    // unknown name, which the catch below turns into false.
                    var queries = PatchCampaignStep.Targets.GetTargetedQueries().Select(query => new TaskQuery(query.Name, (int)Enum.Parse(typeof(ETask.QueryType), query.TypeOfTarget), query.Id));

                    swdTask.UpdateTargets(swdTargets.ToList(), queries.ToList());
                    // After targets are set, vulnerability rows are inserted for every computer ID
                    // returned for this step, before the task is started.
                    var computeridns = _patchCampaignStepComputerService.GetComputersIdnsFromPatchCampaignComputer(PatchCampaignStep.ID);
                    _patchCampaignStepComputerVulnerabilityService.InsertStepVulnerabilitiesForComputers(vulnerabilities, computeridns);

                    //Start the task
                    swdTask.StartNow(Utils.CoreName, ownerId);
                    // Success is reported once StartNow has been called with the core name and
                    // owner.
                    return true;
                }

                // Reached only when the first task save fails.
                return false;
            }
            catch (Exception exception)
            {
                // The exception is logged with its message only and swallowed; the method then
                // returns false, so the command fails.
                PatchAutomationLog.Log.Error($"{typeof(StartPatchCampaignStepCommand).Name} error on creating task for {ReceiverName} (ID:{ReceiverId}) {exception.Message}");
            }
            return false;
        }
    }
}
