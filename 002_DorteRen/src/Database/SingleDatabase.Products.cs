/*
 * Adds or updates rows in the database for unmanaged nodes, configuration name/value pairs, file
 * records, product groups, products, a manufacturer map and application key/value settings. Most
 * methods first look up an existing row with a parameterized SELECT. They treat any exception from
 * that lookup, or from converting its result to Int32, as meaning the row is absent, and then
 * INSERT it. The ones that return an id then re-select to fetch the new key. The inherited
 * IsOracle, Version and NOT_EXIST members pick the SQL dialect, the schema level and the "no id"
 * result. Narrower overloads forward to wider ones, then fill extra columns with a follow-up
 * UPDATE keyed on the returned id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Web;

using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    public partial class SingleDatabase : SolneNix.QuabeRex.QuabeRex
    {

        /// <summary>
        /// Widest overload: registers a node keyed by IP address and returns true at once if a row
        /// with that IP already exists, without changing it. Otherwise it inserts every column,
        /// including the virtual host, wireless discovery, signal, encryption and manufacturer
        /// columns, and returns Execute_Param's result. Integer arguments are concatenated into the
        /// SQL text, and only the string-like values go through the parameter arrays.
        /// </summary>
        public bool AddUnmanagedNode(int iGroup, string sNODENAME, string sIP, string sSubNet, string sAddress, string sOSName, string sCBAPRESENT,
                string sUser, string sWorkGroup, string dtFirst, string dtLast, int iNumber, string sIPMI, string sCMM, int iNMPort, int iLIMPort,
                string sAMT, string sAMTGuid, int iARPDisc, int iXDD, string sMoveStatus, int iWorkStatus, string sVirtual, int iWapDisc, int iWapExc, 
                int iSignal, string sEncrypt, string sManu)
        {
            int id = -1;


            //check if it exists first.
            String checkStr = "SELECT UNMANAGEDNODES_IDN FROM UNMANAGEDNODES WHERE IPADDRESS = ?";
            // The existence check needs a matching row and a convertible id; a throw from either
            // step sends control to the insert branch below.
            try
            {
                id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "IPADDRESS", sIP));
                return true;
            }
            catch
            {

                // A signal at or below NOT_EXIST is sent as null rather than as the number, so
                // SIGNALSTRENGTH gets no value; for that reason the values array is object[] here,
                // not string[].
                object oSignal = null;
                if (iSignal > NOT_EXIST) oSignal = iSignal;

                // The Oracle statement lists UNMANAGEDNODES_IDN explicitly with the literal 0,
                // while the other statement leaves the key column out and starts the VALUES list
                // with the group id.
                if (IsOracle)
                    checkStr = "INSERT INTO UNMANAGEDNODES(UNMANAGEDNODES_IDN, DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, " +
                    "CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT, AMTGuid, " +
                    "ARPDISCOVERED, XDDEXCEPTION, MOVE_STATUS, WORKFLOWSTATUSID, VIRTUALHOST, WAPDISCOVERED, WAPEXCEPTION, SIGNALSTRENGTH, ENCRYPTIONLEVEL, MANUFACTURER) " +
                    "VALUES (0, " + iGroup + ", ?, ?, ?, ?, ?, ?, " +
                    "?, ?, ?, ?, " + iNumber + ", ?, ?, " + iNMPort + "," + iLIMPort + ", ?, ?, " +
                    "" + iARPDisc + ", " + iXDD + ", ?, " + iWorkStatus + ", ?, " + iWapDisc + ", " + iWapExc + ", ?, ? , ?)";
                else
                    checkStr = "INSERT INTO UNMANAGEDNODES(DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, " +
                    "CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT, AMTGuid, " +
                    "ARPDISCOVERED, XDDEXCEPTION, MOVE_STATUS, WORKFLOWSTATUSID, VIRTUALHOST, WAPDISCOVERED, WAPEXCEPTION, SIGNALSTRENGTH, ENCRYPTIONLEVEL, MANUFACTURER) " +
                    "VALUES (" + iGroup + ", ?, ?, ?, ?, ?, ?, " +
                    "?, ?, ?, ?, " + iNumber + ", ?, ?, " + iNMPort + "," + iLIMPort + ", ?, ?, " +
                    "" + iARPDisc + ", " + iXDD + ", ?, " + iWorkStatus + ", ?, " + iWapDisc + ", " + iWapExc + ", ?, ? , ?)";

                // Names and values must line up with the ? markers in the order they appear. The
                // statement has 19 markers, 6 + 4 before NUMBEROFSCAN, 2 GUIDs, 2 AMT values,
                // MOVE_STATUS, VIRTUALHOST and the last 3, and each array holds 19 entries in that
                // order. Adding a column means inserting its name and value at the matching
                // position.
                return Execute_Param(checkStr,
                    new string[]{"NODENAME", "IPADDRESS", "SUBNETMASK", "PHYSADDRESS", "OSNAME", "CBAPRESENT",
                    "CURRENTUSER", "WORKGROUP", "FIRSTSCANTIME", "LASTSCANTIME", "IPMIGUID", "CMMGUID", "AMT", "AMTGuid", "MOVE_STATUS", "VIRTUALHOST", "SIGNALSTRENGTH", "ENCRYPTIONLEVEL", "MANUFACTURER"},
                    new object[]{sNODENAME, sIP, sSubNet, sAddress, sOSName, sCBAPRESENT,
                    sUser, sWorkGroup, dtFirst, dtLast, sIPMI, sCMM, sAMT, sAMTGuid, sMoveStatus, sVirtual, oSignal, sEncrypt, sManu});
            }
        }

        /// <summary>
        /// Same behaviour as the widest overload, but it writes only up to WORKFLOWSTATUSID and
        /// leaves the virtual host, wireless, signal, encryption and manufacturer columns out of
        /// the INSERT.
        /// </summary>
        public bool AddUnmanagedNode(int iGroup, string sNODENAME, string sIP, string sSubNet, string sAddress, string sOSName, string sCBAPRESENT,
                string sUser, string sWorkGroup, string dtFirst, string dtLast, int iNumber, string sIPMI, string sCMM, int iNMPort, int iLIMPort,
                string sAMT, string sAMTGuid, int iARPDisc, int iXDD, string sMoveStatus, int iWorkStatus)
        {
            int id = -1;


            //check if it exists first.
            String checkStr = "SELECT UNMANAGEDNODES_IDN FROM UNMANAGEDNODES WHERE IPADDRESS = ?";
            try
            {
                id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "IPADDRESS", sIP));
                return true;
            }
            catch
            {
                // Both variants have 15 ? markers; the workflow status is concatenated as a
                // literal, so it needs no entry in the arrays.
                if (IsOracle)
                    checkStr = "INSERT INTO UNMANAGEDNODES(UNMANAGEDNODES_IDN, DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, " +
                    "CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT, AMTGuid, " +
                    "ARPDISCOVERED, XDDEXCEPTION, MOVE_STATUS, WORKFLOWSTATUSID) " +
                    "VALUES (0, " + iGroup + ", ?, ?, ?, ?, ?, ?, " +
                    "?, ?, ?, ?, " + iNumber +  ", ?, ?, " + iNMPort + "," + iLIMPort + ", ?, ?, " +
                    "" + iARPDisc + ", " + iXDD + ", ?, " + iWorkStatus + ")";
                else
                    checkStr = "INSERT INTO UNMANAGEDNODES(DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, " +
                    "CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT, AMTGuid, " +
                    "ARPDISCOVERED, XDDEXCEPTION, MOVE_STATUS, WORKFLOWSTATUSID) " +
                    "VALUES (" + iGroup + ", ?, ?, ?, ?, ?, ?, " +
                    "?, ?, ?, ?, " + iNumber +  ", ?, ?, " + iNMPort + "," + iLIMPort + ", ?, ?, " +
                    "" + iARPDisc + ", " + iXDD + ", ?, " + iWorkStatus + ")";

                // The values array is string[] here because every parameter in this statement is a
                // string.
                return Execute_Param(checkStr,
                    new string[]{"NODENAME", "IPADDRESS", "SUBNETMASK", "PHYSADDRESS", "OSNAME", "CBAPRESENT", 
                    "CURRENTUSER", "WORKGROUP", "FIRSTSCANTIME", "LASTSCANTIME", "IPMIGUID", "CMMGUID", "AMT", "AMTGuid", "MOVE_STATUS"},
                    new string[]{sNODENAME, sIP, sSubNet, sAddress, sOSName, sCBAPRESENT,
                    sUser, sWorkGroup, dtFirst, dtLast, sIPMI, sCMM, sAMT, sAMTGuid, sMoveStatus});
            }
        }

        /// <summary>
        /// Narrowest node overload: also stops at MOVE_STATUS, so WORKFLOWSTATUSID is not written
        /// either; an IP that is already present still returns true with no write.
        /// </summary>
        public bool AddUnmanagedNode(int iGroup, string sNODENAME, string sIP, string sSubNet, string sAddress, string sOSName, string sCBAPRESENT,
                string sUser, string sWorkGroup, string dtFirst, string dtLast, int iNumber, string sIPMI, string sCMM, int iNMPort, int iLIMPort,
                string sAMT, string sAMTGuid, int iARPDisc, int iXDD, string sMoveStatus)
        {
            int id = -1;


            //check if it exists first.
            String checkStr = "SELECT UNMANAGEDNODES_IDN FROM UNMANAGEDNODES WHERE IPADDRESS = ?";
            try
            {
                id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "IPADDRESS", sIP));
                return true;
            }
            catch
            {
                // Both dialect forms end with the MOVE_STATUS marker as their last value, keeping
                // the parameter arrays identical for both.
                if (IsOracle)
                    checkStr = "INSERT INTO UNMANAGEDNODES(UNMANAGEDNODES_IDN, DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, " +
                    "CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT, AMTGuid, " +
                    "ARPDISCOVERED, XDDEXCEPTION, MOVE_STATUS) " +
                    "VALUES (0, " + iGroup + ", ?, ?, ?, ?, ?, ?, " +
                    "?, ?, ?, ?, " + iNumber +  ", ?, ?, " + iNMPort + "," + iLIMPort + ", ?, ?, " +
                    "" + iARPDisc + ", " + iXDD + ", ?)";
                else
                    checkStr = "INSERT INTO UNMANAGEDNODES(DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, " +
                    "CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT, AMTGuid, " +
                    "ARPDISCOVERED, XDDEXCEPTION, MOVE_STATUS) " +
                    "VALUES (" + iGroup + ", ?, ?, ?, ?, ?, ?, " +
                    "?, ?, ?, ?, " + iNumber +  ", ?, ?, " + iNMPort + "," + iLIMPort + ", ?, ?, " +
                    "" + iARPDisc + ", " + iXDD + ", ?)";

                return Execute_Param(checkStr,
                    new string[]{"NODENAME", "IPADDRESS", "SUBNETMASK", "PHYSADDRESS", "OSNAME", "CBAPRESENT", 
                    "CURRENTUSER", "WORKGROUP", "FIRSTSCANTIME", "LASTSCANTIME", "IPMIGUID", "CMMGUID", "AMT", "AMTGuid", "MOVE_STATUS"},
                    new string[]{sNODENAME, sIP, sSubNet, sAddress, sOSName, sCBAPRESENT,
                    sUser, sWorkGroup, dtFirst, dtLast, sIPMI, sCMM, sAMT, sAMTGuid, sMoveStatus});
            }
        }

        /// <summary>
        /// Upsert of a configuration entry: it reads the rows for the name, issues an UPDATE when
        /// at least one exists and an INSERT otherwise, and returns Execute_Param's success flag.
        /// If the SELECT yields null, that is treated as "not found" and leads to an insert.
        /// </summary>
        public bool SetConfigurationValue(string sName, string sValue)
        {
            string sSQL = "SELECT * FROM MP_Configuration WHERE Name = ?";
            DataTable dt = Get_TableValues_Param(sSQL, new string[] { "Name" }, new string[] { sName });
            string[] sCols = new string[] { "Value", "Name" };
            string[] sVals = new string[] { sValue, sName };
            // An UPDATE here rewrites every row with this name, so if duplicates exist, all of
            // them receive the new value.
            if (dt != null && dt.Rows.Count > 0)
            {

                if (IsOracle)
                //use parameters in case value has a single quote
                {
                    sSQL = "UPDATE MP_Configuration SET Value = ? WHERE Name = ? ";
                }
                else
                {
                    // Square brackets quote the column identifiers for the non-Oracle engine; the
                    // Oracle forms use the bare names.
                    sSQL = "UPDATE MP_Configuration SET [Value]= ? WHERE [Name] = ? ";
                }
            }
            else
            {
                if (IsOracle)
                //use parameters in case value has a single quote
                {
                    sSQL = "INSERT INTO MP_Configuration (Value,Name) VALUES (?,?)";
                }
                else
                {
                    sSQL = "INSERT INTO MP_Configuration ([Value],[Name]) VALUES (?,?)";
                }
            }
            // Every branch puts Value before Name in its placeholder order, so the single pair of
            // arrays built above fits whichever statement was chosen.
            return Execute_Param(sSQL, sCols, sVals);
        }

        /// <summary>
        /// Returns the Value column of the first matching row, or null when no row (or a null
        /// table) comes back.
        /// </summary>
        public string GetConfigurationValue(string sName)
        {
            string sSQL = "SELECT * FROM MP_Configuration WHERE Name = ?";
            string[] cols = new string[] { "Name" };
            string[] vals = new string[] {sName};
            DataTable dt = Get_TableValues_Param(sSQL,cols, vals);
            if (dt != null && dt.Rows.Count > 0)
            {
                // If the stored Value is a database null, ToString yields an empty string, so
                // callers see "" for a present-but-empty entry and null only for a missing name.
                string sRet = dt.Rows[0]["Value"].ToString();
                return sRet;
            }
            return null;
        }

        /// <summary>
        /// Shortcut that fills the extra columns with Discovered 0, Action 1, ScanMethod 0 and
        /// UserEdit 0.
        /// </summary>
        public int AddFileInfo(bool bOverwrite, string sFileName, int iSize, string sTitle, string sVendor, string sVersion)
        {
            return AddFileInfo(bOverwrite, sFileName, iSize, sTitle, sVendor, sVersion, 0, 1, 0, 0);
        }

        /// <summary>
        /// Finds a file by name plus size and returns its id. With bOverwrite set, it first
        /// rewrites Title, Vendor, Version and the four integer flags on that row. A missing file
        /// is inserted and then looked up again. The result is NOT_EXIST when the insert fails or
        /// the re-select throws.
        /// </summary>
        public int AddFileInfo(bool bOverwrite, string sFileName, int iSize, string sTitle, string sVendor, string sVersion,
            int iDiscovered, int iAction, int iScanMethod, int iUserEdit)
        {
            int id = NOT_EXIST;

            //check if it exists first.
            string checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize;
            // Example: a file named setup.exe with size 1024 matches only a row where both values
            // agree; the same name with size 2048 counts as a different file and leads to an
            // insert.
            try
            {
                id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "FileName", sFileName));

                // Without bOverwrite an existing row is left untouched and its id is returned; the
                // result of the UPDATE is not checked, so the id is returned even if the update
                // did not apply.
                if (bOverwrite)
                {
                    checkStr = "UPDATE FileInfo SET Title = ?, Vendor = ?, Version = ?, Discovered = " + iDiscovered +
                        ", Action = " + iAction + ", ScanMethod = " + iScanMethod + ", UserEdit = " + iUserEdit + " WHERE FileInfo_Idn = " + id;
                    Execute_Param(checkStr, new string[] { "Title", "Vendor", "Version" }, new string[] { sTitle, sVendor, sVersion });
                }

            }
            catch  //not exist, so inserting this one. 
            {

                // The size and flags are concatenated into the statement, leaving four string
                // placeholders: FileName, Title, Vendor and Version, in that order.
                if (IsOracle)
                    checkStr = "INSERT INTO FileInfo(FileInfo_Idn, FileName, FileSize, Title, Vendor, Version, Discovered, Action, ScanMethod, UserEdit) " +
                        " VALUES(0,  ?, " + iSize + ", ?, ?, ?, " + iDiscovered +
                        ", " + iAction + ", " + iScanMethod + ", " + iUserEdit + ")";
                else
                    checkStr = "INSERT INTO FileInfo(FileName, FileSize, Title, Vendor, Version, Discovered, Action, ScanMethod, UserEdit) " +
                        " VALUES(  ?, " + iSize + ", ?, ?, ?, " + iDiscovered +
                        ", " + iAction + ", " + iScanMethod + ", " + iUserEdit + ")";

                // The new id is recovered with the same name-plus-size key used for the first
                // lookup; an exception there is swallowed and leaves id at NOT_EXIST.
                if (Execute_Param(checkStr, new string[] { "FileName", "Title", "Vendor", "Version" }, new string[] { sFileName, sTitle, sVendor, sVersion }))
                {
                    //get id again.
                    checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize;
                    try
                    {
                        id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "FileName", sFileName));
                    }
                    catch { }
                }
            }

            return id;
        }

        /// <summary>
        /// Like the ten-argument form, but it also writes PatchAction. From schema Ver_11 on, the
        /// file's version string becomes part of the lookup key.
        /// </summary>
        public int AddFileInfo(bool bOverwrite, string sFileName, int iSize, string sTitle, string sVendor, string sVersion,
            int iDiscovered, int iAction, int iScanMethod, int iUserEdit, int iPatchAction)
        {
            int id = NOT_EXIST;

            //check if it exists first.
            string checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize;
            // At Ver_11 or later, the same name and size with a different version string counts as
            // a separate file. Both lookups below must use this same key choice, so that the id
            // found after the insert is the row just written.
            if (Version >= CbXVersion.Ver_11) checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize + " AND Version = ?";
            
            try
            {
                if (Version >= CbXVersion.Ver_11)
                    id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "FileName", "Version" }, new string[]{ sFileName, sVersion }));
                else
                    id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "FileName", sFileName));

                if (bOverwrite)
                {
                    // On the Ver_11 path, setting Version again leaves it unchanged, because the
                    // row was matched on that version; on older schemas it can change the row's
                    // version.
                    checkStr = "UPDATE FileInfo SET Title = ?, Vendor = ?, Version = ?, Discovered = " + iDiscovered +
                        ", Action = " + iAction + ", ScanMethod = " + iScanMethod + ", UserEdit = " + iUserEdit +
                        ", PatchAction = " + iPatchAction + " WHERE FileInfo_Idn = " + id;
                    Execute_Param(checkStr, new string[] { "Title", "Vendor", "Version" }, new string[] { sTitle, sVendor, sVersion });
                }

            }
            catch  //not exist, so inserting this one. 
            {

                if (IsOracle)
                    checkStr = "INSERT INTO FileInfo(FileInfo_Idn, FileName, FileSize, Title, Vendor, Version, Discovered, Action, ScanMethod, UserEdit, PatchAction) " +
                        " VALUES(0,  ?, " + iSize + ", ?, ?, ?, " + iDiscovered +
                        ", " + iAction + ", " + iScanMethod + ", " + iUserEdit + ", " + iPatchAction + ")";
                else
                    checkStr = "INSERT INTO FileInfo(FileName, FileSize, Title, Vendor, Version, Discovered, Action, ScanMethod, UserEdit, PatchAction) " +
                        " VALUES(  ?, " + iSize + ", ?, ?, ?, " + iDiscovered +
                        ", " + iAction + ", " + iScanMethod + ", " + iUserEdit + ", " + iPatchAction + ")";

                if (Execute_Param(checkStr, new string[] { "FileName", "Title", "Vendor", "Version" }, new string[] { sFileName, sTitle, sVendor, sVersion }))
                {
                    //get id again.
                    checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize;
                    // The re-select repeats the version-aware key choice so that it finds the row
                    // just inserted rather than another version of the file.
                    if (Version >= CbXVersion.Ver_11) checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize + " AND Version = ?";
                    try
                    {
                        if (Version >= CbXVersion.Ver_11)
                            id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "FileName","Version" }, new string[] { sFileName, sVersion }));
                        else
                            id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "FileName", sFileName));
                    }
                    catch { }
                }
            }

            return id;
        }

        /// <summary>
        /// Variant that also stores the Virtual column. It needs schema Ver_13 or later and always
        /// matches on name, size and version.
        /// </summary>
        public int AddFileInfo(bool bOverwrite, string sFileName, int iSize, string sTitle, string sVendor, string sVersion,
            int iDiscovered, int iAction, int iScanMethod, int iUserEdit, int iPatchAction, string sVirtual)
        {
            int id = NOT_EXIST;

            // Below Ver_13, no query runs and NOT_EXIST is returned, so callers on older schemas
            // get "no id" without any write.
            if (Version < CbXVersion.Ver_13) return id;

            //check if it exists first.
            string checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize +
                " AND Version = ?";
                try
                {
                   id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "FileName", "Version" }, new string[] { sFileName, sVersion }));

                    if (bOverwrite)
                    {
                        // Virtual is a string parameter placed after the concatenated integers; it
                        // is the fourth ? in the UPDATE, matching its fourth slot in the arrays.
                        checkStr = "UPDATE FileInfo SET Title = ?, Vendor = ?, Version = ?, Discovered = " + iDiscovered +
                            ", Action = " + iAction + ", ScanMethod = " + iScanMethod + ", UserEdit = " + iUserEdit +
                            ", PatchAction = " + iPatchAction + ", Virtual = ? WHERE FileInfo_Idn = " + id;
                        Execute_Param(checkStr, new string[] { "Title", "Vendor", "Version", "Virtual" }, new string[] { sTitle, sVendor, sVersion, sVirtual });
                    }

                }
                catch  //not exist, so inserting this one. 
                {

                    // The inserts have five placeholders: FileName, Title, Vendor and Version near
                    // the front, and Virtual at the end.
                    if (IsOracle)
                        checkStr = "INSERT INTO FileInfo(FileInfo_Idn, FileName, FileSize, Title, Vendor, Version, Discovered, Action, ScanMethod, UserEdit, PatchAction, Virtual) " +
                            " VALUES(0,  ?, " + iSize + ", ?, ?, ?, " + iDiscovered +
                            ", " + iAction + ", " + iScanMethod + ", " + iUserEdit + ", " + iPatchAction + ", ?)";
                    else
                        checkStr = "INSERT INTO FileInfo(FileName, FileSize, Title, Vendor, Version, Discovered, Action, ScanMethod, UserEdit, PatchAction, Virtual) " +
                            " VALUES(  ?, " + iSize + ", ?, ?, ?, " + iDiscovered +
                            ", " + iAction + ", " + iScanMethod + ", " + iUserEdit + ", " + iPatchAction +  ", ?)";

                    if (Execute_Param(checkStr, new string[] { "FileName", "Title", "Vendor", "Version", "Virtual" }, new string[] { sFileName, sTitle, sVendor, sVersion, sVirtual }))
                {
                    //get id again.
                        try
                        {
                            checkStr = "SELECT FileInfo_Idn FROM FileInfo WHERE FileName = ? AND FileSize = " + iSize +
                            " AND Version = ?";
                            
                            id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "FileName", "Version" }, new string[] { sFileName, sVersion }));
                        }
                        catch { }
                }
            }

            return id;
        }

        /// <summary>
        /// Returns the id of a product group with this title. From Ver_7 on, the group is a custom
        /// group under a parent looked up by the name "Compliance"; on earlier schemas it is a row
        /// in the ProductGroup table, reused if the title already exists.
        /// </summary>
        public int AddProductGroup(string sTitle)
        {
            int id = NOT_EXIST;

            if (Version >= CbXVersion.Ver_7)
            {
                // Both calls pass the same type code 6 and the console user's id, so the parent
                // lookup and the new child use the same group type and owner; the result is
                // whatever AddCustomGroup returns.
                int iGroup = GetCustomGroupIdn("Compliance", 6, GetConsoleUserIdnPublic());
                id = AddCustomGroup(iGroup, sTitle, 6, GetConsoleUserIdnPublic());
            }
            else
            {
                //check if it exists first.
                string checkStr = "SELECT ProductGroup_Idn FROM ProductGroup WHERE Title = ?";
                try
                {
                    id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "Title", sTitle));
                }
                catch  //not exist, so inserting this one. 
                {
                    // The Oracle form supplies 0 for ProductGroup_Idn, while the other form
                    // inserts only Title.
                    if (IsOracle)
                        checkStr = "INSERT INTO ProductGroup(ProductGroup_Idn, Title) " +
                            " VALUES(0, ?)";
                    else
                        checkStr = "INSERT INTO ProductGroup(Title) " +
                            " VALUES(?)";

                    // The id comes from a second lookup by title; if it throws, NOT_EXIST is
                    // returned even though the insert succeeded.
                    if (Execute_Param(checkStr, new string[] { "Title" }, new string[] { sTitle }))
                    {
                        //get id again.
                        checkStr = "SELECT ProductGroup_Idn FROM ProductGroup WHERE Title = ?";
                        try
                        {
                            id = Convert.ToInt32(Get_Single_Value_Param(checkStr, "Title", sTitle));
                        }
                        catch { }
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// Adds or finds the product through the seven-argument AddProduct, passing NOT_EXIST in
        /// the third position. When that call yields an id, it then stores the GUID, the LDMS flag
        /// and the discovered time on the row.
        /// </summary>
        public int AddProduct(bool bOverwrite, string sTitle, string sVersion, string sPublisher, int iAction, int iFileMatching, 
                string sGUID, int iLDMSProd, string dtDiscovered)
        {
            int id = AddProduct(bOverwrite, sTitle, NOT_EXIST, sVersion, sPublisher, iAction, iFileMatching);

            if (id != NOT_EXIST)
            {

                // This UPDATE runs for both existing and new products, whatever bOverwrite is, so
                // these three columns always take the caller's values.
                string checkStr = "UPDATE Product SET ProductGUID = ?, LDMSProduct = " + iLDMSProd + ", Discovered = ? WHERE Product_Idn = " + id;
                Execute_Param(checkStr, new string[] { "ProductGUID", "Discovered" }, new string[] { sGUID, dtDiscovered });
            }

            return id;
        }

        /// <summary>
        /// Convenience form that calls the full AddProduct2 with bDADefined set to false, so the
        /// lookup does not filter on DADefined.
        /// </summary>
        public int AddProduct2(bool bOverwrite, string sTitle, string sVersion, string sPublisher, int iAction, int iFileMatching,
                string sGUID, int iLDMSProd, string dtDiscovered, int iIgnore, int iManuID, string sEsid, int iLicSuite, int iVMajor, int iVMinor, int iVMain,
                int iVBuild, int iMainexe, int iOS, int iDSType, string sOrigID)
        {
            return AddProduct2(bOverwrite, sTitle, sVersion, sPublisher, iAction, iFileMatching,
                 sGUID, iLDMSProd, dtDiscovered, iIgnore, iManuID, sEsid, iLicSuite, iVMajor, iVMinor, iVMain,
                 iVBuild, iMainexe, iOS, iDSType, sOrigID, false);
        }

        /// <summary>
        /// Finds or inserts a product keyed by title, version and original manufacturer, optionally
        /// limited to DADefined rows. It then writes a long set of detail columns onto whichever
        /// row it found or created, and returns that row's id or NOT_EXIST.
        /// </summary>
        public int AddProduct2(bool bOverwrite, string sTitle, string sVersion, string sPublisher, int iAction, int iFileMatching,
                string sGUID, int iLDMSProd, string dtDiscovered, int iIgnore, int iManuID, string sEsid, int iLicSuite, int iVMajor, int iVMinor, int iVMain, 
                int iVBuild, int iMainexe, int iOS, int iDSType, string sOrigID, bool bDADefined)
        {
            int id = NOT_EXIST;

            //check if it exists first.
            string checkStr = "SELECT Product_Idn FROM Product WHERE Title = ? AND Version = ? AND Orig_Manufacturer_Idn = " + iManuID + (bDADefined ? " AND DADefined = 1" : "");
            // The lookup matches Title, Version and Orig_Manufacturer_Idn, and adds DADefined = 1
            // only when bDADefined is true. With false, any DADefined value matches, so an
            // existing DADefined row can be returned.
            try
            {
                id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "Title", "Version" }, new string[] { sTitle, sVersion }));

                // bOverwrite affects only Version, Publisher, Action and FileMatching here; the
                // detail UPDATE further down runs in either case.
                if (bOverwrite)
                {
                    checkStr = "UPDATE Product SET Version = ?, Publisher = ?, Action = " + iAction + ", FileMatching = " + iFileMatching + " WHERE Product_Idn = " + id;
                    Execute_Param(checkStr, new string[] { "Version", "Publisher" }, new string[] { sVersion, sPublisher });
                }

            }
            catch  //not exist, so inserting this one. 
            {
                // A new row gets iManuID in both Manufacturer_Idn and Orig_Manufacturer_Idn, and
                // DADefined is written as the literal 1 or 0.
                if (IsOracle)
                {
                    checkStr = "INSERT INTO Product(Product_Idn, Title, Version, Publisher, Action, FileMatching, Manufacturer_Idn, DADefined, Orig_Manufacturer_Idn) VALUES(0,  ?, ?, ?, " + iAction + ", " + iFileMatching + ", " + iManuID + ", " + (bDADefined ? "1" : "0") + ", " + iManuID + ")";
                }
                else
                {
                    checkStr = "INSERT INTO Product(Title, Version, Publisher, Action, FileMatching, Manufacturer_Idn, DADefined, Orig_Manufacturer_Idn) VALUES( ?, ?, ?, " + iAction + ", " + iFileMatching + ", " + iManuID + ", " + (bDADefined ? "1" : "0") + ", " + iManuID + ")";
                }

                // The re-select after a successful insert filters on Manufacturer_Idn instead of
                // Orig_Manufacturer_Idn; on a freshly inserted row both hold iManuID.
                if (Execute_Param(checkStr, new string[] { "Title", "Version", "Publisher" }, new string[] { sTitle, sVersion, sPublisher }))
                {
                    //get id again.
                    checkStr = "SELECT Product_Idn FROM Product WHERE Title = ? AND Version = ? AND Manufacturer_Idn = " + iManuID + (bDADefined ? " AND DADefined = 1" : "");
                    try
                    {
                        id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "Title", "Version" }, new string[] { sTitle, sVersion }));
                    }
                    catch { }
                }
            }

            // The detail UPDATE runs only for a positive match (id greater than NOT_EXIST). It
            // replaces GUID, discovery time, ignore flag, suite data, the four version parts,
            // MainExe, OS, data source type and original id on existing rows too, regardless of
            // bOverwrite.
            if (id > NOT_EXIST)
            {
                checkStr = "UPDATE Product SET ProductGUID = ?, LDMSProduct = " + iLDMSProd + ", Discovered = ?, Ignore = " + iIgnore + ", EsidSuiteName = ? , LicenseSuite_Idn = " + iLicSuite + ", VersionMajor = " + iVMajor + ", "
                    + "VersionMinor = " + iVMinor + ", VersionMaint = " + iVMain + ", VersionBuild = " + iVBuild + ", MainExe = " + iMainexe + ", OS = " + iOS + ", DataSourceType = " + iDSType + ", OriginalID = ? WHERE Product_Idn = " + id;
                Execute_Param(checkStr, new string[] { "ProductGUID", "Discovered", "EsidSuiteName", "OriginalID" }, new string[] { sGUID, dtDiscovered, sEsid, sOrigID });
            }
            return id;
        }
        /// <summary>
        /// Builds on the ten-argument AddProduct, which finds or inserts by the seven-argument form
        /// and sets GUID, LDMS flag, discovery time and ignore flag. It then sets the manufacturer,
        /// suite, version-part and source columns when the id is greater than NOT_EXIST.
        /// </summary>
        public int AddProduct(bool bOverwrite, string sTitle, string sVersion, string sPublisher, int iAction, int iFileMatching,
                string sGUID, int iLDMSProd, string dtDiscovered, int iIgnore, int iManuID, string sEsid, int iLicSuite, int iVMajor, int iVMinor, int iVMain,
                int iVBuild, int iMainexe, int iOS, int iDSType, string sOrigID)
        {
            int id = AddProduct(bOverwrite, sTitle, sVersion, sPublisher, iAction, iFileMatching, sGUID, iLDMSProd, dtDiscovered, iIgnore);

            if (id > NOT_EXIST)
            {
                // This overload sets Manufacturer_Idn but never Orig_Manufacturer_Idn, unlike
                // AddProduct2, which writes both columns on insert.
                string checkStr = "UPDATE Product SET Manufacturer_Idn = " + iManuID + ", EsidSuiteName = ? , LicenseSuite_Idn = " + iLicSuite + ", VersionMajor = " + iVMajor + ", "
                    + "VersionMinor = " + iVMinor + ", VersionMaint = " + iVMain + ", VersionBuild = " + iVBuild + ", MainExe = " + iMainexe + ", OS = " + iOS + ", DataSourceType = " + iDSType + ", OriginalID = ? WHERE Product_Idn = " + id;
                Execute_Param(checkStr, new string[] { "EsidSuiteName", "OriginalID" }, new string[] { sEsid, sOrigID });
            }
            return id;
        }

        /// <summary>
        /// Finds or inserts the product through the seven-argument form, then stamps the GUID, the
        /// LDMS flag, the discovered time and the ignore flag on the resulting row.
        /// </summary>
        public int AddProduct(bool bOverwrite, string sTitle, string sVersion, string sPublisher, int iAction, int iFileMatching,
                string sGUID, int iLDMSProd, string dtDiscovered, int iIgnore)
        {
            int id = AddProduct(bOverwrite, sTitle, NOT_EXIST, sVersion, sPublisher, iAction, iFileMatching);

            if (id != NOT_EXIST)
            {
                   
                // Only the GUID and the discovered time go through parameters; the LDMS flag, the
                // ignore flag and the id are concatenated into the statement.
                string checkStr = "UPDATE Product SET ProductGUID = ?, LDMSProduct = " + iLDMSProd + ", Discovered = ?, Ignore = " + iIgnore + " WHERE Product_Idn = " + id;
                Execute_Param(checkStr, new string[] { "ProductGUID", "Discovered" }, new string[] { sGUID, dtDiscovered });
            }

            return id;
        }

        /// <summary>
        /// Plain forwarding overload: it inserts NOT_EXIST as the third argument and returns the
        /// seven-argument form's id unchanged.
        /// </summary>
        public int AddProduct(bool bOverwrite, string sTitle, string sVersion, string sPublisher, int iAction, int iFileMatching)
        {
            return AddProduct(bOverwrite, sTitle, NOT_EXIST, sVersion, sPublisher, iAction, iFileMatching);
        }

        /// <summary>
        /// Removes every manufacturer-map row whose original manufacturer id equals iOriginal and
        /// returns Execute_Statement's success flag; the id is concatenated, not parameterized.
        /// </summary>
        public bool DeleteProductManufacturerMap(int iOriginal)
        {
            string checkStr = "DELETE FROM SLM_ManufacturerMap WHERE OriginalManufacturerIdn = " + iOriginal;
            return Execute_Statement(checkStr);
        }

        /// <summary>
        /// Returns the id of the key/value entry for an application name and key name. An existing
        /// entry is returned as is, with its stored values left unchanged. A missing entry is
        /// inserted with the given type, integer, string, byte and timestamp values.
        /// </summary>
        public int AddKeyValue(string sAppName, string sKeyName, int iType, int iIntValue, string sStringValue, byte[] bValue, DateTime dTimeStamp)
        {
            int id = NOT_EXIST;
            object dt = null;

            // DateTime.MinValue acts as "no timestamp": dt stays null and the TimeStamp column is
            // sent a null parameter.
            if (dTimeStamp != DateTime.MinValue) dt = dTimeStamp;

            //check if it exists first.
            string checkStr = "SELECT KeyValue_Idn FROM KeyValue WHERE ApplicationName = ? AND KeyName = ?";
            try
            {
                id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "ApplicationName", "KeyName" }, new string[] { sAppName, sKeyName }));

            }
            catch  //not exist, so inserting this one. 
            {
                // Only the key type is concatenated; the integer, string, byte-array and timestamp
                // values are all passed as parameter objects, which is why the values array is
                // object[].
                if (IsOracle)
                    checkStr = "INSERT INTO KeyValue(KeyValue_Idn, ApplicationName, KeyName, KeyType, IntValue, StringValue, ByteValue, TimeStamp) " +
                        " VALUES(0, ?, ?, " + iType + ", ?, ?, ?, ?)";
                else
                    checkStr = "INSERT INTO KeyValue(ApplicationName, KeyName, KeyType, IntValue, StringValue, ByteValue, TimeStamp) " +
                        " VALUES(?, ?, " + iType + ", ?, ?, ?, ?)";

                // Six placeholders map, in order, to the application name, key name, IntValue,
                // StringValue, ByteValue and TimeStamp.
                if (Execute_Param(checkStr, new string[] { "ApplicationName", "KeyName", "IntValue", "StringValue", "ByteValue", "TimeStamp" }, new object[] { sAppName, sKeyName, iIntValue, sStringValue, bValue, dt }))
                {
                    //get id again.
                    checkStr = "SELECT KeyValue_Idn FROM KeyValue WHERE ApplicationName = ? AND KeyName = ?";
                    // Unlike the other re-selects in these methods, this one has no catch, so an
                    // exception while fetching the new id reaches the caller instead of yielding
                    // NOT_EXIST.
                    id = Convert.ToInt32(Get_Single_Value_Param(checkStr, new string[] { "ApplicationName", "KeyName" }, new string[] { sAppName, sKeyName }));

                }
            }

            return id;
        }

    }
}
