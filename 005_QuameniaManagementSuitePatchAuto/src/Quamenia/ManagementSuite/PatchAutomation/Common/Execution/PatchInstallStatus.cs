namespace Quamenia.ManagementSuite.PatchAutomation.Common.Execution
{
    /// <summary>Install result of one patch on one computer (2 = installed).</summary>
    public enum PatchInstallStatus
    {
        Unknown = 0,
        Failed = 1,
        Success = 2,
        FailedDownload = 3
    }
}
