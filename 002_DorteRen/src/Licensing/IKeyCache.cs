/*
 * Licensing queries shared by both key caches; RefreshKeys reloads licence data, and the others
 * answer per product, version or computer Idn.
 */
namespace DorteRen.Licensing
{
    internal interface IKeyCache
    {
        void RefreshKeys();
        bool IsLicensed(int iComputerId, PRODUCTNAMES prod, PRODUCTVERSION sVer);
        bool IsLicensedLike(int iComputerId, PRODUCTNAMES prod, PRODUCTVERSION sVer);
        int GetLicensedComputerCount();
        int GetMaxComputerIdn(PRODUCTNAMES prod, PRODUCTVERSION sVer);
        int GetCountForProduct(PRODUCTNAMES prod, PRODUCTVERSION sVersion);
        bool IsProductLicensed(PRODUCTNAMES prod);
    }
}
