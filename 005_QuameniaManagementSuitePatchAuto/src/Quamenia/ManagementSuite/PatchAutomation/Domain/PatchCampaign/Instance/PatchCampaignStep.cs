/*
 * Holds one campaign step: its columns, a private copy of its step template kept as XML, and links
 * to its campaign and target set that are loaded on first read. The template field is never null,
 * because every path that sets it falls back to a new template. Computers added in memory are
 * written when the step is saved, after the step's own row.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance
{
    /// <summary>
    /// One step of a campaign (table PatchCampaignStep): its copy of the step template, its targets and
    /// the computers they resolved to. Saving a step saves computers added to it.
    /// </summary>
    public class PatchCampaignStep : Exportable, IPatchCampaignStep
    {
        private IPatchCampaign _patchCampaign;
        private ETargets _targets;
        private PatchCampaignStepTemplate _template = new PatchCampaignStepTemplate();

        [EColumn] public int PatchCampaign_Idn { get; set; }
        [EColumn] public string Identifier { get; set; }
        [EColumn] public int RunOrder { get; set; }
        [EColumn] public RunState State { get; set; }
        [EColumn] public DateTime? StartDate { get; set; }
        [EColumn] public DateTime? EndDate { get; set; }
        [EColumn] public int? Targets_Idn { get; set; }
        [EColumn] public int? TaskId { get; set; }
        [EColumn] public int SuccessfulDevices { get; set; }
        [EColumn] public int DeploymentSuccessRate { get; set; }

        /// <summary>The step template as stored (XML).</summary>
        [EColumn]
        public string StepTemplate
        {
            get => XmlText.Write(_template);
            // Empty or missing XML gives a fresh template rather than null.
            set => _template = XmlText.Read<PatchCampaignStepTemplate>(value) ?? new PatchCampaignStepTemplate();
        }

        [XmlIgnore]
        public PatchCampaignStepTemplate PatchCampaignStepTemplate
        {
            get => _template;
            set => _template = value ?? new PatchCampaignStepTemplate();
        }

        [XmlIgnore]
        public IPatchCampaign PatchCampaign
        {
            get
            {
                // A step with a campaign id of 0 or less returns null without querying. A load
                // that gives something other than a PatchCampaign also leaves null, and the query
                // is then tried again on the next read.
                if (_patchCampaign == null && PatchCampaign_Idn > 0)
                    _patchCampaign = LoadFromDB(typeof(PatchCampaign), PatchCampaign_Idn) as PatchCampaign;
                return _patchCampaign;
            }
            set => _patchCampaign = value;
        }

        [XmlIgnore]
        public ETargets Targets
        {
            get
            {
                // With no Targets_Idn no query runs and null is returned.
                if (_targets == null && Targets_Idn.HasValue)
                    _targets = LoadFromDB(typeof(ETargets), Targets_Idn.Value) as ETargets;
                return _targets;
            }
            set => _targets = value;
        }

        [XmlIgnore]
        public List<PatchCampaignStepComputer> Computers { get; set; } = new List<PatchCampaignStepComputer>();

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            base.OnSaveToDB(failIfCoresDontMatch, whatToSave);
            foreach (var computer in Computers)
            {
                // Computers that already have an ID are skipped, so changes to their totals are
                // not written by saving the step. Only new computers get this step's ID and are
                // saved.
                if (computer.ID > 0)
                    continue;
                computer.PatchCampaignStep_Idn = ID;
                // A computer that does not save throws, and the computers after it stay unsaved.
                if (string.IsNullOrEmpty(computer.SaveToDB(whatToSave)))
                    throw new InvalidOperationException($"Computer {computer.Name} of step {Name} was not saved");
            }
        }
    }
}
