using Quamenia.ManagementSuite.PatchAutomation.Common.Jobs;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using CyviVia.ManagementSuite.Database;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    public static class PatchCampaignTemplateExtensions
    {
        public static bool VerifyState(this PatchCampaignTemplate patchCampaignTemplate, CommandAction input)
        {
            switch (patchCampaignTemplate.State)
            {
                case PatchCampaignTemplate.TemplateState.DRAFT:
                    if (input == CommandAction.Compile || input == CommandAction.Cancel)
                    {
                        return true;

                    }
                    break;
                case PatchCampaignTemplate.TemplateState.DEPLOYED:
                    if (input == CommandAction.Activate 
                        || input == CommandAction.Discard 
                        || (input == CommandAction.Archive && !patchCampaignTemplate.HasActiveInstance()))
                    {
                        return true;

                    }
                    break;
                case PatchCampaignTemplate.TemplateState.INVALID:
                    if (input == CommandAction.Archive)
                    {
                        return true;

                    }
                    break;
            }

            return false;
        }

        public static bool HasActiveInstance(this PatchCampaignTemplate patchCampaignTemplate)
        {
            string sqlSearch = $"{nameof(PatchCampaign.Instance.PatchCampaign.PatchCampaignTemplate_Idn)} = @1 AND {nameof(PatchCampaign.Instance.PatchCampaign.State)} = @2";

            return DatabaseExtensions.Count<PatchCampaign.Instance.PatchCampaign>(DBCache.db, sqlSearch, patchCampaignTemplate.ID, (int)PatchCampaignState.DEPLOYING) > 0;
        }

    }
}
