/*
 * Reads and writes report rows for one core through a DataServices database object, and turns
 * saved inventory queries into SQL for rendering. Every insert, update and delete also queues a
 * core-sync request for the affected report. The SQL builders load a Query and pick its sort and
 * alias columns. They make the aliases unique and at most 128 UTF-8 bytes, collect display masks
 * keyed by alias, and ask the query's data layer for aliased SQL. That request uses the reporting
 * connection string, which is read from the registry and decrypted. Report runs are logged to
 * ReportUsage under the console user's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.Win32;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.Queries;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.Data;
using CyviVia.DataServices;
using System.Data.Common;

namespace CyviVia.ReportingServices
{
	/// <summary>
	/// Each instance keeps its own core name, but the database object and its core name are static.
	/// They are shared by all instances until one with a different core asks for Database.
	/// </summary>
	class ReportDataAccess : IReportDataAccess
	{
		private string _coreName;
		private static IDatabase _database = null;
		private static string _dbCoreName;

        /// <summary>
		/// Initializes a new instance of the <c>ReportDataAccess</c> class.
		/// </summary>
		/// <param name="coreName"></param>
		public ReportDataAccess(string coreName)
		{
			Initialize(coreName);
		}
		
        /// <summary>
		/// Initialize the new instance of the <c>ReportDataAccess</c> class.
		/// </summary>
		/// <param name="coreName"></param>
		public void Initialize(string coreName)
		{
			_coreName = coreName;
		}

		public string ConnectionString
		{
			get
			{
				string rc = @"HKEY_LOCAL_MACHINE\Software\CyviVia\ManagementSuite\Core\Connections\Reporting";
				string user = Registry.GetValue(rc, "User", null) as string;
				// Fails before any connection string is read when the reporting User value is
				// missing or empty under this key.
				if (string.IsNullOrEmpty(user))
				{
                    throw new System.Exception(Properties.Resources.ReportingReadonlyConnectionError);
				}
                string encryptedConnectionString = CyviViaConnection.GetReportingConnectionString(_coreName);
                string connString = SecureUtility.UnProtect(encryptedConnectionString);
 
                // If the decrypted text cannot be parsed as key/value pairs, it is returned
                // unchanged.
                try
                {
                    // Convert ODBC compatible connection string to ADO.
                    DbConnectionStringBuilder adoConnectionString = new DbConnectionStringBuilder();
                    adoConnectionString.ConnectionString = connString;

                    // Both rewrites work on the same builder. The final string is taken only after
                    // both have run.
                    ConvertEncryptToAdoFormat(adoConnectionString);
                    ConvertTrustServerCertToAdoFormat(adoConnectionString);

                    connString = adoConnectionString.ConnectionString;
                }
                catch
                {
                    // Not a big deal.  Moving on....
                }

                return connString;
            }
        }

        /// <summary>
        /// Outdated connection string (ODBC), convert to proper format (ADO). 
        /// </summary>
        /// <param name="dbConnectionString"></param>
        private static void ConvertEncryptToAdoFormat(System.Data.Common.DbConnectionStringBuilder dbConnectionString)
        {
            // Only an Encrypt value of yes, in any letter case, is replaced, by Use Encryption for
            // Data=true. Values such as no stay under the original key.
            object encryptValue = null;
            try
            {
                string key = @"Encrypt";
                if (dbConnectionString.TryGetValue(key, out encryptValue))
                    if (encryptValue.ToString().ToLower() == @"yes")
                    {
                        dbConnectionString.Remove(key);
                        dbConnectionString.Add(@"Use Encryption for Data", @"true");
                    }
            }
            catch
            {
                // Not a big deal.  Moving on ....
            }
        }

        /// <summary>
        /// Mirrors ConvertEncryptToAdoFormat: only TrustServerCertificate=no is rewritten, to Trust
        /// Server Certificate=false. Other values stay as they are.
        /// </summary>
        private static void ConvertTrustServerCertToAdoFormat(System.Data.Common.DbConnectionStringBuilder dbConnectionString)
        {
            object serverCertValue = null;
            try
            {
                string key = @"TrustServerCertificate";
                if (dbConnectionString.TryGetValue(key, out serverCertValue))
                    if (serverCertValue.ToString().ToLower() == @"no")
                    {
                        dbConnectionString.Remove(key);
                        dbConnectionString.Add(@"Trust Server Certificate", @"false");
                    }
            }
            catch
            {
                // Not a big deal.  Moving on ....
            }
        }

        /// <summary>
        /// The core names are compared case-insensitively, so names differing only in case reuse
        /// the cached object. An instance with another core replaces the shared object for all
        /// instances.
        /// </summary>
        public CyviVia.DataServices.IDatabase Database
		{
			get
			{
				// Invalidate the database object if it is a new report core
				if (null == _database ||
					0 != String.Compare(_dbCoreName, _coreName, true))
				{
					_dbCoreName = _coreName;
					_database = CyviVia.DataServices.DBProvider.GetDatabaseInstance(_coreName);
					// CoreName is set only when both are non-null. Insert later writes
					// Database.CoreName as the report's SourceCore.
					if (_database != null && _coreName != null)
						_database.CoreName = _coreName;
				}

				return _database;
			}
		}

		public string DataProvider
		{
			get
			{
				// A fixed provider name: the SQL Server Native Client 11 OLE DB provider.
				return @"SQLNCLI11";				
			}
		}

		/// <summary>
		/// Get a report from it's primary key.
		/// </summary>
		/// <param name="reportIdn"></param>
		/// <returns></returns>
		public Report GetById(int reportIdn)
		{
			// The row goes straight to Report(DataRow), which reads every Report column, hence
			// select *.
			DataRow reportRow = Database.ExecuteRow("select * from Report where Report_Idn = ?", reportIdn);

			return new Report(reportRow);
		}

		/// <summary>
		/// Get a report from it's GUID.
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public Report GetByGuid(string guid)
		{
			DataRow reportRow = Database.ExecuteRow("select * from Report where Guid = ?", guid);

			return new Report(reportRow);
		}

		/// <summary>
		/// Create a report.
		/// </summary>
		/// <param name="report"></param>
		public void Insert(Report report)
		{
			// The value returned by ExecuteInsert becomes the new ReportIdn, which is then used to
			// find the report for the sync request. Query_Idn, the chart fields, IsCanned and Guid
			// are not written by this insert.
			report.ReportIdn = Database.ExecuteInsert("Report",
				new string[] {"Name", "Description", "Layout", "Type", "ReportType", "ConsoleUser_Idn", "LastSavedDate", "SourceCore"},
				new object[] {report.Name, report.Description, report.Layout, report.Type, report.ReportType, report.ConsoleUserIdn, @Database.GetDate(), Database.CoreName});
			CoreSyncRequest.Add(EReport.Find(report.ReportIdn), CoreSyncActionEnum.Update);
		}

		/// <summary>
		/// Update a report.
		/// </summary>
		/// <param name="reportIdn"></param>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="layout"></param>
		public void Update(int reportIdn, string name, string description, byte[] layout)
		{
			// Revision is raised by one in SQL, so each save bumps it without reading it first.
			string sql = "update Report set Name = ?, Description = ?, Layout = ?, LastSavedDate = ?, Revision = Revision + 1 where report_idn = ?";
			Database.ExecuteNonQuery(sql, name, description, layout, Database.GetDate(), reportIdn);
			CoreSyncRequest.Add(EReport.Find(reportIdn), CoreSyncActionEnum.Update);
		}

		/// <summary>
		/// Updates a report
		/// </summary>
		/// <param name="reportIdn"></param>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="queryIdn"></param>
		/// <param name="chartTypeIndex"></param>
		/// <param name="chartField"></param>
		/// <param name="layout"></param>
		public void Update(int reportIdn, string name, string description, int? queryIdn, string chartTypeIndex, string chartField, byte[] layout)
		{
			// chartTypeIndex is stored as given. Report maps the stored text back through "1"/"2"
			// or "Bar2D"/"Pie2D".
			string sql = "update Report set Name = ?, Description = ?, Query_Idn = ?, ChartType = ?, ChartField = ?, Layout = ?, LastSavedDate = ?, Revision = Revision + 1 where report_idn = ?";
			Database.ExecuteNonQuery(sql, name, description, queryIdn, chartTypeIndex, chartField, layout, Database.GetDate(), reportIdn);
			CoreSyncRequest.Add(EReport.Find(reportIdn), CoreSyncActionEnum.Update);
		}

		/// <summary>
		/// Delete a report
		/// </summary>
		/// <param name="reportIdn"></param>
		public void Delete(int reportIdn)
		{
			// Group memberships are removed first. The sync request is queued while the Report row
			// still exists for EReport.Find, and the row itself is deleted last.
			Database.ExecuteNonQuery("delete from CustomGroupReport where Member_Idn = ?", reportIdn);
			CoreSyncRequest.Add(EReport.Find(reportIdn), CoreSyncActionEnum.Delete);
			Database.ExecuteNonQuery("delete from Report where Report_Idn = ?", reportIdn);
		}

		/// <summary>
		/// Find all reports with a matching name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public DataTable FindByName(string name)
		{
			// Only the stored name is upper-cased, and % is appended, so this is a prefix match. A
			// caller must pass an upper-case prefix: "INV" matches "Inventory", "inv" does not.
			// Any % or _ in the name also acts as a wildcard.
			string sql = "select Name from Report where upper(Name) like ?";
			return Database.ExecuteDataTable(sql, name + @"%");
		}

		/// <summary>
		/// Builds a hash table of column masks.
		/// </summary>
		internal Hashtable GetMasks(ArrayList aliases, ArrayList columns)
		{
			// The data layer takes the columns as an object by ref, so the list is passed as an
			// array.
			object cols = columns.ToArray();
			
			Array masks = DBCache.db.IDal.GetMasks(ConnectionString, ref cols);
			Hashtable mkHash = new Hashtable();

			// Row 0 of the two-dimensional mask array holds one mask per column, in the same order
			// as aliases. If the second dimension is empty, the table comes back empty.
			if (masks != null && masks.GetLength(1) > 0)
			{
				for (int i = 0; i < aliases.Count; i++)
				{
					// The first occurrence of an alias wins, and null or empty masks are left out.
					// A lookup for an alias with no mask therefore returns null from the
					// Hashtable.
					if (mkHash.ContainsKey(aliases[i]) == false)
					{
						if (masks.GetValue(0, i) != null && !masks.GetValue(0, i).ToString().Equals(string.Empty))
							mkHash.Add(aliases[i], masks.GetValue(0, i));
					}
				}
			}

			return mkHash;
		}

		public Query GetQueryFromReport(Report report)
		{
			// See if it's a DDR that has a query.
			if (report.QueryIdn != null)
				return new Query(DBCache.db, report.QueryIdn.Value);
			else	// No query (shouldn't happen)
				return null;
		}
		
		public void GetMasksFromReport(int queryId, ref ArrayList aliasColumns, ref Hashtable masks)
		{
			// Gets all the column info from a query and then creates the masks
			Query query = new Query(DBCache.db, queryId);

			// Both outputs are replaced: aliasColumns with the query's aliases as stored, without
			// EnsureAliasNamesAreUnique, and masks keyed by those aliases.
			aliasColumns = query.AliasColumns;

			// Create column mask hash
			masks = GetMasks(aliasColumns, query.DisplayColumns);
		}

		/// <summary>
		/// Gets a SQL query and associated column names from a saved CMS query.
		/// </summary>
		/// <param name="queryId"></param>
		/// <param name="displayColumns"></param>
		/// <param name="masks"></param>
		/// <returns></returns>
		public string GetSqlFromQuery(int queryId, ref object[] displayColumns, ref Hashtable masks)
		{
			Query query = new Query(DBCache.db, queryId);

			// sortCols will only be passed back if the query is filtered with an subquery.
			// The following call to GetSql requires a sort column to be set when the database
			// is SQL Server.  The first column should do the trick.
			object sortCols = (query.SortColumns == null) ?
				new string[] { query.DisplayColumns[0].ToString() } :
				query.SortColumns.ToArray();

			object bnf = query.Bnf;

			// Get the column names without aliases. In the case where there are no aliases, 
			// set the alias columns to be the regular column 0.
			object displayCols = query.DisplayColumns.ToArray();
			object aliasCols = (query.AliasColumns == null) ?
				query.DisplayColumns.ToArray() :
				query.AliasColumns.ToArray();


			// Make sure we don't exceed SQL-92 limits on column names  (Since Write Back creates a table with these aliases, but other reports don't care. :( )
			EnsureAliasNamesAreUnique( (object[])aliasCols );

			// Takes the column names from the previous calls, 
			// generates SQL and then returns the SQL string.
			displayColumns = (object[])aliasCols;
			// displayColumns already refers to the same array as aliasCols, so the caller sees the
			// unique, trimmed aliases. Masks are keyed by query.AliasColumns as stored (or the
			// display columns when there are no aliases), not by these adjusted names.
			masks = GetMasks(query.AliasColumns ?? query.DisplayColumns, query.DisplayColumns);
			string sql = query.Idal.GetSQLWithAlias(ConnectionString, bnf, ref sortCols, ref aliasCols, ref displayCols, 0);

			return sql;
		}

		

		/// <summary>
		/// Gets a SQL query and associated column names from a saved CMS query. Parameter column list to include in SQL.
		/// </summary>
		/// <param name="queryId"></param>
		/// <param name="displayColumns"></param>
		/// <param name="masks"></param>
		/// <returns></returns>
		public string GetSqlFromQueryWithAlias(int queryId, ref object[] displayColumns, ref Hashtable masks, object columns)
		{
			// Works like GetSqlFromQuery, except that the caller's columns object replaces the
			// query's display columns in the call to GetSQLWithAlias. Aliases, sort columns and
			// masks still come from the saved query.
			Query query = new Query(DBCache.db, queryId);

			// sortCols will only be passed back if the query is filtered with an subquery.
			// The following call to GetSql requires a sort column to be set when the database
			// is SQL Server.  The first column should do the trick.
			object sortCols = (query.SortColumns == null) ?
				new string[] { query.DisplayColumns[0].ToString() } :
				query.SortColumns.ToArray();

			object bnf = query.Bnf;

			// Get the column names without aliases. In the case where there are no aliases, 
			// set the alias columns to be the regular column 0.
			object aliasCols = (query.AliasColumns == null) ?
				query.DisplayColumns.ToArray() :
				query.AliasColumns.ToArray();


			// Make sure we don't exceed SQL-92 limits on column names  (Since Write Back creates a table with these aliases, but other reports don't care. :( )
			EnsureAliasNamesAreUnique( ( object[] ) aliasCols );

			// Takes the column names from the previous calls, 
			// generates SQL and then returns the SQL string.
			displayColumns = ( object[] ) aliasCols;
			masks = GetMasks(query.AliasColumns ?? query.DisplayColumns, query.DisplayColumns);
			string sql = query.Idal.GetSQLWithAlias(ConnectionString, bnf, ref sortCols, ref aliasCols, ref columns, 0);

			return sql;
		}

		/// <summary>
		/// Removes any columns which produce duplicate aliases, and ensure that every alias is less than
		/// 128 bytes. This will be useful when trying to produce a SQL 92 compatible result.
		/// </summary>
		/// <param name="aliases"></param>
		public void EnsureAliasNamesAreUnique( object[] aliases )
		{
			// Holds the upper-cased names already used, so uniqueness ignores case: "Name" and
			// "NAME" collide.
			IList<string> aliasList = new List<string>();
			for( int aliasOrderIndex = 0; aliasOrderIndex < aliases.Length; ++aliasOrderIndex )
			{
				int numAttempts = 0;
				string aliasName;
				string aliasSuffix = string.Empty;
				do
				{
					// Each attempt restarts from the original text. It is trimmed until the text
					// plus the suffix fits in 128 UTF-8 bytes, then the suffix is appended.
					aliasName = aliases[aliasOrderIndex].ToString();
					int suffixLength = aliasSuffix.Length;
					// Bytes are counted but one character is removed at a time, so a multi-byte
					// character is dropped whole. The suffix is counted in characters, which
					// equals bytes for its digits.
					while( Encoding.UTF8.GetByteCount( aliasName ) + suffixLength > 128 ) // W/ the suffix it would violate sql-92
					{
						aliasName = aliasName.Remove( aliasName.Length -1 );  // trim off last character
					}
					aliasName += aliasSuffix;
					// The suffixes run empty, "0", "1", "2" and so on. For example, Name, NAME,
					// name become Name, NAME0, name1.
					aliasSuffix = (numAttempts++).ToString();  // next iteration, numAttempt's value + 1
				}

				while( aliasList.Contains( aliasName.ToUpper() ) );
				aliasList.Add( aliasName.ToUpper() );
				// The array is changed in place; this is how callers receive the adjusted aliases.
				aliases[aliasOrderIndex] = aliasName; //replace original value w/ truncated, unique one.
			}
		}

        /// <summary>
		/// This method returns a list of reports with specified parent group.
		/// </summary>
		public DataTable GetReports(int parentGroupId)
        {
            return Database.ExecuteDataTable(GetReportsInGroupSql(), parentGroupId);
        }

		public DataTable GetAllReports()
		{
			return Database.ExecuteDataTable("select Report.* from Report");
		}

		/// <summary>
		/// Joins through CustomGroupReport, so only reports that belong to the group given as the
		/// single parameter are returned.
		/// </summary>
		private string GetReportsInGroupSql()
		{
			// The Report table will have all the information for non-sub reports
			return @"
				select
					Report.*
				from
					CustomGroupReport,
					Report
				where
					CustomGroup_Idn = ?
					and CustomGroupReport.Member_Idn = Report.Report_Idn";
        }

		public DataTable GetByName(string reportName)
		{
			// Unlike FindByName, this is an exact match on the name and returns whole rows.
			const string sql = @"select * from Report where Name =?";
			
			return Database.ExecuteDataTable(sql, reportName);
		}

		/// <summary>
		/// This method logs report usage.
		/// </summary>
		public void InsertReportUsage(Report report, string scheduleType, int userId, string runMode = "Windows")
		{
			//get user name
			DataTable dt = Database.ExecuteDataTable("select * from ConsoleUser where ConsoleUser_Idn = ?", userId);
			// Usage is logged only when the user id exists in ConsoleUser; otherwise nothing is
			// written and no error is raised.
			if (dt.Rows.Count > 0)
			{
				// StartTime is this machine's local time, whereas LastSavedDate uses
				// Database.GetDate. IsCanned 1 is logged as StandardReport, any other value as
				// CustomReport.
				Database.ExecuteInsert("ReportUsage",
											new string[] { "Name", "Description", "StartTime", "Type", "ScheduleType", "UserName", "RunMode" },
											new object[] { report.Name, report.Description, System.DateTime.Now, (report.IsCanned == 1) ? "StandardReport" : "CustomReport", scheduleType, dt.Rows[0]["UserName"].ToString() , runMode });
			}
		}
	}
}
