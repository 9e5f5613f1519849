/*
 * Finds or creates rows in several package-distribution tables and returns their integer keys,
 * reusing a matching row when one is already stored. Most methods follow the same path. A SELECT
 * is built from the arguments. Any exception from that lookup or its Convert.ToInt32 call sends
 * control into the catch block. There the method builds an INSERT in one of two forms chosen by
 * IsOracle, runs it, and on success re-runs the SELECT to read the new key. Integer arguments are
 * concatenated into the SQL text, while strings go through "?" placeholders bound by parallel name
 * and value arrays, whose order must match the placeholders. DeliveryMethodParamsExist only looks
 * up and never inserts.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using CyviVia.ManagementSuite.Database;
using Interop.IDALLib;
using CyviVia.ManagementSuite.SoftwareDistribution;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    public partial class SingleDatabase : QuabeRex
    {
        /// <summary>
        /// Returns the PACKAGE_FILES key for the exact combination of package, hash, flags and
        /// command line, inserting the row first when the lookup throws. Returns -1 only when the
        /// insert reports failure. An exception from the lookup after a successful insert is not
        /// caught here and reaches the caller.
        /// </summary>
        public int AddPackageFiles(int iPackage, int iPackageHash, int iFlags, string sCmdLine)
        {
            // -1 stays the result only when the insert's Execute_Param returns false.
            int iFilesIDN = -1;
            // An empty command line is turned into null, so "" and null look up the same row
            // through the IS NULL branch below.
            if (sCmdLine != null)
                if (sCmdLine.Length == 0)
                    sCmdLine = (string)null;

            // The integer keys and flags are written straight into the text. Only COMMAND_LINE is
            // left open, finished below as either IS NULL or a placeholder.
            string qry = "SELECT PACKAGE_FILES_IDN FROM PACKAGE_FILES WHERE PACKAGE_IDN = " + iPackage.ToString() +
                " AND PACKAGE_FILES_HASH_IDN = " + iPackageHash.ToString() +
                " AND FLAGS = " + iFlags.ToString() + 
                " AND COMMAND_LINE ";

            // A null command line gets no placeholder, because no value is bound for it. This is
            // why the lookup below calls the unparameterised helper in that case.
            if (sCmdLine == null)
                qry += " IS NULL";
            else
                qry += " = ?";

            // The try covers only the first lookup. An exception from it is what selects the
            // insert path.
            try
            {
                // The branch must match the text chosen above: one bound "COMMAND_LINE" value for
                // "= ?", none for "IS NULL".
                if (sCmdLine != null)
                    iFilesIDN = Convert.ToInt32(Get_Single_Value_Param(qry,"COMMAND_LINE", sCmdLine));
                else
                    iFilesIDN = Convert.ToInt32(Get_SingleValue(qry));
            }
            catch
            {
                // Both insert forms always end in "?" for COMMAND_LINE, even when sCmdLine is
                // null. The Oracle form also names PACKAGE_FILES_IDN and passes 0 for it, while
                // the other form leaves the key column out.
                if (IsOracle)
                    qry = "INSERT INTO PACKAGE_FILES(PACKAGE_FILES_IDN, PACKAGE_IDN, PACKAGE_FILES_HASH_IDN, " +
                        "FLAGS, COMMAND_LINE) VALUES (0, " + iPackage.ToString() + ", " +
                        iPackageHash.ToString() + ", " + iFlags.ToString() + ", ?)";
                else
                    qry = "INSERT INTO PACKAGE_FILES(PACKAGE_IDN, PACKAGE_FILES_HASH_IDN, " +
                        "FLAGS, COMMAND_LINE) VALUES (" + iPackage.ToString() + ", " +
                        iPackageHash.ToString() + ", " + iFlags.ToString() + ", ?)";

                // sCmdLine is bound here even when it is null, since the insert text always holds
                // a placeholder.
                if (Execute_Param(qry, "COMMAND_LINE", sCmdLine))
            {
                // The lookup is rebuilt with the same rules as the first one, so the new row is
                // read back by its full set of values.
                qry = "SELECT PACKAGE_FILES_IDN FROM PACKAGE_FILES WHERE PACKAGE_IDN = " + iPackage.ToString() +
                    " AND PACKAGE_FILES_HASH_IDN = " + iPackageHash.ToString() +
                    " AND FLAGS = " + iFlags.ToString() + 
                    " AND COMMAND_LINE ";

                if (sCmdLine == null)
                    qry += " IS NULL";
                else
                    qry += " = ?";

                // Any exception here is outside the try and leaves the method.
                if (sCmdLine != null)
                    iFilesIDN = Convert.ToInt32(Get_Single_Value_Param(qry, "COMMAND_LINE", sCmdLine));
                else
                    iFilesIDN = Convert.ToInt32(Get_SingleValue(qry));
            }
            }

            // The result is the found key, the key read after insert, or -1 when the insert
            // returned false.
            return iFilesIDN;
        }

        /// <summary>
        /// Returns the PACKAGE_RELATIONSHIPS key for a package, related item and type, inserting
        /// the row when the lookup throws. All three values are integers, so no parameters are
        /// bound.
        /// </summary>
        public int AddPackageRelationship(int iPackage, int iRelationship, int iType)
        {
            // Stays -1 when the insert reports failure.
            int iRelIDN = -1;

            string qry = "SELECT PACKAGE_RELATIONSHIPS_IDN FROM PACKAGE_RELATIONSHIPS WHERE PACKAGE_IDN = " + iPackage.ToString() +
                " AND RELATIONSHIP_IDN = " + iRelationship.ToString() +
                " AND TYPE = " + iType.ToString();

            // A successful lookup returns at once, and the catch block runs only when it throws.
            try
            {
                iRelIDN = Convert.ToInt32(Get_SingleValue(qry));
            }
            catch
            {
                // As elsewhere, the Oracle form supplies 0 for PACKAGE_RELATIONSHIPS_IDN and the
                // other form omits the column.
                if (IsOracle)
                    qry = "INSERT INTO PACKAGE_RELATIONSHIPS(PACKAGE_RELATIONSHIPS_IDN, PACKAGE_IDN, RELATIONSHIP_IDN, TYPE) VALUES (0, " + iPackage.ToString() + ", " + iRelationship.ToString() + ", " + iType.ToString() + ")";
                else
                    qry = "INSERT INTO PACKAGE_RELATIONSHIPS(PACKAGE_IDN, RELATIONSHIP_IDN, TYPE) VALUES (" + iPackage.ToString() + ", " + iRelationship.ToString() + ", " + iType.ToString() + ")";

                // The key is only read back when Execute_Statement returns true.
                if (Execute_Statement(qry))
                {
                    // Same WHERE clause as the first lookup, so the row just written is the one
                    // matched.
                    qry = "SELECT PACKAGE_RELATIONSHIPS_IDN FROM PACKAGE_RELATIONSHIPS WHERE PACKAGE_IDN = " + iPackage.ToString() +
                        " AND RELATIONSHIP_IDN = " + iRelationship.ToString() +
                        " AND TYPE = " + iType.ToString();

                    // An exception from this read-back is not caught in this method.
                    iRelIDN = Convert.ToInt32(Get_SingleValue(qry));
                }
            }

            return iRelIDN;
        }

        /// <summary>
        /// Returns the PACKAGE_RPM_INFO key for a hash and name pair, inserting it when the lookup
        /// throws. Both values are bound as parameters.
        /// </summary>
        public int AddPackageRpmInfo(string sHash, string sName)
        {
            // Starts at the class constant NOT_EXIST and keeps it when the insert returns false.
            int iRPMIDN = QuabeRex.NOT_EXIST;
            // The two placeholders are bound in the order of the name array below: HashCode first,
            // then RPMName.
            string qry = "SELECT PACKAGE_RPM_INFO_IDN FROM PACKAGE_RPM_INFO WHERE HashCode = ? AND RPMName = ?";

            try
            {
                // The names and values are parallel arrays: index 0 pairs "HashCode" with sHash,
                // and index 1 pairs "RPMName" with sName.
                iRPMIDN = Convert.ToInt32(Get_Single_Value_Param(qry, new string[] { "HashCode", "RPMName" }, new string[] { sHash, sName}));
            }
            catch
            {
                // The Oracle insert lists PACKAGE_RPM_INFO_IDN with 0, while the other form leaves
                // it out. In both forms the placeholders come in the same order as the lookup's.
                if (IsOracle)
                    qry = "INSERT INTO PACKAGE_RPM_INFO(PACKAGE_RPM_INFO_IDN, HashCode, RPMName) VALUES (0, ?, ?)";
                else
                    qry = "INSERT INTO PACKAGE_RPM_INFO(HashCode, RPMName) VALUES (?, ?)";

                // The same two arrays serve the insert, because its placeholders appear in the
                // same order as the lookup's.
                if (Execute_Param(qry, new string[] { "HashCode", "RPMName" }, new string[] { sHash, sName }))
                {
                    qry = "SELECT PACKAGE_RPM_INFO_IDN FROM PACKAGE_RPM_INFO WHERE HashCode = ? AND RPMName = ?";
                    // Reads back the key of the newly inserted pair. An exception here reaches the
                    // caller.
                    iRPMIDN = Convert.ToInt32(Get_Single_Value_Param(qry, new string[] { "HashCode", "RPMName" }, new string[] { sHash, sName }));
                }
            }

            // Holds NOT_EXIST only when the insert reported failure.
            return iRPMIDN;
        }

        /// <summary>
        /// Returns the PACKAGE_RPM_DEPENDENCIES key for one library dependency of an RPM info row,
        /// inserting it when the lookup throws. An iToken of -1 and a null sVersion both stand for
        /// a NULL column, and both the lookup and the insert are built to match that.
        /// </summary>
        public int AddPackageRpmDependencies(int iRPMInfo, string sLibraryName, int iType, int iToken, string sVersion)
        {
            // Keeps NOT_EXIST when the insert returns false.
            int iRPMDependID = QuabeRex.NOT_EXIST;
            // The info key and type are concatenated, while LibraryName is always the first
            // placeholder.
            string qry = "SELECT PACKAGE_RPM_DEPENDENCIES_IDN FROM PACKAGE_RPM_DEPENDENCIES WHERE " +
                "PACKAGE_RPM_INFO_IDN = " + iRPMInfo.ToString() + " AND "  +
                " LibraryName = ? AND " + "LibraryType = " + iType.ToString() + " AND LibraryToken ";

            // -1 is the marker for no token. For example, iToken = -1 gives "LibraryToken IS
            // NULL", and iToken = 7 gives "LibraryToken = 7".
            if (iToken == -1)
                qry += " IS NULL ";
            else
                qry += " = " + iToken.ToString() + " ";

            // The version test comes last, so its placeholder, when present, is the second one
            // after LibraryName.
            qry += " AND LibraryVersion ";

            // These arrays are filled to match the placeholders and are then reused unchanged by
            // the insert and by the read-back.
            string[] entryName = null;
            string[] entryValues = null;

            // For example, sVersion = null yields "... AND LibraryVersion IS NULL" with one bound
            // name, while sVersion = "1.2" yields "... = ?" with two.
            if (sVersion == null)
            {
                // No version value is bound in this branch, so the arrays hold only LibraryName.
                qry += " IS NULL";
                entryName = new string[1] { "LibraryName" };
                entryValues = new string[1] { sLibraryName };
            }
            else
            {
                // Order matters: LibraryName fills the first "?" and LibraryVersion the second.
                entryName = new string[2] { "LibraryName", "LibraryVersion" };
                entryValues = new string[2] { sLibraryName, sVersion };
                qry += " = ?";
            }

            // Only an exception from this lookup leads to the insert path.
            try
            {
                iRPMDependID = Convert.ToInt32(Get_Single_Value_Param(qry,
                    entryName,
                    entryValues
                    ));
            }
            catch
            {
                // Kept apart from qry so the original lookup text can be run again after the
                // insert.
                string qryInsert = "";

                // The two branches differ only in whether PACKAGE_RPM_DEPENDENCIES_IDN is listed
                // with a value of 0.
                if (IsOracle)
                {
                    // LibraryName's "?" comes before LibraryVersion's, so the lookup's parameter
                    // arrays line up with this statement.
                    qryInsert = "INSERT INTO PACKAGE_RPM_DEPENDENCIES(PACKAGE_RPM_DEPENDENCIES_IDN, PACKAGE_RPM_INFO_IDN, LibraryName, LibraryType, LibraryToken, LibraryVersion) VALUES (0, " + iRPMInfo.ToString() + ", ?, " + iType.ToString() + ", ";
                    // The token is written as NULL or as the number, following the same -1 rule as
                    // the lookup.
                    if (iToken == -1)
                        qryInsert += "NULL, ";
                    else
                        qryInsert += iToken.ToString() + ", ";

                    // A null version is written as the literal NULL, leaving only one placeholder.
                    // This matches the one-entry arrays built for that case.
                    if (sVersion == null)
                        qryInsert += "NULL";
                    else
                        qryInsert += "?";

                    qryInsert += ")";
                }
                else
                {
                    // Same column order as the Oracle form, without the key column.
                    qryInsert = "INSERT INTO PACKAGE_RPM_DEPENDENCIES(PACKAGE_RPM_INFO_IDN, LibraryName, LibraryType, LibraryToken, LibraryVersion) VALUES (" + iRPMInfo.ToString() + ", ?, " + iType.ToString() + ", ";
                    if (iToken == -1)
                        qryInsert += "NULL, ";
                    else
                        qryInsert += iToken.ToString() + ", ";

                    if (sVersion == null)
                        qryInsert += "NULL";
                    else
                        qryInsert += "?";

                    qryInsert += ")";
                }

                // Binds the same names and values the lookup used, which works because the
                // placeholders appear in the same order.
                if (Execute_Param(qryInsert,
                    entryName,
                    entryValues
                    ))
                {
                    // Re-runs the untouched lookup text to read the new key. An exception here is
                    // not caught in this method.
                    iRPMDependID = Convert.ToInt32(Get_Single_Value_Param(qry,
                    entryName,
                    entryValues
                    ));
                }
            }

            // Holds the found or new key, or NOT_EXIST if the insert reported failure.
            return iRPMDependID;
        }

        /// <summary>
        /// Returns the PACKAGE_RPM_LIB_EX key for a library name, inserting the name when the
        /// lookup throws.
        /// </summary>
        public int AddPackageRpmLibEx(string sName)
        {
            // Left as NOT_EXIST when Execute_Param returns false.
            int iRPMLibID = QuabeRex.NOT_EXIST;
            string qry = "SELECT PACKAGE_RPM_LIB_EX_IDN FROM PACKAGE_RPM_LIB_EX WHERE LibraryName = ?";

            try
            {
                // The name is passed through a one-entry parameter array rather than concatenated.
                iRPMLibID = Convert.ToInt32(Get_Single_Value_Param(qry, new string[] { "LibraryName" }, new string[] { sName}));
            }
            catch
            {
                // The Oracle form supplies 0 for PACKAGE_RPM_LIB_EX_IDN, and the other form lists
                // only LibraryName.
                if (IsOracle)
                    qry = "INSERT INTO PACKAGE_RPM_LIB_EX(PACKAGE_RPM_LIB_EX_IDN, LibraryName) VALUES (0, ?)";
                else
                    qry = "INSERT INTO PACKAGE_RPM_LIB_EX(LibraryName) VALUES (?)";

                if (Execute_Param(qry, new string[] { "LibraryName" }, new string[] { sName }))
                {
                    qry = "SELECT PACKAGE_RPM_LIB_EX_IDN FROM PACKAGE_RPM_LIB_EX WHERE LibraryName = ?";
                    // Reads back the key of the inserted name. Exceptions here propagate to the
                    // caller.
                    iRPMLibID = Convert.ToInt32(Get_Single_Value_Param(qry, new string[] { "LibraryName" }, new string[] { sName }));
                }
            }

            return iRPMLibID;
        }

        /// <summary>
        /// Returns the MulticastOptions key for an exact match on all eleven integer settings,
        /// inserting a new row when the lookup throws. A row is shared only when every value is
        /// equal, so changing any single setting produces a different key.
        /// </summary>
        public int AddMulticastOptions(int iDomainDiscovery, int iMaxThreads,
         int iFailedMachineLimit, int iDaysInCache, int iRepDaysInCache, int iWANMinSleep, int iWANMaxSleep,
            int iLocalMinSleep, int iLocalMaxSleep, int iMCRepWOL, int iWOLSleep)
        {
            // Stays -1 when the insert returns false.
            int iMulticastOptions = -1;
            
            // Every argument takes part in the match, so no parameters are bound and
            // Get_SingleValue is used.
            string qry = "SELECT MulticastOptions_Idn FROM MulticastOptions WHERE DomainDiscovery = " + iDomainDiscovery.ToString() +
                " AND MaxThreads = " + iMaxThreads.ToString() + " AND FailedMachineLimit = " + iFailedMachineLimit.ToString() +
                " AND DaysInCache = " + iDaysInCache.ToString() + " AND RepDaysInCache = " + iRepDaysInCache.ToString()  + 
                " AND WANMinSleep = " + iWANMinSleep.ToString() + " AND WANMaxSleep = " + iWANMaxSleep.ToString() +
                " AND LocalMinSleep = " + iLocalMinSleep.ToString() + " AND LocalMaxSleep = " + iLocalMaxSleep.ToString() +
                " AND MCRepWOL = " + iMCRepWOL.ToString() + " AND WOLSleep = " + iWOLSleep.ToString() ;

            try
            {
                // An exception from this lookup leads to the insert below.
                iMulticastOptions = Convert.ToInt32(Get_SingleValue(qry));
            }
            catch
            {
                // Column and value lists follow the same order. The Oracle form adds
                // MulticastOptions_Idn with 0 at the front.
                if (IsOracle)
                    qry = "INSERT INTO MulticastOptions(MulticastOptions_Idn, DomainDiscovery, MaxThreads, FailedMachineLimit," +
                        "  DaysInCache, RepDaysInCache, WANMinSleep, WANMaxSleep, LocalMinSleep, LocalMaxSleep, " + 
                        "MCRepWOL, WOLSleep) VALUES (0, " + iDomainDiscovery.ToString() + ", " + iMaxThreads.ToString() +
                        ", " + iFailedMachineLimit.ToString() + ", " + iDaysInCache.ToString() + ", " + iRepDaysInCache.ToString() +
                        ", " + iWANMinSleep.ToString() + ", " + iWANMaxSleep.ToString() + ", " + iLocalMinSleep.ToString() +
                        ", " + iLocalMaxSleep.ToString() + ", " + iMCRepWOL.ToString() + ", " + iWOLSleep.ToString() + ")";
                else
                    qry = "INSERT INTO MulticastOptions(DomainDiscovery, MaxThreads, FailedMachineLimit," +
                        "  DaysInCache, RepDaysInCache, WANMinSleep, WANMaxSleep, LocalMinSleep, LocalMaxSleep, " + 
                        "MCRepWOL, WOLSleep) VALUES (" + iDomainDiscovery.ToString() + ", " + iMaxThreads.ToString() +
                        ", " + iFailedMachineLimit.ToString() + ", " + iDaysInCache.ToString() + ", " + iRepDaysInCache.ToString() +
                        ", " + iWANMinSleep.ToString() + ", " + iWANMaxSleep.ToString() + ", " + iLocalMinSleep.ToString() +
                        ", " + iLocalMaxSleep.ToString() + ", " + iMCRepWOL.ToString() + ", " + iWOLSleep.ToString() + ")";

                // The key is read back only if the insert returned true.
                if (Execute_Statement(qry))
                {
                    // Identical to the first lookup, so the read-back finds the row with the same
                    // eleven values.
                    qry = "SELECT MulticastOptions_Idn FROM MulticastOptions WHERE DomainDiscovery = " + iDomainDiscovery.ToString() +
                        " AND MaxThreads = " + iMaxThreads.ToString() + " AND FailedMachineLimit = " + iFailedMachineLimit.ToString() +
                        " AND DaysInCache = " + iDaysInCache.ToString() + " AND RepDaysInCache = " + iRepDaysInCache.ToString()  +
                        " AND WANMinSleep = " + iWANMinSleep.ToString() + " AND WANMaxSleep = " + iWANMaxSleep.ToString() +
                        " AND LocalMinSleep = " + iLocalMinSleep.ToString() + " AND LocalMaxSleep = " + iLocalMaxSleep.ToString() +
                        " AND MCRepWOL = " + iMCRepWOL.ToString() + " AND WOLSleep = " + iWOLSleep.ToString() ;

                    // An exception thrown here is not caught by this method.
                    iMulticastOptions = Convert.ToInt32(Get_SingleValue(qry));
                }
            }

            // The found or new key, or -1.
            return iMulticastOptions;
        }

        /// <summary>
        /// Looks for a DeliveryMethod row whose settings all equal the arguments and returns its
        /// key. It never inserts, and it returns -1 when the lookup throws. Name and Description
        /// play no part in the match, so rows with different names but identical settings give the
        /// same answer.
        /// </summary>
        public int DeliveryMethodParamsExist(int iMulticastOptions_Idn, int iType, int iBandwidthOptions, int iHideAllFeedback, int iAllowCancel,
            int iShowFullUI, int iOnlyDownloadFromPeer, int iUseDynamicBandwidth, int iMinDynamicBandwidth, int  iPeerPacketDelay,
            int iSourcePacketDelay, int iRebootOption, int iDelayUntilLogin, int iAllowUserDelay, int iUseCustomMessage,
            string sCustomMessage, int iCustomMessageTimeout, int  iMaxDistThreads, int iAPMType, int iAPMFrequency, 
            int iAPMPeriodicPeriod, int iOSDowngrade, int iClientDowngrade, int iDiscoveryRetries, int iDiscoveryTimeout,
            int iSubnetBroadcastTimeout, int iIsSubnetBroadcastDisabled, int iIsDNSWINSLookupDisabled, int iDiscoveryMethod,
            int iSADPercentage)
        {
            // Remains -1 whenever the lookup throws.
            int iDMIDN = -1;

            // CustomMessage is the only bound value. Every other column is compared against
            // concatenated integers.
            string qry = "SELECT DeliveryMethod_Idn FROM DeliveryMethod WHERE MulticastOptions_Idn = " + iMulticastOptions_Idn.ToString() +
                " AND Type = " + iType.ToString() + " AND BandwidthOptions = " + iBandwidthOptions.ToString() +
                " AND HideAllFeedback = " + iHideAllFeedback.ToString() + " AND AllowCancel = " + iAllowCancel.ToString() +
                " AND ShowFullUI = " + iShowFullUI.ToString() + " AND OnlyDownloadFromPeer = " + iOnlyDownloadFromPeer.ToString() +
                " AND UseDynamicBandwidth = " + iUseDynamicBandwidth.ToString() + " AND MinDynamicBandwidth = " + iMinDynamicBandwidth.ToString() +
                " AND PeerPacketDelay = " + iPeerPacketDelay.ToString() + " AND SourcePacketDelay = " + iSourcePacketDelay.ToString() +
                " AND RebootOption = " + iRebootOption.ToString() + " AND DelayUntilLogin = " + iDelayUntilLogin.ToString() +
                " AND AllowUserDelay = " + iAllowUserDelay.ToString() + " AND UseCustomMessage = " + iUseCustomMessage.ToString() +
                " AND CustomMessage = ? AND CustomMessageTimeout = " + iCustomMessageTimeout.ToString() +
                " AND MaxDistThreads = " + iMaxDistThreads.ToString() + " AND APMType = " + iAPMType.ToString() +
                " AND APMFrequency = " + iAPMFrequency.ToString() + " AND APMPeriodicPeriod = " + iAPMPeriodicPeriod.ToString() +
                " AND OSDowngrade = " + iOSDowngrade.ToString() + " AND ClientDowngrade = " + iClientDowngrade.ToString() +
                " AND DiscoveryRetries = " + iDiscoveryRetries.ToString() + " AND DiscoveryTimeout = " + iDiscoveryTimeout.ToString() +
                " AND SubnetBroadcastTimeout = " + iSubnetBroadcastTimeout.ToString() + " AND IsSubnetBroadcastDisabled = " + iIsSubnetBroadcastDisabled.ToString() +
                " AND IsDNSWINSLookupDisabled = " + iIsDNSWINSLookupDisabled.ToString() + " AND DiscoveryMethod = " + iDiscoveryMethod.ToString() +
                " AND SADPercentage = " + iSADPercentage.ToString();

            // The empty catch turns any exception from the lookup or the conversion into the -1
            // result.
            try
            {
                iDMIDN = Convert.ToInt32(Get_Single_Value_Param(qry, "CustomMessage", sCustomMessage));
            }
            catch { }

            return iDMIDN;
            
        }

        /// <summary>
        /// Finds a DeliveryMethod by Name alone and returns its key. With bOverwrite set, an
        /// existing row is first updated with all the other arguments. Without it, the stored
        /// settings are left as they are. When the name lookup throws, a new row is inserted and
        /// its key read back. -1 is returned when that insert reports failure.
        /// </summary>
        public int AddDeliveryMethod(bool bOverwrite, int iMulticastOptions_Idn, int iType, string sName, string sDescription, 
            int iBandwidthOptions, int iHideAllFeedback, int iAllowCancel, int iShowFullUI, int iOnlyDownloadFromPeer, 
            int iUseDynamicBandwidth, int iMinDynamicBandwidth, int iPeerPacketDelay, int iSourcePacketDelay, int iRebootOption,
            int iDelayUntilLogin, int iAllowUserDelay, int iUseCustomMessage, string sCustomMessage, int iCustomMessageTimeout,
            int  iMaxDistThreads, int iAPMType, int iAPMFrequency, int iAPMPeriodicPeriod, int iOSDowngrade, int iClientDowngrade,
            int iDiscoveryRetries, int iDiscoveryTimeout, int iSubnetBroadcastTimeout, int iIsSubnetBroadcastDisabled,
            int iIsDNSWINSLookupDisabled, int iDiscoveryMethod, int iSADPercentage)
        {
            // Stays -1 only when the insert path runs and Execute_Param returns false.
            int iDMIDN = -1;

            // Name is the only key here, unlike DeliveryMethodParamsExist, which matches on the
            // settings.
            string qry = "SELECT DeliveryMethod_Idn FROM DeliveryMethod WHERE Name = ?";

            try
            {
                // The key is assigned before the overwrite, so the UPDATE below can target this
                // row by its key.
                iDMIDN = Convert.ToInt32(Get_Single_Value_Param(qry, "Name", sName));
                // When bOverwrite is false, the existing key is returned and nothing is written.
                if (bOverwrite)
                {
                    // Every column except Name and the key is replaced. Description and
                    // CustomMessage are the two placeholders, in that order.
                    qry = "UPDATE DeliveryMethod SET MulticastOptions_Idn = " + iMulticastOptions_Idn.ToString() + ", Type = " + iType.ToString() +
                ", Description = ?, BandwidthOptions = " + iBandwidthOptions.ToString() + ", HideAllFeedback = " + iHideAllFeedback.ToString() +
                ", AllowCancel = " + iAllowCancel.ToString() + ", ShowFullUI = " + iShowFullUI.ToString() +
                ", OnlyDownloadFromPeer = " + iOnlyDownloadFromPeer.ToString() + ", UseDynamicBandwidth = " + iUseDynamicBandwidth.ToString() +
                ", MinDynamicBandwidth = " + iMinDynamicBandwidth.ToString() + ", PeerPacketDelay = " + iPeerPacketDelay.ToString() +
                ", SourcePacketDelay = " + iSourcePacketDelay.ToString() + ", RebootOption = " + iRebootOption.ToString() +
                ", DelayUntilLogin = " + iDelayUntilLogin.ToString() + ", AllowUserDelay = " + iAllowUserDelay.ToString() +
                ", UseCustomMessage = " + iUseCustomMessage.ToString() + ", CustomMessage = ?, CustomMessageTimeout = " + iCustomMessageTimeout.ToString() +
                ", MaxDistThreads = " + iMaxDistThreads.ToString() + ", APMType = " + iAPMType.ToString() + ", APMFrequency = " + iAPMFrequency.ToString() +
                ", APMPeriodicPeriod = " + iAPMPeriodicPeriod.ToString() + ", OSDowngrade = " + iOSDowngrade.ToString() +
                ", ClientDowngrade = " + iClientDowngrade.ToString() + ", DiscoveryRetries = " + iDiscoveryRetries.ToString() +
                ", DiscoveryTimeout = " + iDiscoveryTimeout.ToString() + ", SubnetBroadcastTimeout = " + iSubnetBroadcastTimeout.ToString() +
                ", IsSubnetBroadcastDisabled = " + iIsSubnetBroadcastDisabled.ToString() + ", IsDNSWINSLookupDisabled = " + iIsDNSWINSLookupDisabled.ToString() +
                ", DiscoveryMethod = " + iDiscoveryMethod.ToString() + " , SADPercentage = " + iSADPercentage.ToString() +
                " WHERE DeliveryMethod_Idn = " + iDMIDN.ToString();

                    // The names and values follow the placeholder order, Description then
                    // CustomMessage. The return value is ignored, so the existing key is returned
                    // either way.
                    Execute_Param(qry, new string[] { "Description", "CustomMessage" }, new string[] { sDescription, sCustomMessage });
                }
            }
            catch
            {
                // Name, Description and CustomMessage are placeholders, and all other values are
                // concatenated. The Oracle form adds DeliveryMethod_Idn with 0.
                if (IsOracle)
                    qry = "INSERT INTO DeliveryMethod(DeliveryMethod_Idn, MulticastOptions_Idn, Type, Name, Description , " +
                "BandwidthOptions, HideAllFeedback, AllowCancel, ShowFullUI, OnlyDownloadFromPeer, UseDynamicBandwidth, " +
                "MinDynamicBandwidth, PeerPacketDelay, SourcePacketDelay, RebootOption, DelayUntilLogin, AllowUserDelay, " +
                "UseCustomMessage, CustomMessage, CustomMessageTimeout, MaxDistThreads, APMType, APMFrequency, " +
                "APMPeriodicPeriod, OSDowngrade, ClientDowngrade, DiscoveryRetries, DiscoveryTimeout, SubnetBroadcastTimeout, " +
                "IsSubnetBroadcastDisabled, IsDNSWINSLookupDisabled, DiscoveryMethod, SADPercentage) VALUES (0, " +
                iMulticastOptions_Idn.ToString() + ", " + iType.ToString() + ", ?, ?, " + iBandwidthOptions.ToString() + 
                ", " + iHideAllFeedback.ToString() + ", " + iAllowCancel.ToString() + ", " + iShowFullUI.ToString() +
                ", " + iOnlyDownloadFromPeer.ToString() + ", " + iUseDynamicBandwidth.ToString() + ", " + iMinDynamicBandwidth.ToString() +
                ", " + iPeerPacketDelay.ToString() + ", " + iSourcePacketDelay.ToString() + ", " + iRebootOption.ToString() + ", " +
                iDelayUntilLogin.ToString() + ", " + iAllowUserDelay.ToString() + ", " + iUseCustomMessage.ToString() + ", ?, " +
                iCustomMessageTimeout.ToString() + ", " + iMaxDistThreads.ToString() + ", " + iAPMType.ToString() + ", " +
                iAPMFrequency.ToString() + ", " + iAPMPeriodicPeriod.ToString() + ", " + iOSDowngrade.ToString() + ", " +
                iClientDowngrade.ToString() + ", " + iDiscoveryRetries.ToString() + ", " + iDiscoveryTimeout.ToString() + ", " +
                iSubnetBroadcastTimeout.ToString() + ", " + iIsSubnetBroadcastDisabled.ToString() + ", " + iIsDNSWINSLookupDisabled.ToString() +
                ", " + iDiscoveryMethod.ToString() + ", " + iSADPercentage.ToString() +
                ")" ;
                else
                    qry = "INSERT INTO DeliveryMethod(MulticastOptions_Idn, Type, Name, Description , " +
                "BandwidthOptions, HideAllFeedback, AllowCancel, ShowFullUI, OnlyDownloadFromPeer, UseDynamicBandwidth, " +
                "MinDynamicBandwidth, PeerPacketDelay, SourcePacketDelay, RebootOption, DelayUntilLogin, AllowUserDelay, " +
                "UseCustomMessage, CustomMessage, CustomMessageTimeout, MaxDistThreads, " +
                "APMType, APMFrequency, APMPeriodicPeriod, OSDowngrade, ClientDowngrade, DiscoveryRetries, DiscoveryTimeout, " +
                "SubnetBroadcastTimeout, IsSubnetBroadcastDisabled, IsDNSWINSLookupDisabled, DiscoveryMethod, SADPercentage) VALUES (" +
                iMulticastOptions_Idn.ToString() + ", " + iType.ToString() + ", ?, ?, " + iBandwidthOptions.ToString() + 
                ", " + iHideAllFeedback.ToString() + ", " + iAllowCancel.ToString() + ", " + iShowFullUI.ToString() +
                ", " + iOnlyDownloadFromPeer.ToString() + ", " + iUseDynamicBandwidth.ToString() + ", " + iMinDynamicBandwidth.ToString() +
                ", " + iPeerPacketDelay.ToString() + ", " + iSourcePacketDelay.ToString() + ", " + iRebootOption.ToString() + ", " +
                iDelayUntilLogin.ToString() + ", " + iAllowUserDelay.ToString() + ", " + iUseCustomMessage.ToString() + ", ?, " +
                iCustomMessageTimeout.ToString() + ", " + iMaxDistThreads.ToString() + ", " + iAPMType.ToString() + ", " +
                iAPMFrequency.ToString() + ", " + iAPMPeriodicPeriod.ToString() + ", " + iOSDowngrade.ToString() + ", " +
                iClientDowngrade.ToString() + ", " + iDiscoveryRetries.ToString() + ", " + iDiscoveryTimeout.ToString() + ", " +
                iSubnetBroadcastTimeout.ToString() + ", " + iIsSubnetBroadcastDisabled.ToString() + ", " + iIsDNSWINSLookupDisabled.ToString()
                + ", " + iDiscoveryMethod.ToString() + ", " + iSADPercentage.ToString() +")";

                // The three parameters follow the placeholder order in both insert forms: Name,
                // then Description, then CustomMessage.
                if (Execute_Param(qry, new string[] { "Name", "Description", "CustomMessage"}, new string[] { sName, sDescription, sCustomMessage}))
                {
                    qry = "SELECT DeliveryMethod_Idn FROM DeliveryMethod WHERE Name = ?";
                    // Reads the new row back by Name. An exception here is not caught in this
                    // method.
                    iDMIDN = Convert.ToInt32(Get_Single_Value_Param(qry, "Name", sName));
                }
            }

            // The key of the existing or newly inserted row, or -1.
            return iDMIDN;
        }
    }
}
