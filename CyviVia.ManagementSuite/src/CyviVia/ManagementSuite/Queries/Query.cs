/*
 * A saved inventory query: its filter (BNF) from the Query table and its columns, in order, from
 * QueryColumn (display column, alias or else the column name, optional sort position).
 */
using System;
using System.Collections;
using System.Data;

namespace CyviVia.ManagementSuite.Queries
{
    public class Query
    {
        /// <summary>
        /// Throws ArgumentException when no Query row has this id; the columns are read in
        /// ColumnOrder, so DisplayColumns, AliasColumns and SortColumns share that order.
        /// </summary>
        public Query(CyviVia.ManagementSuite.Database.Database db, int queryIdn)
        {
            DataRow row = db.ExecuteRowP("select Name, Filter from Query where Query_Idn = ?", queryIdn);
            if (row == null)
                throw new ArgumentException("No query " + queryIdn);
            Name = Convert.ToString(row["Name"]);
            // A NULL filter becomes an empty string; any other value is kept as the field's own
            // object, not converted to a string.
            Bnf = row["Filter"] is DBNull ? string.Empty : row["Filter"];
            Idal = db.IDal;

            DisplayColumns = new ArrayList();
            ArrayList aliases = new ArrayList();
            // Keyed by SortOrder, so sort columns come out by that number: SortOrder 2 on "A" and
            // 1 on "B" gives SortColumns ["B", "A"]. A repeated SortOrder makes Add throw.
            SortedList sorts = new SortedList();
            DataTable columns = db.ExecuteDataTableP("select ColumnName, Alias, SortOrder from QueryColumn where Query_Idn = ? order by ColumnOrder", queryIdn);
            foreach (DataRow column in columns.Rows)
            {
                DisplayColumns.Add(Convert.ToString(column["ColumnName"]));
                string alias = Convert.ToString(column["Alias"]);
                // Convert.ToString turns a NULL alias into "", so a missing or empty alias falls
                // back to the column name and AliasColumns stays index-for-index with
                // DisplayColumns.
                aliases.Add(alias.Length > 0 ? alias : Convert.ToString(column["ColumnName"]));
                if (!(column["SortOrder"] is DBNull))
                    sorts.Add(Convert.ToInt32(column["SortOrder"]), Convert.ToString(column["ColumnName"]));
            }
            AliasColumns = aliases;
            // Null, not an empty list, when no column has a sort order.
            SortColumns = sorts.Count > 0 ? new ArrayList(sorts.GetValueList()) : null;
        }

        public string Name { get; private set; }
        public object Bnf { get; private set; }
        public ArrayList DisplayColumns { get; private set; }
        public ArrayList AliasColumns { get; private set; }
        public ArrayList SortColumns { get; private set; }
        public Interop.IDALLib.IDalClass Idal { get; private set; }
    }
}
