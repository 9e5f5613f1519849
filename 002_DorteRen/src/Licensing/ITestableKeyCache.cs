/*
 * Lets callers replace the database or license manager a key cache uses.
 */
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Licensing
{
    internal interface ITestableKeyCache
    {
        void SetInstance(IOldDatabase database);
        void SetInstance(ILicenseManager licenseManager);
    }
}
