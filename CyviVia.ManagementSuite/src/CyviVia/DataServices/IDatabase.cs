/*
 * A core database: SQL with positional "?" parameters.
 */
using System;
using System.Data;

namespace CyviVia.DataServices
{
    public interface IDatabase
    {
        /// <summary>
        /// DBProvider sets this to the core name it was asked for.
        /// </summary>
        string CoreName { get; set; }
        /// <summary>
        /// Parameters bind in order to the "?" placeholders in sql.
        /// </summary>
        DataRow ExecuteRow(string sql, params object[] parameters);
        DataTable ExecuteDataTable(string sql, params object[] parameters);
        int ExecuteNonQuery(string sql, params object[] parameters);
        /// <summary>
        /// columns and values are parallel arrays matched by index.
        /// </summary>
        int ExecuteInsert(string table, string[] columns, object[] values);
        DateTime GetDate();
    }
}
