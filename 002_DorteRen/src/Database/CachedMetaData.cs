/*
 * The inventory metadata held in memory: every object (METAOBJECTS through METAOBJRELATIONS) with
 * its attributes (METAATTRIBUTES through METAOBJATTRRELATIONS), looked up by BNF. Reloaded when
 * METASYSTEMS.MDMODIFIED moves on. Maps of attributes to other inventory schemas are rows of
 * MP_MetaMap (one column per SCHEMATYPE holding that schema's BNF).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DorteRen.Database.Common;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    public class CachedMetaData
    {
        private readonly SingleDatabase m_db;
        private DateTime m_Modified = DateTime.MinValue;
        private ArrayList m_Roots = new ArrayList();
        private Dictionary<string, SingleObject> m_Objects = new Dictionary<string, SingleObject>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, SingleAttribute> m_Attributes = new Dictionary<string, SingleAttribute>(StringComparer.OrdinalIgnoreCase);

        public CachedMetaData(ref SingleDatabase db)
        {
            m_db = db;
            m_Modified = ReadModified();
            Rebuild();
        }

        /// <summary>The root objects (Computer, Asset Management, Device ...), each with its subtree.</summary>
        public ArrayList AllObjects
        {
            get { return m_Roots; }
        }

        public SingleObject GetObject(string sBNF)
        {
            SingleObject so;
            return sBNF != null && m_Objects.TryGetValue(CachedMetaDataBase.StripQuotes(sBNF), out so) ? so : null;
        }

        public SingleAttribute GetAttribute(string sBNF)
        {
            SingleAttribute sa;
            return sBNF != null && m_Attributes.TryGetValue(CachedMetaDataBase.StripQuotes(sBNF), out sa) ? sa : null;
        }

        /// <summary>The attribute of a METAOBJATTRRELATIONS row.</summary>
        public SingleAttribute GetAttribute(int iRelIdn)
        {
            SingleAttribute sa = new SingleAttribute();
            sa.DB = m_db;
            return GetAttribute(sa.GetBNFFromOAR(iRelIdn));
        }

        public static string FixSQLName(string sName)
        {
            return CachedMetaDataBase.FixSQLName(sName);
        }

        /// <summary>SQL selecting the attributes of the computers or devices that match an inventory query.</summary>
        public string BuildSQL(string[] sAttributes, string sWhere)
        {
            string sCon = m_db.GetConString();
            return DalWrapper.BuildDalWrapper(sCon).GetSQL(sCon, sWhere, null, null, sAttributes, 0);
        }

        /// <summary>The same, sorted by the given attributes.</summary>
        public string BuildSQL(string[] sAttributes, string sWhere, string[] sSort)
        {
            string sCon = m_db.GetConString();
            return DalWrapper.BuildDalWrapper(sCon).GetSQL(sCon, sWhere, sSort, null, sAttributes, 0);
        }

        /// <summary>An attribute path without its double quotes (Computer."Device Name" -> Computer.Device Name).</summary>
        /// <summary>BuildSQL of attributes given comma-separated (the report wizard keeps them so).</summary>
        public string BuildSQL(string sAttributes, string sWhere, string[] sSort)
        {
            return BuildSQL(string.IsNullOrEmpty(sAttributes) ? new string[0] : sAttributes.Split(','), sWhere, sSort);
        }

        /// <summary>Adds the root "Combined" holding the two roots, for reports over computers and devices together.</summary>
        public void BuildCombined(string sFirst, string sSecond)
        {
            if (GetObject("Combined") != null) return;
            SingleObject combined = new SingleObject("Combined");
            foreach (string s in new string[] { sFirst, sSecond })
            {
                SingleObject so = GetObject(s);
                if (so != null) combined.Children.Add(so);
            }
            m_Objects["Combined"] = combined;
        }

        public static string RemoveDoubleQuotesFromBNF(string sBNF)
        {
            return sBNF == null ? null : sBNF.Replace("\"", "");
        }

        /// <summary>Reloads the metadata when it changed since it was read.</summary>
        public void UpdateModified()
        {
            DateTime dt = ReadModified();
            if (dt > m_Modified)
            {
                m_Modified = dt;
                Rebuild();
            }
        }

        /// <summary>The MP_MetaMap row mapping sBNF of schema eFrom, for the map type sType; null when none.</summary>
        public DataRow GetOtherAttrRow(string sBNF, CachedMetaDataBase.SCHEMATYPE eFrom, string sType)
        {
            DataTable dt = m_db.Get_TableValues_Param("SELECT * FROM MP_MetaMap WHERE " + eFrom.ToString() + " = ? AND MapType = ?",
                new string[] { "BNF", "MapType" }, new string[] { sBNF, sType });
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>
        /// The BNF in schema eTo of attribute sBNF of schema eFrom for a product; among several, the one
        /// under the same object as sNear. "" when unmapped.
        /// </summary>
        public string GetOtherAttr(string sBNF, CachedMetaDataBase.SCHEMATYPE eFrom, CachedMetaDataBase.SCHEMATYPE eTo, int iProduct, string sNear)
        {
            DataTable dt = m_db.Get_TableValues_Param("SELECT " + eTo.ToString() + " FROM MP_MetaMap WHERE " + eFrom.ToString() + " = ? AND Product = " + iProduct.ToString(),
                new string[] { "BNF" }, new string[] { sBNF });
            if (dt == null || dt.Rows.Count == 0) return "";
            List<string> s = new List<string>();
            foreach (DataRow dr in dt.Rows) s.Add(dr[0].ToString());
            if (!string.IsNullOrEmpty(sNear) && sNear.LastIndexOf('.') > 0)
            {
                string sParent = sNear.Substring(0, sNear.LastIndexOf('.') + 1);
                foreach (string x in s)
                    if (x.StartsWith(sParent, StringComparison.OrdinalIgnoreCase)) return x;
            }
            return s[0];
        }

        private DateTime ReadModified()
        {
            DateTime dt;
            return DateTime.TryParse(m_db.Get_SingleValue("SELECT MDMODIFIED FROM METASYSTEMS WHERE SYSTEM_IDN = 0"), out dt) ? dt : DateTime.MinValue;
        }

        private void Rebuild()
        {
            ArrayList roots = new ArrayList();
            Dictionary<int, SingleObject> byRel = new Dictionary<int, SingleObject>();
            Dictionary<int, int> parents = new Dictionary<int, int>();
            DataTable dt = m_db.Get_TableValues("SELECT A.*, B.METAOBJRELATIONS_IDN, B.PARENTREL_IDN, B.BITMAP FROM METAOBJECTS A, METAOBJRELATIONS B WHERE A.METAOBJECTS_IDN = B.METAOBJECTS_IDN ORDER BY B.METAOBJRELATIONS_IDN");
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SingleObject so = new SingleObject(m_db);
                    so.SetValues(dr);
                    so.ObjRelIdn = QuabeRex.GetInt(dr["METAOBJRELATIONS_IDN"]);
                    byRel[so.ObjRelIdn] = so;
                    parents[so.ObjRelIdn] = Convert.IsDBNull(dr["PARENTREL_IDN"]) ? 0 : QuabeRex.GetInt(dr["PARENTREL_IDN"]);
                }
            }
            foreach (KeyValuePair<int, SingleObject> kv in byRel)
            {
                SingleObject parent;
                if (byRel.TryGetValue(parents[kv.Key], out parent)) parent.Children.Add(kv.Value);
                else roots.Add(kv.Value);
            }

            Dictionary<string, SingleObject> objects = new Dictionary<string, SingleObject>(StringComparer.OrdinalIgnoreCase);
            foreach (SingleObject so in roots) Name(so, "", objects);

            Dictionary<string, SingleAttribute> attributes = new Dictionary<string, SingleAttribute>(StringComparer.OrdinalIgnoreCase);
            dt = m_db.Get_TableValues("SELECT A.*, B.* FROM METAATTRIBUTES A, METAOBJATTRRELATIONS B WHERE A.METAATTRIBUTES_IDN = B.METAATTRIBUTES_IDN ORDER BY B.METAOBJATTRRELATIONS_IDN");
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SingleObject so;
                    if (!byRel.TryGetValue(QuabeRex.GetInt(dr["METAOBJRELATIONS_IDN"]), out so)) continue;
                    SingleAttribute sa = new SingleAttribute();
                    sa.DB = m_db;
                    sa.SetValues(dr);
                    sa.BNF = so.BNF + "." + sa.Name;
                    so.Attributes.Add(sa);
                    attributes[sa.BNF] = sa;
                    if (so.Table.Length == 0 && sa.Table.Length > 0 && string.Compare(sa.Table, SingleShared.UNMODELEDDATA, true) != 0)
                        so.Table = sa.Table;
                    if (sa.Key > 0 && so.BNF.IndexOf('.') > 0) so.OneToMany = true;
                }
            }
            foreach (SingleAttribute sa in attributes.Values)
            {
                SingleObject so;
                if (objects.TryGetValue(sa.ParentBNF, out so)) sa.OneToMany = so.OneToMany;
            }

            m_Roots = roots;
            m_Objects = objects;
            m_Attributes = attributes;
        }

        private static void Name(SingleObject so, string sParent, Dictionary<string, SingleObject> objects)
        {
            so.BNF = sParent + so.Name;
            objects[so.BNF] = so;
            foreach (SingleObject child in so.Children) Name(child, so.BNF + ".", objects);
        }
    }
}
