/*
 * Produces the expanded per-product license report from the v9.5 schema. GetDataTable passes three
 * inputs to SLMDatabase.GetLicenseData95: the product ids in its argument, the computer group ids
 * parsed from List1 and the compliance filter read from List2. It then sorts the rows by group,
 * vendor, product and version. With no usable group ids the database falls back to the global
 * group.
 */
using System;
using System.Data;
using System.Collections.Generic;

using DorteRen.Database;
using DorteRen.Web;
using SolneNix.Utility;
using SolneNix.QuabeRex;
using SLMCOMPLIANCETYPE = DorteRen.Database.SingleDatabase.SLMCOMPLIANCETYPE;

namespace DorteRen.ERP
{
    /// <summary>
    /// Premium report by Software Product (Expanded) for DorteRen ERP based on the v9.5+ SAM schema
    /// </summary>
    public class SLMReportByProductNameExpand95 : BaseWebReport
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByProductNameExpand95"/> class.
        /// </summary>
        public SLMReportByProductNameExpand95()
            : base()
        {
            // Uses the read-only connection string; the SLMDatabase constructor connects at once.
            m_Db = new SLMDatabase(QuabeRex.GetReadonlyConString);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByProductNameExpand95"/> class.
        /// </summary>
        /// <param name="sConString">The Connection String.</param>
        public SLMReportByProductNameExpand95(string sConString)
            : base()
        {
            // Uses the given connection string; the SLMDatabase constructor connects at once.
            m_Db = new SLMDatabase(sConString);
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the protected database.
        /// </summary>
        /// <value>The database.</value>
        protected SLMDatabase  Database
        {
            get { return m_Db; }
        }
        private SLMDatabase m_Db = null;

        #endregion

        #region Private Methods

        /// <summary>
        /// Parses List1 as comma-separated group ids and drops entries Convert.ToInt32 rejects, so
        /// "3,x,5" gives {3,5}. It returns null when none remain, so GetLicenseData95 reports the
        /// global group.
        /// </summary>
        private int[] GetGroups(string sVal)
        {
            List<int> s = new List<int>();
            if (this.List1 != null && this.List1.Length > 0)
            {
                string[] s1 = this.List1.Split(new char[]{','});
                if (s1 != null && s1.Length > 0)
                {
                    for (int i = 0; i < s1.Length; i++)
                    {
                        try
                        {
                            s.Add(Convert.ToInt32(s1[i]));
                        }
                        catch { }
                    }
                }
            }
            if (s.Count > 0)
            {
                int[] iRet = new int[s.Count];
                for (int i = 0; i < s.Count; i++)
                {
                    iRet[i] = s[i];
                }
                return iRet;
            }
            return null;
        }

        /// <summary>
        /// Matches List2 by substring against the enum's numeric values; null, both values or
        /// neither give BOTH.
        /// </summary>
        private SLMCOMPLIANCETYPE  GetComplianceType(string sVal)
        {
            if (sVal == null)
                return SLMCOMPLIANCETYPE.BOTH;
            if (sVal.Contains(((int)SLMCOMPLIANCETYPE.COMPLIANT).ToString()) && sVal.Contains(((int)SLMCOMPLIANCETYPE.NONCOMPLIANT).ToString()))
                return SLMCOMPLIANCETYPE.BOTH;
            if (sVal.Contains(((int)SLMCOMPLIANCETYPE.COMPLIANT).ToString()))
                return SLMCOMPLIANCETYPE.COMPLIANT;
            if (sVal.Contains(((int)SLMCOMPLIANCETYPE.NONCOMPLIANT).ToString()))
                return SLMCOMPLIANCETYPE.NONCOMPLIANT;
            return SLMCOMPLIANCETYPE.BOTH;
        }

        #endregion // Private Methods

        #region Public Methods

        public override DataTable GetDataTable(XMLReport report, string sValue)
        {
            // GetLicenseData95 does not read RemoveID, and the false value stays on this instance.
            m_Db.RemoveID = false;
            DataTable dt = m_Db.GetLicenseData95(sValue, GetGroups(this.List1), GetComplianceType (this.List2));
            // When nothing matches, GetLicenseData95 returns null and SortDataTable passes it
            // through, so this report returns null.
            return m_Db.SortDataTable(dt, "Group, Vendor, Product Name, Version");
        }
        #endregion // Public Methods
    }
}
