using System;
using System.Collections.Generic;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template
{
    /// <summary>One step of a template: who gets the patches (Targets_Idn), for how long, and how it is approved.</summary>
    public class PatchCampaignStepTemplate
    {
        public string Identifier { get; set; } = System.Guid.NewGuid().ToString();
        public string Name { get; set; }
        public int? RunOrder { get; set; }
        public TimeSpan RunTime { get; set; }
        public bool EmailNotification { get; set; }
        public IEnumerable<string> EmailRecipients { get; set; } = new List<string>();
        public bool AutomaticApproval { get; set; }
        public int? Targets_Idn { get; set; }
    }
}
