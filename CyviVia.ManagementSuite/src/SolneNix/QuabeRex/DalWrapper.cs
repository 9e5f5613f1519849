/*
 * The inventory library's handle on the suite's data-access layer (Interop.IDALLib): builds the SQL
 * of a saved query and reads the column and table of a selected item back out of such SQL.
 */
using System;
using System.Text.RegularExpressions;
using Interop.IDALLib;

namespace SolneNix.QuabeRex
{
    public class DalWrapper
    {
        private IDalClass m_dal;
        private string m_sLanguage = "ENU";
        private System.Data.DataTable m_Queries;

        /// <summary>
        /// True when the report supplies its own SQL (its WHERE text is the whole statement) and its own
        /// column masks (Masks) instead of the data-access layer building them from attribute paths.
        /// </summary>
        public bool NoDAL;

        /// <summary>The column masks of a NoDAL report: [0, i] the display mask, [1, i] the type (INT, DATE, DATETIME or text).</summary>
        public string[,] Masks;

        /// <summary>
        /// The connection string in clear: the inventory library hands on its string protected (SecureUtility),
        /// as QuabeRex keeps it; the suite's own callers pass it plain (a plain one always holds a ';').
        /// </summary>
        private static string Plain(string sConString)
        {
            return string.IsNullOrEmpty(sConString) || sConString.Contains(";") ? sConString : CyviVia.ManagementSuite.Database.SecureUtility.UnProtect(sConString);
        }

        private static CyviVia.ManagementSuite.Database.Database OpenCore(string sConString)
        {
            return new CyviVia.ManagementSuite.Database.Database(Plain(sConString));
        }

        /// <summary>Binds this wrapper to the data-access layer of the database the connection string names.</summary>
        public void LoadLanguage(string sConString, string sLanguage)
        {
            m_dal = OpenCore(sConString).IDal;
            m_sLanguage = sLanguage;
        }

        /// <summary>Lets go of the database connection (the next call binds again).</summary>
        public void ConClear()
        {
            m_Queries = null;
        }

        /// <summary>
        /// The masks of the columns: [0, i] the display mask and [1, i] "DATE" for dates, "" for the rest; for a
        /// NoDAL report the report's own masks. A counted column ("attribute COUNT", see GetSQL) adds the count's
        /// column after the others.
        /// </summary>
        public string[,] GetMasks(string sConString, string[] sCols)
        {
            if (NoDAL && Masks != null) return Masks;
            object cols = Array.ConvertAll(sCols, IDalClass.Uncounted);
            Array dal = m_dal.GetMasks(CyviVia.ManagementSuite.Database.SecureUtility.UnProtect(sConString), ref cols);
            int count = Array.Exists(sCols, c => c != IDalClass.Uncounted(c)) ? 1 : 0;
            string[,] masks = new string[2, sCols.Length + count];
            for (int i = 0; i < sCols.Length + count; i++)
            {
                masks[0, i] = i < sCols.Length ? Convert.ToString(dal.GetValue(0, i)) : "";
                masks[1, i] = masks[0, i].Length > 0 ? "DATE" : "";
            }
            return masks;
        }

        /// <summary>GetMasks of fields given as [i, 0] attribute, [i, 1] qualifier.</summary>
        public string[,] GetMasks(string sConString, string[,] aFields)
        {
            return GetMasks(sConString, Attributes(aFields));
        }

        /// <summary>GetERPSQL of fields given as [i, 0] attribute, [i, 1] qualifier.</summary>
        public string GetERPSQL(string sConString, string sWhere, string[] sSort, string[] sGroup, string[,] aDisplay, int iNum)
        {
            return GetERPSQL(sConString, sWhere, sSort, sGroup, Attributes(aDisplay), iNum);
        }

        private static string[] Attributes(string[,] aFields)
        {
            string[] a = new string[aFields.GetLength(0)];
            for (int i = 0; i < a.Length; i++) a[i] = aFields[i, 0];
            return a;
        }

        /// <summary>A number as the column shows it: INT with its numeric mask, DATE as seconds since 1970 in the date mask.</summary>
        public string FormatInteger(int iValue, string sType, string sMask)
        {
            if (sType == "DATE")
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(iValue).ToLocalTime().ToString(IDalClass.DateMask);
            return sMask.Length > 0 ? iValue.ToString(sMask) : iValue.ToString();
        }

