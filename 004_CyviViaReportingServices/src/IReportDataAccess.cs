/*
 * Declares the storage operations the report service uses for one core. The object is initialized
 * with a core name and then exposes connection details and the database. It loads reports by id,
 * guid or name, and turns a query id into SQL, returning display columns and masks through ref
 * parameters. It also inserts, updates and deletes reports, lists them, and records report usage.
 */
using System;
using System.Data;
using System.Collections;
using CyviVia.DataServices;
using CyviVia.ManagementSuite.Queries;

namespace CyviVia.ReportingServices
{
    public interface IReportDataAccess
    {
        // Initialize
        void Initialize(string coreName);
        // Properties
        String ConnectionString { get; }
        String DataProvider { get; }
		IDatabase Database { get; }

        // Selects
        Report GetById(int reportIdn);
        Report GetByGuid(string guid);
        Query GetQueryFromReport(Report report);
        void GetMasksFromReport(int queryId, ref ArrayList aliasColumns, ref Hashtable masks);
        /// <summary>
        /// displayColumns and masks are outputs: ReportService passes both in as null and hands the
        /// filled values to the viewer after this call.
        /// </summary>
        String GetSqlFromQuery(int queryId, ref object[] displayColumns, ref Hashtable masks);
        String GetSqlFromQueryWithAlias(int queryId, ref object[] displayColumns, ref Hashtable masks, object columns);
        void EnsureAliasNamesAreUnique(object[] aliases);

        // Inserts
        void Insert(Report report);

        // Updates
        void Update(int reportIdn, string name, string description, byte[] layout);
        void Update(int reportIdn, string name, string description, int? queryIdn, string chartTypeIndex, string chartField, byte[] layout);

        // Deletes
        void Delete(int reportIdn);

        DataTable FindByName(string name);
        DataTable GetReports(int parentId);
        DataTable GetAllReports();
        /// <summary>
        /// Callers that leave out runMode record the usage with "Windows".
        /// </summary>
        void InsertReportUsage(Report report, string scheduleType, int userId, string runMode = "Windows");
        DataTable GetByName(string reportName);
    }
}
