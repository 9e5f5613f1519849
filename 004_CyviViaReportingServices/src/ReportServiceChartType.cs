/*
 * Lists the chart kinds passed to IReportViewer.AutogenerateReportFromSQL, including NONE.
 */
namespace CyviVia.ReportingServices
{
    public enum ReportServiceChartType
    {
        NONE,
        PIE,
        BAR
    }
}
