/*
 * Holds one product lookup entry, loaded either from a database row or from explicit product and
 * licence values. Only the row-based constructor fills vendor, title, version and the combined ID,
 * and Ignore flags entries whose vendor is empty.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    public class ProductLookupItem
    {
        public int LicType { get; set; }
        public int LicCount { get; set; }
        public int Product { get; set; } 
        public string Value { get; set; }
        public string ProductName { get; set; }
        public string Version { get; set; }
        public string Vendor { get; set; }
        public string ID { get; set; }
        /// <summary>
        /// True when Vendor is null or empty; the row constructor sets ID only in the opposite
        /// case, so row-built items that are ignored have a null ID.
        /// </summary>
        public bool Ignore
        {
            get
            {
                if (Vendor == null || Vendor.Length == 0) return true;
                return false;
            }
        }
        public ProductLookupItem()
        {
            Product = QuabeRex.NOT_EXIST;
        }

        /// <summary>
        /// Each column is read in its own try, so a missing column or a non-numeric value leaves
        /// only that property at its default (0 or null).
        /// </summary>
        public ProductLookupItem(DataRow dr)
        {
            Product = QuabeRex.NOT_EXIST;
            try{
                LicType = Convert.ToInt32(dr["ComplianceType"].ToString());
            }
            catch{}
            try{
                LicCount = Convert.ToInt32(dr["LicCount"].ToString());
            }
            catch{}
            try{
                Value = dr["Value"].ToString();
            }
            catch{}
            try{
                ProductName = dr["Title"].ToString();
            }
            catch{}
            try{
                Vendor = dr["Publisher"].ToString();
            }
            catch{}
            try
            {
                Version = dr["Version"].ToString();
            }
            catch{}
            if (Vendor != null && Vendor.Length > 0)
            {
                // Vendor "A", title "B" and version "C" give "A B C"; an empty version leaves a
                // trailing space.
                ID = Vendor + " " + ProductName + " " + Version;
            }
        }

        /// <summary>
        /// Vendor is left null here, so Ignore is true for items built this way.
        /// </summary>
        public ProductLookupItem(int iProd, int iLicType, int iLicCount, string sValue)
        {
            LicType = iLicType;
            LicCount = iLicCount;
            Product = iProd;
            Value = sValue;
        }
    }
}
