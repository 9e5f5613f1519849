/*
 * Declares the parameter action enum and a report service contract. The contract covers creating,
 * updating and deleting reports, and running them either directly or with the viewer form handed
 * back. It also covers designing layouts, generating a layout from a stored query, exporting
 * reports, and producing CSV from a table or from SQL.
 */
using System;
using System.Data;
using CyviVia.DataServices;
using System.Windows.Forms;
using CyviVia.ManagementSuite.Queries;

namespace CyviVia.ReportingServices
{
    public enum DefaultParameterAction
    {
        Load,
        Save,
        LoadSave,
        /// <summary>
        /// DoNothing is given the explicit value 9, so Load, Save and LoadSave take 0, 1 and 2, and
        /// the values 3 to 8 have no name.
        /// </summary>
        DoNothing = 9,
    };

    public interface IReportService
    {
        IReportViewer ReportViewer { get; }

        Report CreateNewReport(int ownerid, string name, string description);
        Report CreateReport(int ownerid, string name, string description, Byte[] layout);
        Byte[] CreateDefaultReport(string name, string description);
        void UpdateReport(int reportIdn, string name, string description, int? queryIdn, string chartTypeIndex, string chartField, Byte[] layout);
        void UpdateReport(int reportIdn, string name, string description, Byte[] layout);
        void MoveReport(int reportIdn, int newGroupIdn);
        void DeleteReport(int reportIdn);
        void RunReport(string name, Byte[] layout, string scopeIds);
        void RunReport(string name, Byte[] layout, string scopeIds, DefaultParameterAction action);
        void RunARReport(string name, Byte[] layout, string scopeIds, DefaultParameterAction action);
        Form RunReportAndReturnViewer(string name, Byte[] layout, string scopeIds);
        Form RunReportAndReturnViewer(string name, Byte[] layout, string scopeIds, DefaultParameterAction action);
        /// <summary>
        /// The layout is passed by reference; in ReportService the layout held by the designed
        /// report afterwards is written back into it.
        /// </summary>
        DialogResult DesignReport(string name, ref Byte[] layout);
        void AutogenerateReport(Report report, int queryId, string name, ReportServiceChartType chartType, string queryField);
        void AutogenerateReportWithAlias(Report report, int queryId, string name, ReportServiceChartType chartType, string queryField, Object columns);
        void ClearReportItems(Report report);
        String AddFileExtensionToImportFilter(String originalFilter);
        String NativeFileExtension { get; }
        void ExportReport(int reportIdn, string unc, string scopeIds);
        /// <summary>
        /// The database and the file writer factory come from the caller; the params array travels
        /// with the SQL into the database query.
        /// </summary>
        void ExportToCSV( String strTargetPath, String strSQL, IDatabase db, IFileIO io, params object[] parameters );
        Report GetReport(int reportIdn);
        Report GetReportByGuid(string guid);
        void ImportStandardReports();
        void ViewAsReport( String strReportTitle, String description, DataTable table );
        void PromptAndSaveAsCSV( String strDefaultName, DataTable table );
        void SaveAsCSV( String strCSVData, String strPath, IFileIO io );
        string ConvertToCSV(DataTable table);
    }
}
