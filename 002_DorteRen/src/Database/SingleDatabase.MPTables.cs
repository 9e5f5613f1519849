/*
 * Registers rows in the MP configuration tables and reads a few related lookups through the query
 * helpers of the QuabeRex base class. Most Add methods follow one get-or-insert path. They look
 * the row up by its key and return that id. Only when the lookup or its conversion throws do they
 * fall into the catch branch, which inserts the row and then reads the id back. Some inserts omit
 * the key column unless IsOracle is set, in which case they write an explicit 0 into it; other
 * inserts compute the key themselves as MAX plus one. The file also opens and closes a log stream
 * held in shared fields, and it clears a cached table list when the metadata timestamp moves
 * forward.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace DorteRen.Database
{
		public partial class SingleDatabase: SolneNix.QuabeRex.QuabeRex
		{
		/// <summary>
		/// Returns one filter expression per scope of the console user, in the same order as
		/// m_aScopes, or null when the user has no scopes. The scope list is fetched once and
		/// cached in m_aScopes; while it is non-null, later calls reuse it without calling
		/// GetScopesForUser again.
		/// </summary>
		public string[]GetScopeQueriesForUser()
		{
			//Before everything else, validate that the user has a scope.

			if(m_aScopes == null)
				m_aScopes = GetScopesForUser(ConsoleUser);
			if(m_aScopes == null || m_aScopes.Length == 0)
				return null;
			
			string[] aScopeQueries = new string[m_aScopes.Length];
			for(int x = 0; x < m_aScopes.Length; x++)
			{
				// The name match ignores case, so a scope named "default no machines scope" also
				// gets the fixed NOT EXISTS clause instead of its BNF text; every other scope
				// passes its BNF through unchanged.
				if(string.Compare(m_aScopes[x].Name, "Default No Machines Scope", true) == 0)
				{
					aScopeQueries[x] = "\"Computer\".\"ID\" NOT EXISTS";
				}
				else
					aScopeQueries[x] = m_aScopes[x].BNF;
			}
			
			
			return aScopeQueries;
		}


		/// <summary>
		/// Returns every custom group whose Type equals iType, each built from one row of the join.
		/// It returns null rather than an empty array when nothing matches or no table comes back.
		/// The inner join on ConsoleUser_Idn leaves out groups whose owner has no ConsoleUser row.
		/// </summary>
		public CustomGroup[]GetCustomGroups(int iType)
		{
			string  sQuery    = "SELECT A.CustomGroup_Idn, A.ParentCustomGroup_Idn, A.Name, A.Type, A.ConsoleUser_Idn, B.UserName "+
								"FROM CustomGroup A, ConsoleUser B WHERE A.ConsoleUser_Idn = B.ConsoleUser_Idn AND Type = "+iType.ToString();
			DataTable dt      = Get_TableValues(sQuery);
			
			if(dt == null || dt.Rows.Count == 0)
				return null;

			CustomGroup[]	aResults  = new CustomGroup[dt.Rows.Count];
			for(int x = 0; x < dt.Rows.Count; x++)
				aResults[x] = new CustomGroup(dt.Rows[x]);
			
			return aResults;
		}


		/// <summary>
		/// Fetches one group by its id through the same join and returns null when no row matches;
		/// only the first row is wrapped.
		/// </summary>
		public CustomGroup GetCustomGroup(int iID)
		{
			string  sQuery    = "SELECT A.CustomGroup_Idn, A.ParentCustomGroup_Idn, A.Name, A.Type, A.ConsoleUser_Idn, B.UserName "+
								"FROM CustomGroup A, ConsoleUser B WHERE A.ConsoleUser_Idn = B.ConsoleUser_Idn AND CustomGroup_Idn = "+iID.ToString();
			DataTable dt      = Get_TableValues(sQuery);
			
			if(dt == null || dt.Rows.Count == 0)
				return null;

			return new CustomGroup(dt.Rows[0]);			
		}


		/// <summary>
		/// Same as the two-argument form, with an empty server id.
		/// </summary>
		public bool AddMPActivation(string sKeyFile)
		{
			return(AddMPActivation(sKeyFile, ""));
		}


		public bool AddMPActivation(string sKeyFile, string sServerId)
		{
			// Every existing activation row is deleted first, so after success the table holds
			// only the row inserted here. If the delete fails, nothing is inserted and false is
			// returned.
			string	 sStatement = "DELETE FROM MP_Activation";
			
			if(Execute_Statement(sStatement))
			{
				sStatement = "INSERT INTO MP_Activation(KeyFile, ActivationDate, ServerId) VALUES(?, ?, ?)";
				
				// Under Oracle the statement also writes 0 into the key column; the other form
				// leaves that column out.
				if(IsOracle)
					sStatement = "INSERT INTO MP_Activation(MP_Activation_Idn, KeyFile, ActivationDate, ServerId) VALUES(0, ?, ?, ?)";
				
				// Field names are listed in the order of the ? markers, and each value sits at the
				// same index as its name. ActivationDate takes the local clock time at the moment
				// of the call.
				string[] aFields = {"KeyFile", "ActivationDate", "ServerId"};
				object[] aValues = {sKeyFile, DateTime.Now, sServerId};
				return(Execute_Param(sStatement, aFields, aValues));
			}
			else
				return(false);
		}


		public DataTable GetMPActivation()
		{
			string sStatement = "SELECT KeyFile, ActivationDate, ServerId FROM MP_Activation";
			return(Get_TableValues(sStatement));
		}


		/// <summary>
		/// Get-or-insert by Name: an existing type keeps its old Icon, Dll, Class and Params, and
		/// only its id is returned. A failed insert returns NOT_EXIST. After a successful insert
		/// the id is read back by name; that read runs inside the catch block, so an exception from
		/// it leaves this method.
		/// </summary>
		public int AddMPAddonType(string sName, string sIcon, string sDll, string sClass, string sParams)
		{
			int  nResult = NOT_EXIST;
			
			string sStatement = "SELECT MP_AddOn_Types_Idn FROM MP_AddOn_Types WHERE Name = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName)));
			}

			catch
			{
				// OK, now insert...

				sStatement  = "INSERT INTO MP_AddOn_Types(Name, Icon, Dll, Class, Params) VALUES(?, ?, ?, ?, ?)";
				if(IsOracle)
					sStatement = "INSERT INTO MP_AddOn_Types(Name, Icon, Dll, Class, Params) VALUES(?, ?, ?, ?, ?)";
				
				string[] aFields = {"Name", "Icon", "Dll", "Class", "Params"};
				string[] aValues = {sName, sIcon, sDll, sClass, sParams};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(nResult);
				
				// OK, get the id...

				sStatement  = "SELECT MP_AddOn_Types_Idn FROM MP_AddOn_Types WHERE Name = ?";
			
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName)));

			}
		}


		/// <summary>
		/// Get-or-insert keyed only on Name, so a second call with the same name but a different
		/// type, order or config returns the existing id and changes nothing. Integer arguments are
		/// written into the SQL text. The four strings go in as parameters, listed in aFields in
		/// the order of their ? markers.
		/// </summary>
		public int AddMPAddonConfig(int iAddOnType, string sName, string sDescription, int iActive, 
									int iRunOrder, string sProduct, string sConfig, int iSystemConfig)
		{
			int  nResult = NOT_EXIST;
			
			string sStatement = "SELECT MP_AddOn_Config_Idn FROM MP_AddOn_Config WHERE Name = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName)));
			}

			catch
			{
				// OK, now insert...

				sStatement  = "INSERT INTO MP_AddOn_Config(MP_AddOn_Types_Idn, Name, Description, Active, RunOrder, Product, Config, SystemConfig) "+
							  "VALUES(" + iAddOnType.ToString() + ", ?, ?, " + iActive.ToString() + ", " + iRunOrder.ToString() + ", "+
							  "?, ?, "+iSystemConfig.ToString()+")";
				if(IsOracle)
					sStatement = "INSERT INTO MP_AddOn_Config(MP_AddOn_Config_Idn, MP_AddOn_Types_Idn, Name, Description, Active, RunOrder, Product, Config, SystemConfig) "+
								 "VALUES(0, " + iAddOnType.ToString() + ", ?, ?, " + iActive.ToString() + ", " + iRunOrder.ToString() + ", "+
								 "?, ?, "+iSystemConfig.ToString()+")";
				
				string[] aFields = {"Name", "Description", "Product", "Config"};
				string[] aValues = {sName, sDescription, sProduct, sConfig};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(nResult);
				
				// OK, get the id...

				sStatement  = "SELECT MP_AddOn_Config_Idn FROM MP_AddOn_Config WHERE Name = ?";
			
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName)));

			}
		}


		/// <summary>
		/// Inserts with DBOnly set to 0.
		/// </summary>
		public bool AddMPTarget(int iConfigIdn, int eType, int iObjectIdn)
		{
			return(AddMPTarget(iConfigIdn, eType, iObjectIdn, 0));
		}


		/// <summary>
		/// No lookup is made, so every call adds a new target row, even for a combination that
		/// already exists. eType is concatenated as a raw integer, and the result is whatever
		/// Execute_Statement reports.
		/// </summary>
		public bool AddMPTarget(int iConfigIdn, int eType, int iObjectIdn, int iDBOnly)
		{
			string  sStatement    = "INSERT INTO MP_Addon_Targets(MP_AddOn_Config_Idn, Type, Object_Idn, DBOnly) VALUES("+
				                    iConfigIdn.ToString()+", "+eType+", "+iObjectIdn.ToString()+", "+iDBOnly.ToString()+")";
			if(IsOracle)
				sStatement  = "INSERT INTO MP_Addon_Targets(MP_Addon_Targets_Idn, MP_AddOn_Config_Idn, Type, Object_Idn, DBOnly) VALUES(0, "+
							  iConfigIdn.ToString()+", "+eType+", "+iObjectIdn.ToString()+", "+iDBOnly.ToString()+")";

			return(Execute_Statement(sStatement));
		}


		/// <summary>
		/// The lookup uses ScriptName only. iType is written as PackageType on insert but is never
		/// compared, so an existing name is returned with whatever package type it already has.
		/// </summary>
		public int  AddMPScriptName(string sName, int iType)
		{
			int  nResult = NOT_EXIST;
			
			string sStatement = "SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "ScriptName", sName)));
			}

			catch
			{
				// OK, now insert...

				sStatement = "INSERT INTO MP_SCRIPTNAME(ScriptName, PackageType) VALUES(?, "+iType.ToString()+")";
				if(IsOracle)
					sStatement = "INSERT INTO MP_SCRIPTNAME(MP_SCRIPTNAME_Idn, ScriptName, PackageType) VALUES(0, ?, "+iType.ToString()+")";
				
				if(!Execute_Param(sStatement, "ScriptName", sName))
					return(nResult);
				
				// OK, get the id...

				sStatement  = "SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ?";
			
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "ScriptName", sName)));

			}
		}


		/// <summary>
		/// Keyed on the pair of script id and product id. Both are integers written into the SQL
		/// text, so the unparameterized helpers are used throughout.
		/// </summary>
		public int  AddMPScriptProduct(int iScript, int iProduct)
		{
			int  nResult = NOT_EXIST;
			
			string sStatement  = "SELECT MP_Script_Product_Idn FROM MP_Script_Product WHERE MP_SCRIPTNAME_Idn = "+
								 iScript.ToString() + " AND  Product_Idn = "+ iProduct.ToString();
			
			try
			{
				return(Convert.ToInt32(Get_SingleValue(sStatement)));
			}

			catch
			{
				// OK, now insert...

				sStatement  = "INSERT INTO MP_Script_Product(MP_SCRIPTNAME_Idn, Product_Idn) VALUES(" + 
								 iScript.ToString() + ", " + iProduct.ToString() + ")";
				if(IsOracle)
					sStatement = "INSERT INTO MP_Script_Product(MP_Script_Product_Idn, MP_SCRIPTNAME_Idn, Product_Idn) VALUES(0, " +
						iScript.ToString() + ", " + iProduct.ToString() + ")";
					
				if(!Execute_Statement(sStatement))
					return(nResult);
				
				// OK, get the id...

				sStatement  = "SELECT MP_Script_Product_Idn FROM MP_Script_Product WHERE MP_SCRIPTNAME_Idn = "+
							  iScript.ToString() + " AND  Product_Idn = "+ iProduct.ToString();
			
				return(Convert.ToInt32(Get_SingleValue(sStatement)));

			}
		}


		/// <summary>
		/// Unlike the methods above, the key here is computed as MAX(ReportTypeIdn) plus one. If
		/// the MAX query or its conversion throws, nId stays 0 and the first key is 1; with a MAX
		/// of 7 the new row gets 8. Returns the new key, or NOT_EXIST if the insert fails.
		/// </summary>
		public int AddMPReportType(string sName)
		{
			int  nId			= 0;

			string sStatement = "SELECT ReportTypeIdn FROM DPIReportType WHERE Name = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(ReportTypeIdn) FROM DPIReportType";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO DPIReportType(ReportTypeIdn, Name) VALUES("+nId.ToString()+", ?)";
				if(!Execute_Param(sStatement, "Name", sName))
					return(NOT_EXIST);
				else
					return(nId);
			}
		}


		/// <summary>
		/// Always inserts a new report with key MAX(ReportIdn) plus one, or 1 when the MAX read
		/// throws. There is no check for an existing name, and the result is the success flag, not
		/// the key.
		/// </summary>
		public bool AddMPReportList(string sName, int iType, string sDescription, string sURL, string sOptions)
		{
			int  nId			= 0;

			string sStatement = "SELECT MAX(ReportIdn) FROM DPIReportList";
				
			try
			{
				nId = Convert.ToInt32(Get_SingleValue(sStatement));
			}

			catch
			{
			}

			nId++;

			sStatement = "INSERT INTO DPIReportList(ReportIdn, ReportTypeIdn, ReportName, Description, URL, Options) "+
						 "VALUES ("+nId.ToString()+", "+iType.ToString()+", ?, ?, ?, ?)";
			string[] aFields = {"ReportName", "Description", "URL", "Options"};
			string[] aValues = {sName, sDescription, sURL, sOptions};
			return(Execute_Param(sStatement, aFields, aValues));
		}


		public int AddMPReport(string sProd, string sSubGroup, string sName, string sGUID, 							 
							   string sDescription, string sURL, string sSampleURL, string sType, string sText)
		{
			return(AddMPReport(sProd, sSubGroup, sName, sGUID, sDescription, sURL, sSampleURL, sType, sText, false));
		}


		/// <summary>
		/// Get-or-insert keyed on Product, SubGroup and Name. Summary is written into the SQL as a
		/// literal 1 or 0, while the other nine values are parameters.
		/// </summary>
		public int AddMPReport(string sProd, string sSubGroup, string sName, string sGUID, 							 
							   string sDescription, string sURL, string sSampleURL, string sType, string sText, bool bSummary)
		{
			int  nResult = NOT_EXIST;

			string sStatement = "SELECT MP_Report_Idn FROM MP_Report WHERE Product = ? AND SubGroup = ? AND Name = ?";

			// Oracle stores an empty string as NULL, and NULL never equals a parameter. So for an
			// empty or null subgroup or name, the match is widened with IS NULL, which lets the
			// lookup find rows stored with those columns empty.
			if(IsOracle)
			{
				if(sSubGroup == null || sSubGroup.Length == 0)
					sStatement = sStatement.Replace("SubGroup = ?", "(SubGroup = ? OR SubGroup IS NULL)");
				if(sName == null || sName.Length == 0)
					sStatement = sStatement.Replace("Name = ?", "(Name = ? OR Name IS NULL)");
			}
			
			try
			{
				string[] aFields = {"Product", "SubGroup", "Name"};
				string[] aValues = {sProd, sSubGroup, sName};
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, aFields, aValues)));
			}

			catch
			{
				// OK, now insert...

				string sInsert = "";
				if(IsOracle)
					sInsert = "INSERT INTO MP_Report(MP_Report_Idn, GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary)  "+
						      "VALUES(0, ?, ?, ? , ?, ? , ?, ?, ?, ?, "+(bSummary ? 1 : 0).ToString()+")";
				else
					sInsert = "INSERT INTO MP_Report(GUID, Product, SubGroup, Name, Description, URL, SampleUrl, Type, Data, Summary)  "+
							  "VALUES(?, ?, ? , ?, ? , ?, ?, ?, ?, "+(bSummary ? 1 : 0).ToString()+")";
				
				string[] aFields = {"GUID", "Product", "SubGroup", "Name", "Description", "URL", "SampleUrl", "Type", "Data"};
				string[] aValues = {sGUID, sProd, sSubGroup, sName, sDescription, sURL, sSampleURL, sType, sText};
				// The insert goes through Insert_Value_Param. After it succeeds, the id is read
				// back with the same lookup statement built above, widened when that applied.
				if(!Insert_Value_Param(sInsert, aFields, aValues))
					return(nResult);
				
				// OK, get the id...

				string[] aKeyFields = {"Product", "SubGroup", "Name"};
				string[] aKeyValues = {sProd, sSubGroup, sName};
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, aKeyFields, aKeyValues)));

			}
		}


		/// <summary>
		/// Uses a MAX plus one key as in AddMPReportType, but a failed insert returns 0 instead of
		/// NOT_EXIST.
		/// </summary>
		public int AddMPBUOrgType(string sTypeName)
		{
			int  nId			= 0;

			string sStatement = "SELECT MP_BU_OrgType_Idn FROM MP_BU_OrgType WHERE TypeName = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "TypeName", sTypeName)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(MP_BU_OrgType_Idn) FROM MP_BU_OrgType";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO MP_BU_OrgType(MP_BU_OrgType_Idn, TypeName) VALUES("+nId.ToString()+", ?)";
				if(!Execute_Param(sStatement, "TypeName", sTypeName))
					return(0);
				else
					return(nId);
			}
		}


		/// <summary>
		/// Uses org type 1 and BU type 1.
		/// </summary>
		public int AddMPBUField(string sFieldName)
		{
			return(AddMPBUField(sFieldName, 1, 1));
		}


		/// <summary>
		/// The lookup matches the name within the given org type and BU type, so the same field
		/// name under different types becomes separate rows, each with its own MAX plus one key. A
		/// failed insert returns 0.
		/// </summary>
		public int AddMPBUField(string sFieldName, int iOrgType, int iBUType)
		{
			int  nId			= 0;

			string sStatement = "SELECT MP_BU_Fields_Idn FROM MP_BU_Fields WHERE FieldName = ? AND MP_BU_OrgType_Idn = "+iOrgType.ToString()+" AND MP_BU_Type = "+iBUType.ToString();
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "FieldName", sFieldName)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(MP_BU_Fields_Idn) FROM MP_BU_Fields";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO MP_BU_Fields(MP_BU_Fields_Idn, FieldName, MP_BU_OrgType_Idn, MP_BU_Type) VALUES("+nId.ToString()+", ?, "+iOrgType.ToString()+", "+iBUType.ToString()+")";
				if(!Execute_Param(sStatement, "FieldName", sFieldName))
					return(0);
				else
					return(nId);
			}
		}

		/// <summary>
		/// Get-or-insert by LevelName with a MAX plus one key; returns NOT_EXIST if the insert
		/// fails.
		/// </summary>
		public int AddMPBULevel(string sLevelName)
		{
			int  nId			= 0;

			string sStatement = "SELECT MP_BU_Levels_Idn FROM MP_BU_Levels WHERE LevelName = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "LevelName", sLevelName)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(MP_BU_Levels_Idn) FROM MP_BU_Levels";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO MP_BU_Levels(MP_BU_Levels_Idn, LevelName) VALUES("+nId.ToString()+", ?)";
				if(!Execute_Param(sStatement, "LevelName", sLevelName))
					return(NOT_EXIST);
				else
					return(nId);
			}
		}


		/// <summary>
		/// Uses org type 1.
		/// </summary>
		public int AddMPBUMap(int iLevel, string sName, int iParent, int iImported, string sDate)
		{
			return(AddMPBUMap(iLevel, sName, iParent, iImported, sDate, 1));
		}


		/// <summary>
		/// A map entry is identified by level, name, parent and org type together, so the same name
		/// under two parents yields two rows. The date goes in unchanged as a string parameter for
		/// LastImported, and Imported is written as an integer. Neither takes part in the lookup,
		/// so an existing entry keeps its old import values.
		/// </summary>
		public int AddMPBUMap(int iLevel, string sName, int iParent, int iImported, string sDate, int iOrgType)
		{
			int  nId = 0;

			string sStatement = "SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE MP_BU_Levels_Idn = "+iLevel.ToString()+" AND BUName = ? AND Parent_Idn = "+
								iParent.ToString()+" AND MP_BU_OrgType_Idn = "+iOrgType.ToString();
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "BUName", sName)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(MP_BU_Maps_Idn) FROM MP_BU_Maps";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO MP_BU_Maps(MP_BU_Maps_Idn, MP_BU_Levels_Idn, MP_BU_OrgType_Idn, BUName, Parent_Idn, Imported, LastImported) "+
							 "VALUES("+nId.ToString()+", "+iLevel.ToString()+", "+iOrgType.ToString()+", ?, "+iParent.ToString()+","+iImported.ToString()+", ?)";
				string[] aFields = {"BUName", "LastImported"};
				string[] aValues = {sName, sDate};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(NOT_EXIST);
				else
					return(nId);
			}
		}


		/// <summary>
		/// Returns true when the value already exists for the map or is inserted under a MAX plus
		/// one key. It returns false only when the insert fails, and the key itself is not
		/// returned.
		/// </summary>
		public bool AddMPBUMapValue(int iMap, string sValue)
		{
			string sStatement = "SELECT MP_BU_Map_Values_Idn FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn = "+iMap.ToString()+" AND Value = ?";
			int	   nId		  = 0;
			
			try
			{
				nId = Convert.ToInt32(Get_Single_Value_Param(sStatement, "Value", sValue));
				return(true);
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(MP_BU_Map_Values_Idn) FROM MP_BU_Map_Values";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO MP_BU_Map_Values(MP_BU_Map_Values_Idn, MP_BU_Maps_Idn, Value) VALUES("+nId.ToString()+", "+iMap.ToString()+", ?)";
				return(Execute_Param(sStatement, "Value", sValue));
			}
		}


		/// <summary>
		/// The lookup compares Attribute only, so an existing attribute is returned even when the
		/// table or source arguments differ.
		/// </summary>
		public int AddMPIEAttrs(string sTableName, string sAttribute, string sSourceTable, string sSourceColumn)
		{
			int  nId = 0;

			string sStatement = "SELECT MP_IEAttrs_Idn FROM MP_IEAttrs WHERE Attribute = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Attribute", sAttribute)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(MP_IEAttrs_Idn) FROM MP_IEAttrs";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO MP_IEAttrs(MP_IEAttrs_Idn, TableName, Attribute, SourceTable, SourceColumn) VALUES("+nId.ToString()+", ?, ?, ?, ?)";
				
				string[] aFields = {"TableName", "Attribute", "SourceTable", "SourceColumn"};
				string[] aValues = {sTableName, sAttribute, sSourceTable, sSourceColumn};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(NOT_EXIST);
				else
					return(nId);
			}
		}


		public int AddMPIncExc(string sIncName, string sDescription, int iIdn1, int iIdn2)
		{
			int  nId = 0;

			// IEAttrsIdn2 is optional: passing NOT_EXIST selects the IS NULL form, since an
			// equality test against NULL never matches. For example, iIdn1 = 3 and iIdn2 = 5 end
			// the clause with "IEAttrsIdn1 = 3 AND IEAttrsIdn2 = 5".
			string sStatement = "SELECT IncExcIdn FROM MP_IncExc WHERE IncName = ? AND Description = ? AND IEAttrsIdn1 = "+iIdn1.ToString()+" AND IEAttrsIdn2";
			if(iIdn2 == NOT_EXIST)
				sStatement += " IS NULL";
			else
				sStatement += " = "+iIdn2.ToString();

			try
			{
				string[] aFields = {"IncName", "Description"};
				string[] aValues = {sIncName, sDescription};
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, aFields, aValues)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(IncExcIdn) FROM MP_IncExc";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO MP_IncExc(IncExcIdn, IncName, Description, IEAttrsIdn1, IEAttrsIdn2) VALUES("+nId.ToString()+", ?, ?, "+iIdn1.ToString()+", ";
				// The same NOT_EXIST rule stores NULL in IEAttrsIdn2 on insert, which keeps the
				// stored row matchable by the IS NULL lookup above.
				if(iIdn2 == NOT_EXIST)
					sStatement += "NULL";
				else
					sStatement += iIdn2.ToString();
				sStatement += ")";

				string[] aFields = {"IncName", "Description"};
				string[] aValues = {sIncName, sDescription};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(NOT_EXIST);
				else
					return(nId);
			}
		}


		/// <summary>
		/// Get-or-insert keyed on product and custom group. Price and the other cost fields are
		/// used only when inserting, so an existing row keeps its old values.
		/// </summary>
		public int AddMPProductCost(int iProduct, int iGroup, decimal dPrice, int iLeaseUnit, int iLeaseDuration, 
									decimal dInternalCost, int iDaysNotUsedLimit, int iUseAlternativePrice)
		{
			int  nResult = NOT_EXIST;
			
			string sStatement  = "SELECT MP_ProductCost_Idn FROM MP_ProductCost WHERE Product_Idn = "+
								 iProduct.ToString() + " AND CustomGroup_Idn = "+ iGroup.ToString();
			
			try
			{
				return(Convert.ToInt32(Get_SingleValue(sStatement)));
			}

			catch
			{
				// OK, now insert...

				sStatement  = "INSERT INTO MP_ProductCost(Product_Idn, CustomGroup_Idn, Price, LeaseUnit, LeaseDuration, InternalCost, DaysNotUsedLimit, UseAlternativePrice) "+
							  "VALUES(" + iProduct.ToString() + ", " + iGroup.ToString() + ", "+dPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)+", "+iLeaseUnit.ToString()+", "+
							  iLeaseDuration.ToString()+", "+dInternalCost.ToString(System.Globalization.CultureInfo.InvariantCulture)+", "+iDaysNotUsedLimit.ToString()+", "+iUseAlternativePrice.ToString()+")";
				// In both statements the two decimals are formatted with the invariant culture. So
				// 12.5 is written as 12.5 even where the current culture would write 12,5, which
				// the VALUES list would read as two values.
				if(IsOracle)
					sStatement  = "INSERT INTO MP_ProductCost(MP_ProductCost_Idn, Product_Idn, CustomGroup_Idn, Price, LeaseUnit, LeaseDuration, InternalCost, DaysNotUsedLimit, UseAlternativePrice) "+
								  "VALUES(0, " + iProduct.ToString() + ", " + iGroup.ToString() + ", "+dPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)+", "+iLeaseUnit.ToString()+", "+
								  iLeaseDuration.ToString()+", "+dInternalCost.ToString(System.Globalization.CultureInfo.InvariantCulture)+", "+iDaysNotUsedLimit.ToString()+", "+iUseAlternativePrice.ToString()+")";

				if(!Execute_Statement(sStatement))
					return(nResult);
				
				// OK, get the id...

				sStatement  = "SELECT MP_ProductCost_Idn FROM MP_ProductCost WHERE Product_Idn = "+
							  iProduct.ToString() + " AND CustomGroup_Idn = "+ iGroup.ToString();
			
				return(Convert.ToInt32(Get_SingleValue(sStatement)));

			}
		}


		/// <summary>
		/// Keyed on config name and package type together; the create and install times are stored
		/// only on insert.
		/// </summary>
		public int AddMPROI(string sCfg, string sCreate, string sInstall, int iType)
		{
			int  nResult = NOT_EXIST;
			
			string sStatement = "SELECT MP_ROI_Idn FROM MP_ROI WHERE CFG_NAME = ? AND PkgType = "+iType.ToString();
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "CFG_NAME", sCfg)));
			}

			catch
			{
				// OK, now insert...

				sStatement = "INSERT INTO MP_ROI(CFG_NAME, TIME2CREATE, TIME2INSTALL, PkgType) VALUES(?, ?, ?, "+iType.ToString()+")";
				if(IsOracle)
					sStatement = "INSERT INTO MP_ROI(MP_ROI_Idn, CFG_NAME, TIME2CREATE, TIME2INSTALL, PkgType) VALUES(0, ?, ?, ?, "+iType.ToString()+")";
				
				string[] aFields = {"CFG_NAME", "TIME2CREATE", "TIME2INSTALL"};
				string[] aValues = {sCfg, sCreate, sInstall};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(nResult);
				
				// OK, get the id...

				sStatement = "SELECT MP_ROI_Idn FROM MP_ROI WHERE CFG_NAME = ? AND PkgType = "+iType.ToString();
			
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "CFG_NAME", sCfg)));

			}
		}


		/// <summary>
		/// Get-or-insert by Name; an existing setting keeps its stored Value, and only its id is
		/// returned.
		/// </summary>
		public int AddMPSCConfiguration(string sName, string sValue)
		{
			int  nResult = NOT_EXIST;
			
			string sStatement = "SELECT MP_SC_Configuration_Idn FROM MP_SC_Configuration WHERE Name = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName)));
			}

			catch
			{
				// OK, now insert...

				sStatement = "INSERT INTO MP_SC_Configuration(Name, Value) VALUES(?, ?)";
				if(IsOracle)
					sStatement = "INSERT INTO MP_SC_Configuration(MP_SC_Configuration_Idn, Name, Value) VALUES(0, ?, ?)";
				
				string[] aFields = {"Name", "Value"};
				string[] aValues = {sName, sValue};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(nResult);
				
				// OK, get the id...

				sStatement = "SELECT MP_SC_Configuration_Idn FROM MP_SC_Configuration WHERE Name = ?";
			
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "Name", sName)));

			}
		}


		/// <summary>
		/// nId starts at NOT_EXIST, so if the MAX read throws, the new key is NOT_EXIST plus one
		/// rather than 1. An existing query name returns its id without its text being replaced.
		/// </summary>
		public int  AddMPSQLQuery(string sName, string sQuery)
		{
			int  nId			= NOT_EXIST;

			string sStatement = "SELECT QUERY_ID FROM DPI_SQL_QUERY WHERE QUERY_NAME = ?";
			
			try
			{
				return(Convert.ToInt32(Get_Single_Value_Param(sStatement, "QUERY_NAME", sName)));
			}

			catch
			{
				// Get the next id.

				sStatement = "SELECT MAX(QUERY_ID) FROM DPI_SQL_QUERY";
				
				try
				{
					nId = Convert.ToInt32(Get_SingleValue(sStatement));
				}

				catch
				{
				}

				nId++;

				// OK, now insert...

				sStatement = "INSERT INTO DPI_SQL_QUERY(QUERY_ID, QUERY_NAME, QUERY_TEXT) VALUES("+nId.ToString()+", ?, ?)";
				string[] aFields = {"QUERY_NAME", "QUERY_TEXT"};
				string[] aValues = {sName, sQuery};
				if(!Execute_Param(sStatement, aFields, aValues))
					return(NOT_EXIST);
				else
					return(nId);
			}
		}


		/// <summary>
		/// Updates row iConfigIdn when that id is greater than NOT_EXIST, and otherwise inserts a
		/// new row; either way only the success flag is returned. An empty or null name is rejected
		/// before any SQL runs, with the reason left in m_LastError.
		/// </summary>
		public bool AddMPUDDConfig(int iConfigIdn, int iClientConfig, string sName, string sQuery, int eType, string sAdvName)
		{
			if(sName == null || sName.Length == 0)
			{
				m_LastError = "Name cannot have 0 length.";
				return(false);
			}
			string  sStatement;
				    
			if(iConfigIdn > NOT_EXIST)
			{
				sStatement  = "UPDATE MP_UDDConfig SET ClientConfig_Idn = "+iClientConfig.ToString()+", Name = ?, QueryString = ?, ConfigType = "+eType.ToString()+", "+
							   "AdvancedName = ? WHERE MP_UDDConfig_Idn = "+iConfigIdn.ToString();
				string[] aFields = {"Name", "QueryString", "AdvancedName"};
				string[] aValues = {sName, sQuery, sAdvName};
				return(Execute_Param(sStatement, aFields, aValues));
			}
			else
			{
				if(IsOracle)
					sStatement = "INSERT INTO MP_UDDConfig(MP_UDDConfig_Idn, ClientConfig_Idn, Name, QueryString, ConfigType, AdvancedName) "+
								  "VALUES(0, "+iClientConfig.ToString()+", ?, ?, "+eType.ToString()+",?)";
				else
					sStatement = "INSERT INTO MP_UDDConfig(ClientConfig_Idn, Name, QueryString, ConfigType, AdvancedName) VALUES( "+iClientConfig.ToString()+", ?, ?, "+eType.ToString()+",?)";
				string[] aFields = {"Name", "QueryString", "AdvancedName"};
				string[] aValues = {sName, sQuery, sAdvName};
				return(Execute_Param(sStatement, aFields, aValues));
			}
		}


		/// <summary>
		/// Returns the id of the row for the task config, inserting the row first when the lookup
		/// throws; NOT_EXIST means the insert failed. The read after the insert runs inside the
		/// catch, so its exceptions reach the caller.
		/// </summary>
		public int  AddMPUDDEnabled(int iTaskCfg)
		{
			string sStatement = "SELECT MP_UDDEnabled_Idn FROM MP_UDDEnabled WHERE LD_TASK_CONFIG_IDN = "+iTaskCfg.ToString();

			try
			{
				return(Convert.ToInt32(Get_SingleValue(sStatement)));
			}

			catch
			{
				// Need to add  it...
				
				if(IsOracle)
					sStatement = "INSERT INTO MP_UDDEnabled(MP_UDDEnabled_Idn, LD_TASK_CONFIG_IDN) VALUES (0, "+iTaskCfg.ToString()+")";
				else
					sStatement = "INSERT INTO MP_UDDEnabled(LD_TASK_CONFIG_IDN) VALUES ("+iTaskCfg.ToString()+")";
				if(Execute_Statement(sStatement))
				{
					sStatement = "SELECT MP_UDDEnabled_Idn FROM MP_UDDEnabled WHERE LD_TASK_CONFIG_IDN = "+iTaskCfg.ToString();
					return(Convert.ToInt32(Get_SingleValue(sStatement)));
				}
				else
					return(NOT_EXIST);
			}
		}


		/// <summary>
		/// Returns true when the value is already excluded or was just added, and false only when
		/// the insert fails.
		/// </summary>
		public bool AddMPUDDExcluded(string sValue)
		{
			int  nId			= NOT_EXIST;

			string sStatement = "SELECT MP_UDDExcluded_Idn FROM MP_UDDExcluded WHERE ExcValue = ?";
			
			try
			{
				nId = Convert.ToInt32(Get_Single_Value_Param(sStatement, "ExcValue", sValue));
				return(true);
			}

			catch
			{
				sStatement = "INSERT INTO MP_UDDExcluded(ExcValue) VALUES(?)";
				if(IsOracle)
					sStatement = "INSERT INTO MP_UDDExcluded(MP_UDDExcluded_Idn, ExcValue) VALUES(0, ?)";
				
				if(!Execute_Param(sStatement, "ExcValue", sValue))
					return(false);
				else
					return(true);
			}
		}


		/// <summary>
		/// Creates the folder when it is missing, then opens the file with FileMode.Create, which
		/// empties an existing file. Both steps swallow their errors, so if opening fails the
		/// stream fields keep their previous values, possibly null. A bare file name yields an
		/// empty directory name, and the resulting CreateDirectory exception is ignored. Text is
		/// encoded as ASCII, so characters outside it are written as question marks. Reopening
		/// replaces m_strm and m_writer without closing the earlier pair, so pair each call with
		/// CloseLogFile.
		/// </summary>
		public void  OpenLogFile(string sFile)
		{
			try
			{
				string sDir = Path.GetDirectoryName(sFile);
				if(!Directory.Exists(sDir))
					Directory.CreateDirectory(sDir);
			}

			catch
			{
			}

			try
			{
				m_strm   = new FileStream(sFile, FileMode.Create);
				m_writer = new StreamWriter(m_strm, Encoding.ASCII);
			}

			catch
			{
			}
		}


		/// <summary>
		/// Closes the writer before the stream so that its buffered text is flushed into the
		/// still-open stream. Each field is set to null after closing, so a second call, or a call
		/// with no log open, does nothing.
		/// </summary>
		public void CloseLogFile()
		{
			try
			{
				if(m_writer != null)
				{
					m_writer.Close();
					m_writer = null;
				}
			}

			catch
			{
			}

			try
			{
				if(m_strm != null)
				{
					m_strm.Close();
					m_strm = null;
				}
			}

			catch
			{
			}
		}


		/// <summary>
		/// Re-reads the MDMODIFIED timestamp. When it is later than the cached m_MDTime, the method
		/// stores it and clears m_sObjectTables. Locking this instance keeps the compare and both
		/// assignments together against other code that locks the same object. Any failure,
		/// including a value that cannot be converted to a date, is ignored and leaves both fields
		/// unchanged.
		/// </summary>
		private void UpdateModified()
		{
			try
			{
				lock(this)
				{
					DateTime dt = Convert.ToDateTime(Get_SingleValue("SELECT MDMODIFIED FROM METASYSTEMS"));
					if(dt > m_MDTime)
					{
						m_MDTime = dt;
						m_sObjectTables = null;
					}
				}
			}

			catch
			{
			}
		}
	}
	
}
