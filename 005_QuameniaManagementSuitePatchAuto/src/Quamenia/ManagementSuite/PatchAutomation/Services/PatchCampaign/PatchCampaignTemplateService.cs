/*
 * Provides campaign templates through the shared ServiceBase over a new
 * PatchCampaignTemplateRepository, with no members of its own. Save, Delete, GetById(id, deep) and
 * GetAll, which IPatchCampaignTemplateService requires, must therefore all come from ServiceBase.
 */
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.Base;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    /// <summary>Campaign templates in table PatchCampaignTemplate.</summary>
    public class PatchCampaignTemplateService : ServiceBase<PatchCampaignTemplate>, IPatchCampaignTemplateService
    {
        public PatchCampaignTemplateService() : base(new PatchCampaignTemplateRepository()) { }
    }
}
