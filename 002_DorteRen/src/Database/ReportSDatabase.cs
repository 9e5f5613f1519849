/*
 * The stored reports (MP_Report: Product = the menu category, SubGroup, Name, Description, URL = the
 * page that shows the report's options, Data = the XML definition) as the report web site reads them.
 */
using System;
using System.Data;
using System.Text;
using System.Web;

namespace DorteRen.Database
{
    public class ReportSDatabase : SingleDatabase
    {
        public ReportSDatabase(string sConString) : base(sConString)
        {
        }

        /// <summary>The schema version as its number in DB_VERSION (17 = 9.5), as the report pages compare it.</summary>
        public new int Version
        {
            get { return (int)base.Version; }
        }

        /// <summary>The stored report with this id; null when there is none.</summary>
        public ReportSItem GetReport(int iID)
        {
            return ToItem(Get_TableValues_Param("SELECT * FROM MP_Report WHERE MP_Report_Idn = ?",
                new[] { "MP_Report_Idn" }, new[] { iID.ToString() }));
        }

        /// <summary>The stored report with this name; null when there is none.</summary>
        public ReportSItem GetReport(string sName)
        {
            return ToItem(Get_TableValues_Param("SELECT * FROM MP_Report WHERE Name = ?",
                new[] { "Name" }, new[] { sName }));
        }

        private static ReportSItem ToItem(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0) return null;
            DataRow r = dt.Rows[0];
            // A report run by the upgrade-readiness page holds its upgrade items too.
            if (Convert.ToString(r["Data"]).IndexOf("mp_vistareport.aspx", StringComparison.OrdinalIgnoreCase) >= 0)
                return new DorteRen.ERP.VistaXMLReport(r);
            return new ReportSItem(r);
        }

        /// <summary>
        /// The menu of one category's reports as HTML: a heading, then per sub-group a list of links to each
        /// report's page (its URL with cr=id) with the description; "" when the category has no reports.
        /// </summary>
        public string BuildWebHTML(string sCategory)
        {
            DataTable dt = Get_TableValues_Param("SELECT MP_Report_Idn, SubGroup, Name, Description, URL FROM MP_Report WHERE Product = ? ORDER BY SubGroup, Name",
                new[] { "Product" }, new[] { sCategory });
            if (dt == null || dt.Rows.Count == 0) return "";
            var sb = new StringBuilder();
            sb.Append("<h3>").Append(HttpUtility.HtmlEncode(sCategory)).Append("</h3>\r\n");
            string sGroup = null;
            foreach (DataRow r in dt.Rows)
            {
                // A row without a name marks an empty sub-group of the console's report store, not a report.
                if (Convert.ToString(r[2]).Length == 0) continue;
                string g = Convert.ToString(r[1]);
                if (g != sGroup)
                {
                    if (sGroup != null) sb.Append("</ul>\r\n");
                    sGroup = g;
                    if (g.Length > 0) sb.Append("<h4>").Append(HttpUtility.HtmlEncode(g)).Append("</h4>\r\n");
                    sb.Append("<ul>\r\n");
                }
                string url = Convert.ToString(r[4]);
                string id = Convert.ToInt32(r[0]).ToString();
                if (url.IndexOf("[ID]") >= 0) url = url.Replace("[ID]", id);
                else url += (url.IndexOf('?') >= 0 ? "&" : "?") + "cr=" + id;
                sb.Append("<li><a class=\"queryItem\" href=\"").Append(HttpUtility.HtmlAttributeEncode(url)).Append("\">")
                  .Append(HttpUtility.HtmlEncode(Convert.ToString(r[2]))).Append("</a> ")
                  .Append(HttpUtility.HtmlEncode(Convert.ToString(r[3]))).Append("</li>\r\n");
            }
            if (sGroup == null) return "";
            sb.Append("</ul>\r\n");
            return sb.ToString();
        }

        // The report console (006) keeps its report tree here: a group is a "Product\SubGroup" path, and a
        // row without a name keeps an empty group.

        private ReportSItem[] ToItems(DataTable dt)
        {
            if (dt == null) return null;
            var items = new ReportSItem[dt.Rows.Count];
            for (int i = 0; i < items.Length; i++)
            {
                DataTable one = dt.Clone();
                one.ImportRow(dt.Rows[i]);
                items[i] = ToItem(one);
            }
            return items;
        }

        /// <summary>Every group path, "Product" or "Product\SubGroup", that holds a report or an empty group row.</summary>
        public string[] GetAllGroups()
        {
            DataTable dt = Get_TableValues("SELECT DISTINCT Product, SubGroup FROM MP_Report ORDER BY Product, SubGroup");
            if (dt == null) return null;
            var groups = new System.Collections.Generic.List<string>();
            foreach (DataRow r in dt.Rows)
            {
                string prod = Convert.ToString(r[0]).Trim();
                string sub = Convert.ToString(r[1]).Trim();
                if (prod.Length > 0) groups.Add(sub.Length > 0 ? prod + "\\" + sub : prod);
            }
            return groups.ToArray();
        }

