/*
 * The kinds of patch-automation command, one interface each.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Common.Execution
{
    /// <summary>
    /// Each interface adds no members to IPatchAutomationCommand. It only marks a command's kind,
    /// which code can test with "is". Because IPatchAutomationCommand extends ISerializable, every
    /// implementation must supply GetObjectData.
    /// </summary>
    public interface ICreatePatchCampaignCommand : IPatchAutomationCommand { }
    /// <summary>
    /// Five of these interfaces mark commands on a campaign template: create, edit, delete, pause
    /// and resume.
    /// </summary>
    public interface ICreatePatchCampaignTemplateCommand : IPatchAutomationCommand { }
    public interface IEditPatchCampaignTemplateCommand : IPatchAutomationCommand { }
    public interface IDeletePatchCampaignTemplateCommand : IPatchAutomationCommand { }
    public interface IPausePatchCampaignTemplateCommand : IPatchAutomationCommand { }
    public interface IResumePatchCampaignTemplateCommand : IPatchAutomationCommand { }
    /// <summary>
    /// These four mark commands on a campaign itself.
    /// </summary>
    public interface IPausePatchCampaignCommand : IPatchAutomationCommand { }
    public interface IStartPatchCampaignCommand : IPatchAutomationCommand { }
    public interface IEvaluatePatchCampaignCommand : IPatchAutomationCommand { }
    public interface IFinalizePatchCampaignCommand : IPatchAutomationCommand { }
    /// <summary>
    /// These six mark commands on a single campaign step.
    /// </summary>
    public interface IStartPatchCampaignStepCommand : IPatchAutomationCommand { }
    public interface IValidatePatchCampaignStepCommand : IPatchAutomationCommand { }
    public interface IConfirmPatchCampaignStepCommand : IPatchAutomationCommand { }
    public interface IApprovePatchCampaignStepCommand : IPatchAutomationCommand { }
    public interface IFinalizePatchCampaignStepCommand : IPatchAutomationCommand { }
    public interface IProcessPatchCampaignStepVulnerabilitiesCommand : IPatchAutomationCommand { }
    public interface IProcessAllActiveStepsVulnerabilities : IPatchAutomationCommand { }
}
