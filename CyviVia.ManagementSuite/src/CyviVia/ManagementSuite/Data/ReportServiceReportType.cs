/*
 * Values of the Report.Type column.
 */
namespace CyviVia.ManagementSuite.Data
{
    public enum ReportServiceReportType
    {
        DynamicList = 1
    }
}