        /// <summary>The rows of a product; the caller picks those of one subgroup.</summary>
        public ReportSItem[] GetReportsForGroup(string sProduct, string sSubGroup)
        {
            return ToItems(Get_TableValues_Param("SELECT * FROM MP_Report WHERE Product = ? ORDER BY Name",
                new[] { "Product" }, new[] { sProduct }));
        }

        public ReportSItem[] GetAllReports()
        {
            return ToItems(Get_TableValues("SELECT * FROM MP_Report ORDER BY Product, SubGroup, Name"));
        }

        public bool DoesGroupExist(string sProduct, string sPath)
        {
            string n = Get_Single_Value_Param("SELECT COUNT(*) FROM MP_Report WHERE Product = ? AND SubGroup = ?",
                new[] { "Product", "SubGroup" }, new[] { sProduct, sPath });
            return n != null && n.Length > 0 && n != "0";
        }

        /// <summary>Keeps an empty group as a row without a name.</summary>
        public bool AddGroup(string sProduct, string sPath)
        {
            if (DoesGroupExist(sProduct, sPath)) return true;
            return Execute_Param("INSERT INTO MP_Report (GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary) " +
                "VALUES (?, ?, ?, '', '', '', '', '', '', '0')",
                new[] { "GUID", "Product", "SubGroup" }, new[] { Guid.NewGuid().ToString(), sProduct, sPath });
        }

        /// <summary>LIKE pattern (escape character !) of the group paths below a path.</summary>
        private static string Below(string sPath)
        {
            return sPath.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_").Replace("[", "![") + "\\%";
        }

        /// <summary>Renames a group path, with the groups below it.</summary>
        public bool UpdateGroup(string sProduct, string sOld, string sNew)
        {
            bool ok = Execute_Param("UPDATE MP_Report SET SubGroup = ? WHERE Product = ? AND SubGroup = ?",
                new[] { "New", "Product", "Old" }, new[] { sNew, sProduct, sOld });
            DataTable dt = Get_TableValues_Param("SELECT DISTINCT SubGroup FROM MP_Report WHERE Product = ? AND SubGroup LIKE ? ESCAPE '!'",
                new[] { "Product", "SubGroup" }, new[] { sProduct, Below(sOld) });
            if (dt != null)
                foreach (DataRow r in dt.Rows)
                {
                    string sub = Convert.ToString(r[0]);
                    ok &= Execute_Param("UPDATE MP_Report SET SubGroup = ? WHERE Product = ? AND SubGroup = ?",
                        new[] { "New", "Product", "Old" }, new[] { sNew + sub.Substring(sOld.Length), sProduct, sub });
                }
            return ok;
        }

        /// <summary>Deletes a group path, the groups below it and their reports.</summary>
        public bool DeleteSubGroup(string sProduct, string sPath)
        {
            return Execute_Param("DELETE FROM MP_Report WHERE Product = ? AND (SubGroup = ? OR SubGroup LIKE ? ESCAPE '!')",
                new[] { "Product", "SubGroup", "Like" }, new[] { sProduct, sPath, Below(sPath) });
        }

        public bool ChangeReportSubGroup(int iID, string sSubGroup)
        {
            return Execute_Param("UPDATE MP_Report SET SubGroup = ? WHERE MP_Report_Idn = ?",
                new[] { "SubGroup", "MP_Report_Idn" }, new object[] { sSubGroup, iID });
        }

        public bool DeleteReport(int iID)
        {
            return Execute_Param("DELETE FROM MP_Report WHERE MP_Report_Idn = ?", new[] { "MP_Report_Idn" }, new object[] { iID });
        }

        public bool DeleteReport(string sProduct, string sSubGroup, string sName)
        {
            return Execute_Param("DELETE FROM MP_Report WHERE Product = ? AND SubGroup = ? AND Name = ?",
                new[] { "Product", "SubGroup", "Name" }, new[] { sProduct, sSubGroup ?? "", sName });
        }

        public bool AddReport(string sProduct, string sSubGroup, string sName, string sDescription, string sURL,
            string sSampleURL, string sType, string sXml)
        {
            return AddReport(sProduct, sSubGroup, sName, sDescription, sURL, sSampleURL, sType, sXml, false);
        }

        public bool AddReport(string sProduct, string sSubGroup, string sName, string sDescription, string sURL,
            string sSampleURL, string sType, string sXml, bool bSummary)
        {
            return AddMPReport(sProduct, sSubGroup ?? "", sName, Guid.NewGuid().ToString(), sDescription, sURL,
                sSampleURL, sType, sXml, bSummary) != NOT_EXIST;
        }

        /// <summary>Replaces the definition of the report with that name.</summary>
        public bool UpdateData(string sName, string sXml)
        {
            return Execute_Param("UPDATE MP_Report SET Data = ? WHERE Name = ?", new[] { "Data", "Name" }, new[] { sXml, sName });
        }
    }
}
