/*
 * Describes one attribute inside a metadata group: its column name, width, mask, key and link
 * settings, plus abstract value reads, writes and searches per computer that subclasses implement.
 * Key lookup is handed to the parent, and IsLinked is derived from LinkColumn rather than stored.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
	public abstract class MetaAttribute : CacheItemBase
	{
        protected MetaAttribute() { }
        

        MetaArchitecture m_Architecture = null;
        public MetaArchitecture Architecture
        {
            get { return m_Architecture; }
            set { m_Architecture = value; }
        }

        public abstract DATAFIELDTYPE Type
        {
            get;
            set;
        }
        bool m_IsKey = false;
        public bool IsKey
        {
            get { return m_IsKey; }
            set { m_IsKey = value; }
        }

        /// <summary>
        /// Protected so subclasses can assign it directly; it starts as ODatabase.NOT_EXIST until
        /// set.
        /// </summary>
        protected int m_ValueType = ODatabase.NOT_EXIST;
        public int ValueType
        {
            get { return m_ValueType; }
            set { m_ValueType = value; }
        }

        string m_ColumnName = "";
        public string ColumnName { get { return m_ColumnName; } set { m_ColumnName = value; } }
        public string LinkColumn { get; set; }
        public string ParentLinkColumn { get; set; }

        string m_Description = "";
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        /// <summary>
        /// Defaults to 255 unless set, for example by MetaGroup.GetAttribute when it creates an
        /// attribute with a given length.
        /// </summary>
        int m_MaxColWidth = 255;
        public int MaxColWidth
        {
            get { return m_MaxColWidth; }
            set { m_MaxColWidth = value; }
        }
        string m_Mask = "";
        public string Mask
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }
        bool m_OneToMany = false;
        public bool OneToMany
        {
            get
            {
                return m_OneToMany;
            }
            set { m_OneToMany = value; }
        }

        public bool IsLinked
        {
            get {
                // An unset LinkColumn auto-property is null, so a fresh attribute is not linked;
                // an empty string also counts as not linked.
                return LinkColumn != null && LinkColumn.Length > 0;
            }
        }

        /// <summary>
        /// Delegates to the parent, so every attribute of the same parent gets the same answer,
        /// which need not be this attribute.
        /// </summary>
        public MetaAttribute GetKeyAttribute()
        {
            return Parent.GetKeyAttribute();
        }

        public abstract string GetValue();
        public abstract string GetValue(int MachineID);
        public abstract int[] GetComputersWhereValue(string myValue);
        public abstract int[] GetAllComputersWhereValue(string myValue);
        public abstract DataTable GetDistinctValues();
        public abstract DataTable GetDistinctValues(int iComputerIdn);
        public abstract string[] GetAllValues(int iComputerIdn);

        public abstract void SetValue(string sKey, string sValue);
        public abstract void SetValue(string sValue, int iComputer, string sKey);
        /// <summary>
        /// WhereLine uses this as both the selected and the compared column when it builds NOT IN
        /// subqueries.
        /// </summary>
        public abstract string IdnColumn { get; set; }
        public abstract string Format(string sData);
        public abstract bool DeleteValueLike(int iComputer, string sValue);
    }
}
