using System;
using System.Data;
using System.Globalization;
using SolneNix.QuabeRex;


namespace DorteRen.Database
{
    /// <summary>
    /// Class for the LEMDPI database
    /// </summary>

    public partial class SingleDatabase : SolneNix.QuabeRex.QuabeRex
    {
        #region Preferred Servers
        /// <summary>
        /// Add a preferred server too the database
        /// </summary>
        /// <param name="sServerName">Server FQDN</param>
        /// <param name="sDescription">Description</param>
        /// <param name="sCredentials">User name and password</param>
        /// <returns>row id of the added or existing entry, -1 if unsuccessful</returns>
        public int AddPreferredServer(string sServerName, string sDescription, string sCredentials)
        {
            int iIdn = NOT_EXIST;

            string sQry = "SELECT PreferredServer_Idn FROM PreferredServer WHERE ServerName = ?";

            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sQry, new string[] { "ServerName" }, new string[] {sServerName}));

            }
            catch
            {
                if (IsOracle)
                    sQry = "INSERT INTO PreferredServer(PreferredServer_Idn, ServerName, Description, Credentials) VALUES(0, ?, ?, ?)";
                else
                    sQry = "INSERT INTO PreferredServer(ServerName, Description, Credentials) VALUES(?, ?, ?)";

                if (Execute_Param(sQry, new string[] {"ServerName", "Description", "Credentials"}, 
                    new object[] {sServerName, sDescription, sCredentials} ))
                {
                    sQry = "SELECT PreferredServer_Idn FROM PreferredServer WHERE ServerName = ?";

                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sQry, new string[] { "ServerName" }, new string[] {sServerName}));

                }
            }
            return iIdn;
        }

        /// <summary>
        /// Add a preferred server too the database
        /// </summary>
        /// <param name="sServerName">Server FQDN</param>
        /// <param name="sDescription">Description</param>
        /// <param name="sCredentials">User name and password</param>
        /// <param name="iOptions">allow http or require https</param>
        /// <param name="sUri">uri of page to test</param>
        /// <param name="sSavedBy">Saved by</param>
        /// <param name="dtLastSaved">date/time last saved</param>
        /// <param name="sGuid">Guid of the entry</param>
        /// <param name="sSourceCore">Source core name where entry originated</param>
        /// <param name="sNotes">notes about the entry</param>
        /// <param name="iRevision">entry revision number</param>
        /// <param name="iSync">whether or not to sync this instance</param>
        /// <returns>row id of the added or existing entry, -1 if unsuccessful</returns>
        public int AddPreferredServer(string sServerName, string sDescription, string sCredentials, int iOptions, string sUri, string sSavedBy,
            DateTime dtLastSaved, string sGuid, string sSourceCore, string sNotes, int iRevision, int iSync, int iUser)
        {
            int iIdn = AddPreferredServer(sServerName, sDescription, sCredentials, iOptions, sUri);
            if (iIdn > NOT_EXIST)
            {
                UpdateSyncInfo("PreferredServer", iIdn, sSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes, iRevision, iSync);

                Execute_Statement("UPDATE PreferredServer SET ConsoleUser_Idn = " + iUser.ToString() + " WHERE PreferredServer_Idn = " + iIdn.ToString());
            }

            return iIdn;
        }

        /// <summary>
        /// Add a preferred server too the database for testing comm with core
        /// </summary>
        /// <param name="sServerName">Server FQDN</param>
        /// <param name="sDescription">Description</param>
        /// <param name="sCredentials">User name and password</param>
        /// <param name="iOptions">allow http or require https</param>
        /// <param name="sUri">uri of page to test</param>
        /// <returns>row id of the added or existing entry, -1 if unsuccessful</returns>
        public int AddPreferredServer(string sServerName, string sDescription, string sCredentials, int iOptions, string sUri)
        {
            int iIdn = NOT_EXIST;

            if ((int)Version < 14) return iIdn;

            string sQry = "SELECT PreferredServer_Idn FROM PreferredServer WHERE ServerName = ?";

            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sQry, new string[] { "ServerName" }, new string[] { sServerName }));

            }
            catch
            {
                if (IsOracle)
                    sQry = "INSERT INTO PreferredServer(PreferredServer_Idn, ServerName, Description, Credentials, TestingOptions, HttpTestUri) VALUES(0, ?, ?, ?, " +
                        iOptions.ToString() + ", ?)";
                else
                        sQry = "INSERT INTO PreferredServer(ServerName, Description, Credentials, TestingOptions, HttpTestUri) VALUES(?, ?, ?, " +
                        iOptions.ToString() + ", ?)";

                if (Execute_Param(sQry, new string[] { "ServerName", "Description", "Credentials", "HttpTestUri" },
                    new object[] { sServerName, sDescription, sCredentials, sUri }))
                {
                    sQry = "SELECT PreferredServer_Idn FROM PreferredServer WHERE ServerName = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sQry, new string[] { "ServerName" }, new string[] { sServerName }));

                }
            }
            return iIdn;
        }

        /// <summary>
        /// add a IP limit to the preferred server instance
        /// </summary>
        /// <param name="iServerIdn">idn of the PreferredServer instance</param>
        /// <param name="sStartIP">starging ip address</param>
        /// <param name="sEndIP">ending ip address or empty string for no specific ip limit</param>
        /// <returns>true if successful</returns>
        public bool AddPreferredServerIPLimit(int iServerIdn, string sStartIP, string sEndIP)
        {
            int iIdn = NOT_EXIST;

            string sQry = "SELECT PreferredServerIPLimit_Idn FROM PreferredServerIPLimit WHERE PreferredServer_Idn = " + iServerIdn.ToString() + " AND StartingIPAddress = ? AND EndingIPAddress = ?";

            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sQry, new string[] { "StartingIPAddress", "EndingIPAddress" },
                    new string[] { sStartIP, sEndIP }));
                return true;

            }
            catch
            {
                if (IsOracle)
                    sQry = "INSERT INTO PreferredServerIPLimit(PreferredServerIPLimit_Idn, PreferredServer_Idn, StartingIPAddress, EndingIPAddress) VALUES(0, " +
                        iServerIdn.ToString() + ", ?, ?)";
                else
                        sQry = "INSERT INTO PreferredServerIPLimit(PreferredServer_Idn, StartingIPAddress, EndingIPAddress) VALUES(" +
                        iServerIdn.ToString() + ", ?, ?)";

               return Execute_Param(sQry, new string[] { "StartingIPAddress", "EndingIPAddress" },
                   new object[] { sStartIP, sEndIP });

            }
        }
        #endregion

        #region KeyValue stuff
        /// <summary>
        /// Add a Key Value entry
        /// </summary>
        /// <param name="iKeyValue">Owner key IDN</param>
        /// <param name="sValue">Key value</param>
        /// <returns>true if successful</returns>
        public bool AddKeyValueStringArray(int iKeyValue, string sValue)
        {
            int iIDN = NOT_EXIST;
            string sQry = "SELECT KeyValue_Idn FROM KeyValueStringArray WHERE KeyValue_Idn = " + iKeyValue.ToString() +
                    " AND StringValue = ?";
            try
            {
                iIDN = Convert.ToInt32(Get_Single_Value_Param(sQry, new string[] { "StringValue" }, new string[] { sValue }));
                return true;
            }
            catch
            {
                sQry = "INSERT INTO KeyValueStringArray(KeyValue_Idn, StringValue) VALUES(" + iKeyValue.ToString() + ",?)";
                return Execute_Param(sQry, "StringValue", sValue);
            }
        }
        #endregion

        #region Product Stuff
        /// <summary>
        /// Insert or if exists update a Product
        /// </summary>
        /// <param name="bOverwrite">Overwrite product</param>
        /// <param name="sTitle">Title</param>
        /// <param name="iGroup">Group ID</param>
        /// <param name="sVersion">Version</param>
        /// <param name="sPublisher">Publisher</param>
        /// <param name="iAction">Action</param>
        /// <param name="iFileMatching">File Matching boolean</param>
        /// <returns>idn of the product or -1 if an error occurs</returns>
        public int AddProduct(
            bool bOverwrite,
            string sTitle,
            int iGroup,
            string sVersion,
            string sPublisher,
            int iAction,
            int iFileMatching
            )
        {
            int iIdn = NOT_EXIST;
            string sSQL = "SELECT Product_Idn FROM Product WHERE Title = ?";
            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sSQL, "Title", sTitle));
                if (bOverwrite)
                {
                    if ((int)Version >= 7)
                        sSQL = "UPDATE Product SET Version = ?, Publisher = ?, Action = " + iAction.ToString() + ", " +
                            "FileMatching = " + iFileMatching.ToString() +
                            " WHERE Product_Idn = " + iIdn.ToString();

                    else
                        sSQL = "UPDATE Product SET Version = ?, Publisher = ?, Action = " + iAction.ToString() + ", " +
                            "FileMatching = " + iFileMatching.ToString() + " , ProductGroup_Idn = " + iGroup.ToString() +
                            " WHERE Product_Idn = " + iIdn.ToString();
                    Execute_Param(sSQL, new string[] { "Version", "Publisher" }, new string[] { sVersion, sPublisher });
                }
            }
            catch
            {
                if (IsOracle)
                {
                    if ((int)Version >= 7)
                        sSQL = "INSERT INTO Product(Product_Idn, Title, Version, Publisher, Action, FileMatching) " +
                            "VALUES(0,  ?, ?, ?, " + iAction.ToString() + ", " + iFileMatching.ToString() + ")";

                    else
                        sSQL = "INSERT INTO Product(Product_Idn, ProductGroup_Idn, Title, Version, Publisher, Action, FileMatching) " +
                            "VALUES(0, " + iGroup.ToString() + ",  ?, ?, ?, " + iAction.ToString() + ", " + iFileMatching.ToString() + ")";

                }
                else
                {
                    if ((int)Version >= 7)
                        sSQL = "INSERT INTO Product(Title, Version, Publisher, Action, FileMatching) VALUES( ?, ?, ?, " +
                            iAction.ToString() + ", " + iFileMatching.ToString() + ")";

                    else
                        sSQL = "INSERT INTO Product(ProductGroup_Idn, Title, Version, Publisher, Action, FileMatching) VALUES(" +
                            iGroup.ToString() + ",  ?, ?, ?, " + iAction.ToString() + ", " + iFileMatching.ToString() + ")";

                }

                if (Execute_Param(sSQL, new string[] { "Title", "Version", "Publisher" }, new string[] { sTitle, sVersion, sPublisher }))
                {
                    sSQL = "SELECT Product_Idn FROM Product WHERE Title = ?";
                    try
                    {
                        iIdn = Convert.ToInt32(Get_Single_Value_Param(sSQL, "Title", sTitle));
                    }
                    catch
                    {
                    }
                }
            }
            return iIdn;
        }

        /// <summary>
        /// Insert or if exists update a Product
        /// </summary>
        /// <param name="iProduct">Product ID</param>
        /// <param name="iPosition">Position in downgrade list</param>
        /// <returns>the ProductDowngrade_Idn or -1 if an error occurs</returns>
        public int AddProductDowngrade(int iProduct, int iPosition)
        {
            int iIdn = NOT_EXIST;
            string sSQL = "SELECT ProductDowngrade_Idn FROM ProductDowngrade WHERE Product_Idn = " + iProduct.ToString() +
                    " AND Position = " + iPosition.ToString();
            try
            {
                iIdn = Convert.ToInt32(Get_SingleValue(sSQL));
            }
            catch
            {
                sSQL = "SELECT MAX(ProductDowngrade_Idn) FROM ProductDowngrade";
                iIdn = 0;
                try
                {
                    iIdn = Convert.ToInt32(Get_SingleValue(sSQL));
                }
                catch
                {
                }
                iIdn++;
                sSQL = "INSERT INTO ProductDowngrade(Product_Idn, ProductDowngrade_Idn, Position) VALUES(" + iProduct.ToString() + "," + iIdn.ToString() +
                "," + iPosition.ToString() + ")";
                if (!Execute_Statement(sSQL))
                {
                    return NOT_EXIST;
                }
            }
            return iIdn;
        }

		/// <summary>
		/// Insert Product with verify into ProductComputer if it does not already exist
		/// </summary>
		/// <param name="sDeviceId">SW Device ID of the computer</param>
		/// <param name="iProduct">Product IDN</param>
        /// <param name="iVerify">Verify</param>
		/// <returns>true if successful, false if not</returns>
        public bool AddProductComputer(string sDeviceId, int iProduct, int iVerify)
        {
            int iDVC = GetComputerIdnByDeviceId2(sDeviceId);

            if (iDVC == NOT_EXIST) return false;

            string sSQL = "SELECT ProductComputer_Idn FROM ProductComputer WHERE Product_Idn = " + iProduct.ToString() +
                " AND Computer_Idn = " + iDVC.ToString();

            string sAns = Get_SingleValue(sSQL);
            if (sAns == null || sAns.Length == 0)
            {
                sSQL = "INSERT INTO ProductComputer(Computer_Idn, Product_Idn, Verify) VALUES(" + iDVC.ToString() + "," + iProduct.ToString() +
                    ", " + iVerify.ToString() + ")";
                return Execute_Statement(sSQL);
            }
            else return true;
        }

        /// <summary>
        /// Insert Product if it does not already exist
        /// </summary>
        /// <param name="sDeviceId">SW Device ID of the computer</param>
        /// <param name="iProduct">Product IDN</param>
        /// <returns></returns>
        public bool AddProductComputer(string sDeviceId, int iProduct)
        {
            /// make sure the computer is in the table
            int iDVC = GetComputerIdnByDeviceId2(sDeviceId);

            if (iDVC == NOT_EXIST) return false;

            string sSQL = "SELECT ProductComputer_Idn FROM ProductComputer WHERE Product_Idn = " + iProduct.ToString() +
                " AND Computer_Idn = " + iDVC.ToString();

            string sAns = Get_SingleValue(sSQL);
            if (sAns == null || sAns.Length == 0)
            {
                sSQL = "INSERT INTO ProductComputer(Computer_Idn, Product_Idn) VALUES(" + iDVC.ToString() + "," + iProduct.ToString() + ")";
                return Execute_Statement(sSQL);
            }
            else return true;
        }

        /// <summary>
        /// Add a Product hash value if it does not exist
        /// </summary>
        /// <param name="sHash">Hash Code</param>
        /// <param name="iProduct">Product IDN</param>
        /// <returns></returns>
        public bool AddProductHash(string sHash, int iProduct)
        {
            string sSQL = "SELECT ProductHash_Idn FROM ProductHash WHERE ProductHash = ?";
            string sAns = Get_Single_Value_Param(sSQL, "ProductHash", sHash);
            if (sAns == null || sAns.Length == 0)
            {
                sSQL = "INSERT INTO ProductHash(ProductHash, Product_Idn) VALUES(?," + iProduct.ToString() + ")";
                return Execute_Param(sSQL, "ProductHash", sHash);
            }
            else return true;
        }
        #endregion

        #region Product Query
        /// <summary>
        /// Insert to the product Query table
        /// </summary>
        /// <param name="iProduct">Product IDN</param>
        /// <param name="iQuery">Query IDN</param>
        /// <returns>true or false</returns>
        public bool AddProductQuery(int iProduct, int iQuery)
        {
            string sSQL = "UPDATE Product SET QueryIdn = " + iQuery.ToString() + " WHERE Product_Idn = " + iProduct.ToString();
            return Execute_Statement(sSQL);
        }
        #endregion

        #region Product file stuff
        /// <summary>
        /// Add File entry to the Product File Table
        /// </summary>
        /// <param name="iProduct">Product idn of the non-file matching instance</param>
        /// <param name="iFile">File idn of the File owner</param>
        /// <param name="iInclude"></param>
        /// <param name="iIsMain"></param>
        /// <returns></returns>
        public bool AddProductFile(int iProduct, int iFile, int iInclude, int iIsMain)
        {
            string sSQL = "SELECT ProductFile_Idn FROM ProductFile WHERE Product_Idn = " + iProduct.ToString() +
                " AND FileInfo_Idn = " + iFile.ToString();

            try
            {
                int iRet = Convert.ToInt32(Get_SingleValue(sSQL));
            }
            catch
            {
                if (IsOracle)
                    sSQL = "INSERT INTO ProductFile(ProductFile_Idn, Product_Idn, FileInfo_Idn, Include, IsMainExe) VALUES(0, " + iProduct.ToString() +
                        "," + iFile.ToString() + "," + iInclude.ToString() + ", " + iIsMain.ToString() + ")";


                else
                    sSQL = "INSERT INTO ProductFile(Product_Idn, FileInfo_Idn, Include, IsMainExe) VALUES(" + iProduct.ToString() + "," + iFile.ToString() +
                        "," + iInclude.ToString() + ", " + iIsMain.ToString() + ")";


                return Execute_Statement(sSQL);
            }
            return true;
        }


        /// <summary>
        /// Add File entry to the Product File Table
        /// </summary>
        /// <param name="iProduct">Product idn of the non-file matching instance</param>
        /// <param name="iFile">File idn of the File owner</param>
        /// <param name="iInclude"></param>
        /// <returns></returns>
        public bool AddProductFile(int iProduct, int iFile, int iInclude)
        {
            string sSQL = "SELECT ProductFile_Idn FROM ProductFile WHERE Product_Idn = " +
                iProduct.ToString() + " AND FileInfo_Idn = " + iFile.ToString();

            try
            {
                int iRet = Convert.ToInt32(Get_SingleValue(sSQL));
            }
            catch
            {
                if (IsOracle)
                    sSQL = "INSERT INTO ProductFile(ProductFile_Idn, Product_Idn, FileInfo_Idn, Include) VALUES(0, " +
                        iProduct.ToString() + "," + iFile.ToString() + "," + iInclude.ToString() + ")";

                else
                    sSQL = "INSERT INTO ProductFile(Product_Idn, FileInfo_Idn, Include) VALUES(" + iProduct.ToString() + "," +
                        iFile.ToString() + "," + iInclude.ToString() + ")";

                return Execute_Statement(sSQL);
            }
            return true;
        }
        #endregion

        #region License Stuff
        /// <summary>
        /// Add License link
        /// </summary>
        /// <param name="iProduct">Group product idn</param>
        /// <param name="iLicense">license idn</param>
        /// <returns></returns>
        public bool AddProductLicenseRef(int iProduct, int iLicense)
        {
            string sSQL;
            sSQL = "INSERT INTO SLM_LicenseProductREF(SLM_SoftwareLicense_Idn, Product_Idn) VALUES (" +
                iLicense.ToString() + ", " + iProduct.ToString() + ")";
            return Execute_Statement(sSQL);
        }

        /// <summary>
        /// Clear all license refs
        /// </summary>
        /// <param name="iLicense">license id</param>
        /// <returns></returns>
        public bool ClearProductLicenseRefByLicense(int iLicense)
        {
            string sSQL;
            sSQL = "DELETE FROM SLM_LicenseProductRef WHERE SLM_SoftwareLicense_Idn = " + iLicense.ToString();
            return Execute_Statement(sSQL);
        }

        /// <summary>
        /// Verify existence of Product/License ref
        /// </summary>
        /// <param name="iProduct">Product (group) idn</param>
        /// <param name="iLicense">License idn</param>
        /// <returns>whether reference exists</returns>
        public bool GetProductLicenseRef(int iProduct, int iLicense)
        {
            string sSQL;
            sSQL = "SELECT SLM_LicenseProductREF_Idn FROM SLM_LicenseProductREF WHERE SLM_SoftwareLicense_Idn = " + iLicense.ToString();
            sSQL += " AND Product_Idn = " + iProduct.ToString();
            string sAns = Get_SingleValue(sSQL);
            if (sAns != null && sAns.Length > 0) return true;
            else return false;
        }

        /// <summary>
        /// Add License link
        /// </summary>
        /// <param name="iProduct">Group product idn</param>
        /// <param name="iLicense">license idn</param>
        /// <param name="iPos">position in list</param>
        /// <returns></returns>
        public bool AddProductLicenseRef(int iProduct, int iLicense, int iPos)
        {
            if (GetProductLicenseRef(iProduct, iLicense)) return true;

            string sSQL;
            sSQL = "INSERT INTO SLM_LicenseProductREF(SLM_SoftwareLicense_Idn, Product_Idn, ProductOrder) VALUES (" +
                iLicense.ToString() + ", " + iProduct.ToString() + ", " + iPos.ToString() + ")";
            return Execute_Statement(sSQL);
        }

        /// <summary>
        /// Get the existing license upgrade
        /// </summary>
        /// <param name="iParent">Child license idn</param>
        /// <param name="iChild">Parent license idn</param>
        /// <returns></returns>
        public int GetLicenseUpgrade(int iParent, int iChild)
        {
            int iRet = NOT_EXIST;
            string sSQL;
            sSQL = "SELECT SLM_LicenseUpgradeREF_Idn FROM SLM_LicenseUpgradeREF WHERE OriginalLicense_Idn = " +
                iParent.ToString() + " AND UpgradeLicense_Idn = " + iChild.ToString();
            try
            {
                iRet = Convert.ToInt32(Get_SingleValue(sSQL).ToString());
            }
            catch
            {
            }
            return iRet;
        }

        /// <summary>
        /// Set SLM Purchased Quantity to prevent errors on console
        /// </summary>
        /// <param name="iLic"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public bool SetSLMPurchasedQuantity(int iLic, int iCount)
        {
            string sSQL = "UPDATE SLM_SoftwareLicense SET PurchaseQuantity = " + iCount.ToString() + " WHERE SLM_SoftwareLicense_Idn = " + iLic.ToString();
            return Execute_Statement(sSQL);
        }

        /// <summary>
        /// Add license upgrade
        /// </summary>
        /// <param name="iParent">Child license idn</param>
        /// <param name="iChild">Parent license idn</param>
        /// <param name="iCount">Quantity</param>
        /// <returns></returns>
        public bool AddLicenseUpgrade(int iParent, int iChild, int iCount)
        {
            bool bRet = true;
            int iLicUpgrade = GetLicenseUpgrade(iParent, iChild);
            if(iLicUpgrade != NOT_EXIST)
            {
                m_LastError = Properties.Resources.License_Upgrade_already_exists + " " + m_LastError;
                bRet = false;
            }
            else
            {
                string sSQL = "INSERT INTO SLM_LicenseUpgradeREF(OriginalLicense_Idn, UpgradeLicense_Idn, QuantityUsed) VALUES (" +
                    iParent.ToString() + ", " + iChild.ToString() + ", " + iCount.ToString() + ")";
                bRet = Execute_Statement(sSQL);
                if (bRet)
                    bRet = DecrementLicenseUpgrade(iParent, iCount);
            }

            return bRet;
        }

        /// <summary>
        /// Reduce license quantity
        /// </summary>
        /// <param name="iLicense">license owner idn</param>
        /// <param name="iCount">how much to reduce by</param>
        /// <returns></returns>
        public bool DecrementLicenseUpgrade(int iLicense, int iCount)
        {
            int iQty = 0;
            string sSQL = "SELECT Quantity FROM SLM_SoftwareLicense WHERE SLM_SoftwareLicense_Idn = " + iLicense.ToString();
            try
            {
                iQty = Convert.ToInt32(Get_SingleValue(sSQL));
                int iDec = iQty - iCount;
                if (iDec < 0) iDec = 0;
                sSQL = "UPDATE SLM_SoftwareLicense SET Quantity = " + iDec.ToString() + " WHERE SLM_SoftwareLicense_Idn = " + iLicense.ToString();
                return Execute_Statement(sSQL);

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Insert License into the Product License Table
        /// </summary>
        /// <param name="bOverWrite"></param>
        /// <param name="iProduct">Group Product idn</param>
        /// <param name="sLicense">license string</param>
        /// <param name="iType">license type</param>
        /// <param name="iQuantity">quantity</param>
        /// <param name="sSerial">license serial number</param>
        /// <param name="sPurchaseDate">date in the form of yyyy-MM-DD HH:mm:ss</param>
        /// <param name="sPrice">total price</param>
        /// <param name="sOrder">order number</param>
        /// <param name="sReseller">reseller name</param>
        /// <param name="sOwner">Software Owner</param>
        /// <param name="sLocation">Software Location</param>
        /// <param name="sNote">License Notes</param>
        /// <returns>true of false</returns>
        public bool AddProductLicense(bool bOverWrite, int iProduct, string sLicense, int iType, int iQuantity, string sSerial,
            string sPurchaseDate, string sPrice, string sOrder, string sReseller, string sOwner, string sLocation, string sNote)
        {
            int iIdn = NOT_EXIST;
            string sField = "Product_Idn";
            if ((int)Version >= 7)
                sField = "CustomGroupProduct_Idn";

            string sSQL = "SELECT ProductLicense_Idn FROM ProductLicense WHERE LicenseNumber = ? AND " + sField + " = " + iProduct.ToString();
            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sSQL, "LicenseNumber", sLicense));
                if (bOverWrite)
                {
                    sSQL = "UPDATE ProductLicense SET ProductLicenseType = " + iType.ToString() +
                        ", Quantity = " + iQuantity.ToString() + ", SerialNumber = ?, PurchaseDate = ?, " +
                        "UnitPrice = ? , OrderNumber = ?, Reseller = ? , Owner = ?, Location = ?, Note = ? " +
                        " WHERE ProductLicense_Idn = " + iIdn.ToString();

                    return Execute_Param(sSQL, new string[] { "SerialNumber", "PurchaseDate", "UnitPrice", "OrderNumber", "Reseller", "Owner", "Location", "Note" },
                        new string[] { sSerial, sPurchaseDate, sPrice, sOrder, sReseller, sOwner, sLocation, sNote });
                }
            }
            catch
            {
                if (IsOracle)
                {
                    sSQL = "INSERT INTO ProductLicense(ProductLicense_Idn, " + sField + ", LicenseNumber, ProductLicenseType, Quantity, SerialNumber, PurchaseDate, " +
                        "UnitPrice, OrderNumber, Reseller, Owner, Location, Note) " +
                        "VALUES(0, " + iProduct.ToString() + ", ?, " + iType.ToString() + ", " + iQuantity.ToString() + ", ?, " +
                        "TO_DATE(?,'yyyy-MM-DD HH24:MI:SS') , ?, ?, ?, ?, ?, ?)";

                    return Execute_Param(sSQL, new string[] { "LicenseNumber", "SerialNumber", "PurchaseDate", "UnitPrice", "OrderNumber", "Reseller", "Owner", "Location", "Note" },
                        new string[] { sLicense, sSerial, sPurchaseDate, sPrice, sOrder, sReseller, sOwner, sLocation, sNote });

                }
                else
                {
                    sSQL = "INSERT INTO ProductLicense(" + sField + ", LicenseNumber, ProductLicenseType, Quantity, SerialNumber, PurchaseDate, " +
                        "UnitPrice, OrderNumber, Reseller, Owner, Location, Note) " +
                        "VALUES(" + iProduct.ToString() + ", ?, " + iType.ToString() + ", " + iQuantity.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?)";

                    return Execute_Param(sSQL, new string[] { "LicenseNumber", "SerialNumber", "PurchaseDate", "UnitPrice", "OrderNumber", "Reseller", "Owner", "Location", "Note" },
                        new string[] { sLicense, sSerial, sPurchaseDate, sPrice, sOrder, sReseller, sOwner, sLocation, sNote });

                }
            }
            return true;
        }

        /// <summary>
        /// Insert License into the Product License Table
        /// </summary>
        /// <param name="bOverWrite"></param>
        /// <param name="iProduct">Group Product idn</param>
        /// <param name="sLicense">license string</param>
        /// <param name="iType">license type</param>
        /// <param name="iQuantity">quantity</param>
        /// <param name="sSerial">license serial number</param>
        /// <param name="dtPurchaseDate">date in the form of yyyy-MM-DD HH:mm:ss</param>
        /// <param name="sPrice">total price</param>
        /// <param name="sOrder">order number</param>
        /// <param name="sReseller">reseller name</param>
        /// <param name="sOwner">Software Owner</param>
        /// <param name="sLocation">Software Location</param>
        /// <param name="sNote">License Notes</param>
        /// <returns>true of false</returns>
        public bool AddProductLicense(bool bOverWrite, int iProduct, string sLicense, int iType, int iQuantity, string sSerial,
            DateTime dtPurchaseDate, string sPrice, string sOrder, string sReseller, string sOwner, string sLocation, string sNote)
        {
            int iIdn = NOT_EXIST;
            string sField = "Product_Idn";
            if ((int)Version >= 7)
                sField = "CustomGroupProduct_Idn";

            string sSQL = "SELECT ProductLicense_Idn FROM ProductLicense WHERE LicenseNumber = ? AND " + sField + " = " + iProduct.ToString();
            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sSQL, "LicenseNumber", sLicense));
                if (bOverWrite)
                {
                    sSQL = "UPDATE ProductLicense SET ProductLicenseType = " + iType.ToString() +
                        ", Quantity = " + iQuantity.ToString() + ", SerialNumber = ?, PurchaseDate = ?, " +
                        "UnitPrice = ? , OrderNumber = ?, Reseller = ? , Owner = ?, Location = ?, Note = ? " +
                        " WHERE ProductLicense_Idn = " + iIdn.ToString();

                    return Execute_Param(sSQL, new string[] { "SerialNumber", "PurchaseDate", "UnitPrice", "OrderNumber", "Reseller", "Owner", "Location", "Note" },
                        new object[] { sSerial, dtPurchaseDate, sPrice, sOrder, sReseller, sOwner, sLocation, sNote });
                }
            }
            catch
            {
                if (IsOracle)
                {
                    sSQL = "INSERT INTO ProductLicense(ProductLicense_Idn, " + sField + ", LicenseNumber, ProductLicenseType, Quantity, SerialNumber, PurchaseDate, " +
                        "UnitPrice, OrderNumber, Reseller, Owner, Location, Note) " +
                        "VALUES(0, " + iProduct.ToString() + ", ?, " + iType.ToString() + ", " + iQuantity.ToString() + ", ?, " +
                        "TO_DATE('" + dtPurchaseDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "','yyyy-MM-DD HH24:MI:SS') , ?, ?, ?, ?, ?, ?)";

                    return Execute_Param(sSQL, new string[] { "LicenseNumber", "SerialNumber", "UnitPrice", "OrderNumber", "Reseller", "Owner", "Location", "Note" },
                        new string[] { sLicense, sSerial, sPrice, sOrder, sReseller, sOwner, sLocation, sNote });

                }
                else
                {
                    sSQL = "INSERT INTO ProductLicense(" + sField + ", LicenseNumber, ProductLicenseType, Quantity, SerialNumber, PurchaseDate, " +
                        "UnitPrice, OrderNumber, Reseller, Owner, Location, Note) " +
                        "VALUES(" + iProduct.ToString() + ", ?, " + iType.ToString() + ", " + iQuantity.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?)";

                    return Execute_Param(sSQL, new string[] { "LicenseNumber", "SerialNumber", "PurchaseDate", "UnitPrice", "OrderNumber", "Reseller", "Owner", "Location", "Note" },
                        new object[] { sLicense, sSerial, dtPurchaseDate, sPrice, sOrder, sReseller, sOwner, sLocation, sNote });

                }
            }
            return true;
        }
        #endregion

        #region GroupScope Stuff
        /// <summary>
        /// Add scope definition to the Product GroupScope Table
        /// </summary>
        /// <param name="iCustomGroup"></param>
        /// <param name="iScope"></param>
        /// <returns>true of false</returns>
        public bool AddProductGroupScope(int iCustomGroup, int iScope)
        {
            string sSQL = "SELECT ProductGroupScope_Idn FROM ProductGroupScope WHERE CustomGroup_Idn = " + iCustomGroup.ToString() +
                " AND Scope_Idn = " + iScope.ToString();

            try
            {
                int iRet = Convert.ToInt32(Get_SingleValue(sSQL));
            }
            catch
            {
                if (IsOracle)
                    sSQL = "INSERT INTO ProductGroupScope(ProductGroupScope_Idn, CustomGroup_Idn, Scope_Idn) VALUES(0, " +
                        iCustomGroup.ToString() + "," + iScope.ToString() + ")";

                else
                    sSQL = "INSERT INTO ProductGroupScope(CustomGroup_Idn, Scope_Idn) VALUES(" +
                        iCustomGroup.ToString() + "," + iScope.ToString() + ")";

                return Execute_Statement(sSQL);

            }
            return true;
        }
        #endregion

        #region Query stuff
        /// <summary>
        /// Get queries in the console query table
        /// </summary>
        /// <param name="iType"></param>
        /// <returns></returns>
        public Query2[] GetQueries(int iType)
        {
            string sSql = "SELECT A.Query_Idn, A.ConsoleUser_Idn, A.QueryType, A.Name, B.UserName FROM Query A, ConsoleUser B " +
                "WHERE A.ConsoleUser_Idn = B.ConsoleUser_Idn AND QueryType = " + iType.ToString();

            DataTable dt = Get_TableValues(sSql);

            if (dt == null || dt.Rows.Count == 0) return null;

            Query2[] aResults = new Query2[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                aResults[i] = new Query2(dt.Rows[i]);

            return aResults;
        }

        /// <summary>
        /// Get a specific query from the console query table
        /// </summary>
        /// <param name="iID">Idn of the query</param>
        /// <returns>null if there is no value</returns>
        public Query2 GetQuery(int iID)
        {
            string sSql = "SELECT A.Query_Idn, A.ConsoleUser_Idn, A.QueryType, A.Name, B.UserName FROM Query A, ConsoleUser B " +
                "WHERE A.ConsoleUser_Idn = B.ConsoleUser_Idn AND Query_Idn = " + iID.ToString();

            DataTable dt = Get_TableValues(sSql);

            if (dt == null || dt.Rows.Count == 0) return null;

            return new Query2(dt.Rows[0]);
        }

        /// <summary>
        /// Get a specific query from the console query table
        /// </summary>
        /// <param name="sName">name of the query</param>
        /// <returns>null if there is no value</returns>
        public Query2 GetQuery(string sName)
        {
            string sSql = "SELECT A.Query_Idn, A.ConsoleUser_Idn, A.QueryType, A.Name, B.UserName FROM Query A, ConsoleUser B " +
                "WHERE A.ConsoleUser_Idn = B.ConsoleUser_Idn AND A.Name = ?";

            DataTable dt = Get_TableValues_Param(sSql, "Name", sName);

            if (dt == null || dt.Rows.Count == 0) return null;

            return new Query2(dt.Rows[0]);
        }

        /// <summary>
        /// Get a specific query of a console user from the console query table
        /// </summary>
        /// <param name="iUserIdn">console owner idn</param>
        /// <param name="sName">name of the query</param>
        /// <returns>null if there is no value</returns>
        public Query2 GetQuery(int iUserIdn, string sName)
        {
            string sSql = "SELECT A.Query_Idn, A.ConsoleUser_Idn, A.QueryType, A.Name, B.UserName FROM Query A, ConsoleUser B " +
                "WHERE A.ConsoleUser_Idn = B.ConsoleUser_Idn AND A.Name = ? AND A.ConsoleUser_Idn = " + iUserIdn.ToString();

            DataTable dt = Get_TableValues_Param(sSql, "Name", sName);

            if (dt == null || dt.Rows.Count == 0) return null;

            return new Query2(dt.Rows[0]);
        }

        /// <summary>
        /// Get the Query SQL property from a specific Console Query
        /// </summary>
        /// <param name="iUserIdn">console owner idn</param>
        /// <param name="sName">name of the query</param>
        /// <returns>the sql string</returns>
        public string GetQuerySQL(int iUserIdn, string sName)
        {
            string sSql = "SELECT QuerySQL FROM Query WHERE ConsoleUser_Idn = " + iUserIdn.ToString() + " AND Name = ?";
            return Get_Single_Value_Param(sSql, "Name", sName);
        }

        /// <summary>
        /// Get the filter for the specific query
        /// </summary>
        /// <param name="iIdn"></param>
        /// <returns></returns>
        public QueryFields2[] GetQueryFields(int iIdn)
        {
            string sSql = "SELECT * FROM QueryFields WHERE Query_Idn = " + iIdn.ToString();

            DataTable dt = Get_TableValues(sSql);

            if (dt == null || dt.Rows.Count == 0) return null;
            QueryFields2[] aResults = new QueryFields2[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                aResults[i] = new QueryFields2(dt.Rows[i]);

            return aResults;
        }

        /// <summary>
        /// Get the filter for the specific query
        /// </summary>
        /// <param name="iID"></param>
        /// <returns></returns>
        public string GetQueryFilter(int iID)
        {
            string sSql = "SELECT Filter FROM Query WHERE Query_Idn = " + iID.ToString();
            return Get_SingleValue(sSql);
        }

        public string[] GetQuerySort(int iID)
		{
			string sGetSort = "SELECT BNFSort FROM QuerySort WHERE Query_Idn = " + iID.ToString();
			return Get_MultipleValues(sGetSort);
		}
		#endregion

		#region Scopes
        /// <summary>
        /// Get Scopes
        /// </summary>
        /// <param name="iType">type of scope, NOT_EXIST gets all</param>
        /// <returns></returns>
        public Scope[] GetScopes(int iType)
        {
            string sSql = "SELECT Scope_Idn, Name, ScopeType, BNF FROM Scope";
            if (iType > NOT_EXIST)
                sSql += " WHERE ScopeType = " + iType.ToString();

            DataTable dt = Get_TableValues(sSql);

            if (dt == null || dt.Rows.Count == 0) return null;

            Scope[] aScope = new Scope[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                aScope[i] = new Scope(dt.Rows[i]);

            return aScope;
        }

        /// <summary>
        /// Get scopes for the logged on user
        /// </summary>
        /// <param name="sName">UserName</param>
        /// <param name="bScopeAll">flag set if the user's assigned scope is "Default All Machines Scope"</param>
        /// <returns>comma delimited string lf scope idn values</returns>
        public string GetScopesForUser(string sName, ref bool bScopeAll)
        {
            bScopeAll = false;
            string sRet = "";
            try
            {
                string sGetScope = "SELECT Scope_Idn FROM Scope WHERE Name = ?";

                int iDefault = Convert.ToInt32(Get_Single_Value_Param(sGetScope, "Name", "Default All Machines Scope"));

                if ((int)Version >= 7)
                {
                    sGetScope = "SELECT Scope_Idn FROM ConsoleUserScope WHERE ConsoleUser_Idn = (SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?)";
                    DataTable dt = null;
                    if ((int)Version >= 15)
                    {
                        sGetScope += " OR ConsoleUser_Idn IN (SELECT Group_Idn FROM ConsoleUserGroup WHERE User_Idn = (SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?))";

                        dt = Get_TableValues_Param(sGetScope, new string[] { "UserName", "UserName" },  new string[] { sName, sName } );
                    }
                    else
                         dt = Get_TableValues_Param(sGetScope, "UserName", sName);


                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i][0].ToString() == iDefault.ToString())
                            {
                                bScopeAll = true;
                                break;
                            }

                            sRet += dt.Rows[i][0].ToString();

                            if (i < dt.Rows.Count - 1)
                                sRet += ",";
                        }
                    }
                }
                else
                {
                    sGetScope = "SELECT Scope_Idn FROM ConsoleUser WHERE UserName = ?";
                    int iIdn = Convert.ToInt32(Get_Single_Value_Param(sGetScope, "UserName", sName));
                    if (iIdn == iDefault)
                        bScopeAll = true;

                    else
                        sRet = iIdn.ToString();
                }
            }
            catch (Exception ex)
            {
                m_LastError = "Error in GetScopesForUser " + ex.Message;
            }

            return sRet;
        }

        /// <summary>
        /// Get scope of computers from the ScopeComputer table
        /// </summary>
        /// <param name="iID">Idn of the scope</param>
        /// <returns>an integer array of computer idns or null if no records</returns>
        public int[] GetScopeComputers(int iID)
        {
            string sComps = "SELECT DISTINCT Computer_Idn FROM ScopeComputer WHERE Scope_Idn = " + iID.ToString();

            DataTable dt = Get_TableValues(sComps);

            if (dt == null) return null;

            if (dt.Rows.Count == 0)
            {
                /// Default All Machines scope Machine Names checked
                sComps = "SELECT ScopeType FROM Scope WHERE Scope_Idn = " + iID.ToString();
                try
                {
                    if (Convert.ToInt32(Get_SingleValue(sComps)) == 1)
                    {
                        dt = Get_TableValues("SELECT DISTINCT Computer_Idn FROM Computer");
                    }
                    else
                        return null;
                }

                catch
                {
                    return null;
                }
            }
            int[] aIdns = new int[dt.Rows.Count];

            for (int i = 0; i < dt.Rows.Count; i++)
                aIdns[i] = Convert.ToInt32(dt.Rows[i]["Computer_Idn"].ToString());

            return aIdns;
        }

        /// <summary>
        /// Get custom groups computers from the CustomGroupComputer table
        /// </summary>
        /// <param name="iID"></param>
        /// <returns>an integer array of computer idns or null if no records</returns>
        public int[] GetDeviceGroupComputers(int iID)
        {
            string sComps = "SELECT DISTINCT Member_Idn FROM CustomGroupComputer WHERE CustomGroup_Idn = " + iID.ToString();

            DataTable dt = Get_TableValues(sComps);

            if (dt == null || dt.Rows.Count == 0) return null;

            int[] aIdns = new int[dt.Rows.Count];

            for (int i = 0; i < dt.Rows.Count; i++)
                aIdns[i] = Convert.ToInt32(dt.Rows[i]["Member_Idn"].ToString());

            return aIdns;
        }

        /// <summary>
        /// Get device groups devices
        /// </summary>
        /// <param name="iID"></param>
        /// <returns></returns>
        public int[] GetDeviceGroupDevices(int iID)
        {
            string sComps = "SELECT DISTINCT MP_AC_Devices_Idn FROM MP_AC_Groups_MemsDev WHERE MP_AddOn_Groups_Idn = " + iID.ToString();

            DataTable dt = Get_TableValues(sComps);

            if (dt == null || dt.Rows.Count == 0) return null;

            int[] aIdns = new int[dt.Rows.Count];

            for (int i = 0; i < dt.Rows.Count; i++)
                aIdns[i] = Convert.ToInt32(dt.Rows[i]["MP_AC_Devices_Idn"].ToString());

            return aIdns;
        }

        /// <summary>
        /// Get a scope from the Scope Table
        /// </summary>
        /// <param name="iID">scope idn</param>
        /// <returns></returns>
        public Scope GetScope(int iID)
        {
            string sSql = "SELECT Scope_Idn, Name, ScopeType, BNF FROM Scope WHERE Scope_Idn = " + iID.ToString();

            DataTable dt = Get_TableValues(sSql);

            if (dt == null || dt.Rows.Count == 0) return null;

            return new Scope(dt.Rows[0]);
        }

        public Scope[] GetScopesForUser(string sUser)
        {
            bool bAll = false;

            string sScope = GetScopesForUser(sUser, ref bAll);

            if (bAll) return null;

            if (sScope == null || sScope.Length == 0) return null;

            string[] sIdns = sScope.Split(',');

            if (sIdns != null)
            {
                Scope[] aScopes = new Scope[sIdns.Length];

                for (int i = 0; i < sIdns.Length; i++)
                {
                    try
                    {
                        aScopes[i] = GetScope(Convert.ToInt32(sIdns[i]));
                    }
                    catch
                    {
                    }
                }
                return aScopes;
            }

            return null;
        }
        #endregion
	}
}
