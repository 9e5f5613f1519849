/*
 * Holds the settings a template passes to its campaigns. Both the template and each campaign store
 * it as XML text through XmlText.
 */
using System;
using System.Collections.Generic;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template
{
    /// <summary>What a template's campaigns do; kept as XML in the Configuration column.</summary>
    public class PatchCampaignConfiguration
    {
        public PatchCampaignType Type { get; set; }
        /// <summary>
        /// The list members start empty when an object is built in code, so callers can add to them
        /// without creating them first.
        /// </summary>
        public List<PatchCampaignStepTemplate> PatchSteps { get; set; } = new List<PatchCampaignStepTemplate>();
        public bool AutomaticallyAddContent { get; set; }
        public int VulnerabilitiesDays { get; set; }
        public List<int> GroupIDs { get; set; } = new List<int>();
        public int DelayedDays { get; set; }
        public TimeSpan DownloadTime { get; set; }
        public bool CampaignPrivate { get; set; }
        public int ConsoleUserId { get; set; } = 1;
        public bool AutofixGlobal { get; set; }
        public IEnumerable<int> ScopeIDs { get; set; } = new List<int>();
    }
}
