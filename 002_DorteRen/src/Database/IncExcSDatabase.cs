/*
 * Include/exclude lists: a list (MP_IncExc, its attribute in MP_IEAttrs) sorts the values of one attribute
 * into included, excluded and not yet decided (unresolved). As the reports' SQL reads them, each attribute
 * (source Table.Column) has a table of its values, MP<Table><Column> (MP<Table><Column>_Idn, <Column>), and
 * a table of the decisions, MPInc<Table><Column> (IncExcIdn, MP<Table><Column>_Idn, Type); a value without a
 * decision row is unresolved.
 */
using System;
using System.Data;

namespace DorteRen.Database
{
    public class IncExcIEItem
    {
        public string Attribute = "";
        public string SourceTable = "";
        public string SourceColumn = "";
    }

    /// <summary>A list as the console shows it (an attribute without lists gives one without a name).</summary>
    public class IncExcSItem
    {
        public int ID = -1;
        public string Name = "";
        public string Description = "";
        public string Attribute1 = "";
        public string SourceTable = "";
        public string SourceColumn = "";
    }

    /// <summary>A value of a list's attribute: its id in the value table and its text.</summary>
    public class IncExcIDs
    {
        public int ID;
        public string Value = "";
    }

    public class IncExcSDatabase : SingleDatabase
    {
        public enum INCLUDED_TYPE
        {
            UNRESOLVED = 0,
            INCLUDED = 1,
            EXCLUDED = 2,
            Unresolved = UNRESOLVED,
            Unknown = UNRESOLVED,
            Included = INCLUDED,
            Excluded = EXCLUDED
        }

        /// <summary>The list's attribute, e.g. Computer.Type.</summary>
        public string Attribute = "";
        /// <summary>The table and column the attribute's values come from.</summary>
        public string Table = "";
        public string Column = "";
        /// <summary>Set for a "Combined" (computers and other devices) attribute.</summary>
        public bool Combined;

        public IncExcSDatabase(string sConString) : base(sConString)
        {
        }

        private string ValueTable { get { return "MP" + Table + Column; } }
        private string DecisionTable { get { return "MPInc" + Table + Column; } }
        private string IdnColumn { get { return ValueTable + "_Idn"; } }

        /// <summary>The source table and column recorded for the attribute; empty when none is.</summary>
        public IncExcIEItem GetIEItemForAttr(string sAttribute)
        {
            var item = new IncExcIEItem { Attribute = sAttribute };
            DataTable dt = Get_TableValues_Param("SELECT SourceTable, SourceColumn FROM MP_IEAttrs WHERE Attribute = ?",
                new[] { "Attribute" }, new[] { sAttribute });
            if (dt != null && dt.Rows.Count > 0)
            {
                item.SourceTable = Convert.ToString(dt.Rows[0][0]);
                item.SourceColumn = Convert.ToString(dt.Rows[0][1]);
            }
            return item;
        }

        /// <summary>Records the attribute with its source table and column, when not yet recorded.</summary>
        public void CheckAttrib()
        {
            string n = Get_Single_Value_Param("SELECT COUNT(*) FROM MP_IEAttrs WHERE Attribute = ?", new[] { "Attribute" }, new[] { Attribute });
            if (n == null || n == "0")
                Execute_Param("INSERT INTO MP_IEAttrs (Attribute, SourceTable, SourceColumn, TableName) VALUES (?, ?, ?, ?)",
                    new[] { "Attribute", "SourceTable", "SourceColumn", "TableName" }, new[] { Attribute, Table, Column, ValueTable });
        }

        /// <summary>Creates the attribute's value and decision tables when they do not exist.</summary>
        public void CheckTables()
        {
            if (Table.Length == 0 || Column.Length == 0) return;
            if (!TableExists(ValueTable))
                Execute_Statement("CREATE TABLE " + ValueTable + " (" + IdnColumn + " int IDENTITY(1,1) PRIMARY KEY, " + Column + " nvarchar(255))");
            if (!TableExists(DecisionTable))
                Execute_Statement("CREATE TABLE " + DecisionTable + " (IncExcIdn int, " + IdnColumn + " int, Type int)");
        }

