/*
 * Saved reports (MP_ReportList: a report's name, description, the URL of its runner page and the options the
 * user chose, "name=value&..."), which scheduled and saved runs read back.
 */
using System.Data;

namespace DorteRen.Database
{
    public class ReportListDatabase : SingleDatabase
    {
        public ReportListDatabase(string sConString) : base(sConString)
        {
        }

        /// <summary>The saved report with this id; null when there is none.</summary>
        public ReportItem GetReport(int iID)
        {
            DataTable dt = Get_TableValues_Param("SELECT * FROM MP_ReportList WHERE MP_ReportList_Idn = ?",
                new[] { "MP_ReportList_Idn" }, new[] { iID.ToString() });
            return dt == null || dt.Rows.Count == 0 ? null : new ReportItem(dt.Rows[0]);
        }

        // The report console's (006) Manage Reports screen: the saved reports and their groups
        // (MP_Reports_Members: MP_AddOn_Groups_Idn, MP_ReportList_Idn).

        private static ReportList ToList(DataTable dt)
        {
            var list = new ReportList();
            if (dt != null)
                foreach (DataRow r in dt.Rows)
                    list.Add(new ReportItem(r));
            return list;
        }

        public ReportList GetReportReports()
        {
            return ToList(Get_TableValues("SELECT * FROM MP_ReportList ORDER BY ReportName"));
        }

        public ReportList GetGroupReports(int iGroup)
        {
            return ToList(Get_TableValues_Param("SELECT * FROM MP_ReportList WHERE MP_ReportList_Idn IN " +
                "(SELECT MP_ReportList_Idn FROM MP_Reports_Members WHERE MP_AddOn_Groups_Idn = ?) ORDER BY ReportName",
                new[] { "MP_AddOn_Groups_Idn" }, new object[] { iGroup }));
        }

        /// <summary>Puts a saved report in a group; gives the report's id, or NOT_EXIST.</summary>
        public int AddGroupReport(int iGroup, int iReport)
        {
            string[] cols = { "MP_AddOn_Groups_Idn", "MP_ReportList_Idn" };
            object[] vals = { iGroup, iReport };
            string sel = "SELECT MP_ReportList_Idn FROM MP_Reports_Members WHERE MP_AddOn_Groups_Idn = ? AND MP_ReportList_Idn = ?";
            if (string.IsNullOrEmpty(Get_Single_Value_Param(sel, cols, vals))
                && !Execute_Param("INSERT INTO MP_Reports_Members (MP_AddOn_Groups_Idn, MP_ReportList_Idn) VALUES (?, ?)", cols, vals))
                return NOT_EXIST;
            return iReport;
        }

        public bool DeleteGroupReport(int iGroup, int iReport)
        {
            return Execute_Param("DELETE FROM MP_Reports_Members WHERE MP_AddOn_Groups_Idn = ? AND MP_ReportList_Idn = ?",
                new[] { "MP_AddOn_Groups_Idn", "MP_ReportList_Idn" }, new object[] { iGroup, iReport });
        }

        /// <summary>Deletes a saved report and its group memberships.</summary>
        public bool DeleteReport(int iReport)
        {
            string[] cols = { "MP_ReportList_Idn" };
            object[] vals = { iReport };
            Execute_Param("DELETE FROM MP_Reports_Members WHERE MP_ReportList_Idn = ?", cols, vals);
            return Execute_Param("DELETE FROM MP_ReportList WHERE MP_ReportList_Idn = ?", cols, vals);
        }

        /// <summary>Saves a report under its name (the report site's schedule page passes the texts with their
        /// quotes doubled, as for SQL text): replaces the saved report of that name, else adds one.
        /// Gives the report's id, or NOT_EXIST with LastError set.</summary>
        public int SaveReport(string sName, string sDescription, string sURL, string sOptions, int iType)
        {
            SetError("");
            string[] cols = { "Description", "URL", "Options", "ReportTypeIdn", "ReportName" };
            object[] vals = { sDescription.Replace("''", "'"), sURL.Replace("''", "'"), sOptions.Replace("''", "'"), iType, sName.Replace("''", "'") };
            string sel = "SELECT MAX(MP_ReportList_Idn) FROM MP_ReportList WHERE ReportName = ?";
            bool bDone = string.IsNullOrEmpty(Get_Single_Value_Param(sel, new[] { cols[4] }, new[] { vals[4] }))
                ? Execute_Param("INSERT INTO MP_ReportList (Description, URL, Options, ReportTypeIdn, ReportName) VALUES (?, ?, ?, ?, ?)", cols, vals)
                : Execute_Param("UPDATE MP_ReportList SET Description = ?, URL = ?, Options = ?, ReportTypeIdn = ? WHERE ReportName = ?", cols, vals);
            if (!bDone)
            {
                if (LastError.Length == 0) SetError("The report " + vals[4] + " was not saved.");
                return NOT_EXIST;
            }
            return System.Convert.ToInt32(Get_Single_Value_Param(sel, new[] { cols[4] }, new[] { vals[4] }));
        }

        /// <summary>Stores a saved report's name, description, URL, type and options.</summary>
        public bool SaveReport(ReportItem item)
        {
            string options = item.Items == null ? "" : item.EncodedParameters();
            string[] cols = { "ReportName", "Description", "URL", "ReportTypeIdn", "Options", "MP_ReportList_Idn" };
            object[] vals = { item.Name, item.Description, item.URL, item.Type, options, item.ID };
            if (item.ID == NOT_EXIST)
                return Execute_Param("INSERT INTO MP_ReportList (ReportName, Description, URL, ReportTypeIdn, Options) VALUES (?, ?, ?, ?, ?)",
                    new[] { cols[0], cols[1], cols[2], cols[3], cols[4] }, new[] { vals[0], vals[1], vals[2], vals[3], vals[4] });
            return Execute_Param("UPDATE MP_ReportList SET ReportName = ?, Description = ?, URL = ?, ReportTypeIdn = ?, Options = ? WHERE MP_ReportList_Idn = ?",
                cols, vals);
        }
    }
}
