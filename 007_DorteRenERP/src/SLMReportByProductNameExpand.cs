using System;
using System.Data;
using System.Collections.Generic;

using DorteRen.Database;
using DorteRen.Web;
using SolneNix.Utility;
using SolneNix.QuabeRex;

namespace DorteRen.ERP
{
    /// <summary>
    /// Premium report by Software Product (Expanded) for DorteRen ERP based on the Old SAM schema
    /// </summary>
    public class SLMReportByProductNameExpand : BaseWebReport
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByProductNameExpand"/> class.
        /// </summary>
        public SLMReportByProductNameExpand()
            : base()
        {
            m_Db = new SLMDatabase(QuabeRex.GetReadonlyConString);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByProductNameExpand"/> class.
        /// </summary>
        /// <param name="sConString">The Connection String.</param>
        public SLMReportByProductNameExpand(string sConString)
            : base()
        {
            m_Db = new SLMDatabase(sConString);
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the protected database.
        /// </summary>
        /// <value>The database.</value>
        protected SLMDatabase Database
        {
            get { return m_Db; }
        }
        private SLMDatabase m_Db = null;

        #endregion

        #region Public Methods

        public override DataTable GetDataTable(XMLReport xmlfile)
        {
            m_Db.RemoveID = false;
            DataTable dt = m_Db.GetLicenseData(-1, (int)EditType.PRODUCT_NAME, null, false);
            dt.Columns.Remove("Group");
            dt.Columns.Remove("Licenses Used");
            dt.Columns.Remove("Licenses Loaned");
            return m_Db.SortDataTable(dt, "Vendor, Product Name, Version");
        }
        public override DataTable GetDataTable(XMLReport xmlfile, int iIncExc)
        {
            DataTable dt = m_Db.GetLicenseData(iIncExc, (int)EditType.PRODUCT_NAME, null, false);
            return m_Db.SortDataTable(dt, "Vendor, Product Name, Version");
        }

        public override DataTable GetDataTable(XMLReport report, string sValue)
        {
            m_Db.RemoveID = false;
            DataTable dt = m_Db.GetLicenseData(0, (int)EditType.PRODUCT_NAME, null, false, sValue);
            dt.Columns.Remove("Group");
            dt.Columns.Remove("Licenses Used");
            dt.Columns.Remove("Licenses Loaned");
            return m_Db.SortDataTable(dt, "Vendor, Product Name, Version");
        }
        #endregion // Public Methods
    }
}
