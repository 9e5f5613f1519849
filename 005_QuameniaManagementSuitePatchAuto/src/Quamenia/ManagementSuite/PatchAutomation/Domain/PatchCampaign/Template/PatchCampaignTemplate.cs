/*
 * Describes a campaign template: its state, a filter definition id and its configuration. The
 * configuration is stored as XML through Configuration and handed out as an object through
 * PatchCampaignConfiguration, and both views share one field.
 */
using CyviVia.ManagementSuite.Data;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template
{
    /// <summary>A campaign template (table PatchCampaignTemplate); campaigns are made from it.</summary>
    public class PatchCampaignTemplate : Exportable
    {
        /// <summary>The template states under their earlier names.</summary>
        public static class TemplateState
        {
            public const Common.TemplateState DRAFT = Common.TemplateState.Draft;
            /// <summary>
            /// DEPLOYED is the same value as Active, so code using either name compares equal.
            /// </summary>
            public const Common.TemplateState DEPLOYED = Common.TemplateState.Active;
            public const Common.TemplateState INVALID = Common.TemplateState.Invalid;
        }

        private PatchCampaignConfiguration _configuration;

        [EColumn]
        public Common.TemplateState State { get; set; }

        [EColumn]
        public int FilterDefinition_Idn { get; set; }

        /// <summary>The configuration as stored (XML).</summary>
        [EColumn]
        public string Configuration
        {
            get => XmlText.Write(_configuration);
            set => _configuration = XmlText.Read<PatchCampaignConfiguration>(value);
        }

        [System.Xml.Serialization.XmlIgnore]
        public PatchCampaignConfiguration PatchCampaignConfiguration
        {
            get => _configuration ?? (_configuration = new PatchCampaignConfiguration());
            // Unlike a campaign, the template keeps the object it is given. Later changes to that
            // object therefore show in what Configuration writes next.
            set => _configuration = value;
        }
    }
}
