/*
 * Finds or creates rows in the management database for scopes, scope–computer links, console users
 * and their scopes, Active Directory entries and groups, core settings, report templates, scripts,
 * queries, query types and query groups, and looks up custom group ids. Most add methods first
 * check the schema Version and return a failure value below a threshold. They then look a row up
 * by its natural key and convert the single value to an int. When an id is found and overwrite is
 * requested, they rewrite that row; otherwise they insert it and read its id back by the same key.
 * Inserts with an IsOracle branch name the id column and give it an explicit 0, and link methods
 * such as AddConsoleUserScope, AddScopeComputer and AddActiveDirectoryScope take ids returned by
 * the add methods, so those run first.
 */
using System;

using SolneNix.QuabeRex;

using CyviVia.ManagementSuite.Database;


namespace DorteRen.Database
{
	/// <summary>
	/// classe pour la gestion des connexions à la base de données
    /// </summary>
    public partial class SingleDatabase : QuabeRex
    {
        #region methods
        /// <summary>
        /// ajoute un périmètre à la base s'il n'existe pas
        /// </summary>
        public int AddScope(Boolean bOverWrite, string sName, int iType, string sBNF, int iParent, int iDirectory, string sDescription)
        {
            // Starts as NOT_EXIST so that a lookup which fails to convert leaves the "not found"
            // marker in place and the insert branch below runs; a schema older than DataVer11_2
            // gets the marker back without touching the database.
            int iResult = QuabeRex.NOT_EXIST;
            if (Version < QuabeRexs.DataVer11_2)
                return iResult;

            // The scope is found by Name alone, so Name acts as its key; a lookup result that
            // can't be converted to an integer throws, is swallowed here and leaves iResult
            // unchanged.
            try
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param("SELECT Scope_Idn FROM Scope WHERE Name = ?", "Name", sName));
                if (bOverWrite)
                {
                    // Parent and directory ids are spliced in as numbers while the text columns go
                    // through parameters; the parameter names list follows the order of the ?
                    // markers: Name, ScopeType, BNF, Description. The existing Scope_Idn is kept.
                    Execute_Param("UPDATE Scope SET Name = ?, ScopeType = ?, BNF = ?, ParentScope_Idn = " + iParent.ToString() + ", Directory_Idn = " + iDirectory.ToString() + ", Description = ? WHERE Scope_Idn = " + iResult.ToString(),
                        new string[] { "Name", "ScopeType", "BNF", "Description" }, new string[] { sName, iType.ToString(), sBNF, sDescription });
                }
            }
            catch { }

            // Reached when the lookup yielded no id; with bOverwrite set but no existing row, the
            // scope is created exactly as a plain add would.
            if (iResult == QuabeRex.NOT_EXIST)
            {
                string sQuery = "INSERT INTO Scope(Name, ScopeType, BNF, ParentScope_Idn, Directory_Idn, Description) VALUES(?,?,?, ?, ?, ?)";
                // The Oracle form names Scope_Idn and supplies 0 for it; in both forms the stored
                // id is read back by Name afterwards rather than taken from the insert.
                if (IsOracle)
                    sQuery = "INSERT INTO Scope(Scope_Idn, Name, ScopeType, BNF, ParentScope_Idn, Directory_Idn, Description) VALUES(0,?,?,?, ?, ? , ?)";

                // Values travel as an object array here, so ScopeType, ParentScope_Idn and
                // Directory_Idn are handed over as ints, whereas the update passes the type as
                // text and splices the two ids.
                if (Execute_Param(sQuery, new string[] { "Name", "ScopeType", "BNF", "ParentScope_Idn", "Directory_Idn", "Description" }, new object[] { sName, iType, sBNF, iParent, iDirectory, sDescription }))
                {
                    try
                    {
                        // Returns the id just stored; if this read-back can't be converted, the
                        // catch turns the result into NOT_EXIST so the caller sees a failure even
                        // though the insert reported success.
                        return Convert.ToInt32(Get_Single_Value_Param("SELECT Scope_Idn FROM Scope WHERE Name = ?", "Name", sName));
                    }
                    catch
                    {
                        iResult = QuabeRex.NOT_EXIST;
                    }
                }
                else
                    iResult = QuabeRex.NOT_EXIST;
            }
            return iResult;
        }

        /// <summary>
        /// Same find, update or insert flow as the seven-argument overload, extended with the
        /// LastResolution column and gated on the DataVer14_1 schema, so on older schemas it
        /// returns NOT_EXIST without running any query.
        /// </summary>
        public int AddScope(Boolean bOverWrite, string sName, int iType, string sBNF, int iParent, int iDirectory, string sDescription, string sLastRes)
        {
            int iResult = QuabeRex.NOT_EXIST;
            if (Version < QuabeRexs.DataVer14_1)
                return iResult;

            try
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param("SELECT Scope_Idn FROM Scope WHERE Name = ?", "Name", sName));
                if (bOverWrite)
                {
                    // LastResolution is the fifth parameter, matching its ? position right after
                    // Description.
                    Execute_Param("UPDATE Scope SET Name = ?, ScopeType = ?, BNF = ?, ParentScope_Idn = " + iParent.ToString() + ", Directory_Idn = " + iDirectory.ToString() + ", Description = ?, LastResolution = ? WHERE Scope_Idn = " + iResult.ToString(),
                        new string[] { "Name", "ScopeType", "BNF", "Description", "LastResolution" }, new string[] { sName, iType.ToString(), sBNF, sDescription, sLastRes });
                }
            }
            catch { }

            if (iResult == QuabeRex.NOT_EXIST)
            {
                string sQuery = "INSERT INTO Scope(Name, ScopeType, BNF, ParentScope_Idn, Directory_Idn, Description, LastResolution) VALUES(?,?,?, ?, ?, ?, ?)";
                if (IsOracle)
                    sQuery = "INSERT INTO Scope(Scope_Idn, Name, ScopeType, BNF, ParentScope_Idn, Directory_Idn, Description, LastResolution) VALUES(0,?,?,?, ?, ? , ?, ?)";

                // The seven parameter names line up one-to-one with the seven ? markers of either
                // insert form, LastResolution last.
                if (Execute_Param(sQuery, new string[] { "Name", "ScopeType", "BNF", "ParentScope_Idn", "Directory_Idn", "Description", "LastResolution" }, new object[] { sName, iType, sBNF, iParent, iDirectory, sDescription, sLastRes }))
                {
                    try
                    {
                        return Convert.ToInt32(Get_Single_Value_Param("SELECT Scope_Idn FROM Scope WHERE Name = ?", "Name", sName));
                    }
                    catch
                    {
                        iResult = QuabeRex.NOT_EXIST;
                    }
                }
                else
                    iResult = QuabeRex.NOT_EXIST;
            }
            return iResult;
        }

