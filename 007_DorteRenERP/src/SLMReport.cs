using System.Data;

using DorteRen.Database;
using DorteRen.Web;
using SolneNix.Utility;
using SolneNix.QuabeRex;

namespace DorteRen.ERP
{
    /// <summary>
    /// Provides the DorteRen ERP SQL Server 2000+ report.
    /// </summary>
    public class SLMReport : BaseWebReport
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReport"/> class.
        /// </summary>
        public SLMReport()
            : base()
        {
            m_Db = new SLMDatabase(QuabeRex.GetReadonlyConString);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMReport"/> class.
        /// </summary>
        /// <param name="sConString">The connection string</param>
        public SLMReport(string sConString)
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
            return m_Db.GetLicenseData(-1, (int)EditType.GROUPNAME, null, false);
        }
        public override DataTable GetDataTable(XMLReport xmlfile, int iIncExc)
        {
            return m_Db.GetLicenseData(iIncExc, (int)EditType.GROUPNAME, null, false);
        }

        #endregion

    }
}
