/*
 * Holds a campaign made from a template and reads its template and ordered steps from the database
 * the first time they are asked for, keeping them in private fields. The configuration has two
 * views, XML text and an object, over one field, so setting either one changes the other. Steps go
 * from the database through Steps, GetNextStep walks them by RunOrder, and OnSaveToDB writes back
 * only the steps already held in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance
{
    /// <summary>
    /// One campaign made from a template (table PatchCampaign). Saving it saves its steps; its steps
    /// and template are read from the database when first asked for.
    /// </summary>
    public class PatchCampaign : Exportable, IPatchCampaign
    {
        private PatchCampaignConfiguration _configuration;
        private PatchCampaignTemplate _template;
        private IEnumerable<IPatchCampaignStep> _steps;

        [EColumn] public RunState State { get; set; }
        [EColumn] public DateTime? StartDate { get; set; }
        [EColumn] public DateTime? EndDate { get; set; }
        [EColumn] public int? PatchCampaignTemplate_Idn { get; set; }
        [EColumn] public int? RepairTaskGroup_Idn { get; set; }

        [EColumn]
        public string Configuration
        {
            // Gives null when no configuration was ever set or read. Reading
            // PatchCampaignConfiguration first creates an empty one.
            get => XmlText.Write(_configuration);
            set => _configuration = XmlText.Read<PatchCampaignConfiguration>(value);
        }

        /// <summary>The campaign's own copy of the configuration it was made with.</summary>
        [XmlIgnore]
        public PatchCampaignConfiguration PatchCampaignConfiguration
        {
            get => _configuration ?? (_configuration = new PatchCampaignConfiguration());
            // Writing the value to XML and reading it back gives a separate object, so later edits
            // to the source, such as a template's configuration, do not reach this campaign.
            set => _configuration = value == null ? null : XmlText.Read<PatchCampaignConfiguration>(XmlText.Write(value));
        }

        [XmlIgnore]
        public List<PatchCampaignStepTemplate> PatchSteps { get; set; } = new List<PatchCampaignStepTemplate>();

        [XmlIgnore]
        public PatchCampaignTemplate PatchCampaignTemplate
        {
            get
            {
                if (_template == null && PatchCampaignTemplate_Idn.HasValue)
                    _template = LoadFromDB(typeof(PatchCampaignTemplate), PatchCampaignTemplate_Idn.Value) as PatchCampaignTemplate;
                return _template;
            }
            set => _template = value;
        }

        [XmlIgnore]
        public IEnumerable<IPatchCampaignStep> Steps
        {
            get
            {
                // An unsaved campaign has no rows to read. A loaded empty list is kept, so the
                // query runs once even when the campaign has no steps.
                if (_steps == null && ID > 0)
                {
                    var steps = LoadFromDBByFilter(typeof(PatchCampaignStep), DBLoadSaveLevel.TaskInstance,
                        "e.PatchCampaign_Idn = ? ORDER BY e.RunOrder", ID).Cast<IPatchCampaignStep>().ToList();
                    // The back-reference stops each step from loading this campaign again through
                    // its own PatchCampaign getter.
                    steps.ForEach(s => s.PatchCampaign = this);
                    _steps = steps;
                }
                return _steps ?? Enumerable.Empty<IPatchCampaignStep>();
            }
            set => _steps = value;
        }

        public IPatchCampaignStep GetNextStep(IPatchCampaignStep patchCampaignStep)
        {
            // Picks the lowest RunOrder above the given one, or null after the last step. With
            // orders 1, 2, 3, step 2 gives 3 and step 3 gives null. Steps that share the given
            // RunOrder are passed over.
            return Steps.Where(s => s.RunOrder > patchCampaignStep.RunOrder).OrderBy(s => s.RunOrder).FirstOrDefault();
        }

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            base.OnSaveToDB(failIfCoresDontMatch, whatToSave);
            // Steps never read or set are left alone, so saving the campaign does not load them.
            if (_steps == null)
                return;
            // Only PatchCampaignStep instances are written. Each one gets the campaign ID after
            // the base save, and the first step that does not save stops the loop with an
            // exception.
            foreach (var step in _steps.OfType<PatchCampaignStep>())
            {
                step.PatchCampaign_Idn = ID;
                step.PatchCampaign = this;
                if (string.IsNullOrEmpty(step.SaveToDB(whatToSave)))
                    throw new InvalidOperationException($"Step {step.Name} of campaign {Name} was not saved");
            }
        }
    }
}
