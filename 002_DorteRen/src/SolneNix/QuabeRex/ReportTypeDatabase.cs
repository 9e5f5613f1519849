/*
 * Reads, inserts and deletes rows of the report type table through query helpers inherited from
 * QuabeRex; the connection-string constructor connects at once. A new identifier is taken as one
 * above the current maximum.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data;
using DorteRen.Utility;

namespace SolneNix.QuabeRex
{
    public class ReportTypeDatabase : QuabeRex
    {
        private const string GET_REPORT_TYPES = "SELECT ReportTypeIdn, Name FROM DPIReportType ORDER BY Name";
        private const string ADD_REPORT_TYPE = "INSERT INTO DPIReportType(ReportTypeIdn, Name) VALUES({0}, '{1}')";
        private const string GET_NEXT_TYPE_IDN = "SELECT MAX(ReportTypeIdn) FROM DPIReportType";
        private const string DELETE_REPORT_TYPE = "DELETE FROM DPIReportType WHERE ReportTypeIdn = {0}";

        public ReportTypeDatabase()
            : base()
        {
        }

        public ReportTypeDatabase(string sConString)
            : base(sConString)
        {
            Connect();
        }

        public DataTable GetReportTypes()
        {
            return Get_TableValues(GET_REPORT_TYPES);
        }

        public void Add(int Type, string Name)
        {
            // Single quotes in the name are doubled before it is formatted into the quoted SQL
            // literal; a null name formats as an empty string.
            Execute_Statement(String.Format(ADD_REPORT_TYPE, Type.ToString(), Name == null ? Name : Name.Replace("'", "''")));
        }

        public void Add(string Name)
        {
            int id = -1;
            try
            {
                // When the lookup or conversion throws, id falls back to 1 and becomes 2 after the
                // increment; otherwise a maximum of 7 gives 8.
                id = Convert.ToInt32(Get_SingleValue("DPIReportType", "MAX(ReportTypeIdn)", ""));
            }
            catch
            {
                id = 1;
            }
            id++;
            Add(id, Name);
        }

        public void Remove(int Type)
        {
            Execute_Statement(String.Format(DELETE_REPORT_TYPE, Type.ToString()));
        }
    }
}