        private bool TableExists(string sTable)
        {
            string n = Get_Single_Value_Param("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE LOWER(TABLE_NAME) = LOWER(?)",
                new[] { "TABLE_NAME" }, new[] { sTable });
            return n != null && n != "0";
        }

        /// <summary>Adds the attribute's values found in its source table that the value table does not hold yet.</summary>
        public void UpdateUnresolved()
        {
            Execute_Statement("INSERT INTO " + ValueTable + " (" + Column + ") SELECT DISTINCT S." + Column + " FROM " + Table + " S " +
                "WHERE S." + Column + " IS NOT NULL AND S." + Column + " NOT IN (SELECT V." + Column + " FROM " + ValueTable + " V WHERE V." + Column + " IS NOT NULL)");
        }

        /// <summary>The lists on an attribute: id and name.</summary>
        public DataTable GetIncExcListTable(string sAttribute)
        {
            return Get_TableValues_Param("SELECT L.IncExcIdn, L.IncName FROM MP_IncExc L, MP_IEAttrs A " +
                "WHERE A.MP_IEAttrs_Idn = L.IEAttrsIdn1 AND A.Attribute = ? ORDER BY L.IncName", new[] { "Attribute" }, new[] { sAttribute });
        }

        /// <summary>The values no decision of the list covers: id and value.</summary>
        public DataTable GetUnresolvedTable(int iIncExc)
        {
            return Get_TableValues_Param("SELECT V." + IdnColumn + ", V." + Column + " FROM " + ValueTable + " V WHERE V." + IdnColumn +
                " NOT IN (SELECT D." + IdnColumn + " FROM " + DecisionTable + " D WHERE D.IncExcIdn = ?) ORDER BY V." + Column,
                new[] { "IncExcIdn" }, new[] { iIncExc.ToString() });
        }

        public DataTable GetIncludedTable(int iIncExc)
        {
            return Decided(iIncExc, INCLUDED_TYPE.INCLUDED);
        }

        public DataTable GetExcludedTable(int iIncExc)
        {
            return Decided(iIncExc, INCLUDED_TYPE.EXCLUDED);
        }

        private DataTable Decided(int iIncExc, INCLUDED_TYPE eType)
        {
            return Get_TableValues_Param("SELECT V." + IdnColumn + ", V." + Column + " FROM " + ValueTable + " V, " + DecisionTable + " D " +
                "WHERE V." + IdnColumn + " = D." + IdnColumn + " AND D.IncExcIdn = ? AND D.Type = ? ORDER BY V." + Column,
                new[] { "IncExcIdn", "Type" }, new[] { iIncExc.ToString(), ((int)eType).ToString() });
        }

        /// <summary>Moves a value of the list to included, excluded or back to unresolved.</summary>
        public bool ChangeList(INCLUDED_TYPE eType, int iIncExc, int iValueIdn)
        {
            string[] cols = { "IncExcIdn", IdnColumn };
            string[] vals = { iIncExc.ToString(), iValueIdn.ToString() };
            if (!Execute_Param("DELETE FROM " + DecisionTable + " WHERE IncExcIdn = ? AND " + IdnColumn + " = ?", cols, vals))
                return false;
            if (eType == INCLUDED_TYPE.UNRESOLVED) return true;
            return Execute_Param("INSERT INTO " + DecisionTable + " (IncExcIdn, " + IdnColumn + ", Type) VALUES (?, ?, ?)",
                new[] { "IncExcIdn", IdnColumn, "Type" }, new[] { iIncExc.ToString(), iValueIdn.ToString(), ((int)eType).ToString() });
        }

        // The include/exclude console (006): lists with their attributes, and their values as IncExcIDs.

        private const string LISTS = "SELECT A.Attribute, A.SourceTable, A.SourceColumn, L.IncExcIdn, L.IncName, L.Description " +
            "FROM MP_IEAttrs A LEFT JOIN MP_IncExc L ON L.IEAttrsIdn1 = A.MP_IEAttrs_Idn";

        private static IncExcSItem ToItem(DataRow r)
        {
            return new IncExcSItem
            {
                Attribute1 = Convert.ToString(r[0]), SourceTable = Convert.ToString(r[1]), SourceColumn = Convert.ToString(r[2]),
                ID = Convert.IsDBNull(r[3]) ? -1 : Convert.ToInt32(r[3]), Name = Convert.ToString(r[4]), Description = Convert.ToString(r[5])
            };
        }