/// <summary>
        /// ajoute un poste à un périmètre existant
        /// </summary>
        public bool AddScopeComputer(int iScopeIdn, string sDeviceId)
        {
            // The device id is first resolved to a Computer_Idn; an unknown device ends the call
            // with false before any scope query runs.
            int iCmptIdn = GetComputerIdnByDeviceId2(sDeviceId);
            if (iCmptIdn == QuabeRex.NOT_EXIST)
                return false;

            // Checks whether this scope and computer pair is already linked; both ids are spliced
            // in as numbers.
            string sSCQuery = "SELECT Scope_Idn FROM ScopeComputer WHERE Scope_Idn = " + iScopeIdn.ToString() + " AND Computer_Idn = " + iCmptIdn.ToString();
            string sScope = Get_SingleValue(sSCQuery);
            // A null or empty result is taken as "no link yet"; an existing link makes the call
            // return true without inserting, so repeated calls keep a single row.
            if (sScope == null || sScope.Length == 0)
            {
                sSCQuery = "INSERT INTO ScopeComputer(Scope_Idn, Computer_Idn) VALUES(" + iScopeIdn.ToString() + "," + iCmptIdn.ToString() + ")";
                return Execute_Statement(sSCQuery);
            }
            return true;
        }

        /// <summary>
        /// ajoute un utilisateur de console à la base
        /// </summary>
        public int AddConsoleUser(Boolean bOverwrite, string sUserName, int iRights, int iScopeIdn)
        {
            // Passes a null email, which in the five-argument overload selects the email-less
            // update and insert paths.
            return AddConsoleUser(bOverwrite, sUserName, iRights, iScopeIdn, null);
        }
        public int AddConsoleUser(Boolean bOverwrite, string sUserName, int iRights, int iScopeIdn, string sEmail)
        {
            // The user is identified by UserName only; the id found here decides between the
            // overwrite path and the create path in the catch.
            string sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
            int iUserIdn = -1;
            try
            {
                // If the lookup result can't be converted, control jumps to the catch with
                // iUserIdn still -1, which is the create path.
                iUserIdn = Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
                if (bOverwrite)
                {
                    // Before DataVer7_0 the scope is a column of the ConsoleUser row itself; from
                    // 7.0 on it lives in ConsoleUserScope and is added through
                    // AddConsoleUserScope.
                    if (Version < QuabeRexs.DataVer7_0)
                    {
                        sCUQuery = "UPDATE ConsoleUser SET UserName = ?, Rights = " + iRights.ToString() + ", Scope_Idn = " + iScopeIdn.ToString() + " WHERE ConsoleUser_Idn = " + iUserIdn.ToString();
                        Execute_Param(sCUQuery, new string[] { "UserName" }, new string[] { sUserName });
                    }
                    else
                    {
                        // Without an email only name and rights are rewritten here; with one, the
                        // four-argument email overload performs the update, and that overload does
                        // nothing below DataVer8_0.
                        if (sEmail == null)
                        {
                            sCUQuery = "UPDATE ConsoleUser SET UserName = ?, Rights = " + iRights.ToString() + " WHERE ConsoleUser_Idn = " + iUserIdn.ToString();
                            Execute_Param(sCUQuery, new string[] { "UserName" }, new string[] { sUserName });
                        }
                        else
                            AddConsoleUser(bOverwrite, sUserName, iRights, sEmail);
                        // The scope link is added on every overwrite of a 7.0+ user;
                        // AddConsoleUserScope skips pairs that already exist, so earlier scopes
                        // stay and the new one is added beside them.
                        AddConsoleUserScope(iScopeIdn, iUserIdn);
                    }
                }
                // Returned whether or not an update ran; an existing user without bOverwrite is
                // left as stored.
                return iUserIdn;
            }
            catch
            {
                // The catch can also be reached when the overwrite branch throws after the id was
                // found; this test sends that case straight to the final return with the found id
                // instead of creating a user.
                if (iUserIdn == -1)
                {
                    if (Version < QuabeRexs.DataVer7_0)
                    {
                        // Rights and scope are spliced in as numbers; only the user name is a
                        // parameter.
                        sCUQuery = "INSERT INTO ConsoleUser (UserName, Rights, Scope_Idn) VALUES (?," + iRights.ToString() + ", " + iScopeIdn.ToString() + ")";
                        if (IsOracle)
                            sCUQuery = "INSERT INTO ConsoleUser (ConsoleUser_Idn, UserName, Rights, Scope_Idn) VALUES (0, ?," + iRights.ToString() + ", " + iScopeIdn.ToString() + ")";
                        if (Execute_Param(sCUQuery, new string[] { "UserName" }, new string[] { sUserName }))
                        {
                            sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
                            // This read-back sits outside any try, so a conversion failure here
                            // propagates to the caller instead of returning -1.
                            return Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
                        }
                        else
                            return -1;
                    }
                    else
                    {
                        // Email is stored only on DataVer8_0 or later schemas; otherwise the
                        // three-argument overload creates the user without it.
                        if (sEmail == null || Version < QuabeRexs.DataVer8_0)
                            iUserIdn = AddConsoleUser(bOverwrite, sUserName, iRights);
                        else
                            iUserIdn = AddConsoleUser(bOverwrite, sUserName, iRights, sEmail);
                        AddConsoleUserScope(iScopeIdn, iUserIdn);
                    }
                }

                // Holds either the id found by the lookup or, on 7.0+ schemas, the id returned by
                // the helper overload that created the user.
                return iUserIdn;
            }
        }

        public int AddConsoleUser(Boolean bOverwrite, string sUserName, int iRights)
        {
            // Requires a DataVer7_0 schema, where ConsoleUser has no Scope_Idn column in these
            // statements; older schemas get -1.
            if (Version < QuabeRexs.DataVer7_0)
                return -1;

            string sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
            int iUserIdn = -1;
            try
            {
                // An existing user is returned as found; this overload does not rewrite name or
                // rights.
                iUserIdn = Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
            }
            catch
            {
            }

            if (iUserIdn == -1)
            {
                // Creates the user with name and rights only; the Oracle form adds ConsoleUser_Idn
                // with 0.
                sCUQuery = "INSERT INTO ConsoleUser (UserName, Rights) VALUES (?, " + iRights.ToString() + ")";
                if (IsOracle)
                    sCUQuery = "INSERT INTO ConsoleUser (ConsoleUser_Idn, UserName, Rights) VALUES (0, ?, " + iRights.ToString() + ")";
                if (Execute_Param(sCUQuery, new string[] { "UserName" }, new string[] { sUserName }))
                {
                    sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
                    // A failure converting this read-back is not caught and reaches the caller.
                    return Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
                }
                else
                    return -1;
            }

            return iUserIdn;
        }

        public int AddConsoleUser(Boolean bOverwrite, string sUserName, int iRights, string sEmail)
        {
            // Email support starts at DataVer8_0; earlier schemas get -1 before any query runs.
            if (Version < QuabeRexs.DataVer8_0)
                return -1;

            string sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
            int iUserIdn = -1;
            try
            {
                iUserIdn = Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
                if (bOverwrite)
                {
                    // Overwrite rewrites name, rights and email; the two text values bind in ?
                    // order UserName then Email, with rights spliced between them.
                    sCUQuery = "UPDATE ConsoleUser SET UserName = ?, Rights = " + iRights.ToString() + ", Email = ? WHERE ConsoleUser_Idn = " + iUserIdn.ToString();
                    Execute_Param(sCUQuery, new string[] { "UserName", "Email" }, new string[] { sUserName, sEmail });
                }
            }
            catch
            {
            }

            if (iUserIdn == -1)
            {
                sCUQuery = "INSERT INTO ConsoleUser (UserName, Rights, Email) VALUES (?, " + iRights.ToString() + ", ?)";
                if (IsOracle)
                    sCUQuery = "INSERT INTO ConsoleUser (ConsoleUser_Idn, UserName, Rights, Email) VALUES (0, ?, " + iRights.ToString() + ", ?)";
                // The insert binds the same two parameters; a false result from Execute_Param
                // gives -1.
                if (Execute_Param(sCUQuery, new string[] { "UserName", "Email" }, new string[] { sUserName, sEmail }))
                {
                    sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
                    return Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
                }
                else
                    return -1;
            }

            return iUserIdn;
        }

        public int AddConsoleUser(Boolean bOverwrite, string sUserName, int iRights, string sEmail, int iAdRights, int iUseTime, DateTime dStartHour, DateTime dStopHour, int iOnSunday, int iOnMonday, int iOnTuesday, int iOnWednesday, int iOnThursday, int iOnFriday, int iOnSaturday, int iZoned, int iUserType, DateTime dtLastLogin, string sGroups)
        {
            // The base row is handled by the fifteen-argument overload; NOT_EXIST from it ends the
            // call before any extra column is written.
            int iResult = AddConsoleUser(bOverwrite, sUserName, iRights, sEmail, iAdRights, iUseTime, dStartHour, dStopHour, iOnSunday, iOnMonday, iOnTuesday, iOnWednesday, iOnThursday, iOnFriday, iOnSaturday);
            if (iResult == QuabeRex.NOT_EXIST)
                return iResult;

            // Zoned is written only when non-zero, so 0 keeps the stored value, while LastLogin
            // and Groups are always written. Example: iZoned 0 and id 42 give "UPDATE ConsoleUser
            // SET LastLogin = ?, Groups = ? WHERE ConsoleUser_Idn = 42"; iZoned 1 puts "Zoned = 1,
            // " after SET.
            string sCUQuery = "UPDATE ConsoleUser SET " + (iZoned != 0 ? "Zoned = " + iZoned.ToString() + ", " : "") + "LastLogin = ?, Groups = ? WHERE ConsoleUser_Idn = " + iResult.ToString();
            // These columns are written for new and found users alike, whatever bOverwrite says.
            Execute_Param(sCUQuery, new string[] { "LastLogin", "Groups" }, new object[] { dtLastLogin, sGroups });

            return iResult;
        }

        public int AddConsoleUser(Boolean bOverwrite, string sUserName, int iRights, string sEmail, int iAdRights, int iUseTime, DateTime dStartHour, DateTime dStopHour, int iOnSunday, int iOnMonday, int iOnTuesday, int iOnWednesday, int iOnThursday, int iOnFriday, int iOnSaturday, int iZoned)
        {
            // Same base call as the nineteen-argument overload, without LastLogin or Groups.
            int iResult = AddConsoleUser(bOverwrite, sUserName, iRights, sEmail, iAdRights, iUseTime, dStartHour, dStopHour, iOnSunday, iOnMonday, iOnTuesday, iOnWednesday, iOnThursday, iOnFriday, iOnSaturday);
            if (iResult == QuabeRex.NOT_EXIST)
                return iResult;

            // Zero leaves Zoned as stored; any other value is written with a plain statement since
            // no text is involved.
            if (iZoned != 0)
            {
                string sCUQuery = "UPDATE ConsoleUser SET Zoned = " + iZoned.ToString() + " WHERE ConsoleUser_Idn = " + iResult.ToString();
                Execute_Statement(sCUQuery);
            }

            return iResult;
        }

        public int AddConsoleUser(Boolean bOverwrite, string sUserName, int iRights, string sEmail, int iAdRights, int iUseTime, DateTime dStartHour, DateTime dStopHour, int iOnSunday, int iOnMonday, int iOnTuesday, int iOnWednesday, int iOnThursday, int iOnFriday, int iOnSaturday)
        {
            // The time-filter columns require DataVer10_0; older schemas get NOT_EXIST.
            if (Version < QuabeRexs.DataVer10_0)
                return QuabeRex.NOT_EXIST;

            // A start hour equal to DateTime.MinValue is passed as null rather than as a date; any
            // other value is passed boxed. The stop hour below follows the same rule.
            object dStart = null;
            if (dStartHour != DateTime.MinValue)
                dStart = dStartHour;

            object dStop = null;
            if (dStopHour != DateTime.MinValue)
                dStop = dStopHour;

            string sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
            int iUserIdn = QuabeRex.NOT_EXIST;
            try
            {
                // Lookup by name; if its result can't be converted, iUserIdn stays NOT_EXIST and
                // the insert below runs.
                iUserIdn = Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
                if (bOverwrite)
                {
                    // Overwrite rewrites every column this overload handles; the seven day flags,
                    // rights, AD rights and the time-filter flag are spliced as numbers, and the
                    // four ? values bind in order UserName, Email, StartHour, StopHour.
                    sCUQuery = "UPDATE ConsoleUser SET UserName = ?, Rights = " + iRights.ToString() + ", Email = ?, AdRights = " + iAdRights.ToString() +
                                ", UseTimeFilter = " + iUseTime.ToString() + ", StartHour = ?, StopHour = ?, " +
                                " OnSunday = " + iOnSunday.ToString() + ", OnMonday = " + iOnMonday.ToString() + ", OnTuesday = " + iOnTuesday.ToString() +
                                ", OnWednesday = " + iOnWednesday.ToString() + ", OnThursday = " + iOnThursday.ToString() + ", OnFriday = " + iOnFriday.ToString() +
                                ", OnSaturday = " + iOnSaturday.ToString() + " WHERE ConsoleUser_Idn = " + iUserIdn.ToString();
                    Execute_Param(sCUQuery, new string[] { "UserName", "Email", "StartHour", "StopHour" }, new object[] { sUserName, sEmail, dStart, dStop });
                }
            }
            catch { }

            if (iUserIdn == QuabeRex.NOT_EXIST)
            {
                // The Oracle and default forms differ only in the leading ConsoleUser_Idn with 0;
                // the ? order matches the update's parameter list.
                sCUQuery = "INSERT INTO ConsoleUser (UserName, Rights, Email, AdRights, UseTimeFilter, StartHour, StopHour, OnSunday, OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday) VALUES " +
                           "(?, " + iRights.ToString() + ", ?, " + iAdRights.ToString() + "," + iUseTime.ToString() + ", ?, ?, " + iOnSunday.ToString() + "," + iOnMonday.ToString() + "," + iOnTuesday.ToString() + "," + iOnWednesday.ToString() + "," + iOnThursday.ToString() + "," + iOnFriday.ToString() + "," + iOnSaturday.ToString() + ")";
                if (IsOracle)
                    sCUQuery = "INSERT INTO ConsoleUser (ConsoleUser_Idn, UserName, Rights, Email, AdRights, UseTimeFilter, StartHour, StopHour, OnSunday, OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday) VALUES " +
                               "(0, ?, " + iRights.ToString() + ", ?, " + iAdRights.ToString() + "," + iUseTime.ToString() + ", ?, ?, " + iOnSunday.ToString() + "," + iOnMonday.ToString() + "," + iOnTuesday.ToString() + "," + iOnWednesday.ToString() + "," + iOnThursday.ToString() + "," + iOnFriday.ToString() + "," + iOnSaturday.ToString() + ")";
                if (Execute_Param(sCUQuery, new string[] { "UserName", "Email", "StartHour", "StopHour" }, new object[] { sUserName, sEmail, dStart, dStop }))
                {
                    sCUQuery = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = ?";
                    // The id is read back by name; a conversion failure here is not caught.
                    return Convert.ToInt32(Get_Single_Value_Param(sCUQuery, "UserName", sUserName));
                }
                else
                    return QuabeRex.NOT_EXIST;
            }

            return iUserIdn;
        }

        public Boolean AddConsoleUserScope(int iScope, int iUserIdn)
        {
            // The user–scope link table is used from DataVer7_0; earlier schemas return false.
            if (Version < QuabeRexs.DataVer7_0)
                return false;

            string sCUQuery = "SELECT ConsoleUserScope_Idn FROM ConsoleUserScope WHERE ConsoleUser_Idn = " + iUserIdn.ToString() + " AND Scope_Idn = " + iScope.ToString();
            string sScope = Get_SingleValue(sCUQuery);
            // Only an absent pair is inserted; an existing pair returns true, so repeated calls
            // for the same user and scope leave one row.
            if (sScope == null || sScope.Length == 0)
            {
                sCUQuery = "INSERT INTO ConsoleUserScope(ConsoleUser_Idn, Scope_Idn) VALUES(" + iUserIdn.ToString() + "," + iScope.ToString() + ")";
                if (IsOracle)
                    sCUQuery = "INSERT INTO ConsoleUserScope(ConsoleUserScope_Idn, ConsoleUser_Idn, Scope_Idn) VALUES" +
                                "(0, " + iUserIdn.ToString() + "," + iScope.ToString() + ")";
                return Execute_Statement(sCUQuery);
            }

            return true;
        }

        /// <summary>
        /// ajouter un Active Directory(groups de AD loggables)
        /// </summary>
        public int AddActiveDirectory(Boolean bOverwrite, string sServicePath, string sSecureData)
        {
            // Active Directory entries need DataVer8_0; older schemas get -1.
            if (Version < QuabeRexs.DataVer8_0)
                return -1;

            // ServicePath is the lookup key; overwrite changes only SecureData, never the path.
            string sADQuery = "SELECT ActiveDirectory_Idn FROM ActiveDirectory WHERE ServicePath = ?";
            int iADIdn = -1;
            try
            {
                iADIdn = Convert.ToInt32(Get_Single_Value_Param(sADQuery, "ServicePath", sServicePath));
                if (bOverwrite)
                {
                    sADQuery = "UPDATE ActiveDirectory SET SecureData = ? WHERE ActiveDirectory_Idn = " + iADIdn.ToString();
                    Execute_Param(sADQuery, new string[] { "SecureData" }, new string[] { sSecureData });
                }
            }
            catch
            {
            }

            // Entered when the lookup gave no id; the entry is inserted with path and data both as
            // parameters.
            if (iADIdn == -1)
            {
                sADQuery = "INSERT INTO ActiveDirectory (ServicePath, SecureData) VALUES (?, ?)";
                if (IsOracle)
                    sADQuery = "INSERT INTO ActiveDirectory (ActiveDirectory_Idn, ServicePath, SecureData) VALUES (0, ?, ?)";
                if (Execute_Param(sADQuery, new string[] { "ServicePath", "SecureData" }, new string[] { sServicePath, sSecureData }))
                {
                    sADQuery = "SELECT ActiveDirectory_Idn FROM ActiveDirectory WHERE ServicePath = ?";
                    return Convert.ToInt32(Get_Single_Value_Param(sADQuery, "ServicePath", sServicePath));
                }
                else
                    return -1;
            }

            return iADIdn;
        }

        /// <summary>
        /// ajouter un group AD
        /// </summary>
        public int AddActiveDirectoryGroup(Boolean bOverwrite, int iADIdn, string sGroupGUID, int iRights, int iType)
        {
            if (Version < QuabeRexs.DataVer8_0)
                return -1;

            // A group is keyed by its directory id plus GroupGuid, so the same GUID under two
            // directories gives two rows.
            string sADQuery = "SELECT ActiveDirectoryGroup_Idn FROM ActiveDirectoryGroup WHERE ActiveDirectory_Idn = " + iADIdn.ToString() + " AND GroupGuid = ?";
            int iADGroopIdn = -1;
            try
            {
                iADGroopIdn = Convert.ToInt32(Get_Single_Value_Param(sADQuery, "GroupGuid", sGroupGUID));
                if (bOverwrite)
                {
                    // Overwrite rewrites Rights and Type; the WHERE clause matches the found id
                    // and also the GUID as a parameter.
                    sADQuery = "UPDATE ActiveDirectoryGroup SET Rights = " + iRights.ToString() + ", Type = " + iType.ToString() + " WHERE ActiveDirectoryGroup_Idn = " + iADGroopIdn.ToString() + " AND GroupGuid = ?";
                    Execute_Param(sADQuery, new string[] { "GroupGuid" }, new string[] { sGroupGUID });
                }
            }
            catch
            {
            }

            if (iADGroopIdn == -1)
            {
                sADQuery = "INSERT INTO ActiveDirectoryGroup (ActiveDirectory_Idn, GroupGuid, Rights, Type) VALUES (" + iADIdn.ToString() + ", ?, " + iRights.ToString() + ", " + iType.ToString() + ")";
                if (IsOracle)
                    sADQuery = "INSERT INTO ActiveDirectoryGroup (ActiveDirectoryGroup_Idn, ActiveDirectory_Idn, GroupGuid, Rights, Type) VALUES (0, " + iADIdn.ToString() + ", ?, " + iRights.ToString() + ", " + iType.ToString() + ")";
                if (Execute_Param(sADQuery, new string[] { "GroupGuid" }, new string[] { sGroupGUID }))
                {
                    sADQuery = "SELECT ActiveDirectoryGroup_Idn FROM ActiveDirectoryGroup WHERE ActiveDirectory_Idn = " + iADIdn.ToString() + " AND GroupGuid = ?";
                    // The new id is kept in the variable and returned below; a conversion failure
                    // on this read-back propagates out.
                    iADGroopIdn = Convert.ToInt32(Get_Single_Value_Param(sADQuery, "GroupGuid", sGroupGUID));
                }
                else
                    return -1;
            }

            return iADGroopIdn;
        }

        /// <summary>
        /// ajout un périmètre à un groupe AD
        /// </summary>
        public int AddActiveDirectoryScope(int iADGroupIdn, int iScope)
        {
            // Links between AD groups and scopes require DataVer11_2; older schemas get -1.
            if (Version < QuabeRexs.DataVer11_2)
                return -1;

            // Both keys are numbers, so the plain Get_SingleValue call is used with no parameters.
            string sADQuery = "SELECT ActiveDirectoryScope_Idn FROM ActiveDirectoryScope WHERE ActiveDirectoryGroup_Idn = " + iADGroupIdn.ToString() + " AND Scope_Idn = " + iScope.ToString();
            int iADGroopIdn = -1;
            try
            {
                iADGroopIdn = Convert.ToInt32(Get_SingleValue(sADQuery));
            }
            catch
            {
            }

            // -1 after the lookup means the pair isn't linked yet; what this method returns is the
            // link's own id, not the group id.
            if (iADGroopIdn == -1)
            {
                sADQuery = "INSERT INTO ActiveDirectoryScope (ActiveDirectoryGroup_Idn, Scope_Idn) VALUES (" + iADGroupIdn.ToString() + ", " + iScope.ToString() + ")";
                if (IsOracle)
                    sADQuery = "INSERT INTO ActiveDirectoryScope (ActiveDirectoryScope_Idn, ActiveDirectoryGroup_Idn, Scope_Idn) VALUES (0, " + iADGroupIdn.ToString() + ", " + iScope.ToString() + ")";
                if (Execute_Statement(sADQuery))
                {
                    sADQuery = "SELECT ActiveDirectoryScope_Idn FROM ActiveDirectoryScope WHERE ActiveDirectoryGroup_Idn = " + iADGroupIdn.ToString() + " AND Scope_Idn = " + iScope.ToString();
                    iADGroopIdn = Convert.ToInt32(Get_SingleValue(sADQuery));
                }
                else
                    return -1;
            }

            return iADGroopIdn;
        }

        /// <summary>
        /// ajout un paramètre de configuration
        /// </summary>
        public bool AddCoreConfiguration(string sName, string sValue)
        {
            // Core settings need DataVer8_0; older schemas get false.
            if (Version < QuabeRexs.DataVer8_0)
                return false;

            string sCoreQuery = "SELECT CoreConfiguration_Idn FROM CoreConfiguration WHERE ConfigurationName = ?";
            string sCore = Get_Single_Value_Param(sCoreQuery, "ConfigurationName", sName);
            // An existing setting keeps its stored value: sValue is written only when the name is
            // absent, and true is returned in the existing case.
            if (sCore == null || sCore.Length == 0)
            {
                sCoreQuery = "INSERT INTO CoreConfiguration(ConfigurationName, ConfigurationValue) VALUES(?, ?)";
                if (IsOracle)
                    sCoreQuery = "INSERT INTO CoreConfiguration(CoreConfiguration_Idn, ConfigurationName, ConfigurationValue) VALUES(0, ?, ?)";
                return Execute_Param(sCoreQuery, new string[] { "ConfigurationName", "ConfigurationValue" }, new string[] { sName, sValue });
            }

            return true;
        }

        /// <summary>
        /// ajoute un template de rapport
        /// </summary>
        public bool AddReportTemplate(string sTitle, string sDesc, byte[] bTemplate)
        {
            // Report templates need DataVer8_0; older schemas get false.
            if (Version < QuabeRexs.DataVer8_0)
                return false;

            string sRTQuery = "SELECT ReportTemplate_Idn FROM ReportTemplate WHERE Title = ?";
            string sRT = Get_Single_Value_Param(sRTQuery, "Title", sTitle);
            // Title is the key; an existing template is left untouched and true is returned.
            if (sRT == null || sRT.Length == 0)
            {
                sRTQuery = "INSERT INTO ReportTemplate(Title, Description, Template) VALUES(?, ?, ?)";
                if (IsOracle)
                    sRTQuery = "INSERT INTO ReportTemplate(ReportTemplate_Idn, Title, Description, Template) VALUES(0, ?, ?, ?)";
                // An object array lets the byte array travel with the two strings in one call.
                return Execute_Param(sRTQuery, new string[] { "Title", "Description", "Template" }, new object[] { sTitle, sDesc, bTemplate });
            }

            return true;
        }

        public int AddScript(Boolean bOverwrite, int iScriptType, string sFileName, string sDescription, int iUserIdn, int iPrivate, int iMBScript, string sSavedBy, DateTime dtLastSaved, string sGuid, string sSourceCore, string sNotes, int iRevision, int iSync)
        {
            // The base script row comes first; the extra column and the sync details are written
            // only when the base call returned an id above NOT_EXIST.
            int iResult = AddScript(bOverwrite, iScriptType, sFileName, sDescription, iUserIdn, iPrivate);
            if (iResult > QuabeRex.NOT_EXIST)
            {
                // IsMBCSScript is set on every successful call, for found and new scripts alike,
                // whatever bOverwrite says.
                string sScriptQuery = "UPDATE Script SET IsMBCSScript = " + iMBScript.ToString() + " WHERE Script_Idn = " + iResult.ToString();
                Execute_Statement(sScriptQuery);

                // Sync details are recorded through UpdateSyncInfo against the table name "Script"
                // and this script id.
                UpdateSyncInfo("Script", iResult, sSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes, iRevision, iSync);
            }

            return iResult;
        }

        public int AddScript(Boolean bOverwrite, int iScriptType, string sFileName, string sDescription, int iUserIdn, int iPrivate)
        {
            // Scripts with owner and privacy columns need DataVer7_0; older schemas get -1.
            if (Version < QuabeRexs.DataVer7_0)
                return -1;

            int iResult = -1;
            string sScriptQuery = "SELECT Script_Idn FROM Script WHERE FileName = ?";
            try
            {
                // FileName is the key across all users; ConsoleUser_Idn and Private are plain data
                // columns.
                iResult = Convert.ToInt32(Get_Single_Value_Param(sScriptQuery, "FileName", sFileName));
                if (bOverwrite)
                {
                    sScriptQuery = "UPDATE Script SET ScriptType = " + iScriptType.ToString() + ", FileName = ?, Description = ?, ConsoleUser_Idn = " + iUserIdn.ToString() +
                                    ", Private = " + iPrivate.ToString() + " WHERE Script_Idn = " + iResult.ToString();
                    Execute_Param(sScriptQuery, new string[] { "FileName", "Description" }, new string[] { sFileName, sDescription });
                }
            }
            catch
            {
                // A lookup that can't be converted lands here and is treated as not found: a row
                // is inserted and its id read back by file name; if the insert fails, iResult
                // keeps its earlier value.
                sScriptQuery = "INSERT INTO Script(ScriptType, FileName, Description, ConsoleUser_Idn, Private) VALUES (" + iScriptType.ToString() + ", ?, ?, " + iUserIdn.ToString() + "," + iPrivate.ToString() + ")";
                if (Execute_Param(sScriptQuery, new string[] { "FileName", "Description" }, new string[] { sFileName, sDescription }))
                {
                    sScriptQuery = "SELECT Script_Idn FROM Script WHERE FileName = ?";
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sScriptQuery, "FileName", sFileName));
                }
            }

            return iResult;
        }

        /// <summary>
        /// Same flow as the six-argument overload without the version check and without owner or
        /// privacy columns.
        /// </summary>
        public int AddScript(Boolean bOverwrite, int iScriptType, string sFileName, string sDescription)
        {
            int iResult = -1;
            string sScriptQuery = "SELECT Script_Idn FROM Script WHERE FileName = ?";
            try
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param(sScriptQuery, "FileName", sFileName));
                if (bOverwrite)
                {
                    sScriptQuery = "UPDATE Script SET ScriptType = " + iScriptType.ToString() + ", FileName = ?, Description = ? WHERE Script_Idn = " + iResult.ToString();
                    Execute_Param(sScriptQuery, new string[] { "FileName", "Description" }, new string[] { sFileName, sDescription });
                }
            }
            catch
            {
                sScriptQuery = "INSERT INTO Script(ScriptType, FileName, Description) VALUES (" + iScriptType.ToString() + ", ?, ?)";
                if (Execute_Param(sScriptQuery, new string[] { "FileName", "Description" }, new string[] { sFileName, sDescription }))
                {
                    sScriptQuery = "SELECT Script_Idn FROM Script WHERE FileName = ?";
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sScriptQuery, "FileName", sFileName));
                }
            }

            return iResult;
        }

        public int AddQuery(Boolean bOverwrite, int iUserIdn, int iQueryType, string sName, string sFilter, string sQuerySQL, string sSavedBy, DateTime dtLastSaved, string sGuid, string sSourceCore, string sNotes, int iRevision, int iSync)
        {

            // The base query row comes first, then sync details under the table name "Query" when
            // an id above NOT_EXIST came back.
            int iResult = AddQuery(bOverwrite, iUserIdn, iQueryType, sName, sFilter, sQuerySQL);
            if (iResult > QuabeRex.NOT_EXIST)
            {
                UpdateSyncInfo("Query", iResult, sSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes, iRevision, iSync);
            }

            return iResult;
        }
	    #endregion
        #region gestion des queries


        /// <summary>
        /// ajoute une requête ou modifie une requête
        /// </summary>
        public int AddQuery(Boolean bOverwrite, int iUserIdn, int iQueryType, string sName, string sFilter, string sQuerySQL)
        {
            int iResult = -1;
            // A query is keyed by owner and name, so two users can each hold a query with the same
            // name.
            string sQueryQuery = "SELECT Query_Idn FROM Query WHERE ConsoleUser_Idn = " + iUserIdn.ToString() + " AND Name = ?";

            try
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param(sQueryQuery, "Name", sName));
                if (bOverwrite)
                {
                    // ConsoleUser_Idn is rewritten with the same owner id used in the lookup, so
                    // ownership does not change on overwrite.
                    sQueryQuery = "UPDATE Query SET ConsoleUser_Idn = " + iUserIdn.ToString() + ", QueryType = " + iQueryType.ToString() + ", Name = ?, Filter = ?, QuerySQL = ? WHERE Query_Idn = " + iResult.ToString();
                    Execute_Param(sQueryQuery, new string[] { "Name", "Filter", "QuerySQL" }, new string[] { sName, sFilter, sQuerySQL });
                }
            }
            catch
            {
                // Reached when the lookup can't be converted; the Oracle form leads with Query_Idn
                // set to 0, and the three text columns are parameters in both forms.
                if (IsOracle)
                    sQueryQuery = "INSERT INTO Query(Query_Idn, ConsoleUser_Idn, QueryType, Name, Filter, QuerySQL) VALUES (0," + iUserIdn.ToString() + "," + iQueryType.ToString() + ", ?, ?, ?)";
                else
                    sQueryQuery = "INSERT INTO Query(ConsoleUser_Idn, QueryType, Name, Filter, QuerySQL) VALUES (" + iUserIdn.ToString() + "," + iQueryType.ToString() + ", ?, ?, ?)";
                if (Execute_Param(sQueryQuery, new string[] { "Name", "Filter", "QuerySQL" }, new string[] { sName, sFilter, sQuerySQL }))
                {
                    sQueryQuery = "SELECT Query_Idn FROM Query WHERE ConsoleUser_Idn = " + iUserIdn.ToString() + " AND Name = ?";
                    // Read-back uses the same owner and name key as the lookup.
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sQueryQuery, "Name", sName));
                }
            }
            return iResult;
        }

        /// <summary>
        /// ajoute un nouveau type de requête dans la table de conversion ou retourne l'idn du type existant
        /// </summary>
        public int AddQueryTypeEnum(Boolean bOverwrite, string sName, int iType)
        {
            int iResult = -1;
            // A type entry is identified by its name together with its numeric QueryType.
            string sQueryQuery = "SELECT QueryTypeEnum_Idn FROM QueryTypeEnum WHERE Name = ? AND QueryType = " + iType.ToString();

            try
            {
                // An existing entry is returned as found; its name is not rewritten.
                iResult = Convert.ToInt32(Get_Single_Value_Param(sQueryQuery, "Name", sName));
            }
            catch
            {
                if(IsOracle)
                    sQueryQuery = "INSERT INTO QueryTypeEnum(QueryTypeEnum_Idn, QueryType, Name) VALUES (0, " + iType.ToString() + ", ?)";
                else
                    sQueryQuery = "INSERT INTO QueryTypeEnum(QueryType, Name) VALUES (" + iType.ToString() + ", ?)";
                if(Execute_Param(sQueryQuery, new string[]{"Name"}, new string[]{sName}))
                {
                    sQueryQuery = "SELECT QueryTypeEnum_Idn FROM QueryTypeEnum WHERE Name = ? AND QueryType = " + iType.ToString();
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sQueryQuery, "Name", sName));
                }
            }
            return iResult;
        }

        /// <summary>
        /// ajoute un groupe de queries, s'il existe il n'est pas écrasé
        /// </summary>
        public int AddQueryGroup(Boolean bOverwrite, string sName, int iParent)
        {
            int iResult = -1;
            // Groups are keyed by name within a parent, so the same name may appear under
            // different parents; an existing group is returned as found.
            string sQueryQuery = "SELECT QueryGroup_Idn FROM QueryGroup WHERE Name = ? AND Parent_Idn = " + iParent.ToString();

            try
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param(sQueryQuery, "Name", sName));
            }
            catch
            {
                if(IsOracle)
                    sQueryQuery = "INSERT INTO QueryGroup(QueryGroup_Idn, Parent_Idn, Name) VALUES (0, " + iParent.ToString() + ", ?)";
                else
                    sQueryQuery = "INSERT INTO QueryGroup(Parent_Idn, Name) VALUES (" + iParent.ToString() + ", ?)";
                if (Execute_Param(sQueryQuery, new string[] { "Name" }, new string[] { sName }))
                {
                    sQueryQuery = "SELECT QueryGroup_Idn FROM QueryGroup WHERE Name = ? AND Parent_Idn = " + iParent.ToString();
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sQueryQuery, "Name", sName));
                }
            }
            return iResult;
        }
	    #endregion
        #region gestion des groupes customs

        /// <summary>
        /// récupère l'Idn d'un groupe custom
        /// </summary>
        public int GetCustomGroupIdn(string sName, int iType)
        {
            // The owner defaults to the id returned by GetConsoleUserIdnPublic.
            return GetCustomGroupIdn(sName, iType, GetConsoleUserIdnPublic());
        }

        /// <summary>
        /// récupère l'Idn d'un groupe custom
        /// </summary>
        public int GetCustomGroupIdn(string sName, int iType, int iUser)
        {
            // NOT_EXIST as parent selects groups that have no parent.
            return GetCustomGroupIdn(sName, iType, iUser, QuabeRex.NOT_EXIST);
        }

        /// <summary>
        /// récupère l'Idn d'un groupe custom
        /// </summary>
        public int GetCustomGroupIdn(string sName, int iType, int iUser, int iParent)
        {
            int iResult = QuabeRex.NOT_EXIST;
            string sCustomQueryExists = "SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ? AND ConsoleUser_Idn = " + iUser.ToString() + " AND ParentCustomGroup_Idn ";
            // NOT_EXIST becomes IS NULL because "=" never matches NULL in SQL. Example with user 5
            // and type 3: "... ConsoleUser_Idn = 5 AND ParentCustomGroup_Idn IS NULL  AND Type =
            // 3"; with parent 12 the middle reads "ParentCustomGroup_Idn  = 12".
            if (iParent == QuabeRex.NOT_EXIST)
                sCustomQueryExists += "IS NULL ";
            else
                sCustomQueryExists = sCustomQueryExists + " = " + iParent.ToString();
            sCustomQueryExists = sCustomQueryExists + " AND Type = " + iType.ToString();

            try
            {
                // A lookup result that can't be converted leaves NOT_EXIST, which is this method's
                // "no such group" result.
                iResult = Convert.ToInt32(Get_Single_Value_Param(sCustomQueryExists, "Name", sName));
            }
            catch
            {
            }

            return iResult;
        }

        public int GetCustomGroupIdnPublicColumnSet()
        {
            // The group name follows the console language: "FRA" selects the French name, while
            // "ENU" and any other value keep the English default.
            string sLng = LDMS.Language;
            string sGroupName = "Public Column Sets";
            switch (sLng)
            {
                case "FRA":
                    sGroupName = "Configurations de colonnes publiques";
                    break;
                case "ENU": break;
            }
            // Looked up with type QueryType.GroupQueryType through the two-argument overload, so
            // the owner is the public console user and the group has no parent.
            return GetCustomGroupIdn(sGroupName, QueryType.GroupQueryType);
        }
        #endregion
	}
}
