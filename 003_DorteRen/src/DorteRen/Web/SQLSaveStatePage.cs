/*
 * The base page of the report option forms and report runners: holds the report's table (Dt) and saves
 * report results as files for download: Excel (an Excel 2003 XML workbook, one worksheet per table, the
 * columns the page's CreateTableFromTable names), XML (the DataSet's own XML) and CSV.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace DorteRen.Web
{
    public class SQLSaveStatePage : System.Web.UI.Page
    {
        public DataTable Dt;

        /// <summary>The text of an HTML fragment without its tags (a report cell's number inside its font/link markup).</summary>
        protected static string StripHtml(string s)
        {
            return Regex.Replace(s ?? "", "<[^>]*>", "").Trim();
        }

        /// <summary>The CREATE TABLE statement of the sheet a table is saved as: "CREATE TABLE [name] ([col] TYPE, ...)".</summary>
        protected virtual string CreateTableFromTable(ref DataTable dt)
        {
            if (dt == null) return "";
            var sb = new StringBuilder("CREATE TABLE [" + (string.IsNullOrEmpty(dt.TableName) ? "Sheet1" : dt.TableName) + "] (");
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append("[" + dt.Columns[i].ColumnName + "] " + (dt.Columns[i].DataType == typeof(int) ? "INT" : "VARCHAR(255)"));
            }
            return sb.Append(")").ToString();
        }

        public bool SaveAsExcel(string sFile, DataSet ds, string sTitle)
        {
            if (ds == null) return false;
            try
            {
                using (var w = new StreamWriter(sFile, false, new UTF8Encoding(false)))
                {
                    w.WriteLine("<?xml version=\"1.0\"?>");
                    w.WriteLine("<?mso-application progid=\"Excel.Sheet\"?>");
                    w.WriteLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
                    if (!string.IsNullOrEmpty(sTitle))
                        w.WriteLine("<DocumentProperties xmlns=\"urn:schemas-microsoft-com:office:office\"><Title>" + SecurityElement.Escape(sTitle) + "</Title></DocumentProperties>");
                    foreach (DataTable t in ds.Tables)
                    {
                        DataTable dt = t;
                        WriteSheet(w, dt, CreateTableFromTable(ref dt));
                    }
                    w.WriteLine("</Workbook>");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SaveAsExcel(string sFile, ref DataTable dt)
        {
            return SaveAsExcel(sFile, Wrap(dt), dt == null ? "" : dt.TableName);
        }

        public bool SaveAsXml(string sFile, DataSet ds)
        {
            if (ds == null) return false;
            try
            {
                ds.WriteXml(sFile, XmlWriteMode.WriteSchema);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SaveAsXml(string sFile, ref DataTable dt)
        {
            return SaveAsXml(sFile, Wrap(dt));
        }

        public bool SaveAsCSV(string sFile, DataSet ds)
        {
            if (ds == null) return false;
            try
            {
                using (var w = new StreamWriter(sFile, false, new UTF8Encoding(false)))
                {
                    foreach (DataTable dt in ds.Tables)
                    {
                        var cells = new List<string>();
                        foreach (DataColumn c in dt.Columns) cells.Add(Csv(c.ColumnName));
                        w.WriteLine(string.Join(",", cells));
                        foreach (DataRow r in dt.Rows)
                        {
                            cells.Clear();
                            foreach (DataColumn c in dt.Columns) cells.Add(Csv(Convert.IsDBNull(r[c]) ? "" : r[c].ToString()));
                            w.WriteLine(string.Join(",", cells));
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SaveAsCSV(string sFile, ref DataTable dt)
        {
            return SaveAsCSV(sFile, Wrap(dt));
        }

        /// <summary>
        /// The SQL with every table it reads (after FROM, JOIN or a comma of a FROM list, in each part of a UNION)
        /// prefixed by sTableAdd (another core's [server].[database].dbo.), except the org-unit map tables and the
        /// include/exclude tables (MP&lt;sInExTable&gt;..., MPInc&lt;sInExTable&gt;...), which stay local.
        /// </summary>
        protected string ReplaceTable(string sSQL, string sTableAdd, string sInExTable)
        {
            return Regex.Replace(sSQL, @"(\bFROM\s+|\bJOIN\s+|,\s*)([A-Za-z_][\w]*)(?=\s|$|\))", m =>
            {
                string table = m.Groups[2].Value;
                if (m.Groups[1].Value.StartsWith(",") && !InFromList(sSQL, m.Index)) return m.Value;
                if (table.StartsWith("MP_BU_Map", StringComparison.OrdinalIgnoreCase)) return m.Value;
                if (!string.IsNullOrEmpty(sInExTable)
                    && (table.StartsWith("MP" + sInExTable, StringComparison.OrdinalIgnoreCase)
                        || table.StartsWith("MPInc" + sInExTable, StringComparison.OrdinalIgnoreCase)))
                    return m.Value;
                return m.Groups[1].Value + sTableAdd + table;
            }, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The Computer_Idn of each device the report's SQL lists (its computers being the table A0), comma-separated
        /// as CreateGroup.aspx reads them: each SELECT of the statement (each part of a UNION) selects A0.Computer_Idn.
        /// </summary>
        protected static string ComputerIdns(SolneNix.QuabeRex.QuabeRex db, string sSQL)
        {
            if (sSQL == null || !Regex.IsMatch(sSQL, @"\bComputer\s+A0\b", RegexOptions.IgnoreCase)) return "";
            string sql = Regex.Replace(sSQL, @"(^\s*\(?|\bUNION\s*\(?)\s*SELECT\s+.*?\s+FROM\s", "$1SELECT DISTINCT A0.Computer_Idn FROM ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            DataTable dt = db.Get_TableValues(Regex.Replace(sql, @"\s+ORDER\s+BY\s+[^()]*$", "", RegexOptions.IgnoreCase));
            var ids = new List<string>();
            if (dt != null)
                foreach (DataRow r in dt.Rows) ids.Add(r[0].ToString());
            return string.Join(",", ids);
        }

        /// <summary>Whether the text before position i is inside a FROM list (after a FROM, before its WHERE/GROUP/ORDER).</summary>
        private static bool InFromList(string sSQL, int i)
        {
            string before = sSQL.Substring(0, i).ToUpperInvariant();
            int from = before.LastIndexOf("FROM ");
            if (from < 0) return false;
            string tail = before.Substring(from);
            return tail.IndexOf(" WHERE ") < 0 && tail.IndexOf(" GROUP BY ") < 0 && tail.IndexOf(" ORDER BY ") < 0 && tail.IndexOf("SELECT ") < 0;
        }

        private static DataSet Wrap(DataTable dt)
        {
            if (dt == null) return null;
            if (dt.DataSet != null) return dt.DataSet;
            var ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }

        private static string Csv(string s)
        {
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }

        /// <summary>One worksheet: the columns the CREATE TABLE statement names (all when it names none), then the rows.</summary>
        private static void WriteSheet(TextWriter w, DataTable dt, string sCreate)
        {
            var cols = new List<DataColumn>();
            Match m = Regex.Match(sCreate ?? "", @"CREATE TABLE\s+\[([^\]]*)\]\s*\((.*)\)", RegexOptions.Singleline);
            string sheet = m.Success ? m.Groups[1].Value : dt.TableName;
            if (m.Success)
                foreach (Match c in Regex.Matches(m.Groups[2].Value, @"\[([^\]]*)\]"))
                    if (dt.Columns.Contains(c.Groups[1].Value)) cols.Add(dt.Columns[c.Groups[1].Value]);
            if (cols.Count == 0)
                foreach (DataColumn c in dt.Columns) cols.Add(c);
            w.WriteLine("<Worksheet ss:Name=\"" + SecurityElement.Escape(string.IsNullOrEmpty(sheet) ? "Sheet1" : sheet) + "\"><Table>");
            w.Write("<Row>");
            foreach (DataColumn c in cols) w.Write("<Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(c.ColumnName) + "</Data></Cell>");
            w.WriteLine("</Row>");
            foreach (DataRow r in dt.Rows)
            {
                w.Write("<Row>");
                foreach (DataColumn c in cols)
                {
                    object v = r[c];
                    bool num = v is int || v is long || v is short || v is decimal || v is double || v is float;
                    string s = Convert.IsDBNull(v) ? "" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                    w.Write("<Cell><Data ss:Type=\"" + (num ? "Number" : "String") + "\">" + SecurityElement.Escape(s) + "</Data></Cell>");
                }
                w.WriteLine("</Row>");
            }
            w.WriteLine("</Table></Worksheet>");
        }
    }
}
