/*
 * The suite's data-access layer for saved queries: turns a query's filter and columns into SQL and
 * tells the display mask of each column. Columns and filter name attributes by their metadata paths
 * (see MetaQuery).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Interop.IDALLib
{
    public class IDalClass
    {
        public const string DateMask = "MM/dd/yyyy HH:mm";

        private readonly CyviVia.ManagementSuite.Database.Database _db;

        public IDalClass(CyviVia.ManagementSuite.Database.Database db)
        {
            _db = db;
        }

        private CyviVia.ManagementSuite.Database.Database Connect(string connStr)
        {
            return string.IsNullOrEmpty(connStr) || connStr == _db.ConnectionString ? _db : new CyviVia.ManagementSuite.Database.Database(connStr);
        }

        /// <summary>
        /// One row of masks, one per column: a date mask for date and time columns, empty for the
        /// rest.
        /// </summary>
        public Array GetMasks(string connStr, ref object columns)
        {
            object[] cols = (object[])columns;
            string[,] masks = new string[1, cols.Length];
            MetaQuery meta = new MetaQuery(Connect(connStr));
            for (int i = 0; i < cols.Length; i++)
            {
                DataRow type = null;
                try
                {
                    MetaQuery.Attribute a = meta.Resolve(cols[i].ToString());
                    type = Connect(connStr).ExecuteRowP(
                        "select data_type from information_schema.columns where lower(table_name) = lower(?) and lower(column_name) = lower(?)",
                        a.Table, a.Column);
                }
                catch (ArgumentException)
                {
                    // not an attribute of the metadata: no mask
                }
                string dataType = type == null ? string.Empty : type[0].ToString();
                masks[0, i] = dataType.StartsWith("timestamp") || dataType == "date" ? DateMask : string.Empty;
            }
            return masks;
        }

        /// <summary>
        /// The SQL of a saved query: display and sort attributes and the filter named by their
        /// metadata paths (see MetaQuery). With group columns, or a display column "attribute COUNT"
        /// (a graph report), the rows are counted: the display columns, then COUNT(*), grouped by the
        /// display columns. Flags are not used by this layer.
        /// </summary>
        public string GetSQL(string connStr, object bnf, ref object sortColumns, ref object groupColumns, ref object displayColumns, int flags)
        {
            string[] display = ToStrings(displayColumns);
            string[] group = ToStrings(groupColumns);
            bool count = display != null && Array.Exists(display, c => c != Uncounted(c))
                || group != null && Array.Exists(group, c => c.Trim().Length > 0);
            if (display != null)
                display = Array.ConvertAll(display, Uncounted);
            string sql = new MetaQuery(Connect(connStr)).Build(bnf as string, ToStrings(sortColumns), display);
            return count ? Counted(sql) : sql;
        }

        /// <summary>The attribute of a display column, without the " COUNT" that marks a counted one.</summary>
        internal static string Uncounted(string column)
        {
            return column.EndsWith(" COUNT") ? column.Substring(0, column.Length - " COUNT".Length) : column;
        }

        /// <summary>SELECT columns, COUNT(*) FROM ... GROUP BY columns [ORDER BY ...] of a statement MetaQuery built.</summary>
        private static string Counted(string sql)
        {
            int from = sql.IndexOf(" FROM ");
            string columns = sql.Substring("SELECT ".Length, from - "SELECT ".Length);
            int order = sql.IndexOf(" ORDER BY ");
            if (order < 0) order = sql.Length;
            return "SELECT " + columns + ", COUNT(*)" + sql.Substring(from, order - from) + " GROUP BY " + columns + sql.Substring(order);
        }

        private static string[] ToStrings(object columns)
        {
            object[] items = columns as object[];
            return items == null ? null : Array.ConvertAll(items, c => c == null ? "" : c.ToString());
        }

        /// <summary>
        /// Deletes the devices with the given Computer_Idn values (an object[]) and every row of
        /// theirs: all base tables with a Computer_Idn column, the Computer table last, in one
        /// transaction.
        /// </summary>
        public void DeleteDevices(string connStr, ref object computerIdns)
        {
            CyviVia.ManagementSuite.Database.Database db = Connect(connStr);
            DataTable tables = db.ExecuteDataTableP(
                "SELECT C.TABLE_NAME FROM INFORMATION_SCHEMA.COLUMNS C, INFORMATION_SCHEMA.TABLES T " +
                "WHERE C.TABLE_SCHEMA = T.TABLE_SCHEMA AND C.TABLE_NAME = T.TABLE_NAME AND T.TABLE_TYPE = 'BASE TABLE' " +
                "AND UPPER(C.COLUMN_NAME) = 'COMPUTER_IDN' AND UPPER(C.TABLE_NAME) <> 'COMPUTER'");
            db.BeginTransaction();
            try
            {
                foreach (object idn in (object[])computerIdns)
                {
                    foreach (DataRow table in tables.Rows)
                        db.ExecuteNonQueryP("DELETE FROM " + table[0] + " WHERE Computer_Idn = ?", idn);
                    db.ExecuteNonQueryP("DELETE FROM Computer WHERE Computer_Idn = ?", idn);
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// The SQL of a saved query as GetSQL builds it, each display attribute selected as its alias.
        /// </summary>
        public string GetSQLWithAlias(string connStr, object bnf, ref object sortColumns, ref object aliasColumns, ref object displayColumns, int flags)
        {
            return new MetaQuery(Connect(connStr)).Build(bnf as string,
                ToStrings(sortColumns), ToStrings(displayColumns), ToStrings(aliasColumns));
        }
    }
}
