/*
 * Propagates an edit of a patch campaign template to the campaign instances created from it.
 * ExecuteInternal first re-parents and re-owns the repair task groups of every instance that has
 * one. Then, for each enabled instance, it builds a fresh campaign from the edited template (the
 * Receiver), recomputes its start date and step start times, saves it, copies the first-step
 * vulnerabilities across and schedules its first step. Only after that does it delete the old
 * instance. Any failure stops the loop, so instances already replaced stay replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AutoMapper;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;
using Quamenia.ManagementSuite.PatchAutomation.Services.Mapping;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using ETaskUserGroup = CyviVia.ManagementSuite.Data.ETaskUserGroup;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands
{
    /// <summary>
    /// Executes the edit of a Patch Campaign Template
    /// It will delete and create a new campaign to replace the edited one scheduled to run
    /// </summary>
    [Serializable]
    public class EditPatchCampaignTemplateCommand : PatchCampaignTemplateCommand, IEditPatchCampaignTemplateCommand
    {
        #region Private Properties

        /// <summary>
        /// Every service is resolved from the IoC kernel by a field initializer, so the instance
        /// gets them whether it is built by the template constructor or by the serialization
        /// constructor.
        /// </summary>
        private readonly IPatchAutomationCommandService _patchAutomationCommandService = IoC.Kernel.Instance.Get<IPatchAutomationCommandService>();
        private readonly IPatchCampaignStepComputerService _patchCampaignComputerService = IoC.Kernel.Instance.Get<IPatchCampaignStepComputerService>();
        private readonly IPatchCampaignService _patchCampaignService = IoC.Kernel.Instance.Get<IPatchCampaignService>();
        private readonly IPatchCampaignStepVulnerabilityService _patchCampaignStepVulnerabilityService = IoC.Kernel.Instance.Get<PatchCampaignStepVulnerabilityService>();
        private readonly ITargetsService _targetsService = IoC.Kernel.Instance.Get<ITargetsService>();
        private readonly ICommandFactory _commandFactory = IoC.Kernel.Instance.Get<ICommandFactory>();
        #endregion

        /// <summary>
        /// Instantiates a Patch Campaign Template Edit Command
        /// </summary>
        /// <param name="patchCampaignTemplate">The edited Campaign Template</param>
        public EditPatchCampaignTemplateCommand(Domain.PatchCampaign.Template.PatchCampaignTemplate patchCampaignTemplate
        ) : base(patchCampaignTemplate)
        {
        }

        /// <summary>
        /// Instantiates a Edit Patch Campaign Template Command. This constructor is required by Remoting.
        /// </summary>
        /// <param name="serializationInfo">The SerializationInfo agument required for Serializable objects.</param>
        /// <param name="streamingContext">The SerializationInfo agument required for Serializable objects.</param>
        protected EditPatchCampaignTemplateCommand(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        /// <summary>
        /// Determines if the command can be executed based on its receiver state
        /// </summary>
        /// <returns>True on valid receiver state, false otherwise</returns>
        protected override bool CanExecute()
        {
            // The template's own state decides whether an Edit is allowed; a refusal is only
            // logged and reported as false.
            if (!Receiver.VerifyState(CommandAction.Edit))
            {
                PatchAutomationLog.Log.Warn($"{typeof(EditPatchCampaignTemplateCommand).Name} Command cannot run, receiver in invalid state:{ReceiverName} (ID:{ReceiverId}) - Receiver State:{Receiver.State} - Command Action:{CommandAction.Edit}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the command
        /// It will get all the Patch Campaign instances related to this template,
        /// replace them(delete and create a new one with the changes applied) and
        /// update the tasks related info if needed
        /// </summary>
        /// <returns>CommandStatus.OperationComplete on success, CommandStatus.OperationFailed otherwise</returns>
        protected override CommandStatus ExecuteInternal()
        {
            // This takes every instance linked to the template, whatever its state; the task-group
            // update below runs over all of them, not only the enabled ones.
            var patchCampaignList = _patchCampaignService.GetAllByCampaignTemplateId(ReceiverId).ToList();
            // The filter is required because UpdateCampaignTaskGroups reads
            // RepairTaskGroup_Idn.Value without checking it.
            var patchCampaignWithRepairGroupList = patchCampaignList.Where(pc => pc.RepairTaskGroup_Idn.HasValue).ToList();
            // Task groups are updated before any campaign is replaced, so a failure here aborts
            // with every instance untouched.
            if (!UpdateCampaignTaskGroups(patchCampaignWithRepairGroupList))
            {
                PatchAutomationLog.Log.Error($"{typeof(EditPatchCampaignTemplateCommand).Name} could not update task groups {ReceiverName} (ID:{ReceiverId})");
                return CommandStatus.OperationFailed;
            }

            // Only enabled instances are rebuilt; instances in any other state keep their old
            // configuration and schedule.
            var runningCampaignList = patchCampaignList
                                      .Where(pc => pc.State==RunState.Enabled)
                                      .ToList();

            // The logged count covers all instances of the template, not just the enabled ones
            // that are replaced.
            PatchAutomationLog.Log.Info($"{typeof(EditPatchCampaignTemplateCommand).Name} get campaigns to be modified count:{patchCampaignList.Count()} for {ReceiverName} (ID:{ReceiverId})");
            
            foreach (var patchCampaign in runningCampaignList)
            {
                // The old in-memory instance takes the template's configuration before it is used
                // as the source for the replacement and then passed to Delete.
                patchCampaign.Configuration = Receiver.Configuration;
                // The replacement is saved and scheduled before the old instance is removed, so a
                // failed build leaves the original in place.
                if (!TryCreateReplacementCampaign(patchCampaign))
                {
                    PatchAutomationLog.Log.Error($"{typeof(EditPatchCampaignTemplateCommand).Name} could not create replacement campaign {ReceiverName} (ID:{ReceiverId})");
                    return CommandStatus.OperationFailed;
                }
                
                //The old campaign instance gets deleted
                if (!_patchCampaignService.Delete(patchCampaign))
                {
                    // By this point the replacement is already saved and scheduled, and returning
                    // failed does not remove it.
                    PatchAutomationLog.Log.Info($"{typeof(EditPatchCampaignTemplateCommand).Name} couldn't remove the existitng scheduled campaign after editing for {ReceiverName} (ID:{ReceiverId})");
                    return CommandStatus.OperationFailed;
                }
            }
            
            return CommandStatus.OperationComplete;
        }

        /// <summary>
        /// Returns false without saving anything when the original has no start date or a step has
        /// no targets. After the save, any later failure deletes the new campaign again before
        /// returning false.
        /// </summary>
        private bool TryCreateReplacementCampaign(Domain.PatchCampaign.Instance.PatchCampaign originalPatchCampaign)
        {
            var campaign = new Domain.PatchCampaign.Instance.PatchCampaign();
            // The new campaign, including its steps, is filled from the template through the
            // AutoMapper configuration; only the start date, name and per-step values are set by
            // hand below.
            Mapping.Mapping.Mapper.Map(Receiver, campaign);
            // Without an original start date, no date can be derived for the Patch Tuesday branch,
            // so the whole edit fails.
            if (!originalPatchCampaign.StartDate.HasValue)
                return false;
            DateTime startDate;
            // SoftwareUpdate and OSInstall campaigns get a date from the delay and download time
            // alone and ignore the original's date. Every other type passes the original start's
            // year and month, so the new date is tied to that month.
            if (Receiver.PatchCampaignConfiguration.Type == PatchCampaignType.SoftwareUpdate || Receiver.PatchCampaignConfiguration.Type == PatchCampaignType.OSInstall)
            {
                startDate = PatchCampaign.Utils.GetDelayInDays(Receiver.PatchCampaignConfiguration.DelayedDays, Receiver.PatchCampaignConfiguration.DownloadTime);
            }
            else
            {
                startDate = PatchCampaign.Utils.GetPatchTuesdayWithDelay(originalPatchCampaign.StartDate.Value.Year, originalPatchCampaign.StartDate.Value.Month, Receiver.PatchCampaignConfiguration.DelayedDays, Receiver.PatchCampaignConfiguration.DownloadTime);
            }
            campaign.StartDate = startDate;
            // The replacement keeps the original instance's name rather than the one mapped from
            // the template.
            campaign.Name = originalPatchCampaign.Name;
            var startAtTime = TimeSpan.Zero;
            // Step start times accumulate in RunOrder. For example, with a start of 10:00 and run
            // times of 2h then 1h, the steps start at 10:00, 12:00 and 13:00.
            foreach (var patchStep in campaign.Steps.OrderBy(a => a.RunOrder))
            {
                var configurationStepTemplate = Receiver.PatchCampaignConfiguration.PatchSteps.Find(stepTemplate => stepTemplate.Identifier == patchStep.Identifier);
                // The matching template step is mapped onto the step before RunTime is read on the
                // next lines, so edited run times take effect.
                Mapping.Mapping.Mapper.Map(configurationStepTemplate, patchStep.PatchCampaignStepTemplate);

                // Targets are reloaded from their stored ID for each step; a null result aborts
                // before anything is saved.
                patchStep.Targets = _targetsService.GetTargets(patchStep.Targets_Idn);
                patchStep.State = RunState.Enabled;
                patchStep.StartDate = startDate.Add(startAtTime);
                startAtTime = startAtTime.Add(patchStep.PatchCampaignStepTemplate.RunTime);

                if (patchStep.Targets != null)
                {
                    patchStep.Computers = _patchCampaignComputerService.CreateStepComputers(patchStep.Targets);
                }
                else
                {
                    PatchAutomationLog.Log.Error($"{typeof(CreatePatchCampaignCommand).Name} could not save PatchCampaignStep for Template {ReceiverName} (ID:{ReceiverId}) null targets");
                    return false;
                }
                
            }
            
            // The save has to come before MoveVulnerabilities and scheduling, because both use the
            // IDs of the new campaign and its steps.
            if (!_patchCampaignService.Save(campaign))
            {
                PatchAutomationLog.Log.Error($"{typeof(CreatePatchCampaignCommand).Name} could not save PatchCampaign for Template {ReceiverName} (ID:{ReceiverId})");
                return false;
            }
            //At this point we need to migrate the vulnerabilities and patches from the previous campaign
            //This is because we create a new campaign on the edit event so we need to copy all the info from the older campaign to this new one
            //If we don't do this operation vulnerabilities selected for this campaign would be lost
            if (!MoveVulnerabilities(originalPatchCampaign, campaign))
            {
                PatchAutomationLog.Log.Error(typeof(EditPatchCampaignTemplateCommand).Name + " Couldn't Move vulnerabilities to new instance ");
                // The new campaign is removed so the failed edit leaves no second instance beside
                // the original.
                _patchCampaignService.Delete(campaign);
                return false;
            }

            // The first ExecuteStep command is scheduled at the recomputed start date; without it
            // the saved campaign would never start.
            if (!_commandFactory.CreatePatchCampaignCommand(campaign, CommandType.ExecuteStep, campaign.StartDate))
            {
                _patchCampaignService.Delete(campaign);
                PatchAutomationLog.Log.Error($"{typeof(EditPatchCampaignTemplateCommand).Name} Failed to create start campaign for newly created instance: {campaign.ID}");
               return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the template's privacy settings to each campaign's repair task group and returns
        /// false at the first failed save; groups saved before that keep their changes.
        /// </summary>
        private bool UpdateCampaignTaskGroups(List<Domain.PatchCampaign.Instance.PatchCampaign> patchCampaignList)
        {
            // The parent group ID depends only on the template's privacy flag and console user, so
            // it is computed once for all campaigns.
            var taskGroupId = RepairTaskGroupHelper.GetRepairTaskGroupParentID(Receiver.PatchCampaignConfiguration.CampaignPrivate,
                Receiver.PatchCampaignConfiguration.ConsoleUserId);

            foreach (var patchCampaign in patchCampaignList)
            {
                var taskGroup = (ETaskUserGroup)ETaskUserGroup.LoadFromDB(typeof(ETaskUserGroup),DBLoadSaveLevel.eNoAssociationLoad, patchCampaign.RepairTaskGroup_Idn.Value);
                // A group that cannot be loaded is skipped and does not count as a failure.
                if (taskGroup == null) continue;

                // A private campaign is owned by its console user; otherwise the owner is set to
                // 1.
                taskGroup.OwnerID = Receiver.PatchCampaignConfiguration.CampaignPrivate ? Receiver.PatchCampaignConfiguration.ConsoleUserId : 1;
                taskGroup.parentID = taskGroupId;
                // An empty string from SaveToDB is treated as a failed save.
                if (taskGroup.SaveToDB(DBLoadSaveLevel.eNoAssociationLoad).Equals(string.Empty))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the vulnerability links of the source's first step onto the target's first step.
        /// The source rows are left as they are, and both campaigns must have at least one step, or
        /// First throws.
        /// </summary>
        private bool MoveVulnerabilities(Domain.PatchCampaign.Instance.PatchCampaign source, Domain.PatchCampaign.Instance.PatchCampaign target)
        {
            //First step is the one to run the scans and where vulnerabilities are linked
            var sourceFirstStep = source.Steps.OrderBy(s => s.RunOrder).First();
            var previousStepVulnerabilities = _patchCampaignStepVulnerabilityService
                .GetByStepId(sourceFirstStep.ID, true).ToList();

            var newFirstStep = target.Steps.OrderBy(s => s.RunOrder).First();

            // Each copy keeps the vulnerability identity fields but points at the target campaign
            // and its first step.
            var newList = new List<PatchCampaignStepVulnerability>();
            foreach (var vulnerability in previousStepVulnerabilities)
            {
                var newVulnerability = new PatchCampaignStepVulnerability
                {
                    PatchCampaign_Idn = target.ID,
                    PatchCampaignStep_Idn = newFirstStep.ID,
                    PatchCampaignStep = newFirstStep,
                    Vul_ID = vulnerability.Vul_ID,
                    Vulnerability_Idn = vulnerability.Vulnerability_Idn,
                    IsWindowsVulnerability = vulnerability.IsWindowsVulnerability,
                    IsWindowsUpdate = vulnerability.IsWindowsUpdate,
                    VulGuid = vulnerability.VulGuid
                };
                newList.Add(newVulnerability);
            }

            // All copies are saved in a single call; a failure leaves it to the caller to delete
            // the target campaign.
            if (!_patchCampaignStepVulnerabilityService.Save(newList))
            {
                PatchAutomationLog.Log.Error($"{typeof(EditPatchCampaignTemplateCommand).Name} Command failed, couldn't move vulnerabilities to the newly created first step for template with {ReceiverName} (ID:{ReceiverId})");
                return false;
            }

            return true;
        }
    }
}
