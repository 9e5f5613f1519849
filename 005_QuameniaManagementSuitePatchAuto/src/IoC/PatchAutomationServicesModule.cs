/*
 * Registers the patch-automation services, models, domain entities and command factory with the
 * Ninject kernel, mapping each interface to a concrete class. Apart from the mapper, the bindings
 * use Ninject's default transient scope, so each resolution creates a new instance. The command
 * factory, for example, receives a fresh PatchAutomationCommandService through its constructor
 * each time it is resolved.
 */
using AutoMapper;
using Quamenia.ManagementSuite.PatchAutomation.Common.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Services.Alerting;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaignModels;
using CyviVia.ManagementSuite.Data;
using Ninject;
using Ninject.Modules;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.IoC
{
    internal class PatchAutomationServicesModule : NinjectModule
    {
        public override void Load()
        {
            // Singleton scope means the method runs once and its result is reused; it returns the
            // shared static Mapping.Mapper rather than building a new mapper.
            Bind<IMapper>().ToMethod(c =>
            {
                return Mapping.Mapping.Mapper;                
            }).InSingletonScope();

            // Self-binding lets ETargets be requested by its concrete type with transient scope.
            Bind<ETargets>().To<ETargets>();

            Bind<IPatchCampaignReportingService>().To<PatchCampaignReportingService>();
            Bind<IFilterDefinitionService>().To<FilterDefinitionService>();
            Bind<IPatchCampaignService>().To<PatchCampaignService>();
            Bind<IPatchCampaignStepService>().To<PatchCampaignStepService>();
            Bind<IPatchCampaignTemplateService>().To<PatchCampaignTemplateService>();
            Bind<IPatchCampaignStepVulnerabilityService>().To<PatchCampaignStepVulnerabilityService>();
            Bind<ITargetsService>().To<TargetsService>();
            Bind<IPatchCampaignDeviceModel>().To<PatchCampaignModels.PatchCampaignDeviceModel>();
            Bind<IPatchCampaignModel>().To<PatchCampaignModels.PatchCampaignModel>();
            Bind<IPatchCampaignStepModel>().To<PatchCampaignModels.PatchCampaignStepModel>();
            Bind<IPatchCampaignTemplateModel>().To<PatchCampaignModels.PatchCampaignTemplateModel>();
            Bind<IPatchCampaignVulnerabilityModel>().To<PatchCampaignModels.PatchCampaignVulnerabilityModel>();
            Bind<IPatchAutomationCommandService>().To<PatchAutomationCommandService>();
            Bind<IPatchCampaignStepComputerService>().To<PatchCampaignComputerService>();
            Bind<ITaskService>().To<TaskService>();
            Bind<IPatchCampaignStepComputerVulnerabilityService>().To<PatchCampaignStepComputerVulnerabilityService>();
            // Domain entities are bound as well, so resolving one of these interfaces yields a new
            // instance of the concrete class each time.
            Bind<IPatchCampaign>().To<Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance.PatchCampaign>();
            Bind<IPatchCampaignStep>().To<PatchCampaignStep>();
            Bind<IPatchCampaignStepComputer>().To<PatchCampaignStepComputer>();
            Bind<IPatchCampaignStepComputerVulnerability>().To<PatchCampaignStepComputerVulnerability>();
            Bind<IPatchCampaignStepVulnerability>().To<PatchCampaignStepVulnerability>();
            Bind<IPatchCampaignStepAffectedComputersService>().To<PatchCampaignStepAffectedComputersService>();
            Bind<IAlertService>().To<AlertService>();
            // Written with full names because the Commands namespace is not imported in this file.
            Bind<Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands.ICommandFactory>().To<Quamenia.ManagementSuite.PatchAutomation.Services.Execution.Commands.CommandFactory>();
            
        }
    }
}