        /// <summary>Every recorded attribute with its lists.</summary>
        public IncExcSItem[] GetIncExcList()
        {
            DataTable dt = Get_TableValues(LISTS + " ORDER BY A.Attribute, L.IncName");
            if (dt == null) return null;
            var items = new IncExcSItem[dt.Rows.Count];
            for (int i = 0; i < items.Length; i++) items[i] = ToItem(dt.Rows[i]);
            return items;
        }

        public IncExcSItem GetIncExcReport(int iIncExc)
        {
            DataTable dt = Get_TableValues_Param(LISTS + " WHERE L.IncExcIdn = ?", new[] { "IncExcIdn" }, new object[] { iIncExc });
            return dt == null || dt.Rows.Count == 0 ? null : ToItem(dt.Rows[0]);
        }

        /// <summary>Adds a list on a recorded attribute; gives its id or NOT_EXIST.</summary>
        public int AddList(string sName, string sDescription, string sAttribute, string sAttribute2)
        {
            int iAttr;
            if (!int.TryParse(Get_Single_Value_Param("SELECT MP_IEAttrs_Idn FROM MP_IEAttrs WHERE Attribute = ?", "Attribute", sAttribute), out iAttr))
                return NOT_EXIST;
            return AddMPIncExc(sName, sDescription ?? "", iAttr, NOT_EXIST);
        }

        /// <summary>Gives a list the decisions of another on the same attribute.</summary>
        public bool CopyList(int iFrom, int iTo)
        {
            IncExcSItem item = GetIncExcReport(iFrom);
            if (item == null) return false;
            Table = item.SourceTable;
            Column = item.SourceColumn;
            return Execute_Param("INSERT INTO " + DecisionTable + " (IncExcIdn, " + IdnColumn + ", Type) SELECT ?, " + IdnColumn + ", Type FROM " +
                DecisionTable + " WHERE IncExcIdn = ?", new[] { "To", "From" }, new object[] { iTo, iFrom });
        }

        /// <summary>Deletes a list with its decisions.</summary>
        public bool DeleteList(int iIncExc)
        {
            IncExcSItem item = GetIncExcReport(iIncExc);
            if (item != null && item.SourceTable.Length > 0)
            {
                Table = item.SourceTable;
                Column = item.SourceColumn;
                if (TableExists(DecisionTable))
                    Execute_Param("DELETE FROM " + DecisionTable + " WHERE IncExcIdn = ?", new[] { "IncExcIdn" }, new object[] { iIncExc });
            }
            return Execute_Param("DELETE FROM MP_IncExc WHERE IncExcIdn = ?", new[] { "IncExcIdn" }, new object[] { iIncExc });
        }

        /// <summary>Renames a list; refused (false) for an edit that ends without a name (Esc, or Enter on an unchanged name under Mono).</summary>
        public bool ChangeName(int iIncExc, string sName, string sDescription)
        {
            if (string.IsNullOrEmpty(sName)) return false;
            return Execute_Param("UPDATE MP_IncExc SET IncName = ?, Description = ? WHERE IncExcIdn = ?",
                new[] { "IncName", "Description", "IncExcIdn" }, new object[] { sName, sDescription ?? "", iIncExc });
        }

        private static IncExcIDs[] ToIDs(DataTable dt)
        {
            if (dt == null) return null;
            var ids = new IncExcIDs[dt.Rows.Count];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = new IncExcIDs { ID = Convert.ToInt32(dt.Rows[i][0]), Value = Convert.ToString(dt.Rows[i][1]) };
            return ids;
        }

        public IncExcIDs[] GetIncluded(int iIncExc)
        {
            return ToIDs(GetIncludedTable(iIncExc));
        }

        public IncExcIDs[] GetExcluded(int iIncExc)
        {
            return ToIDs(GetExcludedTable(iIncExc));
        }

        public IncExcIDs[] GetUnresolved(int iIncExc)
        {
            return ToIDs(GetUnresolvedTable(iIncExc));
        }
    }
}
