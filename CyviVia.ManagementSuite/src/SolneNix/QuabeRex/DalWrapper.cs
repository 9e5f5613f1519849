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

        /// <summary>A wrapper on the data-access layer of the database the connection string names.</summary>
        public static DalWrapper BuildDalWrapper(string sConString)
        {
            DalWrapper dw = new DalWrapper();
            dw.m_dal = new CyviVia.ManagementSuite.Database.Database(sConString).IDal;
            return dw;
        }

        /// <summary>SELECT the display attributes WHERE the filter ORDER BY the sort attributes (see MetaQuery).</summary>
        public string GetSQL(string sConString, string sWhere, string[] sSort, string[] sGroup, string[] sDisplay, int iNum)
        {
            object sort = sSort, group = sGroup, display = sDisplay;
            return m_dal.GetSQL(sConString, sWhere, ref sort, ref group, ref display, iNum);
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
