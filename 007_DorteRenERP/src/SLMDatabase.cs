/*
 * Builds software license compliance report tables from the asset database. The v8 path in
 * GetLicenseData runs a fixed pipeline. Products ordered by Product_Idn become report rows and
 * their numeric cells are zeroed. Install counts and license quantities are merged in by product
 * id, and licenses are lent between products through secondary associations. Compliance is then
 * computed, empty rows are dropped and the result is sorted. The v9.5 path in GetLicenseData95
 * runs one aggregate query per computer group and lets SetLicenseData95 derive each row. Both
 * paths fill the same named columns and share SortDataTable and ToIdList.
 */
using System;
using System.Collections.Generic;
using System.Data;

using DorteRen.Database;

namespace DorteRen.ERP
{
    /// <summary>
    /// Provides Database Reports for Software Asset Management
    /// </summary>
    public class SLMDatabase : SingleDatabase
    {
        #region Public Constants

        // These are the names of the columns in the final table

        /// <summary>
        /// ProductID column
        /// </summary>
        public const string PRODUCTID = "ProductID";
        /// <summary>
        /// Group column
        /// </summary>
        public const string GROUP = "Group";
        /// <summary>
        /// Vendor column
        /// </summary>
        public const string VENDOR = "Vendor";
        /// <summary>
        /// Product Name column
        /// </summary>
        public const string PRODUCTNAME = "Product Name";
        /// <summary>
        /// Version column
        /// </summary>
        public const string VERSION = "Version";
        /// <summary>
        /// Compliant column
        /// </summary>
        public const string COMPLIANT = "Compliant";
        /// <summary>
        /// Installations column
        /// </summary>
        public const string INSTALLATIONS = "Installations";
        /// <summary>
        /// Total Licenses column
        /// </summary>
        public const string TOTALLICENSES = "TotalLicenses";
        /// <summary>
        /// Licenses Loaned column
        /// </summary>
        public const string LICENSESLOANED = "Licenses Loaned";
        /// <summary>
        /// Licenses Borrowed column
        /// </summary>
        public const string LICENSESBORROWED = "Licenses Borrowed";
        /// <summary>
        /// Licenses Used column
        /// </summary>
        public const string LICENSESUSED = "Licenses Used";
        /// <summary>
        /// Licenses Available column
        /// </summary>
        public const string LICENSESAVAILABLE = "Licenses Available";
        /// <summary>
        /// Variance column
        /// </summary>
        public const string VARIANCE = "Variance";
        /// <summary>
        /// Software ID column
        /// </summary>
        public const string SOFTWAREID = "Software Product";

        /// <summary>
        /// The Global Group Index
        /// </summary>
        public const int GLOBALGROUP = -1;

        #endregion // Public Constants

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the unique Software Id is to be returned, Default = true
        /// </summary>
        /// <value><c>true</c> if removing ID (Software ID); otherwise, <c>false</c>.</value>
        public bool RemoveID { get; set; }

