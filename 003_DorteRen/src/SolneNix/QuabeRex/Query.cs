/*
 * A console query saved in the database (Query: its filter; QueryFields: the attributes it shows, with their
 * column names; QuerySort: the attributes it sorts by), as a report runs it in place of the report's own fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DorteRen.Database;
using SolneNix.Utility;

namespace SolneNix.QuabeRex
{
    /// <summary>
    /// Every field is filled by the constructor alone. Where takes the Filter column of the first
    /// matching Query row; Convert.ToString turns a DBNull filter into "".
    /// </summary>
    public class Query
    {
        public string Where = "";
        /// <summary>
        /// The BNFFields values in QueryFields_Idn order. Headers is built in the same loop, so
        /// Fields[i] and Headers[i] describe the same column. Fields stays an empty array when the
        /// lookup returns null or no rows.
        /// </summary>
        public string[] Fields = new string[0];
        public List<ColumnElement> Headers = new List<ColumnElement>();
        /// <summary>
        /// Sort stays null, not an empty array, when QuerySort has no rows for the query, so a
        /// reader must test for null before using it.
        /// </summary>
        public string[] Sort;
        public string[] Group;

        public Query(string sConString, int iQueryIdn)
        {
            var db = new SingleDatabase(sConString);
            string[] idn = { iQueryIdn.ToString() };
            DataTable q = db.Get_TableValues_Param("SELECT Filter FROM Query WHERE Query_Idn = ?", new[] { "Query_Idn" }, idn);
            // A null table and an empty one are both treated as an unknown id, and the constructor
            // throws ArgumentException.
            if (q == null || q.Rows.Count == 0)
                throw new ArgumentException("No query " + iQueryIdn);
            Where = Convert.ToString(q.Rows[0][0]);

            DataTable f = db.Get_TableValues_Param("SELECT BNFFields, DispName FROM QueryFields WHERE Query_Idn = ? ORDER BY QueryFields_Idn", new[] { "Query_Idn" }, idn);
            var fields = new List<string>();
            if (f != null)
                foreach (DataRow r in f.Rows)
                {
                    fields.Add(Convert.ToString(r[0]));
                    string name = Convert.ToString(r[1]);
                    // A blank DispName falls back to the attribute text. For example, DispName ""
                    // with BNFFields "Computer.Name" gives the header "Computer.Name".
                    Headers.Add(new ColumnElement(name.Length > 0 ? name : Convert.ToString(r[0])));
                }
            Fields = fields.ToArray();

            DataTable s = db.Get_TableValues_Param("SELECT BNFSort FROM QuerySort WHERE Query_Idn = ? ORDER BY QuerySort_Idn", new[] { "Query_Idn" }, idn);
            if (s != null && s.Rows.Count > 0)
            {
                Sort = new string[s.Rows.Count];
                for (int i = 0; i < Sort.Length; i++) Sort[i] = Convert.ToString(s.Rows[i][0]);
            }
        }
    }
}
