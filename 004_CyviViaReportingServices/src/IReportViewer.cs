using System.Windows.Forms;
using CyviVia.ReportingServices;
using System.Data;
using System.Collections;

namespace CyviVia.ReportingServices
{
    /// <summary>
    /// Interface to the report viewer, for use by ReportService.
    /// </summary>
    public interface IReportViewer
    {
        /// <summary>
        /// Initialize report viewer
        /// </summary>
        /// <param name="reportDataAccess">The interface instance</param>
        /// <param name="reportService">The interface instance</param>
        void Initialize(IReportDataAccess reportDataAccess, IReportService reportService);

        /// <summary>
        /// Adds the console user ID to the context info.
        /// </summary>
        /// <param name="userId">User id.</param>
        /// <param name="userIsAdmin">bool: this user is an admin.</param>
        void SetConsoleUser(int userId, bool userIsAdmin);

        /// <summary>
        /// Append file extension to filter.
        /// </summary>
        /// <param name="originalFilter">original file extension</param>
        /// <returns>modified extension</returns>
        string AppendFileExtensionToFilter(string originalFilter);

        /// <summary>
        /// Return native file extension.
        /// </summary>
        /// <returns>Native file extension.</returns>
        string NativeFileExtension { get; }

        /// <summary>
        /// Create a default report.
        /// </summary>
        byte[] CreateDefaultReport(string name, string description);

        /// <summary>
        /// Design a report.
        /// </summary>
        DialogResult Design(Report report);

        /// <summary>
        /// Run report.
        /// </summary>
        /// <param name="name">named report</param>
        /// <param name="layout">layout for design</param>
        /// <param name="scopeIds">computers to run against</param>
        void Run(string name, byte[] layout, string scopeIds);

        /// <summary>
        /// Run report.
        /// </summary>
        /// <param name="name">named report</param>
        /// <param name="layout">layout for design</param>
        /// <param name="scopeIds">computers to run against</param>
        /// <param name="action">parameter actions</param>
        void Run(string name, byte[] layout, string scopeIds, DefaultParameterAction action);

        /// <summary>
        /// Run report.
        /// </summary>
        /// <param name="name">named report</param>
        /// <param name="layout">layout for design</param>
        /// <param name="scopeIds">computers to run against</param>
        Form RunAndReturnViewer(string name, byte[] layout, string scopeIds);

        /// <summary>
        /// Run report.
        /// </summary>
        /// <param name="name">named report</param>
        /// <param name="layout">layout for design</param>
        /// <param name="scopeIds">computers to run against</param>
        /// <param name="action">parameter actions</param>
        Form RunAndReturnViewer(string name, byte[] layout, string scopeIds, DefaultParameterAction action);


        /// <summary>
        /// Autogenerate a report.
        /// </summary>
        void AutogenerateReportFromSQL(Report report, string name, string sql, object[] displayColumns, Hashtable masks, ReportServiceChartType chartType, string queryField);


        /// <summary>
        /// Returns true if the given layout is schedulable as specified
        /// </summary>
        /// <param name="layout">The Report layout byte array.</param>
        /// <param name="bCanScheduleCSV">Whether the report can be scheduled as CSV</param>
        /// <returns>Is the report schedulable as current state of layout.</returns>
        bool IsSchedulable(byte[] layout, out bool bCanScheduleCSV);

        /// <summary>
        /// Export a report.
        /// </summary>
        void Export(string targetPath, Report report, string scopeIds);

        /// <summary>
        /// Passes a datatable from the ReportService to the ReportViewer to do a "View As"
        /// </summary>
        /// <param name="name">name parameters</param>
        /// <param name="description">description parameter</param>
        /// <param name="dataTable">The datatable that will be used to replace the datasource</param>
        Form ViewAsFromDataTable(string name, string description, DataTable dataTable);

        /// <summary>
        /// Clears the repot items from report
        /// </summary>
        /// <param name="report">The report to clear the items from</param>
        void ClearReportItems(Report report);

        /// <summary>
        /// Gets the Query Name from LayoutInfo
        /// </summary>
        /// <param name="report">Input report</param>
        void GetQueryName(Report report);

        /// <summary>
        /// Gets Report Instance
        /// </summary>
        Report ReportInstance { get; set; }

        /// <summary>
        /// Deletes specified nodes from the report layout recursively
        /// </summary>
        /// <param name="layout">layout of the report</param>
        /// <param name="nodeName">Node/Nodes name to be deleted</param>
        /// <returns>returns xmltext of layout after deleting xmlnodes</returns>
        byte[] DeleteXmlNodesFromLayout(byte[] layout, string nodeName);

        /// <summary>
        /// Modify the layout to set all the parameters to hide.
        /// </summary>
        /// <param name="layout">layout of the report</param>
        /// <returns>returns the layout of the report</returns>
        byte[] HideAllParameters(byte[] layout);

        /// <summary>
        /// Save the report which closing the report viewer so we can use around the limitation of remoting
        /// </summary>
        /// <param name="layout">The layout of the report</param>
        /// <param name="scopeIds">scopeIds</param>
        /// <param name="filename">file name of prepared report</param>
        bool SavePreparedReport(byte[] layout, string scopeIds, string filename);
    }
}