        #endregion // Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMDatabase"/> class.
        /// </summary>
        public SLMDatabase()
        {
            // RemoveID defaults to true, so GetLicenseData drops the Software Product column
            // unless a caller clears the flag first; this constructor does not connect.
            RemoveID = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLMDatabase"/> class.
        /// </summary>
        /// <param name="sConString">The Connection String.</param>
        public SLMDatabase(string sConString)
            : base(sConString)
        {
            // Same default as the parameterless constructor.
            RemoveID = true;
            // Connects at once, so the instance can run report queries straight after
            // construction.
            Connect();
        }
        #endregion // Constructors

        #region Public Methods - v8

        /// <summary>
        /// v8 version gets the data for this report.
        /// </summary>
        /// <param name="iIncExc">The include exclude list Idn.</param>
        /// <param name="incExcType">the include exclude list types.</param>
        /// <param name="sLicenseGroups">The license group list. (optional).</param>
        /// <param name="filterLicensesAndInstalls">if set to <c>true</c> licenses and installations are filtered.</param>
        /// <returns></returns>
        public DataTable GetLicenseData(int iIncExc, int incExcType, string sLicenseGroups, bool filterLicensesAndInstalls)
        {
            // Forwards a null value list, so only a positive iIncExc can filter the products.
            return GetLicenseData(iIncExc, incExcType, sLicenseGroups, filterLicensesAndInstalls, null);
        }

        /// <summary>
        /// Gets the data for this report.
        /// </summary>
        /// <param name="iIncExc">The include exclude list Idn.</param>
        /// <param name="incExcType">the include exclude list types.</param>
        /// <param name="sLicenseGroups">The license group list. (optional)</param>
        /// <param name="sList">The CSV value list. (optional)</param>
        /// <param name="filterLicensesAndInstalls">if set to <c>true</c> licenses and installations are filtered.</param>
        /// <returns>a <see cref="DataTable" /> of license report data.</returns>
        public DataTable GetLicenseData(int iIncExc, int incExcType, string sLicenseGroups, bool filterLicensesAndInstalls, string sList)
        {
            // The schema fixes the output column order; PRODUCTID is only a join key for the steps
            // below and is removed in CalculateCompliance.
            System.Data.DataTable data = BuildLicenseTable();

            // The licensed products
            DataTable prodTable = GetProdTable(iIncExc, incExcType, filterLicensesAndInstalls, sList); // products with licenses
            // When the product query yields no table, the report is null rather than an empty
            // table, and callers must allow for that.
            if (prodTable == null)
                return null;

            // Update with software product data
            CopyProductData(ref data, ref prodTable);

            // Zero out the data
            ZeroData(ref data);

            // set the installs
            GetInstalls(ref data, iIncExc, incExcType, sList);

            // get the licensing data
            DataTable licTable = GetLicTable(sLicenseGroups);
            // Must follow ZeroData and GetInstalls, because SetLicenseData casts the numeric cells
            // straight to int and reads INSTALLATIONS to decide how many licenses each product
            // uses. It must also precede CalculateCompliance, which removes the ProductID column
            // its lookups need.
            SetLicenseData(ref data, ref licTable);

            // calc compliance
            CalculateCompliance(ref data);

            // remove zered out rows
            DeleteZeroes(ref data);

            // Only valid when the Software Product column survived CalculateCompliance, which is
            // exactly when RemoveID is false.
            if (!RemoveID)
                AddIDForLicenses(ref data);

            // Sorting copies the rows into a new table, so the product-id order used by the merges
            // above is not kept.
            return SortDataTable(data, "Group,Product Name");
        }
        /// <summary>
        /// Gives products with no matched Software Product a readable id built from vendor, name
        /// and version. For example, VendorA, Tool and 2.1 give "VendorA Tool 2.1". The string
        /// casts expect those three cells to be non-null.
        /// </summary>
        private void AddIDForLicenses(ref DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (Convert.IsDBNull(dt.Rows[i][SOFTWAREID]) || ((string)dt.Rows[i][SOFTWAREID]).Length == 0)
                {
                    dt.Rows[i][SOFTWAREID] = (String)dt.Rows[i][VENDOR] + " " + (string)dt.Rows[i][PRODUCTNAME] + " " + (string)dt.Rows[i][VERSION];
                }
            }
        }
        /// <summary>
        /// Drops products that have neither installations nor licenses of their own; a product that
        /// lends licenses keeps its row because its total is above zero.
        /// </summary>
        private void DeleteZeroes(ref DataTable data)
        {
            if (data != null)
            {
                // Walks backwards so RemoveAt does not shift rows that are still to be checked.
                for (int i = data.Rows.Count - 1; i >= 0; i--)
                {
                    if (((int)data.Rows[i][INSTALLATIONS]) == 0 && ((int)data.Rows[i][TOTALLICENSES]) == 0)
                        data.Rows.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Returns a new table with the same schema whose rows hold dt's values in the order of the
        /// DataTable sort expression. A null table is passed straight through, so callers can chain
        /// this after GetLicenseData.
        /// </summary>
        public DataTable SortDataTable(DataTable dt, string sort)
        {
            if (dt == null)
                return dt;
            DataTable sortedDT = dt.Clone();
            int iRows = dt.Rows.Count;
            // A null filter selects every row and only applies the sort.
            DataRow[] dr1 = dt.Select(null, sort);
            for (int i = 0; i < iRows; i++)
            {
                Object[] o = new Object[dt.Columns.Count];
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    o[j] = dr1[i][j];
                }
                // Each row is rebuilt from its values because a DataRow can belong to only one
                // table.
                DataRow dr = sortedDT.NewRow();
                dr.ItemArray = o;
                sortedDT.Rows.Add(dr);
            }
            return sortedDT;
        }

        /// <summary>
        /// Sets Licenses Available and an HTML colour-coded Compliant cell from available = total +
        /// borrowed - (installations + loaned), the same balance SetLicenseData stores as Variance.
        /// For example, total 7, borrowed 3, installs 10 and loaned 0 give 0, shown as blue Yes.
        /// With 12 installs the balance is -2, which is clamped to 0 and shown as red No.
        /// </summary>
        private void CalculateCompliance(ref DataTable data)
        {
            if (data == null)
                return;
            for (int i = 0; i < data.Rows.Count; i++)
            {
                int iAvail = ((int)data.Rows[i][TOTALLICENSES]) + ((int)data.Rows[i][LICENSESBORROWED]) - (((int)data.Rows[i][INSTALLATIONS]) + ((int)data.Rows[i][LICENSESLOANED]));
                if (iAvail < 0)
                {
                    iAvail = 0;
                    data.Rows[i][COMPLIANT] = "<font color=\"red\">No</font>";
                }
                else if (iAvail == 0)
                    data.Rows[i][COMPLIANT] = "<font color=\"blue\">Yes</font>";
                else data.Rows[i][COMPLIANT] = "<font color=\"green\">Yes</font>";
                // Available is stored after clamping, so a shortfall shows only in Variance and in
                // the red No.
                data.Rows[i][LICENSESAVAILABLE] = iAvail;
            }
            // ProductID leaves the output here, so no later step may look rows up by product id.
            data.Columns.Remove(data.Columns[PRODUCTID]);
            // The Software Product column is kept only when RemoveID is false, which
            // AddIDForLicenses relies on.
            if (RemoveID)
                data.Columns.Remove(data.Columns[SOFTWAREID]);
        }

        private DataTable BuildLicenseTable()
        {
            DataTable data = new DataTable();
            // The Int32 columns are read back with direct (int) casts throughout this class, so
            // their types must stay Int32.
            data.Columns.Add(PRODUCTID, typeof(Int32));
            data.Columns.Add(SOFTWAREID, typeof(String));
            data.Columns.Add(GROUP, typeof(String));
            data.Columns.Add(VENDOR, typeof(String));
            data.Columns.Add(PRODUCTNAME, typeof(String));
            data.Columns.Add(VERSION, typeof(String));
            data.Columns.Add(COMPLIANT, typeof(String));
            data.Columns.Add(INSTALLATIONS, typeof(Int32));
            data.Columns.Add(TOTALLICENSES, typeof(Int32));
            data.Columns.Add(LICENSESBORROWED, typeof(Int32));
            data.Columns.Add(LICENSESUSED, typeof(Int32));
            data.Columns.Add(LICENSESLOANED, typeof(Int32));
            data.Columns.Add(LICENSESAVAILABLE, typeof(Int32));
            data.Columns.Add(VARIANCE, typeof(Int32));
            return data;
        }

        /// <summary>
        /// Selects one row per distinct product, Software Product, vendor and version for products
        /// flagged DADefined, with a fixed group name. Software Product is null when MP_LicSoftware
        /// has no matching title, version and publisher. ORDER BY Product_Idn is required, because
        /// GetInstalls and SetLicenseData walk the report rows assuming that order.
        /// </summary>
        private DataTable GetProdTable(int iIncExc, int incExcType, bool filterLicensesAndInstalls, string sList)
        {
            string sQuery = "SELECT DISTINCT A.Product_Idn, E.SoftwareID, 'Data Analytics' As GroupName, D.Name, A.Title, A.Version\r\n" +
                            "FROM SLM_Manufacturer D, Product A\r\n" +
                            "LEFT OUTER JOIN MP_LicSoftware E ON A.Title = E.ProductName AND A.Version = E.Version AND A.Publisher = E.Vendor \r\n" +
                            "WHERE A.DADefined = 1\r\n" +
                            "AND A.Manufacturer_Idn = D.SLM_Manufacturer_Idn  ";
            // A positive iIncExc filters through the stored list entries of Type 1 chosen by
            // incExcType: 1 on group names, 2 on vendor names, 3 on product titles. Otherwise a
            // non-empty sList filters on the given values directly, and any other incExcType adds
            // no filter.
            if (iIncExc > 0)
            {
                if (incExcType == 1)
                    sQuery += " AND C.Name IN ( SELECT GroupA FROM MPProductGroupA A, MPIncProductGroupA B " +
                                                          "WHERE A.MPProductGroupA_Idn = B.MPProductGroupA_Idn " +
                                                                "AND B.Type = 1 AND B.IncExcIdn = " + iIncExc.ToString() + ") ";
                else if (incExcType == 2)
                    sQuery += " AND D.Name IN ( SELECT Vendor FROM MPMP_LicSoftwareVendor A, MPIncMP_LicSoftwareVendor B " +
                                                            "WHERE A.MPMP_LicSoftwareVendor_Idn = B.MPMP_LicSoftwareVendor_Idn " +
                                                                "AND B.Type = 1 AND B.IncExcIdn = " + iIncExc.ToString() + ") ";
                else if (incExcType == 3)
                    sQuery += " AND A.Title IN ( SELECT ProductName FROM MPMP_LicSoftwareProductName A, MPIncMP_LicSoftwareProductName B " +
                                                                "WHERE A.MPMP_LicSoftwareProductName_Idn = B.MPMP_LicSoftwareProductName_Idn " +
                                                                    "AND B.Type = 1 AND B.IncExcIdn = " + iIncExc.ToString() + ") ";
            }
            else if (sList != null && sList.Length > 0)
            {
                // In this branch type 3 matches Software Product ids rather than titles, and every
                // value is turned into a Unicode literal by ToLiteralList.
                if (incExcType == 1)
                    sQuery += " AND C.Name IN ( " + ToLiteralList(sList) + ") ";
                else if (incExcType == 2)
                    sQuery += " AND D.Name IN ( " + ToLiteralList(sList) + ") ";
                else if (incExcType == 3)
                    sQuery += " AND E.SoftwareId IN ( " + ToLiteralList(sList) + ") ";
            }
            // Keeps only products that match an MP_LicSoftware entry or are the primary
            // association of a license with a positive quantity.
            if (filterLicensesAndInstalls)
            {
                sQuery += @"
        AND A.Product_Idn IN (SELECT DISTINCT A.Product_Idn
		FROM SLM_Manufacturer D, Product A, MP_LicSoftware E
		WHERE A.DADefined = 1
		AND A.Manufacturer_Idn = D.SLM_Manufacturer_Idn  AND A.Title = E.ProductName AND A.Version = E.Version AND D.Name = E.Vendor
		GROUP BY A.Product_Idn
		HAVING COUNT(*) > 0
		UNION
		SELECT A.PriProdAssociation AS Product_Idn --, A.SecProdAssociation
		FROM SLM_SoftwareLicense A
		WHERE A.Quantity > 0) ";

            }
            sQuery += " ORDER BY A.Product_Idn";
            // The same ORDER BY must stay in GetInstalls and GetLicTable for the merges to line
            // up.
            return Get_TableValues(sQuery);
        }

        /// <summary>
        /// Loads every license with a positive quantity, optionally narrowed to licenses linked to
        /// the given custom groups. Rows are ordered by primary then secondary product so
        /// SetLicenseData can walk them alongside the product-ordered report rows.
        /// </summary>
        private DataTable GetLicTable(string sLicenseGroups)
        {
            string sQuery = "SELECT A.Quantity, A.PriProdAssociation, A.SecProdAssociation " +
                             "FROM SLM_SoftwareLicense A ";
            // Group ids pass through ToIdList, so input with no numeric id yields IN (NULL) and no
            // licenses.
            if (sLicenseGroups != null && sLicenseGroups.Length > 0)
                sQuery += ", CustomGroup B, SLM_LicenseGroupingREF C\r\n" +
                         "WHERE B.CustomGroup_Idn = C.CustomGroup_Idn AND C.SoftwareLicense_Idn = A.SLM_SoftwareLicense_Idn AND B.CustomGroup_Idn IN (" + ToIdList(sLicenseGroups) + ") AND A.Quantity > 0 ";
            else
                sQuery += " WHERE A.Quantity > 0 ";

            sQuery += " ORDER BY A.PriProdAssociation, A.SecProdAssociation";
            return Get_TableValues(sQuery);
        }

        /// <summary>
        /// Turns a comma-separated id list into a numeric SQL list. Each part is trimmed of spaces
        /// and single quotes and kept only if it parses as an int, so "3, '7',x" gives "3,7". When
        /// nothing parses the result is NULL, so the caller's IN (NULL) matches no rows instead of
        /// forming an empty IN list.
        /// </summary>
        private static string ToIdList(string sList)
        {
            List<string> ids = new List<string>();
            if (sList != null)
            {
                string[] parts = sList.Split(new char[] { ',' });
                for (int i = 0; i < parts.Length; i++)
                {
                    int iId;
                    if (int.TryParse(parts[i].Trim().Trim('\''), out iId))
                        ids.Add(iId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            if (ids.Count == 0)
                return "NULL";
            return string.Join(",", ids.ToArray());
        }

        /// <summary>
        /// Splits a comma-separated list into Unicode SQL string literals. Items may be bare,
        /// quoted or N-quoted; inside quotes a doubled quote stands for one quote and commas are
        /// kept, and bare items are trimmed. Every value is re-escaped and wrapped, so "a, 'O''B'
        /// ,N'x'" gives "N'a',N'O''B',N'x'". An input with no items gives NULL.
        /// </summary>
        private static string ToLiteralList(string sList)
        {
            List<string> values = new List<string>();
            int i = 0;
            int len = sList.Length;
            while (i < len)
            {
                // Separators and whitespace before an item are skipped, so repeated or trailing
                // commas produce no empty item.
                while (i < len && (char.IsWhiteSpace(sList[i]) || sList[i] == ','))
                    i++;
                if (i >= len)
                    break;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // An N directly before a quote is only a prefix and is dropped.
                if ((sList[i] == 'N' || sList[i] == 'n') && i + 1 < len && sList[i + 1] == '\'')
                    i++;
                if (sList[i] == '\'')
                {
                    i++;
                    // A quote that is never closed takes the rest of the input as the value.
                    while (i < len)
                    {
                        if (sList[i] == '\'')
                        {
                            // A doubled quote is an escaped quote, not the end of the value.
                            if (i + 1 < len && sList[i + 1] == '\'')
                            {
                                sb.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        sb.Append(sList[i++]);
                    }
                    // Text between the closing quote and the next comma is discarded.
                    while (i < len && sList[i] != ',')
                        i++;
                    values.Add("N'" + sb.ToString().Replace("'", "''") + "'");
                }
                else
                {
                    while (i < len && sList[i] != ',')
                        sb.Append(sList[i++]);
                    values.Add("N'" + sb.ToString().Trim().Replace("'", "''") + "'");
                }
            }
            if (values.Count == 0)
                return "NULL";
            return string.Join(",", values.ToArray());
        }

        /// <summary>
        /// Counts, per product, the rows joining it to MP_LicSoftware on title, version and vendor
        /// name, under the same filters as GetProdTable, and writes each count into INSTALLATIONS.
        /// The write is a merge of two lists sorted by Product_Idn, so the report rows must still
        /// be in GetProdTable's order.
        /// </summary>
        private void GetInstalls(ref DataTable data, int iIncExc, int incExcType, string sList)
        {
            string sQuery = "SELECT DISTINCT A.Product_Idn, COUNT(*) AS 'COUNT'\r\n" +
                            "FROM SLM_Manufacturer D, Product A, MP_LicSoftware E\r\n" +
                            "WHERE A.DADefined = 1\r\n" +
                            "AND A.Manufacturer_Idn = D.SLM_Manufacturer_Idn  AND A.Title = E.ProductName AND A.Version = E.Version AND D.Name = E.Vendor";
            if (iIncExc > 0)
            {
                if (incExcType == 1)
                    sQuery += " AND C.Name IN ( SELECT GroupA FROM MPProductGroupA A, MPIncProductGroupA B " +
                                                          "WHERE A.MPProductGroupA_Idn = B.MPProductGroupA_Idn " +
                                                                "AND B.Type = 1 AND B.IncExcIdn = " + iIncExc.ToString() + ") "; 
                else if (incExcType == 2)
                    sQuery += " AND D.Name IN ( SELECT Vendor FROM MPMP_LicSoftwareVendor A, MPIncMP_LicSoftwareVendor B " +
                                                            "WHERE A.MPMP_LicSoftwareVendor_Idn = B.MPMP_LicSoftwareVendor_Idn " +
                                                                "AND B.Type = 1 AND B.IncExcIdn = " + iIncExc.ToString() + ") ";
                else if (incExcType == 3)
                    sQuery += " AND A.Title IN ( SELECT ProductName FROM MPMP_LicSoftwareProductName A, MPIncMP_LicSoftwareProductName B " +
                                                                "WHERE A.MPMP_LicSoftwareProductName_Idn = B.MPMP_LicSoftwareProductName_Idn " +
                                                                    "AND B.Type = 1 AND B.IncExcIdn = " + iIncExc.ToString() + ") ";
            }
            else if (sList != null && sList.Length > 0)
            {
                if (incExcType == 1)
                    sQuery += " AND C.Name IN ( " + ToLiteralList(sList) + ") ";
                else if (incExcType == 2)
                    sQuery += " AND D.Name IN ( " + ToLiteralList(sList) + ") ";
                else if (incExcType == 3)
                    sQuery += " AND E.SoftwareId IN ( " + ToLiteralList(sList) + ") ";
            }
            sQuery += " GROUP BY A.Product_Idn  ORDER BY A.Product_Idn";
            DataTable installs = Get_TableValues(sQuery);
            // A null install table leaves every installation count at the zero set by ZeroData.
            if (installs != null)
            {
                // j is the cursor into the report rows and only moves forward, so each report row
                // is passed once across all install rows.
                int j = 0;
                for (int i = 0; i < installs.Rows.Count; i++)
                {
                    if (j >= data.Rows.Count) // all rows done
                        break;
                    int iSearchProduct = Convert.ToInt32(installs.Rows[i]["Product_Idn"]);
                    int iProdSlot = Convert.ToInt32(data.Rows[j][PRODUCTID].ToString());
                    // Report products below the current install product have no installs and keep
                    // their zero. For example, with report ids 4,6,9 and install ids 6,9, j skips
                    // 4, writes 6, then writes 9.
                    while (iProdSlot < iSearchProduct)
                    {
                        j++;
                        if (j >= data.Rows.Count)
                            break;
                        iProdSlot = Convert.ToInt32(data.Rows[j][PRODUCTID].ToString());
                    }
                    // An install product missing from the report leaves j on the first larger id
                    // and is ignored. If a Product_Idn appears on several adjacent report rows,
                    // only the first receives the count, because j moves past the match.
                    if (iProdSlot == iSearchProduct)
                    {
                        data.Rows[j][INSTALLATIONS] = Convert.ToInt32(installs.Rows[i]["COUNT"].ToString());
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Appends one report row per product row in the query's Product_Idn order; the numeric
        /// columns stay DBNull until ZeroData fills them.
        /// </summary>
        private void CopyProductData(ref DataTable data, ref DataTable prods)
        {
            if (data != null && prods != null)
            {
                for (int i = 0; i < prods.Rows.Count; i++)
                {
                    DataRow row = data.NewRow();
                    row[GROUP] = prods.Rows[i]["GroupName"];
                    row[PRODUCTID] = prods.Rows[i]["Product_Idn"];
                    row[VENDOR] = prods.Rows[i]["Name"];
                    row[PRODUCTNAME] = prods.Rows[i]["Title"];
                    row[VERSION] = prods.Rows[i][VERSION];
                    // SoftwareId is DBNull when the left join found no MP_LicSoftware match, which
                    // AddIDForLicenses later fills.
                    row[SOFTWAREID] = prods.Rows[i]["SoftwareId"];
                    data.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Distributes license quantities in two passes and then sets Variance. The first pass
        /// walks report rows and license rows together, both ascending by product id. It adds each
        /// license's quantity to its primary product's total, consumes only what that product's
        /// installations still need, and writes the remainder back into lics. The second pass lets
        /// products with more installations than licenses borrow those remainders from licenses
        /// that name them as secondary product, and records the same amount as loaned on the
        /// lending product.
        /// </summary>
        private void SetLicenseData(ref DataTable data, ref DataTable lics)
        {
            if (data == null)
                return;
            if (lics != null && lics.Rows.Count > 0)
            {
                // first see primary associations and add in quantities
                int iSlot = 0;
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    int iProdIdn = -1;
                    // A product id that does not convert leaves -1, and that row takes no
                    // licenses.
                    try { iProdIdn = Convert.ToInt32(data.Rows[i][PRODUCTID].ToString()); }
                    catch { }
                    if (iProdIdn > -1)
                    {
                        for (int j = iSlot; j < lics.Rows.Count; j++)
                        {
                            int iPriIdn = -1;
                            try { iPriIdn = Convert.ToInt32(lics.Rows[j]["PriProdAssociation"].ToString()); }
                            catch { }
                            // License rows whose primary product does not convert are stepped
                            // over.
                            if (iPriIdn > -1)
                            {
                                if (iPriIdn == iProdIdn)
                                {
                                    int iQty = 0;
                                    try { iQty = Convert.ToInt32(lics.Rows[j]["Quantity"].ToString()); }
                                    catch { }
                                    int iInstalls = 0;
                                    try { iInstalls = Convert.ToInt32(data.Rows[i][INSTALLATIONS].ToString()); }
                                    catch { }
                                    int iLicenses = (int)data.Rows[i][TOTALLICENSES];
                                    iLicenses += iQty;
                                    int iUsed = (int)data.Rows[i][LICENSESUSED];
                                    // only fill currently used  licenses on current slot - the others go on the computers
                                    if (iInstalls > iUsed)
                                    {
                                        // For example, 5 installs, 0 used and a license of 3 give
                                        // needed 5 and nothing left, so Quantity becomes 0 and
                                        // used 3. A second license of 4 then needs 2, leaves 2 in
                                        // Quantity and brings used to 5, while the total reaches
                                        // 7.
                                        int iNeeded = iInstalls - iUsed;
                                        int iAvail = iQty - iNeeded;
                                        if (iAvail < 0)
                                            iAvail = 0;
                                        lics.Rows[j]["Quantity"] = iAvail;
                                        data.Rows[i][LICENSESUSED] = iUsed + (iQty - iAvail);
                                    }
                                    // The full quantity counts toward the total even when only
                                    // part is used; the unused part stays in lics for lending.
                                    data.Rows[i][TOTALLICENSES] = iLicenses;
                                    iSlot++; // make sure the license is only counted once
                                }
                                else
                                {
                                    // A license for a larger id belongs to a later report row, so
                                    // the scan stops; a smaller id matches no remaining report row
                                    // and is passed over for good.
                                    if (iPriIdn > iProdIdn)
                                        break;
                                    else
                                        iSlot++;
                                }
                            }
                            else
                                iSlot++;
                        }
                    }
                }
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    int iInstalls = (int)data.Rows[i][INSTALLATIONS];
                    int iLicenses = (int)data.Rows[i][TOTALLICENSES];
                    int iBorrowed = (int)data.Rows[i][LICENSESBORROWED];
                    if (iInstalls > iLicenses) // need a borrow
                    {
                        // Only licenses naming this product as secondary can lend, and their
                        // Quantity already has the primary product's own use removed, so only
                        // leftovers move.
                        DataRow[] src = lics.Select("SecProdAssociation = " + data.Rows[i][PRODUCTID].ToString());
                        if (src != null)
                        {
                            for (int j = 0; j < src.Length; j++)
                            {
                                bool bFinished = false;
                                int iQty = 0;
                                try { iQty = Convert.ToInt32(src[j]["Quantity"].ToString()); }
                                catch { }
                                if (iQty > 0)
                                {
                                    // Need is recomputed from the running borrowed total. For
                                    // example, with 10 installs and 7 licenses, a lender with 2
                                    // left is emptied (borrowed 2), and a lender with 5 gives 1
                                    // more and keeps 4.
                                    int iNeed = iInstalls - (iLicenses + iBorrowed);
                                    int iNeedSub = 0;
                                    if (iNeed <= iQty)
                                    {
                                        iNeedSub = iNeed;
                                        src[j]["Quantity"] = iQty - iNeed;
                                        iBorrowed += iNeed;
                                        bFinished = true;
                                    }
                                    else
                                    {
                                        src[j]["Quantity"] = 0;
                                        iBorrowed += iQty;
                                        iNeedSub = iQty;
                                    }
                                    data.Rows[i][LICENSESBORROWED] = iBorrowed;
                                    // The lent amount is added as loaned to the first report row
                                    // whose ProductID is the lender's primary product; if that
                                    // product is not in the report, only the borrow is recorded.
                                    DataRow[] srcPri = data.Select("ProductID = " + src[j]["PriProdAssociation"].ToString());
                                    if (srcPri != null && srcPri.Length > 0)
                                        srcPri[0][LICENSESLOANED] = (int)srcPri[0][LICENSESLOANED] + iNeedSub;
                                    if (bFinished)
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // set variance
            for (int i = 0; i < data.Rows.Count; i++)
            {
                // Variance is computed for every row, including when no licenses were loaded, and
                // can be negative.
                data.Rows[i][VARIANCE] = (int)data.Rows[i][TOTALLICENSES] + (int)data.Rows[i][LICENSESBORROWED] - (int)data.Rows[i][INSTALLATIONS] - (int)data.Rows[i][LICENSESLOANED];
            }
        }

        /// <summary>
        /// Fills every computed column with 0 and Compliant with Yes, because later steps read
        /// these cells with direct int casts that fail on DBNull.
        /// </summary>
        private void ZeroData(ref DataTable data)
        {
            if (data == null)
                return;
            for (int i = 0; i < data.Rows.Count; i++)
            {
                data.Rows[i][COMPLIANT] = "Yes";
                data.Rows[i][INSTALLATIONS] = 0;
                data.Rows[i][TOTALLICENSES] = 0;
                data.Rows[i][LICENSESUSED] = 0;
                data.Rows[i][LICENSESAVAILABLE] = 0;
                data.Rows[i][LICENSESLOANED] = 0;
                data.Rows[i][LICENSESBORROWED] = 0;
                data.Rows[i][VARIANCE] = 0;
            }
        }
        #endregion // Public Methods - v8

        #region Public Methods - v9.5+

        /// <summary>
        /// Gets the license data.
        /// </summary>
        /// <param name="sValues">The SLM_Product_Idn's seperated by a comma</param>
        /// <param name="iGroups">The computer groups (null for everything).</param>
        /// <param name="eType">complinat type.</param>
        /// <returns>a <see cref="DataTable"/> of license data</returns>
        public DataTable GetLicenseData95(string sValues, int[] iGroups, SLMCOMPLIANCETYPE eType)
        {
            // The v9.5 table has no Software Product column, so RemoveID plays no part on this
            // path.
            DataTable data = BuildLicenseTable95();
            // Without groups, one pass runs for GLOBALGROUP, which drops the computer-group
            // filters on installs, license counts and unused licenses and names the group
            // (Global).
            if (iGroups == null || iGroups.Length == 0)
            {
                iGroups = new int[1];
                iGroups[0] = (int)GLOBALGROUP;
            }
            for (int i = 0; i < iGroups.Length; i++)
            {
                // Each pass aggregates per product in subqueries. Borrowed comes from compliance
                // assignments whose ComputerGroup_Idn equals the pass's group id, including -1 in
                // the global pass. Installations come from usage results on computers resolved
                // into the group, the license count from quantities of licenses with this primary
                // product, and unused licenses from SLM_UnusedLicense. Only ids in sValues that
                // ToIdList accepts are queried.
                string sQuery = "SELECT DISTINCT p.Product_Idn, " +
                    (iGroups[i] == GLOBALGROUP ? "'(Global)' AS GroupName," : "grp.GroupName,") +
                    @" m.Name, p.Title, p.Version, (SELECT SUM(A.Assignments) FROM SLM_ComplianceAssignment A, SLM_LicenseProductREF B WHERE A.License_Idn = B.SLM_SoftwareLicense_Idn AND B.ProductOrder > 0 and A.Product_Idn = B.Product_Idn AND pur.Product_Idn = A.Product_Idn AND A.ComputerGroup_Idn = " + iGroups[i].ToString() + @") AS LicensesBorrowed, 
					(SELECT COUNT(pur.Computer_Idn) FROM SLM_ProductUsageResult pur with (nolock) WHERE pur.Product_Idn = p.Product_Idn " + (iGroups[i] == GLOBALGROUP ? "" : "AND pur.Computer_Idn IN (SELECT Computer_Idn from SLM_ComputerGroupResolution WHERE SLM_ComputerGroup_Idn = " + iGroups[i].ToString() + ")") +
                    @") AS InstalledQty,
					(SELECT SUM(Quantity) FROM SLM_SoftwareLicense sl WHERE sl.PriProdAssociation = p.Product_Idn " + (iGroups[i] == GLOBALGROUP ? "" : "AND sl.ComputerGroup_Idn = " + iGroups[i].ToString()) +
                    @" GROUP BY sl.PriProdAssociation) AS LicenseCount,
					(SELECT SUM(UnusedLicenses) FROM SLM_UnusedLicense ul, SLM_SoftwareLicense slu WHERE ul.License_Idn = slu.SLM_SoftwareLicense_Idn AND slu.PriProdAssociation = p.Product_Idn " + (iGroups[i] == GLOBALGROUP ? "": "AND ul.ComputerGroup_Idn = " + iGroups[i].ToString()) + @") AS UnusedLicenses
FROM " + (iGroups[i] == GLOBALGROUP ? "" : "SLM_ComputerGroup grp, ") + @" Product p 
LEFT OUTER JOIN SLM_ProductUsageResult pur ON pur.Product_Idn = p.Product_Idn 
LEFT OUTER JOIN SLM_Manufacturer m ON m.SLM_Manufacturer_Idn = p.Orig_Manufacturer_Idn 
WHERE p.DADefined = 1 AND p.Product_Idn IN (" + ToIdList(sValues) + ")" +
   (iGroups[i] == GLOBALGROUP ? "" : " AND grp.SLM_ComputerGroup_Idn = " + iGroups[i].ToString());
                DataTable dt = Get_TableValues(sQuery);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Rows from every group are appended to one table, and the global flag is
                    // passed as bNoLicense.
                    SetLicenseData95(ref data, ref dt, eType, iGroups[i] == GLOBALGROUP);
                }
            }
            // An empty result is returned as null rather than as an empty table.
            if (data.Rows.Count > 0)
                return data;
            return null;
        }

        /// <summary>
        /// Sets the license data95.
        /// </summary>
        /// <param name="dest">The dest.</param>
        /// <param name="source">The source.</param>
        /// <param name="eType">complinat type.</param>
        /// <param name="bNoLicense">if set to <c>true</c> then no licensing rows ( not just filtered for the zeroth group() .</param>
        public void SetLicenseData95(ref DataTable dest, ref DataTable source, SLMCOMPLIANCETYPE eType, bool bNoLicense)
        {
            // Adds one derived row per source row if it passes the compliance filter; dest must
            // already have the BuildLicenseTable95 columns.
            if (source != null && source.Rows.Count > 0)
            {
                // first see primary associations and add in quantities
                for (int i = 0; i < source.Rows.Count; i++)
                {
                    DataRow row = dest.NewRow();
                    row[PRODUCTID] = source.Rows[i]["Product_Idn"];
                    row[GROUP] = source.Rows[i]["GroupName"];
                    row[VENDOR] = source.Rows[i]["Name"];
                    row[PRODUCTNAME] = source.Rows[i]["Title"];
                    row[VERSION] = source.Rows[i][VERSION];
                    row[INSTALLATIONS] = source.Rows[i]["InstalledQty"];
                    row[TOTALLICENSES] = source.Rows[i]["LicenseCount"];
                    row[LICENSESAVAILABLE] = source.Rows[i]["UnusedLicenses"];
                    // DBNull sums from the subqueries count as 0.
                    int iBorrowed = 0;
                    if (!Convert.IsDBNull(source.Rows[i]["LicensesBorrowed"]))
                        iBorrowed = Convert.ToInt32(source.Rows[i]["LicensesBorrowed"].ToString());
                    row[LICENSESBORROWED] = iBorrowed;
					int iInstalled = 0;
					int iLic = 0;
					int iAvail = 0;
                    if (!Convert.IsDBNull(row[INSTALLATIONS]))
                        iInstalled = Convert.ToInt32(row[INSTALLATIONS].ToString());
                    else
                        row[INSTALLATIONS] = 0;
                    if (!Convert.IsDBNull(row[TOTALLICENSES]))
                        iLic = Convert.ToInt32(row[TOTALLICENSES].ToString());
                    else
                        row[TOTALLICENSES] = 0;
                    // Products with neither installations nor licenses are never added.
                    if (iInstalled > 0 || iLic > 0)
                    {
                        // iVar is the shortfall: a positive value means more installations than
                        // owned plus borrowed licenses, which marks the row No.
                        int iVar = iInstalled - iLic - iBorrowed;
                        if (!Convert.IsDBNull(row[LICENSESAVAILABLE]))
                            iAvail = Convert.ToInt32(row[LICENSESAVAILABLE].ToString());
                        else
                            row[LICENSESAVAILABLE] = 0;
						row[LICENSESUSED] = iLic - iAvail;  // licenses used = licenses assigned - licenses available
						row[LICENSESLOANED] = iLic - iAvail - iInstalled;
                        if (iVar > 0)
                            row[COMPLIANT] = "No";
                        else
                            row[COMPLIANT] = "Yes";
                        // Loaned is recomputed and clamped at zero, replacing the unclamped value
                        // set just above. For example, 10 licenses, 1 unused, 8 installed and 0
                        // borrowed give used 9, loaned 1, iVar -2 (Yes) and variance 10 + 0 - 8 -
                        // 1 = 1.
                        int iLoanedCount = iLic - (iAvail + iInstalled);
                        if (iLoanedCount < 0)
                            iLoanedCount = 0;
                        row[LICENSESLOANED] = iLoanedCount;
                        int iLeft = 0;
                        iLeft = iLic + iBorrowed - iInstalled - iLoanedCount;
                        row[VARIANCE] = iLeft;
                        // BOTH keeps every row, COMPLIANT only rows with iVar <= 0, and
                        // NONCOMPLIANT only rows with iVar > 0.
                        if ((eType == SLMCOMPLIANCETYPE.BOTH ||
                            (eType == SLMCOMPLIANCETYPE.COMPLIANT && iVar <= 0) ||
                            (eType == SLMCOMPLIANCETYPE.NONCOMPLIANT && iVar > 0)
                            ) &&
                            (iLic > 0 || iBorrowed > 0 || iInstalled > 0 || bNoLicense))
                            dest.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Same columns and order as BuildLicenseTable without Software Product.
        /// </summary>
        private DataTable BuildLicenseTable95()
        {
            DataTable data = new DataTable();
            data.Columns.Add(PRODUCTID, typeof(Int32));
            data.Columns.Add(GROUP, typeof(String));
            data.Columns.Add(VENDOR, typeof(String));
            data.Columns.Add(PRODUCTNAME, typeof(String));
            data.Columns.Add(VERSION, typeof(String));
            data.Columns.Add(COMPLIANT, typeof(String));
            data.Columns.Add(INSTALLATIONS, typeof(Int32));
            data.Columns.Add(TOTALLICENSES, typeof(Int32));
            data.Columns.Add(LICENSESBORROWED, typeof(Int32));
            data.Columns.Add(LICENSESUSED, typeof(Int32));
            data.Columns.Add(LICENSESLOANED, typeof(Int32));
            data.Columns.Add(LICENSESAVAILABLE, typeof(Int32));
            data.Columns.Add(VARIANCE, typeof(Int32));
            return data;
        }
        #endregion // Public Methods
    }
}
