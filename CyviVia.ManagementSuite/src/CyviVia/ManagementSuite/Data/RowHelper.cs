/*
 * Reads typed values from a data row, with a default for a missing row, column or null.
 */
using System;
using System.Data;

namespace CyviVia.ManagementSuite.Data
{
    public static class RowHelper
    {
        public static int GetInt(DataRow row, string column, int defaultValue)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row.IsNull(column))
                return defaultValue;
            return Convert.ToInt32(row[column]);
        }
    }
}
