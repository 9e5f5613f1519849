/*
 * Turns a campaign template (the command's receiver) into a saved campaign instance and schedules
 * the work that follows it. The constructor reads an optional interval in minutes from the
 * registry and fixes the start date once. With an interval, instances are spaced that many minutes
 * apart and named to the second; without one, instances are limited to one per month and dated
 * through the patch Tuesday or day-delay helpers. CanExecute refuses when the template's state
 * forbids creation or an instance for that date already exists. ExecuteInternal builds and saves
 * the instance, queues an evaluate command for its start, and for recurrent templates queues the
 * next create command.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Common.PatchAutomationTelemetry;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;
using Quamenia.ManagementSuite.PatchAutomation.Services.Mapping;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using CyviVia.ManagementSuite;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.PatchBiz;
using CyviVia.ManagementSuite.PatchBiz.XML;
using Microsoft.Win32;
using Ninject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using CommandType = Quamenia.ManagementSuite.PatchAutomation.Common.Common.CommandType;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    /// Only IsForCurrentPatchTuesday is added to the base serialization data; the interval and
    /// start date are recomputed whenever the command is rebuilt.
    /// </summary>
    [Serializable]
    public class CreatePatchCampaignCommand : PatchCampaignTemplateCommand, ICreatePatchCampaignCommand
    {
        /// <summary>
        /// Fixed by GetStartDate at construction, then reused for the duplicate check, the instance
        /// and step dates, and the next create command.
        /// </summary>
        private DateTime CalculatedCampaignDate { get; set; }

        /// <summary>
        /// Chooses between the earliest upcoming slot and a later one in GetStartDate; it is the
        /// only value this class serializes.
        /// </summary>
        public bool IsForCurrentPatchTuesday { get; set; }

        /// <summary>
        /// Services are resolved from the kernel in field initializers, so each construction,
        /// including deserialization, fetches them again.
        /// </summary>
        private readonly IPatchAutomationCommandService _patchAutomationCommandService = Kernel.Instance.Get<IPatchAutomationCommandService>();
        private readonly IPatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService = Kernel.Instance.Get<PatchCampaignStepVulnerabilityService>();
        private readonly IPatchCampaignService _patchCampaignService = Kernel.Instance.Get<IPatchCampaignService>();
        
        private readonly ITargetsService _targetsService = Kernel.Instance.Get<ITargetsService>();
        private readonly IPatchCampaignStepComputerService _patchCampaignComputerService = Kernel.Instance.Get<IPatchCampaignStepComputerService>();
        private readonly ICommandFactory _commandFactory = Kernel.Instance.Get<ICommandFactory>();
        
        private readonly PatchAutomationTelemetry _telemetry = new PatchAutomationTelemetry();

        private List<Domain.PatchCampaign.Instance.PatchCampaign> _allPatchCampaignInstances;

        /// <summary>
        /// In interval mode the list is reloaded from the service on every read, so each access
        /// includes instances saved in between; in monthly mode it is loaded once and cached.
        /// </summary>
        private List<Domain.PatchCampaign.Instance.PatchCampaign> AllPatchCampaignInstances
        {
            get
            {
                if (_allPatchCampaignInstances == null || _interval != null)
                    _allPatchCampaignInstances = _patchCampaignService.GetAllByCampaignTemplateId(ReceiverId).ToList();
                return _allPatchCampaignInstances;
            }
        }

        private RegistryKey _paRegistryKey;
        /// <summary>
        /// Raw registry value. Null when the key or value is missing, which switches dates, names
        /// and duplicate checks to monthly mode.
        /// </summary>
        private object _interval;

        public CreatePatchCampaignCommand(PatchCampaignTemplate patchCampaignTemplate, bool isForCurrentPatchTuesday)
            : base(patchCampaignTemplate)
        {
            // The key is read and disposed at once; only the value is kept. _interval must be set
            // before GetStartDate runs, because that method and AllPatchCampaignInstances branch
            // on it.
            _paRegistryKey = Registry.LocalMachine.OpenSubKey(Constants.PA_FEATURE_REG);
            _interval = _paRegistryKey?.GetValue(Constants.PA_FEATURE_CAMPAIGNS_REG_INTERVAL);
            _paRegistryKey?.Dispose();

            IsForCurrentPatchTuesday = isForCurrentPatchTuesday;
            CalculatedCampaignDate = GetStartDate();
        }

        protected CreatePatchCampaignCommand(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // The interval and start date are re-read and recomputed against the current registry,
            // clock and stored instances, so a rebuilt command can get a different date from the
            // one first computed.
            _paRegistryKey = Registry.LocalMachine.OpenSubKey(Constants.PA_FEATURE_REG);
            _interval = _paRegistryKey?.GetValue(Constants.PA_FEATURE_CAMPAIGNS_REG_INTERVAL);
            _paRegistryKey?.Dispose();

            IsForCurrentPatchTuesday = (bool)serializationInfo.GetValue("IsForCurrentPatchTuesday", typeof(bool));
            CalculatedCampaignDate = GetStartDate();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key must match the name read back in the deserialization constructor.
            info.AddValue("IsForCurrentPatchTuesday", IsForCurrentPatchTuesday);
        }

        protected override bool CanExecute()
        {
            if (!Receiver.VerifyState(CommandAction.Create))
            {
                PatchAutomationLog.Log.Warn($"{typeof(CreatePatchCampaignCommand).Name} Command cannot run, receiver in invalid state:{ReceiverName} (ID:{ReceiverId}) - Receiver State:{Receiver.State} - Command Action:{CommandAction.Create}");
                return false;
            }

            // Returns false when an instance already matches CalculatedCampaignDate: by name in
            // interval mode, or by month and year otherwise.
            return !PatchCampaignInstanceExists(CalculatedCampaignDate);
        }

        protected override CommandStatus ExecuteInternal()
        {
            PatchAutomationLog.Log.Info($"Starting {typeof(CreatePatchCampaignCommand).Name} for Template {ReceiverName} (ID:{ReceiverId})");

            // When building or saving fails, no follow-up commands are created.
            if (!TryCreatePatchCampaign(out var patchCampaign))
                return CommandStatus.Error;

            // Queues evaluation of the new instance at its start date. If the factory call fails,
            // Error is returned even though the instance is already saved.
            if (CreateStartPatchCampaignCommand(patchCampaign))
            {
                switch (Receiver.PatchCampaignConfiguration.Type)
                {
                    // Recurrent templates chain themselves by passing this campaign's start date
                    // to the factory for the next create command. Single ends the chain, and any
                    // other type leaves the switch without queuing anything.
                    case PatchCampaignType.Recurrent when !CreateNextCampaignInstanceCommand(CalculatedCampaignDate):
                        return CommandStatus.Error;
                    case PatchCampaignType.Recurrent:
                        break;
                    case PatchCampaignType.Single:
                        PatchAutomationLog.Log.Info($"{typeof(CreatePatchCampaignCommand).Name} for Template {ReceiverName} (ID:{ReceiverId}) is single campaign. No next campaign will be created.");
                        break;
                }
            }
            else
                return CommandStatus.Error;

            // Reached only on the success path.
            _telemetry.SendTelemetryData(Telemetry.Telemetry.Component.InitiateCampaign,
                Telemetry.Telemetry.Functionality.InitiateCampaign_CreateCampaign, Telemetry.Telemetry.FunctionalityAction.InitiateCampaign_CreateCampaign_CreateCampaignFromCampaignTemplate, _patchCampaignService.GetAllCampaignsInfo());

            return CommandStatus.Success;
        }

        private bool TryCreatePatchCampaign(out Domain.PatchCampaign.Instance.PatchCampaign patchCampaign)
        {
            patchCampaign = new Domain.PatchCampaign.Instance.PatchCampaign();
            // The new instance and its steps are first filled from the template, then dated, named
            // and targeted below.
            Mapping.Mapping.Mapper.Map(Receiver, patchCampaign);

            var patchCampaignStartDate = CalculatedCampaignDate;
            patchCampaign.StartDate = patchCampaignStartDate;
            patchCampaign.Name = GetPatchCampaignName(patchCampaignStartDate);

            var runTime = TimeSpan.Zero;

            // Steps are walked in RunOrder so each start offset is the sum of the run times of the
            // steps before it. With run times of 2h and 3h, the steps start at +0h, +2h and +5h.
            foreach (var patchCampaignStep in from a in patchCampaign.Steps orderby a.RunOrder select a)
            {
                // A step's template is matched by Identifier to copy its settings, including the
                // RunTime used for the offset.
                var template = Receiver.PatchCampaignConfiguration.PatchSteps.Find(stepTemplate =>
                    stepTemplate.Identifier == patchCampaignStep.Identifier);

                Mapping.Mapping.Mapper.Map(template, patchCampaignStep.PatchCampaignStepTemplate);

                patchCampaignStep.Targets = _targetsService.GetTargets(patchCampaignStep.Targets_Idn);
                patchCampaignStep.State = RunState.Pending;
                patchCampaignStep.StartDate = patchCampaignStartDate.Add(runTime);

                runTime = runTime.Add(patchCampaignStep.PatchCampaignStepTemplate.RunTime);

                // A step with null targets aborts the whole build before Save, so nothing is
                // persisted.
                if (patchCampaignStep.Targets != null)
                {
                    patchCampaignStep.Computers = _patchCampaignComputerService.CreateStepComputers(patchCampaignStep.Targets);
                }
                else
                {
                    PatchAutomationLog.Log.Error($"{typeof(CreatePatchCampaignCommand).Name} could not save PatchCampaignStep for Template {ReceiverName} (ID:{ReceiverId}) null targets");
                    return false;
                }
            }

            if (!_patchCampaignService.Save(patchCampaign))
            {
                PatchAutomationLog.Log.Error($"{typeof(CreatePatchCampaignCommand).Name} could not save PatchCampaign for Template {ReceiverName} (ID:{ReceiverId})");
                return false;
            }

            // Without automatic content the instance still counts as created; only the bulletin
            // copy is skipped.
            if (!Receiver.PatchCampaignConfiguration.AutomaticallyAddContent)
            {
                PatchAutomationLog.Log.Info($"{typeof(CreatePatchCampaignCommand).Name} Automatic content is not set for {ReceiverName} (ID:{ReceiverId}). No vulnerabilities are copied! ");
                return true;
            }

            // The query runs after Save, so the new instance is included. Bulletins are copied
            // only when it is the template's earliest-starting instance; later instances return
            // true without content.
            var firstPatchCampaign = _patchCampaignService.GetAllByCampaignTemplateId(Receiver.ID).OrderBy(instance => instance.StartDate).First();
            if (firstPatchCampaign.ID != patchCampaign.ID)
            {
                PatchAutomationLog.Log.Info($"{typeof(CreatePatchCampaignCommand).Name} This is not the first campaign for {ReceiverName} (ID:{ReceiverId}). No vulnerabilities are saved!");
                return true;
            }

            // Every step was set to Pending above, so this picks the step with the lowest
            // RunOrder. It is null only when the instance has no steps, and the command then fails
            // after the instance is saved.
            var firstPatchCampaignStepIdn = patchCampaign.Steps.Where(s => s.State == RunState.Disabled || s.State == RunState.Complete || s.State == RunState.Pending).OrderBy(s => s.RunOrder).FirstOrDefault()?.ID;
            if (!firstPatchCampaignStepIdn.HasValue)
            {
                PatchAutomationLog.Log.Error($"{typeof(CreatePatchCampaignCommand).Name} First Step instance not found for Campaign ID:{patchCampaign.ID}");
                return false;
            }

            var vulnerabilitiesDays = Receiver.PatchCampaignConfiguration.VulnerabilitiesDays;
            
            if (!SaveVulnerabilities(patchCampaign.ID, firstPatchCampaignStepIdn.Value, patchCampaignStartDate, vulnerabilitiesDays, patchCampaign.PatchCampaignConfiguration.Type, patchCampaign.PatchCampaignConfiguration.GroupIDs))
            {
                PatchAutomationLog.Log.Error($"{typeof(CreatePatchCampaignCommand).Name} Save vulnerabilities for first campaign of {ReceiverName} (ID:{ReceiverId}) were not saved! ");
                return false;
            }

            return true;
        }

        private bool SaveVulnerabilities(int patchCampaignIdn, int firstPatchCampaignStepIdn, DateTime campaignStartDate, int daysRange, PatchCampaignType type, List<int> groupIds)
        {

            // Runs before any Vulnerability or FilterDefinition call below.
            GlobalBiz.Initialize(false);

            List<PatchCampaignStepVulnerability> vulnerabilities = new List<PatchCampaignStepVulnerability>();

            // Recurrent and Single use a publish-date window plus the template's filter; every
            // other type takes the bulletins of the configured custom groups.
            if (type == PatchCampaignType.Recurrent || type == PatchCampaignType.Single)
            {
                // The cutoff is daysRange days before the campaign start, to the minute. With
                // daysRange 30, only subscribed bulletins published within the 30 days before the
                // start are fetched.
                string criteriaString = string.Format("AND PublishDate >= '{0:yyyy-MM-dd HH:mm}'", campaignStartDate.AddDays(-daysRange));
                List<Vulnerability> allBulletins = Vulnerability.GetVulnerabilities(Vulnerability.Statuses.Subscribed,
                    VulnerabilityType.Bulletin, criteriaString);

                // The template's filter definition decides which of the fetched bulletins are
                // kept.
                var def = FilterDefinition.GetById(Receiver.FilterDefinition_Idn);
                var matchingBulletins = new List<Vulnerability>();

                using (var patchContentHelper = new PatchContentHelper())
                {
                    foreach (Vulnerability bulletin in allBulletins)
                    {
                        var v = new VulnerabilityXML(bulletin);

                        // A bulletin whose filter check throws is logged at Info level and left
                        // out; the remaining bulletins are still checked.
                        try
                        {
                            if (def.DoesFilterApply(v, patchContentHelper))
                            {
                                matchingBulletins.Add(bulletin);
                            }
                        }
                        catch (Exception e)
                        {
                            PatchAutomationLog.Log.Info(
                                $"Create Patch Campaign Command : Save vulnerabilities " + e.Message);
                        }
                    }
                }

                foreach (Vulnerability vulnerability in matchingBulletins)
                {
                    // Every entity is attached to the first step and the campaign, so later steps
                    // start with no bulletins of their own.
                    PatchCampaignStepVulnerability entity = new PatchCampaignStepVulnerability
                    {
                        Name = vulnerability.Name,
                        Vulnerability_Idn = vulnerability.ID,
                        Vul_ID = vulnerability.Vul_ID,
                        PatchCampaignStep_Idn = firstPatchCampaignStepIdn,
                        PatchCampaign_Idn = patchCampaignIdn,
                        IsWindowsVulnerability = vulnerability.IsWindowsVulnerability(vulnerability.Vul_ID),
                        VulGuid = vulnerability.Guid
                    };
                    // The && short-circuits, so IsWindowsUpdate is called only for Windows
                    // vulnerabilities; all others get false.
                    entity.IsWindowsUpdate = entity.IsWindowsVulnerability && vulnerability.IsWindowsUpdate();
                    vulnerabilities.Add(entity);
                }

            }
            else
            {
                //is custom
                var custombulletins = new ArrayList();
                // Group results are concatenated, so a bulletin in several groups appears more
                // than once here.
                foreach (var groupId in groupIds)
                {
                    custombulletins.AddRange(Vulnerability.GetCustomGroupVulnerabilities(groupId, VulnerabilityType.Bulletin));
                }

                // Duplicates are removed by Vul_ID, keeping the first occurrence. If groups 4 and
                // 7 both hold the same bulletin, one entity is made from group 4's copy.
                var uniqueCustomBulletins = custombulletins.Cast<Vulnerability>().ToList().GroupBy(v => v.Vul_ID).Select(v => v.First()).ToList();

                foreach (Vulnerability vulnerability in uniqueCustomBulletins)
                {
                    PatchCampaignStepVulnerability entity = new PatchCampaignStepVulnerability
                    {
                        Name = vulnerability.Name,
                        Vulnerability_Idn = vulnerability.ID,
                        Vul_ID = vulnerability.Vul_ID,
                        PatchCampaignStep_Idn = firstPatchCampaignStepIdn,
                        PatchCampaign_Idn = patchCampaignIdn,
                        IsWindowsVulnerability = vulnerability.IsWindowsVulnerability(vulnerability.Vul_ID),
                        VulGuid = vulnerability.Guid
                    };
                    entity.IsWindowsUpdate = entity.IsWindowsVulnerability && vulnerability.IsWindowsUpdate();
                    vulnerabilities.Add(entity);
                }
            }

            // All entities are written in one call, and its result is this method's result.
            return _patchCampaignStepVulnerabilityService.BulkInsert(vulnerabilities);
        }

        private bool CreateStartPatchCampaignCommand(Domain.PatchCampaign.Instance.PatchCampaign patchCampaign)
        {
            // The evaluate command is scheduled for the instance's own start date.
            return _commandFactory.CreatePatchCampaignCommand(patchCampaign, CommandType.EvaluatePatchCampaign, patchCampaign.StartDate);
        }

        private bool CreateNextCampaignInstanceCommand(DateTime currentCampaignStartDate)
        {
            // The receiver template and this campaign's start date go to the factory to queue the
            // next create command.
            return _commandFactory.CreatePatchCampaignTemplateCommand(Receiver, CommandType.CreatePatchCampaign, currentCampaignStartDate);
        }

        private bool PatchCampaignInstanceExists(DateTime campaignStartDate)
        {
            if (_interval != null)
            {
                // This is the name from GetPatchCampaignName without the seconds, matched with
                // Contains, so any instance created in the same minute counts as a duplicate.
                var shortName = $"{CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(campaignStartDate.Month)} {campaignStartDate.Year}/Day:{campaignStartDate.Day} {campaignStartDate.Hour:D2}:{campaignStartDate.Minute:D2}";
                var existingCampaign = AllPatchCampaignInstances.Find(a => a.Name.Contains(shortName));
                if (existingCampaign != null)
                {
                    PatchAutomationLog.Log.Warn($"{typeof(CreatePatchCampaignCommand).Name} There is already a {shortName} campaign for template {ReceiverName} (ID:{ReceiverId})");
                    return true;
                }
            }
            else if (AllPatchCampaignInstances.Find(a => a.StartDate?.Month == campaignStartDate.Month && a.StartDate?.Year == campaignStartDate.Year) != null)
            {
                PatchAutomationLog.Log.Warn($"{typeof(CreatePatchCampaignCommand).Name} There is already a {campaignStartDate:MMMM} campaign for template {ReceiverName} (ID:{ReceiverId}) ");
                return true;
            }

            return false;
        }

        private string GetPatchCampaignName(DateTime campaignStartDate)
        {
            if (_interval != null)
            {
                // Interval names hold the culture's month name, year, day, hours and minutes, and
                // seconds are appended after a space. Monthly names are just the month name, year
                // and a trailing space.
                var pattern = $"{CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(campaignStartDate.Month)} {campaignStartDate.Year}/Day:{campaignStartDate.Day} {campaignStartDate.Hour:D2}:{campaignStartDate.Minute:D2}";

                return $"{pattern} {campaignStartDate.Second:D2}";
            }
            else
                return $"{CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(campaignStartDate.Month)} {campaignStartDate.Year} ";
        }

        private DateTime GetStartDate()
        {
            if (_interval != null)
            {
                // The registry value is read as minutes, matching the AddMinutes calls below.
                var interval = Convert.ToInt32(_interval);
                if (AllPatchCampaignInstances.Any())
                {
                    // The slot is measured from the latest instance by StartDate.
                    var lastInstance = AllPatchCampaignInstances.OrderBy(instance => instance.StartDate).Last();
                    var diffInMinutes = (DateTime.Now - lastInstance.StartDate.Value).TotalMinutes;
                    // With interval 60, the last start at 10:00 and now 12:30, diff is 150.
                    // Current mode rounds 2.5 up to 3 and gives 13:00. Otherwise it rounds down to
                    // 2 and adds two more slots, giving 4×60 minutes, so 14:00.
                    var minutes = IsForCurrentPatchTuesday ? (int)(Math.Ceiling(diffInMinutes / interval)) : (int)(Math.Floor(diffInMinutes / interval));
                    return IsForCurrentPatchTuesday ? lastInstance.StartDate.Value.AddMinutes(minutes * interval) : lastInstance.StartDate.Value.AddMinutes((minutes + 2) * interval);

                }

                // With no earlier instance, the current mode starts now and the other starts one
                // interval later.
                return IsForCurrentPatchTuesday ? DateTime.Now : DateTime.Now.AddMinutes(interval);
            }

            var configuration = Receiver.PatchCampaignConfiguration;

            if (Receiver.PatchCampaignConfiguration.Type == PatchCampaignType.Recurrent)
            {
                // Recurrent dates target next month; December gives month 13, which rolls over to
                // January of the next year.
                var month = DateTime.Today.Month + 1;
                var year = DateTime.Today.Year;
                if (month == 13)
                {
                    ++year;
                    month = 1;
                }

                // When not for the current patch Tuesday, the date is taken from next month's
                // patch Tuesday with the configured day delay and download time.
                if (!IsForCurrentPatchTuesday)
                    return Utils.GetPatchTuesdayWithDelay(year, month, configuration.DelayedDays, configuration.DownloadTime);

                return Utils.GetNextPatchTuesdayWithDelay(configuration.DelayedDays, configuration.DownloadTime);
            }

            // Non-recurrent templates are dated from today with the configured day delay and
            // download time.
            return Utils.GetDelayInDays(configuration.DelayedDays, configuration.DownloadTime);
        }
    }
}
