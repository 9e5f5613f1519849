/*
 * Typed reads of a result row's columns; a NULL gives 0 or null.
 */
using System;
using System.Data;

namespace CyviVia.ManagementSuite.Database
{
    public static class DataRowExtensions
    {
        public static int GetInt(this DataRow row, string column)
        {
            return row.IsNull(column) ? 0 : Convert.ToInt32(row[column]);
        }

        public static string GetString(this DataRow row, string column)
        {
            return row.IsNull(column) ? null : Convert.ToString(row[column]);
        }
    }
}
