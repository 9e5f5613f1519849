/*
 * Creates and looks up console alerts, each addressed to a campaign or a step by receiver type and
 * id. Saving, deleting and query results come from ServiceBase over an AlertRepository.
 */
using System;
using System.Collections.Generic;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Alert;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Alerting
{
    public interface IAlertService
    {
        bool AddAlert(AlertType alertType, ReceiverType receiverType, int receiverId);
        IEnumerable<Alert> GetAlertsForCampaignStep(int patchCampaignStepId);
        IEnumerable<Alert> GetAlertsForPatchCampaign(int patchCampaignId);
        bool Delete(Alert alert);
    }

    /// <summary>Alerts the console shows about campaigns and steps.</summary>
    public class AlertService : ServiceBase<Alert>, IAlertService
    {
        public AlertService() : base(new AlertRepository()) { }

        public bool AddAlert(AlertType alertType, ReceiverType receiverType, int receiverId)
        {
            // Returns the result of ServiceBase.Save, so a failed write is logged and gives false
            // instead of throwing. The alert's name is the enum name of its type, and its creation
            // time is local.
            return Save(new Alert
            {
                Name = alertType.ToString(),
                AlertType = alertType,
                ReceiverType = receiverType,
                ReceiverId = receiverId,
                CreatedDate = DateTime.Now
            });
        }

        public IEnumerable<Alert> GetAlertsForCampaignStep(int patchCampaignStepId)
            => GetByCriteria("e.ReceiverType = @1 AND e.ReceiverId = @2", false, (int)ReceiverType.PatchCampaignStep, patchCampaignStepId);

        public IEnumerable<Alert> GetAlertsForPatchCampaign(int patchCampaignId)
            => GetByCriteria("e.ReceiverType = @1 AND e.ReceiverId = @2", false, (int)ReceiverType.Campaign, patchCampaignId);
    }
}
