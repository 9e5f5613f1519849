/*
 * Copies one query row into fields: both ids through QuabeRex.GetInt, QueryType through
 * RowHelper.GetInt with NOT_EXIST passed, and the name and user name with trailing spaces trimmed.
 */
using System.Data;
using CyviVia.ManagementSuite.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>A console query (a row of Query joined with its owner's ConsoleUser row).</summary>
    public class Query2
    {
        public int ID = QuabeRex.NOT_EXIST;
        public int ConsoleUserIdn = QuabeRex.NOT_EXIST;
        public int QueryType = QuabeRex.NOT_EXIST;
        public string Name = "";
        public string UserName = "";

        public Query2(DataRow dr)
        {
            ID = QuabeRex.GetInt(dr["Query_Idn"]);
            ConsoleUserIdn = QuabeRex.GetInt(dr["ConsoleUser_Idn"]);
            QueryType = RowHelper.GetInt(dr, "QueryType", QuabeRex.NOT_EXIST);
            // A DBNull name gives an empty string here, since DBNull.ToString returns one.
            Name = dr["Name"].ToString().TrimEnd();
            UserName = dr["UserName"].ToString().TrimEnd();
        }
    }
}
