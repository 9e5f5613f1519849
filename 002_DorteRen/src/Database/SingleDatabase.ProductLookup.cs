/*
 * Holds database routines for SingleDatabase. They build SQL text and run it through the inherited
 * helpers Get_TableValues, Get_SingleValue, Get_Single_Value_Param, Get_TableValues_Param,
 * Execute_Param and Execute_Statement. GetDataForObject walks a SingleObject tree to collect table
 * names and caches them in m_sObjectTables and m_aTableList. The list is rebuilt only when the BNF
 * changes, and each table is then read for one Idn. The product lookup methods keep the DA_
 * manufacturer, name, version and value tables filled through get-or-insert helpers, with
 * NOT_EXIST marking a missing part and becoming SQL NULL. Insert methods pick an Oracle form that
 * writes 0 into the Idn column, and the discovery methods turn UNMANAGEDNODES and DEVICEGROUPINFO
 * rows into UDDDevice and UDDGroup objects.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using CyviVia.ManagementSuite.Diagnostics;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>
    ///  Summary description for SingleDatabase.
    /// </summary>
    /// <remarks>
    ///  Single purose database class
    /// </remarks>
    public partial class SingleDatabase : QuabeRex
    {
        /// <summary>
        /// Get the data for a given SingleObject
        /// </summary>
        /// <returns>A dataset containing all the data for the object</returns>
        public DataSet GetDataForObject(ref SingleObject so, int iID)
        {
            // A null object returns null rather than an empty DataSet, so callers must handle both
            // results.
            if (so != null)
            {
                // This runs on every non-null call, including calls that reuse the cached table
                // list.
                UpdateModified();
                // The table list is cached per BNF and compared without regard to case. For
                // example, a call for "Computer" followed by one for "COMPUTER" reuses the list
                // built for the first object's tree.
                if (m_sObjectTables == null || so.BNF.ToUpper() != m_sObjectTables.ToUpper())
                {
                    // The new BNF is stored before the list is rebuilt. GetTable then appends
                    // names to the fresh list through AddTable.
                    m_sObjectTables = so.BNF;
                    m_aTableList = null; //force the reset since it is a new list
                    m_aTableList = new ArrayList();
                    GetTable(ref so);
                }

                // The key column comes from the root object's table name, so "Computer" gives
                // "Computer_Idn". Every table in the list is filtered on this same column.
                string sKey = so.Tablename + "_Idn";
                DataSet DS = new DataSet();
                if (m_aTableList != null)
                {
                    // Tables are read in the order GetTable added them. Each table gets its own
                    // query, so n tables cost n round trips.
                    for (int i = 0; i < m_aTableList.Count; i++)
                    {
                        // iID is an int, so its text form is only digits and an optional minus
                        // sign.
                        string sSQL = "SELECT * FROM " + (string)m_aTableList[i] + " WHERE " + sKey + " = " + iID.ToString();
                        DataTable dtTable = Get_TableValues(sSQL);
                        // A table whose query returns null is left out of the DataSet, and the
                        // other tables are still read.
                        if (dtTable != null)
                        {
                            // Copy makes a new table with the same schema and rows, not attached
                            // to any DataSet. It is renamed to its source table so callers can
                            // find it by name in DS.Tables. AddTable's duplicate check keeps these
                            // names distinct.
                            DataTable dt = dtTable.Copy();
                            dt.TableName = (string)m_aTableList[i];
                            DS.Tables.Add(dt);
                        }
                    }
                    // Objects whose BNF starts with COMPUTER, in any case, also get their
                    // UNMODELEDDATA rows keyed on Computer_Idn. AddTable keeps that table out of
                    // the main list, so it is read only here and stored under the UNMODTABLE name.
                    if (so.BNF.ToUpper().StartsWith("COMPUTER"))
                    {
                        DataTable dt = Get_TableValues("SELECT * FROM UNMODELEDDATA WHERE Computer_Idn = " + iID.ToString());
                        if (dt != null)
                        {
                            DataTable dtTable = dt.Copy();
                            dtTable.TableName = SingleDatabase.UNMODTABLE;
                            DS.Tables.Add(dtTable);
                        }
                    }
                }
                // The DataSet may hold no tables when no query returned data.
                return DS;
            }
            else
                return null;
        }

        /// <summary>
        ///  Add a table to the table list if it doesn't exist
        /// </summary>
        private void AddTable(string sTableName)
        {
            // A linear search without regard to case stops the same table being listed twice, so
            // "appsoftware" is skipped once "AppSoftware" is present.
            for (int i = 0; i < m_aTableList.Count; i++)
                if (sTableName.ToUpper() == ((string)m_aTableList[i]).ToUpper())
                    return;
            // This exclusion compares the name exactly, unlike the duplicate check above.
            // UNMODELEDDATA is read separately in GetDataForObject.
            if (sTableName != "UNMODELEDDATA")
            {
                m_aTableList.Add(sTableName);
            }
        }
        
        /// <summary>
        ///  Recursive function to build the list of tables for this single object
        /// </summary>
        private void GetTable(ref SingleObject so)
        {
            // Walks the tree depth-first and adds each node's table before its children's. The
            // list order therefore follows the tree order, and that order is the table order in
            // the returned DataSet.
            if (so != null)
            {
                // A node's own Tablename wins. Only when it is null or empty is a table taken from
                // the node's attributes.
                if (so.Tablename != null && so.Tablename.Length > 0)
                    AddTable(so.Tablename);
                else
                {
                    if (so.Attributes.Count > 0)
                    {
                        for (int i = 0; i < so.Attributes.Count; i++)
                        {
                            // Only the first attribute with a non-empty Table counts, because the
                            // loop breaks after adding it.
                            SingleAttribute sa = (SingleAttribute)so.Attributes[i];
                            if (sa.Table != null && sa.Table.Length > 0)
                            {
                                AddTable(sa.Table);
                                break;
                            }
                        }
                    }
                }
                // Child nodes are visited whether or not this node added a table, so a node
                // without any table still passes on its children's tables.
                if (so.Children != null)
                {
                    for (int i = 0; i < so.Children.Count; i++)
                    {
                        SingleObject chso = (SingleObject)so.Children[i];
                        // This sets Tablename on the child object itself before recursing. The
                        // change stays on that SingleObject after the walk and makes it list
                        // AppSoftware.
                        if (chso.BNF.ToUpper() == "COMPUTER.SOFTWARE.PACKAGE")
                            chso.Tablename = "AppSoftware";
                        // chso is a local copy of the reference, so passing it by ref cannot
                        // replace the element held in so.Children.
                        GetTable(ref chso);
                    }
                }
            }
        }

        /// <summary>
        /// Add an OSDSettings record
        /// </summary>
        /// <param name="iScriptIdn"></param>
        /// <param name="bSettings"></param>
        public bool AddOSDSettings(int iScriptIdn,
                byte[] bSettings)
        {
            string sSQL = "";
            // On Oracle the Idn column is given 0 explicitly, while other databases leave it out
            // of the column list. The settings bytes are always bound as a parameter rather than
            // placed in the text.
            if (IsOracle)
                sSQL = "INSERT INTO OSDSettings(OSDSettings_Idn, Script_Idn, Settings) VALUES (0, " +
                    iScriptIdn.ToString() + ", ?)";
            else
                sSQL = "INSERT INTO OSDSettings(Script_Idn, Settings) VALUES (" +
                    iScriptIdn.ToString() + ", ?)";
            // Returns exactly what Execute_Param reports.
            if (Execute_Param(sSQL, new string[] { "Settings" }, new object[] {
                bSettings }))
                return true;
            else
                return false;
        }

        public bool AddMPScheduled(int iConfigIdn, string sTaskName)
        {
            // Orphaned schedule rows are removed before each insert.
            CleanupMPScheduled();
            string sSQL = "INSERT INTO MP_AddOn_Scheduled(MP_AddOn_Config_Idn, TASK_NAME) VALUES(" +
                iConfigIdn.ToString() + ", ?)";
            // The task name is bound as a parameter, while the config Idn is written into the SQL
            // text.
            return Execute_Param(sSQL, "TASK_NAME", sTaskName);
        }

        /// <summary>
        /// Removes schedule rows whose config no longer exists, then rows whose task name is not in
        /// LD_TASK. Both results are ignored. In standard SQL, a NOT IN subquery that returns any
        /// NULL matches nothing, so that statement removes no rows.
        /// </summary>
        public void CleanupMPScheduled()
        {
            string sSQL = "DELETE FROM MP_AddOn_Scheduled WHERE MP_AddOn_Config_Idn NOT IN (SELECT MP_AddOn_Config_Idn FROM MP_AddOn_Config)";
            Execute_Statement(sSQL);
            sSQL = "DELETE FROM MP_AddOn_Scheduled WHERE TASK_NAME NOT IN (SELECT DISTINCT TASK_NAME FROM LD_TASK)";
            Execute_Statement(sSQL);
        }
        /// <summary>
        /// Return all the MP_AddOn_Scheduled records which can point at an existing task
        /// </summary>
        public Addon_Scheduled[] GetMPScheduled()
        {
            // Running the cleanup first means the returned rows refer only to existing configs and
            // task names.
            CleanupMPScheduled();
            string sSQL = "SELECT * FROM MP_AddOn_Scheduled ORDER BY TASK_NAME";
            DataTable dt = Get_TableValues(sSQL);
            // Returns null rather than an empty array when there are no rows.
            if (dt != null && dt.Rows.Count > 0)
            {
                Addon_Scheduled[] sa = new Addon_Scheduled[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    sa[i] = new Addon_Scheduled(dt.Rows[i]);
                return sa;
            }
            else
                return null;
        }

        public bool DeleteMPScheduled(Addon_Scheduled itm)
        {
            // The task is deleted first. The schedule row is removed only if that succeeds, and
            // otherwise it stays and false is returned.
            if (DeleteTask(itm.TaskName))
            {
                string sSQL = "DELETE FROM MP_AddOn_Scheduled WHERE MP_AddOn_Scheduled_Idn = " +
                    itm.Idn.ToString();

                return Execute_Statement(sSQL);
            }
            else
                return false;
        }

        public bool IsConfigScheduled(int iConfig)
        {
            string sSQL = "SELECT MP_AddOn_Scheduled_Idn FROM MP_AddOn_Scheduled WHERE MP_AddOn_Config_Idn = " +
                iConfig.ToString();
            // The first returned Idn is enough. Any non-empty value means at least one schedule
            // row exists for the config.
            string sCnt = Get_SingleValue(sSQL);
            return (sCnt != null && sCnt.Length > 0);
        }



        /// <summary>
        /// Update the auto fix value for a vulnerability
        /// </summary>
        /// <param name="sVulnID">unique identifier for the vulnerability</param>
        /// <param name="iAutoFix">value to change it to</param>
        /// <returns>success or failure</returns>
        public bool UpdateVulnerability(string sVulnID, int iAutoFix)
        {
            // Two steps: resolve Vul_ID to Vulnerability_Idn with a bound parameter, then update
            // by that Idn. Any exception from the lookup, the conversion to int or the update
            // returns false.
            string sSQL = "SELECT Vulnerability_Idn FROM Vulnerability WHERE Vul_ID = ?";
            try
            {
                int iVuln = Convert.ToInt32(Get_Single_Value_Param(sSQL, "Vul_ID", sVulnID));
                // If the lookup text converts to 42, for example, the statement becomes "UPDATE
                // Vulnerability SET AutoFix = n WHERE Vulnerability_Idn = 42".
                sSQL = "UPDATE Vulnerability SET AutoFix = " + iAutoFix.ToString() + 
                    " WHERE Vulnerability_Idn = " + iVuln.ToString();
                return Execute_Statement(sSQL);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Update the auto fix value for a vulnerability
        /// </summary>
        /// <param name="sVulnID">unique identifier for the vulnerability</param>
        /// <param name="iAutoFix">value to change it to</param>
        /// <returns>success or failure</returns>
        public bool UpdateVulnerability(string sVulnID, int iAutoFix, 
            int iCompliance, int iAlert)
        {
            // Works like the two-argument overload, but also writes Compliance and Alert in the
            // same statement.
            string sSQL = "SELECT Vulnerability_Idn FROM Vulnerability WHERE Vul_ID = ?";
            try
            {
                int iVuln = Convert.ToInt32(Get_Single_Value_Param(sSQL, "Vul_ID", sVulnID));
                sSQL = "UPDATE Vulnerability SET AutoFix = " + iAutoFix.ToString() +
                    ", Compliance = " + iCompliance.ToString() +
                    ", Alert = " + iAlert.ToString() +
                    " WHERE Vulnerability_Idn = " + iVuln.ToString();
                return Execute_Statement(sSQL);
            }
            catch
            {
                return false;
            }
        }

        #region Agent Behavior

        /// <summary>
        /// Add/Create an AgentBehavior record.  If they name already
        /// exists for this core, then just return the Idn
        /// </summary>
        /// <param name="sName">name for the item</param>
        /// <param name="bBehavior">behavior file</param>
        /// <returns>identity for the newly saved behavior</returns>
        public int AddAgentBehavior(bool bOverwrite, string sName, byte[] bBehavior)
        {
            // -1 is returned when neither the lookup nor a successful insert yields an Idn.
            int iResult = -1;
            string sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
            try
            {
                // If a row with this name converts to an Idn, that Idn is returned and nothing is
                // written. A failed lookup or conversion lands in the catch block, which treats
                // the name as absent.
                iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL, 
                    "Name", sName));
            }
            catch
            {
                if (IsOracle)
                {
                    // On Oracle a null behavior is inserted with a literal NULL, and only Name is
                    // bound. If that insert fails, control falls through to the two-parameter
                    // Oracle insert below.
                    if (bBehavior == null)
                    {
                        sSQL = "INSERT INTO AgentBehavior(AgentBehavior_Idn, Name, BehaviorXML) VALUES (0, ?, NULL)";
                        if (Execute_Param(sSQL, new string[] { "Name"}, 
                            new object[] { sName}))
                        {
                            sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
                            // These conversions run inside the catch block with no try around
                            // them, so an exception here reaches the caller.
                            iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL, 
                                "Name", sName));
                            return iResult;
                        }
                    }
                    sSQL = "INSERT INTO AgentBehavior(AgentBehavior_Idn, Name, BehaviorXML) VALUES (0, ?, ?)";
                }
                else
                    sSQL = "INSERT INTO AgentBehavior(Name, BehaviorXML) VALUES (?, ?)";
                // Both ? placeholders are positional, so the names and values arrays must stay in
                // the VALUES column order: Name, then BehaviorXML.
                if (Execute_Param(sSQL, new string[] { "Name", "BehaviorXML" }, 
                    new object[] { sName, bBehavior }))
                {
                    // The new Idn is read back by name because the insert does not return it.
                    sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                        "Name", sName));
                }
            }
            return iResult;
        }
        /// <summary>
        /// Works like the three-argument overload, but BehaviorType and Revision are written as
        /// literal numbers into every insert form.
        /// </summary>
        public int AddAgentBehavior(bool bOverwrite, string sName, byte[] bBehavior,
            int iType, int iRevision)
        {
            int iResult = -1;
            string sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
            try
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                    "Name", sName));
            }
            catch
            {
                if (IsOracle)
                {
                    if (bBehavior == null)
                    {
                        sSQL = "INSERT INTO AgentBehavior(AgentBehavior_Idn, Name, BehaviorXML, BehaviorType, Revision) VALUES (0, ?, NULL, " +
                            iType.ToString() + ", " +
                            iRevision.ToString() + ")";
                        if (Execute_Param(sSQL, new string[] { "Name" },
                            new object[] { sName }))
                        {
                            sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
                            iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                                "Name", sName));
                            return iResult;
                        }
                    }
                    sSQL = "INSERT INTO AgentBehavior(AgentBehavior_Idn, Name, BehaviorXML, BehaviorType, Revision) VALUES (0, ?, ?, " +
                        iType.ToString() + ", " +
                        iRevision.ToString() + ")";
                }
                else
                    sSQL = "INSERT INTO AgentBehavior(Name, BehaviorXML, BehaviorType, Revision) VALUES (?, ?, " +
                        iType.ToString() + ", " +
                        iRevision.ToString() + ")";
                if (Execute_Param(sSQL, new string[] { "Name", "BehaviorXML" },
                    new object[] { sName, bBehavior }))
                {
                    sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                        "Name", sName));
                }
            }
            return iResult;
        }
        public int AddAgentBehavior(bool bOverwrite, string sName, string sBehavior,
            int iType, int iRevision, int iUser, string sLastSavedBy, DateTime dtLastSaved,
            string sGuid, string sSourceCore, string sNotes, int iSync)
        {
            int iResult = -1;
            // Unlike the other overloads, the existing-row check is limited to the console user
            // and behavior type. The same name under another user or type leads to a new row.
            string sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ? AND ConsoleUser_Idn = " + iUser.ToString() +
                " AND BehaviorType = " + iType.ToString();
            try 
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                    "Name", sName));
            }
            catch
            {
                // This overload has no null-behavior branch. The Oracle form only adds the 0 Idn
                // column.
                if (IsOracle)
                {
                    sSQL = "INSERT INTO AgentBehavior(AgentBehavior_Idn, Name, BehaviorXML, BehaviorType, Revision, ConsoleUser_Idn, " +
                        "LastSavedBy, LastSavedDate, Guid, SourceCore, Notes, SyncEnabled) VALUES (0, ?, ?, " + iType.ToString() + ", " + iRevision.ToString() +
                        ", " + iUser.ToString() + ", ?, ?, ?, ?, ?, " + iSync.ToString() + ")";
                }
                else
                    sSQL = "INSERT INTO AgentBehavior(Name, BehaviorXML, BehaviorType, Revision, ConsoleUser_Idn, " +
                        "LastSavedBy, LastSavedDate, Guid, SourceCore, Notes, SyncEnabled) VALUES (?, ?, " + iType.ToString() + ", " + iRevision.ToString() +
                        ", " + iUser.ToString() + ", ?, ?, ?, ?, ?, " + iSync.ToString() + ")";
                // The seven names and values match the seven ? placeholders in order: Name,
                // BehaviorXML, LastSavedBy, LastSavedDate, Guid, SourceCore, Notes. LastSavedDate
                // is bound as a DateTime.
                if (Execute_Param(sSQL, new string[] { "Name", "BehaviorXML", "LastSavedBy", "LastSavedDate", "Guid", "SourceCore", "Notes" },
                    new object[] { sName, sBehavior, sLastSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes }))
                {
                    // The read-back uses the same name, user and type filter as the first lookup.
                    sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ? AND ConsoleUser_Idn = " + iUser.ToString() +
                        " AND BehaviorType = " + iType.ToString();
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                        "Name", sName));
                }
            }
            return iResult;
        }

        public int AddAgentBehavior(bool bOverwrite, string sName, byte[] bBehavior, 
            int iType, int iRevision, int iUser)
        {
            int iResult = -1;
            // ConsoleUser_Idn is stored on insert, but this check and the read-back match by name
            // alone. A name saved by another user therefore returns that user's row.
            string sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
            try
            {
                iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                    "Name", sName));
            }
            catch
            {
                if (IsOracle)
                {
                    if (bBehavior == null)
                    {
                        sSQL = "INSERT INTO AgentBehavior(AgentBehavior_Idn, Name, BehaviorXML, BehaviorType, " +
                            "Revision, ConsoleUser_Idn) VALUES (0, ?, NULL, " +
                            iType.ToString() + ", " +
                            iRevision.ToString() + ", " + iUser.ToString() + ")";
                        if (Execute_Param(sSQL, new string[] { "Name" },
                            new object[] { sName }))
                        {
                            sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
                            iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                                "Name", sName));
                            return iResult;
                        }
                    }
                    sSQL = "INSERT INTO AgentBehavior(AgentBehavior_Idn, Name, BehaviorXML, BehaviorType, " +
                        "Revision, ConsoleUser_Idn) VALUES (0, ?, ?, " +
                        iType.ToString() + ", " +
                        iRevision.ToString() + ", " + iUser.ToString() + ")";
                }
                else
                    sSQL = "INSERT INTO AgentBehavior(Name, BehaviorXML, BehaviorType, Revision, ConsoleUser_Idn) VALUES (?, ?, " +
                        iType.ToString() + ", " +
                        iRevision.ToString() + ", " + iUser.ToString() + ")";
                if (Execute_Param(sSQL, new string[] { "Name", "BehaviorXML" },
                    new object[] { sName, bBehavior }))
                {
                    sSQL = "SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
                    iResult = Convert.ToInt32(Get_Single_Value_Param(sSQL,
                        "Name", sName));
                }
            }
            return iResult;
        }
        #endregion

        #region Deploy AddIn Stuff
        public DataTable GetProductValues(string sAttribute)
        {
            string sSQL = "SELECT DISTINCT ";
            // Only three attribute names map to a column, compared without regard to case. For
            // example, "product.version" yields "SELECT DISTINCT Version FROM Product".
            switch (sAttribute.ToUpper())
            {
                case "PRODUCT.PRODUCT NAME":
                    sSQL += "Title";
                    break;
                case "PRODUCT.PUBLISHER":
                    sSQL += "Publisher";
                    break;
                case "PRODUCT.VERSION":
                    sSQL += "Version";
                    break;
            }
            sSQL += " FROM Product";
            return Get_TableValues(sSQL);
        }

        /// <summary>
        /// Create a list of manufacturers which were added by the deployment add in
        /// </summary>
        public DataTable GetAllProductManufacturersDefined()
        {
            // Returns only manufacturers referenced by at least one Product row, ordered by name.
            string sSQL = "SELECT * FROM SLM_Manufacturer WHERE SLM_Manufacturer_Idn IN " +
                "(SELECT DISTINCT Manufacturer_Idn FROM Product) ORDER BY Name";
            return Get_TableValues(sSQL);
        }
        /// <summary>
        /// Get all the products added by the deployment add in
        /// </summary>
        public DataTable GetAllProducts()
        {
            string sSQL = "SELECT * FROM Product ORDER BY Title";
            return Get_TableValues(sSQL);
        }

        /// <summary>
        /// Get the list of product lookup items for the Product Lookup Admin page
        /// </summary>
        public DataTable GetAllProductLookupList()
        {
            // The lookup D is tied to its value E by an inner join in the WHERE clause, so lookups
            // without a value row are left out. Manufacturer, product name and version use outer
            // joins, so missing parts come back as DBNull. DA_ProductLookup_Idn is included so a
            // row can be changed or deleted by Idn.
            string sSQL = "SELECT DISTINCT D.DA_ProductLookup_Idn, A.ManufacturerName AS Name, B.ProductName AS Title, C.ProductVersion AS Version, E.Value, D.LicCount, D.ComplianceType \r\n" +
"FROM DA_ProductLookupValue E, DA_ProductLookup D LEFT OUTER JOIN DA_Manufacturer A ON D.DA_Manufacturer_Idn = A.DA_Manufacturer_Idn\r\n" +
"LEFT OUTER JOIN DA_ProductName B ON D.DA_ProductName_Idn = B.DA_ProductName_Idn LEfT OUTER JOIN DA_ProductVersion C ON \r\n" +
"D.DA_ProductVersion_Idn = C.DA_ProductVersion_Idn\r\n" +
"WHERE E.DA_ProductLookupValue_Idn = D.DA_ProductLookupValue_Idn\r\nORDER BY A.ManufacturerName, B.ProductName, c.ProductVersion, E.Value";
            return Get_TableValues(sSQL);
        }
        public DataTable GetAllProductLookupExport951()
        {
            // Reads MP_ProductLookup, Product and SLM_Manufacturer instead of the DA_ tables. It
            // returns the same columns (Name, Title, Version, Value, LicCount, ComplianceType), so
            // the result fits ImportAllProductLookup.
            string sSQL = "SELECT DISTINCT A.Name, B.Title, B.Version, C.Value, C.LicCount, C.ComplianceType " +
                "From MP_ProductLookup C LEFT OUTER JOIN Product B ON B.Product_Idn = C.Product_Idn " +
                "LEFT OUTER JOIN SLM_Manufacturer A ON A.SLM_Manufacturer_Idn = B.Manufacturer_Idn " +
                "ORDER BY A.Name, B.Title, B.Version";
            return Get_TableValues(sSQL);
        }
        public DataTable GetAllProductLookupExport()
        {
            // Same joins as GetAllProductLookupList but without the Idn column. DISTINCT therefore
            // folds rows that match in every exported column.
            string sSQL = "SELECT DISTINCT A.ManufacturerName AS Name, B.ProductName AS Title, C.ProductVersion AS Version, E.Value, D.LicCount, D.ComplianceType \r\n" +
"FROM DA_ProductLookupValue E, DA_ProductLookup D LEFT OUTER JOIN DA_Manufacturer A ON D.DA_Manufacturer_Idn = A.DA_Manufacturer_Idn\r\n" +
"LEFT OUTER JOIN DA_ProductName B ON D.DA_ProductName_Idn = B.DA_ProductName_Idn LEfT OUTER JOIN DA_ProductVersion C ON \r\n" +
"D.DA_ProductVersion_Idn = C.DA_ProductVersion_Idn\r\n" +
"WHERE E.DA_ProductLookupValue_Idn = D.DA_ProductLookupValue_Idn\r\nORDER BY A.ManufacturerName, B.ProductName, c.ProductVersion, E.Value";
            return Get_TableValues(sSQL);
        }
        /// <summary>
        /// Copy the product lookup list to this core
        /// </summary>
        /// <param name="dt"></param>
        public void ImportAllProductLookup(DataTable dt)
        {
            // A null table is a no-op. Rows are imported one at a time, and each goes through
            // AddProductLookup.
            if (dt == null) return;
            for (int i=0; i<dt.Rows.Count; i++)
            {
                int iManu = NOT_EXIST;
                int iName = NOT_EXIST;
                int iVer = NOT_EXIST;
                // When Name is DBNull or empty, no manufacturer, name or version is created. All
                // three stay NOT_EXIST and are stored as NULL.
                if (!(Convert.IsDBNull(dt.Rows[i]["Name"]) ||
                    ((string)dt.Rows[i]["Name"]).Length == 0))
                {
                    try
                    {
                        // The three calls share one try block. If Title is DBNull, the string cast
                        // throws after iManu is set, so iName and iVer stay NOT_EXIST.
                        iManu = AddDAManufacturer((string)dt.Rows[i]["Name"]);
                        iName = AddDAProductName((string)dt.Rows[i]["Title"]);
                        iVer = AddDAProductVersion((string)dt.Rows[i]["Version"]);
                    }
                    catch
                    {
                    }
                }
                int iCount = 1;
                try
                {
                    // DBNull.ToString() gives "", and Convert.ToInt32("") throws, so a missing or
                    // non-numeric LicCount leaves the default of 1.
                    iCount = Convert.ToInt32(dt.Rows[i]["LicCount"].ToString());
                }
                catch
                {
                }
                int iType = 1;
                try
                {
                    // ComplianceType falls back to 1 in the same way.
                    iType = Convert.ToInt32(dt.Rows[i]["ComplianceType"].ToString());
                }
                catch { }
                // The Value cast has no guard. A DBNull Value, or any exception from
                // AddProductLookup, ends the loop, and the rows before it stay imported.
                AddProductLookup(iManu, iName, iVer, (string)dt.Rows[i]["Value"], iCount, iType);

            }

        }

        /// <summary>
        /// Update the version table with this value.
        /// </summary>
        public int AddDAProductVersion(string sName)
        {
            // Get-or-insert: the version is inserted only if absent and then read back. NOT_EXIST
            // is returned when the insert or the read-back fails.
            int iCode = GetDAProductVersion(sName);
            if (iCode == NOT_EXIST)
            {
                string sSQL = "INSERT INTO DA_ProductVersion(ProductVersion) VALUES (?)";
                if (Execute_Param(sSQL, "ProductVersion", sName))
                    iCode = GetDAProductVersion(sName);
            }
            return iCode;
        }

        /// <summary>
        /// Get the DA_ProductVersion record value
        /// </summary>
        public int GetDAProductVersion(string sName)
        {
            // Any failure, including a missing row whose value does not convert, maps to
            // NOT_EXIST.
            string sSQL = "SELECT DA_ProductVersion_Idn FROM DA_ProductVersion WHERE ProductVersion = ?";
            try
            {
                return Convert.ToInt32(Get_Single_Value_Param(sSQL, "ProductVersion", sName));
            }
            catch
            {
                return NOT_EXIST;
            }
        }

        public int AddDAProductName(string sName)
        {
            // Same get-or-insert pattern as AddDAProductVersion, here for product names.
            int iCode = GetDAProductName(sName);
            if (iCode == NOT_EXIST)
            {
                string sSQL = "INSERT INTO DA_ProductName(ProductName) VALUES (?)";
                if (Execute_Param(sSQL, "ProductName", sName))
                    iCode = GetDAProductName(sName);
            }
            return iCode;
        }
        public int GetDAProductName(string sName)
        {
            // Any failure maps to NOT_EXIST, as in GetDAProductVersion.
            string sSQL = "SELECT DA_ProductName_Idn FROM DA_ProductName WHERE ProductName = ?";
            try
            {
                return Convert.ToInt32(Get_Single_Value_Param(sSQL, "ProductName", sName));
            }
            catch
            {
                return NOT_EXIST;
            }
        }


        /// <summary>
        /// Add a product lookup record by its unique elements:
        ///         manu, prod, ver, value, count, type
        /// </summary>
        public bool AddProductLookup(string sManu, string sProd, string sVer,
            string sValue, int iCount, int iType)
        {
            // Each part is found or created before the lookup is written, so the parts stay in
            // their tables even if the later steps fail.
            int iManu = AddDAManufacturer(sManu);
            int iProd = AddDAProductName(sProd);
            int iVer = AddDAProductVersion(sVer);
            return AddProductLookup(iManu, iProd, iVer, sValue, iCount, iType);
        }
        /// <summary>
        /// Add a Product lookup value based on the DA entries
        /// </summary>
        public bool AddProductLookup(int iManu, int iProd, int iVer,
            string sValue, int iCount, int iType)
        {
            // The value text is the key here: one DA_ProductLookup row is kept per value. A value
            // already present updates that row, so importing the same value twice overwrites its
            // parts, count and type.
            int iVal = AddProductLookupValue(sValue);
            if (iVal != NOT_EXIST)
            {
                string sSQL = "SELECT DA_ProductLookup_Idn FROM DA_ProductLookup WHERE DA_ProductLookupValue_Idn = " +
                    iVal.ToString();
                int iDA = NOT_EXIST;
                // A failed query or conversion leaves NOT_EXIST, which selects the insert path.
                try {iDA = Convert.ToInt32(Get_SingleValue(sSQL));}catch {}
                if (iDA == NOT_EXIST)
                {
                    // Any part passed as NOT_EXIST is written as NULL. For example, iManu = 5,
                    // iProd = NOT_EXIST and iVer = 7 give "VALUES (5,NULL ,7, ...)".
                    sSQL = "INSERT INTO DA_ProductLookup(DA_Manufacturer_Idn, DA_ProductName_Idn, " +
                        "DA_ProductVersion_Idn, DA_ProductLookupValue_Idn, LicCount, ComplianceType) VALUES (" +
                        (iManu == NOT_EXIST ? "NULL" : iManu.ToString()) + "," +
                        (iProd == NOT_EXIST ? "NULL" : iProd.ToString()) + " ," +
                        (iVer == NOT_EXIST ? "NULL" : iVer.ToString()) + ", " +
                        iVal.ToString() + ", " + iCount.ToString() + ", " +
                        iType.ToString() + ")";
                    // The Oracle form replaces the statement built above and adds 0 for the Idn
                    // column.
                    if (IsOracle)
                        sSQL = "INSERT INTO DA_ProductLookup(DA_ProductLookup_Idn, DA_Manufacturer_Idn, DA_ProductName_Idn, " +
                            "DA_ProductVersion_Idn, DA_ProductLookupValue_Idn, LicCount, ComplianceType) VALUES (0, " +
                            (iManu == NOT_EXIST ? "NULL" : iManu.ToString()) + "," +
                            (iProd == NOT_EXIST ? "NULL" : iProd.ToString()) + " ," +
                            (iVer == NOT_EXIST ? "NULL" : iVer.ToString()) + ", " +
                            iVal.ToString() + ", " + iCount.ToString() + ", " +
                            iType.ToString() + ")";
                    return Execute_Statement(sSQL);
                }
                else
                    return UpdateProductLookup(iDA, iCount, iType, iManu, iProd, iVer);
            }
            else
                return false;
        }
        public bool UpdateProductLookup(int iLookupIdn, int iCount, int iType,
            int iManu, int iProd, int iVer)
        {
            // All three part columns are overwritten, and a NOT_EXIST part clears its column to
            // NULL.
            string sSQL = "UPDATE DA_ProductLookup SET LicCount = " + iCount.ToString() +
                ", ComplianceType = " + iType.ToString() + 
                ", DA_Manufacturer_Idn = " + (iManu == NOT_EXIST ? "NULL" : iManu.ToString()) +
                ", DA_ProductName_Idn = " + (iProd == NOT_EXIST ? "NULL" : iProd.ToString()) +
                ", DA_ProductVersion_Idn = " + (iVer == NOT_EXIST ? "NULL" : iVer.ToString()) +
                " WHERE DA_ProductLookup_Idn = " + iLookupIdn.ToString();
            return Execute_Statement(sSQL);
        }
        /// <summary>
        /// Update the compliance mapping value, count, and type for a 
        /// product lookup
        /// </summary>
        public bool UpdateProductLookup(int iLookupIdn, int iCount, int iType)
        {
            // Changes only the count and compliance type and leaves the manufacturer, name and
            // version links as they are.
            string sSQL = "UPDATE DA_ProductLookup SET LicCount = " + iCount.ToString() +
                ", ComplianceType = " + iType.ToString() +
                " WHERE DA_ProductLookup_Idn = " + iLookupIdn.ToString();
            return Execute_Statement(sSQL);
        }
        public int GetProductLookupValueIdn(string sValue)
        {
            string sSQL = "SELECT DA_ProductLookupValue_Idn FROM DA_ProductLookupValue WHERE Value = ?";
            int iVal = NOT_EXIST;
            // Any failure of the query or the conversion leaves NOT_EXIST.
            try {iVal = Convert.ToInt32(Get_Single_Value_Param(sSQL, "Value", sValue));}catch {}
            return iVal;
        }
        public int AddProductLookupValue(string sValue)
        {
            // Get-or-insert for the value text, with Oracle again supplying 0 for the Idn.
            int iVal = GetProductLookupValueIdn(sValue);
            if (iVal == NOT_EXIST)
            {
                string sSQL = "INSERT INTO DA_ProductLookupValue(Value) VALUES(?)";
                if (IsOracle)
                    sSQL = "INSERT INTO DA_ProductLookupValue(DA_ProductLookupValue_Idn, Value) VALUES(0, ?)";
                if (Execute_Param(sSQL, "Value", sValue))
                    iVal = GetProductLookupValueIdn(sValue);
            }
            return iVal;
        }

        /// <summary>
        /// delete a product lookup by its DA_ProductLookupValue
        /// </summary>
        public bool DeleteProductLookup(string sValue)
        {
            // Lookup rows refer to the value's Idn, so they are deleted before the value row. If
            // no value matches, the subquery yields no row, the first delete removes nothing and
            // the second still runs.
            string sSQL = "DELETE FROM DA_ProductLookup WHERE DA_ProductLookupValue_Idn = " +
                "(SELECT DA_ProductLookupValue_Idn FROM DA_ProductLookupValue WHERE Value = ?)";
            if (Execute_Param(sSQL, "Value", sValue))
            {
                sSQL = "DELETE FROM DA_ProductLookupValue WHERE Value = ?";
                return Execute_Param(sSQL, "Value", sValue);
            }
            else
                return false;
        }
        /// <summary>
        /// Delete a DA_ProductLookupValue record only (is used in several places where
        /// the value can exist without an iDN)
        /// </summary>
        public bool DeleteProductLookupValueWithNoIdn(string sValue)
        {
            // Removes only the value row. Any DA_ProductLookup rows that refer to it are left as
            // they are.
            string sSQL = "DELETE FROM DA_ProductLookupValue WHERE Value = ?";
            return Execute_Param(sSQL, "Value", sValue);
        }

        /// <summary>
        /// Get the Product Idn for the triplet if it exists.  Will return NOT_EXIST if
        /// it does not
        /// </summary>
        public int GetProductIdn(string sManu, string sProd, string sVer)
        {
            // Matches only products with DADefined = 1, and finds the manufacturer by name in
            // SLM_Manufacturer. The name array orders the placeholders as Title, Version, Name,
            // matching sProd, sVer, sManu.
            string sSQL = "SELECT Product_Idn FROM Product WHERE DADefined = 1 AND Title = ? AND Version = ? " +
                "AND Manufacturer_Idn IN (SELECT SLM_Manufacturer_Idn FROM SLM_Manufacturer WHERE Name = ?)";
            string sIdn = Get_Single_Value_Param(sSQL,
                new string[] { "Title", "Version", "Name" },
                new string[] { sProd, sVer, sManu });
            int idn = NOT_EXIST;
            // A result that fails to convert leaves NOT_EXIST.
            try { idn = Convert.ToInt32(sIdn); } 
            catch { }
            return idn;
        }

        public bool DeleteProductLookup(int iIdn)
        {
            // Removes one lookup row by Idn and leaves its value row in DA_ProductLookupValue.
            string sSQL = "DELETE FROM DA_ProductLookup WHERE DA_ProductLookup_Idn = " +
                iIdn.ToString();
            return Execute_Statement(sSQL);
        }
        /// <summary>
        /// Find all product lookup items for a given lookup value
        /// </summary>
        public List<ProductLookupItem> GetProductIdnFromLookup(string sValue)
        {
            // Uses the same joins as the list query, but filters on one bound value and names the
            // manufacturer column Publisher.
            string sSQL = "SELECT A.ManufacturerName AS Publisher, B.ProductName AS Title, C.ProductVersion AS Version, E.Value, D.LicCount, D.ComplianceType \r\n" +
"FROM DA_ProductLookupValue E, DA_ProductLookup D LEFT OUTER JOIN DA_Manufacturer A ON D.DA_Manufacturer_Idn = A.DA_Manufacturer_Idn\r\n" +
"LEFT OUTER JOIN DA_ProductName B ON D.DA_ProductName_Idn = B.DA_ProductName_Idn LEfT OUTER JOIN DA_ProductVersion C ON \r\n" +
"D.DA_ProductVersion_Idn = C.DA_ProductVersion_Idn\r\n" +
"WHERE E.DA_ProductLookupValue_Idn = D.DA_ProductLookupValue_Idn AND E.Value = ?";

            DataTable dt = Get_TableValues_Param(sSQL, "Value", sValue);
            List<ProductLookupItem> pIdn = new List<ProductLookupItem>();
            // Returns an empty list, never null, when nothing matches.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ProductLookupItem pItm = new ProductLookupItem(dr);
                    // Resolving the Product costs one extra GetProductIdn query per row.
                    pItm.Product = GetProductIdn(pItm.Vendor, pItm.ProductName, pItm.Version);
                    pIdn.Add(pItm);
                }
            }
            return pIdn;
        }

        public ProductLookupItem GetProductLookupItem(string sVendor, string sName, string sVersion, string sValue)
        {
            // All four conditions must hold. Because the manufacturer, name and version are
            // compared with "=", lookups with a NULL part never match here.
            string sSQL = "SELECT A.ManufacturerName AS Publisher, B.ProductName AS Title, C.ProductVersion AS Version, E.Value, D.LicCount, D.ComplianceType \r\n" +
"FROM DA_ProductLookupValue E, DA_ProductLookup D LEFT OUTER JOIN DA_Manufacturer A ON D.DA_Manufacturer_Idn = A.DA_Manufacturer_Idn\r\n" +
"LEFT OUTER JOIN DA_ProductName B ON D.DA_ProductName_Idn = B.DA_ProductName_Idn LEfT OUTER JOIN DA_ProductVersion C ON \r\n" +
"D.DA_ProductVersion_Idn = C.DA_ProductVersion_Idn\r\n" +
"WHERE E.DA_ProductLookupValue_Idn = D.DA_ProductLookupValue_Idn AND E.Value = ? AND A.ManufacturerName = ? AND B.ProductName = ? AND C.ProductVersion = ?";

            // The four parameters follow the order of the ? marks in the WHERE clause: Value,
            // manufacturer, product name, version.
            DataTable dt = Get_TableValues_Param(sSQL, 
                new string[] { "Value", "ManufacturerName", "ProductName", "ProductVersion"},
                new string[] { sValue, sVendor, sName, sVersion });
            ProductLookupItem pItm = null;
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first matching row is used, and null is returned when none match.
                pItm = new ProductLookupItem(dt.Rows[0]);
            }
            return pItm;
        }

        #endregion

        #region Multiple Discovery

        /// <summary>
        /// Retrieves the details of a single discovered device
        /// </summary>
        /// <param name="iUDDIdn">Unique device identifier</param>
        public UDDDevice GetUDDDevice(int iUDDIdn)
        {
            // Returns the first matching row as a UDDDevice, or null.
            string sSQL = "SELECT * FROM UNMANAGEDNODES WHERE UNMANAGEDNODES_IDN = " +
                iUDDIdn.ToString();
            DataTable dt = Get_TableValues(sSQL);
            if (dt != null && dt.Rows.Count > 0)
                return new UDDDevice(dt.Rows[0]);
            else
                return null;
        }
        /// <summary>
        /// Create a list of all udd devices
        /// </summary>
        public UDDDevice[] GetAllUDDDevices()
        {
            // Returns null rather than an empty array when there are no devices.
            string sSQL = "SELECT * FROM UNMANAGEDNODES ORDER BY IPADDRESS";
            DataTable dt = Get_TableValues(sSQL);
            if (dt != null && dt.Rows.Count > 0)
            {
                UDDDevice[] sa = new UDDDevice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    sa[i] = new UDDDevice(dt.Rows[i]);
                return sa;
            }
            else
                return null;
        }

        /// <summary>
        /// Retrieve the details of a single device group
        /// </summary>
        /// <param name="iGroupIdn">unique device being group identifier</param>
        /// <returns>UDDGroup</returns>
        public UDDGroup GetUDDGroup(int iGroupIdn)
        {
            string sSQL = "SELECT * FROM DEVICEGROUPINFO WHERE DEVICEGROUPINFO_IDN = " +
                iGroupIdn.ToString();
            DataTable dt = Get_TableValues(sSQL);
            if (dt != null && dt.Rows.Count > 0)
            {
                // FullPath starts as the group's own name, and parent names are added in front of
                // it.
                UDDGroup grp = new UDDGroup(dt.Rows[0]);
                grp.FullPath = grp.Name;
                // GroupID is read as levels of three characters. Only IDs longer than six
                // characters after trimming are walked for parents.
                if (grp.GroupID.TrimEnd().Length > 6)
                {
                    string sCheck = grp.GroupID.TrimEnd();
                    // For example, a GroupID of "AAABBBCCC" first checks "AAABBB". If found, its
                    // name is put in front with GROUPDIV, then "AAA" is reached and the loop stops
                    // because its length is not over 3. The three-character top level is never
                    // added.
                    sCheck = sCheck.Substring(0, sCheck.Length - 3);
                    while (sCheck.Length > 3)
                    {
                        UDDGroup part = GetUDDGroupByGroupID(sCheck);
                        if (part != null)
                        {
                            grp.FullPath = part.Name + GROUPDIV + grp.FullPath;
                            sCheck = sCheck.Substring(0, sCheck.Length - 3);
                        }
                        else
                        {
                            // A missing level ends the walk, so FullPath holds only the levels
                            // found below the gap.
                            break;
                        }
                    }
                }
                else
                    grp.FullPath = grp.Name;
                return grp;
            }
            return null;     

        }
        /// <summary>
        /// Get a list of all devices in a given discovery group
        /// </summary>
        /// <param name="iGroup">UDDGroup identifier</param>
        /// <returns>UDDDevice[]</returns>
        public UDDDevice[] GetDevicesInGroup(int iGroup)
        {
            // Matches devices whose DEVICEGROUPINFO_IDN equals the given Idn directly.
            string sSQL = "SELECT * FROM UNMANAGEDNODES WHERE DEVICEGROUPINFO_IDN = " +
                iGroup.ToString() + " ORDER BY UNMANAGEDNODES_IDN";
            DataTable dt = Get_TableValues(sSQL);
            if (dt != null && dt.Rows.Count > 0)
            {
                UDDDevice[] sa = new UDDDevice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    sa[i] = new UDDDevice(dt.Rows[i]);
                return sa;
            }
            else
                return null;
        }

        /// <summary>
        /// Get all the discovered devices directly under this group
        /// </summary>
        public UDDDevice[] GetUDDDevicesInGroup(int iGroup)
        {
            // Unlike GetDevicesInGroup, devices are matched against the group's
            // DEVICEGROUPINFO_MASK value rather than its Idn. With "=", the subquery must return
            // at most one value.
            string sSQL = "SELECT * FROM UNMANAGEDNODES WHERE DEVICEGROUPINFO_IDN = (SELECT DEVICEGROUPINFO_MASK FROM DEVICEGROUPINFO WHERE DEVICEGROUPINFO_IDN = " +
                iGroup.ToString() + ") ORDER BY UNMANAGEDNODES_IDN";
            DataTable dt = Get_TableValues(sSQL);
            if (dt != null && dt.Rows.Count > 0)
            {
                UDDDevice[] sa = new UDDDevice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    sa[i] = new UDDDevice(dt.Rows[i]);
                return sa;
            }
            else
                return null;
        }

        /// <summary>
        /// Find a group by its group ID (which contains the heierarchy)
        /// </summary>
        /// <param name="sGroupID">GroupID for the udd group</param>
        public UDDGroup GetUDDGroupByGroupID(string sGroupID)
        {
            // GROUPID is matched exactly as given, so the caller's prefixes must match the stored
            // text, spacing included.
            string sSQL = "SELECT * FROM DEVICEGROUPINFO WHERE GROUPID = ?";
            DataTable dt = Get_TableValues_Param(sSQL, "GROUPID", sGroupID);
            if (dt != null && dt.Rows.Count > 0)
                return new UDDGroup(dt.Rows[0]);
            return null;

        }
        #endregion
    }
}