        /// <summary>The SQL of an ERP report: its own statement when NoDAL, else as GetSQL builds it.</summary>
        public string GetERPSQL(string sConString, string sWhere, string[] sSort, string[] sGroup, string[] sDisplay, int iNum)
        {
            return NoDAL ? sWhere : GetSQL(sConString, sWhere, sSort, sGroup, sDisplay, iNum);
        }

        /// <summary>Reads the console's saved queries (Query: id and name), for GetFieldsEx and GetCount.</summary>
        public void OpenQuerySet(string sConString)
        {
            var db = OpenCore(sConString);
            m_Queries = db.ExecuteDataTableP("SELECT Query_Idn, Name FROM Query ORDER BY Name");
        }

        /// <summary>The saved queries as [field, row]: field 0 the id, field 1 the name (iRow -1: every row).</summary>
        public Array GetFieldsEx(int iRow, int iFlags)
        {
            int n = GetCount();
            int first = iRow < 0 ? 0 : iRow;
            int count = iRow < 0 ? n : Math.Min(1, n - first);
            object[,] a = new object[2, count];
            for (int i = 0; i < count; i++)
            {
                a[0, i] = m_Queries.Rows[first + i][0];
                a[1, i] = m_Queries.Rows[first + i][1];
            }
            return a;
        }

        /// <summary>How many saved queries OpenQuerySet read.</summary>
        public int GetCount()
        {
            return m_Queries == null ? 0 : m_Queries.Rows.Count;
        }

        /// <summary>A wrapper on the data-access layer of the database the connection string names.</summary>
        public static DalWrapper BuildDalWrapper(string sConString)
        {
            DalWrapper dw = new DalWrapper();
            dw.m_dal = OpenCore(sConString).IDal;
            return dw;
        }

        /// <summary>SELECT the display attributes WHERE the filter ORDER BY the sort attributes (see MetaQuery).</summary>
        public string GetSQL(string sConString, string sWhere, string[] sSort, string[] sGroup, string[] sDisplay, int iNum)
        {
            if (NoDAL) return sWhere;
            object sort = sSort, group = sGroup, display = sDisplay;
            return m_dal.GetSQL(Plain(sConString), sWhere, ref sort, ref group, ref display, iNum);
        }

        /// <summary>
        /// The column (without its alias) of the iCol-th selected item and the table that alias
        /// stands for in the FROM clause; without an alias, the first table.
        /// </summary>
        public void ParseSQLForColAndTable(string sSQL, int iCol, ref string sCol, ref string sTable)
        {
            Match m = Regex.Match(sSQL, @"^\s*SELECT\s+(?:DISTINCT\s+)?(.*?)\s+FROM\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                throw new ArgumentException("Not a SELECT statement: " + sSQL);
            string item = m.Groups[1].Value.Split(',')[iCol].Trim();
            item = Regex.Replace(item, @"\s+AS\s+.*$", "", RegexOptions.IgnoreCase);
            int dot = item.LastIndexOf('.');
            sCol = item.Substring(dot + 1).Trim();
            if (dot < 0)
            {
                sTable = Regex.Match(m.Groups[2].Value, @"^\s*([\w.]+)").Groups[1].Value;
                return;
            }
            string alias = item.Substring(0, dot).Trim();
            Match t = Regex.Match(m.Groups[2].Value, @"(?:^|\bJOIN\s+|,\s*)([\w.]+)\s+(?:AS\s+)?" + Regex.Escape(alias) + @"\b", RegexOptions.IgnoreCase);
            sTable = t.Success ? t.Groups[1].Value : alias;
        }

        /// <summary>The alias the table has in the FROM clause, or null when it has none.</summary>
        public string GetAlias(string sSQL, string sTable)
        {
            Match m = Regex.Match(sSQL, @"(?:\bFROM\s+|\bJOIN\s+|,\s*)" + Regex.Escape(sTable) + @"\s+(?:AS\s+)?(\w+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                return null;
            string alias = m.Groups[1].Value;
            return Regex.IsMatch(alias, @"^(WHERE|ON|LEFT|RIGHT|INNER|OUTER|JOIN|ORDER|GROUP|WITH)$", RegexOptions.IgnoreCase) ? null : alias;
        }
    }
}
