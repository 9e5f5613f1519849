/*
 * Get-or-create helpers on the single-database access class, covering software licenses, custom
 * group members, package file hashes, packages and package detection rules. Nearly every method
 * first looks up the row by its natural key, treats any exception from that lookup as "no row",
 * inserts the row, and then reads the new key back with the same lookup. The shared IsOracle flag
 * chooses between an INSERT that lists the key column with the value 0 and one that leaves the key
 * column out. The shared Version value gates which columns are written. The wider AddPackage
 * overloads write more columns, and the widest one calls the twenty-parameter overload and then
 * updates further columns on the returned row.
 */
using System;
using Microsoft.Win32;


namespace DorteRen.Database
{
	/// <summary>
	//Single Database is a library which extends SolneNix.QuabeRex.QuabeRex library, to perform QuabeRex operations for a single DB
	/// </summary>
	public partial class SingleDatabase : SolneNix.QuabeRex.QuabeRex
	{
		/// <summary>
		/// Adds SLM License to SLM_SoftwareLickcense
		/// </summary>
		/// <param name="sName">Software License Name</param>
		/// <param name="iPrimaryProduct">Primary Product</param>
		/// <param name="sAssocName">Name of Product which is related to SLM_SoftwareLicense, via PriProdAssociation</param>
		/// <returns>Index of the new License in the SLM_SoftwareLicense table and NOT_EXIST on fail</returns>
		public int AddSLMLicense(string sName, int iPrimaryProduct, string sAssocName)
		{
			// Stays NOT_EXIST when the lookup, the insert and the read-back all fail to produce a
			// key.
			int iRet = NOT_EXIST;
			// The existing-row test keys on name plus primary product, so one name under two
			// products makes two rows. The name is bound to the ? marker, while the product number
			// is written into the SQL text.
			string sSQL = "SELECT SLM_SoftwareLicense_Idn FROM SLM_SoftwareLicense WHERE Name = ? AND PriProdAssociation = " + iPrimaryProduct.ToString();

			try
			{
				// Any exception from the lookup or from Convert.ToInt32 moves control to the catch
				// block, which treats it as "license not present" and inserts one.
				iRet = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "Name", sName));
			}
			catch
			{
				// Version picks the column set. Below 17 only the name and product association
				// columns are written; from 17 up, three more columns get fixed values.
				if((int)Version < 17)
				{
					// The Oracle form names SLM_SoftwareLicense_Idn and supplies 0 for it; the
					// other form leaves the key column out.
					if(IsOracle)
					    sSQL = "INSERT INTO SLM_SoftwareLicense (SLM_SoftwareLicense_Idn, Name, PriProdAssociation, PriProdAssoName) VALUES (0, ?, " + iPrimaryProduct.ToString() + ", ?)";
					else
					    sSQL = "INSERT INTO SLM_SoftwareLicense (Name, PriProdAssociation, PriProdAssoName) VALUES (?, " + iPrimaryProduct.ToString() + ", ?)";

					// The name array lists Name before PriProdAssoName because that is the order
					// of the two ? markers in both INSERT forms.
					if(Execute_Param(sSQL, new string[]{"Name", "PriProdAssoName"}, new string[]{sName, sAssocName}))
					{
						sSQL = "SELECT SLM_SoftwareLicense_Idn FROM SLM_SoftwareLicense WHERE Name = ? AND PriProdAssociation = " + iPrimaryProduct.ToString();
						// A failed read-back is swallowed here, so the caller gets NOT_EXIST even
						// though the insert itself succeeded.
						try
						{
							iRet = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "Name", sName));
						}
						catch{}
					}
				}
				else
				{
					// Writes LiceConsumpMode 1, SoftwareLicenseType 1 and ComputerGroup_Idn -1 as
					// literals next to the same product and name values as the older branch.
					if(IsOracle)
					    sSQL =  "INSERT INTO SLM_SoftwareLicense(SLM_SoftwareLicense_Idn, LiceConsumpMode, SoftwareLicenseType, ComputerGroup_Idn, PriProdAssociation, Name, PriProdAssoName)"
							+ "VALUES (0, 1, 1, -1, " + iPrimaryProduct.ToString() + ", ?, ?)";
					else
					    sSQL =  "INSERT INTO SLM_SoftwareLicense(LiceConsumpMode, SoftwareLicenseType, ComputerGroup_Idn, PriProdAssociation, Name, PriProdAssoName)"
							+ "VALUES (1, 1, -1, " + iPrimaryProduct.ToString() + ", ?, ?)";

					// The ? markers come last in the VALUES list here, Name then PriProdAssoName,
					// which matches the order of the arrays.
					if(Execute_Param(sSQL, new string[]{"Name", "PriProdAssoName"}, new string[]{sName, sAssocName}))
					{
						sSQL = "SELECT SLM_SoftwareLicense_Idn FROM SLM_SoftwareLicense WHERE Name = ? AND PriProdAssociation = " + iPrimaryProduct.ToString();
						try
						{
							iRet = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "Name", sName));
						}
						catch{}
					}
				}
			}
	
			return iRet;
		}

		/// <summary>
		/// Adds Zone to the Customgroup, in CustomGroupZone
		/// </summary>
		/// <param name="iCustomGroupIdn">Index of customgroup to put this zone in</param>
		/// <param name="iScopeIdn">Index of scope to put in this group</param>
		/// <returns>Index of the entry, NOT_EXIST on fail</returns>
		public int AddCustomGroupZone(int iCustomGroupIdn, int iScopeIdn)
		{
		    // Schema versions below 12 get NOT_EXIST without touching the database. Otherwise the
		    // member column is Scope_Idn instead of the default Member_Idn, so
		    // AddCustomGroupZone(5, 7) looks up CustomGroupZone_Idn in CustomGroupZone WHERE
		    // CustomGroup_Idn = 5 AND Scope_Idn = 7.
		    if((int)Version < 12)
				return NOT_EXIST;
			else
				return AddCustomGroupValue(iCustomGroupIdn, iScopeIdn, "Zone", "Scope_Idn");
		}

		/// <summary>
		/// Adds Vulnerability to the Customgroup, in CustomGroupVuln
		/// </summary>
		/// <param name="iCustomGroupIdn">Index of customgroup to put this vuln in</param>
		/// <param name="sVulID">Vulnerability ID</param>
		/// <returns>Index of the entry, NOT_EXIST on fail</returns>
		public int AddCustomGroupVuln(int iCustomGroupIdn, string sVulID)
		{
			// The vulnerability is resolved from its Vul_ID text to its numeric index first,
			// because the custom group table stores the index.
			string sSQL = "SELECT Vulnerability_Idn FROM Vulnerability WHERE Vul_ID = ?";

			// The try covers both the resolve and the add, so an unknown Vul_ID, or an exception
			// from the add's read-back, ends in NOT_EXIST.
			try
			{
				int iVuln = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "Vul_ID", sVulID));
				return AddCustomGroupValue(iCustomGroupIdn, iVuln, "Vuln");
			}
			catch{}		

			return NOT_EXIST;
		}

		/// <summary>
		/// Adds Query to the Customgroup, in CustomGroupDynamic
		/// </summary>
		/// <param name="iCustomGroupIdn">Index of customgroup to put this Query in</param>
		/// <param name="iQueryIdn">Index of Query to bind to this CustomGroup</param>
		/// <returns>Index of the entry</returns>
		public int AddCustomGroupDynamic(int iCustomGroupIdn, int iQueryIdn)
		{
			// Writes to CustomGroupDynamic with Member_Idn and no version gate. A failed insert
			// yields -1 from AddCustomGroupValue rather than NOT_EXIST.
			return AddCustomGroupValue(iCustomGroupIdn, iQueryIdn, "Dynamic");
		}

		
		/// <summary>
		/// Adds Package to the Customgroup, in CustomGroupPackage
		/// </summary>
		/// <param name="iCustomGroupIdn">Index of customgroup to put this Package in</param>
		/// <param name="iPackageIdn">PackageIdn to dd</param>
		/// <returns>Index of the entry</returns>
		public int AddCustomGroupPackage(int iCustomGroupIdn, int iPackageIdn)
		{
			// Writes to CustomGroupPackage with Member_Idn, with the same -1 result when the
			// insert fails.
			return AddCustomGroupValue(iCustomGroupIdn, iPackageIdn, "Package");
		}

		/// <summary>
		/// Adds object to the Customgroup
		/// </summary>
		private int AddCustomGroupValue(int iCustomGroupIdn, int iMemberIdn, string sObject)
		{
			// Supplies Member_Idn as the member column for every caller except the zone case.
			return AddCustomGroupValue(iCustomGroupIdn, iMemberIdn, sObject, "Member_Idn");
		}


        /// <summary>
        /// Adds object to the Customgroup
        /// </summary>
        private int AddCustomGroupValue(int iCustomGroupIdn, int iMemberIdn, string sObject, string sMemberCol)
		{
			// In this pair of methods, -1 is the value returned when the insert fails.
			int ret = -1;

			// The table and key column names are built from sObject. For example, "Vuln" gives
			// SELECT CustomGroupVuln_Idn FROM CustomGroupVuln WHERE CustomGroup_Idn = ..., so
			// sObject must match an existing table suffix.
			string sSQL = "SELECT CustomGroup" + sObject + "_Idn FROM CustomGroup" + sObject + " WHERE CustomGroup_Idn"
				+ " = " + iCustomGroupIdn.ToString();
            
                // Both keys are integers written straight into the text. That is why the
                // unparameterized Get_SingleValue is used, not the parameter form.
                sSQL += " AND " + sMemberCol + " = " + iMemberIdn.ToString();

			try
			{
				// An exception here, whether from no value or a failed conversion, is taken as
				// "membership missing" and leads to the insert.
				ret = System.Convert.ToInt32(Get_SingleValue(sSQL));	
			}
			catch
			{
				// The Oracle form supplies 0 for CustomGroup<sObject>_Idn; the other form lists
				// only the group and member columns.
				if(IsOracle)
				    sSQL = "INSERT INTO CustomGroup" + sObject
					    + "(CustomGroup" + sObject + "_Idn, CustomGroup_Idn, " + sMemberCol + ") VALUES (0, "
					    + iCustomGroupIdn.ToString() + ", " + iMemberIdn.ToString() + ")";
				else
				    sSQL = "INSERT INTO CustomGroup" + sObject
					    + "(CustomGroup_Idn, " + sMemberCol + ") VALUES ("
					    + iCustomGroupIdn.ToString() + ", " + iMemberIdn.ToString() + ")";

				// The key is read back only after the insert succeeds. This read-back is outside
				// any try, so an exception from it reaches the caller; AddCustomGroupVuln catches
				// it, and the other callers do not.
				if(Execute_Statement(sSQL))
				{
					sSQL = "SELECT CustomGroup" + sObject + "_Idn FROM CustomGroup" + sObject + " WHERE CustomGroup_Idn"
						+ " = " + iCustomGroupIdn.ToString() + " AND " + sMemberCol + " = " + iMemberIdn.ToString();
		
					ret = System.Convert.ToInt32(Get_SingleValue(sSQL));	
				}
			}	

			return ret;
		}   
		/// <summary>
		/// Finds or creates the PACKAGE_FILES_HASH row for a full path and returns its index, or -1
		/// when neither the lookup nor the insert gives one. With overWrite set, an existing row
		/// gets the new HASH; FILE_SIZE is never written by this overload.
		/// </summary>
		public int AddPackageFilesHash(string sFullPath, string sHash, bool overWrite)
		{
			int iRef = -1;
			string sSQL = "SELECT PACKAGE_FILES_HASH_IDN FROM PACKAGE_FILES_HASH WHERE FULL_PATH = ?";

			try
			{
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "FULL_PATH", sFullPath));
				if(overWrite)
				{
					sSQL =  "UPDATE PACKAGE_FILES_HASH SET HASH = ? WHERE PACKAGE_FILES_HASH_IDN = ?";
					// The index is bound as a string parameter. The UPDATE's result is ignored,
					// and the existing index is returned whether or not the update took effect.
					Execute_Param(sSQL, new string[]{"HASH", "PACKAGE_FILES_HASH_IDN"}, new string[]{sHash, iRef.ToString()});
				}
			}
			catch
			{
				// Reached only when the lookup throws. The Oracle form supplies 0 for the key
				// column.
				if(IsOracle)
				    sSQL = "INSERT INTO PACKAGE_FILES_HASH(PACKAGE_FILES_HASH_IDN, FULL_PATH, HASH) VALUES (0, ?, ?)";
				else
				    sSQL = "INSERT INTO PACKAGE_FILES_HASH(FULL_PATH, HASH) VALUES ( ?, ?)";

				if(Execute_Param(sSQL, new string[]{"FULL_PATH", "HASH"}, new string[]{sFullPath, sHash}))
				{
					sSQL = "SELECT PACKAGE_FILES_HASH_IDN FROM PACKAGE_FILES_HASH WHERE FULL_PATH = ?";
					// This read-back is not guarded, so an exception from it reaches the caller
					// instead of leaving -1.
					iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "FULL_PATH", sFullPath));
				}
			}
	
			return iRef;
		}

		/// <summary>
		/// Variant that also stores FILE_SIZE, but only on insert. A path already present is
		/// returned as is, so a new hash or size for a known path is not recorded. The values go in
		/// an object array so the long size is passed alongside the two strings.
		/// </summary>
		public int AddPackageFilesHash(string sFullPath, string sHash, long iSize)
		{
			int iRef = -1;
			string sSQL = "SELECT PACKAGE_FILES_HASH_IDN FROM PACKAGE_FILES_HASH WHERE FULL_PATH = ?";

			try
			{
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "FULL_PATH", sFullPath));
			}
			catch
			{
				if(IsOracle)
				    sSQL = "INSERT INTO PACKAGE_FILES_HASH(PACKAGE_FILES_HASH_IDN, FULL_PATH, HASH, FILE_SIZE) VALUES (0, ?, ?, ?)";
				else
				    sSQL = "INSERT INTO PACKAGE_FILES_HASH(FULL_PATH, HASH, FILE_SIZE) VALUES ( ?, ?, ?)";
	
				if(Execute_Param(sSQL, new string[]{"FULL_PATH", "HASH", "FILE_SIZE"}, new object[]{sFullPath, sHash, iSize}))
				{
					sSQL = "SELECT PACKAGE_FILES_HASH_IDN FROM PACKAGE_FILES_HASH WHERE FULL_PATH = ?";
					iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "FULL_PATH", sFullPath));
				}
			}
	
			return iRef;
		}

		/// <summary>
		/// Same as the three-argument form with overWrite false, so an existing row's hash is left
		/// unchanged.
		/// </summary>
		public int AddPackageFilesHash(string sFullPath, string sHash)
		{
			return AddPackageFilesHash(sFullPath, sHash, false);
		}

		/// <summary>
		/// Finds or creates a PACKAGE row keyed on NAME alone, with no console user and no version
		/// gate. Returns PACKAGE_IDN, or -1.
		/// </summary>
		public int AddPackage(bool bOverwrite, int iType, string sName, string sDescription, int iHashIdn, int iInstall, string sCmdLine, int iHealOptions, int iBackground, int iQueryIdn, string sGUID, string sLegacy)
		{
			int iRef = -1;
			string sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ?";

			try
			{
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				
				// With bOverwrite set, every column but NAME is replaced on the existing row;
				// without it the row is left as found and its index returned.
				if(bOverwrite)
				{
					sSQL =  "UPDATE PACKAGE SET "
							+ "TYPE = " + iType.ToString()
							+ ", DESCRIPTION = ?"
							+ ", PACKAGE_FILES_HASH_IDN = " + iHashIdn.ToString()
							+ ", INSTALL = " + iInstall.ToString()
							+ ", COMMAND_LINE = ?"
							+ ", HEAL_OPTIONS = " + iHealOptions.ToString()
							+ ", BACKGROUND = " + iBackground.ToString()
							+ ", PRE_REQ_QUERY_IDN = ";

					// -1 means "no prerequisite query" and is written as NULL. For example, 42
					// gives PRE_REQ_QUERY_IDN = 42, and -1 gives PRE_REQ_QUERY_IDN = NULL.
					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
									
					sSQL += ", PACKAGE_GUID = ?, LegacyApmGuid = ? WHERE NAME = ?";
	
					// Name is last in the arrays because WHERE NAME = ? closes the statement,
					// after the DESCRIPTION, COMMAND_LINE, PACKAGE_GUID and LegacyApmGuid markers.
					// The UPDATE's result is ignored.
					Execute_Param(sSQL, new string[]{"DESCRIPTION", "COMMAND_LINE", "PACKAGE_GUID", "LegacyApmGuid", "Name"}, new string[]{sDescription, sCmdLine, sGUID, sLegacy, sName});
				}
			}
			catch
			{
				// Both INSERT forms write the same values; the Oracle one adds PACKAGE_IDN with 0
				// first.
				if(IsOracle)
				{
				    sSQL = "INSERT INTO PACKAGE(PACKAGE_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, PACKAGE_GUID, LegacyApmGuid) VALUES (0, " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
					
					sSQL += ", ?, ?)";
				}
				else
				{
				    sSQL = "INSERT INTO PACKAGE(TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, PACKAGE_GUID, LegacyApmGuid) VALUES (" + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
					
					sSQL += ", ?, ?)";
				}
				// NAME is first in the arrays here because its ? comes before DESCRIPTION's in the
				// VALUES list, which is the reverse of the UPDATE order.
				if(Execute_Param(sSQL, new string[]{"NAME", "DESCRIPTION", "COMMAND_LINE", "PACKAGE_GUID", "LegacyApmGuid"}, new string[]{sName, sDescription, sCmdLine, sGUID, sLegacy}))
				{
					sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ?";
					iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				}
			}
	
			return iRef;
		}
		
		/// <summary>
		/// Same as the twelve-parameter form, but CONSOLEUSER_IDN is part of the key, so one name
		/// under two users gives two rows. Versions below 8 get -1 without a query.
		/// </summary>
		public int AddPackage(bool bOverwrite, int iUser, int iType, string sName, string sDescription, int iHashIdn, int iInstall, string sCmdLine, int iHealOptions, int iBackground, int iQueryIdn, string sGUID, string sLegacy)
		{
			if((int)Version < 8)
				return -1;

			int iRef = -1;
			string sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();

			try
			{
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				
				if(bOverwrite)
				{
					sSQL =  "UPDATE PACKAGE SET "
							+ "TYPE = " + iType.ToString()
							+ ", DESCRIPTION = ?"
							+ ", PACKAGE_FILES_HASH_IDN = " + iHashIdn.ToString()
							+ ", INSTALL = " + iInstall.ToString()
							+ ", COMMAND_LINE = ?"
							+ ", HEAL_OPTIONS = " + iHealOptions.ToString()
							+ ", BACKGROUND = " + iBackground.ToString()
							+ ", PRE_REQ_QUERY_IDN = ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
									
					// The UPDATE is limited to the row owned by iUser, matching the lookup's key.
					sSQL += ", PACKAGE_GUID = ?, LegacyApmGuid = ? WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
	
					Execute_Param(sSQL, new string[]{"DESCRIPTION", "COMMAND_LINE", "PACKAGE_GUID", "LegacyApmGuid", "Name"}, new string[]{sDescription, sCmdLine, sGUID, sLegacy, sName});
				}
			}
			catch
			{
				// CONSOLEUSER_IDN is the first column after the optional Oracle key, and iUser is
				// written as a literal.
				if(IsOracle)
				{
				    sSQL = "INSERT INTO PACKAGE(PACKAGE_IDN, CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, PACKAGE_GUID, LegacyApmGuid" 
						    + ") VALUES (0, " + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
					
					sSQL += ", ?, ?)";
				}
				else
				{
				    sSQL = "INSERT INTO PACKAGE(CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, PACKAGE_GUID, LegacyApmGuid"
						    + ") VALUES (" + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
					
					sSQL += ", ?, ?)";
				}
				if(Execute_Param(sSQL, new string[]{"NAME", "DESCRIPTION", "COMMAND_LINE", "PACKAGE_GUID", "LegacyApmGuid"}, new string[]{sName, sDescription, sCmdLine, sGUID, sLegacy}))
				{
					sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
					iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				}
			}
	
			return iRef;
		}

		/// <summary>
		/// Adds LegacyApmName and LegacyApmCmdLine to the columns of the per-user form. Versions
		/// below 9 get -1.
		/// </summary>
		public int AddPackage(bool bOverwrite, int iUser, int iType, string sName, string sDescription, int iHashIdn, int iInstall, string sCmdLine, int iHealOptions, int iBackground, int iQueryIdn, string sGUID, string sLegacy, string sLegacyName, string sLegacyCmdLine)
		{
			if((int)Version < 9)
				return -1;

			int iRef = -1;
			string sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();

			try
			{
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				
				if(bOverwrite)
				{
					sSQL =  "UPDATE PACKAGE SET "
							+ "TYPE = " + iType.ToString()
							+ ", DESCRIPTION = ?"
							+ ", PACKAGE_FILES_HASH_IDN = " + iHashIdn.ToString()
							+ ", INSTALL = " + iInstall.ToString()
							+ ", COMMAND_LINE = ?"
							+ ", HEAL_OPTIONS = " + iHealOptions.ToString()
							+ ", BACKGROUND = " + iBackground.ToString()
							+ ", PRE_REQ_QUERY_IDN = ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
									
					sSQL += ", PACKAGE_GUID = ?, LegacyApmGuid = ? , LegacyApmName = ?, LegacyApmCmdLine = ?"
						+ " WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
	
					// Seven bound values in ? order: the four shared ones, then LegacyApmName and
					// LegacyApmCmdLine, then Name for the WHERE clause.
					Execute_Param(sSQL, new string[]{"DESCRIPTION", "COMMAND_LINE", "PACKAGE_GUID", "LegacyApmGuid", "LegacyApmName", "LegacyApmCmdLine", "Name"}, new string[]{sDescription, sCmdLine, sGUID, sLegacy, sLegacyName, sLegacyCmdLine, sName});
				}
			}
			catch
			{
				if(IsOracle)
				{
				    sSQL = "INSERT INTO PACKAGE(PACKAGE_IDN, CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, "
						    + "PACKAGE_GUID, LegacyApmGuid, LegacyApmName, LegacyApmCmdLine"
						    +") VALUES (0, " + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
					
					// The four trailing markers take PACKAGE_GUID, LegacyApmGuid, LegacyApmName
					// and LegacyApmCmdLine, after the query literal.
					sSQL += ", ?, ?, ?, ?)";
				}
				else
				{
				    sSQL = "INSERT INTO PACKAGE(CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, " 
						    + "PACKAGE_GUID, LegacyApmGuid, LegacyApmName, LegacyApmCmdLine"
						    + ") VALUES (" + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					if(iQueryIdn == -1)
						sSQL += "NULL";
					else
						sSQL += iQueryIdn.ToString();
					
					sSQL += ", ?, ?, ?, ?)";
				}
				// NAME leads the arrays, then the values in column order, matching the seven ?
				// markers.
				if(Execute_Param(sSQL, new string[]{"NAME", "DESCRIPTION", "COMMAND_LINE", "PACKAGE_GUID", "LegacyApmGuid", "LegacyApmName", "LegacyApmCmdLine"}, new string[]{sName, sDescription, sCmdLine, sGUID, sLegacy, sLegacyName, sLegacyCmdLine}))
				{
					sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
					iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				}
			}
	
			return iRef;
		}


		/// <summary>
		/// Adds the desktop shortcut columns. Versions below 13 get NOT_EXIST, and NOT_EXIST is
		/// also the failure value here, not -1.
		/// </summary>
		public int AddPackage(bool bOverwrite, int iUser, int iType, string sName, string sDescription, int iHashIdn, int iInstall, string sCmdLine, int iHealOptions, int iBackground, int iQueryIdn, string sGUID, string sLegacy, string sLegacyName, string sLegacyCmdLine, int iDesktop, string sShortcutName, string sShortcutPath)
		{
			if((int)Version < 13)
				return NOT_EXIST;

			int iRef = NOT_EXIST;
			// The query and desktop literals are built once and shared by the UPDATE and both
			// INSERT forms. An argument equal to NOT_EXIST is written as NULL, and any other value
			// as its number.
			string sQuery = "NULL";
			string sDesktop = "NULL";
			if(iQueryIdn != NOT_EXIST)
				sQuery = iQueryIdn.ToString();
			if(iDesktop != NOT_EXIST)
				sDesktop = iDesktop.ToString();

			string sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();

			try
			{
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				
				if(bOverwrite)
				{
					sSQL =  "UPDATE PACKAGE SET "
						 + "TYPE = " + iType.ToString()
						 + ", DESCRIPTION = ?"
						 + ", PACKAGE_FILES_HASH_IDN = " + iHashIdn.ToString()
						 + ", INSTALL = " + iInstall.ToString()
						 + ", COMMAND_LINE = ?"
						 + ", HEAL_OPTIONS = " + iHealOptions.ToString()
						 + ", BACKGROUND = " + iBackground.ToString()
						 + ", PRE_REQ_QUERY_IDN = " + sQuery
						 + ", PACKAGE_GUID = ?"
						 + ", LegacyApmGuid = ? "
						 + ", LegacyApmName = ?"
						 + ", LegacyApmCmdLine = ?"
						 + ", DesktopShortcut = " + sDesktop
						 + ", ShortcutName = ?"
						 + ", ShortcutPath = ?"
						 + " WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
	
					// Nine bound values: seven text columns in SET order, then ShortcutName and
					// ShortcutPath, then Name for the WHERE clause.
					Execute_Param(sSQL, 
						new string[]{
							"DESCRIPTION", 
							"COMMAND_LINE", 
							"PACKAGE_GUID", 
							"LegacyApmGuid", 
							"LegacyApmName", 
							"LegacyApmCmdLine",
							"ShortcutName",
							"ShortcutPath",
							"Name"}, 
						new string[]{
							sDescription, 
							sCmdLine, 
							sGUID, 
							sLegacy, 
							sLegacyName, 
							sLegacyCmdLine,
							sShortcutName,
							sShortcutPath,
							sName});
				}
			}
			catch
			{
				if(IsOracle)
				{
				    sSQL = "INSERT INTO PACKAGE(PACKAGE_IDN, CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, " 
						    + "PRE_REQ_QUERY_IDN, PACKAGE_GUID, LegacyApmGuid, "
						    + "LegacyApmName, LegacyApmCmdLine, "
						    + "DesktopShortcut, ShortcutName, ShortcutPath"
						    + ") VALUES (0, " + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					// After the query literal come four ? markers (PACKAGE_GUID, LegacyApmGuid,
					// LegacyApmName, LegacyApmCmdLine), then the desktop literal, then two ?
					// markers for the shortcut name and path.
					sSQL += sQuery + ", ?, ?, ?, ?, " + sDesktop + ", ?, ?)";
				}
				else
				{
				    sSQL = "INSERT INTO PACKAGE(CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, " 
						    + "PACKAGE_GUID, LegacyApmGuid, "
						    + "LegacyApmName, LegacyApmCmdLine, "
						    + "DesktopShortcut, ShortcutName, ShortcutPath"
						    + ") VALUES (" + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					sSQL += sQuery + ", ?, ?, ?, ?, " + sDesktop + ", ?, ?)";
				}
				// Nine values matching the nine ? markers in VALUES order, NAME first.
				if(Execute_Param(sSQL, 
					new string[]{
						"NAME", 
						"DESCRIPTION", 
						"COMMAND_LINE", 
						"PACKAGE_GUID", 
						"LegacyApmGuid", 
						"LegacyApmName", 
						"LegacyApmCmdLine",
						"ShortcutName",
						"ShortcutPath"}, 
					new string[]{
						sName, 
						sDescription, 
						sCmdLine, 
						sGUID, 
						sLegacy, 
						sLegacyName, 
						sLegacyCmdLine,
						sShortcutName,
						sShortcutPath}))
				{
					sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
					iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				}
			}
	
			return iRef;
		}


		/// <summary>
		/// Widest form. It calls the twenty-parameter overload, then passes the returned key with
		/// "PACKAGE" and the save details to UpdateSyncInfo and writes four more integer columns.
		/// sGUID goes to PACKAGE_GUID through the inner call, and sGuid goes only to
		/// UpdateSyncInfo.
		/// </summary>
		public int AddPackage(bool bOverwrite, int iUser, int iType, string sName, string sDescription, int iHashIdn, int iInstall, string sCmdLine, int iHealOptions, int iBackground, int iQueryIdn, string sGUID, string sLegacy, string sLegacyName, string sLegacyCmdLine, int iDesktop, string sShortcutName, string sShortcutPath, int iRunAs, int iUninstall, string sSavedBy, DateTime dtLastSaved, string sGuid, string sSourceCore, string sNotes, int iRevision, int iSync, int iRetCodeTemplate, int iRunMSI, int iEnableVAS, int iIsLDVap2)
		{
			int iRef = AddPackage(bOverwrite, iUser, iType, sName, sDescription, iHashIdn, iInstall, sCmdLine, iHealOptions, iBackground, iQueryIdn, sGUID, sLegacy, sLegacyName, sLegacyCmdLine, iDesktop, sShortcutName, sShortcutPath, iRunAs, iUninstall);

			// The follow-up runs for any key above NOT_EXIST, including an existing package
			// returned with bOverwrite false, so those five fields are rewritten even when the
			// main columns are not.
			if(iRef > NOT_EXIST)
			{
				UpdateSyncInfo("PACKAGE", iRef, sSavedBy, dtLastSaved, sGuid, sSourceCore, sNotes, iRevision, iSync);
				// This update is keyed by PACKAGE_IDN, not by name and user. Execute_Statement's
				// result is ignored, so the key is returned even if this step fails.
				string sSQL = "UPDATE PACKAGE SET ReturnCodeTemplate_Idn = " + iRetCodeTemplate.ToString() +
					", RunMSIExecDirectly = " + iRunMSI.ToString() +
					", EnableVirtualAppShortcuts = " + iEnableVAS.ToString() +
					", IsCyviviaVirtualApp2 = " + iIsLDVap2.ToString() +
					" WHERE PACKAGE_IDN = " + iRef.ToString();

				Execute_Statement(sSQL);
			}
			return iRef;
		}

		/// <summary>
		/// Adds RunAs and Uninstall_IDN. Versions below 14 get NOT_EXIST, and the widest overload
		/// inherits that gate.
		/// </summary>
		public int AddPackage(bool bOverwrite, int iUser, int iType, string sName, string sDescription, int iHashIdn, int iInstall, string sCmdLine, int iHealOptions, int iBackground, int iQueryIdn, string sGUID, string sLegacy, string sLegacyName, string sLegacyCmdLine, int iDesktop, string sShortcutName, string sShortcutPath, int iRunAs, int iUninstall)
		{
			if((int)Version < 14)
				return NOT_EXIST;

			int iRef = NOT_EXIST;
			string sQuery = "NULL";
			string sDesktop = "NULL";
			if(iQueryIdn != NOT_EXIST)
				sQuery = iQueryIdn.ToString();
			if(iDesktop != NOT_EXIST)
				sDesktop = iDesktop.ToString();

			string sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();

			try
			{
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				
				if(bOverwrite)
				{
					// RunAs and Uninstall_IDN are always written as numbers and have no NULL
					// mapping, unlike the query and desktop values.
					sSQL =  "UPDATE PACKAGE SET "
						 + "TYPE = " + iType.ToString()
						 + ", DESCRIPTION = ?"
						 + ", PACKAGE_FILES_HASH_IDN = " + iHashIdn.ToString()
						 + ", INSTALL = " + iInstall.ToString()
						 + ", COMMAND_LINE = ?"
						 + ", HEAL_OPTIONS = " + iHealOptions.ToString()
						 + ", BACKGROUND = " + iBackground.ToString()
						 + ", PRE_REQ_QUERY_IDN = " + sQuery
						 + ", PACKAGE_GUID = ?"
						 + ", LegacyApmGuid = ? "
						 + ", LegacyApmName = ?"
						 + ", LegacyApmCmdLine = ?"
						 + ", DesktopShortcut = " + sDesktop
						 + ", ShortcutName = ?"
						 + ", ShortcutPath = ?"
						 + ", RunAs = " + iRunAs.ToString()
						 + ", Uninstall_IDN = " + iUninstall.ToString()
						 + " WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
	
					Execute_Param(sSQL, 
						new string[]{
							"DESCRIPTION", 
							"COMMAND_LINE", 
							"PACKAGE_GUID", 
							"LegacyApmGuid", 
							"LegacyApmName", 
							"LegacyApmCmdLine",
							"ShortcutName",
							"ShortcutPath",
							"Name"}, 
						new string[]{
							sDescription, 
							sCmdLine, 
							sGUID, 
							sLegacy, 
							sLegacyName, 
							sLegacyCmdLine,
							sShortcutName,
							sShortcutPath,
							sName});
				}
			}
			catch
			{
				if(IsOracle)
				{
				    sSQL = "INSERT INTO PACKAGE(PACKAGE_IDN, CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, " 
						    + "PRE_REQ_QUERY_IDN, PACKAGE_GUID, LegacyApmGuid, "
						    + "LegacyApmName, LegacyApmCmdLine, "
						    + "DesktopShortcut, ShortcutName, ShortcutPath, "
						    + "RunAs, Uninstall_IDN"
						    + ") VALUES (0, " + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					// For example, with no query, no desktop value, RunAs 1 and Uninstall 3, the
					// tail reads NULL, ?, ?, ?, ?, NULL, ?, ?, 1, 3).
					sSQL += sQuery + ", ?, ?, ?, ?, " + sDesktop + ", ?, ?, " + iRunAs.ToString() + ", " + iUninstall.ToString() + ")";
				}
				else
				{
				    sSQL = "INSERT INTO PACKAGE(CONSOLEUSER_IDN, TYPE, NAME, "
						    + "DESCRIPTION, PACKAGE_FILES_HASH_IDN, "
						    + "INSTALL, COMMAND_LINE, " 
						    + "HEAL_OPTIONS, BACKGROUND, PRE_REQ_QUERY_IDN, " 
						    + "PACKAGE_GUID, LegacyApmGuid, "
						    + "LegacyApmName, LegacyApmCmdLine, "
						    + "DesktopShortcut, ShortcutName, ShortcutPath, "
						    + "RunAs, Uninstall_IDN"
						    + ") VALUES (" + iUser.ToString() + ", " + iType.ToString() + ", ?, ?, " + iHashIdn.ToString() + ", " 
						    + iInstall.ToString() + ", ?, " + iHealOptions.ToString() + ", " + iBackground.ToString() + ", ";

					sSQL += sQuery + ", ?, ?, ?, ?, " + sDesktop + ", ?, ?, " + iRunAs.ToString() + ", " + iUninstall.ToString() + ")";
				}
				// The bound list is the same as in the thirteen-column overload, because RunAs and
				// Uninstall_IDN are literals, not parameters.
				if(Execute_Param(sSQL, 
					new string[]{
						"NAME", 
						"DESCRIPTION", 
						"COMMAND_LINE", 
						"PACKAGE_GUID", 
						"LegacyApmGuid", 
						"LegacyApmName", 
						"LegacyApmCmdLine",
						"ShortcutName",
						"ShortcutPath"}, 
					new string[]{
						sName, 
						sDescription, 
						sCmdLine, 
						sGUID, 
						sLegacy, 
						sLegacyName, 
						sLegacyCmdLine,
						sShortcutName,
						sShortcutPath}))
				{
					sSQL = "SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ? AND CONSOLEUSER_IDN = " + iUser.ToString();
					iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, "NAME", sName));
				}
			}
	
			return iRef;
		}



		/// <summary>
		/// Returns true when a matching detection row already exists, or otherwise the insert's
		/// success flag. It does not return a key.
		/// </summary>
		public bool AddPackageDetection(int iPackage, string sName, string sValue, int iItemOrder)
		{
			int iRef = -1;
			// All four fields must match. A row with the same package, name and value but another
			// ITEM_ORDER does not match, so a further row is inserted.
			string sSQL = "SELECT PACKAGE_IDN FROM PACKAGE_DETECTION WHERE PACKAGE_IDN" 
				+ " = " + iPackage.ToString() + " AND NAME = ? AND VALUE = ? AND ITEM_ORDER = " + iItemOrder.ToString();

			try
			{
				// iRef is not used later; only whether the lookup throws decides between returning
				// true and inserting.
				iRef = System.Convert.ToInt32(Get_Single_Value_Param(sSQL, new string[]{"NAME", "VALUE"}, new string[]{sName, sValue}));
			}
			catch
			{
				// One INSERT form for every database: all four columns come from the caller, and
				// no key column is listed.
				sSQL = "INSERT INTO PACKAGE_DETECTION(PACKAGE_IDN, NAME, VALUE, ITEM_ORDER) VALUES ("
						+ iPackage.ToString() + ", ?, ?, " + iItemOrder.ToString() + ")";
				return Execute_Param(sSQL, new string[]{"NAME", "VALUE"}, new string[]{sName, sValue});
			}	
			return true;
		}

	}
}
