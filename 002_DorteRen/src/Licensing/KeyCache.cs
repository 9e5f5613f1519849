/*
 * The licence keys SingleDatabase checks against. A core activated locally (a key file in
 * MP_Activation) is checked against that key file (DorteRenKeyCache); any other core against the
 * suite's licence manager (CyviViaKeyCache). Neither grants anything without a key.
 */
using System.Data;
using DorteRen.Database;

namespace DorteRen.Licensing
{
    public class KeyCache : IKeyCache
    {
        private readonly IKeyCache m_Cache;

        public KeyCache(SingleDatabase db)
        {
            DataTable dt = db.GetMPActivation();
            if (dt != null && dt.Rows.Count > 0)
                m_Cache = new DorteRenKeyCache(db);
            else
            {
                m_Cache = new CyviViaKeyCache();
                m_Cache.RefreshKeys();
            }
        }

        public void RefreshKeys()
        {
            m_Cache.RefreshKeys();
        }

        public bool IsLicensed(int iComputerId, PRODUCTNAMES prod, PRODUCTVERSION sVer)
        {
            return m_Cache.IsLicensed(iComputerId, prod, sVer);
        }

        public bool IsLicensedLike(int iComputerId, PRODUCTNAMES prod, PRODUCTVERSION sVer)
        {
            return m_Cache.IsLicensedLike(iComputerId, prod, sVer);
        }

        public int GetLicensedComputerCount()
        {
            return m_Cache.GetLicensedComputerCount();
        }

        public int GetMaxComputerIdn(PRODUCTNAMES prod, PRODUCTVERSION sVer)
        {
            return m_Cache.GetMaxComputerIdn(prod, sVer);
        }

        public int GetCountForProduct(PRODUCTNAMES prod, PRODUCTVERSION sVersion)
        {
            return m_Cache.GetCountForProduct(prod, sVersion);
        }

        public bool IsProductLicensed(PRODUCTNAMES prod)
        {
            return m_Cache.IsProductLicensed(prod);
        }
    }
}
