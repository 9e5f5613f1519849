using System;
using System.Data;

using DorteRen.Database;
using DorteRen.Web;
using SolneNix.Utility;
using SolneNix.QuabeRex;

namespace DorteRen.ERP
{
    /// <summary>
    /// Premium report by Product Name for DorteRen ERP
    /// </summary>
    public class SLMReportByProductName : BaseWebReport
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByProductName"/> class.
        /// </summary>
        public SLMReportByProductName()
            : base()
        {
            m_Db = new SLMDatabase(QuabeRex.GetReadonlyConString);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByProductName"/> class.
        /// </summary>
        /// <param name="sConString">The Connection String.</param>
        public SLMReportByProductName(string sConString)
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
            return m_Db.GetLicenseData(-1, (int)EditType.PRODUCT_NAME, null, false);
        }
        public override DataTable GetDataTable(XMLReport xmlfile, int iIncExc)
        {
            DataTable dt = m_Db.GetLicenseData(iIncExc, (int)EditType.PRODUCT_NAME, null, false);
            return m_Db.SortDataTable(dt, "Group, Vendor, Product Name");
        }
        #endregion
    }
}
