using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Alert
{
    /// <summary>A notice for the console about a campaign, a step or a role (table PatchCampaignAlert).</summary>
    public class Alert : Exportable
    {
        public override string TableName => "PatchCampaignAlert";

        [EColumn] public AlertType AlertType { get; set; }
        [EColumn] public ReceiverType ReceiverType { get; set; }
        [EColumn] public int ReceiverId { get; set; }
        [EColumn] public System.DateTime CreatedDate { get; set; }
    }
}
