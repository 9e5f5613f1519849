/*
 * Answers what the core is licensed for. No licence is installed with this build, so every feature
 * is refused: GetLicense gives a licence that is not authorized, and there is no restriction mode
 * to report (Restrictions is empty).
 */
using System;

namespace CyviVia.ManagementSuite.Database
{
    public class LicenseManager : ILicenseManager
    {
        public LicenseManager(string coreName)
        {
            CoreName = coreName;
        }

        /// <summary>The licence manager of the core this program runs on.</summary>
        public LicenseManager() : this(Environment.MachineName)
        {
        }

        public string CoreName { get; private set; }

        public string CurrentDatabaseDLLVersion
        {
            get { return typeof(LicenseManager).Assembly.GetName().Version.ToString(); }
        }

        public string CurrentProductVersion
        {
            get { return typeof(LicenseManager).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>The product restriction of the licence ("INVENTORY_ONLY", ...); empty when no licence is found.</summary>
        public string Restrictions
        {
            get { return string.Empty; }
        }

        public License GetLicense(string feature, string version)
        {
            return new License(feature, version, false);
        }

        public bool DataAnalyticsAssetControlIsAuthorized(string version) { return GetLicense("DataAnalyticsAssetControl", version).IsAuthorized; }
        public bool DataAnalyticsDataTranslationServicesIsAuthorized(string version) { return GetLicense("DataAnalyticsDataTranslationServices", version).IsAuthorized; }
        public bool DataAnalyticsDatabaseDoctorIsAuthorized(string version) { return GetLicense("DataAnalyticsDatabaseDoctor", version).IsAuthorized; }
        public bool DataAnalyticsDiscoveryServicesIsAuthorized(string version) { return GetLicense("DataAnalyticsDiscoveryServices", version).IsAuthorized; }
        public bool DataAnalyticsExecutiveReportPackIsAuthorized(string version) { return GetLicense("DataAnalyticsExecutiveReportPack", version).IsAuthorized; }
        public bool DataAnalyticsRapidDeploymentIsAuthorized(string version) { return GetLicense("DataAnalyticsRapidDeployment", version).IsAuthorized; }
        public bool DataAnalyticsSoftwareStoreIsAuthorized(string version) { return GetLicense("DataAnalyticsSoftwareStore", version).IsAuthorized; }

        /// <summary>Devices covered by the Data Analytics licence: no licence is found, so none.</summary>
        public int DataAnalyticsQuantityAuthorized(string version)
        {
            return 0;
        }
    }
}
