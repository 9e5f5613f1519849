/*
 * Builds a single AutoMapper mapper the first time Mapper is read and shares that instance with
 * every later caller. Its profile turns patch campaign templates into campaign instances and step
 * templates into steps. The campaign map fills its step collections through the step maps declared
 * in the same profile.
 */
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using AutoMapper;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Mapping
{
    [ExcludeFromCodeCoverage]
    public static class Mapping
    {
        private static readonly Lazy<IMapper> Lazy = new Lazy<IMapper>(() =>
        {
            var config = new MapperConfiguration(cfg =>
            {
            
                // Getters that are internal count as well as public ones, so assembly-scoped
                // properties on the domain types are mapped too.
                cfg.ShouldMapProperty = p => p.GetMethod.IsPublic || p.GetMethod.IsAssembly;
                cfg.AddProfile<MappingProfile>();
            });

            var mapper = config.CreateMapper();
            return mapper;
        });

        public static IMapper Mapper => Lazy.Value;
    }

    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Mapping a step template to the step interface produces a concrete PatchCampaignStep,
            // built by the step map declared below.
            CreateMap<PatchCampaignStepTemplate, IPatchCampaignStep>()
                .As<PatchCampaignStep>();

            // The template's ID becomes the instance's template reference. Identity, naming, audit
            // and export fields are ignored, so the new instance does not copy them. Both step
            // collections, and the configuration's own step list, are filled from the template
            // configuration's steps.
            CreateMap<PatchCampaignTemplate, Domain.PatchCampaign.Instance.PatchCampaign>()
                .ForPath(pct => pct.PatchCampaignTemplate_Idn, opt => opt.MapFrom(a => a.ID))
                .ForPath(pct => pct.TableName, opt => opt.Ignore())
                .ForPath(pct => pct.ClassName, opt => opt.Ignore())
                .ForPath(pct => pct.ClassNameLocalized, opt => opt.Ignore())
                .ForPath(pct => pct.ClassNameShort, opt => opt.Ignore())
                .ForPath(pct => pct.ID, opt => opt.Ignore())
                .ForPath(pct => pct.LastSavedBy,opt => opt.Ignore())
                .ForPath(pct => pct.LastSavedDate,opt => opt.Ignore())
                .ForPath(pct => pct.Notes,opt => opt.Ignore())
                .ForPath(pct => pct.ActualVersion, opt => opt.Ignore())
                .ForPath(pct => pct.Name, opt => opt.Ignore())
                .ForPath(pct => pct.ActualVersion, opt => opt.Ignore())
                .ForPath(pct => pct.__UserTypeForExporting, opt => opt.Ignore())
                .ForPath(pct => pct.Guid, opt => opt.Ignore())
                .ForPath(pct => pct.__GuidForExporting, opt => opt.Ignore())
                .ForPath(pct => pct.PatchCampaignConfiguration, opt => opt.MapFrom(pc => pc.PatchCampaignConfiguration))
                .ForPath(pct => pct.PatchSteps, opt => opt.MapFrom(pc => pc.PatchCampaignConfiguration.PatchSteps))
                .ForPath(pct => pct.Steps, opt => opt.MapFrom(pc => pc.PatchCampaignConfiguration.PatchSteps))
                .ForPath(pct => pct.PatchCampaignConfiguration.PatchSteps, opt => opt.MapFrom(pc => pc.PatchCampaignConfiguration.PatchSteps));


            // DeploymentSuccessRate has no template source, so it is not filled during mapping.
            CreateMap<PatchCampaignStepTemplate, PatchCampaignStep>()
                .ForMember(pcs => pcs.DeploymentSuccessRate, opt => opt.Ignore());
                
            // Template-to-template copies leave Targets_Idn on the destination untouched.
            CreateMap<PatchCampaignStepTemplate, PatchCampaignStepTemplate>()
                .ForPath(pct => pct.Targets_Idn, opt => opt.Ignore());
        }
    }
}
