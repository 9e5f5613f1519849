/*
 * An inventory object (a node of the METAOBJECTS / METAOBJRELATIONS tree, e.g.
 * "Computer.Network"): its relation Idn, bitmap, table, child objects and attributes.
 */
using System;
using System.Collections;
using System.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    public class SingleObject : SingleShared
    {
        public SingleObject()
        {
        }

        public SingleObject(string sBNF)
        {
            BNF = sBNF;
        }

        public SingleObject(SingleDatabase db)
        {
            DB = db;
        }

        /// <summary>METAOBJRELATIONS_IDN of this object.</summary>
        public int ObjRelIdn { get; set; } = NOT_EXIST;
        public string Bitmap { get; set; } = "";
        public bool OneToMany { get; set; }
        public ArrayList Children { get; } = new ArrayList();
        public ArrayList Attributes { get; } = new ArrayList();

        /// <summary>The table of the object's rows (same as Table).</summary>
        public string Tablename
        {
            get { return Table; }
            set { Table = value; }
        }

        public bool IsOneToMany()
        {
            return OneToMany;
        }

        /// <summary>The attribute that tells rows of a one-to-many object apart (primary key or key flag).</summary>
        public SingleAttribute GetKeyAttribute()
        {
            foreach (SingleAttribute sa in Attributes)
                if (sa.Key == 1) return sa;
            foreach (SingleAttribute sa in Attributes)
                if (sa.IsKey) return sa;
            return null;
        }

        /// <summary>METAOBJRELATIONS_IDN of the object named by the BNF; NOT_EXIST when it is not in the metadata.</summary>
        public int GetRelByBNF(string sBNF)
        {
            if (!Connected || string.IsNullOrEmpty(sBNF)) return NOT_EXIST;
            int iRel = NOT_EXIST, iObjRel = NOT_EXIST;
            foreach (string sPart in sBNF.Replace("\"", "").Split('.'))
            {
                GetRelIdns(sPart, ref iRel, ref iObjRel);
                if (iRel == NOT_EXIST) return NOT_EXIST;
            }
            return iObjRel;
        }

        /// <summary>The BNF of an object relation: its DEF prefixed by those of its parents.</summary>
        public string GetBNFByRel(int iRel)
        {
            string sBNF = "";
            string sSQL = "SELECT A.PARENTREL_IDN, B.DEF FROM METAOBJRELATIONS A, METAOBJECTS B WHERE A.METAOBJECTS_IDN = B.METAOBJECTS_IDN AND A.METAOBJRELATIONS_IDN = ";
            while (iRel > 0)
            {
                DataTable dt = DB.Get_TableValues(sSQL + iRel.ToString());
                if (dt == null || dt.Rows.Count == 0) return "";
                sBNF = dt.Rows[0]["DEF"].ToString().Trim() + (sBNF.Length > 0 ? "." + sBNF : "");
                iRel = QuabeRex.GetInt(dt.Rows[0]["PARENTREL_IDN"]);
            }
            return sBNF;
        }

        /// <summary>The relation Idns of the objects directly under an object relation; null when none.</summary>
        public int[] GetChildObjects(int iRel)
        {
            string[] s = DB.Get_MultipleValues("SELECT METAOBJRELATIONS_IDN FROM METAOBJRELATIONS WHERE PARENTREL_IDN = " + iRel.ToString());
            if (s == null || s.Length == 0) return null;
            return Array.ConvertAll(s, int.Parse);
        }

        /// <summary>Reads the object's METAOBJECTS and METAOBJRELATIONS rows named by its BNF.</summary>
        public bool GetDBValues()
        {
            Reset();
            ObjRelIdn = GetRelByBNF(BNF);
            if (ObjRelIdn == NOT_EXIST) return false;
            DataTable dt = DB.Get_TableValues("SELECT A.*, B.BITMAP FROM METAOBJECTS A, METAOBJRELATIONS B WHERE A.METAOBJECTS_IDN = B.METAOBJECTS_IDN AND B.METAOBJRELATIONS_IDN = " + ObjRelIdn.ToString());
            if (dt == null || dt.Rows.Count == 0) return false;
            SetValues(dt.Rows[0]);
            return true;
        }

        public override void SetValues(DataRow dr)
        {
            base.SetValues(dr);
            if (dr.Table.Columns.Contains("METAOBJECTS_IDN")) Idn = QuabeRex.GetInt(dr["METAOBJECTS_IDN"]);
            if (dr.Table.Columns.Contains("BITMAP") && !Convert.IsDBNull(dr["BITMAP"])) Bitmap = dr["BITMAP"].ToString().Trim();
        }

        /// <summary>Adds the object (and any missing parents) to the metadata.</summary>
        public bool AddToMetaData()
        {
            return DB.AddObject(BNF, Bitmap);
        }
    }
}
