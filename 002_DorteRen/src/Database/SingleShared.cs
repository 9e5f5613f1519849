/*
 * What inventory objects (SingleObject) and attributes (SingleAttribute) share: the database,
 * the BNF name ("Computer.Network.IP Address"), the table, the metadata Idn and the names in each
 * language, and the walk down METAOBJRELATIONS from a root object to a named child.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;
using DorteRen.Database.Common;

namespace DorteRen.Database
{
    public class SingleShared
    {
        public const int NOT_EXIST = -1;
        /// <summary>Roots of the device and the computer objects.</summary>
        public const string DEVICEROOT = "Device";
        public const string COMPUTERROOT = "Computer";
        public const string UNMODELEDDATA = QuabeRex.UNMODELEDTABLE;
        /// <summary>Root of the asset-management objects (see CompAttrPicker2.ROOTNAMES).</summary>
        public const string ASSETMANAGEMENT = "Asset Management";
        /// <summary>Language columns of METAOBJECTS and METAATTRIBUTES.</summary>
        public static readonly string[] LANGS_STRS = { "ENU", "DEU", "FRA", "JPN", "CHS" };

        private string m_Name = "";
        private readonly string[] m_Langs = new string[LANGS_STRS.Length];

        public SingleDatabase DB { get; set; }
        public string BNF { get; set; } = "";
        public string Table { get; set; } = "";
        public int Idn { get; set; } = NOT_EXIST;

        /// <summary>The last part of the BNF unless set.</summary>
        public string Name
        {
            get
            {
                if (m_Name.Length > 0 || string.IsNullOrEmpty(BNF)) return m_Name;
                string[] parts = CachedMetaDataBase.SplitBNF(BNF);
                return parts[parts.Length - 1];
            }
            set { m_Name = value ?? ""; }
        }

        public string ParentBNF
        {
            get
            {
                int i = BNF == null ? -1 : BNF.LastIndexOf(".");
                return i < 0 ? "" : BNF.Substring(0, i);
            }
        }

        public bool Connected
        {
            get { return DB != null && (DB.IsConnected() || DB.Connect()); }
        }

        /// <summary>Items under the "Device" root live in MP_AC_Devices rather than under Computer.</summary>
        public bool IsDevice
        {
            get { return IsDeviceItem(BNF); }
        }

        public static bool IsDeviceItem(string sBNF)
        {
            return sBNF != null && StripQuotes(sBNF).StartsWith(CompAttrPicker2.ROOTNAMES[2] + ".", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The column that ties a row of this item's table to its computer or device.</summary>
        public string GetIdnColumn()
        {
            return IsDevice ? "MP_AC_Devices_Idn" : "Computer_Idn";
        }

        public string Lang(int i)
        {
            return m_Langs[i] ?? Name;
        }

        public void Lang(int i, string sText)
        {
            m_Langs[i] = sText;
        }

        public static string AddQuotes(string sBNF)
        {
            return CachedMetaDataBase.AddQuotes(sBNF);
        }

        private static string StripQuotes(string s)
        {
            return CachedMetaDataBase.StripQuotes(s);
        }

        /// <summary>
        /// Steps one object down the tree: the METAOBJRELATIONS row of the object named sPart under
        /// iObjRel (a root object when iObjRel is NOT_EXIST). Both refs get its Idn, or NOT_EXIST.
        /// </summary>
        protected void GetRelIdns(string sPart, ref int iRel, ref int iObjRel)
        {
            int iParent = iObjRel == NOT_EXIST ? 0 : iObjRel;
            string sSQL = "SELECT B.METAOBJRELATIONS_IDN FROM METAOBJECTS A, METAOBJRELATIONS B WHERE A.METAOBJECTS_IDN = B.METAOBJECTS_IDN AND B.PARENTREL_IDN = "
                + iParent.ToString() + " AND A.DEF = ?";
            int i;
            iRel = iObjRel = int.TryParse(DB.Get_Single_Value_Param(sSQL, "DEF", StripQuotes(sPart)), out i) ? i : NOT_EXIST;
        }

        public virtual void Reset()
        {
            Idn = NOT_EXIST;
            for (int i = 0; i < m_Langs.Length; i++) m_Langs[i] = null;
        }

        /// <summary>Reads the name columns (DEF and the languages) of a METAOBJECTS or METAATTRIBUTES row.</summary>
        public virtual void SetValues(DataRow dr)
        {
            DataColumnCollection cols = dr.Table.Columns;
            if (cols.Contains("DEF") && !Convert.IsDBNull(dr["DEF"])) Name = dr["DEF"].ToString().Trim();
            for (int i = 0; i < LANGS_STRS.Length; i++)
                if (cols.Contains(LANGS_STRS[i]) && !Convert.IsDBNull(dr[LANGS_STRS[i]]))
                    m_Langs[i] = dr[LANGS_STRS[i]].ToString().Trim();
        }
    }
}
