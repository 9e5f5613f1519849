namespace Quamenia.ManagementSuite.PatchAutomation.Common
{
    public static class Constants
    {
        /// <summary>Registry key (under HKEY_LOCAL_MACHINE) of the patch-automation feature settings.</summary>
        public const string PA_FEATURE_REG = @"SOFTWARE\CyviVia\ManagementSuite\PatchAutomation";

        /// <summary>Value of that key: minutes between campaigns, replacing the monthly Patch Tuesday cycle.</summary>
        public const string PA_FEATURE_CAMPAIGNS_REG_INTERVAL = "CampaignsInterval";
    }
}
