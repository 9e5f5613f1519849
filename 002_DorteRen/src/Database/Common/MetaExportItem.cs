/*
 * Maps one attribute between the CYVIVIA schema and the SCCM schema for export. It holds both BNF
 * names, optional VBScript and SQL scripts, a multiple-value setting, and the scan-file line and
 * key column filled in later. An item is built either from a mapping DataRow or by looking up an
 * SCCM BNF in a CachedMetaData. AddAttribute then derives ScanFile and KeyColumn, but does nothing
 * unless LDAttr is set; among the constructors, only the cache-based one sets it.
 */
using System;
using System.Data;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
    public class MetaExportItem
    {
        public string ScanFile { get; set; }
        public string KeyColumn { get; set; }
        public bool AutoIncrement { get; set; }
        public string VBScript { get; set; }

        public SingleAttribute LDAttr { get; set; }
        public string LDBNF { get; set; }
        public bool IsKey { get; set; }
        public string SQLScript { get; set; }
        public string SCCMBNF { get; set; }
        public string MapType { get; set; }
        public bool MultipleValues { get; set; }
        public string MultipleSeparator { get; set; }

        public MetaExportItem()
        {
            // MapType defaults to the SCCM schema name.
            MapType = CachedMetaDataBase.SCHEMATYPE.SCCM.ToString();
        }

        public MetaExportItem(DataRow dr)
            : this(dr, CachedMetaDataBase.SCHEMATYPE.SCCM.ToString())
        {
        }
        /// <summary>
        /// Each column is read in its own try block, so a missing column leaves just that property
        /// unset. AutoIncrement and MultipleValues become true only when their column parses to
        /// exactly 1.
        /// </summary>
        public MetaExportItem(DataRow dr, string sType)
        {
            MapType = sType;
            try { SCCMBNF = dr[CachedMetaDataBase.SCHEMATYPE.SCCM.ToString()].ToString(); }
            catch { }
            try { LDBNF = dr[CachedMetaDataBase.SCHEMATYPE.CYVIVIA.ToString()].ToString(); }
            catch { }
            try { VBScript = dr["VBScript"].ToString(); }
            catch { }
            try { SQLScript = dr["SQLScript"].ToString(); }
            catch { }
            try { AutoIncrement = Convert.ToInt32(dr["AutoInc"].ToString()) == 1; }
            catch { }
            try { MultipleValues = Convert.ToInt32(dr["MultipleValues"].ToString()) == 1; }
            catch { }
            try { MultipleSeparator = dr["MultipleSeparator"].ToString(); }
            catch { }
        }

        /// <summary>
        /// Finds the SCCM mapping row for sBNF, filtered by sType. When the row's CYVIVIA column is
        /// not DBNull, it resolves that name to a SingleAttribute. Scripts and AutoIncrement are
        /// copied only when the attribute resolves; with a row but no attribute, only SCCMBNF is
        /// set.
        /// </summary>
        public MetaExportItem(string sBNF, string sType, CachedMetaData cache)
        {
            MapType = CachedMetaDataBase.SCHEMATYPE.SCCM.ToString();
            SingleAttribute sa = null;
            DataRow dr = cache.GetOtherAttrRow(sBNF, CachedMetaDataBase.SCHEMATYPE.SCCM, sType);
            if (dr != null)
            {
                SCCMBNF = sBNF;
                string sLDBNF = null;
                if (!Convert.IsDBNull(dr[CachedMetaDataBase.SCHEMATYPE.CYVIVIA.ToString()]))
                {
                    sLDBNF = dr[CachedMetaDataBase.SCHEMATYPE.CYVIVIA.ToString()].ToString();
                    sa = cache.GetAttribute(sLDBNF);
                }

                if (sa != null)
                {
                    LDAttr = sa;
                    LDBNF = sa.BNF;
                    sa = cache.GetAttribute(sLDBNF);
                    if (!Convert.IsDBNull(dr["VBScript"])) VBScript = dr["VBScript"].ToString();
                    if (!Convert.IsDBNull(dr["AutoInc"]))
                    {
                        try { AutoIncrement = Convert.ToInt32(dr["AutoInc"].ToString()) == 1; }
                        catch { }
                    }
                    if (!Convert.IsDBNull(dr["SQLScript"])) SQLScript = dr["SQLScript"].ToString();
                }
            }
        }

        /// <summary>
        /// A one-to-many attribute needs its parent object's key attribute. The key's SCCM
        /// counterpart supplies KeyColumn, and the scan line is built with the key's name. IsKey is
        /// set when this attribute is itself the key. If the parent has no key attribute, ScanFile
        /// stays unset. Other attributes get a plain scan line.
        /// </summary>
        public void AddAttribute(CachedMetaData LDCache, CachedMetaDataBase otherCache, int iProduct)
        {
            if (LDAttr != null)
            {
                if (LDAttr.OneToMany)
                {
                    
                    SingleObject so = LDCache.GetObject(LDAttr.ParentBNF);
                    SingleAttribute ka = so.GetKeyAttribute();
                    if (ka != null)
                    {
                        MetaAttribute ka2 = GetOtherAttr(LDCache, otherCache, ka.BNF, iProduct);
                        if (ka2 != null)
                        {
                            if (ka.BNF == LDAttr.BNF) IsKey = true;
                            KeyColumn = ka2.ColumnName;
                        }
                        
                        ScanFile = LDAttr.BuildScanFileLine(ka.Name);
                    }
                }
                else
                {
                    ScanFile = LDAttr.BuildScanFileLine();
                }
            }
        }
        /// <summary>
        /// Translates a CYVIVIA BNF to its SCCM name for iProduct and this item's SCCMBNF, then
        /// resolves it in otherCache. Returns null when the translation is null or empty.
        /// </summary>
        private MetaAttribute GetOtherAttr(CachedMetaData LDCache, CachedMetaDataBase otherCache, string sBNF, int iProduct)
        {
            MetaAttribute kaa1 = null;

            string sKAA = LDCache.GetOtherAttr(sBNF, CachedMetaDataBase.SCHEMATYPE.CYVIVIA, CachedMetaDataBase.SCHEMATYPE.SCCM, iProduct, SCCMBNF);
            if (sKAA != null && sKAA.Length > 0)
            {
                kaa1 = otherCache.GetAttribute(sKAA);
            }

            return kaa1;
        }
    }
}
