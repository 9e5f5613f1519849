/*
 * Answers licensing questions from a key file stored in the database and limits node-counted
 * licences by the order of computer Idns. RefreshKeys, run by both constructors, reads the
 * activation row and builds a KeyFile2 only when its ActivationDate is newer than the last one
 * loaded; with no activation row the key file is cleared and every check returns false or 0. The
 * licence checks look up a Key2 for the product and version, then compare its NodeCount with the
 * managed computers, those whose ScanType is not Unmanaged Device, sorted by Idn.
 */
using System.Data;
using DorteRen.Database;
using SolneNix.QuabeRex;
using DorteRen.Database.Properties;

namespace DorteRen.Licensing
{
	public sealed class DorteRenKeyCache : IKeyCache
    {
        private bool m_Debug = false;
        public bool Debug { get { return m_Debug; } set { m_Debug = value; } }

	    private SingleDatabase m_db = null;
	    /// <summary>
	    /// Starts at MinValue so the first activation row with any later date is loaded.
	    /// </summary>
	    private System.DateTime m_LastUpdate = System.DateTime.MinValue;
	    private KeyFile2 m_KeyFile = null;

		public DorteRenKeyCache(string sConString)
		{
		    m_db = new SingleDatabase(sConString);
			RefreshKeys();
		}
        public DorteRenKeyCache(SingleDatabase db)
        {
            m_db = db;
            RefreshKeys();
        }

        public void RefreshKeys()
        {
            DataTable dtKeyFile = m_db.GetMPActivation();

            if (dtKeyFile != null && dtKeyFile.Rows.Count > 0)
            {
                try
                {
                    System.DateTime dt = (System.DateTime)dtKeyFile.Rows[0]["ActivationDate"];
                    // m_LastUpdate advances before the load, so a key file that fails to load is
                    // not tried again until a newer ActivationDate appears; the exception is
                    // swallowed by the catch below.
                    if (dt > m_LastUpdate)
                    {
                        m_LastUpdate = dt;
                        m_KeyFile = null;
                        m_KeyFile = new KeyFile2();
                        m_KeyFile.Database = m_db;
                        // An empty char array makes TrimEnd strip trailing white space.
                        m_KeyFile.ServerId = dtKeyFile.Rows[0]["ServerId"].ToString().TrimEnd(new char[] { });
                        if (false == m_KeyFile.LoadKeyFile(dtKeyFile.Rows[0]["KeyFile"].ToString()))
                            throw new System.Exception(Resources.Keyfile_is_not_valid);
                    }
                }
                catch
                {
                    if (m_Debug)
                    {
                    }
                }
            }
            else
                m_KeyFile = null;
        }

		private void BreakProdandVersion( string sProductAndVer, ref string sProd, ref string sVer )
		{
			sProductAndVer = sProductAndVer.ToUpper();
			if ( sProductAndVer.StartsWith( PRODUCTNAMES.DBDR.ToString() ) || sProductAndVer.StartsWith("EXPORTDB") )
				sProd = PRODUCTNAMES.DBDR.ToString();
			else if ( sProductAndVer.StartsWith( PRODUCTNAMES.DTS.ToString() ) )
				sProd = PRODUCTNAMES.DTS.ToString();
			else if ( sProductAndVer.StartsWith( PRODUCTNAMES.EPNP.ToString() ) )
				sProd = PRODUCTNAMES.EPNP.ToString();
			else if ( sProductAndVer.StartsWith( PRODUCTNAMES.ERP.ToString() ) || sProductAndVer.StartsWith("EXECRP") )
				sProd = PRODUCTNAMES.ERP.ToString();
			else if ( sProductAndVer.StartsWith( PRODUCTNAMES.ISM.ToString() ) )
				sProd = PRODUCTNAMES.ISM.ToString();
			else if ( sProductAndVer.StartsWith( PRODUCTNAMES.RD.ToString() ) )
				sProd = PRODUCTNAMES.RD.ToString();
			else if ( sProductAndVer.StartsWith( PRODUCTNAMES.SS.ToString() ) || sProductAndVer.StartsWith("SOFTSTOR") )
				sProd = PRODUCTNAMES.SS.ToString();
            else if (sProductAndVer.StartsWith(PRODUCTNAMES.DS.ToString()))
				sProd = PRODUCTNAMES.DS.ToString();
            else if (sProductAndVer.StartsWith(PRODUCTNAMES.AC.ToString()))
                sProd = PRODUCTNAMES.AC.ToString();

            if (sProductAndVer.EndsWith("80"))
                sVer = PRODUCTVERSION.v80.ToString();
            else if (sProductAndVer.EndsWith("90"))
                sVer = PRODUCTVERSION.v90.ToString();
            else if (sProductAndVer.EndsWith("901"))
                sVer = PRODUCTVERSION.v901.ToString();
            else if (sProductAndVer.EndsWith("902"))
                sVer = PRODUCTVERSION.v902.ToString();
            else if (sProductAndVer.EndsWith("904"))
                sVer = PRODUCTVERSION.v904.ToString();
		}

