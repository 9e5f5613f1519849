/*
 * Groups three enums, of components, functionalities and functionality actions, under one static
 * class that has no other members.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Telemetry
{
    public static class Telemetry
    {
        public enum Component { InitiateCampaign, PatchCampaign }

        public enum Functionality { InitiateCampaign_CreateCampaign, CampaignExecution }

        public enum FunctionalityAction { InitiateCampaign_CreateCampaign_CreateCampaignFromCampaignTemplate, End }
    }
}
