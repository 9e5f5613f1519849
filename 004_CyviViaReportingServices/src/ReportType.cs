using System.Collections.Generic;

namespace CyviVia.ReportingServices
{
    /// <summary>
    /// List of report types that go into the Report.ReportType column
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// All reports that are not in other categories
        /// </summary>
        DataDynamicsReport = 1,
        /// <summary>
        /// A report that is part of contenct replication
        /// </summary>
        ContentReplication,
        /// <summary>
        /// A report part of distribution status
        /// </summary>
        DistributionStatus,
        /// <summary>
        /// a report part power management
        /// </summary>
        PowerManagement,
        RemoteControl,
        /// <summary>
        /// report in Patch Manager
        /// </summary>
        PatchAndCompliance,
        /// <summary>
        /// report in Security Suite
        /// </summary>
        SecurityConfiguration,
        SoftwareLicenseMonitoring,
        UnmanagedDevices,
        UsedInternally
    };
}
