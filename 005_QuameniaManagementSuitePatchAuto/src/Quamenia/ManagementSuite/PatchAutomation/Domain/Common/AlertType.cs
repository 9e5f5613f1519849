/*
 * Kinds of Alert, stored by number from 1 to 8. The default value 0 names no member.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    public enum AlertType
    {
        ToBeConfirmed = 1,
        CampaignStatus = 2,
        StepStatus = 3,
        HasStarted = 4,
        DeploymentStepStarted = 5,
        CampaignStepRequiresApproval = 6,
        ProcessVulnerabilitiesSucceeded = 7,
        ProcessVulnerabilitiesFailed = 8
    }
}
