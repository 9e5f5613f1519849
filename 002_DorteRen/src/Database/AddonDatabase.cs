/*
 * Stores and reads add-on configurations, their targets, groups, group memberships, group
 * executions and a few related tables, building SQL on top of the query helpers inherited from
 * SingleDatabase. Config writes (UpdateConfig, ChangeConfigName, AddConfig, DeleteConfig,
 * ResetRunOrder, ImportConfigs) set ReloadFlag on success, which stamps the reload table with the
 * current time. A later ReloadFlag read on any instance returns true once for each stamp newer
 * than the m_Reload value cached at Connect or at the previous read. Targets tie a config to
 * devices, groups, queries or scopes by a numeric type code. GetTargetedComputers expands them
 * into a de-duplicated ComputerList, and IsTargeted answers the same question for one computer,
 * picking tables by the product read from the config's own text. Groups form a tree through a
 * parent idn and are walked with one query per level; most readers return null rather than an
 * empty array when no rows match.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Xml;
using System.Collections;

using DorteRen.Utility;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>
    /// Class: <c>AddonDatabase</c>
    /// </summary>
    public class AddonDatabase : SingleDatabase
    {
        #region constants
        /// <summary>
        /// Table and column names shared by the config queries; BuildConfigsFromTable reads row
        /// cells by these same names, so changing one changes both the SQL and the row lookup.
        /// </summary>
        public static string CONFIG_TABLE = "MP_AddOn_Config";
        public static string CONFIG_IDN = "MP_AddOn_Config_Idn";
        public static string ACTIVE = "Active";
        public static string RUNORDER = "RunOrder";
        public static string CONFIG = "Config";
        public static string PRODUCT = "Product";
        public static string DESCRIPTION = "Description";
        public static string SYSTEM = "SystemConfig";

        /// <summary>
        /// Chooses the Active filter for config reads: ALL adds no clause, ACTIVE adds Active = 1,
        /// INACTIVE adds Active = 0.
        /// </summary>
        public enum CONFIG_TYPE : int
        {
            ALL=0, ACTIVE=1, INACTIVE=2
        }

        /// <summary>
        /// Values stored in the Type column of MP_Addon_Targets; GetTargetsData,
        /// AnyTargetRuleBroken and GetTargetedComputersEx switch on the raw integers 1 to 4, so
        /// these numbers and those switches have to stay in step.
        /// </summary>
        public enum TARGET_TYPE : int
        {
            DEVICE=1, DEVICEGROUP=2, QUERY=3, SCOPE=4
        }

        /// <summary>
        /// Table holding the single LastUpdate row that SetReloadDate writes and GetReloadDate
        /// reads.
        /// </summary>
        public static string RELOAD_TABLE = "MP_AddOn_Config_Reload";
        public static string RELOAD = "Reload";
        public static string LASTUPDATE = "LastUpdate";
        /// <summary>
        /// Used only when reading config rows; UpdateConfig and AddConfig spell the
        /// RestrictActiveCtxOption column out literally.
        /// </summary>
        private const string RESTRICTACTIVECTXOPTION = "RestrictActiveCtxOption";
        /// <summary>
        /// Root element name of the XML file written by ExportConfigs.
        /// </summary>
        public const string CONFIGS = "Configs";

        #endregion  // constants



        #region constructors


        /// <summary>
        /// Create a new object.  This construtor will read the
        /// registry to get the connection string
        /// </summary>
        public AddonDatabase() 
        {
        }

        /// <summary>
        /// Create a new object using the passed string to connect
        /// to the database.
        /// The type of database (SQL or ODBC) is determined
        /// by the format of the connection string
        /// </summary>
        /// <param name="sConString"> The OLEDB/ODBC connection string to use</param>
        public AddonDatabase(string sConString) : base(sConString)
        {
        }

        #endregion // constructors


        #region override from SingleDatabase

        /// <summary>
        /// Connect to the database
        /// </summary>
        /// <returns>true if the connection is successful, false otherwise</returns>
        /// <remarks> <B>Note</b>: This call will check to make sure the current database
        /// is a 8.0 database.  If not an @@link System::ArgumentException@@ is thrown.</remarks>
        public override bool Connect()
        {
            // The base connection must succeed first; on failure this returns false before any
            // validation or reload-date query runs.
            if (!base.Connect())
                return false;

            // A false result from ValidateDB is reported by throwing an ArgumentException rather
            // than by returning false.
            if (!ValidateDB())
                throw new System.ArgumentException("This is not a valid 8.0 database.", "sConString");

            // Caches the stored reload stamp at connect time, so the first ReloadFlag read reports
            // only writes made after this connection was opened.
            m_Reload = GetReloadDate();

            return true;
        }


        #endregion // override from SingleDatabase
        /// <summary>
        /// Latest reload stamp this instance has seen; DateTime.MinValue until Connect reads the
        /// table.
        /// </summary>
        DateTime m_Reload = DateTime.MinValue;
        /// <summary>
        /// Reads LastUpdate from the reload table; any query or conversion failure yields
        /// DateTime.MinValue, which ReloadFlag never treats as newer than the cached stamp.
        /// </summary>
        DateTime GetReloadDate()
        {
            string s = "SELECT " + LASTUPDATE + " FROM " + RELOAD_TABLE;
            try
            {
                return Convert.ToDateTime(Get_SingleValue(s));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Deletes every row and then inserts one, so the table holds the single row GetReloadDate
        /// reads; the delete's result is ignored and only the insert's success is returned, and a
        /// reader between the two statements gets MinValue and sees no reload.
        /// </summary>
        bool SetReloadDate(DateTime dtSet)
        {
            string stmt = "DELETE FROM " + RELOAD_TABLE;
            Execute_Statement(stmt);
            stmt = "INSERT INTO " + RELOAD_TABLE + "(" + LASTUPDATE + ") VALUES(?)";
            return Execute_Param(stmt, LASTUPDATE, dtSet);
        }

        /// <summary>
        /// Reading has a side effect: a stamp newer than m_Reload returns true and advances
        /// m_Reload, so each stamp is reported once. Example: m_Reload is 10:00 and the table holds
        /// 10:05, the read returns true and stores 10:05, and the next read returns false until
        /// another write.
        /// </summary>
        public bool ReloadFlag
        {
            get
            {
                try
                {
                    DateTime dt = GetReloadDate();
                    if (dt > m_Reload)
                    {
                        m_Reload = dt;
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            // Assigning true writes DateTime.Now through SetReloadDate; assigning false writes
            // nothing and leaves the stored stamp unchanged.
            set
            {
                if(value)
                    SetReloadDate(DateTime.Now);
            }
        }
        /// <summary>
        /// Returns true for every database, so the check in Connect always passes.
        /// </summary>
        private bool ValidateDB()
        {
            return true;
        }

        /// <summary>
        /// Runs the rename pass over config names first and over group names only if the config
        /// pass succeeded; the return value is false as soon as either pass fails a write.
        /// </summary>
        public bool UpdateAirWatchRecords()
        {
            // Config names live in the column named by ADDON_TYPE.NAME, which is why that constant
            // is the search column here.
            bool bSuccess = UpdateTable(CONFIG_IDN, ADDON_TYPE.NAME, CONFIG_TABLE);

            if (bSuccess)
            {
                bSuccess = UpdateTable("MP_AddOn_Groups_Idn", "GroupName", "MP_AddOn_Groups");
            }
            return bSuccess;
        }

        /// <summary>
        /// AIRWATCH and AIRWATCHDEVICECLASS are the exact names UpdateAirWatchWithWorkspaceONE
        /// replaces; AIRWATCHMATCH holds the LIKE pattern, which UpdateTable writes inline instead
        /// of using this constant.
        /// </summary>
        public const string AIRWATCH = "AirWatch";
        public const string AIRWATCHMATCH = "%AirWatch%";
        public const string AIRWATCHDEVICECLASS = "AirWatch Device.Class";
        public const string WORKSPACEONE = "Workspace ONE";
        public const string WORKSPACEONEDEVICECLASS = "Workspace ONE Device.Class";

        /// <summary>
        /// Selects the idns of rows whose name column contains the AIRWATCH text, then for each one
        /// reloads the full record, maps its name and writes the whole record back. It returns
        /// false at the first failed write and leaves rows already processed renamed. A name that
        /// only contains the text, with extra words around it, matches the LIKE but comes back
        /// unchanged from the exact-match switch and is rewritten as is.
        /// </summary>
        private bool UpdateTable(string tableID, string param, string table)
        {
            bool bRet = true;
            string sql = "SELECT " + tableID + " FROM " + table + 
                            " WHERE " + param + " like '%AirWatch%'";
            string[] res = Get_MultipleValues(sql);
            if (res != null && res.Length > 0)
            {
                int id;
                foreach (string sVal in res)
                {
                    id = Convert.ToInt32(sVal);
                    // The table argument decides the path: CONFIG_TABLE goes through GetConfig and
                    // UpdateConfig, and any other table name is treated as the groups table.
                    if (table == CONFIG_TABLE)
                    {
                        ADDON_CONFIG config = GetConfig(id);
                        config.Name = UpdateAirWatchWithWorkspaceONE(config.Name);
                        // UpdateConfig also sets ReloadFlag when it succeeds, so a rename pass
                        // stamps the reload table once per config written.
                        bRet = UpdateConfig(config);
                        if (!bRet)
                        {
                            return bRet;
                        }
                    }
                    else
                    {
                        // Group rows go through UpdateGroupName, which rewrites every group column
                        // from the loaded record and therefore keeps the other columns as they
                        // were read.
                        Addon_Group grp = GetGroup(id);
                        grp.Name = UpdateAirWatchWithWorkspaceONE(grp.Name);
                        bRet = UpdateGroupName(grp);
                        if (!bRet)
                        {
                            return bRet;
                        }
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Maps the two exact AIRWATCH names to their WORKSPACEONE counterparts; the comparison is
        /// ordinal and case-sensitive, and any other name, including null, is returned unchanged.
        /// </summary>
        private string UpdateAirWatchWithWorkspaceONE(string name)
        {
            switch (name)
            {
                case AIRWATCHDEVICECLASS:
                    return WORKSPACEONEDEVICECLASS;
                case AIRWATCH:
                    return WORKSPACEONE;
                default:
                    return name;
            }
        }

        /// <summary>
        /// Builds the same full-row UPDATE that UpdateGroup uses, with only GroupName bound as a
        /// parameter and every other value written inline; unlike UpdateGroup it returns only the
        /// statement's success and does not reread the row.
        /// </summary>
        public bool UpdateGroupName(Addon_Group grp)
        {
            string sGroup = "UPDATE MP_AddOn_Groups SET GroupName = ?, Product_Idn = ";
            // An UNKNOWN product is stored as NULL rather than as its enum number.
            if (grp.Product == Addon_Group.PRODUCT.UNKNOWN)
                sGroup += " NULL";
            else
                sGroup += ((int)grp.Product).ToString();

            sGroup += ", ParentMP_AddOn_Groups_Idn = ";
            // A parent of NOT_EXIST is stored as NULL, which is how GetRootGroups, GetGroups and
            // GetGroup recognise top-level groups.
            if (grp.Parent == QuabeRex.NOT_EXIST)
                sGroup += "NULL";
            else
                sGroup += grp.Parent.ToString();

            sGroup += ", MP_AddOn_Types_Idn = ";
            // A type of NOT_EXIST is written as the literal -1 rather than NULL.
            if (grp.Type == QuabeRex.NOT_EXIST)
                sGroup += "-1";
            else
                sGroup += grp.Type.ToString();

            // Booleans are stored as 1 or 0.
            sGroup = sGroup + ", SystemGroup = " + ((grp.SystemGroup) ? 1 : 0).ToString();
            sGroup = sGroup + ", IsDisabled = " + ((grp.IsDisabled) ? 1 : 0).ToString();
            sGroup = sGroup + " WHERE MP_AddOn_Groups_Idn = " + grp.Idn.ToString();
            return Execute_Param(sGroup, "GroupName", grp.Name);
        }

        #region configs (ADDON_CONFIG)

        /// <summary>
        /// Get a configuration from the database.
        /// </summary>
        /// <param name="sName">Configuration name</param>
        /// <returns>@link ADDON_CONFIG@@
        /// null if not found or an error occurs.
        /// Call <function>GetLastError</function> to determine 
        /// the cause of any errors
        /// </returns>
        /// <remarks>A bound parameter is used for sName
        /// </remarks>
        public virtual ADDON_CONFIG GetConfig(string sName)
        {
            // Looks up the config idn by name with a bound parameter, then loads the full record
            // through the idn overload so both lookups share BuildConfigsFromTable's mapping.
            string sql = "SELECT MP_AddOn_Config_Idn FROM MP_AddOn_Config WHERE Name = ?";
            string sVal = Get_Single_Value_Param(sql, "Name", sName );

            int iVal = -1;
            try
            {
                // A result that Convert cannot parse, such as text that is not a number, makes the
                // method return null.
                iVal = Convert.ToInt32(sVal);
            }
            catch
            {
                return null;
            }

            if (iVal == -1)
                return null;
            return GetConfig(iVal);
        }

        /// <summary>
        /// Get a configuration from the database.
        /// </summary>
        /// <param name="IDN">IDN of the item to retrieve</param>
        /// <returns>@link ADDON_CONFIG@@
        /// null if not found or an error occurs.
        /// Call <function>GetLastError</function> to determine 
        /// the cause of any errors
        /// </returns>
        public ADDON_CONFIG GetConfig(int IDN)
        {
            try
            {
                // Cleared first so the error text afterwards describes only this call.
                m_LastError = "";

                // Negative idns return null before any query is sent.
                if (IDN < 0)
                    return null;

                string sql = "SELECT * FROM MP_AddOn_Config WHERE MP_AddOn_Config_Idn = " + IDN.ToString();
                DataTable dt = Get_TableValues(sql);

                // BuildConfigsFromTable returns null for a null or empty table, and only the first
                // row is used when several match.
                ADDON_CONFIG[] adoc = BuildConfigsFromTable(dt);
                if (adoc == null)
                    return null;
                if (adoc.Length == 0)
                    return null;

                return adoc[0];
            }
            catch(Exception e)
            {
                // Any exception is recorded with a prefix in m_LastError and reported to the
                // caller as null.
                m_LastError = "Error in GetConfig: " + e.Message;
                return null;
            }
            
        }

        // get the type name assigned to this configuration
        public string GetAddonWizardType(int iConfigIdn)
        {
            // Joins the types table to the config row to return the type name for a config idn;
            // with no matching row the result is whatever Get_SingleValue yields for an empty
            // result.
            return Get_SingleValue("SELECT A.Name FROM MP_AddOn_Types A, MP_AddOn_Config B WHERE A.MP_AddOn_Types_Idn = B.MP_AddOn_Types_Idn AND B.MP_AddOn_Config_Idn = " + iConfigIdn.ToString());
        }

        public string GetAddonWizardTypeByType(int iTypeIdn)
        {
            // Same lookup as GetTypeName: the name of one add-on type, selected by its idn.
            return Get_SingleValue("SELECT Name FROM MP_AddOn_Types WHERE MP_AddOn_Types_Idn = " + iTypeIdn.ToString());
        }

        /// <summary>
        /// Get the type of this configuration
        /// </summary>
        /// <param name="iTypeIdn">the MP_AddOn_Config_Type_idn associated with the config</param>
        /// <returns></returns>
        public ADDON_TYPE GetConfigAOType(int iTypeIdn)
        {
            // Builds an ADDON_TYPE from the first row matching the type idn; null table or no rows
            // give null, which ExportConfigs relies on being caught when it reads .Name.
            DataTable dt = Get_TableValues("SELECT * FROM " + ADDON_TYPE.ADDON_TABLE + " WHERE " + ADDON_TYPE.TYPE_IDN + " = " + iTypeIdn.ToString());
            if (dt == null)
                return null;
            if (dt.Rows.Count == 0)
                return null;

            ADDON_TYPE aot = new ADDON_TYPE(dt.Rows[0]);

            return aot;

        }

        /// <summary>
        /// get all  configs
        /// </summary>
        /// <returns>Array of configs, or null </returns>
        ///
        public ADDON_CONFIG[] GetAllConfigs()
        {
            // Every config regardless of Active, in the database's default order since
            // CONFIG_TYPE.ALL adds no ORDER BY.
            return GetConfigs(CONFIG_TYPE.ALL);
        }

        /// <summary>
        /// get all active configs
        /// </summary>
        /// <returns>Array of configs, or null </returns>
        public ADDON_CONFIG[] GetActiveConfigs()
        {
            // Active configs only, ordered by RunOrder through GetConfigTypeActive.
            return GetConfigs(CONFIG_TYPE.ACTIVE);
        }

        private ADDON_CONFIG[] GetConfigs(CONFIG_TYPE cfg)
        {
            // An empty type name means no type filter in GetConfigTypeActive.
            return GetConfigTypeActive( cfg, "" );
        }


        /// <summary>
        /// get all configurations with the type names in sNames
        /// </summary>
        /// <param name="sNames">array of type names to search for</param>
        /// <returns>Array of configus or null</returns>
        public ADDON_CONFIG[] GetConfigs(string[] sNames)
        {
            // Configs of the given type names in every Active state.
            return GetConfigsActive(sNames, CONFIG_TYPE.ALL);
        }


        /// <summary>
        /// get all active configurations with the type names in sNames
        /// </summary>
        /// <param name="sNames">array of type names to search for</param>
        /// <returns>Array of configus or null</returns>
        public ADDON_CONFIG[] GetConfigsActive(string[] sNames, CONFIG_TYPE typ)
        {
            // A null array returns null; null or empty entries are skipped so they add no
            // placeholder.
            if (sNames == null)
                return null;

            // Appends one ? per usable name inside the IN list. Example: names {"A", "", "B"}
            // produce "Name in (?,?)" bound to A and B.
            string sql = "SELECT * FROM MP_AddOn_Config WHERE MP_AddOn_Types_Idn IN (SELECT MP_AddOn_Types_Idn FROM MP_AddOn_Types WHERE Name in (";
            ArrayList al = new ArrayList();
            for (int i = 0; i < sNames.Length; i++)
            {
                if (sNames[i] == null)
                    continue;
                if (sNames[i].Length == 0)
                    continue;
                sql += "?,";
                al.Add(sNames[i]);
            }
            // Removes the comma left after the last placeholder before the two closing parentheses
            // are added.
            if (sql.EndsWith(","))
                sql = sql.Substring(0, sql.Length - 1);
            sql = sql + "))";

            // Unlike GetConfigTypeActive, no ORDER BY is added here, so active configs come back
            // in the database's default order.
            if (typ == CONFIG_TYPE.ACTIVE)
                sql = sql + " AND Active = 1";
            else if (typ == CONFIG_TYPE.INACTIVE)
                sql = sql + " AND Active = 0";

            // Every parameter is labelled "Name" and the values follow the order of the ? marks,
            // one per name kept in the list above.
            string[] sCols = new string[al.Count];
            string[] sVals = new string[al.Count];
            for (int k = 0; k < al.Count; k++)
            {
                sCols[k] = "Name";
                sVals[k] = (string)al[k];
            }
            DataTable dt = Get_TableValues_Param(sql, sCols, sVals);

            return BuildConfigsFromTable(dt);
        }

        /// <summary>
        /// Get the configurations of the given state, optionally limited to one type
        /// </summary>
        /// <param name="cfg">which configurations to return (all, active or inactive)</param>
        /// <param name="CfgName">type name to limit the result to, or empty for all types</param>
        /// <returns>Array of ADD_ON_CONFIg or null </returns>
        public ADDON_CONFIG[] GetConfigTypeActive(CONFIG_TYPE cfg, string CfgName)
        {
            // Builds a SELECT on the config table with an optional type clause and an optional
            // Active clause. Example: (ACTIVE, "") becomes "SELECT * FROM MP_AddOn_Config WHERE
            // Active = 1 ORDER BY RunOrder".
            string sql = "SELECT * FROM " + CONFIG_TABLE;
            string sWhere = "";

            // CfgName must not be null because its Length is read; a non-empty name is resolved to
            // a type idn first, and an unknown name returns null without querying configs.
            if( CfgName.Length > 0 )
            {
                int iType = GetAddOnType( CfgName );
                if( iType < 0 )
                    return null;

                sWhere = " WHERE " + ADDON_TYPE.TYPE_IDN + " = " + iType.ToString();

            }
            // INACTIVE gets only the Active = 0 filter; the WHERE or AND keyword depends on
            // whether the type clause was already added.
            if (cfg == CONFIG_TYPE.INACTIVE)
            {
                if( sWhere.Length > 0 )
                    sWhere = sWhere + " AND " + ACTIVE + " = 0";
                else
                    sWhere = sWhere + " WHERE " + ACTIVE + " = 0";
            }
            else if( cfg == CONFIG_TYPE.ACTIVE)
            {
                // ACTIVE appends its ORDER BY RunOrder inside sWhere, so nothing else can be
                // appended after this clause.
                if( sWhere.Length > 0 )
                    sWhere = sWhere + " AND " + ACTIVE + " = 1 ORDER BY " + RUNORDER;
                else
                    sWhere = sWhere + " WHERE " + ACTIVE + " = 1 ORDER BY " + RUNORDER;
            }
            sql = sql + sWhere;

            DataTable dt = Get_TableValues(sql);
            return BuildConfigsFromTable(dt);
        }

        /// <summary>
        /// Convert a datatable to an array of 'ADD_ON_CONFIGs'
        /// </summary>
        private ADDON_CONFIG[] BuildConfigsFromTable(DataTable dt)
        {
            // Null and empty tables both give null, so callers never receive a zero-length array
            // from this method.
            if (dt == null)
                return null;
            if (dt.Rows.Count == 0)
                return null;
            // One ADDON_CONFIG per row, in row order; fields that fail to read keep ADDON_CONFIG's
            // defaults.
            ADDON_CONFIG[] adoc = new ADDON_CONFIG[dt.Rows.Count];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                adoc[i] = new ADDON_CONFIG();

                // Active and RestrictActiveCtxOption share one try, so a failure reading Active
                // also skips RestrictActiveCtxOption; every other field has its own try so one
                // missing column or DBNull does not stop the rest.
                try
                {
                    // Only the value 1 sets the flag; any other value leaves the default.
                    if (QuabeRex.GetInt(dt.Rows[i][ACTIVE]) == 1)
                        adoc[i].Active = true;
                    if (QuabeRex.GetInt(dt.Rows[i][RESTRICTACTIVECTXOPTION]) == 1)
                        adoc[i].RestrictActiveCtxOption = true;
                }
                catch
                { }

                try
                {
                    // A DBNull cell fails the string cast and is swallowed, leaving Config at its
                    // default.
                    adoc[i].Config = ((string)dt.Rows[i][CONFIG]).Trim();
                }
                catch
                { }

                try
                {
                    adoc[i].ID = QuabeRex.GetInt(dt.Rows[i][CONFIG_IDN]);
                }
                catch
                { }

                try
                {
                    // The config's name is read from the column named by ADDON_TYPE.NAME, the same
                    // constant used when the name is written back.
                    adoc[i].Name = ((string)dt.Rows[i][ADDON_TYPE.NAME]).Trim();
                }
                catch
                { }

                try
                {
                    adoc[i].Product = ((string)dt.Rows[i][PRODUCT]).Trim();
                }
                catch
                { }

                try
                {
                    adoc[i].RunOrder = QuabeRex.GetInt(dt.Rows[i][RUNORDER]);
                }
                catch
                { }

                try
                {
                    adoc[i].Type = QuabeRex.GetInt(dt.Rows[i][ADDON_TYPE.TYPE_IDN]);
                }
                catch
                { }

                try
                {
                    adoc[i].Description = ((string)dt.Rows[i][DESCRIPTION]).Trim();
                }
                catch
                { }

                try
                {
                    // SystemConfig goes through Convert.ToInt32 and is true only when it equals 1.
                    adoc[i].System = Convert.ToInt32(dt.Rows[i][SYSTEM]) == 1;
                }
                catch
                { }

                
            }

            return adoc;
        }



        /// <summary>
        /// Update a configuration.  Use this function to update an existing
        /// configuration.  
        /// </summary>
        /// <param name="adoc"> The @link ADDON_CONFIG@@ contatining the ID and updated info</param>
        /// <returns>true if successfull, false if an error occurs
        /// or nothing is updated
        /// </returns>
        public bool UpdateConfig(ADDON_CONFIG adoc)
        {
            // Only -1 is rejected; any other idn, including one with no row, runs the UPDATE and
            // returns Update_Value_Params' result.
            if (adoc.ID == -1)
                throw new System.ArgumentException("ID cannot be -1.", "adoc.ID");

            // RunOrder and the flags are written inline, while the four text columns are bound as
            // parameters.
            string update = " UPDATE " + CONFIG_TABLE + " SET " + RUNORDER + " = " + adoc.RunOrder.ToString() + ", " + ACTIVE + " = ";
            if (adoc.Active)
                update = update + "1";
            else
                update = update + "0";

            update = update + ", RestrictActiveCtxOption = ";
            if (adoc.RestrictActiveCtxOption)
                update = update + "1";
            else
                update = update + "0";

            // The four ? marks appear in the order Config, Name, Product, Description, which the
            // sCols and sVals arrays below must follow.
            update = update + ", " + CONFIG + " = ?," + ADDON_TYPE.NAME + " = ?, " + PRODUCT + " = ?, " + DESCRIPTION + " = ?" + ", SystemConfig = ";

            if (adoc.System)
                update = update + "1";
            else
                update = update + "0";

            update = update + " WHERE " + CONFIG_IDN + " = " + adoc.ID.ToString();
            // Column labels and values are parallel arrays; reordering one without the other would
            // write the values into the wrong columns.
            string[] sCols = { CONFIG, ADDON_TYPE.NAME, PRODUCT, DESCRIPTION };
            string[] sVals = { adoc.Config, adoc.Name, adoc.Product, adoc.Description  };
            bool bOk = Update_Value_Params(update, sCols, sVals);
            // The reload stamp is written only when the update succeeded.
            if (bOk)
                ReloadFlag = true;

            return bOk;
        }

        /// <summary>
        /// Renames one config by idn with the new name bound as a parameter, and stamps the reload
        /// table on success.
        /// </summary>
        public bool ChangeConfigName(int iConfig, string sName)
        {
            // replace the name with the new name
            // the 'Name' is replaced with a bound param of sName
            bool bRet = Update_Value_Params(" UPDATE " + CONFIG_TABLE + " SET " + ADDON_TYPE.NAME + " = ? WHERE " + CONFIG_IDN + " = " + iConfig.ToString(), ADDON_TYPE.NAME, sName);
            if (bRet)
                ReloadFlag = true;

            return bRet;
        }
        /// <summary>
        /// Insert a configuration.  Use this function to insert a new
        /// configuration.  
        /// </summary>
        /// <param name="adoc"> A filled in @link ADDON_CONFIG@@</param>
        /// <returns>-1 if an error occurs
        /// or the IDN of the new record 
        /// </returns>
        public int AddConfig(ADDON_CONFIG adoc)
        {
            
            // Column order here is Type, Active, RestrictActiveCtxOption, RunOrder, the four text
            // columns, then SystemConfig, and the VALUES list built below follows the same order;
            // the idn column is not listed.
            string insert = " INSERT INTO " + CONFIG_TABLE + " (" + ADDON_TYPE.TYPE_IDN + "," + ACTIVE + ",RestrictActiveCtxOption," + RUNORDER + "," + CONFIG + "," + ADDON_TYPE.NAME + "," + PRODUCT  + "," + DESCRIPTION  + ", SystemConfig) VALUES(";

            insert = insert + adoc.Type.ToString() + ",";

            if (adoc.Active)
                insert = insert + "1";
            else
                insert = insert + "0";

            insert = insert + ",";
            if (adoc.RestrictActiveCtxOption)
                insert = insert + "1";
            else
                insert = insert + "0";

            // RunOrder is inlined and followed by the four bound placeholders for Config, Name,
            // Product and Description, in that order.
            insert = insert + "," + adoc.RunOrder.ToString() + ",?,?,?,?, ";
            if (adoc.System)
                insert = insert + "1";
            else
                insert = insert + "0";
            insert += ")";
            string[] sCols = { CONFIG, ADDON_TYPE.NAME, PRODUCT, DESCRIPTION };
            string[] sVals = { adoc.Config, adoc.Name, adoc.Product, adoc.Description };
            if (Insert_Value_Param(insert, sCols, sVals))
            {
                // The reload stamp is set as soon as the insert succeeds, before the new idn is
                // read back.
                ReloadFlag = true;

                // get the idn of the new guy
                string sql = "SELECT " + CONFIG_IDN + " FROM " + CONFIG_TABLE + " WHERE " + ADDON_TYPE.NAME + " = ?";
                string sVal = Get_Single_Value_Param(sql, ADDON_TYPE.NAME, adoc.Name);
                try
                {
                    return Convert.ToInt32(sVal);
                }
                catch
                {
                    return -1;
                }
            }
            else
                return -1;
        }

        /// <summary>
        /// Deletes by idn when ID is above -1, otherwise by name, and throws when neither is set;
        /// in both paths targets and group memberships are removed before the config row, and only
        /// the final delete's result is returned.
        /// </summary>
        public bool DeleteConfig(ADDON_CONFIG adoc)
        {
            string strQuery = "DELETE FROM " + CONFIG_TABLE + " WHERE ";
            bool bRet = false;

            if (adoc.ID > -1)
            {
                // Targets and group memberships are removed first; their results are ignored.
                ClearTargets(adoc.ID);
                strQuery = strQuery + CONFIG_IDN + " = " + adoc.ID.ToString();
                DeleteGroupMemberByConfig(adoc.ID);
                bRet = Execute_Statement(strQuery);
            }
            else if (adoc.Name.Length > 0)
            {
                strQuery = strQuery + ADDON_TYPE.NAME + " = ?";
                ADDON_CONFIG existing = GetConfig(adoc.Name);
                if (existing != null)
                    ClearTargets(existing.ID);
                DeleteGroupMemberByConfig(adoc.Name);
                bRet = Execute_Param(strQuery, ADDON_TYPE.NAME, adoc.Name);
            }
            else
                throw new System.ArgumentException("adoc must have the ID field or name filled in.", "adoc");

            // The reload stamp is written only after a successful delete of the config row.
            if (bRet)
                ReloadFlag = true;

            return bRet;
        }

        /// <summary>
        /// Same cleanup order as the idn path above: memberships, then targets, then the config
        /// row, with no check on the idn value.
        /// </summary>
        public bool DeleteConfig(int ConfigIdn)
        {
            DeleteGroupMemberByConfig(ConfigIdn);
            ClearTargets(ConfigIdn);
            bool bRet = Execute_Statement("DELETE FROM " + CONFIG_TABLE + " WHERE " + CONFIG_IDN + " = " + ConfigIdn.ToString());
            if (bRet)
                ReloadFlag = true;

            return bRet;
        }

        #endregion // configs (ADDON_CONFIG)

        #region types (ADDON_TYPE)

        /// <summary>
        /// Get all the addon types
        /// </summary>
        /// <returns>array of </returns>
        public ADDON_TYPE[] GetAllTypes()
        {
            // All add-on types in idn order; an empty table gives null rather than an empty array.
            DataTable dt = Get_TableValues("SELECT * FROM " + ADDON_TYPE.ADDON_TABLE + " ORDER BY " + ADDON_TYPE.TYPE_IDN);
            if (dt.Rows.Count == 0)
                return null;

            ADDON_TYPE[] aot = new ADDON_TYPE[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                aot[i] = new ADDON_TYPE(dt.Rows[i]);

            return aot;
        }

        #endregion // types (ADDON_TYPE)



        /// <summary>
        /// Appends 1, 2, 3 and so on to the start name until no config has that name. Example:
        /// "Cfg" with Cfg1 and Cfg2 taken returns "Cfg3". bFound is never set, so the loop ends
        /// only through the return inside it.
        /// </summary>
        public string GetNextConfigName(string sStartName)
        {
            bool bFound = false;
            int i = 1;

            while (!bFound)
            {
                string sTest = sStartName + i.ToString();
                string sVal = Get_Single_Value_Param("SELECT " + ADDON_TYPE.NAME + " FROM " + CONFIG_TABLE + " WHERE " + ADDON_TYPE.NAME + " = ?", ADDON_TYPE.NAME, sTest);
                if (sVal.Length == 0)
                    return sTest;
                i++;
            }

            return "";
        }

        /// <summary>
        /// Same numbering as GetNextConfigName, but a name only counts as taken within the given
        /// product and parent; a NOT_EXIST parent compares against top-level groups with IS NULL,
        /// and a null or empty lookup means the name is free.
        /// </summary>
        public string GetNextGroupName(string sStartName, Addon_Group.PRODUCT prod, int iParent)
        {
            bool bFound = false;
            int i = 1;

            while (!bFound)
            {
                string sTest = sStartName + i.ToString();
                string ss = "SELECT GroupName FROM MP_AddOn_Groups WHERE GroupName = ? AND Product_Idn = " + ((int)prod).ToString() + " AND ParentMP_AddOn_Groups_Idn ";
                if (iParent == QuabeRex.NOT_EXIST)
                    ss += " IS NULL";
                else
                    ss = ss + " = " + iParent.ToString();
                string sVal = Get_Single_Value_Param(ss, "GroupName", sTest);
                if (sVal == null || sVal.Length == 0)
                    return sTest;
                i++;
            }

            return "";
        }

        /// <summary>
        /// Returns the highest RunOrder plus one. Example: a max of 7 gives 8. An empty result,
        /// which is what ResetRunOrder leaves, or any text Convert cannot parse gives 1.
        /// </summary>
        public int GetNextRunOrder()
        {
            string s = Get_SingleValue("SELECT MAX(" + RUNORDER + ") FROM " + CONFIG_TABLE);
            if (s.Length > 0)
            {
                try
                {
                    return (Convert.ToInt32(s) + 1);
                }
                catch
                {
                    return 1;
                }
            }
            else
                return 1;
        }
        /// <summary>
        /// Resolves a type name to its idn with a bound parameter; a missing or non-numeric result
        /// gives -1, which GetConfigTypeActive and ImportConfigs rely on.
        /// </summary>
        public int GetAddOnType(string sName)
        {
            string s = Get_Single_Value_Param("SELECT " + ADDON_TYPE.TYPE_IDN + " FROM " + ADDON_TYPE.ADDON_TABLE + " WHERE " + ADDON_TYPE.NAME + " = ?", ADDON_TYPE.NAME, sName);
            if (s.Length > 0)
            {
                try
                {
                    return Convert.ToInt32(s);
                }
                catch
                {
                    return -1;
                }
            }
            else
                return -1;
        }

        /// <summary>
        /// Returns the whole type row as an ADDON_TYPE; no row, or an exception from the
        /// constructor, gives null.
        /// </summary>
        public ADDON_TYPE GetAddOnTypeObject(string sName)
        {
            string sql = "SELECT * FROM " + ADDON_TYPE.ADDON_TABLE + " WHERE " + ADDON_TYPE.NAME + " = ?";
            DataTable dt = Get_TableValues_Param(sql, ADDON_TYPE.NAME, sName);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    try
                    {
                        return new ADDON_TYPE(dt.Rows[0]);
                    }
                    catch { }
                }
            }
            return null;
        }

        public string GetTypeName(int iType)
        {
            // Name of one type by idn, using the same query shape as GetAddonWizardTypeByType.
            return Get_SingleValue("SELECT " + ADDON_TYPE.NAME + " FROM " + ADDON_TYPE.ADDON_TABLE + " WHERE " + ADDON_TYPE.TYPE_IDN + " = " + iType.ToString());
        }

        /// <summary>
        /// Sets RunOrder to NULL on every config, after which GetNextRunOrder starts again at 1.
        /// </summary>
        public bool ResetRunOrder()
        {
            bool bOk = Execute_Statement("UPDATE " + CONFIG_TABLE + " SET " + RUNORDER + " = NULL");
            if (bOk)
                ReloadFlag = true;

            return bOk;
        }

        /// <summary>
        /// Writes the chosen configs to an XML file whose root is CONFIGS, with one CONFIG element
        /// per config carrying a Type attribute set to its type name. A null idn array exports
        /// every config. The method returns false when nothing is found, and a config whose element
        /// cannot be built is left out without error.
        /// </summary>
        public bool ExportConfigs(string sFileName, int[] iConfigIdns)
        {
            ADDON_CONFIG[] Configs = null;
            if (iConfigIdns == null)
                Configs = GetAllConfigs();
            else
            {
                // Builds an inline IN list from the idns. Example: {4, 9} gives "IN (4,9)".
                string sql = "SELECT * FROM " + CONFIG_TABLE + " WHERE " + CONFIG_IDN + " IN (";
                for( int i=0; i<iConfigIdns.Length; i++ )
                {
                    sql += iConfigIdns[i].ToString();
                    if (i < (iConfigIdns.Length - 1))
                        sql += ",";
                }
                sql += ")";
                DataTable dt = Get_TableValues(sql);

                Configs = BuildConfigsFromTable(dt);
            }

            if (Configs == null)
                return false;
            if (Configs.Length == 0)
                return false;

            // build top level document/node
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlNode = xmlDoc.CreateElement(CONFIGS);
            for(int i=0; i<Configs.Length; i++)
            {
                try
                {
                    // kludge - strip off the <?xml> tag if it is there
                    string sTest = Configs[i].Config;
                    // Cuts everything up to and including the first "?>" from stored text that
                    // starts with "<?", so an XML declaration is not carried into the exported
                    // element. Example: "<?xml version=\"1.0\"?><A/>" becomes "<A/>". Only the
                    // in-memory copy is changed.
                    if (sTest.StartsWith("<?"))
                    {
                        sTest = sTest.Substring(sTest.IndexOf("?>") + 2);
                        Configs[i].Config = sTest;
                    }

                    XmlElement xmlConfigNode = Configs[i].BuildXml(xmlDoc.CreateElement(CONFIG));
                    // When GetConfigAOType finds no type it returns null, and the resulting
                    // exception lands in the empty catch, so that config is left out of the
                    // export.
                    xmlConfigNode.SetAttribute("Type", GetConfigAOType(Configs[i].Type).Name);
                    xmlNode.AppendChild(xmlConfigNode);
                }
                catch
                {
                }
            }
            xmlDoc.AppendChild(xmlNode);
            // The file is overwritten (append is false) and written as UTF-8.
            using (TextWriter tr = new StreamWriter(sFileName, false, Encoding.UTF8))
            {
                xmlDoc.Save(tr);
            }
            return true;
        }

        /// <summary>
        /// Reads a file written by ExportConfigs and adds each config whose name is new. When
        /// bOverwrite is set, existing configs are updated from the file. Any exception stops the
        /// loop and returns false, leaving configs already written in place. The results of
        /// AddConfig and UpdateConfig are not checked.
        /// </summary>
        public bool ImportConfigs(string sFileName, bool bOverwrite)
        {
            // A path containing the AIRWATCH text anywhere, directories included and compared
            // case-sensitively, is deleted and reported as a successful import without being read.
            if (sFileName.Contains(AIRWATCH))
            {
                File.Delete(sFileName);
                return true;
            }
            string xmlText = MPFile.LoadScanFile(sFileName);
            if (xmlText.Length == 0)
                return false;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Whitespace is kept so each config's text is read back with the layout it had in
                // the file.
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.LoadXml(xmlText);
                XmlNodeList configNodes = xmlDoc.GetElementsByTagName(CONFIG);
                for (int i = 0; i < configNodes.Count; i++)
                {
                    ADDON_CONFIG adoc = new ADDON_CONFIG();
                    adoc.LoadXML(configNodes[i]);
                    // The type is resolved from the element's Type attribute by name; an unknown
                    // name stores -1, and a missing attribute throws, which ends the import with
                    // false.
                    adoc.Type = GetAddOnType(configNodes[i].Attributes["Type"].Value);
                    ADDON_CONFIG existing = GetConfig(adoc.Name);
                    if (existing == null)
                        AddConfig(adoc);
                    else if (bOverwrite)
                    {
                        adoc.ID = existing.ID;
                        // Overwriting keeps the target database's ID, Active state and RunOrder
                        // and replaces only the text fields, type and remaining flags.
                        adoc.Active = existing.Active;
                        adoc.RunOrder = existing.RunOrder;
                        UpdateConfig(adoc);
                    }
                }
            }
            catch
            {
                return false;
            }

            // The reload stamp is written once after the whole file is processed, whether or not
            // any row changed.
            ReloadFlag = true;

            return true;
        }

        public bool ImportConfigs(string sFileName)
        {
            // Defaults to leaving existing configs untouched.
            return ImportConfigs(sFileName, false);
        }

        #region targets and ADDON_GROUPS
        /// <summary>
        /// Delete a configuration target
        /// </summary>
        /// <param name="iTargetIdn"></param>
        /// <returns></returns>
        public bool DeleteTarget(int iTargetIdn)
        {
            // Removes one target row by its own idn; GetTargetsData calls it to drop targets whose
            // object no longer resolves.
            string sql = "DELETE FROM MP_Addon_Targets WHERE MP_Addon_Targets_Idn = " + iTargetIdn.ToString();
            return Execute_Statement(sql);
        }

        /// <summary>
        /// Get the targeted objects (devices, groups, queries, scopes) for the given config
        /// </summary>
        /// <param name="iConfigIdn"></param>
        /// <returns>List of targeted objects or null if none are targeted to receive the config</returns>
        public ArrayList GetTargetsData(int iConfigIdn)
        {
            // Loads the objects behind each target row of a config for display. Rows whose object
            // cannot be found are deleted as a side effect. The product that decides which object
            // type to load is read from the config's own text through AddOnBase.LoadConfig; a
            // missing config leaves AddOnBase's default product.
            string sql = "SELECT * FROM MP_Addon_Targets WHERE MP_AddOn_Config_Idn = " + iConfigIdn.ToString();
            DataTable dt = Get_TableValues(sql);
            if (dt == null)
                return null;

            if (dt.Rows.Count == 0)
                return null;

            AddOnBase cfg = new AddOnBase();
            ADDON_CONFIG config = GetConfig(iConfigIdn);
            if (config != null)
                cfg.LoadConfig(config.Config);

            ArrayList al = new ArrayList(dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The switch uses the raw TARGET_TYPE numbers: 1 device, 2 device group, 3 query,
                // 4 scope; any other value is skipped.
                switch (Convert.ToInt32(dt.Rows[i]["Type"].ToString()))
                {
                    // PATCH configs load the device through the Computer columns and other
                    // products through the Device columns; an item with no ID above NOT_EXIST
                    // counts as gone and its target row is deleted.
                    case 1:
                        ComputerItem item = null;
                        if (cfg.Product == LDPRODUCT.PATCH)
                            item = GetTargetComputer(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                        else
                            item = GetTargetDevice(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                        if (item != null && item.ID > QuabeRex.NOT_EXIST)
                            al.Add(item);
                        else
                            DeleteTarget(Convert.ToInt32(dt.Rows[i]["MP_Addon_Targets_Idn"].ToString()));
                        break;

                    // ONDEMAND groups are add-on groups and PATCH groups are custom groups; for
                    // any other product the row is neither returned nor deleted.
                    case 2:
                        if (cfg.Product == LDPRODUCT.ONDEMAND)
                        {
                            Addon_Group grp = GetGroup(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                            if (grp != null)
                                al.Add(grp);
                            else
                                DeleteTarget(Convert.ToInt32(dt.Rows[i]["MP_Addon_Targets_Idn"].ToString()));
                        }
                        else if (cfg.Product == LDPRODUCT.PATCH)
                        {
                            CustomGroup cg = GetCustomGroup(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                            if (cg != null)
                                al.Add(cg);
                            else
                                DeleteTarget(Convert.ToInt32(dt.Rows[i]["MP_Addon_Targets_Idn"].ToString()));
                        }
                        break;

                    // PATCH queries load as Query2 and ONDEMAND queries as MPQuery; rows under
                    // other products are left alone.
                    case 3:
                        if (cfg.Product == LDPRODUCT.PATCH)
                        {
                            Query2 q = GetQuery(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                            if (q != null)
                                al.Add(q);
                            else
                                DeleteTarget(Convert.ToInt32(dt.Rows[i]["MP_Addon_Targets_Idn"].ToString()));
                        }
                        else if (cfg.Product == LDPRODUCT.ONDEMAND)
                        {
                            MPQuery q = GetMPQuery(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                            if (q != null)
                                al.Add(q);
                            else
                                DeleteTarget(Convert.ToInt32(dt.Rows[i]["MP_Addon_Targets_Idn"].ToString()));
                        }
                        break;

                    // Scopes are loaded the same way for every product.
                    case 4:
                        Scope sc = GetScope(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                        if (sc != null)
                            al.Add(sc);
                        else
                            DeleteTarget(Convert.ToInt32(dt.Rows[i]["MP_Addon_Targets_Idn"].ToString()));
                        break;
                }
            }

            return al;
        }

        /// <summary>
        /// Fetches ID and display name through the Device columns and returns the first item, or
        /// null when nothing comes back.
        /// </summary>
        public ComputerItem GetTargetDevice(int iComputerIdn)
        {
            string[] sCols = { "Device.ID", "Device.Device Name" };
            ComputerList cl = GetComputerData(sCols, new int[] { iComputerIdn });
            if (cl != null)
            {
                if (cl.Items.Count > 0)
                    return (ComputerItem)cl.Items[0];
            }
            return null;
        }

        /// <summary>
        /// Same as GetTargetDevice but through the Computer columns, which is the set PATCH configs
        /// use.
        /// </summary>
        public ComputerItem GetTargetComputer(int iComputerIdn)
        {
            string[] sCols = { "Computer.ID", "Computer.Display Name" };
            ComputerList cl = GetComputerData(sCols, new int[] { iComputerIdn });
            if (cl != null)
            {
                if (cl.Items.Count > 0)
                    return (ComputerItem)cl.Items[0];
            }
            return null;
        }

        /// <summary>
        /// Linear scan by ID that skips null entries, so each call costs the current list length
        /// and building a large list with it grows quadratically.
        /// </summary>
        private bool IsInTargetArrayList(ComputerList itms, int iComputerIdn)
        {
            if (itms == null)
                return false;
            if (itms.Items.Count == 0)
                return false;

            for (int i = 0; i < itms.Items.Count; i++)
            {
                if (itms.Items[i] != null)
                {
                    if (((ComputerItem)itms.Items[i]).ID == iComputerIdn)
                        return true;
                }
                else
                    continue;
            }

            return false;
        }
        /// <summary>
        /// Get an array of idns for all the computers who are the targets
        /// for a give config
        /// </summary>
        /// <param name="iConfigIdn"></param>
        /// <returns></returns>
        public int[] GetTargetedComputerIdns(int iConfigIdn)
        {
            // Copies the IDs of the expanded target list; when a query rule fails, the result is
            // the single placeholder ID -1 from GetTargetedComputers.
            ComputerList cl = GetTargetedComputers(iConfigIdn);
            if (cl == null)
                return null;

            int[] i = new int[cl.Items.Count];
            for (int j = 0; j < cl.Items.Count; j++)
                i[j] = ((ComputerItem)cl.Items[j]).ID;

            return i;
        }

        /// <summary>
        /// Returns null when the config has no target rows. When any query target fails its
        /// association check, it returns a one-item list holding ID -1 and the text "&lt;Target
        /// list missing&gt;". Otherwise every target is expanded to computers.
        /// </summary>
        public ComputerList GetTargetedComputers(int iConfigIdn)
        {
            string sql = "SELECT * FROM MP_Addon_Targets WHERE MP_AddOn_Config_Idn = " + iConfigIdn.ToString();
            DataTable dt = Get_TableValues(sql);
            if (dt == null)
            {
                return null;
            }
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            ADDON_CONFIG config = GetConfig(iConfigIdn);

            AddOnBase cfg = new AddOnBase();
            if (config != null)
            {
                cfg.LoadConfig(config.Config);
            }

            if (AnyTargetRuleBroken(cfg, dt))
            {
                ComputerList cl = new ComputerList();
                cl.Add(new ComputerItem(-1, "<Target list missing>"));
                return cl;
            }
            else
                return GetTargetedComputersEx(cfg, dt);
        }

        /// <summary>
        /// Only query targets (type 3) are checked, through CheckQueryAssociation with the config's
        /// product; the first failure returns true.
        /// </summary>
        private bool AnyTargetRuleBroken(AddOnBase cfg, DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                switch (Convert.ToInt32(dt.Rows[i]["Type"].ToString()))
                {
                    case 3:
                        if (!CheckQueryAssociation(cfg.Product, Convert.ToInt32(dt.Rows[i]["Object_Idn"])))
                        {
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Expands every target row into computers and adds each ID once, using IsInTargetArrayList
        /// as the de-duplication check. PATCH configs fetch through the Computer columns and
        /// ONDEMAND configs through the Device columns. Any other product adds nothing.
        /// </summary>
        public ComputerList GetTargetedComputersEx(AddOnBase cfg, DataTable dt)
        {
            ComputerList cl = new ComputerList();

            // go through all the targeted items
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int[] iVals = null;
                switch (Convert.ToInt32(dt.Rows[i]["Type"].ToString()))
                {
                    case 1:     // different depending on product type
                        // A direct device target is checked by its object idn before fetching, so
                        // the same device listed twice, or already added through a group, is
                        // fetched only once.
                        if (!IsInTargetArrayList(cl, Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString())))
                        {
                            if (cfg.Product == LDPRODUCT.PATCH)
                                cl.Add(GetTargetComputer(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString())));
                            else if (cfg.Product == LDPRODUCT.ONDEMAND)
                                cl.Add(GetTargetDevice(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString())));
                        }
                        break;

                    case 2:  // device group - gets all the devices for the group
                        if (cfg.Product == LDPRODUCT.ONDEMAND)
                            iVals = GetDeviceGroupDevices(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                        else if (cfg.Product == LDPRODUCT.PATCH)
                            iVals = GetDeviceGroupComputers(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));

                        // Each member id of the group is checked against the list before being
                        // fetched, so overlapping groups add each computer once.
                        if (iVals != null)
                        {
                            for (int j=0; j<iVals.Length; j++)
                            {
                                if (!IsInTargetArrayList(cl, iVals[j]))
                                {
                                    if (cfg.Product == LDPRODUCT.PATCH)
                                        cl.Add(GetTargetComputer(iVals[j]));
                                    else if (cfg.Product == LDPRODUCT.ONDEMAND)
                                        cl.Add(GetTargetDevice(iVals[j]));
                                }
                            }
                        }
                        break;

                    // The query's stored name is looked up first and the member ids are computed
                    // from that name: from Query for PATCH and from MP_Query for ONDEMAND.
                    case 3: // query 
                        if( cfg.Product == LDPRODUCT.PATCH )
                            iVals = GetQueryComputerIdns(Get_SingleValue("SELECT Name FROM Query WHERE Query_Idn = " + dt.Rows[i]["Object_Idn"].ToString()));
                        else if(cfg.Product == LDPRODUCT.ONDEMAND)
                            iVals = GetQueryDeviceIdns(Get_SingleValue("SELECT Name FROM MP_Query WHERE MP_Query_Idn = " + dt.Rows[i]["Object_Idn"].ToString()));

                        if (iVals != null)
                        {
                            for (int j = 0; j < iVals.Length; j++)
                            {
                                if (!IsInTargetArrayList(cl, iVals[j]))
                                {
                                    if (cfg.Product == LDPRODUCT.PATCH)
                                        cl.Add(GetTargetComputer(iVals[j]));
                                    else if (cfg.Product == LDPRODUCT.ONDEMAND)
                                        cl.Add(GetTargetDevice(iVals[j]));
                                }
                            }
                        }
                        break;

                    // These scope ids are then fetched with GetTargetDevice for ONDEMAND configs,
                    // the same as the ids from the other target types.
                    case 4:     // scope
                        // always get computer ids
                        iVals = GetScopeComputers(Convert.ToInt32(dt.Rows[i]["Object_Idn"].ToString()));
                        if (iVals != null)
                        {
                            for (int j = 0; j < iVals.Length; j++)
                            {
                                if (!IsInTargetArrayList(cl, iVals[j]))
                                {
                                    if (cfg.Product == LDPRODUCT.PATCH)
                                        cl.Add(GetTargetComputer(iVals[j]));
                                    else if (cfg.Product == LDPRODUCT.ONDEMAND)
                                        cl.Add(GetTargetDevice(iVals[j]));
                                }
                            }
                        }
                        break;
                }
            }

            return cl;
        }


        /// <summary>
        /// Delete all the targets (recipients) of a configuration
        /// </summary>
        /// <param name="iConfigIdn"> config idn</param>
        /// <returns>true if successful</returns>
        public bool ClearTargets(int iConfigIdn)
        {
            // Removes every target row of the config; DeleteConfig calls this before deleting the
            // config row itself.
            string sql = "DELETE FROM MP_Addon_Targets WHERE MP_AddOn_Config_Idn = " + iConfigIdn.ToString();
            return Execute_Statement(sql);
        }

        /// <summary>
        /// add a new item to target/recipient for a configuration
        /// </summary>
        /// <param name="iConfigIdn"></param>
        /// <param name="eType"></param>
        /// <param name="iObjectIdn"></param>
        /// <returns></returns>
        public bool AddTarget(int iConfigIdn, TARGET_TYPE eType, int iObjectIdn)
        {
            // Targets added through this overload are stored with DBOnly set to 0.
            return AddTarget(iConfigIdn, eType, iObjectIdn, false);
        }

        /// <summary>
        /// The flag is stored as 1 or 0 through AddMPTarget, and DBOnlyTargets reads it back.
        /// </summary>
        public bool AddTarget(int iConfigIdn, TARGET_TYPE eType, int iObjectIdn, bool bDBOnly)
        {
            int iDBOnly = 0;
            if (bDBOnly)
                iDBOnly = 1;

            return AddMPTarget(iConfigIdn, (int)eType, iObjectIdn, iDBOnly);
        }

        ///<summary>
        /// Determine whether or not a particular computer has been targeted for
        /// a particular configuration
        /// 
        ///</summary>
        /// <param name="sDeviceID"> device id in the form returned from get_UID</param>
        /// <param name="iConfigIdn"> configuration to check</param>
        /// <returns> true if the config is targeted for this computer, false otherwise</returns>
        public bool IsTargeted(string sDeviceID, int iConfigIdn)
        {
            // Translates the device id string into a computer idn and applies the numeric rules;
            // an idn of NOT_EXIST makes the answer false.
            int iComputerId = GetComputerIdnByDeviceId(sDeviceID);
            return IsTargeted(iComputerId, iConfigIdn);
        }

        public bool IsTargetedDevice(int iComputerIdn, int iConfigIdn)
        {
            // True when a DEVICE target row names this computer directly; any non-empty result
            // counts.
            string sql = "SELECT MP_Addon_Targets_Idn FROM MP_Addon_Targets WHERE " +
                " MP_AddOn_Config_Idn = " + iConfigIdn.ToString() +
                " AND Type = " + ((int)TARGET_TYPE.DEVICE).ToString() + " AND Object_Idn = " + iComputerIdn.ToString();
            string sRes = Get_SingleValue(sql);
            if (sRes != null)
            {
                if (sRes.Length > 0)
                    return true;
            }
            return false;
        }

        public bool IsTargetedDeviceGroup(int iComputerIdn, int iConfigIdn)
        {
            // True when the config targets a custom group that lists the computer in
            // CustomGroupComputer; IsTargeted uses this for PATCH configs.
            string sql = "SELECT MP_Addon_Targets_Idn FROM MP_Addon_Targets A, CustomGroupComputer B WHERE " +
                " A.MP_AddOn_Config_Idn = " + iConfigIdn.ToString() +
                " AND A.Type = " + ((int)TARGET_TYPE.DEVICEGROUP).ToString() +
                 " AND A.Object_Idn = B.CustomGroup_Idn AND B.Member_Idn = " + iComputerIdn.ToString();
            string sRes = Get_SingleValue(sql);
            if (sRes != null)
            {
                if (sRes.Length > 0)
                    return true;
            }
            return false;
        }

        public bool IsTargetedACDeviceGroup(int iComputerIdn, int iConfigIdn)
        {
            // True when the config targets an add-on group with the computer in
            // MP_AC_Groups_MemsDev; IsTargeted uses this for ONDEMAND configs.
            string sql = "SELECT MP_Addon_Targets_Idn FROM MP_Addon_Targets A, MP_AC_Groups_MemsDev B WHERE " +
                " A.MP_AddOn_Config_Idn = " + iConfigIdn.ToString() +
                " AND A.Type = " + ((int)TARGET_TYPE.DEVICEGROUP).ToString() +
                 " AND A.Object_Idn = B.MP_Addon_Groups_Idn AND B.MP_AC_Devices_Idn = " + iComputerIdn.ToString();
            string sRes = Get_SingleValue(sql);
            if (sRes != null)
            {
                if (sRes.Length > 0)
                    return true;
            }
            return false;
        }
        public bool IsTargetedScope(int iComputerIdn, int iConfigIdn)
        {
            // True when a SCOPE target row names a scope that includes the computer in
            // ScopeComputer.
            string sql = "SELECT MP_Addon_Targets_Idn FROM MP_Addon_Targets A, ScopeComputer B WHERE " +
                " MP_AddOn_Config_Idn = " + iConfigIdn.ToString() +
                " AND Type = " + ((int)TARGET_TYPE.SCOPE).ToString() +
                 " AND A.Object_Idn = B.Scope_Idn AND B.Computer_Idn = " + iComputerIdn.ToString();
            string sRes = Get_SingleValue(sql);
            if (sRes != null)
            {
                if (sRes.Length > 0)
                    return true;
            }
            return false;
        }

        public bool IsTargetedQuery(int iComputerIdn, int iConfigIdn)
        {
            // Uses the non-AC membership test, the one IsTargeted applies to PATCH configs.
            return IsTargetedQuery(iComputerIdn, iConfigIdn, false);
        }
        public bool IsTargetedQuery(int iComputerIdn, int iConfigIdn, bool bACQuery)
        {
            // Runs the membership test for every query target of the config and returns true at
            // the first query containing the computer; bACQuery chooses IsComputerInACQuery over
            // IsComputerInQuery.
            string sql = "SELECT Object_Idn FROM MP_Addon_Targets WHERE " +
                " MP_AddOn_Config_Idn = " + iConfigIdn.ToString() +
                " AND Type = " + ((int)TARGET_TYPE.QUERY).ToString();
            string[] sRes = Get_MultipleValues(sql);
            if (sRes == null || sRes.Length == 0)
                return false;

            for (int i = 0; i < sRes.Length; i++)
            {
                if (bACQuery)
                {
                    if (IsComputerInACQuery(Convert.ToInt32(sRes[i]), iComputerIdn))
                        return true;
                }
                else
                {
                    if (IsComputerInQuery(Convert.ToInt32(sRes[i]), iComputerIdn))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Is a particular computer targeted to receive a particular configuration?
        /// </summary>
        /// <param name="iComputerIdn"></param>
        /// <param name="iConfigIdn"></param>
        /// <returns></returns>
        public bool IsTargeted(int iComputerIdn, int iConfigIdn)
        {
            // A computer idn of NOT_EXIST is never targeted.
            if (iComputerIdn == QuabeRex.NOT_EXIST)
                return false;

            // A config idn of NOT_EXIST means no config filter, so every existing computer counts;
            // BuildComputerListFromTable relies on this to keep all rows.
            if (iConfigIdn == QuabeRex.NOT_EXIST)
                return true;

            // A config with no target rows applies to every computer.
            if (!this.HasTargets(iConfigIdn))
                return true;

            // The product read from the config text decides which group and query tables are
            // checked; direct device and scope targets are checked for every product, and for
            // products other than PATCH and ONDEMAND they are the only checks.
            ADDON_CONFIG config = GetConfig(iConfigIdn);
            AddOnBase cfg = new AddOnBase();
            if (config != null)
                cfg.LoadConfig(config.Config);

            // is this computer in the targeted list by name or idn?
            if (IsTargetedDevice(iComputerIdn, iConfigIdn))
                return true;

            if (cfg.Product == LDPRODUCT.PATCH)
            {
                if (IsTargetedDeviceGroup(iComputerIdn, iConfigIdn))
                    return true;
            }
            else if(cfg.Product == LDPRODUCT.ONDEMAND)
            {
                if (IsTargetedACDeviceGroup(iComputerIdn, iConfigIdn))
                    return true;
            }

            // check the scopes
            if (IsTargetedScope(iComputerIdn, iConfigIdn))
                return true;

            // check the queries
            if (cfg.Product == LDPRODUCT.PATCH)
            {
                if (IsTargetedQuery(iComputerIdn, iConfigIdn))
                    return true;
            }
            else if (cfg.Product == LDPRODUCT.ONDEMAND)
            {
                if (IsTargetedQuery(iComputerIdn, iConfigIdn, true))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does a config have anything targeted to receive it
        /// </summary>
        /// <param name="iConfigIdn"></param>
        /// <returns></returns>
        public bool HasTargets(int iConfigIdn)
        {
            // Counts the target rows; a count above zero is true and a result Convert cannot parse
            // is false.
            string sVal = Get_SingleValue("SELECT COUNT(Object_Idn) FROM MP_Addon_Targets WHERE MP_AddOn_Config_Idn = " + iConfigIdn.ToString());
            try
            {
                int iVal = Convert.ToInt32(sVal);
                if (iVal > 0)
                    return true;
            }
            catch
            {
            }
            return false;
        }

        public bool DBOnlyTargets(int iConfigIdn)
        {
            // Reads DBOnly from whichever target row Get_SingleValue returns, so with several
            // targets only that one value is consulted; a value above zero means true.
            string sVal = Get_SingleValue("SELECT DBOnly FROM MP_Addon_Targets WHERE MP_AddOn_Config_Idn = " + iConfigIdn.ToString());
            try
            {
                int iVal = Convert.ToInt32(sVal);
                if (iVal > 0)
                    return true;
            }
            catch
            {
            }
            return false;
        }

        public MPQuery[] GetTargetMPQueries(int iConfigIdn)
        {
            // One MPQuery per query target of the config, in the order the ids come back.
            string[] sRes = Get_MultipleValues("SELECT Object_Idn FROM MP_Addon_Targets WHERE MP_AddOn_Config_Idn = " + iConfigIdn.ToString() + " AND Type = " + ((int)TARGET_TYPE.QUERY).ToString());
            if (sRes == null || sRes.Length == 0)
                return null;

            MPQuery[] q = new MPQuery[sRes.Length];
            for (int i = 0; i < sRes.Length; i++)
            {
                q[i] = GetMPQuery(Convert.ToInt32(sRes[i]));
            }

            return q;
        }


        public QueryInterp[] GetTargetQueries(int iConfigIdn)
        {
            // Builds a parsed QueryInterp for each query target from the Filter text in Query,
            // bound to this database. The returned array is parallel to the target ids. An empty
            // or null filter leaves a null entry.
            string[] sRes = Get_MultipleValues("SELECT Object_Idn FROM MP_Addon_Targets WHERE MP_AddOn_Config_Idn = " + iConfigIdn.ToString() + " AND Type = " + ((int)TARGET_TYPE.QUERY).ToString());
            if (sRes == null || sRes.Length == 0)
                return null;

            QueryInterp[] q = new QueryInterp[sRes.Length];
            for (int i = 0; i < sRes.Length; i++)
            {
                string s = Get_SingleValue("SELECT Filter FROM Query WHERE Query_Idn = " + sRes[i]);
                if( s != null )
                {
                    if( s.Length > 0 )
                    {
                        q[i] = new QueryInterp();
                        q[i].Query = s;
                        q[i].ID = Convert.ToInt32(sRes[i]);
                        q[i].Database = (SingleDatabase)this;
                        q[i].Parse();
                    }
                    else
                        q[i] = null;
                }
            }

            return q;
        }


        #endregion // targets and ADDON_GROUPS

        #region Get10FromDay30

        /// <summary>
        /// Get computers which have one or more "10s" when a "30" is present
        /// </summary>
        /// <param name="sDisplay"></param>
        /// <param name="sDupeVals"></param>
        /// <returns></returns>
        public ComputerList GetDuplicateComputerList(string[] sDisplay, string[] sDupeVals)
        {
            // Wraps each attribute name in a DeleteDupeItem with no excludes, then defers to the
            // DeleteDupeItem overload without a config filter.
            DeleteDupeItem[] dups = new DeleteDupeItem[sDupeVals.Length];
            for (int i = 0; i < sDupeVals.Length; i++)
            {
                dups[i] = new DeleteDupeItem();
                dups[i].Attribute = sDupeVals[i];
            }

            return GetDuplicateComputerList(sDisplay, dups);
        }

        public ComputerList GetDuplicateComputerList(string[] sDisplay, string[] sDupeVals, int iConfigId)
        {
            // Same wrapping as the overload above, passing the config idn so the result is limited
            // to computers targeted by that config.
            DeleteDupeItem[] dups = new DeleteDupeItem[sDupeVals.Length];
            for (int i = 0; i < sDupeVals.Length; i++)
            {
                dups[i] = new DeleteDupeItem();
                dups[i].Attribute = sDupeVals[i];
            }

            return GetDuplicateComputerList(sDisplay, dups, iConfigId);
        }


        public ComputerList GetDuplicateComputerList(string[] sDisplay, DeleteDupeItem[] sDupeVals)
        {
            // NOT_EXIST skips the targeting filter in the main overload.
            return GetDuplicateComputerList(sDisplay, sDupeVals, QuabeRex.NOT_EXIST);
        }

        /// <summary>
        /// Returns the duplicate computers to remove. These are computers that share every
        /// duplicate attribute value with another computer, with the most recent one of each
        /// matching run left out. The method builds a self-joined SQL query from the attribute
        /// names, runs it, then walks the sorted rows. The first display attribute's column is the
        /// join key, so that column name must exist in every table involved. The last display
        /// attribute is read as the date that decides which computer is newest.
        /// </summary>
        public ComputerList GetDuplicateComputerList(string[] sDisplay, DeleteDupeItem[] sDupeVals, int iConfigIdn)
        {
            DalWrapper dao = DalWrapper.BuildDalWrapper(GetConString());
            // Att holds the display attributes followed by the duplicate attributes; every
            // parallel array below uses this index order.
            string[] Att = new string[sDisplay.Length + sDupeVals.Length];
            int i = 0;
            for (i = 0; i < sDisplay.Length; i++)
                Att[i] = sDisplay[i];
            for (i = 0; i < sDupeVals.Length; i++)
                Att[i + sDisplay.Length] = sDupeVals[i].Attribute;

            // Gets the generated SQL for all attributes so each one's column and table can be
            // parsed out of it by position.
            string sRes = dao.GetSQL(GetConString(), "", null, null, Att, 0);

            // parse the table names and column names out
            string[] sCols = new string[Att.Length];
            string[] sTabs = new string[Att.Length];
            string[] sNames = new string[Att.Length];
            for (i = 0; i < Att.Length; i++)
            {
                dao.ParseSQLForColAndTable(sRes, i, ref sCols[i], ref sTabs[i]);
            }

            // give these guys array index names
            for (i = 0; i < sDisplay.Length; i++)
            {
                if (sNames[i] == null)
                {
                    if (i > 0)
                    {
                        for( int j=i; j<sDisplay.Length; j++ )
                        {
                            if (sTabs[j] == sTabs[i - 1])
                                sNames[j] = sNames[i - 1];
                        }
                    }
                    if (sNames[i] == null)
                        sNames[i] = "D" + i.ToString();
                }
            }
            // and give these guys array index names
            for (i = sDisplay.Length; i < sTabs.Length; i++)
            {
                if (sNames[i] == null)
                {
                    for (int j = i; j < sTabs.Length; j++)
                    {
                        if (sTabs[j] == sTabs[i])
                            sNames[j] = sNames[i];
                    }
                    if(sNames[i] == null)
                        sNames[i] = "A" + (i * 2).ToString();
                }
            }

            // build the outer select
            string sQuery = "SELECT DISTINCT ";
            string sFrom = " FROM ";
            string sWhere = " WHERE ";
            string sOrder = " ORDER BY ";
            // Selects each display column; a table already present earlier in the display list is
            // not added to FROM again, and every display alias other than the first is joined to
            // the first on the key column.
            for (i = 0; i < sDisplay.Length; i++)
            {
                sQuery = sQuery + sNames[i] + "." + sCols[i] + ", ";

                bool bFound = false;
                for (int j = (i - 1); j >= 0; j--)
                {
                    if( sTabs[j] == sTabs[i] )
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    sFrom = sFrom + sTabs[i] + " " + sNames[i] + ", ";
                }

                if ((i > 0) && (sNames[i] != sNames[0]))
                    sWhere = sWhere + sNames[i] + "." + sCols[0] + " = " + sNames[0] + "." + sCols[0] + " AND ";
            }
            // Adds a second copy of the first table under alias D(n+1), where n is the number of
            // display attributes, and requires a different key. Each row therefore pairs a listed
            // computer with another computer. Example: 2 display attributes give alias D3.
            string sInner = " D" + (sDisplay.Length + 1).ToString();
            sFrom = sFrom + sTabs[0] + sInner + ", ";
            sWhere = sWhere + sNames[0] + "." + sCols[0] + " <> " + sInner + "." + sCols[0] + " AND ";

            // build the inner select
            for (i = sDisplay.Length; i < sTabs.Length; i++)
            {
                sQuery = sQuery + sNames[i] + "." + sCols[i] + " ,";
                bool  bFnd = false;
                for( int j=sDisplay.Length; j<i; j++ )
                {
                    if( sNames[j] == sNames[i] )
                    {
                        bFnd = true;
                        break;
                    }
                }
                sWhere = sWhere + sNames[i] + "." + sCols[i] + " = A" + (2 * i + 1).ToString() + "." + sCols[i] + " AND ";
                // if there were any excludes, lets exclude those
                //
                if (sDupeVals[i - sDisplay.Length].Excludes != null)
                {
                    if (sDupeVals[i - sDisplay.Length].Excludes.Length != 0)
                    {
                        string sTmp = "";
                        for (int k = 0; k < sDupeVals[i - sDisplay.Length].Excludes.Length; k++)
                        {
                            sTmp = sTmp + "'" + (sDupeVals[i - sDisplay.Length].Excludes[k] ?? "").Replace("'", "''") + "'";
                            if (k < (sDupeVals[i - sDisplay.Length].Excludes.Length - 1))
                                sTmp = sTmp + ",";
                        }
                        if (sTmp.Length > 0)
                            sWhere = sWhere + sNames[i] + "." + sCols[i] + " NOT IN ( " + sTmp + ") AND ";
                    }
                }
                // Rows are sorted by every duplicate column, so computers sharing all values come
                // out adjacent, which the pass below depends on.
                sOrder = sOrder + sNames[i] + "." + sCols[i] + ", ";
                // The first time an alias is seen, its table is added twice. The key column ties
                // A(2i) to the listed computer and A(2i+1) to the other computer D(n+1).
                if (!bFnd)
                {
                    sFrom = sFrom + sTabs[i] + " " + sNames[i] + ", " + sTabs[i] + " A" + (2 * i + 1).ToString() + ", ";
                    sWhere = sWhere + sNames[0] + "." + sCols[0] + " = " + sNames[i] + "." + sCols[0] + " AND " + " A" + (2 * i + 1).ToString() + "." + sCols[0] + " = " + sInner + "." + sCols[0] + " AND ";
                }
            }
            // Within a run of equal values, rows are ordered by the last display attribute, the
            // one compared as a date below.
            sOrder = sOrder + sNames[sDisplay.Length - 1] + "." + sCols[sDisplay.Length - 1];

            // assemble the whole query
            sQuery = sQuery.Trim();
            sFrom = sFrom.Trim();
            sWhere = sWhere.Trim();
            sOrder = sOrder.Trim();
            if (sQuery.EndsWith(","))
                sQuery = sQuery.Substring(0, sQuery.Length - 1);
            if (sFrom.EndsWith(","))
                sFrom = sFrom.Substring(0, sFrom.Length - 1);
            // The WHERE fragments all end with " AND", so the last one is cut before the statement
            // is assembled.
            if (sWhere.EndsWith(" AND"))
                sWhere = sWhere.Substring(0, sWhere.Length - " AND".Length);
            if (sOrder.EndsWith(","))
                sOrder = sOrder.Substring(0, sOrder.Length - 1);
            else if (sOrder == "ORDER BY")
                sOrder = "";

            // Only the listed computer's columns are selected, so DISTINCT folds the several rows
            // a computer produces when it matches more than one other computer into one.
            sRes = sQuery + " " + sFrom + " " + sWhere + " " + sOrder;

            // give this sucka to the caller
            DataTable dt = Get_TableValues(sRes);
            ComputerList cl = BuildComputerListFromTable(dt, Att);

            ComputerList cl2 = new ComputerList();
            if (cl != null)
            {
                ComputerItem ci = null;

                // ci is the newest row of the current run. A row whose duplicate values differ
                // from ci, compared case-insensitively with null read as empty, starts a new run.
                // A matching row sends whichever of the two is older to cl2.
                for (int j = 0; j < cl.Items.Count; j++)
                {
                    ComputerItem item = (ComputerItem)cl.Items[j];
                    if ((iConfigIdn == QuabeRex.NOT_EXIST) || IsTargeted(item.ID, iConfigIdn))
                    {
                        if (ci == null)
                            ci = item;
                        else
                        {
                            // see if the two items are basically the same
                            bool bMatch = true;
                            for (int k = sDisplay.Length; k < Att.Length; k++)
                            {
                                if ((ci.GetValue(Att[k]) ?? "").ToLower() != (item.GetValue(Att[k]) ?? "").ToLower())
                                {
                                    ci = item;
                                    bMatch = false;
                                    break;
                                }
                            }

                            // if they are the same thing, we have a match
                            if (bMatch)
                            {
                                // A null date counts as older: two nulls send the new row to cl2;
                                // a null on ci sends ci to cl2 and keeps the new row as reference.
                                if (ci.GetValue(sDisplay[sDisplay.Length - 1]) == null)
                                {
                                    if (item.GetValue(sDisplay[sDisplay.Length - 1]) == null)
                                        cl2.Items.Add(item);
                                    else
                                    {
                                        cl2.Items.Add(ci);
                                        ci = item;
                                    }
                                }

                                else if (item.GetValue(sDisplay[sDisplay.Length - 1]) == null)
                                    cl2.Items.Add(item);
                                else
                                {
                                    // Dates that fail to parse stay at MinValue and therefore
                                    // count as oldest. Example: a run dated day 1, day 5, day 3
                                    // adds day 1, then day 3, and leaves day 5 out of the result.
                                    DateTime dt1 = DateTime.MinValue;
                                    DateTime dt2 = DateTime.MinValue;

                                    // parse them into dates
                                    try
                                    {
                                            dt1 = Convert.ToDateTime(ci.GetValue(sDisplay[sDisplay.Length - 1]));
                                            dt2 = Convert.ToDateTime(item.GetValue(sDisplay[sDisplay.Length - 1]));
                                    }
                                    catch
                                    { }

                                    // see which one is more recent
                                    if (dt1 <= dt2)
                                    {
                                        cl2.Items.Add(ci);
                                        ci = item;
                                    }
                                    else
                                        cl2.Items.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            return cl2;
        }

        #endregion //Get10FromDay30

        #region GetOldComputersFromDay

        /// <summary>
        /// Get computers that are older than the passed days
        /// </summary>
        /// <param name="sDisplay"></param>
        /// <param name="iDays"></param>
        /// <param name="iConfigIdn"></param>
        /// <param name="sAttrib"></param>
        /// <returns></returns>
        public ComputerList GetOldComputerList(string[] sDisplay, int iDays, int iConfigIdn, string sAttrib)
        {
            // Keeps computers whose sAttrib value is earlier than now minus iDays. Example: iDays
            // 30 gives a cutoff 30 days before the current time. The cutoff is written with
            // DateTime.ToString, so its text follows the current culture. Rows are then limited to
            // computers targeted by the config.
            DalWrapper dao = DalWrapper.BuildDalWrapper(GetConString());
            DateTime dt = DateTime.Now.AddDays(-iDays);
            string s = SingleShared.AddQuotes(sAttrib) + " < \"" + dt.ToString() + "\"";
            string sRes = dao.GetSQL(GetConString(), s, null, null, sDisplay, 0);

            DataTable dtable = Get_TableValues(sRes);

            return BuildComputerListFromTable(dtable, sDisplay, iConfigIdn);
        }

        public ComputerList GetOldComputerList(string[] sDisplay, int iDays, int iConfigIdn)
        {
            DalWrapper dao = DalWrapper.BuildDalWrapper(GetConString());

            DateTime dt = DateTime.Now.AddDays(-iDays);
            // Same as the overload above, with the attribute fixed to the computer's last hardware
            // scan date.
            string s = "Computer.\"Last Hardware Scan Date\" < \"" + dt.ToString() + "\"";
            string sRes = dao.GetSQL(GetConString(), s, null, null, sDisplay, 0);

            DataTable dtable = Get_TableValues(sRes);

            return BuildComputerListFromTable(dtable, sDisplay, iConfigIdn);
        }

        /// <summary>
        /// Fills one ComputerItem per row, reading columns by position in sArr's order and storing
        /// DBNull as null. ID and Name are taken from the Computer.ID and Computer.Display Name
        /// attributes, matched case-insensitively. Only rows passing IsTargeted are kept. A null or
        /// empty table gives null, while rows that all fail the filter give an empty list.
        /// </summary>
        protected ComputerList BuildComputerListFromTable(DataTable dt, string[] sArr, int iConfigIdn)
        {
            if (dt == null)
                return null;
            else if (dt.Rows.Count == 0)
                return null;

            ComputerList cl = new ComputerList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ComputerItem item = new ComputerItem();

                for (int j = 0; j < sArr.Length; j++)
                {
                    // The value is stored under the attribute name itself, which is how
                    // GetDuplicateComputerList later reads it back with GetValue.
                    if (Convert.IsDBNull(dt.Rows[i][j]))
                        item.SetValue(sArr[j], (string)null);
                    else
                        item.SetValue(sArr[j], dt.Rows[i][j].ToString().Trim());

                    // store on ID and Display name
                    switch (sArr[j].ToUpper())
                    {
                        case "COMPUTER.ID":
                            if (Convert.IsDBNull(dt.Rows[i][j]))
                                item.ID = -1;
                            item.ID = QuabeRex.GetInt(dt.Rows[i][j]);
                            break;
                        case "COMPUTER.DISPLAY NAME":
                            if (Convert.IsDBNull(dt.Rows[i][j]))
                                item.Name = "";
                            item.Name = dt.Rows[i][j].ToString().Trim();
                            break;
                    }
                }

                // An item without a Computer.ID attribute keeps ComputerItem's default ID when
                // passed to IsTargeted.
                if (IsTargeted(item.ID, iConfigIdn))
                    cl.Items.Add(item);
            }

            return cl;
        }

        //  end of GetOldComputersFromDay

        #endregion //End of GetOldComputersFromDay

        #region Barcode History

        public DataTable GetBarcodeHistoryOneColumn(int iComputer, CachedMetaData cache)
        {
            // Converts one computer's barcode history, in DateChanged order, into a table of
            // Attribute, Value and Date. Attribute names and types come from the cached metadata.
            // Null is returned when there is no history.
            string sql = "SELECT * FROM MP_Barcode_History WHERE Computer_Idn = "
                    + iComputer.ToString() + " ORDER BY DateChanged";
            DataTable dt = base.Get_TableValues(sql);
            if (dt == null || dt.Rows.Count == 0)
                return null;

            DataTable dt2 = new DataTable();
            dt2.Columns.Add("Attribute", typeof(string));
            dt2.Columns.Add("Value", typeof(string));
            dt2.Columns.Add("Date", typeof(DateTime));

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                try
                {
                    DataRow dr = dt2.NewRow();
                    // An attribute idn unknown to the cache gives null and the row is skipped.
                    SingleAttribute att = cache.GetAttribute(Convert.ToInt32(dt.Rows[i]["MetaObjAttrRelations_Idn"].ToString()));
                    if (att != null)
                    {
                        dr["Attribute"] = att.BNF;
                        // The value column is chosen by the attribute's type: ImageValue,
                        // DateValue, IntValue, or StringValue for any other type.
                        switch (att.Type)
                        {
                            case "IMAGE":
                                dr["Value"] = dt.Rows[i]["ImageValue"].ToString();
                                break;
                            case "DATETIME":
                                dr["Value"] = dt.Rows[i]["DateValue"].ToString();
                                break;
                            case "INT":
                                dr["Value"] = dt.Rows[i]["IntValue"].ToString();
                                break;
                            default:
                                dr["Value"] = dt.Rows[i]["StringValue"].ToString();
                                break;
                        }
                        // The row is added only after every cell has been read, so a failure such
                        // as a DBNull DateChanged drops just that row; the exception text is kept
                        // in a local and nothing is reported.
                        dr["Date"] = (DateTime)dt.Rows[i]["DateChanged"];
                        dt2.Rows.Add(dr);
                    }
                }
                catch (Exception e)
                {
                    string s = e.Message + " " + e.StackTrace;
                }
            }
            return dt2;
        }

        /// <summary>
        /// Moves every history row from the old computer idn to the new one.
        /// </summary>
        public bool MergeBarcodeHistory(int iOld, int iNew)
        {
            string sql = "UPDATE MP_Barcode_History SET Computer_Idn = " + iNew.ToString() +
                " WHERE Computer_Idn = " + iOld.ToString();
            return base.Execute_Statement(sql);
        }

        #endregion // barcode history

        #region groups

        /// <summary>
        /// Top-level groups of one add-on type.
        /// </summary>
        public Addon_Group[] GetRootGroups(int iAddonType)
        {
            return GetGroups(iAddonType, QuabeRex.NOT_EXIST);
        }

        /// <summary>
        /// Top-level groups of a product whose type is NULL or NOT_EXIST, ordered by name. bAll
        /// drops the SystemGroup filter; otherwise only groups whose SystemGroup equals bSystem are
        /// returned, which by default means non-system groups.
        /// </summary>
        public Addon_Group[] GetRootGroups(Addon_Group.PRODUCT prod, bool bSystem = false, bool bAll = false)
        {
            string sql = "SELECT * FROM MP_AddOn_Groups WHERE Product_Idn = " + ((int)prod).ToString() + " AND ParentMP_AddOn_Groups_Idn IS NULL AND (MP_AddOn_Types_Idn IS NULL OR MP_AddOn_Types_Idn = " + QuabeRex.NOT_EXIST.ToString() + ") ";
            if (!bAll)
                sql = sql + " AND SystemGroup = " + ((bSystem) ? "1" : "0");

            sql += " ORDER BY GroupName";
            DataTable dt = base.Get_TableValues(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Group[] grps = new Addon_Group[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    grps[i] = new Addon_Group(dt.Rows[i]);
                return grps;
            }

            return null;
        }

        /// <summary>
        /// Groups of one type under one parent, ordered by name; a parent of NOT_EXIST selects
        /// top-level groups.
        /// </summary>
        public Addon_Group[] GetGroups(int iAddonType, int iParent)
        {
            string sql = "SELECT * FROM MP_AddOn_Groups WHERE MP_AddOn_Types_Idn = " + iAddonType.ToString()  +
                " AND ParentMP_AddOn_Groups_Idn ";
            if (iParent == QuabeRex.NOT_EXIST)
                sql += " IS NULL";
            else
                sql = sql + " = " + iParent.ToString();
            sql += " ORDER BY GroupName";
            DataTable dt = base.Get_TableValues(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Group[] grps = new Addon_Group[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    grps[i] = new Addon_Group(dt.Rows[i]);
                return grps;
            }

            return null;

        }

        /// <summary>
        /// Returns every top-level group except the one named "Favorites", across all products and
        /// types, each followed depth-first by its subtree with siblings in name order. FullPath
        /// joins names with GROUPDIV. Example: top group "A" with child "B" gives "A", then "A" +
        /// GROUPDIV + "B".
        /// </summary>
        public Addon_Group[] GetAllRunnableGroups()
        {
            string ss = "SELECT * FROM MP_AddOn_Groups WHERE ParentMP_AddOn_Groups_Idn IS NULL AND GroupName <> ? ORDER BY GroupName";
            DataTable dt = Get_TableValues_Param( ss, "GroupName", "Favorites");
            if (dt != null && dt.Rows.Count > 0)
            {
                ArrayList al = new ArrayList();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Addon_Group top = new Addon_Group(dt.Rows[i]);
                    top.FullPath = top.Name;
                    al.Add(top);

                    GetChildGroupsRecurse(ref al, top);
                }

                Addon_Group[] grps = new Addon_Group[al.Count];
                for (int i = 0; i < al.Count; i++)
                    grps[i] = (Addon_Group)al[i];

                return grps;
            }
            else
                return null;
        }
        /// <summary>
        /// Runs one query per group and recurses into each child before moving to the next, so
        /// parent links must form a tree; a cycle would recurse without end.
        /// </summary>
        private void GetChildGroupsRecurse(ref ArrayList groups, Addon_Group parent)
        {
            string ss = "SELECT * FROM MP_AddOn_Groups WHERE ParentMP_AddOn_Groups_Idn = " +
                parent.Idn.ToString() + " ORDER BY GroupName";
            DataTable dt = base.Get_TableValues(ss);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Addon_Group ag = new Addon_Group(dt.Rows[i]);
                    ag.FullPath = parent.FullPath + GROUPDIV + ag.Name;
                    groups.Add(ag);
                    GetChildGroupsRecurse(ref groups, ag);
                }
            }
        }

        /// <summary>
        /// Finds a group matching the record's name under its parent. A type filter is added only
        /// when Type is not NOT_EXIST, and a product filter only when Product is not UNKNOWN. The
        /// first match is returned. AddGroup uses this as its existence check and UpdateGroup uses
        /// it to reread the row.
        /// </summary>
        public Addon_Group GetGroup(Addon_Group grp)
        {
            if (grp == null)
                return null;

            string ss = "SELECT * FROM MP_AddOn_Groups WHERE ";

            if (grp.Type != QuabeRex.NOT_EXIST)
                ss = ss + "MP_AddOn_Types_Idn = " + grp.Type.ToString() + " AND ";

            ss += "ParentMP_AddOn_Groups_Idn ";
            if (grp.Parent == QuabeRex.NOT_EXIST)
                ss +=  " IS NULL";
            else
                ss = ss + " = " + grp.Parent.ToString();
            ss += " AND GroupName = ?";

            if (grp.Product != Addon_Group.PRODUCT.UNKNOWN)
                ss = ss + " AND Product_Idn = " + ((int)grp.Product).ToString();

            DataTable dt = Get_TableValues_Param(ss, "GroupName", grp.Name);
            if (dt != null && dt.Rows.Count > 0)
            {
                return new Addon_Group(dt.Rows[0]);
            }
            
            return null;
        }

        public Addon_Group GetGroup( string sName)
        {
            // default to DTS group
            return GetGroup(sName, Addon_Group.PRODUCT.DTS);
        }

        /// <summary>
        /// All groups of a product at every level, in the database's default order.
        /// </summary>
        public Addon_Group[] GetGroups(Addon_Group.PRODUCT prod)
        {
            string sql = "SELECT * FROM MP_AddOn_Groups WHERE Product_Idn = " + ((int)(prod)).ToString();
            DataTable dt = base.Get_TableValues(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Group[] ag = new Addon_Group[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ag[i] = new Addon_Group(dt.Rows[i]);
                }
                return ag;
            }
            return null;
        }

        /// <summary>
        /// Resolves a path split on GROUPDIV. The first segment must be a top-level group of the
        /// product, and each following segment a child of the group found before it. Example: "X" +
        /// GROUPDIV + "Y" finds root X, then Y under X's idn. Any missing segment gives null.
        /// </summary>
        public Addon_Group GetGroup( string sName, Addon_Group.PRODUCT prod)
        {
            string[] sSplit = SolneNix.Utility.Strings.Split2(sName, GROUPDIV);
            if (sSplit != null)
            {
                Addon_Group grp = null;
                string ss = "SELECT * FROM MP_AddOn_Groups WHERE GroupName = ? AND ParentMP_AddOn_Groups_Idn IS NULL AND Product_Idn = " + ((int)prod).ToString();
                DataTable dt = Get_TableValues_Param(ss, "GroupName", sSplit[0]);
                if (dt != null && dt.Rows.Count > 0)
                {
                    grp = new Addon_Group(dt.Rows[0]);

                    for (int i = 1; i < sSplit.Length; i++)
                    {
                        ss = "SELECT * FROM MP_AddOn_Groups WHERE GroupName = ? AND ParentMP_AddOn_Groups_Idn = " + grp.Idn.ToString() + " AND Product_Idn = " + ((int)prod).ToString();
                        dt = Get_TableValues_Param(ss, "GroupName", sSplit[i]);
                        if (dt != null && dt.Rows.Count > 0)
                            grp = new Addon_Group(dt.Rows[0]);
                        else
                            return null;
                    }

                    return grp;
                }
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// One group by idn, or null when no row matches.
        /// </summary>
        public Addon_Group GetGroup(int iIdn)
        {
            string sql = "SELECT * FROM MP_AddOn_Groups WHERE MP_AddOn_Groups_Idn = " + iIdn.ToString();
            DataTable dt = base.Get_TableValues(sql);
            if (dt != null && dt.Rows.Count > 0)
                return new Addon_Group(dt.Rows[0]);
            else
                return null;
        }

        /// <summary>
        /// Direct children of a group in name order; DeleteGroup uses this to walk the tree.
        /// </summary>
        public Addon_Group[] GetChildGroups(int iParentGroup)
        {
            string ss = "SELECT * FROM MP_AddOn_Groups WHERE ParentMP_AddOn_Groups_Idn = " +
                iParentGroup.ToString() + " ORDER BY GroupName";
            DataTable dt = base.Get_TableValues(ss);
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Group[] ag = new Addon_Group[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    ag[i] = new Addon_Group(dt.Rows[i]);
                return ag;
            }
            else
                return null;
        }

        /// <summary>
        /// Inserts the group, or updates it when GetGroup already finds a matching one, in which
        /// case its idn is copied into grp first. Returns the group's idn, or NOT_EXIST when grp is
        /// null or the write fails.
        /// </summary>
        public int AddGroup(Addon_Group grp)
        {
            int iRet = QuabeRex.NOT_EXIST;

            // check to see if the group already exists or not
            if (grp != null)
            {
                Addon_Group agrp = GetGroup(grp);
                if (agrp == null)
                {
                    // The name is bound as a parameter and the type is written as its number
                    // without the NOT_EXIST mapping UpdateGroup applies.
                    string strInsert = "INSERT INTO MP_AddOn_Groups(GroupName, MP_AddOn_Types_Idn, ParentMP_AddOn_Groups_Idn, Product_Idn, SystemGroup, IsDisabled) "  +
                        "VALUES (?, " + grp.Type.ToString() + ", ";
                    // When IsOracle is true, the idn column is listed explicitly with 0 as its
                    // value; the rest of the statement is built the same way.
                    if(IsOracle)
                        strInsert = "INSERT INTO MP_AddOn_Groups(MP_AddOn_Groups_Idn, GroupName, MP_AddOn_Types_Idn, ParentMP_AddOn_Groups_Idn, Product_Idn, SystemGroup, IsDisabled) "  +
                        "VALUES (0, ?, " + grp.Type.ToString() + ", "; 
                        
                        // A NOT_EXIST parent is written as null so the group is top-level.
                        if (grp.Parent == QuabeRex.NOT_EXIST)
                        strInsert += " null";
                    else
                        strInsert += grp.Parent.ToString();
                    strInsert += ", ";
                    if (grp.Product == Addon_Group.PRODUCT.UNKNOWN)
                        strInsert += " null";
                    else
                        strInsert += ((int)grp.Product).ToString();
                    strInsert = strInsert + ", " + ((grp.SystemGroup) ? "1" : "0");
                    strInsert = strInsert + ", " + ((grp.IsDisabled) ? "1" : "0"); 
                    strInsert += ")";

                    if (Execute_Param(strInsert, "GroupName", grp.Name))
                        return GetGroup(grp).Idn;
                }
                else
                {
                    grp.Idn = agrp.Idn;
                    // UpdateGroup goes back into AddGroup only for an idn of NOT_EXIST, so this
                    // call does not loop as long as the found group's idn is set.
                    grp = UpdateGroup(grp);
                    if (grp != null)
                        return (grp.Idn);
                }
            }

            return iRet;
        }

        public bool DeleteGroup(Addon_Group grp)
        {
            // A null group returns false without running any statement.
            if (grp == null)
                return false;

            return DeleteGroup(grp.Idn);
        }

        /// <summary>
        /// Deletes the subtree depth-first, so children go before their parent. Each group's rows
        /// in the membership, address, AC, SNMP and report tables are then removed, and finally the
        /// group row itself. Only the last statement's result is returned.
        /// </summary>
        public bool DeleteGroup(int iGrpIdn)
        {
            // first delete any child groups recursively
            Addon_Group[] children = GetChildGroups(iGrpIdn);
            if (children != null)
            {
                for (int i = 0; i < children.Length; i++)
                    DeleteGroup(children[i].Idn);
            }

            // delete all the group members
            string ss = "DELETE FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.GROUPS_IDN + " = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_Addresses_Groups WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);


            ss = "DELETE FROM MP_AC_Groups_MemsDev WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_AC_Groups_MemsQuery WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_AC_Groups_MemsCS WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_AC_Groups_MemsOID WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_SNMP_Config_OIDGr WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_SNMP_Config_Groups WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_SNMP_Config_WMIGr WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_AC_Groups_MemsWMI WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_ReportMain_Members WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            ss = "DELETE FROM MP_Reports_Members WHERE MP_Addon_Groups_Idn = " + iGrpIdn.ToString();
            Execute_Statement(ss);

            // delete the group itself
            ss = "DELETE FROM MP_AddOn_Groups WHERE MP_AddOn_Groups_Idn = " + iGrpIdn.ToString();
            return base.Execute_Statement(ss);
        }

        #endregion // groups

        #region group memberships

        /// <summary>
        /// Returns the existing membership's idn when the config is already in the group; otherwise
        /// it appends the config at the group's next run order and reads the new row back for its
        /// idn. NOT_EXIST is returned on failure.
        /// </summary>
        public int AddGroupMember( int iGroup, int iConfig )
        {
            // first see if it exists
            Addon_Group_Member aggrp = GetGroupMember(iGroup, iConfig);
            if( aggrp != null )
                return aggrp.Idn;

            // get the next run order in the group
            int iRun = GetNextGroupMemberRunOrder(iGroup);

            string ss = "INSERT INTO " + Addon_Group_Member.GM_TABLE + "(" + Addon_Group_Member.GROUPS_IDN + ", " + Addon_Group_Member.CONFIG_IDN + ", " + Addon_Group_Member.RUNORDER + ") VALUES(" + iGroup.ToString() + ", " + iConfig.ToString() + ", " + iRun.ToString() + ")";
            if (base.Execute_Statement(ss))
            {
                aggrp = GetGroupMember(iGroup, iConfig);
                if (aggrp != null)
                    return aggrp.Idn;
            }
            return QuabeRex.NOT_EXIST;
        }

        /// <summary>
        /// Same as the overload above, with the run order supplied by the caller instead of
        /// computed.
        /// </summary>
        public int AddGroupMember(int iGroup, int iConfig, int iRun)
        {
            // first see if it exists
            Addon_Group_Member aggrp = GetGroupMember(iGroup, iConfig);
            if (aggrp != null)
                return aggrp.Idn;

            string ss = "INSERT INTO " + Addon_Group_Member.GM_TABLE + "(" + Addon_Group_Member.GROUPS_IDN + ", " + Addon_Group_Member.CONFIG_IDN + ", " + Addon_Group_Member.RUNORDER + ") VALUES(" + iGroup.ToString() + ", " + iConfig.ToString() + ", " + iRun.ToString() + ")";
            if (base.Execute_Statement(ss))
            {
                aggrp = GetGroupMember(iGroup, iConfig);
                if (aggrp != null)
                    return aggrp.Idn;
            }
            return QuabeRex.NOT_EXIST;
        }

        /// <summary>
        /// Highest run order in the group plus one. Anything Convert cannot parse, as in an empty
        /// group, leaves 1. Example: a max of 3 gives 4.
        /// </summary>
        public int GetNextGroupMemberRunOrder(int iGroup)
        {
            string ss = "SELECT MAX(" + Addon_Group_Member.RUNORDER + ") FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.GROUPS_IDN + " = " + iGroup.ToString();
            int iRet = 1;
            try
            {
                iRet = Convert.ToInt32(Get_SingleValue(ss)) + 1;
            }
            catch { }
            return iRet;
        }


        /// <summary>
        /// Writes only the RunOrder of one membership row, selected by its idn.
        /// </summary>
        public bool UpdateGroupMember(Addon_Group_Member mem)
        {
            string ss = "UPDATE " + Addon_Group_Member.GM_TABLE + " SET " + Addon_Group_Member.RUNORDER + " = " + mem.RunOrder.ToString() + " WHERE " + Addon_Group_Member.GM_IDN + " = " + mem.Idn.ToString();
            return base.Execute_Statement(ss);
        }
        public Addon_Group_Member GetGroupMember( int iGroup, int iConfig )
        {
            // First membership row for the group and config pair, or null; AddGroupMember uses
            // this to avoid duplicate rows.
            string ss = "SELECT * FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.GROUPS_IDN + " = " + iGroup.ToString() + " AND " + Addon_Group_Member.CONFIG_IDN + " = " + iConfig.ToString();
            DataTable dt = base.Get_TableValues(ss);
            if (dt != null && dt.Rows.Count > 0)
            {
                return new Addon_Group_Member(dt.Rows[0]);
            }
            return null;
        }

        /// <summary>
        /// All members of a group in the database's default order.
        /// </summary>
        public Addon_Group_Member[] GetGroupMembers(int iGroup)
        {
            string ss = "SELECT * FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.GROUPS_IDN + " = " + iGroup.ToString();
            DataTable dt = base.Get_TableValues(ss);
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Group_Member[] agm = new Addon_Group_Member[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    agm[i] = new Addon_Group_Member(dt.Rows[i]);
                return agm;
            }
            return null;
        }

        /// <summary>
        /// Members in RunOrder order.
        /// </summary>
        public Addon_Group_Member[] GetGroupMembersByRunOrder(int iGroup)
        {
            string ss = "SELECT * FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.GROUPS_IDN + " = " + iGroup.ToString() +
                " ORDER BY " + Addon_Group_Member.RUNORDER;
            DataTable dt = base.Get_TableValues(ss);
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Group_Member[] agm = new Addon_Group_Member[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    agm[i] = new Addon_Group_Member(dt.Rows[i]);
                return agm;
            }
            return null;
        }

        /// <summary>
        /// Removes every membership row of the group; the group row itself stays.
        /// </summary>
        public bool DeleteAllGroupMembers(int iGroupIdn)
        {
            string ss = "DELETE FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.GROUPS_IDN + " = " + iGroupIdn.ToString();
            return base.Execute_Statement(ss);
        }


        public bool DeleteGroupMember(Addon_Group_Member mem)
        {
            return DeleteGroupMember(mem.Idn);
        }

        public bool DeleteGroupMember(int iGroupMemberIdn)
        {
            string ss = "DELETE FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.GM_IDN + " = " + iGroupMemberIdn.ToString();
            return base.Execute_Statement(ss);
        }

        /// <summary>
        /// Removes the config from every group; both DeleteConfig overloads call this.
        /// </summary>
        public bool DeleteGroupMemberByConfig(int iConfigIdn)
        {
            string ss = "DELETE FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.CONFIG_IDN + " = " + iConfigIdn.ToString();
            return base.Execute_Statement(ss);
        }

        public bool DeleteGroupMember(int iGroupIdn, int iConfigIdn)
        {
            string ss = "DELETE FROM " + Addon_Group_Member.GM_TABLE + " WHERE " + Addon_Group_Member.CONFIG_IDN + " = " + iConfigIdn.ToString() + 
                " AND " + Addon_Group_Member.GROUPS_IDN + " = " + iGroupIdn.ToString();
            return base.Execute_Statement(ss);
        }

        /// <summary>
        /// Resolves the name to a config first; an unknown name deletes nothing and still returns
        /// true.
        /// </summary>
        public bool DeleteGroupMemberByConfig(string sName)
        {
            ADDON_CONFIG adc = GetConfig(sName);
            if (adc != null)
                return DeleteGroupMemberByConfig(adc.ID);

            return true;
        }



        /// <summary>
        /// Null gives null. An idn of NOT_EXIST is inserted through AddGroup. Otherwise every
        /// column is rewritten with the same mapping as UpdateGroupName. The result is reread
        /// through GetGroup, which matches on name, parent, type and product rather than on idn.
        /// </summary>
        public Addon_Group UpdateGroup(Addon_Group grp)
        {
            if (grp == null)
                return null;
            else if (grp.Idn == QuabeRex.NOT_EXIST)
            {
                int iVal = AddGroup(grp);
                if (iVal == QuabeRex.NOT_EXIST)
                    return null;
                else
                {
                    grp.Idn = iVal;
                    return GetGroup(grp);
                }
            }
            else
            {
                string sGroup = "UPDATE MP_AddOn_Groups SET GroupName = ?, Product_Idn = ";
                if (grp.Product == Addon_Group.PRODUCT.UNKNOWN)
                    sGroup += " NULL";
                else
                    sGroup += ((int)grp.Product).ToString();

                sGroup += ", ParentMP_AddOn_Groups_Idn = ";
                if (grp.Parent == QuabeRex.NOT_EXIST)
                    sGroup += "NULL";
                else
                    sGroup += grp.Parent.ToString();

                sGroup += ", MP_AddOn_Types_Idn = ";
                if (grp.Type == QuabeRex.NOT_EXIST)
                    sGroup += "-1";
                else
                    sGroup += grp.Type.ToString();

                sGroup = sGroup + ", SystemGroup = " + ((grp.SystemGroup) ? 1 : 0).ToString();
                sGroup = sGroup + ", IsDisabled = " + ((grp.IsDisabled) ? 1 : 0).ToString();
                sGroup = sGroup + " WHERE MP_AddOn_Groups_Idn = " + grp.Idn.ToString();

                if (Execute_Param(sGroup, "GroupName", grp.Name))
                    return GetGroup(grp);
                else
                    return null;
            }
        }

        #endregion // group memberships


        #region group execution

        /// <summary>
        /// Records the execution with an empty PriorGroups value.
        /// </summary>
        public bool AddGroupExec(int iGroup, int iComputer)
        {
            return AddGroupExec(iGroup, iComputer, "");
        }

        /// <summary>
        /// Adds a row linking a group to a computer unless one exists. An existing row returns true
        /// without changing PriorGroups. A lookup result that converts to an int counts as
        /// existing, and a failed conversion leads to the insert.
        /// </summary>
        public bool AddGroupExec(int iGroup, int iComputer, string sPrior)
        {
            // see if it exists first
            string ss = "SELECT MP_AddOn_Groups_Exec_Idn FROM MP_AddOn_Groups_Exec WHERE Computer_Idn = " + iComputer.ToString() +
                " AND MP_AddOn_Groups_Idn = " + iGroup.ToString();
            try
            {
                int iV = Convert.ToInt32(base.Get_SingleValue(ss));
                return true;
            }
            catch
            {
            }

            // if non-existent, insert a new record
            ss = "INSERT INTO MP_AddOn_Groups_Exec(MP_AddOn_Groups_Idn, Computer_Idn, PriorGroups)  VALUES( " +
                iGroup.ToString() + ", " + iComputer.ToString() + ", ?)";
            // When IsOracle is true, the idn column is listed explicitly with 0 as its value, as
            // in AddGroup.
            if (IsOracle)
                ss = "INSERT INTO MP_AddOn_Groups_Exec(MP_AddOn_Groups_Exec_Idn, MP_AddOn_Groups_Idn, Computer_Idn, PriorGroups)  VALUES(0, " +
                iGroup.ToString() + ", " + iComputer.ToString() + ", ?)";
            return Execute_Param(ss, "PriorGroups", sPrior);
        }

        public bool DeleteGroupExec(Addon_Group_Exec age)
        {
            return DeleteGroupExec(age.Idn);
        }

        public bool DeleteGroupExec(int iIdn)
        {
            string ss = "DELETE FROM MP_AddOn_Groups_Exec WHERE " +
                " MP_AddOn_Groups_Exec_Idn = " + iIdn.ToString();
            return base.Execute_Statement(ss);
        }

        /// <summary>
        /// All execution rows in idn order, or null when there are none.
        /// </summary>
        public Addon_Group_Exec[] GetAllGroupExecs()
        {
            string ss = "SELECT * FROM MP_AddOn_Groups_Exec ORDER BY MP_AddOn_Groups_Exec_Idn";
            DataTable dt = base.Get_TableValues(ss);
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Group_Exec[] age = new Addon_Group_Exec[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    age[i] = new Addon_Group_Exec(dt.Rows[i]);

                return age;
            }

            return null;
        }

        #endregion // group execution

        #region group report main

        /// <summary>
        /// Removes one report from one group's ReportMain membership.
        /// </summary>
        public bool DeleteGroupReportMain(int iGroup, int iReport)
        {
            string ss = "DELETE FROM MP_ReportMain_Members WHERE MP_Report_Idn = " + iReport.ToString() +
                " AND MP_AddOn_Groups_Idn = " + iGroup.ToString();
            return base.Execute_Statement(ss);
        }

        /// <summary>
        /// Reports that are members of the group, ordered by name, or null when there are none.
        /// </summary>
        public ReportSItem[] GetReportMainInGroup(int iGroup)
        {
            string sql = "SELECT * FROM MP_Report WHERE MP_Report_Idn IN " +
                "(SELECT MP_Report_Idn FROM MP_ReportMain_Members WHERE MP_AddOn_Groups_Idn = " + iGroup.ToString() + ") ORDER BY Name";
            DataTable dt = base.Get_TableValues(sql);
            if (dt == null || dt.Rows.Count == 0)
                return null;

            ReportSItem[] rs = new ReportSItem[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                rs[i] = new ReportSItem(dt.Rows[i]);
            return rs;
        }

        #endregion // group report main

        #region software approved
        /// <summary>
        /// Approved software names in alphabetical order.
        /// </summary>
        public string[] GetSoftwareApproved()
        {
            string sql = "SELECT SoftwareProduct from MP_SoftwareApproved ORDER BY SoftwareProduct";
            return Get_MultipleValues(sql);
        }

        /// <summary>
        /// Replaces the whole list by deleting every row and inserting each name. A failed insert
        /// stops the loop and returns false with the names before it kept. A null array just clears
        /// the list.
        /// </summary>
        public bool SetSoftwareApproved( string[] sNames )
        {
            // delete existing
            Execute_Statement("DELETE FROM MP_SoftwareApproved");

            string ss = "INSERT INTO MP_SoftwareApproved(SoftwareProduct) VALUES ( ? )";
            if (sNames != null)
            {
                foreach (string s in sNames)
                    if (!Execute_Param(ss, "SoftwareProduct", s))
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Exact match on the bound name; a null or empty result means not approved.
        /// </summary>
        public bool IsSoftwareApproved(string sName)
        {
            string ss = "SELECT SoftwareProduct FROM MP_SoftwareApproved WHERE SoftwareProduct = ?";
            string sRes = Get_Single_Value_Param(ss, "SoftwareProduct", sName);
            if (sRes != null)
            {
                if (sRes.Length > 0)
                    return true;
            }
            return false;
        }

        #endregion // software approved


        #region ACQueries


        /// <summary>
        /// Deletes any existing pair first, so adding the same query twice leaves one row; when
        /// IsOracle is true the idn column is listed explicitly with 0.
        /// </summary>
        public bool AddACQueryGroupMember(int iGroup, int iQuery)
        {
            DeleteACQueryGroupMember(iGroup, iQuery);
            string ss = "INSERT INTO MP_AC_Groups_MemsQuery(MP_AddOn_Groups_Idn, MP_Query_Idn) VALUES(" +
                iGroup.ToString() + " ," + iQuery.ToString() + ")";
            if (IsOracle)
                ss = "INSERT INTO MP_AC_Groups_MemsQuery(MP_AC_Groups_MemsQuery_Idn, MP_AddOn_Groups_Idn, MP_Query_Idn) VALUES(0, " +
                iGroup.ToString() + " ," + iQuery.ToString() + ")";
            return base.Execute_Statement(ss);
        }

        public bool DeleteACQueryGroupMember(int iGroupIdn, int iQuery)
        {
            string ss = "DELETE FROM MP_AC_Groups_MemsQuery WHERE MP_AddOn_Groups_Idn = " + iGroupIdn.ToString() +
                " AND MP_Query_Idn = " + iQuery.ToString();
            return base.Execute_Statement(ss);
        }

        /// <summary>
        /// Queries that are members of the group, ordered by name, or null when there are none.
        /// </summary>
        public MPQuery[] GetACQueriesInGroup(int iGroup)
        {
             string sql = "SELECT * FROM MP_Query WHERE MP_Query_Idn IN " +
                "(SELECT MP_Query_Idn FROM MP_AC_Groups_MemsQuery WHERE MP_AddOn_Groups_Idn = " + iGroup.ToString() + ") ORDER BY Name";
            DataTable dt = base.Get_TableValues(sql);
            if (dt == null || dt.Rows.Count == 0)
                return null;

            MPQuery[] qrs = new MPQuery[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                qrs[i] = new MPQuery(dt.Rows[i]);
            return qrs;
        }

        #endregion // ACQueries
    }
}
