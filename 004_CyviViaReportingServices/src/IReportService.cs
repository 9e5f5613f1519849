using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Interop.IDALLib;
using CyviVia.DataServices;

namespace CyviVia.ReportingServices
{
    public enum DefaultParameterAction
    {
        Load,
        Save,
        LoadSave,
        DoNothing = 9,
    };

    /// <summary>
    /// IReportService Interface
    /// </summary>
    public interface IReportService
    {
        /// <summary>
        /// Create a new report.
        /// </summary>
        /// <param name="ownerid">User ID of Console user</param>
        /// <param name="name">Name</param>
        /// <param name="description">Description</param>
        /// <returns>Report object</returns>
        Report CreateNewReport(int ownerid, string name, string description);

        /// <summary>
        /// Create a new report.
        /// </summary>
        /// <param name="ownerid">User ID of Console user</param>
        /// <param name="name">Name</param>
        /// <param name="description">Description</param>
        /// <param name="layout">A byte array to save</param>
        /// <returns>Report object</returns>
        Report CreateReport(int ownerid, string name, string description, byte[] layout);

        /// <summary>
        /// Create the default report
        /// </summary>
        /// <param name="name">Report name</param>
        /// <param name="description">Report description</param>
        /// <returns>Report layout</returns>
        byte[] CreateDefaultReport(string name, string description);

        /// <summary>
        /// Update a report.
        /// </summary>
        /// <param name="reportIdn">Primary key for report table.</param>
        /// <param name="name">New name</param>
        /// <param name="description">New description</param>
        /// <param name="layout">A byte array to save</param>
        void UpdateReport(int reportIdn, string name, string description, byte[] layout);

        /// <summary>
        /// Update a report.
        /// </summary>
        /// <param name="reportIdn">Primary key for report table.</param>
        /// <param name="name">New name</param>
        /// <param name="description">New description</param>
        /// <param name="queryIdn">Report chart query</param>
        /// <param name="chartTypeIndex">Report chart type index</param>
        /// <param name="chartField">Report chart field</param>
        /// <param name="layout">A byte array to save</param>
        void UpdateReport(int reportIdn, string name, string description, int? queryIdn, string chartTypeIndex, string chartField, byte[] layout);

        /// <summary>
        /// Move a report to a different parent report group.
        /// </summary>
        /// <param name="reportIdn">Usually the primary key to be moved.</param>
        /// <param name="newGroupIdn">Usually the new parent group's primary key.</param>
        void MoveReport(int reportIdn, int newGroupIdn);

        /// <summary>
        /// Delete a report.
        /// </summary>
        /// <param name="reportIdn">Primary key for report table.</param>
        void DeleteReport(int reportIdn);

        /// <summary>
        /// Run a report.
        /// </summary>
        /// <param name="name">Report name.</param>
        /// <param name="layout">A byte array to run</param>
        /// <param name="scopeIds">what devices should the report run against?</param>
        void RunReport(string name, byte[] layout, string scopeIds);

        /// <summary>
        /// Run a report.
        /// </summary>
        /// <param name="name">Report name.</param>
        /// <param name="layout">A byte array to run</param>
        /// <param name="scopeIds">what devices should the report run against?</param>
        /// <param name="action">parameter actions</param>
        void RunReport(string name, byte[] layout, string scopeIds, DefaultParameterAction action);

        /// <summary>
        /// Run a report that possibly contains dynamic content, and return report viewer form.
        /// </summary>
        /// <param name="name">Report name.</param>
        /// <param name="layout">A byte array to run</param>
        /// <param name="scopeIds">what devices should the report run against?</param>
        Form RunReportAndReturnViewer(string name, byte[] layout, string scopeIds);

        /// <summary>
        /// Run a report that possibly contains dynamic content, and return report viewer form.
        /// </summary>
        /// <param name="name">Report name.</param>
        /// <param name="layout">A byte array to run</param>
        /// <param name="scopeIds">what devices should the report run against?</param>
        /// <param name="action">parameter actions</param>
        Form RunReportAndReturnViewer(string name, byte[] layout, string scopeIds, DefaultParameterAction action);

        /// <summary>
        /// Design a report.
        /// </summary>
        /// <param name="name">Report name.</param>
        /// <param name="layout">Report layout as a reference.</param>
        DialogResult DesignReport(string name, ref byte[] layout);

        /// <summary>
        /// Autogenerate report DataTable information.
        /// </summary>
        /// <param name="report">Report object.</param>
        /// <param name="queryId">Query ID as integer.</param>
        /// <param name="name">Report name.</param>
        /// <param name="chartType">Chart type enumeration.</param>
        /// <param name="queryField">Query field as string.</param>
        void AutogenerateReport(Report report, int queryId, string name, ReportServiceChartType chartType, string queryField);

        /// <summary>
        /// Autogenerate report with alias
        /// </summary>
        /// <param name="report">Report object.</param>
        /// <param name="queryId">Query ID as integer.</param>
        /// <param name="name">Report name.</param>
        /// <param name="chartType">Chart type enumeration.</param>
        /// <param name="queryField">Query field as string.</param>
        /// <param name="columns">Columns in the report</param>
        void AutogenerateReportWithAlias(Report report, int queryId, string name, ReportServiceChartType chartType, string queryField, object columns);

