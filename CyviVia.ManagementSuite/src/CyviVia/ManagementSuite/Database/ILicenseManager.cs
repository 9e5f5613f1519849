/*
 * What the core is licensed for, per Data Analytics feature and product version ("11.0", "9.60", ...).
 */
namespace CyviVia.ManagementSuite.Database
{
    public interface ILicenseManager
    {
        bool DataAnalyticsAssetControlIsAuthorized(string version);
        bool DataAnalyticsDataTranslationServicesIsAuthorized(string version);
        bool DataAnalyticsDatabaseDoctorIsAuthorized(string version);
        bool DataAnalyticsDiscoveryServicesIsAuthorized(string version);
        bool DataAnalyticsExecutiveReportPackIsAuthorized(string version);
        bool DataAnalyticsRapidDeploymentIsAuthorized(string version);
        bool DataAnalyticsSoftwareStoreIsAuthorized(string version);

        /// <summary>How many devices the Data Analytics licence of this version covers.</summary>
        int DataAnalyticsQuantityAuthorized(string version);
    }
}
