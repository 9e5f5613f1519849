/*
 * Reads, creates and removes rows for custom groups and for the queries, reports, type names,
 * licences and manufacturers filed under them. It builds SQL text and passes it to
 * Get_SingleValue, Get_Single_Value_Param, Execute_Statement and Execute_Param from the base type.
 * Most Add methods follow one find-or-insert pattern: look the row up by its natural columns,
 * treat any exception from that lookup as "not there", insert, then run the same lookup again to
 * read back the key the database assigned. On Oracle (IsOracle) each insert names the key column
 * and gives it 0, while other databases leave it out of the column list. Methods return -1 or
 * NOT_EXIST when nothing could be found or created, and some do no work at all below a given
 * schema Version.
 */
using System;
using System.Web;
using System.Data.OleDb;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using CyviVia.ManagementSuite.Database;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>
    /// This class handles the data access functionality for custom groups, queries and reports.
    /// </summary>
    public partial class SingleDatabase : QuabeRex
    {
        #region user functions

        #region Get methods
        // select methods go in this section
		public int GetRootCustomGroupIdn(int iType, int iUser)
		{
			// Finds the top-level group, the row with no parent, of the given type owned by the
			// given console user. The result starts at NOT_EXIST so that callers get that value
			// when no row matches or the lookup throws.
			int iRet = NOT_EXIST;
			string sTemp = "SELECT CustomGroup_Idn FROM CustomGroup WHERE ConsoleUser_Idn = " + iUser + 
                " AND ParentCustomGroup_Idn IS NULL " + 
                " AND Type = " + iType;
			
			// Any exception, including a failed conversion of the lookup result, is swallowed
			// here, so a missing root never makes this method throw.
			try
			{
				iRet = Convert.ToInt32(Get_SingleValue(sTemp));
			}
			catch 
			{}
			
			return iRet;
		}

		#endregion
#region Delete methods

		/// <summary>
		/// Deletes every custom group with this name, whatever its user or type, along with its
		/// rows in ProductGroupScope and CustomGroupProduct. The child tables are cleared first
		/// because their deletes find the group ids through a subquery on CustomGroup. Deleting
		/// CustomGroup first would leave that subquery empty and the child rows behind.
		/// </summary>
		public bool DeleteCustomGroup(string sName)
		{
			string sTemp = "DELETE FROM ProductGroupScope WHERE CustomGroup_Idn IN " + 
				" (SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ?) ";
			Execute_Param(sTemp, "Name", sName);
			sTemp = "DELETE FROM CustomGroupProduct WHERE CustomGroup_Idn IN " + 
				" (SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ?) ";
			Execute_Param(sTemp, "Name", sName);
			sTemp = "DELETE FROM CustomGroup WHERE Name = ? ";
			// Only the result of this last delete is returned; the outcomes of the two child
			// deletes are not checked.
			return Execute_Param(sTemp, "Name", sName);
		}

		/// <summary>
		/// Same three-step delete as the one-argument overload, narrowed to groups whose Type also
		/// matches. The type is passed as a string parameter (for example 5 becomes "5"), in the
		/// same order as the two ? marks.
		/// </summary>
		public bool DeleteCustomGroup(string sName, int iType)
		{
			string sTemp = "DELETE FROM ProductGroupScope WHERE CustomGroup_Idn IN " + 
				" (SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ? AND Type = ?) ";
			Execute_Param(sTemp, new string[]{"Name", "Type"}, new string[]{sName, iType.ToString()});
			sTemp = "DELETE FROM CustomGroupProduct WHERE CustomGroup_Idn IN " + 
				" (SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ? AND Type = ?) ";
			Execute_Param(sTemp, new string[]{"Name", "Type"}, new string[]{sName, iType.ToString()});
			sTemp = "DELETE FROM CustomGroup WHERE Name = ? AND Type = ? ";
			return Execute_Param(sTemp, new string[]{"Name", "Type"}, new string[]{sName, iType.ToString()});
		}
#endregion
#region Insert methods
        /// <summary>
        /// Returns the key of the QueryGroupMember row linking iGroup to iForeign, creating that
        /// row when no match is found. Both ids are integers and are written straight into the SQL
        /// text.
        /// </summary>
        public int AddQueryGroupMember( bool bOverwrite, int iGroup, int iForeign)
        {
            int iRet = -1;
            string sTemp = "SELECT QueryGroupMember_Idn FROM QueryGroupMember WHERE QueryGroup_Idn = " + iGroup + 
                " AND Foreign_Idn = " + iForeign;

            try
            {
                // A missing row surfaces as an exception from the lookup or the conversion, which
                // sends control to the catch block that inserts.
                iRet = Convert.ToInt32(Get_SingleValue(sTemp));
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO QueryGroupMember(QueryGroupMember_Idn, QueryGroup_Idn, Foreign_Idn) " +
                       "VALUES (0, " + iGroup + ", " + iForeign + ")";
                else
                sTemp = "INSERT INTO QueryGroupMember(QueryGroup_Idn, Foreign_Idn) " +
                    "VALUES (" + iGroup + ", " + iForeign + ")";
                // After the insert, the same lookup runs again to read back the key the database
                // assigned; if the insert reports failure, -1 is returned. An exception from this
                // re-read leaves the catch block and reaches the caller.
                if (Execute_Statement(sTemp))
                {
                    sTemp = "SELECT QueryGroupMember_Idn FROM QueryGroupMember WHERE QueryGroup_Idn = " + iGroup +
                         " AND Foreign_Idn = " + iForeign;
                    iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                }
            }
            return iRet;
        }

        /// <summary>
        /// Find-or-insert for a QueryFields row keyed by query id, display name, field list and
        /// qualifier, returning its key. The non-Oracle text binds ? parameters in the order
        /// DispName, BNFFields, Qualifier.
        /// </summary>
        public int AddQueryFields(int iQueryIdn, string sDispName, string sBNFFields, string sQualifier)
        {
            int iRet = -1;
            string sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +            
                " AND DispName = ?" +
                " AND BNFFields LIKE ?" +
                " AND Qualifier LIKE ?";
            
            try
            {
                // Oracle stores an empty string as NULL, so a test against '' would never match a
                // row written from empty input. This branch instead writes IS NULL for each empty
                // argument and inlines the others as quoted literals. For example, DispName
                // "Name", an empty BNFFields and Qualifier "x" give DispName = 'Name' AND
                // BNFFields is NULL AND Qualifier LIKE 'x'.
                if (IsOracle)
                {
                    sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +
                      " AND DispName ";

                    if (sDispName.Length == 0)
                        sTemp += " is NULL AND BNFFields ";
                    else
                        sTemp += " = '" + sDispName.Replace("'", "''") + "' AND BNFFields ";

                    if (sBNFFields.Length == 0)
                        sTemp += " is NULL AND Qualifier ";
                    else
                        sTemp += " LIKE '" + sBNFFields.Replace("'", "''") + "' AND Qualifier ";

                    if (sQualifier.Length == 0)
                        sTemp += " is NULL";
                    else
                        sTemp += " LIKE '" + sQualifier.Replace("'", "''") + "'";
                    iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                }
                else
                {
                    iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "DispName", "BNFFields", "Qualifier" }
                    , new string[] { sDispName, sBNFFields, sQualifier}));
                }
            }
            catch
            {
                // Reached when the lookup throws, which is taken to mean no such row exists. The
                // insert binds all three values as parameters, in the same order as the column
                // list.
                if (IsOracle)
                    sTemp = "INSERT INTO QueryFields(QueryFields_Idn, Query_Idn, DispName, BNFFields, Qualifier) " +
                        "VALUES (0, " + iQueryIdn + ",?,?,?)";
                else
                    sTemp = "INSERT INTO QueryFields(Query_Idn, DispName, BNFFields, Qualifier) " +
                    "VALUES (" + iQueryIdn + ",?,?,?)";
                if (Execute_Param(sTemp, new string[] { "DispName", "BNFFields", "Qualifier" }
                    , new string[] { sDispName, sBNFFields, sQualifier }))
                {
                    // The re-read repeats the lookup from the try block with the same Oracle NULL
                    // handling, so a row just inserted with empty values is still found.
                    if (IsOracle)
                    {
                        sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +
                        " AND DispName ";

                        if (sDispName.Length == 0)
                            sTemp += " is NULL AND BNFFields ";
                        else
                            sTemp += " = '" + sDispName.Replace("'", "''") + "' AND BNFFields ";

                        if (sBNFFields.Length == 0)
                            sTemp += " is NULL AND Qualifier ";
                        else
                            sTemp += " LIKE '" + sBNFFields.Replace("'", "''") + "' AND Qualifier ";

                        if (sQualifier.Length == 0)
                            sTemp += " is NULL";
                        else
                            sTemp += " LIKE '" + sQualifier.Replace("'", "''") + "'";

                        iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                    }
                    else
                    {
                        sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +
                      " AND DispName = ?" +
                      " AND BNFFields LIKE ?" +
                      " AND Qualifier LIKE ?";

                        iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "DispName", "BNFFields", "Qualifier" }
                    , new string[] { sDispName, sBNFFields, sQualifier }));
                    }              
                }
            }

            return iRet;
        }

        /// <summary>
        /// Two-column form of AddQueryFields that matches and writes only the display name and
        /// field list, leaving Qualifier out of both the lookup and the insert.
        /// </summary>
        public int AddQueryFields(int iQueryIdn, string sDispName, string sBNFFields)
        {
            int iRet = -1;
            string sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +
                " AND DispName = ?" +
                " AND BNFFields LIKE ?";

            try
            {
                // On Oracle an empty field list is stored as NULL, so it is matched with IS NULL
                // and only DispName is bound; in every branch DispName is compared by equality.
                if (IsOracle && sBNFFields.Length == 0)
                {
                    sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +
                    " AND DispName = ?" +
                    " AND BNFFields is NULL";

                    iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "DispName" }
                        , new string[] { sDispName }));
                }
                else
                {
                    iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "DispName", "BNFFields"}
                        , new string[] { sDispName, sBNFFields}));
                }
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO QueryFields(QueryFields_Idn, Query_Idn, DispName, BNFFields) " +
                        "VALUES (0, " + iQueryIdn + ",?,?)";
                else
                sTemp = "INSERT INTO QueryFields(Query_Idn, DispName, BNFFields) " +
                    "VALUES (" + iQueryIdn + ",?,?)";

                // The insert binds DispName then BNFFields in column order. On success, the lookup
                // below is repeated, choosing the same IS NULL form when needed, to return the new
                // key.
                if (Execute_Param(sTemp, new string[] { "DispName", "BNFFields"}
                       , new string[] { sDispName, sBNFFields}))
                {
                    if (IsOracle && sBNFFields.Length == 0)
                    {
                        sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +
                        " AND DispName = ?" +
                        " AND BNFFields is NULL";
                        
                        

                        iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "DispName" }
                            , new string[] { sDispName}));

                    }
                    else
                    {
                        sTemp = "SELECT QueryFields_Idn FROM QueryFields WHERE Query_Idn = " + iQueryIdn +
                    " AND DispName = ?" +
                    " AND BNFFields LIKE ?";        

                        iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "DispName", "BNFFields" }
                            , new string[] { sDispName, sBNFFields }));
                    }                    
                }
            }

            return iRet;
        }

        /// <summary>
        /// Find-or-insert for a QuerySort row that holds one sort expression for a query; returns
        /// the row key, or -1 when the insert fails.
        /// </summary>
        public int AddQuerySort(int iQueryIdn, string sBNFSort)
        {
            int iRet = -1;
            string sTemp = "SELECT QuerySort_Idn FROM QuerySort WHERE Query_Idn = " + iQueryIdn +
                " AND BNFSort LIKE ?";              
            try
            {
                iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "BNFSort" }
                    , new string[]{ sBNFSort }));
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO QuerySort(QuerySort_Idn, Query_Idn, BNFSort) " +
                        "VALUES (0, " + iQueryIdn + ",?)";
                else
                    sTemp = "INSERT INTO QuerySort(Query_Idn, BNFSort) " +
                     "VALUES (" + iQueryIdn + ",?)";
                if (Execute_Param(sTemp, "BNFSort", sBNFSort))
                {
                    sTemp = "SELECT QuerySort_Idn FROM QuerySort WHERE Query_Idn = " + iQueryIdn +
                      " AND BNFSort LIKE ?";
                    iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, new string[] { "BNFSort" }
                        , new string[] { sBNFSort }));
                }
            }

            return iRet;
        }

        /// <summary>
        /// Looks up the type-name row by Type alone and returns its key. With bOverwrite set, the
        /// existing row's Name is replaced by sName; otherwise a differing stored name is kept.
        /// When no row exists, one is inserted with both values.
        /// </summary>
        public int AddCustomGroupTypeEnum(bool bOverwrite, string sName, int iType)
        {
            int iRet = -1;
            string sTemp = "SELECT CustomGroupTypeEnum_Idn FROM CustomGroupTypeEnum WHERE Type = " + iType;
            try
            {
                iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                if (bOverwrite)
                {
                    sTemp = "UPDATE CustomGroupTypeEnum SET Name = ? WHERE CustomGroupTypeEnum_IDn = " +
                        iRet;
                    // The update's result is not checked; the key found above is returned either
                    // way.
                    Execute_Param(sTemp, "Name", sName);
                }
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO CustomGroupTypeEnum(CustomGroupTypeEnum_Idn, Type, Name) " +
                    "VALUES (0, " + iType + ", ?)";
                else
                    sTemp = "INSERT INTO CustomGroupTypeEnum(Type, Name) " +
                    "VALUES (" + iType + ", ?)";
                if (Execute_Param(sTemp, new string[]{"Name"}, new string[]{sName}))
                {
                    // The re-read matches on Name as well as Type, so it finds the row just
                    // written with this name.
                    sTemp = "SELECT CustomGroupTypeEnum_Idn FROM CustomGroupTypeEnum " +
                        "WHERE Name = ? AND Type = " + iType;
                    iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
                }
            }

            return iRet;
        }

		/// <summary>
		/// Find-or-insert for a custom group identified by owner, name, type and parent, returning
		/// the group's key. An iParent of -1 stands for a top-level group and becomes IS NULL in
		/// the lookup and NULL in the insert.
		/// </summary>
		public int AddCustomGroup(
			int iParent, string sName, int iType, int iUserIdn)
		{
			int iRet = -1;
			string sTemp = "SELECT CustomGroup_Idn FROM CustomGroup WHERE ConsoleUser_Idn = " + iUserIdn +					
                "  AND Name = ?" + 
				" AND Type = " + iType +
				" AND ParentCustomGroup_Idn ";
			// SQL needs IS NULL to match a missing parent, since = NULL matches no row. For
			// iParent 12, the clause ends ParentCustomGroup_Idn  = 12.
			if (iParent == -1)
				sTemp += " IS NULL";
			else
				sTemp += " = " + iParent;
			try
			{
				iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
			}
			catch
			{
                if (IsOracle)
                {
                    // The Oracle and non-Oracle inserts differ only in the key column. In both,
                    // only the name is a parameter; the user and type are written into the VALUES
                    // list.
                    sTemp = "INSERT INTO CustomGroup(CustomGroup_Idn, ParentCustomGroup_Idn, Name, Type, ConsoleUser_Idn) " +
                    "VALUES (0, ";
                    if (iParent == -1)
                        sTemp += " NULL ";
                    else
                        sTemp += iParent;
                    sTemp += ", ?, " + iType + ", " + iUserIdn + ")";
                }
                else
                {                    
                    sTemp = "INSERT INTO CustomGroup(ParentCustomGroup_Idn, Name, Type, ConsoleUser_Idn) " +
                   "VALUES (";
                    if (iParent == -1)
                        sTemp += " NULL ";
                    else
                        sTemp += iParent;
                    sTemp += ", ?, " + iType + ", " + iUserIdn + ")";
                }
				if (Execute_Param(sTemp, new string[] {"Name"}, new string[] {sName}))
				{
					// Repeats the lookup with the same parent handling so that the key of the
					// inserted row is read back.
					sTemp = "SELECT CustomGroup_Idn FROM CustomGroup WHERE ConsoleUser_Idn = " + iUserIdn +					
                        " AND Name = ? AND Type = " + iType +
						" AND ParentCustomGroup_Idn ";
					if (iParent == -1)
						sTemp += " IS NULL";
					else
						sTemp += " = " + iParent;
					iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));		
				}					
			}
			
			return iRet;
		}


        /// <summary>
        /// Writes the save and sync fields of one row in any table whose key column is the table
        /// name plus _Idn; for sTable CustomGroup and iIdn 40, the statement ends WHERE
        /// CustomGroup_Idn = 40. Revision and SyncEnabled are written into the text as integers.
        /// The other five values are bound as parameters in the order of their ? marks, with the
        /// date passed as a DateTime object.
        /// </summary>
        private bool UpdateSyncInfo(string sTable, int iIdn, string sSavedBy, DateTime dtLastSaved, string sGuid, string sSourceCore, string sNotes, int iRevision, int iSync)
        {
            
            string sTemp = "UPDATE " + sTable + " SET LastSavedBy = ?, LastSavedDate = ?, Guid = ?, "
                + "SourceCore = ?, Notes = ?, Revision = " + iRevision + ", SyncEnabled = " + iSync + " WHERE " + sTable + "_Idn = " + iIdn;
            return Execute_Param(sTemp, new string[] { "LastSavedBy", "LastSavedDate", "Guid", "SourceCore", "Notes" }
             , new object[] { sSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes});
        }
        
        /// <summary>
        /// Creates or finds a custom group through the five-argument overload, then stores the save
        /// and sync details on it. The details are written whenever a key above NOT_EXIST comes
        /// back, so an existing group with the same name, owner, type and parent also has its sync
        /// fields replaced.
        /// </summary>
        public int AddCustomGroup(
            int iParent, string sName, int iType, int iUserIdn, int iReadOnly,
            string sSavedBy, DateTime dtLastSaved, string sGuid, string sSourceCore, string sNotes, int iRevision, int iSync)
        {
            int iRet = AddCustomGroup(iParent, sName, iType, iUserIdn, iReadOnly);
            if (iRet > NOT_EXIST)
            {
                // The result of UpdateSyncInfo is ignored; the group key is returned whether or
                // not the update succeeded.
                UpdateSyncInfo("CustomGroup", iRet, sSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes, iRevision, iSync);
            }

            return iRet;
        }

        /// <summary>
        /// Find-or-insert for a custom group that also records a ReadOnly value and allows a group
        /// with no owner. An iUserIdn equal to NOT_EXIST becomes ConsoleUser_Idn IS NULL in the
        /// lookup and NULL in the insert; an iParent or iReadOnly of -1 becomes NULL.
        /// </summary>
        public int AddCustomGroup(
            int iParent, string sName, int iType, int iUserIdn, int iReadOnly)
        {
            int iRet = -1;
            // On a database whose Version is below 9, nothing is read or written and -1 is
            // returned.
            if ((int)Version < 9)
                return iRet; // older databases
            string sTemp = "SELECT CustomGroup_Idn FROM CustomGroup WHERE ConsoleUser_Idn " +
                    (iUserIdn == NOT_EXIST ? " IS NULL " : " = "  + iUserIdn) + 
                " " +                
                "  AND Name = ?" +
                " AND Type = " + iType +
                " AND ParentCustomGroup_Idn ";
            if (iParent == -1)
                sTemp += " IS NULL";
            else
                sTemp += " = " + iParent;
            try
            {
                iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
            }
            catch
            {
                if (IsOracle)
                {
                    sTemp = "INSERT INTO CustomGroup(CustomGroup_Idn, ParentCustomGroup_Idn, Name, Type, ConsoleUser_Idn, ReadOnly) " +
                    "VALUES (0, ";
                    if (iParent == -1)
                        sTemp += " NULL ";
                    else
                        sTemp += iParent;
					sTemp = sTemp + ", ?, " + iType + ", ";
					if(iUserIdn == NOT_EXIST)
					  sTemp += "NULL,";
					else
						sTemp = sTemp + iUserIdn + ", ";
					if(iReadOnly == -1)
					  sTemp += "NULL)";
					else
						sTemp = sTemp + iReadOnly + ")";
                }
                else
                {
					
					sTemp = "INSERT INTO CustomGroup(ParentCustomGroup_Idn, Name, Type, ConsoleUser_Idn, ReadOnly) " +
				   "VALUES (";
					// The VALUES list is assembled piece by piece. For iParent -1, iType 3,
					// iUserIdn 7 and iReadOnly 1, the text becomes VALUES ( NULL , ?, 3, 7, 1);
					// with iReadOnly -1 it ends 7, NULL).
					if (iParent == -1)
						sTemp += " NULL ";
					else
						sTemp += iParent;

                    sTemp = sTemp + ", ?, " + iType + ", ";
					if(iUserIdn == NOT_EXIST)
					  sTemp += "NULL,";
					else
						sTemp = sTemp + iUserIdn + ", ";
					if(iReadOnly == -1)
					  sTemp += "NULL)";
					else
						sTemp = sTemp + iReadOnly + ")";
                }
                if (Execute_Param(sTemp, new string[] { "Name" }, new string[] { sName }))
                {
                    // Rebuilds the lookup with the same owner and parent handling to return the
                    // key of the inserted row; ReadOnly is not part of the match.
                    sTemp = "SELECT CustomGroup_Idn FROM CustomGroup WHERE ConsoleUser_Idn " + 
                        (iUserIdn == NOT_EXIST ? " IS NULL" : " = " + iUserIdn) +
                        "  AND Name = ?" +
                        " AND Type = " + iType +
                        " AND ParentCustomGroup_Idn ";
                    if (iParent == -1)
                        sTemp += " IS NULL";
                    else
                        sTemp += " = " + iParent;
                    iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
                }
            }

            return iRet;
        }

        /// <summary>
        /// Adds a computer to a custom group and returns the key of the link row.
        /// GetComputerIdnByDeviceId2 first turns the device id into a computer key; when that
        /// yields NOT_EXIST, the method returns -1 without touching CustomGroupComputer.
        /// </summary>
        public int AddCustomGroupComputer(int iCustomGroupIdn, string sDeviceId)
        {
            int iRet = -1;
            int iCompIdn = GetComputerIdnByDeviceId2(sDeviceId);
            if (iCompIdn == NOT_EXIST)
                return -1;
            // The link is found by group key and member key. An existing link is returned as it
            // is, so calling twice does not add a second row.
            string sTemp = "SELECT CustomGroupComputer_Idn FROM CustomGroupComputer WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                " AND Member_Idn = "  + iCompIdn;
            try
            {
                iRet = Convert.ToInt32(Get_SingleValue(sTemp));
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO CustomGroupComputer(CustomGroupComputer_Idn, CustomGroup_Idn, Member_Idn) " +
                    "VALUES (0, " + iCustomGroupIdn + ", " + iCompIdn + ")";
                else
                sTemp = "INSERT INTO CustomGroupComputer(CustomGroup_Idn, Member_Idn) " +
                    "VALUES (" + iCustomGroupIdn + ", " + iCompIdn + ")";
                // Same insert-then-read-back step as the other find-or-insert methods; -1 stays
                // when the insert fails.
                if (Execute_Statement(sTemp))
                {
                    sTemp = "SELECT CustomGroupComputer_Idn FROM CustomGroupComputer WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                     " AND Member_Idn = " + iCompIdn;
                    iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                }
            }
            return iRet;
        }

        /// <summary>
        /// Find-or-insert for the row linking a query to a custom group, matched on the group key
        /// and the query key stored in Member_Idn.
        /// </summary>
        public int AddCustomGroupQuery(int iCustomGroupIdn, int iQueryIdn)
        {
            int iRet = -1;
            string sTemp = "SELECT CustomGroupQuery_Idn FROM CustomGroupQuery WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                " AND Member_Idn = " + iQueryIdn;
            try
            {
                iRet = Convert.ToInt32(Get_SingleValue(sTemp));
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO CustomGroupQuery(CustomGroupQuery_Idn, CustomGroup_Idn, Member_Idn) " +
                    "VALUES (0, " + iCustomGroupIdn + ", " + iQueryIdn + ")";
                else
                sTemp = "INSERT INTO CustomGroupQuery(CustomGroup_Idn, Member_Idn) " +
                    "VALUES (" + iCustomGroupIdn + ", " + iQueryIdn + ")";
                if (Execute_Statement(sTemp))
                {
                    sTemp = "SELECT CustomGroupQuery_Idn FROM CustomGroupQuery WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                     " AND Member_Idn = " + iQueryIdn;
                    iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                }
            }
            return iRet;
        }

        /// <summary>
        /// Find-or-insert for a report matched by Name alone, across all users, returning its key.
        /// With bOverwrite set, an existing report gets the query, type, dialog reference, blob and
        /// template type passed in; without it, the stored values are kept.
        /// </summary>
        public int AddLDReport(bool bOverwrite, int iQuery, string sName, int iType, string sDialogRef, Byte[] bBlob, int iTemplateType)
		{
			int iRet = -1;
			string sTemp = "SELECT Report_Idn FROM Report WHERE Name = ?";
			try
			{
				iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
				if (bOverwrite)
				{
					// An iQuery of -1 writes NULL into Query_Idn, so the report is saved with no
					// query.
					sTemp = "UPDATE Report SET Query_Idn = ";
					if (iQuery == -1)
						sTemp += "NULL";
					else
						sTemp += iQuery;
					sTemp += ", Type = " + iType + 
						",  DialogRef = ?, RPTBlob = ?, ReportTemplateType = " + iTemplateType + 
						" WHERE Name = ?";
					// Names and values are listed in the same order as the ? marks in the
					// statement: DialogRef, RPTBlob, then Name in the WHERE clause. The blob goes
					// in as a byte array inside the object array.
					Execute_Param(sTemp, new string[]{"DialogRef", "RptBlob", "Name"}, 
						new object[]{sDialogRef, bBlob, sName});
				}
			}
			catch
			{
                if (IsOracle)
                {
                    sTemp = "INSERT INTO Report(Report_Idn, Query_Idn, Type, DialogRef, RPTBlob, Name, ReportTemplateType) " +
                        "VALUES (0, ";
                    if (iQuery == -1)
                        sTemp += "NULL";
                    else
                        sTemp += iQuery;
                    sTemp += ", " + iType + ", ?, ?, ?, " + iTemplateType + ")";
                }
                else
                {
                    sTemp = "INSERT INTO Report(Query_Idn, Type, DialogRef, RPTBlob, Name, ReportTemplateType) " +
                   "VALUES (";
                    if (iQuery == -1)
                        sTemp += "NULL";
                    else
                        sTemp += iQuery;
                    sTemp += ", " + iType + ", ?, ?, ?, " + iTemplateType + ")";
                }
				// The insert reuses that order because the VALUES list places the three ? marks
				// for DialogRef, RPTBlob and Name in that sequence.
				if (Execute_Param(sTemp, new string[]{"DialogRef", "RptBlob", "Name"}, 
					new object[]{sDialogRef, bBlob, sName}))
				{
					sTemp = "SELECT Report_Idn FROM Report WHERE Name = ?";
					iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
				}
			}
			return iRet;
		}

		/// <summary>
		/// Report variant scoped to one console user: the match is on Name and ConsoleUser_Idn, so
		/// two users can each hold a report with the same name. It saves title, description, layout
		/// bytes, chart settings and the canned flag rather than a dialog reference and blob.
		/// </summary>
		public int AddLDReport(bool bOverwrite, int iUser, string sName, string sTitle, string sDescription, int iQuery
			, int iCanned, byte[] bLayout, int iType, string sChartType, string sChartField)
		{
			int iRet = -1;
			string sTemp = "SELECT Report_Idn FROM Report WHERE Name = ? AND ConsoleUser_Idn = " + iUser;
			try
			{
				iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
				if (bOverwrite)
				{
					sTemp = "UPDATE Report SET Query_Idn = ";
					if (iQuery == -1)
						sTemp += "NULL";
					else
						sTemp += iQuery;
					sTemp += ",  Title = ?, Description = ?, IsCanned = " + iCanned + 
                        ", Layout = ?, Type = " + iType + ", ChartType = ?, ChartField = ? WHERE Name = ? AND ConsoleUser_Idn = " + iUser;
					// The value array follows the ? order of the UPDATE: Title, Description,
					// Layout, ChartType, ChartField, and finally Name in the WHERE clause.
					Execute_Param(sTemp, new string[]{"Title", "Description", "Layout", "ChartType", "ChartField", "Name"},
						new object[]{sTitle, sDescription, bLayout, sChartType, sChartField, sName});
				}
			}
			catch
			{
                if (IsOracle)
                {
                    sTemp = "INSERT INTO Report(Report_Idn, ConsoleUser_Idn, Name, Title, Description, Query_Idn, IsCanned, Layout, Type, ChartType, ChartField) " +
                        "VALUES (0, " + iUser + ", ?, ?, ?, ";
                    if (iQuery == -1)
                        sTemp += "NULL";
                    else
                        sTemp += iQuery;
                    sTemp += ", " + iCanned + ", ?, " + iType + ", ?, ?)";
                }
                else
                {
                    sTemp = "INSERT INTO Report(ConsoleUser_Idn, Name, Title, Description, Query_Idn, IsCanned, Layout, Type, ChartType, ChartField) " +
                   "VALUES (" + iUser + ", ?, ?, ?, ";
                    if (iQuery == -1)
                        sTemp += "NULL";
                    else
                        sTemp += iQuery;
                    sTemp += ", " + iCanned + ", ?, " + iType + ", ?, ?)";
                }
				// Name comes first here because the INSERT lists Name before Title and
				// Description. Layout, ChartType and ChartField follow in VALUES order, with the
				// query key, canned flag and type inlined between them.
				if (Execute_Param(sTemp, new string[]{"Name", "Title", "Description", "Layout", "ChartType", "ChartField"}, 
					new object[]{sName, sTitle, sDescription, bLayout, sChartType, sChartField}))
				{
					// Read back by name and user, matching the lookup at the start of the method.
					sTemp = "SELECT Report_Idn FROM Report WHERE Name = ? AND ConsoleUser_Idn = " + iUser;
					iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
				}
			}
			return iRet;
		}

        /// <summary>
        /// Same as the seven-argument overload but without ReportTemplateType, which is neither
        /// matched, written on overwrite nor included in the insert.
        /// </summary>
        public int AddLDReport(bool bOverwrite, int iQuery, string sName, int iType, string sDialogRef, Byte[] bBlob)
        {
            int iRet = -1;
            string sTemp = "SELECT Report_Idn FROM Report WHERE Name = ?";
            try
            {
                iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
                if (bOverwrite)
                {
                    // As above, an iQuery of -1 becomes NULL; here it is written with surrounding
                    // spaces, which SQL ignores.
                    sTemp = "UPDATE Report SET Query_Idn = ";
                    if (iQuery == -1)
                        sTemp += " NULL ";
                    else
                        sTemp += iQuery;
                    sTemp += ", Type = " + iType + ",  DialogRef = ?, RPTBlob = ? WHERE Name = ?";
                    Execute_Param(sTemp, new string[] {"DialogRef", "RptBlob", "Name"}, new object[]{sDialogRef, bBlob, sName});
                }
            }
            catch
            {
                if (IsOracle)
                {
                    sTemp = "INSERT INTO Report(Report_Idn, Query_Idn, Type, DialogRef, RPTBlob, Name) " +
                        "VALUES (0, ";
                    if (iQuery == -1)
                        sTemp += " NULL ";
                    else
                        sTemp += iQuery;
                    sTemp += ", " + iType + ", ?, ?, ?)";
                }
                else
                {
                    sTemp = "INSERT INTO Report(Query_Idn, Type, DialogRef, RPTBlob, Name) " +
                    "VALUES (";
                    if (iQuery == -1)
                        sTemp += " NULL ";
                    else
                        sTemp += iQuery;
                    sTemp += ", " + iType + ", ?, ?, ?)";
                }
                if (Execute_Param(sTemp, new string[] { "DialogRef", "RptBlob", "Name"}, 
                    new object[] { sDialogRef, bBlob, sName }))
                {
                    sTemp = "SELECT Report_Idn FROM Report WHERE Name = ?";
                    iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
                }
            }
            return iRet;
        }


		/// <summary>
		/// Passes the group key, the report key and the label Report to AddCustomGroupValue and
		/// returns its result; the five methods below differ only in the label they pass.
		/// </summary>
		public int AddCustomGroupReport(int iCustomGroupIdn, int iReportIdn)
		{
			return AddCustomGroupValue(iCustomGroupIdn, iReportIdn, "Report");
		}

		public int AddCustomGroupScript(int iCustomGroupIdn, int iScriptIdn)
		{
			return AddCustomGroupValue(iCustomGroupIdn, iScriptIdn, "Script");
		}

		public int AddCustomGroupConsoleUser(int iCustomGroupIdn, int iUserIdn)
		{
			return AddCustomGroupValue(iCustomGroupIdn, iUserIdn, "ConsoleUser");
		}

		public int AddCustomGroupColumnSet(int iCustomGroupIdn, int iQueryIdn)
		{
			return AddCustomGroupValue(iCustomGroupIdn, iQueryIdn, "ColumnSet");
        }

		public int AddCustomGroupProduct(int iCustomGroupIdn, int iProductIdn)
		{
			return AddCustomGroupValue(iCustomGroupIdn, iProductIdn, "Product");
		}

		public int AddCustomGroupPermission(int iCustomGroupIdn, int iPermissionIdn)
		{
			return AddCustomGroupValue(iCustomGroupIdn, iPermissionIdn, "Permission");
		}

        /// <summary>
        /// Links a product to a custom group through SLM_ProductGroupingREF in find-or-insert
        /// style, but only when Version is below 17. On later versions it returns -1 and issues no
        /// SQL.
        /// </summary>
        public int AddCustomGroupSLMProduct(int iCustomGroupIdn, int iProductIdn)
        {
            int iRet = -1;
            if ((int)Version < 17)
            {
                string sTemp = "SELECT SLM_ProductGroupingREF_IDN FROM SLM_ProductGroupingREF WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                        " AND Product_Idn = " + iProductIdn;
                try
                {
                    iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                }
                catch
                {
                    if (IsOracle)
                        sTemp = "INSERT INTO SLM_ProductGroupingREF (SLM_ProductGroupingREF_IDN, CustomGroup_Idn, Product_Idn) " +
                            "VALUES (0, " + iCustomGroupIdn + ", " + iProductIdn + ")";
                    else
                    sTemp = "INSERT INTO SLM_ProductGroupingREF (CustomGroup_Idn, Product_Idn) " +
                        "VALUES (" + iCustomGroupIdn + ", " + iProductIdn + ")";
                   
                    // Execute_Statement is enough here because both values are integers written
                    // into the text, so nothing needs binding.
                    if (Execute_Statement(sTemp))
                    {
                        sTemp = "SELECT SLM_ProductGroupingREF_IDN FROM SLM_ProductGroupingREF WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                            " AND Product_Idn = " + iProductIdn;
                        iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                    }
                }
            }

            return iRet;
        }

        /// <summary>
        /// Find-or-insert for the row linking a software licence to a custom group; unlike the
        /// product link above, it runs on every Version.
        /// </summary>
        public int AddCustomGroupSLMLicense(int iCustomGroupIdn, int iLicenseIdn)
        {
            int iRet = -1;
            string sTemp = "SELECT SLM_LicenseGroupingREF_IDN FROM SLM_LicenseGroupingREF WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                    " AND SoftwareLicense_Idn = " + iLicenseIdn;
            try
            {
                iRet = Convert.ToInt32(Get_SingleValue(sTemp));
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO SLM_LicenseGroupingREF (SLM_LicenseGroupingREF_IDN, CustomGroup_Idn, SoftwareLicense_Idn) " +
                        "VALUES (0, " + iCustomGroupIdn + ", " + iLicenseIdn + ")";
                else
                   sTemp = "INSERT INTO SLM_LicenseGroupingREF (CustomGroup_Idn, SoftwareLicense_Idn) " +
                        "VALUES (" + iCustomGroupIdn + ", " + iLicenseIdn + ")";
                if (Execute_Statement(sTemp))
                {
                    sTemp = "SELECT SLM_LicenseGroupingREF_IDN FROM SLM_LicenseGroupingREF WHERE CustomGroup_Idn = " + iCustomGroupIdn +
                        " AND SoftwareLicense_Idn = " + iLicenseIdn;
                    iRet = Convert.ToInt32(Get_SingleValue(sTemp));
                }
            }

            return iRet;
        }

        /// <summary>
        /// Find-or-insert for a manufacturer by name. Returns its key, or NOT_EXIST when it can be
        /// neither found nor added.
        /// </summary>
        public int AddSLMManufacturer(string sName)
        {
            int iRet = NOT_EXIST;
            string sTemp = "SELECT SLM_Manufacturer_Idn FROM SLM_Manufacturer WHERE Name = ?";
            try
            {
                iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
            }
            catch
            {
                if (IsOracle)
                    sTemp = "INSERT INTO SLM_Manufacturer (SLM_Manufacturer_Idn, Name) VALUES (0, ?)";
                else
                    sTemp = "INSERT INTO SLM_Manufacturer (Name) VALUES (?)";
                if (Execute_Param(sTemp, "Name", sName))
                {
                    sTemp = "SELECT SLM_Manufacturer_Idn FROM SLM_Manufacturer WHERE Name = ?";
                    // The read-back is wrapped in its own try, so an exception here leaves
                    // NOT_EXIST as the result instead of reaching the caller. This differs from
                    // the re-reads in the find-or-insert methods above.
                    try
                    {
                        iRet = Convert.ToInt32(Get_Single_Value_Param(sTemp, "Name", sName));
                    }
                    catch
                    { }
                }
            }
            return iRet;
        }
        #endregion
        #endregion
    }
}