        /// <summary>
        /// Clear report items from report layout.
        /// </summary>
        /// <param name="report">Report object.</param>
        void ClearReportItems(Report report);

        /// <summary>
        /// Add file extension to default import filter.
        /// </summary>
        /// <param name="originalFilter">Original string filter.</param>
        /// <returns>Modified string filter.</returns>
        string AddFileExtensionToImportFilter(string originalFilter);

        /// <summary>
        /// Return native file extension.
        /// </summary>
        /// <returns>Native file extension.</returns>
        string NativeFileExtension { get; }

        /// <summary>
        /// Export a report to a file so it can be imported into another core.
        /// </summary>
        /// <param name="reportIdn">Report IDN.</param>
        /// <param name="unc">Filename UNC string.</param>
        /// <param name="scopeIds">IDNs of devices to scope the report to</param>
        void ExportReport(int reportIdn, string unc, string scopeIds);

        /// <summary>
        /// Export to csv file
        /// </summary>
        /// <param name="strTargetPath">Target csv file path</param>
        /// <param name="strSQL">SQL query string</param>
        /// <param name="paramters">Optional parameters that are passed in with the query</param>
        void ExportToCSV(string strTargetPath, string strSQL, CyviVia.DataServices.IDatabase db, IFileIO io, params object[] paramters);

        /// <summary>
        /// The filter used to prompt for a location to export to
        /// </summary>
        string PublishFilter { get; }

        /// <summary>
        /// Get a list of report.
        /// </summary>
        /// <param name="parentGroup">Parent report group.</param>
        /// <returns>List of report objects.</returns>
        IList<Report> GetReports(ReportGroup parentGroup);

        /// <summary>
        /// Get a list of team ids.
        /// </summary>
        /// <param name="consoleUserId">Console User ID</param>
        /// <returns>List of report root groups.</returns>
        IList<ReportGroup> GetReportRootGroups(int consoleUserId, IList<int> teamIds);

        /// <summary>
        /// Get report groups.
        /// </summary>
        /// <param name="parentGroup">Parent report group.</param>
        /// <returns>List of report groups</returns>
        IList<ReportGroup> GetReportGroups(ReportGroup parentGroup);

        /// <summary>
        /// Get all reports.
        /// </summary>
        /// <returns>List of reports</returns>
        IList<Report> GetAllReports();

        /// <summary>
        /// Get a report.
        /// </summary>
        /// <param name="reportIdn">Report IDN, ususally a primary key.</param>
        /// <returns>Report object.</returns>
        Report GetReport(int reportIdn);

        /// <summary>
        /// Get a report by their guid.
        /// </summary>
        /// <returns>Report object, null if no object found.</returns>
        Report GetReportByGuid(string guid);

        /// <summary>
        /// Imports all the standard CIT reports
        /// </summary>
        void ImportStandardReports();

        /// <summary>
        /// Passes the data to the report viewer to 'View As' report
        /// </summary>
        /// <param name="strReportTitle">Title of the report.</param>
        /// <param name="description">Description of the report.</param>
        /// <param name="table">The data that will be passed to the report viewer.</param>
        void ViewAsReport(string strReportTitle, string description, DataTable table);

        /// <summary>
        /// Prompt and save as csv file
        /// </summary>
        /// <param name="strDefaultName">Default Name</param>
        /// <param name="table">DataTable</param>
        void PromptAndSaveAsCSV(string strDefaultName, DataTable table);

        void SaveAsCSV(string strCSVData, string strPath, IFileIO io);

        /// <summary>
        /// Converts datatable to comma separated string value.
        /// Doesn't drop double-quotes, but wraps them in quotes
        /// </summary>
        /// <param name="table">The value to be converted</param>
        string ConvertToCSV(DataTable table);

        /// <summary>
        /// Gets the object within ReportService from having ReportManagementConsole reference
        /// </summary>
        IReportViewer ReportViewer
        {
            get;
        }

        /// <summary>
        /// Get the core name used to check if the reporting service manager has two cores.
        /// </summary>
        string CoreName { get; }

        /// <summary>
        /// Saves the existing scheduled reports task configurations.
        /// </summary>
        /// <returns>Saved list of task configurations</returns>
        List<ScheduledReportData> SaveOldTaskConfigurations();


        /// <summary>
        /// Updates the task configurations after a report upgrade.
        /// </summary>
        /// <param name="oldTaskConfigurations">The old task configurations</param>
        void UpdateOldTaskConfigurations(List<ScheduledReportData> oldTaskConfigurations);

        /// <summary>
        /// Run a report.
        /// </summary>
        /// <param name="name">Report name.</param>
        /// <param name="layout">A byte array to run</param>
        /// <param name="scopeIds">what devices should the report run against?</param>
        /// <param name="action">parameter actions</param>
        void RunARReport(string name, byte[] layout, string scopeIds, DefaultParameterAction action);
    }
}
