/*
 * Adds APM policy, target, user and status rows and scheduled-task rows (executables,
 * configurations, tasks, marshaled data, task objects) to the management database. All Add methods
 * but AddTask and AddApmTaskObjects first look the row up by its key and insert only when that
 * lookup or the int conversion of its result throws, then read the new id back by the same key,
 * since Execute_Param only reports success. On Oracle, an insert into a table with its own id
 * column gives that column 0 and dates pass through TO_DATE with 'yyyy-MM-DD HH24:MI:SS'; the
 * other inserts leave the id out and pass the date string as given. Returned ids feed later calls:
 * AddScheduleExe's LD_SCHEDULE_EXE id goes to AddTaskConfig, its LD_TASK_CONFIG id to AddTask, and
 * the policy and user ids to AddAPMTGUser.
 */
using System;
using System.Data.Odbc;
using Microsoft.Win32;

namespace DorteRen.Database
{
    /// <summary>
    /// Derived database instance for MP 11.0.0
    /// </summary>
    public partial class SingleDatabase : SolneNix.QuabeRex.QuabeRex
    {

        /// <summary>
        /// Finds or adds an APM_POLICY_USERS row for a user name and object type and gives its id,
        /// or NOT_EXIST when the insert fails. iType NOT_EXIST stands for a null OBJECT_TYPE; any
        /// other value is written into the SQL as a number, e.g. 3 gives "OBJECT_TYPE  = 3".
        /// </summary>
        public int AddAPMUser(string sName, int iType)
        {
            int iIdn = NOT_EXIST;

            // sError holds SQL text throughout, not a message; only USER_NAME is a parameter.
            string sError = "SELECT APM_POLICY_USERS_IDN FROM APM_POLICY_USERS WHERE USER_NAME = ? AND OBJECT_TYPE ";
            if (iType == NOT_EXIST)
                sError += " IS NULL";
            else
                sError += " = " + iType.ToString();

            try
            {
                // An exception here, from the lookup or from converting its result to int, is what
                // sends control to the insert below; a found row's id is returned as is.
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sError, "USER_NAME", sName));
            }
            catch
            {
                // On Oracle the id column is named and given 0; elsewhere it is left out of the
                // column list.
                if (IsOracle)
                    sError = "INSERT INTO APM_POLICY_USERS(APM_POLICY_USERS_IDN, USER_NAME, OBJECT_TYPE) VALUES (0, ?, ";
                else
                    sError = "INSERT INTO APM_POLICY_USERS(USER_NAME, OBJECT_TYPE) VALUES (?, ";

                if (iType == NOT_EXIST)
                    sError += " NULL)";
                else
                    sError += iType.ToString() +")";

                // If the insert fails, iIdn stays NOT_EXIST; an exception from the re-read below
                // is not caught here and reaches the caller.
                if (Execute_Param(sError, "USER_NAME", sName))
                {
                    // The id is read back with the same name and type test the lookup used.
                    sError = "SELECT APM_POLICY_USERS_IDN FROM APM_POLICY_USERS WHERE USER_NAME = ? AND OBJECT_TYPE ";
                    if (iType == NOT_EXIST)
                        sError += " IS NULL";
                    else
                        sError += " = " + iType.ToString();

                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sError, "USER_NAME", sName));
                }
            }

            return iIdn;
        } // End of AddAPMUser function


        /// <summary>
        /// Finds or adds an APM_TG_POLICIES row keyed by name and creation date and gives its id,
        /// or -1 when the insert fails. With bOverwrite, a found row gets its columns other than
        /// the name set from the arguments; the update's result is ignored and the found id is
        /// returned.
        /// </summary>
        public int AddAPMTGPolicy(bool bOverwrite, int iPolicyCfg, string sName, string sDate, int iType, int iFreq, int iInterval, int iTargetType, int iLDAPQuery, int iMachQuery, int iGroup, int iUser)
        {
            int iIdn = -1;

            // On other databases sDate is matched as given; on Oracle TO_DATE reads it with
            // 'yyyy-MM-DD HH24:MI:SS', so the string must be year-month-day followed by a 24-hour
            // time.
            string cmdstring = "SELECT APM_TG_POLICIES_IDN FROM APM_TG_POLICIES WHERE POLICY_TG_NAME = ? AND POLICY_TG_DATE_CREATED = ?";
            try
            {
                if (IsOracle)
                {
                    cmdstring = "SELECT APM_TG_POLICIES_IDN FROM APM_TG_POLICIES WHERE POLICY_TG_NAME = ? AND POLICY_TG_DATE_CREATED = TO_DATE(?,'yyyy-MM-DD HH24:MI:SS')";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, new string[] { "POLICY_TG_NAME", "POLICY_TG_DATE_CREATED" }, new string[] { sName, sDate }));
                }
                else
                {
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, new string[] { "POLICY_TG_NAME", "POLICY_TG_DATE_CREATED" }, new string[] { sName, sDate }));
                }

                // Without bOverwrite an existing policy is returned untouched.
                if (bOverwrite)
                {
                    if (IsOracle)
                    {
                        // Only the date goes as a parameter; the integer arguments and the found
                        // id are written into the SQL text.
                        cmdstring = "UPDATE APM_TG_POLICIES SET APM_POLICY_CFG_IDN = " + iPolicyCfg.ToString() +
                        ", POLICY_TG_DATE_CREATED = TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " +
                            " POLICY_TG_TYPE = " + iType.ToString() + ", POLICY_TG_FREQUENCY = " + iFreq.ToString() +
                        ", POLICY_TG_INTERVAL = " + iInterval.ToString() +
                            ", TARGET_TYPE = " + iTargetType.ToString() + ", LDAP_QUERY_DBID = " + iLDAPQuery.ToString() +
                        ", MACH_QUERY_DBID = " + iMachQuery.ToString() + ", " +
                            " DEVICE_GROUP_DBID = " + iGroup.ToString() + ", CONSOLEUSER_IDN = " + iUser.ToString() +
                            " WHERE APM_TG_POLICIES_IDN = " + iIdn.ToString();
                        Execute_Param(cmdstring, "POLICY_TG_DATE_CREATED", sDate);
                    }
                    else
                    {
                        cmdstring = "UPDATE APM_TG_POLICIES SET APM_POLICY_CFG_IDN = " + iPolicyCfg.ToString() +
                        ", POLICY_TG_DATE_CREATED = ?, " +
                            " POLICY_TG_TYPE = " + iType.ToString() + ", POLICY_TG_FREQUENCY = " + iFreq.ToString() +
                        ", POLICY_TG_INTERVAL = " + iInterval.ToString() +
                            ", TARGET_TYPE = " + iTargetType.ToString() + ", LDAP_QUERY_DBID = " + iLDAPQuery.ToString() +
                        ", MACH_QUERY_DBID = " + iMachQuery.ToString() + ", " +
                            " DEVICE_GROUP_DBID = " + iGroup.ToString() + ", CONSOLEUSER_IDN = " + iUser.ToString() +
                            " WHERE APM_TG_POLICIES_IDN = " + iIdn.ToString();
                        Execute_Param(cmdstring, "POLICY_TG_DATE_CREATED", sDate);
                    }
                }
            }
            catch
            {
                // Reached when the lookup throws, taken as no such policy; name and date are the
                // two parameters, in the order of their ? marks.
                if (IsOracle)
                {
                    cmdstring = "INSERT INTO APM_TG_POLICIES(APM_TG_POLICIES_IDN, APM_POLICY_CFG_IDN , POLICY_TG_NAME, POLICY_TG_DATE_CREATED, POLICY_TG_TYPE, POLICY_TG_FREQUENCY, POLICY_TG_INTERVAL, TARGET_TYPE, LDAP_QUERY_DBID, MACH_QUERY_DBID, DEVICE_GROUP_DBID, CONSOLEUSER_IDN) VALUES (0, " +
                        iPolicyCfg.ToString() + ", ?, TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " +
                        iType.ToString() + ", " +
                        iFreq.ToString() + ", " + iInterval.ToString() + ", " + iTargetType.ToString() +
                        ", " + iLDAPQuery.ToString() + ", " + iMachQuery.ToString() + ", " + iGroup.ToString() + "," +
                        iUser.ToString() + ")";
                    if (Execute_Param(cmdstring, new string[] { "POLICY_TG_NAME", "POLICY_TG_DATE_CREATED" }, new string[] { sName, sDate }))
                    {
                        // The new id is found again by name and date, the same key the lookup
                        // used.
                        cmdstring = "SELECT APM_TG_POLICIES_IDN FROM APM_TG_POLICIES WHERE POLICY_TG_NAME = ? AND POLICY_TG_DATE_CREATED = TO_DATE(?,'yyyy-MM-DD HH24:MI:SS')";
                        iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, new string[] { "POLICY_TG_NAME", "POLICY_TG_DATE_CREATED" }, new string[] { sName, sDate }));
                    }
                }
                else
                {
                    cmdstring = "INSERT INTO APM_TG_POLICIES(APM_POLICY_CFG_IDN , POLICY_TG_NAME, POLICY_TG_DATE_CREATED, POLICY_TG_TYPE, POLICY_TG_FREQUENCY, POLICY_TG_INTERVAL, TARGET_TYPE, LDAP_QUERY_DBID, MACH_QUERY_DBID, DEVICE_GROUP_DBID, CONSOLEUSER_IDN) VALUES (" +
                        iPolicyCfg.ToString() + ", ?, ?, " +
                        iType.ToString() + ", " +
                        iFreq.ToString() + ", " + iInterval.ToString() + ", " + iTargetType.ToString() +
                        ", " + iLDAPQuery.ToString() + ", " + iMachQuery.ToString() + ", " + iGroup.ToString() + "," +
                        iUser.ToString() + ")";
                    if (Execute_Param(cmdstring, new string[] { "POLICY_TG_NAME", "POLICY_TG_DATE_CREATED" }, new string[] { sName, sDate }))
                    {
                        cmdstring = "SELECT APM_TG_POLICIES_IDN FROM APM_TG_POLICIES WHERE POLICY_TG_NAME = ? AND POLICY_TG_DATE_CREATED = ?";
                        iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, new string[] { "POLICY_TG_NAME", "POLICY_TG_DATE_CREATED" }, new string[] { sName, sDate }));
                    }
                }
            }

            return iIdn;
        } // End of AddAPMTGPolicy function

        /// <summary>
        /// Links a device to a target policy in APM_POL_TG_MACHS. The device id is turned into a
        /// computer id first, and -1 from that lookup gives false and adds nothing. An existing
        /// link gives true; otherwise the insert's result is returned.
        /// </summary>
        public bool AddAPMMachs(int iTGPol, string sDeviceId)
        {
            int iCompIdn = GetComputerIdnByDeviceId2(sDeviceId);
            if (iCompIdn == -1)
                return false;

            int iIdn = -1;

            string sError = "SELECT APM_TG_POLICIES_IDN FROM APM_POL_TG_MACHS WHERE APM_TG_POLICIES_IDN = " +
                iTGPol.ToString() + " AND OBJECT_ROOT_IDN = " + iCompIdn.ToString();

            try
            {
                // Get_SingleValue takes finished SQL with no parameters; both ids are already in
                // the text.
                iIdn = Convert.ToInt32(Get_SingleValue(sError));
            }
            catch
            {
                sError = "INSERT INTO APM_POL_TG_MACHS(APM_TG_POLICIES_IDN, OBJECT_ROOT_IDN) VALUES (" +
                    iTGPol.ToString() + ", " + iCompIdn.ToString() + ")";
                return Execute_Statement(sError);
            }

            return true;
        }

        /// <summary>
        /// Links a policy user (an APM_POLICY_USERS id, as AddAPMUser gives) to a target policy (an
        /// APM_TG_POLICIES id, as AddAPMTGPolicy gives); true when the link exists or the insert
        /// succeeds.
        /// </summary>
        public bool AddAPMTGUser(int iTGPol, int iUser)
        {
            int iIdn = -1;

            string sError = "SELECT APM_TG_POLICIES_IDN FROM APM_POL_TG_USERS WHERE APM_TG_POLICIES_IDN = " +
                iTGPol.ToString() + " AND APM_POLICY_USERS_IDN = " + iUser.ToString();

            try
            {
                iIdn = Convert.ToInt32(Get_SingleValue(sError));
            }
            catch
            {
                sError = "INSERT INTO APM_POL_TG_USERS(APM_TG_POLICIES_IDN, APM_POLICY_USERS_IDN) VALUES (" +
                    iTGPol.ToString() + ", " + iUser.ToString() + ")";
                return Execute_Statement(sError);
            }

            return true;
        }

        /// <summary>
        /// Records a policy status for a configuration, device and user. An existing row for that
        /// triple gives true without changing its date or status, so only the first status for the
        /// triple is stored; -1 from the device lookup gives false.
        /// </summary>
        public bool AddAPMStatus(int iPolCfg, string sDeviceId, int iUser, string sDate, int iStatus)
        {
            int iCompIdn = GetComputerIdnByDeviceId2(sDeviceId);
            if (iCompIdn == -1)
                return false;

            int iIdn = -1;

            string sError = "SELECT APM_POLICY_STATUS_IDN FROM APM_POLICY_STATUS WHERE APM_POLICY_CFG_IDN = " +
                iPolCfg.ToString() + " AND OBJECT_ROOT_IDN = " + iCompIdn.ToString() + " AND APM_POLICY_USERS_IDN = " + iUser.ToString();

            try
            {
                iIdn = Convert.ToInt32(Get_SingleValue(sError));
            }
            catch
            {
                // The status date is the only parameter; on Oracle it passes through TO_DATE with
                // the same pattern as the policy dates.
                if (IsOracle)
                {
                    sError = "INSERT INTO APM_POLICY_STATUS(APM_POLICY_STATUS_IDN, APM_POLICY_CFG_IDN, OBJECT_ROOT_IDN, APM_POLICY_USERS_IDN, STATUS_DATE, POLICY_STATUS) VALUES (0, " +
                        iPolCfg.ToString() + ", " + iCompIdn.ToString() + "," + iUser.ToString() + ", TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " + iStatus.ToString() + ")";
                    return Execute_Param(sError, "STATUS_DATE", sDate);
                }
                else
                {
                    sError = "INSERT INTO APM_POLICY_STATUS(APM_POLICY_CFG_IDN, OBJECT_ROOT_IDN, APM_POLICY_USERS_IDN, STATUS_DATE, POLICY_STATUS) VALUES (" +
                        iPolCfg.ToString() + ", " + iCompIdn.ToString() + "," + iUser.ToString() + ", ?, " + iStatus.ToString() + ")";
                    return Execute_Param(sError, "STATUS_DATE", sDate);
                }
            }

            return true;
        }

        /// <summary>
        /// Finds or adds an ApmTaskMarshaledData row keyed by Identifier and gives its id, or -1
        /// when the insert fails. An existing row keeps its stored node type, optional flag and
        /// data; iOptional is written into the SQL as a number.
        /// </summary>
        public int AddApmTaskMarshaledData(string sIdentifier, string sNodeType, int iOptional, byte[] bMarshData)
        {
            int iIdn = -1;
            string sCmd = "SELECT ApmTaskMarshaledData_Idn FROM ApmTaskMarshaledData WHERE Identifier = ?";
            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(sCmd, "Identifier", sIdentifier));
            }
            catch
            {
                if (IsOracle)
                {
                    // With no data on Oracle the MarshaledData column is left out of the insert,
                    // and this branch returns on its own without reaching the shared insert below.
                    if (bMarshData == null) // Blob insert problem
                    {
                        sCmd = "INSERT INTO ApmTaskMarshaledData(ApmTaskMarshaledData_Idn, Identifier, NodeType, OptionalNode) VALUES (0, ?, ?, " +
                            iOptional.ToString() + ")";
                        if (Execute_Param(sCmd, new string[] { "Identifier", "NodeType" }, new object[] { sIdentifier, sNodeType }))
                        {
                            sCmd = "SELECT ApmTaskMarshaledData_Idn FROM ApmTaskMarshaledData WHERE Identifier = ?";
                            iIdn = Convert.ToInt32(Get_Single_Value_Param(sCmd, "Identifier", sIdentifier));
                        }
                        return iIdn;
                    }
                    else
                    {
                        sCmd = "INSERT INTO ApmTaskMarshaledData(ApmTaskMarshaledData_Idn, Identifier, NodeType, OptionalNode, MarshaledData) VALUES (0, ?, ?, " +
                            iOptional.ToString() + ", ?)";
                    }
                }
                else
                    sCmd = "INSERT INTO ApmTaskMarshaledData(Identifier, NodeType, OptionalNode, MarshaledData) VALUES (?, ?, " +
                        iOptional.ToString() + ", ?)";

                // The three parameters fill the ? marks in order: identifier, node type, then the
                // bytes.
                if (Execute_Param(sCmd, new string[] { "Identifier", "NodeType", "MarshaledData" }, new object[] { sIdentifier, sNodeType, bMarshData }))
                {
                    sCmd = "SELECT ApmTaskMarshaledData_Idn FROM ApmTaskMarshaledData WHERE Identifier = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sCmd, "Identifier", sIdentifier));
                }

            }

            return iIdn;
        } // End of AddApmTaskMarshaledData function

        /// <summary>
        /// Adds an ApmTaskObjects row tying a task (LD_TASK id) to a marshaled-data id and a parent
        /// object id, with no check for an existing row, so each call adds a row; gives the
        /// insert's result.
        /// </summary>
        public bool AddApmTaskObjects(int iTaskIdn, int iMarshIdn, int iParent)
        {
            string cmd = "";

            if (IsOracle)
                cmd += "INSERT INTO ApmTaskObjects(ApmTaskObjects_Idn, LD_TASK_IDN, ApmTaskMarshaledData_Idn, ApmTaskParentObject_Idn) VALUES(0, " +
                    iTaskIdn.ToString() + ", " + iMarshIdn.ToString() + ", " + iParent.ToString() + ")";
            else
                cmd += "INSERT INTO ApmTaskObjects(LD_TASK_IDN, ApmTaskMarshaledData_Idn, ApmTaskParentObject_Idn) VALUES(" + iTaskIdn.ToString() +
                    ", " + iMarshIdn.ToString() + ", " + iParent.ToString() + ")";

            return Execute_Statement(cmd);
        } // End of AddApmTaskObjects function


        /// <summary>
        /// Finds or adds an LD_SCHEDULE_EXE row by EXE_NAME and gives its id, or NOT_EXIST when the
        /// insert fails. A found row is returned as stored: its UNC and CLSID are neither compared
        /// nor updated.
        /// </summary>
        public int AddScheduleExe(string sName, string sUNC, string sCLSID)
        {
            int iIdn = NOT_EXIST;
            string cmdstring = "SELECT LD_SCHEDULE_EXE_IDN FROM LD_SCHEDULE_EXE WHERE EXE_NAME = ?";

            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, "EXE_NAME", sName));
            }
            catch
            {
                if (IsOracle)
                    cmdstring = "INSERT INTO LD_SCHEDULE_EXE(LD_SCHEDULE_EXE_IDN, EXE_NAME, EXE_UNC, EXE_CLSID) VALUES (0, ?, ?, ?)";
                else
                    cmdstring = "INSERT INTO LD_SCHEDULE_EXE(EXE_NAME, EXE_UNC, EXE_CLSID) VALUES (?, ?, ?)";

                // The values follow the ? marks in order, name, UNC, CLSID, for both the Oracle
                // and the other insert.
                if (Execute_Param(cmdstring,
                    new string[] { "EXE_NAME", "EXE_UNC", "EXE_CLSID" },
                    new string[] { sName, sUNC, sCLSID }))
                {
                    cmdstring = "SELECT LD_SCHEDULE_EXE_IDN FROM LD_SCHEDULE_EXE WHERE EXE_NAME = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, "EXE_NAME", sName));
                }
            }

            return iIdn;
        } // End of AddScheduleExe function

        /// <summary>
        /// Same find-or-insert by EXE_NAME as the three-argument form, also storing the assembly
        /// and class columns; the seven extra values are ignored when the name already exists.
        /// </summary>
        public int AddScheduleExe(string sName, string sUNC, string sCLSID, string sIgsClass, string sIgsClClass,
            string sIgsSerAss, string sIgsSerClass, string sThClAss, string sThClClass, string sThClId)
        {
            int iIdn = NOT_EXIST;
            string cmdstring = "SELECT LD_SCHEDULE_EXE_IDN FROM LD_SCHEDULE_EXE WHERE EXE_NAME = ?";

            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, "EXE_NAME", sName));
            }
            catch
            {
                if (IsOracle)
                    cmdstring = "INSERT INTO LD_SCHEDULE_EXE(LD_SCHEDULE_EXE_IDN, EXE_NAME, EXE_UNC, EXE_CLSID, IGSCLIENT_ASSEMBLY, IGSCLIENT_CLASS, IGSSERVER_ASSEMBLY, IGSSERVER_CLASS, STHClientAssembly, STHClientClass, STHServerClassId) VALUES (0, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
                else
                    cmdstring = "INSERT INTO LD_SCHEDULE_EXE(EXE_NAME, EXE_UNC, EXE_CLSID, IGSCLIENT_ASSEMBLY, IGSCLIENT_CLASS, IGSSERVER_ASSEMBLY, IGSSERVER_CLASS, STHClientAssembly, STHClientClass, STHServerClassId) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

                // The ten values pair with the ten ? marks in column order, so a new column must
                // go into the SQL, the names array and the values array at the same position.
                if (Execute_Param(cmdstring,
                    new string[] { "EXE_NAME", "EXE_UNC", "EXE_CLSID", "IGSCLIENT_ASSEMBLY", "IGSCLIENT_CLASS", "IGSSERVER_ASSEMBLY", "IGSSERVER_CLASS", "STHClientAssembly", "STHClientClass", "STHServerClassId" },
                    new string[] { sName, sUNC, sCLSID, sIgsClass, sIgsClClass, sIgsSerAss, sIgsSerClass, sThClAss, sThClClass, sThClId }))
                {
                    cmdstring = "SELECT LD_SCHEDULE_EXE_IDN FROM LD_SCHEDULE_EXE WHERE EXE_NAME = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, "EXE_NAME", sName));
                }
            }

            return iIdn;
        } // End of AddScheduleExe function

        /// <summary>
        /// Finds or adds an LD_TASK_CONFIG row keyed by name and executable id (an LD_SCHEDULE_EXE
        /// id, as AddScheduleExe gives) and gives its id, or -1 when the insert fails. The same
        /// name under another executable makes a separate row.
        /// </summary>
        public int AddTaskConfig(int iSchedExe, string sName, byte[] bParams)
        {
            int iIdn = -1;
            // The executable id is written into the SQL text; only CFG_NAME is a parameter.
            string cmdstring = "SELECT LD_TASK_CONFIG_IDN FROM LD_TASK_CONFIG WHERE CFG_NAME = ? AND LD_SCHEDULE_EXE_IDN = " + iSchedExe.ToString();

            try
            {
                iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, "CFG_NAME", sName));
            }
            catch
            {
                if (IsOracle)
                {
                    // When this NULL insert fails, control falls through to the general Oracle
                    // insert below, which passes the null array as its second parameter.
                    if (bParams == null) // Blob insert problem
                    {
                        cmdstring = "INSERT INTO LD_TASK_CONFIG(LD_TASK_CONFIG_IDN, LD_SCHEDULE_EXE_IDN, CFG_NAME, CFG_PARAMS) VALUES (0, " +
                            iSchedExe.ToString() + ", ?, NULL)";
                        if (Execute_Param(cmdstring, new string[] { "CFG_NAME" }, new object[] { sName }))
                        {
                            cmdstring = "SELECT LD_TASK_CONFIG_IDN FROM LD_TASK_CONFIG WHERE CFG_NAME = ? AND LD_SCHEDULE_EXE_IDN = " + iSchedExe.ToString();
                            iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, "CFG_NAME", sName));
                            return iIdn;
                        }
                    }

                    cmdstring = "INSERT INTO LD_TASK_CONFIG(LD_TASK_CONFIG_IDN, LD_SCHEDULE_EXE_IDN, CFG_NAME, CFG_PARAMS) VALUES (0, " +
                        iSchedExe.ToString() + ", ?, ?)";
                }
                else
                    cmdstring = "INSERT INTO LD_TASK_CONFIG(LD_SCHEDULE_EXE_IDN, CFG_NAME, CFG_PARAMS) VALUES (" +
                        iSchedExe.ToString() + ", ?, ?)";

                // Parameters in order: the configuration name, then the bytes of CFG_PARAMS.
                if (Execute_Param(cmdstring, new string[] { "CFG_NAME", "CFG_PARAMS" }, new object[] { sName, bParams }))
                {
                    cmdstring = "SELECT LD_TASK_CONFIG_IDN FROM LD_TASK_CONFIG WHERE CFG_NAME = ? AND LD_SCHEDULE_EXE_IDN = " + iSchedExe.ToString();
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, "CFG_NAME", sName));
                }
            }

            return iIdn;
        } // End of AddTaskConfig function

        /// <summary>
        /// Adds a vendor and title alias unless one exists for the original vendor and title; true
        /// when found or inserted. A null or empty original title is looked up as OriginalTitle IS
        /// NULL, with only the vendor as parameter.
        /// </summary>
        public bool AddAlias(string sOriginalVendor, string sOriginalTitle, string sNewVendor, string sNewTitle)
        {
            int iIdn = -1;

            bool bTitleUsed = (sOriginalTitle != null && sOriginalTitle.Length > 0);

            string cmdstring = "SELECT Alias_Idn FROM Alias WHERE OriginalVendor = ? AND OriginalTitle ";
            if (!bTitleUsed)
                cmdstring += " IS NULL";
            else
                cmdstring += " = ?";

            try
            {
                // The parameter lists differ because the IS NULL form has one ? mark and the other
                // form has two.
                if (bTitleUsed)
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, new string[] { "OriginalVendor", "OriginalTitle" }, new string[] { sOriginalVendor, sOriginalTitle }));
                else
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(cmdstring, new string[] { "OriginalVendor" }, new string[] { sOriginalVendor }));

                return true;
            }
            catch
            {
                if (IsOracle)
                {
                    cmdstring = "INSERT INTO Alias(Alias_Idn, OriginalVendor, OriginalTitle, NewVendor, NewTitle) VALUES (0, ?, ?, ?, ?)";
                }
                else
                    cmdstring = "INSERT INTO Alias(OriginalVendor, OriginalTitle, NewVendor, NewTitle) VALUES (?, ?, ?, ?)";

                // All four strings are parameters, in the order vendor, title, new vendor, new
                // title; the original title is passed as given, null or empty.
                return Execute_Param(cmdstring, new string[] { "OriginalVendor", "OriginalTitle", "NewVendor", "NewTitle" }, new string[] { sOriginalVendor, sOriginalTitle, sNewVendor, sNewTitle });
            }

        } // End of AddAlias function

        /// <summary>
        /// Inserts an LD_TASK row with no check for an existing one and gives its id, or -1 when
        /// the insert fails. Five strings are parameters, in order name, next start, last modified,
        /// last start and last end; on Oracle the four dates pass through TO_DATE with 'yyyy-MM-DD
        /// HH24:MI:SS'. Every integer argument is written into the SQL as a number.
        /// </summary>
        public int AddTask(string sName, int iConfigIdn, int iStatus, int iWake, string sNext, string sLastMod, string sLastStart, string sLastEnd,
            int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried, int iUser, int iDeliveryMethodIdn, int iPackageIdn, int iRescheduleType,
            int iQueryIdn, int iQueryType, int iIsPublic)
        {
            int iIdn = -1;

            string sError = "";
            if (IsOracle)
            {
                sError = "INSERT INTO LD_TASK(LD_TASK_IDN, TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, " +
                " LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, " +
                " DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC) VALUES (0, ?, " +
                iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() +
                ", TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " +
                "TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " + iLastStatus.ToString() + ", " +
                iDayWeek.ToString() + ", " + iDayMonth.ToString() + ", " + iRetries.ToString() +
                ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() +
                ", " + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ")";

                if (Execute_Param(sError, new string[] { "TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END" },
                    new string[] { sName, sNext, sLastMod, sLastStart, sLastEnd }))
                {
                    // Task names need not be unique, so the row of that name with the highest id
                    // is taken: with two tasks of the same name at ids 7 and 12, MAX gives 12.
                    sError = "SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sError, "TASK_NAME", sName));
                }
            }
            else
            {
                sError = "INSERT INTO LD_TASK(TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, " +
                " LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, " +
                " DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC) VALUES (?, " +
                iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() +
                ", ?, ?, " +
                "?, ?, " + iLastStatus.ToString() + ", " +
                iDayWeek.ToString() + ", " + iDayMonth.ToString() + ", " + iRetries.ToString() +
                ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() +
                ", " + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() + ")";

                if (Execute_Param(sError, new string[] { "TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END" },
                    new string[] { sName, sNext, sLastMod, sLastStart, sLastEnd }))
                {
                    sError = "SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sError, "TASK_NAME", sName));
                }
            }

            return iIdn;
        } // End of AddTask function


        /// <summary>
        /// Same insert as the twenty-argument AddTask plus the user and common custom-group ids, a
        /// skeleton value and a processing checkpoint, with the same highest-id read-back by name.
        /// </summary>
        public int AddTask(string sName, int iConfigIdn, int iStatus, int iWake, string sNext, string sLastMod, string sLastStart, string sLastEnd,
            int iLastStatus, int iDayWeek, int iDayMonth, int iRetries, int iTried, int iUser, int iDeliveryMethodIdn, int iPackageIdn, int iRescheduleType,
            int iQueryIdn, int iQueryType, int iIsPublic, int iUserGroup, int iCommonGroup, int iSkeleton, DateTime dCheck)
        {
            int iIdn = -1;

            string sError = "";
            object objSkeleton = null;
            object objCheck = null;
            // A skeleton value of 0 or less is stored as NULL, e.g. 0 gives NULL and 2 gives 2.
            if (iSkeleton > 0)
                objSkeleton = iSkeleton;
            // DateTime.MinValue, which is also default(DateTime), stores a NULL checkpoint; any
            // later time is passed as a DateTime parameter.
            if (dCheck > DateTime.MinValue)
                objCheck = dCheck;
            if (IsOracle)
            {
                sError = "INSERT INTO LD_TASK(LD_TASK_IDN, TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, " +
                " LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, " +
                " DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC, " +
                " USER_CUSTOMGROUP_IDN, COMMON_CUSTOMGROUP_IDN, SKELETON_COMPLETE, PROCESSING_CHECKPOINT) VALUES (0, ?, " +
                iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() +
                ", TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " +
                "TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), TO_DATE(?,'yyyy-MM-DD HH24:MI:SS'), " + iLastStatus.ToString() + ", " +
                iDayWeek.ToString() + ", " + iDayMonth.ToString() + ", " + iRetries.ToString() +
                ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() +
                ", " + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() +
                ", " + iUserGroup.ToString() + ", " + iCommonGroup.ToString() +
                ", ?, ?)";

                // Seven parameters fill the ? marks in order; the last two may be null, for the
                // NULL skeleton and checkpoint.
                if (Execute_Param(sError, new string[] { "TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END",
                    "SKELETON_COMPLETE", "PROCESSING_CHECKPOINT" },
                    new object[] { sName, sNext, sLastMod, sLastStart, sLastEnd, objSkeleton, objCheck }))
                {
                    sError = "SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sError, "TASK_NAME", sName));
                }
            }
            else
            {
                sError = "INSERT INTO LD_TASK(TASK_NAME, LD_TASK_CONFIG_IDN, TASK_STATUS, TASK_WAKE_MACHINES, NEXT_START, LAST_MODIFIED, " +
                " LAST_START, LAST_END, LAST_STATUS, DAY_WEEK_FLAGS, DAY_MONTH_FLAGS, MAX_RETRIES, TIMES_TRIED, CONSOLEUSER_IDN, " +
                " DELIVERYMETHOD_IDN, PACKAGE_IDN, RESCHEDULE_TYPE, QUERY_IDN, QUERY_TYPE, ISPUBLIC, " +
                " USER_CUSTOMGROUP_IDN, COMMON_CUSTOMGROUP_IDN, SKELETON_COMPLETE, PROCESSING_CHECKPOINT) VALUES (?, " +
                iConfigIdn.ToString() + ", " + iStatus.ToString() + ", " + iWake.ToString() +
                ", ?, ?, " +
                "?, ?, " + iLastStatus.ToString() + ", " +
                iDayWeek.ToString() + ", " + iDayMonth.ToString() + ", " + iRetries.ToString() +
                ", " + iTried.ToString() + ", " + iUser.ToString() + ", " + iDeliveryMethodIdn.ToString() + ", " + iPackageIdn.ToString() +
                ", " + iRescheduleType.ToString() + ", " + iQueryIdn.ToString() + ", " + iQueryType.ToString() + "," + iIsPublic.ToString() +
                ", " + iUserGroup.ToString() + ", " + iCommonGroup.ToString() +
                ", ?, ?)";

                if (Execute_Param(sError, new string[] { "TASK_NAME", "NEXT_START", "LAST_MODIFIED", "LAST_START", "LAST_END",
                    "SKELETON_COMPLETE", "PROCESSING_CHECKPOINT" },
                    new object[] { sName, sNext, sLastMod, sLastStart, sLastEnd, objSkeleton, objCheck }))
                {
                    sError = "SELECT MAX(LD_TASK_IDN) FROM LD_TASK WHERE TASK_NAME = ?";
                    iIdn = Convert.ToInt32(Get_Single_Value_Param(sError, "TASK_NAME", sName));
                }
            }

            return iIdn;
        } // End of AddTask function

    } // End of SingleDatabase class
}
