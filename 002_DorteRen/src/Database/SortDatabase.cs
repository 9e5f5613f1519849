/*
 * Power Sort: attributes whose values reports order by a user-given order instead of alphabetically
 * (MP_SortAttrs names the attribute and the table holding its values with their OrderIdn).
 */
using System;
using System.Data;

namespace DorteRen.Database
{
    /// <summary>A value of a Power Sort attribute and its place in the order.</summary>
    public class SortEntry
    {
        public string Value = "";
        public int Order;
    }

    public class SortDatabase
    {
        private readonly SingleDatabase m_db;

        public SortDatabase(ref SingleDatabase db)
        {
            m_db = db;
        }

        /// <summary>The Power Sort entry of this attribute; null when it has none.</summary>
        public SortAttribute GetAttribute(string sAttribute)
        {
            DataTable dt = m_db.Get_TableValues_Param("SELECT Attribute, TableName FROM MP_SortAttrs WHERE Attribute = ?",
                new[] { "Attribute" }, new[] { sAttribute });
            if (dt == null || dt.Rows.Count == 0) return null;
            return new SortAttribute { Attribute = Convert.ToString(dt.Rows[0][0]), Table = Convert.ToString(dt.Rows[0][1]) };
        }

        // The Power Sort console (006): the attributes, their ordered values, the values not placed yet, and
        // adding and moving values (the table of an attribute: SortValue, OrderIdn).

        public string LastError
        {
            get { return m_db.LastError; }
        }

        public SortAttribute[] GetAllAttributes()
        {
            DataTable dt = m_db.Get_TableValues("SELECT Attribute, TableName FROM MP_SortAttrs ORDER BY Attribute");
            if (dt == null) return null;
            var r = new SortAttribute[dt.Rows.Count];
            for (int i = 0; i < r.Length; i++)
                r[i] = new SortAttribute { Attribute = Convert.ToString(dt.Rows[i][0]), Table = Convert.ToString(dt.Rows[i][1]) };
            return r;
        }

        /// <summary>The attribute's values, first to last.</summary>
        public SortEntry[] GetAllEntries(SortAttribute sa)
        {
            DataTable dt = m_db.Get_TableValues("SELECT SortValue, OrderIdn FROM " + sa.Table + " ORDER BY OrderIdn");
            if (dt == null) return null;
            var r = new SortEntry[dt.Rows.Count];
            for (int i = 0; i < r.Length; i++)
                r[i] = new SortEntry { Value = Convert.ToString(dt.Rows[i][0]), Order = Convert.ToInt32(dt.Rows[i][1]) };
            return r;
        }

        /// <summary>The attribute's values in the inventory that have no place in the order yet.</summary>
        public string[] GetAllMissingEntries(SortAttribute sa)
        {
            var att = new SingleAttribute(m_db, sa.Attribute);
            DataTable dt = m_db.Get_TableValues("SELECT DISTINCT " + att.Column + " FROM " + att.Table + " WHERE " + att.Column +
                " IS NOT NULL AND " + att.Column + " NOT IN (SELECT SortValue FROM " + sa.Table + ")");
            if (dt == null) return null;
            var r = new System.Collections.Generic.List<string>();
            foreach (DataRow row in dt.Rows)
            {
                string v = Convert.ToString(row[0]).Trim();
                if (v.Length > 0) r.Add(v);
            }
            r.Sort(StringComparer.CurrentCultureIgnoreCase);
            return r.ToArray();
        }

        public bool AddValue(string sValue, string sTable)
        {
            return AddValue(sValue, sTable, SingleShared.NOT_EXIST);
        }

        /// <summary>Adds a value at a place (NOT_EXIST: at the end); the values from there on move down one.</summary>
        public bool AddValue(string sValue, string sTable, int iOrder)
        {
            if (iOrder == SingleShared.NOT_EXIST)
            {
                int last;
                int.TryParse(m_db.Get_SingleValue("SELECT MAX(OrderIdn) FROM " + sTable), out last);
                iOrder = last + 1;
            }
            else if (!m_db.Execute_Param("UPDATE " + sTable + " SET OrderIdn = OrderIdn + 1 WHERE OrderIdn >= ?",
                new[] { "OrderIdn" }, new object[] { iOrder }))
                return false;
            return m_db.Execute_Param("INSERT INTO " + sTable + " (SortValue, OrderIdn) VALUES (?, ?)",
                new[] { "SortValue", "OrderIdn" }, new object[] { sValue, iOrder });
        }

        /// <summary>Moves a value to another place (NOT_EXIST: to the end), closing the gap it leaves.</summary>
        public bool MoveEntry(SortAttribute sa, SortEntry se, int iOrder)
        {
            if (!m_db.Execute_Param("DELETE FROM " + sa.Table + " WHERE SortValue = ?", new[] { "SortValue" }, new object[] { se.Value }))
                return false;
            if (!m_db.Execute_Param("UPDATE " + sa.Table + " SET OrderIdn = OrderIdn - 1 WHERE OrderIdn > ?",
                new[] { "OrderIdn" }, new object[] { se.Order }))
                return false;
            if (iOrder != SingleShared.NOT_EXIST && iOrder > se.Order)
                iOrder--;
            return AddValue(se.Value, sa.Table, iOrder);
        }
    }
}