		/// <summary>
		/// Checks in order: no key file or key, or a passed grace date, gives false; NodeCount -1
		/// means no limit and 0 means none allowed; an active extra-node period allows all.
		/// Otherwise fewer managed computers than NodeCount means all pass; if not, the Idn at
		/// position NodeCount is the first one beyond the allowance and only smaller non-negative
		/// Idns pass. Example: NodeCount 3 with Idns 5, 8, 12, 20 gives cutoff 20, so 12 passes and
		/// 20 fails.
		/// </summary>
		public bool IsLicensed(int iComputerId, DorteRen.Licensing.PRODUCTNAMES prod, DorteRen.Licensing.PRODUCTVERSION sVer)
		{
            if ( null == m_KeyFile ) return false;

			Key2 key = m_KeyFile.GetKeyForProduct( prod, sVer );
			if ( key == null ) return false;

			if ( key.GraceExpires < System.DateTime.Now )
				return false;
			int nc = key.NodeCount;
			if ( nc == -1 ) 
				return true;
			if ( nc == 0 )
				return false;

			if ( key.ExtraNodeExpires > System.DateTime.Now ) 
				return true;

			int ic = -1;
			try
			{
                ic = System.Convert.ToInt32(m_db.Get_SingleValue("SELECT COUNT(*) FROM Computer WHERE Computer_Idn NOT IN (SELECT Computer_Idn FROM Computer WHERE ScanType='Unmanaged Device')"));
			}
			catch{}

			// A failed count query leaves -1, which grants the licence.
			if ( ic == -1 ) 
				return true;
			if ( ic < nc ) 
				return true;			

			int idn = this.GetComputerIdnAtPos( nc );
			if ( idn == -1 ) 
				return true;
			else if ( (iComputerId < idn) && (iComputerId > -1) ) 
				return true;
			return false;
		}

        /// <summary>
        /// Same steps as IsLicensed, with the key chosen by GetKeyForProductLike instead of the
        /// exact lookup.
        /// </summary>
        public bool IsLicensedLike(int iComputerId, DorteRen.Licensing.PRODUCTNAMES prod, DorteRen.Licensing.PRODUCTVERSION sVer )
        {
            if ( null == m_KeyFile ) return false;

            Key2 key = m_KeyFile.GetKeyForProductLike( prod, sVer );
            if ( key == null ) return false;

            if ( key.GraceExpires < System.DateTime.Now )
                return false;
            int nc = key.NodeCount;
            if ( nc == -1 ) 
                return true;
            if ( nc == 0 )
                return false;

            if ( key.ExtraNodeExpires > System.DateTime.Now ) 
                return true;

            int ic = -1;
            try
            {
                ic = System.Convert.ToInt32(m_db.Get_SingleValue("SELECT COUNT(*) FROM Computer WHERE Computer_Idn NOT IN (SELECT Computer_Idn FROM Computer WHERE ScanType='Unmanaged Device')"));
            }
            catch{}

            if ( ic == -1 ) 
                return true;
            if ( ic < nc ) 
                return true;			

            int idn = GetComputerIdnAtPos( nc );
            if ( idn == -1 ) 
                return true;
            else if ( (iComputerId < idn) && (iComputerId > -1) ) 
                return true;
            return false;
        }

		/// <summary>
		/// Returns the Idn at zero-based position iPos in ascending Idn order of managed computers;
		/// an empty result or any failure, such as a position past the end, gives
		/// QuabeRex.NOT_EXIST.
		/// </summary>
		private int GetComputerIdnAtPos( int iPos )
		{

			DataTable dt = m_db.Get_TableValues( "SELECT Computer_Idn FROM Computer WHERE Computer_Idn NOT IN (SELECT Computer_Idn FROM Computer WHERE ScanType='Unmanaged Device') ORDER BY Computer_Idn");
			if ( dt == null || dt.Rows.Count == 0 ) 
				return QuabeRex.NOT_EXIST;
			int i = QuabeRex.NOT_EXIST;
			try
			{
				i = (int)System.Convert.ToInt32(dt.Rows[iPos][0].ToString());
			}
			catch{}
			return i;
		}
        /// <summary>
        /// Any failure in the count query gives 0.
        /// </summary>
        public int GetLicensedComputerCount()
        {
            try
            {
                return System.Convert.ToInt32(m_db.Get_SingleValue("SELECT Count(Computer_Idn) FROM Computer WHERE Computer_Idn NOT IN (SELECT Computer_Idn FROM Computer WHERE ScanType='Unmanaged Device') ORDER BY Computer_Idn"));
            }
            catch
            {
                return 0;
            }
        }

		/// <summary>
		/// Uses the product's licensed count as a position, so it returns the Idn of the first
		/// computer beyond the allowance: a count of 3 returns the fourth-lowest managed Idn.
		/// Returns 0 when no key file is loaded.
		/// </summary>
		public int GetMaxComputerIdn( DorteRen.Licensing.PRODUCTNAMES prod, DorteRen.Licensing.PRODUCTVERSION sVer)
		{
            if ( null == m_KeyFile ) return 0;

			int i = m_KeyFile.GetCountForProduct( prod, sVer );
			return GetComputerIdnAtPos( i );
		}
		public int GetCountForProduct(DorteRen.Licensing.PRODUCTNAMES prod, DorteRen.Licensing.PRODUCTVERSION sVersion)
		{
            if ( null == m_KeyFile ) return 0;

			return m_KeyFile.GetCountForProduct( prod, sVersion );
		}

        /// <summary>
        /// Only checks that some key exists for the product; expiry and node counts are not
        /// considered.
        /// </summary>
        public bool IsProductLicensed(PRODUCTNAMES prod)
        {
            if ( null == m_KeyFile ) return false;

            Key2 key = m_KeyFile.GetKeyForProduct( prod );
            return ( key != null );
        }
    }
}
