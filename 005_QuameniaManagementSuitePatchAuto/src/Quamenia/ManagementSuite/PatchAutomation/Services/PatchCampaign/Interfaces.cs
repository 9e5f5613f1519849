/*
 * Declares the service contracts behind patch campaigns: templates, campaigns, steps, step
 * vulnerabilities, step computers, targets, filter definitions, reporting and affected-computer
 * lookups. The aliases Campaign and Step name the domain instance types. They are needed because,
 * inside this namespace, an unqualified PatchCampaign resolves to the namespace itself rather than
 * the class. Campaign and step services also expose Create...Command methods returning bool, like
 * the command factory's.
 */
using System;
using System.Collections.Generic;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.PatchBiz;
using CyviVia.ManagementSuite.SoftwareDistribution.Business;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaignModels;
using Campaign = Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign;
using Step = Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaignStep;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public interface IPatchCampaignService
    {
        /// <summary>
        /// The Finalize and Evaluate campaign commands treat a false result as failure: they log an
        /// error and return CommandStatus.Failed.
        /// </summary>
        bool Save(Campaign patchCampaign);
        bool Delete(Campaign patchCampaign);
        Campaign GetById(int id);
        Campaign GetById(int id, bool deep);
        IEnumerable<Campaign> GetAll(bool deep);
        IEnumerable<Campaign> GetByCriteria(string criteria, bool usePagination, params object[] values);
        List<int> LoadComputerIdnsFromTask(int taskId);
        int CountComputersFromStep(int patchCampaignStepId);
        bool CreateStartCommand(Campaign patchCampaign);
        bool CreatePauseCommand(Campaign patchCampaign);
        IEnumerable<Campaign> GetByCampaignTemplate(int patchCampaignTemplateId);
        IEnumerable<Campaign> GetAllByCampaignTemplateId(int patchCampaignTemplateId);
        Dictionary<string, string> GetAllCampaignsInfo();
    }

    public interface IPatchCampaignStepService
    {
        bool Save(Step patchCampaignStep);
        Step GetById(int id);
        IEnumerable<Step> GetByCriteria(string criteria, bool usePagination, params object[] values);
        IEnumerable<Step> GetByCampaign(int patchCampaignId);
        bool CreateApproveStepCommand(Step patchCampaignStep);
        bool CreateProcessStepComand(Step patchCampaignStep);
        /// <summary>
        /// finishValidation defaults to false. The vulnerability and computer-vulnerability update
        /// methods below take the same flag with no default.
        /// </summary>
        bool UpdateStepVulnerabilitiesData(IPatchCampaignStep patchCampaignStep, bool finishValidation = false);
        bool UpdateStepDeploymentSuccessRate(IPatchCampaignStep patchCampaignStep);
    }

    public interface IPatchCampaignTemplateService
    {
        bool Save(PatchCampaignTemplate patchCampaignTemplate);
        bool Delete(PatchCampaignTemplate patchCampaignTemplate);
        PatchCampaignTemplate GetById(int id, bool deep);
        IEnumerable<PatchCampaignTemplate> GetAll();
    }

    public interface IPatchCampaignStepVulnerabilityService
    {
        /// <summary>
        /// onlyValid defaults to false, so a call with only the step id requests the unfiltered
        /// set.
        /// </summary>
        IEnumerable<PatchCampaignStepVulnerability> GetByStepId(int patchCampaignStepId, bool onlyValid = false);
        IEnumerable<PatchCampaignStepVulnerability> GetApprovedByStepId(int patchCampaignStepId);
        IEnumerable<PatchCampaignStepVulnerability> GetAcceptanceCriteriaNoneByStepId(int patchCampaignStepId);
        bool BulkInsert(List<PatchCampaignStepVulnerability> vulnerabilities);
        bool Save(List<PatchCampaignStepVulnerability> vulnerabilities);
        IEnumerable<Vulnerability> GetBizVulnerabilitiesForStep(int patchCampaignStepId);
        bool SetVulnerabilitiesGlobalAutofix(IEnumerable<PatchCampaignStepVulnerability> vulnerabilities);
        bool SetVulnerabilitiesScopedAutofix(IEnumerable<PatchCampaignStepVulnerability> vulnerabilities, IEnumerable<int> scopeIds);
        bool SetVulnerabilitiesToFailed(IEnumerable<PatchCampaignStepVulnerability> vulnerabilities, int patchCampaignStepId);
        bool UpdateStepVulnerabilities(IPatchCampaignStep patchCampaignStep, List<PatchCampaignStepVulnerability> vulnerabilities, bool finishValidation);
    }

    public interface IPatchCampaignStepComputerVulnerabilityService
    {
        bool UpdateStepVulnerabilitiesStatusForComputers(IPatchCampaignStep patchCampaignStep, List<PatchCampaignStepVulnerability> vulnerabilities, bool finishValidation);
        bool InsertStepVulnerabilitiesForComputers(List<PatchCampaignStepVulnerability> vulnerabilities, List<int> computerIdns);
    }

    public interface IPatchCampaignStepComputerService
    {
        bool UpdateComputersPatchesTotals(int patchCampaignStepId);
        /// <summary>
        /// The two maps are keyed in opposite ways: one by computer idn with a string first tuple
        /// item, the other by display name with an int first tuple item. Callers read the items by
        /// position.
        /// </summary>
        Dictionary<int, Tuple<string, string, string, string, bool>> GetStepComputersDetailsByComputerIdn(List<int> computerIdn);
        Dictionary<string, Tuple<int, string, string, string, bool>> GetStepComputersDetailsByDisplayName(List<string> displayNames);
        List<int> GetDevicesIdnsFromGroups(List<int> listOfGroupIdns);
        List<int> GetComputersIdnsFromPatchCampaignComputer(int patchCampaignStepId);
        IEnumerable<PatchCampaignStepComputer> GetByPatchCampaignStep(int patchCampaignStepId);
        List<PatchCampaignStepComputer> CreateStepComputers(ETargets targets);
    }

    /// <summary>
    /// Takes one ETargets and converts it into three forms: computer targets, LDAP object targets
    /// and targeted queries. GetTargets accepts a null id.
    /// </summary>
    public interface ITargetsService
    {
        ETargets GetTargets(int? targetsId);
        IEnumerable<TargetMachine> GetTargetsToComputer(ETargets stepTargets);
        IEnumerable<MACHINE_DATA> ResolveComputersFromLDAPQueriesOrObjects(List<ETargets.Target> LDAPTargets);
        Target[] ConvertToComputerTargets(ETargets targets);
        Target[] ConvertToLdapObjectTargets(ETargets targets);
        TaskQuery[] ConvertToTargetedQueries(ETargets targets);
    }

    public interface IFilterDefinitionService
    {
        FilterDefinition GetByIdOrCreate(int filterDefinitionIdn);
        bool Save(FilterDefinition filter);
        List<FilterDefinition> GetAll();
        void DeleteFilters(List<FilterDefinition> filtersToDelete);
    }

    public interface IPatchCampaignReportingService
    {
        List<IPatchCampaignTemplateModel> GetAllPatchCampaignTemplatesModels();
        List<IPatchCampaignModel> GetPatchCampaignModels(PatchCampaignTemplate patchCampaignTemplate);
        List<IPatchCampaignDeviceModel> GetPatchCampaignDeviceModels(int patchCampaignStepIdn);
        List<IPatchCampaignVulnerabilityModel> GetPatchCampaignVulnerabilityModels(int patchCampaignStepIdn, IPatchCampaign patchCampaign);
        List<IPatchCampaignStepModel> GetPatchCampaignStepModels(Campaign patchCampaign);
        Dictionary<string, int> GetGoodReportingDevicesRatio(IPatchCampaignStep patchCampaignStep, IEnumerable<PatchCampaignStepVulnerability> stepVulnerabilities);
        Dictionary<string, AppMonCalculatedReport> GetAppmonCalculatedReports(int taskID);
        Dictionary<string, AppMonCalculatedReport> GetAppmonCalculatedReportsByVulId(string vulID, List<int> computerIdns);
    }

    public interface IPatchCampaignStepAffectedComputersService
    {
        bool GetStepAffectedComputersStatus(IPatchCampaignStep step, ExtendedPatchCampaignStepComputerVulnerability patchCampaignStepComputerVulnerability);
        PatchCampaignStepAffectedComputersListModel GetStepAffectedComputersStatusForVul(int patchCampaignStepIdn, int vulnerability_Idn);
    }
}
