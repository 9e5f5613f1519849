/*
 * Contracts for database connection objects: the data source and credentials are set as
 * properties, and Connect opens the connection. The bulk methods write a DataTable into a named
 * table, and the overloads that take column mappings and unique columns report success as a bool.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SolneNix.QuabeRex
{
	public interface i_QuabeRex
	{
		int TimeOut {get; set;}
		string DSN {get; set;}
		string UID {get; set;}
		string PWD {get; set;}

        SolneNix.QuabeRex.QuabeRex.DB_TYPE Type {get;}
        SolneNix.QuabeRex.QuabeRex.DB_VERSION Version {get;}

        bool Connect();

        void BulkInsertIntoTable(System.Data.DataTable dt, string table);
        bool BulkInsertIntoTable(System.Data.DataTable dt, string table,
            System.Collections.Generic.IDictionary<string, string> mappings);
        bool BulkInsertOrUpdateIntoTable(System.Data.DataTable dt, string table,
            System.Collections.Generic.IDictionary<string, string> mappings,
            System.Collections.Generic.IEnumerable<string> uniqueColumns);
	}

    /// <summary>
    /// The fixed Guid gives this interface a stable identity when it is exposed to COM.
    /// </summary>
    [Guid("4D35EF45-97F6-478a-83C6-5865A9584CE5")]
    public interface i_APM
    {
		string DSN {get; set; }
		string UID {get; set; }
		string PWD {get; set; }

        SolneNix.QuabeRex.QuabeRex.DB_TYPE Type {get;}
        SolneNix.QuabeRex.QuabeRex.DB_VERSION Version {get;}

        /// <summary>
        /// Unlike i_QuabeRex, Connect takes the data source and credentials as arguments.
        /// </summary>
        bool Connect(string sDSN, string sUID, string sPWD);
        void Export(string sAccessFile);
        void Import(string sAccessFile);
    }
}
