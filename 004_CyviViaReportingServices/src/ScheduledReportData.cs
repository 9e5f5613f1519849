/*
 * Pairs a report's GUID with its scheduled task configuration, so that a saved task can be tied
 * back to its report by GUID.
 */
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ReportingServices
{
    public class ScheduledReportData
    {
        public string ReportGuid { get; set; }
        public TASK_CFG_DATA TaskCfgData { get; set; }
        public ScheduledReportData(string guid, TASK_CFG_DATA cfg)
        {
            ReportGuid = guid;
            TaskCfgData = cfg;
        }
    }
}
