using System;
using System.Data;

using DorteRen.Database;
using DorteRen.Web;
using SolneNix.Utility;
using SolneNix.QuabeRex;

namespace DorteRen.ERP
{
    /// <summary>
    /// Premium report by Licenses for DorteRen ERP
    /// </summary>
    public class SLMReportByLicenses : BaseWebReport
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByLicenses"/> class.
        /// </summary>
        public SLMReportByLicenses()
            : base()
        {
            m_Db = new SLMDatabase(QuabeRex.GetReadonlyConString);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReportByLicenses"/> class.
        /// </summary>
        /// <param name="sConString">The Connection String.</param>
        public SLMReportByLicenses(string sConString)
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
            return m_Db.GetLicenseData(-1, (int)EditType.PRODUCT_NAME, null, true);
        }
        public override DataTable GetDataTable(XMLReport xmlfile, int iIncExc)
        {
            return m_Db.GetLicenseData(iIncExc, (int)EditType.PRODUCT_NAME, null, true);
        }

        #endregion
    }
}
