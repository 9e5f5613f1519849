/*
 * Writes task, device, dashboard and configuration rows through the SQL helpers of the QuabeRex
 * base class, mostly with a look-up-then-insert pattern: a SELECT on the identifying columns runs
 * inside try, and when converting its result with Convert.ToInt32 throws, the catch block builds
 * and runs an INSERT instead. Most inserts come in two forms chosen by IsOracle: the Oracle form
 * names the id column and passes 0 for it, while the other form leaves the id column out. Methods
 * that return an int id read it back after the insert, either with the same lookup or with MAX
 * over the id column filtered by the values just written, and return -1 when the insert reports
 * failure. Caller strings travel as ? parameters whose name and value arrays are listed in the
 * order of the ? marks, while integers are concatenated into the SQL text. SaveViewState and
 * GetViewState are a separate pair that store byte arrays under a GUID key and purge entries older
 * than a timeout.
 */
using System;
using System.Data;

namespace DorteRen.Database
{
    // -- Database handler for Single system
    public partial class SingleDatabase : SolneNix.QuabeRex.QuabeRex
    {
        #region Adds

        // -- Add an LDAP target
        public bool AddLDAPTarget(int iApmUser, int iTask, string sDeviceId, int iLDAPType, int iLDAPIdn)
        {
            // -- Should only be a version 8 function
            if ((int)Version < 8)
                return false;

            string sStatement;
            // The device id is resolved to a computer row id before anything is written; -1 means
            // no match, and the method returns false without inserting. No duplicate check
            // follows, so two calls with the same values insert two target rows.
            int iComputer = GetComputerIdnByDeviceId2(sDeviceId);
            if (iComputer == -1)
                return false;

            // -- Add the target
            sStatement = "INSERT INTO LD_LDAP_TARGETS(APM_POLICY_USERS_IDN, LD_TASK_IDN, COMPUTER_IDN, LDAP_SOURCE_TYPE, LDAP_SOURCE_IDN) VALUES ( " + iApmUser.ToString() +
                ", " + iTask.ToString() + ", " + iComputer.ToString() + ", " + iLDAPType.ToString() + ", " + iLDAPIdn.ToString() + ")";
            // All five values are integers, so they are concatenated and no parameters are bound;
            // the method returns Execute_Statement's result as is.
            return Execute_Statement(sStatement);
        }


