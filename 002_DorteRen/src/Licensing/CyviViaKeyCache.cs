/*
 * Answers licensing questions by turning product and version enums into feature names and version
 * strings, then asking a license manager whether that pair is authorized. The constructor opens a
 * database by core server name for computer queries, but the license manager is created only by
 * RefreshKeys, so RefreshKeys or SetInstance must run before any licence check or quantity lookup.
 * Product names are matched by prefix against _mp_features and versions by suffix against
 * _mp_editions; an unmatched product passes through unchanged and yields false. The computer Idn
 * passed to the licence checks is not used.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Licensing
{
    internal class CyviViaKeyCache : IKeyCache, ITestableKeyCache
    {
        #region V1.10.04 instance management
        /// <summary>
        /// Stays null until RefreshKeys or SetInstance assigns it; both lazy getters keep a value
        /// already set, so a fake injected through SetInstance survives a later RefreshKeys.
        /// </summary>
        private ILicenseManager _license_manager = null;
        private IOldDatabase _database = null;

        /// <summary>
        /// The database is opened here, so a fake set later through SetInstance replaces an already
        /// opened instance rather than preventing it from opening.
        /// </summary>
        public CyviViaKeyCache()
        {
            _database = GetDatabaseInstance();
        }

        public void RefreshKeys()
        {
            _license_manager = GetLicenseManagerInstance();
        }

        private IOldDatabase GetDatabaseInstance()
        {
            if (_database == null)
            {
                _database = CyviViaDatabase.NewOpenByCoreName(
                    DorteRen.Database.LDMS.GetCoreServerName());
            }

            return _database;
        }

        private ILicenseManager GetLicenseManagerInstance()
        {
            if (_license_manager == null)
            {
                _license_manager = new LicenseManager();
            }

            return _license_manager;
        }

        public void SetInstance(IOldDatabase fake_database)
        {
            _database = fake_database;
        }

        public void SetInstance(ILicenseManager fake_license_manager)
        {
            _license_manager = fake_license_manager;
        }
        #endregion V1.10.04 instance management

        #region V1.10.04 interface implementation
        /// <summary>
        /// Example: DBDR with v1104 becomes feature DataAnalyticsDatabaseDoctor and version 11.0.4,
        /// and the result is what DataAnalyticsDatabaseDoctorIsAuthorized returns for 11.0.4.
        /// </summary>
        public bool IsLicensed(int iComputerId,
                               PRODUCTNAMES dorteren_product,
                               PRODUCTVERSION dorteren_version)
        {
            return IsDataAnalyticsLicensed(
                ProductToFeatureDecoding(dorteren_product.ToString()),
                VersionDecoding(dorteren_version.ToString()));
        }

        /// <summary>
        /// Same lookup as IsLicensed; this implementation draws no distinction between exact and
        /// like matching.
        /// </summary>
        public bool IsLicensedLike(int iComputerId,
                                   PRODUCTNAMES dorteren_product,
                                   PRODUCTVERSION dorteren_version)
        {
            return IsDataAnalyticsLicensed(
                ProductToFeatureDecoding(dorteren_product.ToString()),
                VersionDecoding(dorteren_version.ToString()));
        }

        private int GetComputerIdnAtPos(int iPos)
        {
            int idn = QuabeRex.NOT_EXIST;
            DataTable dt = _database.ExecuteDataTableP(
                 "SELECT Computer_Idn "
               + "FROM Computer "
               + "WHERE Computer_Idn "
               + "NOT IN (SELECT Computer_Idn "
               + "FROM Computer WHERE ScanType=?) "
               + "ORDER BY Computer_Idn", new object[] { "Unmanaged Device" });

            if (dt != null && 0 < dt.Rows.Count)
            {
                try
                {
                    idn = (int)Convert.ToInt32(dt.Rows[iPos][0].ToString());
                }
                catch (System.Data.OleDb.OleDbException) { }
            }

            return idn;
        }

        /// <summary>
        /// Ignores product and version and returns the highest Idn among computers whose ScanType
        /// is not Unmanaged Device; the ? placeholder is bound to that text by position. No table
        /// or no rows leaves NOT_EXIST.
        /// </summary>
        public int GetMaxComputerIdn(PRODUCTNAMES prod, PRODUCTVERSION sVer)
        {
            int idn = QuabeRex.NOT_EXIST;
            DataTable dt = _database.ExecuteDataTableP(
                   "SELECT MAX(Computer_Idn) "
                 + "FROM Computer "
                 + "WHERE Computer_Idn "
                 + "NOT IN (SELECT Computer_Idn "
                 + "FROM Computer WHERE ScanType=?)",
                   new object[] { "Unmanaged Device" });

            if (dt != null && 0 < dt.Rows.Count)
            {
                try
                {
                    idn = (int)Convert.ToInt32(dt.Rows[0][0].ToString());
                }
                catch (System.Data.OleDb.OleDbException) { }
            }

            return idn;
        }

        /// <summary>
        /// Counts computers outside the Unmanaged Device scan type; an OleDbException leaves the
        /// count at 0.
        /// </summary>
        public int GetLicensedComputerCount()
        {
            int count = 0;
            try
            {
                count = (int)Convert.ToInt32(
                    _database.ExecuteScalarP(
                          "SELECT Count(Computer_Idn) "
                        + "FROM Computer "
                        + "WHERE Computer_Idn "
                        + "NOT IN (SELECT Computer_Idn "
                        + "FROM Computer WHERE ScanType=?) "
                        + "ORDER BY Computer_Idn", new object[] { "Unmanaged Device" }));
            }
            catch (System.Data.OleDb.OleDbException) { }
            return count;
        }

        /// <summary>
        /// The product is not used: the quantity comes from the license manager for the decoded
        /// version alone, so v960 asks for 9.60.
        /// </summary>
        public int GetCountForProduct(PRODUCTNAMES dorteren_product,
                                      PRODUCTVERSION dorteren_version)
        {
            return _license_manager.DataAnalyticsQuantityAuthorized(
                VersionDecoding(dorteren_version.ToString()));
        }

        /// <summary>
        /// Checks the feature against every known edition and succeeds on the first authorized one.
        /// </summary>
        public bool IsProductLicensed(PRODUCTNAMES dorteren_product)
        {
            return IsDataAnalyticsLicensed(ProductToFeatureDecoding(dorteren_product.ToString()));
        }
        #endregion V1.10.04 interface implementation

        #region V1.10.04 helper functions
        /// <summary>
        /// Both sides are lower-cased before comparing, so case does not matter; a feature outside
        /// the seven recognized names returns false without calling the license manager.
        /// </summary>
        internal bool IsDataAnalyticsLicensed(string cyvivia_feature,
                                              string cyvivia_version)
        {
            bool is_licensed = false;
            if (cyvivia_feature.ToLower().CompareTo("DataAnalyticsAssetControl".ToLower()) == 0)
            {
                is_licensed = _license_manager.DataAnalyticsAssetControlIsAuthorized(cyvivia_version);
            }
            else if (cyvivia_feature.ToLower().CompareTo("DataAnalyticsDataTranslationServices".ToLower()) == 0)
            {
                is_licensed = _license_manager.DataAnalyticsDataTranslationServicesIsAuthorized(cyvivia_version);
            }
            else if (cyvivia_feature.ToLower().CompareTo("DataAnalyticsDatabaseDoctor".ToLower()) == 0)
            {
                is_licensed = _license_manager.DataAnalyticsDatabaseDoctorIsAuthorized(cyvivia_version);
            }
            else if (cyvivia_feature.ToLower().CompareTo("DataAnalyticsDiscoveryServices".ToLower()) == 0)
            {
                is_licensed = _license_manager.DataAnalyticsDiscoveryServicesIsAuthorized(cyvivia_version);
            }
            else if (cyvivia_feature.ToLower().CompareTo("DataAnalyticsExecutiveReportPack".ToLower()) == 0)
            {
                is_licensed = _license_manager.DataAnalyticsExecutiveReportPackIsAuthorized(cyvivia_version);
            }
            else if (cyvivia_feature.ToLower().CompareTo("DataAnalyticsRapidDeployment".ToLower()) == 0)
            {
                is_licensed = _license_manager.DataAnalyticsRapidDeploymentIsAuthorized(cyvivia_version);
            }
            else if (cyvivia_feature.ToLower().CompareTo("DataAnalyticsSoftwareStore".ToLower()) == 0)
            {
                is_licensed = _license_manager.DataAnalyticsSoftwareStoreIsAuthorized(cyvivia_version);
            }

            return is_licensed;
        }

        /// <summary>
        /// Tries each edition value from _mp_editions as the version; returns true as soon as one
        /// is authorized and false if none is.
        /// </summary>
        internal bool IsDataAnalyticsLicensed(string cyvivia_feature)
        {
            bool is_licensed = false;
            foreach (var edition in
                _mp_editions)
            {
                is_licensed = IsDataAnalyticsLicensed(cyvivia_feature, edition.Value);
                if (is_licensed)
                {
                    break;
                }
            }
            return is_licensed;
        }

        /// <summary>
        /// Example: DTSAGGREGATE lowercases to dtsaggregate, which starts with the key dts, so it
        /// maps to DataAnalyticsDataTranslationServices; MPAC matches no key and comes back as
        /// MPAC, which IsDataAnalyticsLicensed then rejects.
        /// </summary>
        internal static string ProductToFeatureDecoding(string dorteren_product)
        {
            string cyvivia_feature = dorteren_product; // default

            foreach (var feature in
                _mp_features)
            {
                if (dorteren_product.ToLower().StartsWith(feature.Key.ToLower()))
                {
                    cyvivia_feature = feature.Value;
                    break;
                }
            }

            return cyvivia_feature;
        }

        /// <summary>
        /// Matches by suffix after lower-casing, so both the enum name v1104 and the bare digits
        /// 1104 give 11.0.4; a version with no matching key, such as v905, comes back unchanged.
        /// </summary>
        internal static string VersionDecoding(string dorteren_version)
        {
            string cyvivia_version = dorteren_version; // default

            foreach (var edition in
                _mp_editions)
            {
                if (dorteren_version.ToLower().EndsWith(edition.Key.ToLower()))
                {
                    cyvivia_version = edition.Value;
                    break;
                }
            }

            return cyvivia_version;
        }
        #endregion V1.10.04 helper functions

        /// <summary>
        /// Keys are PRODUCTVERSION names plus bare-digit forms, and paired keys share a value, so
        /// either form decodes alike; v1106 has only its enum-name key. Values are the version
        /// strings the license manager receives.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string>
            _mp_editions = new System.Collections.Generic.Dictionary<string, string>
        {
            // { "PRODUCTVERSION { LDMS-licensing-scheme}, "ProductTranslatedVersion"} [SOLRELIO-V1.10.04]

            { PRODUCTVERSION.v1106.ToString(), "11.0.6" },
            
            { PRODUCTVERSION.v1105.ToString(), "11.0.5" },
            { "1105", "11.0.5" },

            { PRODUCTVERSION.v1104.ToString(), "11.0.4" },
            { "1104", "11.0.4" },

            { PRODUCTVERSION.v1103.ToString(), "11.0.3" },
            { "1103", "11.0.3" },

            { PRODUCTVERSION.v110.ToString(), "11.0" },
            { "110", "11.0" },

            { PRODUCTVERSION.v101.ToString(), "10.1" },
            { "101", "10.1" },

            { PRODUCTVERSION.v10.ToString(), "10.0" },
            { "100", "10.0" },

            { PRODUCTVERSION.v960.ToString(), "9.60" },
            { "960", "9.60" },

            { PRODUCTVERSION.v950.ToString(), "9.50" },
            { "950", "9.50" },

            { PRODUCTVERSION.v907.ToString(), "9.07" },
            { "907", "9.07" },

            { PRODUCTVERSION.v904.ToString(), "9.04" },
            { "904", "9.04" },

            { PRODUCTVERSION.v902.ToString(), "9.02" },
            { "902", "9.02" },

            { PRODUCTVERSION.v901.ToString(), "9.01" },
            { "901", "9.01" },

            { PRODUCTVERSION.v90.ToString(), "9.0" },
            { "90", "9.0" },

            { PRODUCTVERSION.v80.ToString(), "8.0" },
            { "80", "8.0" },
        };

        /// <summary>
        /// Keys are lower-case prefixes, the enum names plus the aliases exportdb, execrp and
        /// softstor; values are the feature names IsDataAnalyticsLicensed recognizes. No key is a
        /// prefix of another, so at most one key matches a name.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string>
            _mp_features = new System.Collections.Generic.Dictionary<string, string>
        {
            // { "DORTERENProductPrefix { MP-permission-scheme}", "ProductTranslatedName" } [SOLRELIO-V1.10.04]

            { PRODUCTNAMES.AC.ToString().ToLower(), "DataAnalyticsAssetControl" },
            
            { PRODUCTNAMES.DBDR.ToString().ToLower(), "DataAnalyticsDatabaseDoctor" },
            { "exportdb", "DataAnalyticsDatabaseDoctor" },

            { PRODUCTNAMES.DTS.ToString().ToLower(), "DataAnalyticsDataTranslationServices" },
            
            { PRODUCTNAMES.DS.ToString().ToLower(), "DataAnalyticsDiscoveryServices" },
            
            { PRODUCTNAMES.ERP.ToString().ToLower(), "DataAnalyticsExecutiveReportPack" },
            { "execrp", "DataAnalyticsExecutiveReportPack" },
            
            { PRODUCTNAMES.RD.ToString().ToLower(), "DataAnalyticsRapidDeployment" },

            { PRODUCTNAMES.SS.ToString().ToLower(), "DataAnalyticsSoftwareStore" },
            { "softstor", "DataAnalyticsSoftwareStore" },
        };
    }
}