        // -- Add the SMTP settings of a task, unless the same settings already exist
        public bool AddLDTaskSMTP(int iTask, string sReplyEmail, int iSend, string sHost, int iPort, int iProtocol, string sUserName, string sPassword, int iUseSsl)
        {
            // ijnk only receives the lookup result and is not read afterwards; what matters is
            // whether the conversion throws.
            int ijnk = -1;
            // The same name and value arrays serve both the lookup and the insert, because both
            // statements place their four ? marks in the order ReplyEmail, Host, UserName,
            // Password; reordering one array without the SQL would bind values to the wrong
            // columns.
            string[] sNames = new string[] { "ReplyEmail", "Host", "UserName", "Password" };
            string[] sValues = new string[] { sReplyEmail, sHost, sUserName, sPassword };
            // A stored row counts as a match only when all nine columns are equal. Changing a
            // single value, for example the port from 25 to 587, makes the lookup find nothing, so
            // a second SMTP row is inserted for the same task.
            string sStatement = "SELECT LD_TASK_SMTP_IDN FROM LD_TASK_SMTP WHERE LD_TASK_IDN = " + iTask.ToString() + " AND ReplyEmail = ? AND SendUsing = " + iSend.ToString() +
                " AND Host = ? AND Port = " + iPort.ToString() + " AND AuthenticationProtocol = " + iProtocol.ToString() +
                " AND UserName = ? AND Password = ? AND UseSsl = " + iUseSsl.ToString();
            try
            {
                // If the lookup yields an empty string, Convert.ToInt32 throws FormatException and
                // control moves to the catch block; any other exception raised by the lookup takes
                // the same path to the insert.
                ijnk = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, sNames, sValues));
                // Returns true when matching settings are already stored, the same answer as a
                // successful insert, so callers cannot tell the two cases apart.
                return true;
            }
            catch // new entry
            {
                if (IsOracle)
                    sStatement = "INSERT INTO LD_TASK_SMTP(LD_TASK_SMTP_IDN, LD_TASK_IDN, ReplyEmail, SendUsing, Host, Port, AuthenticationProtocol, UserName, Password, UseSsl) VALUES (0, " +
                        iTask.ToString() + ", ?, " + iSend.ToString() + ", ?, " + iPort.ToString() + ", " + iProtocol.ToString() + ", ?, ?, " + iUseSsl.ToString() + ")";
                else
                    sStatement = "INSERT INTO LD_TASK_SMTP(LD_TASK_IDN, ReplyEmail, SendUsing, Host, Port, AuthenticationProtocol, UserName, Password, UseSsl) VALUES ( " +
                        iTask.ToString() + ", ?, " + iSend.ToString() + ", ?, " + iPort.ToString() + ", " + iProtocol.ToString() + ", ?, ?, " + iUseSsl.ToString() + ")";
                // The insert's success is the method's result; the new row's id is not read back.
                return Execute_Param(sStatement, sNames, sValues);
            }
        }


        /// <summary>
        /// Links a console user to a task unless that exact pair already exists; returns true when
        /// the link is found or inserted and false only when the insert fails.
        /// </summary>
        public bool AddLDTaskUser(int iTask, int iUser)
        {
            int ijnk = -1;
            // Both keys are integers, so the lookup is plain text with no parameters.
            string sStatement = "SELECT LD_TASK_IDN FROM LD_TASK_USER WHERE LD_TASK_IDN = "+iTask.ToString()+ " AND CONSOLEUSER_IDN = "+iUser.ToString();
            try
            {
                ijnk = System.Convert.ToInt32(Get_SingleValue(sStatement));
                return true;
            }
            catch // new entry
            {
                // LD_TASK_USER is written without an id column, so one statement serves every
                // database kind.
                sStatement = "INSERT INTO LD_TASK_USER(LD_TASK_IDN, CONSOLEUSER_IDN) VALUES (" + iTask.ToString() + ", " + iUser.ToString() + ")";
                return Execute_Statement(sStatement);
            }
        }


        // -- Add a BNF macro to a task
        public bool AddLDTaskBnfMacros(int iTask, string sMacro)
        {
            int ijnk = -1;
            // The macro text is bound as a parameter and must match exactly; an existing task and
            // macro pair returns true without writing.
            string sStatement = "SELECT LD_TASK_IDN FROM TaskBnfMacros WHERE LD_TASK_IDN = " + iTask.ToString() + " AND BnfMacros = ?";
            try
            {
                ijnk = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "BnfMacro", sMacro));
                return true;
            }
            catch // new entry
            {
                // Only the macro text is bound, to the single ? mark; the task id is concatenated.
                sStatement = "INSERT INTO TaskBnfMacros(LD_TASK_IDN, BnfMacros) VALUES (" + iTask.ToString() + ", ?)";
                return Execute_Param(sStatement, "BnfMacros", sMacro);
            }
        }


        // -- Add a trusted certificate for a device
        public bool AddTrustedCert(string sDeviceId, string sHash, string sCertKey, string sOrg, string sComputer, string sDate)
        {
            int ijnk = -1;
            // Uses GetComputerIdnByDeviceId and compares with NOT_EXIST, unlike the -1 check after
            // GetComputerIdnByDeviceId2 in the other device methods here.
            int iComputer = GetComputerIdnByDeviceId(sDeviceId);
            if (iComputer == NOT_EXIST)
                return false;

            // A certificate is identified by computer and hash only; a second call with the same
            // hash but a different key, organization or date returns true and leaves the stored
            // row unchanged.
            string sStatement = "SELECT TrustedCerts_Idn FROM TrustedCerts WHERE Computer_Idn = " + iComputer.ToString() + " AND Hash = ?";
            try
            {
                ijnk = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, new string[] { "Hash" }, new string[] { sHash }));
                return true;
            }
            catch // new entry
            {
                // The Oracle form supplies 0 for TrustedCerts_Idn; the other form omits the id
                // column.
                if (IsOracle)
                    sStatement = "INSERT INTO TrustedCerts(TrustedCerts_Idn, Computer_Idn, Hash, CertKey, Organization, Computer, Created) VALUES (0, " + iComputer.ToString() + ", ?, ?, ?, ?, ?)";
                else
                    sStatement = "INSERT INTO TrustedCerts(Computer_Idn, Hash, CertKey, Organization, Computer, Created) VALUES ( " + iComputer.ToString() + ", ?, ?, ?, ?, ?)";
                // Five names and values follow the order of the five ? marks; sDate is bound as a
                // string to Created.
                return Execute_Param(sStatement, new string[] { "Hash", "CertKey", "Organization", "Computer", "Created" },
                    new string[] { sHash, sCertKey, sOrg, sComputer, sDate });
            }
        }


        // -- Add a scheduled query to a task
        public bool AddScheduledQuery(int iTask, int iType, int iQuery)
        {
            int ijnk = -1;
            // All three keys are integers, so the duplicate check needs no parameters.
            string sStatement = "SELECT ScheduledQueries_Idn FROM ScheduledQueries WHERE LD_TASK_IDN = " + iTask.ToString() + " AND Query_Type = " + iType.ToString() +
                " AND Query_Idn = " + iQuery.ToString();
            try
            {
                ijnk = System.Convert.ToInt32(Get_SingleValue(sStatement));
                return true;
            }
            catch // new entry
            {
                if (IsOracle)
                    sStatement = "INSERT INTO ScheduledQueries(ScheduledQueries_Idn, LD_TASK_IDN, Query_Type, Query_Idn) VALUES (0, " + iTask.ToString() + ", " + iType.ToString() +
                        ", " + iQuery.ToString() + ")";
                else
                    sStatement = "INSERT INTO ScheduledQueries(LD_TASK_IDN, Query_Type, Query_Idn) VALUES (" + iTask.ToString() + ", " + iType.ToString() + ", " + iQuery.ToString() + ")";
                // Returns true both when the query was already scheduled and when this insert
                // succeeds.
                return Execute_Statement(sStatement);
            }
        }


        // -- Add a message for a return code, returns its id
        public int AddLDMessage(int iRetcode, string sMessage)
        {
            int iMessage = -1;
            // Messages are keyed by return code alone; the text takes no part in the lookup.
            string sStatement = "SELECT LD_MESSAGE_IDN FROM LD_MESSAGE WHERE MAC_RETCODE = " + iRetcode.ToString();
            try
            {
                // When a row exists its id is kept and sMessage is ignored, so calling again with
                // new text does not change the stored message.
                iMessage = System.Convert.ToInt32(Get_SingleValue(sStatement));
            }
            catch // new entry
            {
                if (IsOracle)
                    sStatement = "INSERT INTO LD_MESSAGE(LD_MESSAGE_IDN, MAC_RETCODE, MESSAGE) VALUES (0, " + iRetcode.ToString() + ", ?)";
                else
                    sStatement = "INSERT INTO LD_MESSAGE( MAC_RETCODE, MESSAGE) VALUES ( " + iRetcode.ToString() + ", ?)";
                // When the insert fails, iMessage stays -1.
                if (Execute_Param(sStatement, "MESSAGE", sMessage))
                {
                    // The id is read back with the same lookup. An exception thrown here is raised
                    // inside the catch block and therefore leaves the method.
                    sStatement = "SELECT LD_MESSAGE_IDN FROM LD_MESSAGE WHERE MAC_RETCODE = " + iRetcode.ToString();
                    iMessage = System.Convert.ToInt32(Get_SingleValue(sStatement));
                }
            }
            // Example: return code 5 already stored under id 12 gives 12; a new code gives the id
            // read back after the insert, or -1 if the insert failed.
            return iMessage;
        }


        // -- Add the command lines of a task, returns the new id
        public int AddApmCommand(int iTask, string sCmd70, string sCmd80, string sCmd85)
        {
            // Stays -1 when the insert fails.
            int iCommand = -1;
            string[] sNames = new string[] { "cmdLine70", "cmdLine80", "cmdLine85" };
            string[] sValues = new string[] { sCmd70, sCmd80, sCmd85 };
            string sStatement = "";
            if (IsOracle)
                sStatement = "INSERT INTO ApmCommandLines(ApmCommandLines_Idn, LD_TASK_IDN, cmdLine70, cmdLine80, cmdLine85) VALUES (0, " + iTask.ToString() + ", ?, ?, ?)";
            else
                sStatement = "INSERT INTO ApmCommandLines(LD_TASK_IDN, cmdLine70, cmdLine80, cmdLine85) VALUES (" + iTask.ToString() + ", ?, ?, ?)";

            // No duplicate check precedes the insert, so each call adds a row; the id is then
            // found by matching the values just written.
            if (Execute_Param(sStatement, sNames, sValues))
            {
                if (IsOracle)
                {
                    // On Oracle the read-back writes the values into the SQL text instead of
                    // binding them; an empty string is tested with is NULL because Oracle stores
                    // empty strings as NULL.
                    sStatement = "SELECT MAX(ApmCommandLines_Idn) FROM ApmCommandLines WHERE LD_TASK_IDN = " + iTask.ToString() + " AND cmdLine70 ";
                    // Each branch appends the test for one column and then the name of the next
                    // column, so the three blocks must stay in this order. Example: "a", "" and
                    // "c" produce cmdLine70 LIKE 'a' AND cmdLine80 is NULL AND cmdLine85 LIKE 'c'.
                    if (sCmd70.Length == 0)
                        sStatement += " is NULL AND cmdLine80 ";
                    else
                        sStatement += " LIKE '" + sCmd70.Replace("'", "''") + "' AND cmdLine80 ";
                    // Length is read on every command string on this path, so none of them may be
                    // null here. Single quotes are doubled to keep them literal, so it's is
                    // written as 'it''s'.
                    if (sCmd80.Length == 0)
                        sStatement += " is NULL AND cmdLine85 ";
                    else
                        sStatement += " LIKE '" + sCmd80.Replace("'", "''") + "' AND cmdLine85 ";
                    if (sCmd85.Length == 0)
                        sStatement += " is NULL ";
                    else
                        sStatement += " LIKE '" + sCmd85.Replace("'", "''") + "' ";
                    // MAX picks the highest matching id, so when identical command lines were
                    // added earlier for the same task, the newest row's id is returned.
                    iCommand = System.Convert.ToInt32(Get_SingleValue(sStatement));
                }
                else
                {
                    // Other databases bind the three values with the same arrays used for the
                    // insert, matching by equality.
                    sStatement = "SELECT MAX(ApmCommandLines_Idn) FROM ApmCommandLines WHERE LD_TASK_IDN = " + iTask.ToString() + " AND cmdLine70 = ? AND cmdLine80 = ? AND cmdLine85 = ?";
                    iCommand = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, sNames, sValues));
                }
            }
            return iCommand;
        }


        // -- Add a versioned command line of a task, returns the new id
        public int AddApmCommand(int iTask, string sCmdLine, int iVersion)
        {
            int iCommand = -1;
            string[] sNames = new string[] { "version", "cmdLine" };
            // An object array keeps iVersion an integer when bound, while the command line stays a
            // string.
            object[] oValues = new object[] { iVersion, sCmdLine };
            string sStatement = "";
            if (IsOracle)
                sStatement = "INSERT INTO ApmCommandLines(ApmCommandLines_Idn, LD_TASK_IDN, version, cmdLine) VALUES (0, " + iTask.ToString() + ", ?, ?)";
            else
                sStatement = "INSERT INTO ApmCommandLines(LD_TASK_IDN, version, cmdLine) VALUES (" + iTask.ToString() + ", ?, ?)";

            if (Execute_Param(sStatement, sNames, oValues))
            {
                if (IsOracle)
                {
                    // The Oracle read-back tests cmdLine first, with is NULL for an empty string
                    // and LIKE with doubled quotes otherwise, then appends the version as integer
                    // text.
                    sStatement = "SELECT MAX(ApmCommandLines_Idn) FROM ApmCommandLines WHERE LD_TASK_IDN = " + iTask.ToString() + " AND cmdLine ";
                    if (sCmdLine.Length == 0)
                        sStatement += " is NULL ";
                    else
                        sStatement += " LIKE '" + sCmdLine.Replace("'", "''") + "'";
                    sStatement += " AND version = " + iVersion.ToString();
                    iCommand = System.Convert.ToInt32(Get_SingleValue(sStatement));
                }
                else
                {
                    // The version ? comes before the cmdLine ? here, matching the order of sNames
                    // and oValues.
                    sStatement = "SELECT MAX(ApmCommandLines_Idn) FROM ApmCommandLines WHERE LD_TASK_IDN = " + iTask.ToString() + " AND version = ? AND cmdLine = ?";
                    iCommand = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, sNames, oValues));
                }
            }
            return iCommand;
        }


        // -- Add the command lines of a task including the 8.7 one, returns the new id
        public int AddApmCommand(int iTask, string sCmd70, string sCmd80, string sCmd85, string sCmd87)
        {
            int iCommand = -1;
            // Four names and values, the three of the shorter overload plus cmdLine87, in the
            // order of the insert's ? marks.
            string[] sNames = new string[] { "cmdLine70", "cmdLine80", "cmdLine85", "cmdLine87" };
            string[] sValues = new string[] { sCmd70, sCmd80, sCmd85, sCmd87 };
            string sStatement = "";
            if (IsOracle)
                sStatement = "INSERT INTO ApmCommandLines(ApmCommandLines_Idn, LD_TASK_IDN, cmdLine70, cmdLine80, cmdLine85, cmdLine87) VALUES (0, " + iTask.ToString() + ", ?, ?, ?, ?)";
            else
                sStatement = "INSERT INTO ApmCommandLines(LD_TASK_IDN, cmdLine70, cmdLine80, cmdLine85, cmdLine87) VALUES (" + iTask.ToString() + ", ?, ?, ?, ?)";

            if (Execute_Param(sStatement, sNames, sValues))
            {
                if (IsOracle)
                {
                    // The clause chain runs through four columns instead of three; each block
                    // again closes with the name of the next column, and the last one closes the
                    // statement.
                    sStatement = "SELECT MAX(ApmCommandLines_Idn) FROM ApmCommandLines WHERE LD_TASK_IDN = " + iTask.ToString() + " AND cmdLine70 ";
                    if (sCmd70.Length == 0)
                        sStatement += " is NULL AND cmdLine80 ";
                    else
                        sStatement += " LIKE '" + sCmd70.Replace("'", "''") + "' AND cmdLine80 ";
                    if (sCmd80.Length == 0)
                        sStatement += " is NULL AND cmdLine85 ";
                    else
                        sStatement += " LIKE '" + sCmd80.Replace("'", "''") + "' AND cmdLine85 ";
                    if (sCmd85.Length == 0)
                        sStatement += " is NULL AND cmdLine87 ";
                    else
                        sStatement += " LIKE '" + sCmd85.Replace("'", "''") + "' AND cmdLine87 ";
                    if (sCmd87.Length == 0)
                        sStatement += " is NULL ";
                    else
                        sStatement += " LIKE '" + sCmd87.Replace("'", "''") + "' ";
                    // The highest id matching task and all four command lines is returned as the
                    // new id.
                    iCommand = System.Convert.ToInt32(Get_SingleValue(sStatement));
                }
                else
                {
                    sStatement = "SELECT MAX(ApmCommandLines_Idn) FROM ApmCommandLines WHERE LD_TASK_IDN = " + iTask.ToString() +
                        " AND cmdLine70 = ? AND cmdLine80 = ? AND cmdLine85 = ? AND cmdLine87 = ?";
                    iCommand = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, sNames, sValues));
                }
            }
            return iCommand;
        }


        // -- Add a distribution log entry for a device, returns the new id
        public int AddDistTaskLog(int iTask, string sDeviceId, string sData)
        {
            // An unknown device gives -1 at once, before any insert.
            int iComputer = GetComputerIdnByDeviceId2(sDeviceId);
            if (iComputer == -1)
                return -1;

            int iLog = -1;
            string sStatement = "";
            if (IsOracle)
                sStatement = "INSERT INTO DistributionTaskLog(DistributionTaskLog_Idn, LD_Task_Idn, COMPUTER_IDN, LogData) VALUES (0, " + iTask.ToString() + ", " + iComputer.ToString() + ", ?)";
            else
                sStatement = "INSERT INTO DistributionTaskLog(LD_Task_Idn, COMPUTER_IDN, LogData) VALUES (" + iTask.ToString() + ", " + iComputer.ToString() + ", ?)";

            // Only the log text is bound; task and computer ids are concatenated.
            if (Execute_Param(sStatement, "LogData", sData))
            {
                // The id returned is the highest log id for this task and computer pair.
                sStatement = "SELECT MAX(DistributionTaskLog_Idn) FROM DistributionTaskLog WHERE LD_TASK_IDN = " + iTask.ToString() + " AND COMPUTER_IDN = " + iComputer.ToString();
                iLog = System.Convert.ToInt32(Get_SingleValue(sStatement));
            }
            return iLog;
        }


        // -- Add a core state entry, returns the new id
        public int AddLDTaskCoreState(string sDescription, int iLastHash)
        {
            int iState = -1;
            string sStatement = "";
            // LastHashClearTime receives the integer as literal text; only the description is
            // bound.
            if (IsOracle)
                sStatement = "INSERT INTO LDTaskCoreState(LDTaskCoreState_Idn, Description, LastHashClearTime) VALUES (0, ?, " + iLastHash.ToString() + ")";
            else
                sStatement = "INSERT INTO LDTaskCoreState(Description, LastHashClearTime) VALUES (?, " + iLastHash.ToString() + ")";

            if (Execute_Param(sStatement, "Description", sDescription))
            {
                // The read-back matches on description only, so when several rows share a
                // description the highest id among them is returned.
                sStatement = "SELECT MAX(LDTaskCoreState_Idn) FROM LDTaskCoreState WHERE Description = ?";
                iState = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "Description", sDescription));
            }
            return iState;
        }


        // -- Add a dashboard frame for a console user, returns the new id
        public int AddDashboard(int iUser, int iFrame, string sRptASP, string sRptParams)
        {
            int iDashboard = -1;
            string sStatement = "";
            // User and frame ids are concatenated; the two report strings are bound.
            if (IsOracle)
                sStatement = "INSERT INTO DashBoardCfg(DashBoardCfg_Idn, ConsoleUser_Idn, FrameID, RptASP, RptParams) VALUES (0, " + iUser.ToString() + ", " + iFrame.ToString() + ", ?, ?)";
            else
                sStatement = "INSERT INTO DashBoardCfg(ConsoleUser_Idn, FrameID, RptASP, RptParams) VALUES (" + iUser.ToString() + ", " + iFrame.ToString() + ", ?, ?)";

            // The names RptASP and RptPARAMS pair with the two ? marks in order.
            if (Execute_Param(sStatement, new string[] { "RptASP", "RptPARAMS" }, new string[] { sRptASP, sRptParams }))
            {
                // The read-back filters on the user alone, so it returns the user's highest
                // DashBoardCfg id rather than a row matched on frame or report.
                sStatement = "SELECT MAX(DashBoardCfg_Idn) FROM DashBoardCfg WHERE ConsoleUser_Idn = " + iUser.ToString();
                iDashboard = System.Convert.ToInt32(Get_SingleValue(sStatement));
            }
            return iDashboard;
        }


        // -- Add a dashboard widget for a console user, returns its id
        public int AddDashboardWidget(int iUser, string sReportName, int iColumn, int iOrder)
        {
            int iWidget = -1;
            // The lookup is kept in its own variable because it is run a second time after the
            // insert to fetch the new widget's id.
            string sSelect = "SELECT DashboardWidget_Idn FROM DashBoardWidget WHERE ConsoleUser_Idn = " + iUser.ToString() + " AND ReportName = ? AND  WidgetColumn = " +
                iColumn.ToString() + " AND WidgetOrder = " + iOrder.ToString();
            string sStatement;
            try
            {
                // A widget with the same user, report, column and order returns its existing id
                // without any write.
                iWidget = System.Convert.ToInt32(Get_Single_Value_Param(sSelect, "ReportName", sReportName));
            }
            catch // new entry
            {
                if (IsOracle)
                    sStatement = "INSERT INTO DashBoardWidget(DashBoardWidget_Idn, ConsoleUser_Idn, ReportName, WidgetColumn, WidgetOrder) VALUES (0, " + iUser.ToString() + ", ?, " +
                        iColumn.ToString() + ", " + iOrder.ToString() + ")";
                else
                    sStatement = "INSERT INTO DashBoardWidget(ConsoleUser_Idn, ReportName, WidgetColumn, WidgetOrder) VALUES (" + iUser.ToString() + ", ?, " +
                        iColumn.ToString() + ", " + iOrder.ToString() + ")";
                // After a successful insert the same lookup yields the new id; if the insert fails
                // the method returns -1.
                if (Execute_Param(sStatement, new string[] { "ReportName" }, new string[] { sReportName }))
                    iWidget = System.Convert.ToInt32(Get_Single_Value_Param(sSelect, "ReportName", sReportName));
            }
            return iWidget;
        }


        // -- Find the first name made of the start and a number that is not used in the column yet
        public string GetNextName(string sNameStart, string sTable, string sColumn)
        {
            // Table and column names are concatenated into the SQL; only the candidate name is
            // bound.
            string sStatement = "SELECT " + sColumn + " FROM " + sTable + " WHERE " + sColumn + " = ?";
            // Numbering starts at 1, so the bare start string is never returned.
            int iNumber = 1;
            while (true)
            {
                // Example: with start "Query", when "Query1" and "Query2" exist but "Query3" does
                // not, the third pass returns "Query3".
                string sFound = Get_Single_Value_Param(sStatement, sColumn, sNameStart + iNumber.ToString());
                // A null or empty lookup result means the candidate is free; the loop has no upper
                // limit and ends only then.
                if (sFound == null || sFound.Length == 0)
                    return sNameStart + iNumber.ToString();
                iNumber++;
            }
        }


        // -- Save a view state and remove the expired ones
        public bool SaveViewState(string sGUID, byte[] bState)
        {
            // The timeout is read in seconds from a registry DWORD.
            int iTimeout = DorteRen.Utility.Registry.GetDWORDValue("HKEY_LOCAL_MACHINE", "Software\\DorteRen\\Executive Report Pack", "SQLStateTimeout");
            // A zero or negative value falls back to 1200 seconds, that is twenty minutes.
            if (iTimeout <= 0)
                iTimeout = 1200;

            bool bResult = true;
            string sStatement = "SELECT ViewStateId FROM MP_ViewState WHERE ViewStateId = ?";
            // Whether the GUID is already stored decides between insert and update.
            string sExisting = Get_Single_Value_Param(sStatement, "ViewStateId", sGUID);
            if (sExisting == null || sExisting.Length == 0)
            {
                sStatement = "INSERT INTO MP_ViewState(ViewStateId, Value, LastAccessed) VALUES(?, ?, ?)";
                // An object array carries the byte array and DateTime as typed values rather than
                // strings.
                bResult = Execute_Param(sStatement, new string[] { "ViewStateId", "Value", "LastAccessed" }, new object[] { sGUID, bState, DateTime.Now });
            }
            else
            {
                sStatement = "UPDATE MP_ViewState SET Value = ? , LastAccessed = ? WHERE ViewStateId = ?";
                // Values follow the order of the ? marks in the UPDATE: Value, LastAccessed, then
                // ViewStateId.
                bResult = Execute_Param(sStatement, new string[] { "Value", "LastAccessed", "ViewStateId" }, new object[] { bState, DateTime.Now, sGUID });
            }

            // -- Remove the expired view states
            DateTime dtExpired = DateTime.Now.AddSeconds(-iTimeout);
            // The cutoff is now minus the timeout. Example: with 1200 seconds at 14:00:00, rows
            // last accessed before 13:40:00 are deleted; the row just written carries the current
            // time and survives.
            sStatement = "DELETE FROM MP_ViewState WHERE LastAccessed < ?";
            // The delete's result is ignored, and the purge runs even when the save failed.
            Execute_Param(sStatement, new string[] { "LastAccessed" }, new object[] { dtExpired });
            // The returned value reflects only the insert or update.
            return bResult;
        }


        // -- Get a saved view state
        public byte[] GetViewState(string sGuid)
        {
            string sStatement = "SELECT Value FROM MP_ViewState WHERE ViewStateId = ?";
            DataTable dtState = Get_TableValues_Param(sStatement, "ViewStateId", sGuid);
            // A null table or zero rows gives null. Otherwise the first column of the first row is
            // cast to byte[], so that column must hold a byte array or the cast throws.
            if (dtState != null && dtState.Rows.Count > 0)
                return (byte[])dtState.Rows[0][0];
            return null;
        }


        // -- Add a client configuration, returns its id
        public int AddClientConfig(bool bOverwrite, string sName, byte[] bSettings, int iDefault, int iOSType, int iProductType)
        {
            int iConfig = -1;
            // Configurations are identified by name alone.
            string sStatement = "SELECT ClientConfig_Idn FROM ClientConfig WHERE Name = ?";
            try
            {
                iConfig = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName));
                // Without bOverwrite an existing row is left untouched, and its id is returned
                // either way.
                if (bOverwrite)
                {
                    // Only Settings is bound; the default flag, OS type and product type are
                    // concatenated.
                    sStatement = "UPDATE ClientConfig SET Settings = ?, DefaultConfig = " + iDefault.ToString() + ", OsType = " + iOSType.ToString() + ", ProductType = " +
                        iProductType.ToString() + " WHERE ClientConfig_Idn = " + iConfig.ToString();
                    // The update's result is ignored, so the existing id is returned even when the
                    // update failed.
                    Execute_Param(sStatement, new string[] { "Settings" }, new object[] { bSettings });
                }
            }
            catch // new entry
            {
                if (IsOracle)
                    sStatement = "INSERT INTO ClientConfig(ClientConfig_Idn, Name, Settings, DefaultConfig, OsType, ProductType) VALUES (0, ?, ?, " + iDefault.ToString() + ", " +
                        iOSType.ToString() + ", " + iProductType.ToString() + ")";
                else
                    sStatement = "INSERT INTO ClientConfig(Name, Settings, DefaultConfig, OsType, ProductType) VALUES (?, ?, " + iDefault.ToString() + ", " +
                        iOSType.ToString() + ", " + iProductType.ToString() + ")";
                // Name and Settings bind to the two ? marks in that order.
                if (Execute_Param(sStatement, new string[] { "Name", "Settings" }, new object[] { sName, bSettings }))
                {
                    sStatement = "SELECT ClientConfig_Idn FROM ClientConfig WHERE Name = ?";
                    // The new id is found with the same lookup by name; an exception here leaves
                    // the method since it is raised inside the catch block.
                    iConfig = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName));
                }
            }
            return iConfig;
        }


        // -- Add a device group, returns its id
        public int AddDeviceGroupInfo(bool bOverwrite, string sGroup, string sGroupID, string sComment)
        {
            int iGroup = -1;
            // Device groups are identified by GROUPNAME alone.
            string sStatement = "SELECT DEVICEGROUPINFO_IDN FROM DEVICEGROUPINFO WHERE GROUPNAME = ?";
            try
            {
                iGroup = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "GROUPNAME", sGroup));
                // With bOverwrite only GROUPID and the comment are replaced; the name stays, since
                // it is the key.
                if (bOverwrite)
                {
                    sStatement = "UPDATE DEVICEGROUPINFO SET GROUPID = ?, DEVICEGROUPCOMMENT = ? WHERE DEVICEGROUPINFO_IDN = " + iGroup.ToString();
                    Execute_Param(sStatement, new string[] { "GROUPID", "DEVICEGROUPCOMMENT" }, new object[] { sGroupID, sComment });
                }
            }
            catch // new entry
            {
                if (IsOracle)
                    sStatement = "INSERT INTO DEVICEGROUPINFO(DEVICEGROUPINFO_IDN, GROUPNAME, GROUPID, DEVICEGROUPCOMMENT) VALUES (0, ?, ?, ?)";
                else
                    sStatement = "INSERT INTO DEVICEGROUPINFO(GROUPNAME, GROUPID, DEVICEGROUPCOMMENT) VALUES (?, ?, ?)";
                // Three values bind to the three ? marks in name, id, comment order.
                if (Execute_Param(sStatement, new string[] { "GROUPNAME", "GROUPID", "DEVICEGROUPCOMMENT" }, new object[] { sGroup, sGroupID, sComment }))
                {
                    sStatement = "SELECT DEVICEGROUPINFO_IDN FROM DEVICEGROUPINFO WHERE GROUPNAME = ?";
                    iGroup = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "GROUPNAME", sGroup));
                }
            }
            return iGroup;
        }


        // -- Add a device group with its mask, returns its id
        public int AddDeviceGroupInfo(bool bOverwrite, string sGroup, string sGroupID, string sComment, int iMask)
        {
            int iGroup = -1;
            // Below version 14 the method returns -1 without touching the database.
            if ((int)Version < 14)
                return iGroup;

            string sStatement = "SELECT DEVICEGROUPINFO_IDN FROM DEVICEGROUPINFO WHERE GROUPNAME = ?";
            try
            {
                iGroup = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "GROUPNAME", sGroup));
                if (bOverwrite)
                {
                    // The mask is concatenated as an integer, so only GROUPID and the comment are
                    // bound in the update.
                    sStatement = "UPDATE DEVICEGROUPINFO SET GROUPID = ?, DEVICEGROUPCOMMENT = ?, DEVICEGROUPINFO_MASK = " + iMask.ToString() + " WHERE DEVICEGROUPINFO_IDN = " + iGroup.ToString();
                    Execute_Param(sStatement, new string[] { "GROUPID", "DEVICEGROUPCOMMENT" }, new object[] { sGroupID, sComment });
                }
            }
            catch // new entry
            {
                if (IsOracle)
                    sStatement = "INSERT INTO DEVICEGROUPINFO(DEVICEGROUPINFO_IDN, GROUPNAME, GROUPID, DEVICEGROUPCOMMENT, DEVICEGROUPINFO_MASK) VALUES (0, ?, ?, ?, " + iMask.ToString() + ")";
                else
                    sStatement = "INSERT INTO DEVICEGROUPINFO(GROUPNAME, GROUPID, DEVICEGROUPCOMMENT, DEVICEGROUPINFO_MASK) VALUES (?, ?, ?, " + iMask.ToString() + ")";
                // The mask is part of the SQL text; only the three string values are bound.
                if (Execute_Param(sStatement, new string[] { "GROUPNAME", "GROUPID", "DEVICEGROUPCOMMENT" }, new object[] { sGroup, sGroupID, sComment }))
                {
                    sStatement = "SELECT DEVICEGROUPINFO_IDN FROM DEVICEGROUPINFO WHERE GROUPNAME = ?";
                    iGroup = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "GROUPNAME", sGroup));
                }
            }
            return iGroup;
        }


        // -- Add an unmanaged node, unless its IP address is already known
        public bool AddUnmanagedNode(int iGroup, string sNODENAME, string sIP, string sSubNet, string sAddress, string sOSName, string sCBAPRESENT, string sUser, string sWorkGroup, string dtFirst, string dtLast, int iNumber)
        {
            int ijnk = -1;
            // A node is identified by IP address only.
            string sStatement = "SELECT UNMANAGEDNODES_IDN FROM UNMANAGEDNODES WHERE IPADDRESS = ?";
            try
            {
                ijnk = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "IPADDRESS", sIP));
                // An existing node returns true without updating its name, scan times or scan
                // count.
                return true;
            }
            catch // new entry
            {
                // Ten string values are bound, the scan times among them as strings; the group id
                // and scan count are concatenated.
                if (IsOracle)
                    sStatement = "INSERT INTO UNMANAGEDNODES(UNMANAGEDNODES_IDN, DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN) VALUES (0, " +
                        iGroup.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, " + iNumber.ToString() + ")";
                else
                    sStatement = "INSERT INTO UNMANAGEDNODES(DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN) VALUES (" +
                        iGroup.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, " + iNumber.ToString() + ")";
                // The ten names and values follow the order of the ten ? marks.
                return Execute_Param(sStatement,
                    new string[] { "NODENAME", "IPADDRESS", "SUBNETMASK", "PHYSADDRESS", "OSNAME", "CBAPRESENT", "CURRENTUSER", "WORKGROUP", "FIRSTSCANTIME", "LASTSCANTIME" },
                    new string[] { sNODENAME, sIP, sSubNet, sAddress, sOSName, sCBAPRESENT, sUser, sWorkGroup, dtFirst, dtLast });
            }
        }


        // -- Add an unmanaged node with its IPMI and CMM data, unless its IP address is already known
        public bool AddUnmanagedNode(int iGroup, string sNODENAME, string sIP, string sSubNet, string sAddress, string sOSName, string sCBAPRESENT, string sUser, string sWorkGroup, string dtFirst, string dtLast, int iNumber, string sIPMI, string sCMM, int iNMPort, int iLIMPort)
        {
            int ijnk = -1;
            string sStatement = "SELECT UNMANAGEDNODES_IDN FROM UNMANAGEDNODES WHERE IPADDRESS = ?";
            try
            {
                ijnk = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "IPADDRESS", sIP));
                return true;
            }
            catch // new entry
            {
                // The two port numbers are concatenated; the IPMI and CMM values are bound after
                // the ten base values.
                if (IsOracle)
                    sStatement = "INSERT INTO UNMANAGEDNODES(UNMANAGEDNODES_IDN, DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT) VALUES (0, " +
                        iGroup.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, " + iNumber.ToString() + ", ?, ?, " + iNMPort.ToString() + "," + iLIMPort.ToString() + ")";
                else
                    sStatement = "INSERT INTO UNMANAGEDNODES(DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT) VALUES (" +
                        iGroup.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, " + iNumber.ToString() + ", ?, ?, " + iNMPort.ToString() + "," + iLIMPort.ToString() + ")";
                // Twelve names and values: the ten base values, then the two ? marks for IPMIGUID
                // and CMMGUID.
                return Execute_Param(sStatement,
                    new string[] { "NODENAME", "IPADDRESS", "SUBNETMASK", "PHYSADDRESS", "OSNAME", "CBAPRESENT", "CURRENTUSER", "WORKGROUP", "FIRSTSCANTIME", "LASTSCANTIME", "IPMIGUID", "CMMGUID" },
                    new string[] { sNODENAME, sIP, sSubNet, sAddress, sOSName, sCBAPRESENT, sUser, sWorkGroup, dtFirst, dtLast, sIPMI, sCMM });
            }
        }


        // -- Add an unmanaged node with its IPMI, CMM and AMT data, unless its IP address is already known
        public bool AddUnmanagedNode(int iGroup, string sNODENAME, string sIP, string sSubNet, string sAddress, string sOSName, string sCBAPRESENT, string sUser, string sWorkGroup, string dtFirst, string dtLast, int iNumber, string sIPMI, string sCMM, int iNMPort, int iLIMPort, string sAMT)
        {
            int ijnk = -1;
            string sStatement = "SELECT UNMANAGEDNODES_IDN FROM UNMANAGEDNODES WHERE IPADDRESS = ?";
            try
            {
                ijnk = System.Convert.ToInt32(Get_Single_Value_Param(sStatement, "IPADDRESS", sIP));
                return true;
            }
            catch // new entry
            {
                // Adds an AMT column whose ? mark comes after the two concatenated ports.
                if (IsOracle)
                    sStatement = "INSERT INTO UNMANAGEDNODES(UNMANAGEDNODES_IDN, DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT) VALUES (0, " +
                        iGroup.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, " + iNumber.ToString() + ", ?, ?, " + iNMPort.ToString() + "," + iLIMPort.ToString() + ", ?)";
                else
                    sStatement = "INSERT INTO UNMANAGEDNODES(DEVICEGROUPINFO_IDN, NODENAME, IPADDRESS, SUBNETMASK, PHYSADDRESS, OSNAME, CBAPRESENT, CURRENTUSER, WORKGROUP, FIRSTSCANTIME, LASTSCANTIME, NUMBEROFSCAN, IPMIGUID, CMMGUID, CMMSNMPPORT, CMMSLIMPORT, AMT) VALUES (" +
                        iGroup.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, " + iNumber.ToString() + ", ?, ?, " + iNMPort.ToString() + "," + iLIMPort.ToString() + ", ?)";
                // Thirteen names and values, with AMT last to match the final ? mark.
                return Execute_Param(sStatement,
                    new string[] { "NODENAME", "IPADDRESS", "SUBNETMASK", "PHYSADDRESS", "OSNAME", "CBAPRESENT", "CURRENTUSER", "WORKGROUP", "FIRSTSCANTIME", "LASTSCANTIME", "IPMIGUID", "CMMGUID", "AMT" },
                    new string[] { sNODENAME, sIP, sSubNet, sAddress, sOSName, sCBAPRESENT, sUser, sWorkGroup, dtFirst, dtLast, sIPMI, sCMM, sAMT });
            }
        }

        #endregion
    }
}
