/*
 * Reads and writes the database tables for device group trees, SLM deny rules and AD object cache
 * rows, attribute pick lists, saved queries, console extender entries, agent behaviors and the
 * permission tables. Most methods build one SQL statement at a time and run it through the base
 * class helpers. String values go in as ? parameters, and integer and enum values are formatted
 * straight into the SQL text. Many add methods follow one sequence: look the row up, insert it
 * only when the lookup yields nothing usable, then read the key back. When IsOracle is set,
 * inserts name the table's key column and pass 0 for it; otherwise that column is left out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

using System.Collections;
using System.Management;

using SolneNix.QuabeRex;
using SolneNix.Utility;
using DorteRen.Utility;
using CyviVia.ManagementSuite;

namespace DorteRen.Database
{
	public partial class SingleDatabase:QuabeRex
	{

		/// <summary>
		/// Walks a separated path one level at a time and returns the group at its end, or null
		/// when the path is null or any level has no match. Group IDs are hierarchical: a top-level
		/// ID starts with '000' and trims to 6 characters, and each child adds 3 characters to its
		/// parent's ID. For a two-part path such as A then B, it first finds an A with a trimmed
		/// 6-character ID, say 000001. It then looks among IDs starting with 000001 for a B whose
		/// trimmed ID is 9 characters, say 000001002.
		/// </summary>
		public UDDGroup GetUDDGroup(string sFullPath)
		{
			// GROUPDIV separates the levels, so sPath[0] is the top-level name and each later
			// element names a child of the group found before it.
			string[] sPath=Strings.Split(sFullPath, GROUPDIV);
			if(sPath!=null)
			{
				UDDGroup grp=null;
				// The query returns every top-level ID and every deeper ID named like the first
				// element. The length test below keeps only a real top-level group.
				string sCmd="SELECT * FROM DEVICEGROUPINFO WHERE GROUPNAME = ? AND GROUPID LIKE '000%' ORDER BY GROUPID";
				DataTable dt=this.Get_TableValues_Param(sCmd, "GROUPNAME", sPath[0]);

				if(dt!=null && dt.Rows.Count>0)
				{
					// Rows come ordered by GROUPID, so if several top-level groups share the name,
					// the one with the lowest ID wins.
					grp=FindUDDGroupAtLength(dt, 6);
					if(grp==null)
						return null;
					for(int i=1; i<sPath.Length; i++)
					{
						sCmd="SELECT * FROM DEVICEGROUPINFO WHERE GROUPNAME = ? AND GROUPID LIKE ? AND GROUPID <> ? ORDER BY GROUPID";
						// Searches all descendants of the current group that carry the next name.
						// The parent itself is excluded, and the LIKE prefix keeps the search
						// inside the parent's subtree.
						dt=this.Get_TableValues_Param(sCmd, new string[]{"GROUPNAME", "GROUPID", "GROUPID"}, new string[]{sPath[i], grp.GroupID+"%", grp.GroupID});
						// Only a row exactly one level deeper (the parent's trimmed length plus 3)
						// is accepted. A deeper match with the same name is skipped, and if no
						// direct child matches, the whole lookup returns null.
						if(dt!=null && dt.Rows.Count>0)
							grp=FindUDDGroupAtLength(dt, grp.GroupID.TrimEnd().Length+3);
						else
							return null;
						if(grp==null)
							return null;
					}
					return grp;
				}
				else
					return null;
			}
			else
				return null;
		}

		/// <summary>
		/// Returns the first row, in the table's own order, whose trimmed GroupID has exactly
		/// iLength characters, or null if none does. Callers use the length to pick one tree level
		/// out of a prefix query.
		/// </summary>
		private UDDGroup FindUDDGroupAtLength(DataTable dt, int iLength)
		{
			for(int i=0; i<dt.Rows.Count; i++)
			{
				UDDGroup grp=new UDDGroup(dt.Rows[i]);
				if(grp.GroupID.TrimEnd().Length==iLength)
					return grp;
			}
			return null;
		}

		/// <summary>
		/// Returns every group in the tree as one flat array, in depth-first order: each top-level
		/// group is followed by its whole subtree before the next top-level group. Siblings are
		/// sorted by name, and each group's FullPath is its names from the top joined by GROUPDIV.
		/// Returns null, not an empty array, when there are no top-level rows.
		/// </summary>
		public UDDGroup[] GetAllUDDGroups()
		{
			string sCmd="SELECT * FROM DEVICEGROUPINFO WHERE GROUPID LIKE '000%' ORDER BY GROUPNAME";
			DataTable dt=this.Get_TableValues(sCmd);
			if(dt!=null && dt.Rows.Count>0)
			{
				ArrayList al=new ArrayList();
				for(int i=0; i<dt.Rows.Count; i++)
				{
					UDDGroup grp=new UDDGroup(dt.Rows[i]);
					//Only get level 1 groups as we will recuse through the child levels
					if(grp.GroupID.TrimEnd().Length==6)
					{
						grp.FullPath=grp.Name;
						al.Add(grp);
						// The recursion appends the subtree directly after its parent. That keeps
						// the parent-before-children order that callers of the flat array can rely
						// on.
						GetChildUDDGroupsRecurse(ref al, grp);
					}
				}
				UDDGroup[] rv=new UDDGroup[al.Count];
				for(int i=0; i<al.Count; i++)
					rv[i]=(UDDGroup)al[i];
				return rv;
			}
			else
				return null;
		}

		/// <summary>
		/// Appends the direct children of parent in name order, each followed by its own subtree,
		/// and sets each child's FullPath from the parent's. Every call runs one query, so building
		/// a tree of n groups takes one query per group.
		/// </summary>
		private void GetChildUDDGroupsRecurse(ref ArrayList groups, UDDGroup parent)
		{
			string sCmd="SELECT * FROM DEVICEGROUPINFO WHERE GROUPID LIKE ? AND GROUPID <> ? ORDER BY GROUPNAME";
			DataTable dt=this.Get_TableValues_Param(sCmd, new string[]{"GROUPID", "GROUPID"}, new string[]{parent.GroupID+"%", parent.GroupID});
			if(dt!=null && dt.Rows.Count>0)
			{

				for(int i=0; i<dt.Rows.Count; i++)
				{
					UDDGroup grp=new UDDGroup(dt.Rows[i]);
					// The prefix query returns all descendants. Only those exactly 3 characters
					// longer than the parent are direct children; deeper ones are added by the
					// recursive call instead.
					if(grp.GroupID.TrimEnd().Length== parent.GroupID.TrimEnd().Length+3)
					{
						grp.FullPath=parent.FullPath+GROUPDIV+grp.Name;
						groups.Add(grp);
						GetChildUDDGroupsRecurse(ref groups, grp);
					}
				}
			}
		}


		/// <summary>
		/// Adds the input-to-equivalent pair only when no usable row already exists. The insert is
		/// reached only through the catch, so it runs only when the lookup or its conversion
		/// throws. When a value converts, the method returns true without comparing or updating
		/// sEquiv.
		/// </summary>
		public bool AddMetaEquivalent(string sInput, string sEquiv)
		{
			string sCmd="SELECT METAEQUIVALENTS_IDN FROM METAEQUIVALENTS WHERE INPUTFQA = ?";
			try
			{
				int iIdn=Convert.ToInt32( this.Get_Single_Value_Param(sCmd, "INPUTFQA", sInput));
				return true;
			}
			catch
			{
				sCmd="INSERT INTO METAEQUIVALENTS(INPUTFQA, EQUIVFQA) VALUES(?, ?)";
				return this.Execute_Param(sCmd, new string[]{"INPUTFQA", "EQUIVFQA"}, new string[]{sInput, sEquiv});
			}
		}

		/// <summary>
		/// Returns the key of the row for sServicePath, creating that row with sSecureData first if
		/// the lookup throws. The result stays NOT_EXIST when the insert reports failure. An
		/// existing row's SecureData is left unchanged.
		/// </summary>
		public int AddSLMActiveDirectory(string sServicePath, string sSecureData)
		{
			int iIdn=QuabeRex.NOT_EXIST;
			string sCmd="SELECT SLM_ActiveDirectory_Idn FROM SLM_ActiveDirectory WHERE ServicePath = ?";
			try
			{
				iIdn=Convert.ToInt32( this.Get_Single_Value_Param(sCmd, "ServicePath", sServicePath));
			}
			catch
			{
				if(this.IsOracle)
					sCmd="INSERT INTO SLM_ActiveDirectory(SLM_ActiveDirectory_Idn, ServicePath, SecureData) VALUES (0, ?, ?)";
				else
					sCmd="INSERT INTO SLM_ActiveDirectory(ServicePath, SecureData) VALUES (?, ?)";
				if(this.Execute_Param(sCmd, new string[]{"ServicePath", "SecureData"}, new string[] {sServicePath, sSecureData} ))
				{
					// This read-back runs inside the catch, so an exception from it is not handled
					// here and leaves the method.
					sCmd=sCmd="SELECT SLM_ActiveDirectory_Idn FROM SLM_ActiveDirectory WHERE ServicePath = ?";
					iIdn=Convert.ToInt32( this.Get_Single_Value_Param(sCmd, "ServicePath", sServicePath));
				}
			}
			return iIdn;
		}

		/// <summary>
		/// The product key is written into the SQL text and the AD group GUID is passed as a
		/// parameter. No check for an existing pair is made, so calling this twice adds two rows.
		/// </summary>
		public bool AddSLMAdGroupDenied(int iProd, string sADGroup)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_ADGROUPDENIED(SLM_ADGROUPDENIED_Idn, PRODUCT_Idn, ADGROUPGUID) VALUES (0, "+iProd.ToString()+", ?)";
			else
				sCmd="INSERT INTO SLM_ADGROUPDENIED(PRODUCT_Idn, ADGROUPGUID) VALUES ("+iProd.ToString()+", ?)";
			return this.Execute_Param(sCmd, new string[]{"ADGROUPGUID"}, new string[]{sADGroup});
		}

		public bool AddSLMAdGroupsDeniedFile(string sADGroup)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_ADGROUPSDENIEDFILE(SLM_ADGROUPSDENIEDFILE_Idn, ADGROUPGUID) VALUES (0, ?)";
			else
				sCmd="INSERT INTO SLM_ADGROUPSDENIEDFILE(ADGROUPGUID) VALUES (?)";
			return this.Execute_Param(sCmd, new string[]{"ADGROUPGUID"}, new string[]{sADGroup});
		}

		/// <summary>
		/// NOT TO BE REFERRED TO BY USERS
		/// Adds a node to the ActiveDirectory Cache
		/// </summary>
		public int AddSLMADObject(string sObjectGUID, 
			string sDistinguishedName,
			string sName,
			string sObjPath, 
			int iIsSecurityGroup, 
			int iGroupType, 
			int iClassType, 
			int iIsGroup, 
			int iIsOU, 
			int iIsContainer, 
			int iIsBuiltinDomain, 
			int iIsComputer, 
			int iIsDomainDNS, 
			string sParentDistinguishedName)
		{
			int iIdn=QuabeRex.NOT_EXIST;
			string sCmd="";
			// The integer flags and type codes are formatted into the VALUES list. Only the five
			// string values bind to the ? placeholders, and their order must match the names and
			// values arrays passed below.
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_ADObject(SLM_ADObject_Idn, ObjectGUID, DistinguishedName, Name, ObjPath, "+
					" IsSecurityGroup, GroupType, ClassType, IsGroup, "+
					" IsOU, IsContainer, IsBuiltinDomain, IsComputer, IsDomainDNS, ParentDistinguishedName) "+
					"VALUES (0, ?, ?, ?, ?, "+iIsSecurityGroup.ToString()+", "+iGroupType.ToString()+", "+iClassType.ToString()+", "+iIsGroup.ToString()+", "+
					iIsOU.ToString() +", "+iIsContainer.ToString() +", "+iIsBuiltinDomain.ToString() +", "+iIsComputer.ToString() +", "+iIsDomainDNS.ToString() +", ?)";
			else
				sCmd="INSERT INTO SLM_ADObject(ObjectGUID, DistinguishedName, Name, ObjPath, "+
					" IsSecurityGroup, GroupType, ClassType, IsGroup, "+
					" IsOU, IsContainer, IsBuiltinDomain, IsComputer, IsDomainDNS, ParentDistinguishedName) "+
					"VALUES (?, ?, ?, ?, "+iIsSecurityGroup.ToString()+", "+iGroupType.ToString()+", "+iClassType.ToString()+", "+iIsGroup.ToString()+", "+
					iIsOU.ToString() +", "+iIsContainer.ToString() +", "+iIsBuiltinDomain.ToString() +", "+iIsComputer.ToString() +", "+iIsDomainDNS.ToString() +", ?)";
			if(this.Execute_Param(sCmd, 
				new string[]{"ObjectGUID", "DistinguishedName", "Name", "ObjPath", "ParentDistinguishedName"}, 
				new string[] {sObjectGUID, sDistinguishedName, sName, sObjPath, sParentDistinguishedName} ))
			{
				// The key is read back as the largest key stored for this ObjectGUID. If the GUID
				// was cached before, the newest row's key is returned. As with the insert, a
				// failed insert leaves the result at NOT_EXIST.
				sCmd=sCmd="SELECT MAX(SLM_ADObject_Idn) FROM SLM_ADObject WHERE ObjectGUID = ?";
				iIdn=Convert.ToInt32( this.Get_Single_Value_Param(sCmd, "ObjectGUID", sObjectGUID));
			}
			return iIdn;
		}

		/// <summary>
		/// Records one membership of the cached object iSelfIdn by storing the distinguished name
		/// it belongs to. Each call adds a row, with no duplicate check.
		/// </summary>
		public bool AddSLMAdMemberOf(int iSelfIdn, string sMemberOf)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_ADMemberof(SLM_ADMemberof_Idn, MySelf_Idn, MemberOfDistinguishedName) VALUES "+
					"(0, "+iSelfIdn.ToString()+", ?)";
			else
				sCmd="INSERT INTO SLM_ADMemberof(MySelf_Idn, MemberOfDistinguishedName) VALUES "+
					"("+iSelfIdn.ToString()+", ?)";
			return this.Execute_Param(sCmd, new string[]{"MemberOfDistinguishedName"}, new string[]{sMemberOf});
		}

		/// <summary>
		/// Marks a product as having AD-group deny rules. The product key is the only value and is
		/// written into the SQL text, so it runs through Execute_Statement without parameters.
		/// </summary>
		public bool AddSLMAppDeniedByADGroup(int iProdIdn)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_APPDENIEDBYADGROUP(SLM_APPDENIEDBYADGROUP_Idn, PRODUCT_Idn) VALUES (0, "+iProdIdn.ToString()+")";
			else
				sCmd="INSERT INTO SLM_APPDENIEDBYADGROUP(PRODUCT_Idn) VALUES ("+iProdIdn.ToString()+")";
			return this.Execute_Statement(sCmd);
		}

		public bool AddSLMAppDeniedByLDGroup(int iProdIdn)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_APPDENIEDBYLDGROUP(SLM_APPDENIEDBYLDGROUP_Idn, PRODUCT_Idn) VALUES (0, "+iProdIdn.ToString()+")";
			else
				sCmd="INSERT INTO SLM_APPDENIEDBYLDGROUP(PRODUCT_Idn) VALUES ("+iProdIdn.ToString()+")";
			return this.Execute_Statement(sCmd);
		}

		public bool AddSLMDeniedFilesByADGroup(string sADGuid, int iFileIdn)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_DENIEDFILESBYADGROUP(SLM_DENIEDFILESBYADGROUP_Idn, ADGROUPGUID, FileInfo_Idn) VALUES (0, ?, "+iFileIdn.ToString()+")";
			else
				sCmd="INSERT INTO SLM_DENIEDFILESBYADGROUP(ADGROUPGUID, FileInfo_Idn) VALUES (?, "+iFileIdn.ToString()+")";
			return this.Execute_Param(sCmd, new string[]{"ADGROUPGUID"}, new string[] {sADGuid});
		}

		/// <summary>
		/// Both keys are integers, so the whole statement is built as text. The LD group is
		/// identified by an int here, while the AD variant takes a GUID string.
		/// </summary>
		public bool AddSLMDeniedFilesByLDGroup(int iLDGuid, int iFileIdn)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_DENIEDFILESBYLDGROUP(SLM_DENIEDFILESBYLDGROUP_Idn, LDGROUPGUID, FileInfo_Idn) "+
					"VALUES (0, "+iLDGuid.ToString()+", "+iFileIdn.ToString()+")";
			else
				sCmd="INSERT INTO SLM_DENIEDFILESBYLDGROUP(LDGROUPGUID, FileInfo_Idn) VALUES ("+iLDGuid.ToString()+", "+iFileIdn.ToString()+")";
			return this.Execute_Statement(sCmd);
		}

		public bool AddSLMLDGroupDenied(int iProd, int iLDGroup)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_LDGROUPDENIED(SLM_LDGROUPDENIED_Idn, PRODUCT_Idn, LDGROUPID) VALUES (0, "+iProd.ToString()+", "+iLDGroup.ToString()+")";
			else
				sCmd="INSERT INTO SLM_LDGROUPDENIED(PRODUCT_Idn, LDGROUPID) VALUES ("+iProd.ToString()+", "+iLDGroup.ToString()+")";
			return this.Execute_Statement(sCmd);
		}

		public bool AddSLMLDGroupsDeniedFile(int iLDGroup)
		{
			string sCmd="";
			if(this.IsOracle)
				sCmd="INSERT INTO SLM_LDGROUPSDENIEDFILE(SLM_LDGROUPSDENIEDFILE_Idn, LDGROUPID) VALUES (0, "+iLDGroup.ToString()+")";
			else
				sCmd="INSERT INTO SLM_LDGROUPSDENIEDFILE(LDGROUPID) VALUES ("+iLDGroup.ToString()+")";
			return this.Execute_Statement(sCmd);
		}

		
		#region StaticLists
		public bool HasStaticList(SingleAttribute sa)
		{
			return this.HasStaticList(sa.RelIdn);
		}

		/// <summary>
		/// Reports whether any static list row exists for the attribute relation. An empty or null
		/// first value is treated as no list.
		/// </summary>
		public bool HasStaticList(int iRelIdn)
		{
			string sCmd="SELECT METAOBJATTRRELATIONS_IDN FROM AM_STATICLISTS WHERE METAOBJATTRRELATIONS_IDN = "+iRelIdn.ToString();
			string sSingle=this.Get_SingleValue(sCmd);
			if(sSingle==null || sSingle.Length==0)
				return false;
			else
				return true;
		}

		public string[] GetStaticListValues(SingleAttribute sa)
		{
			return this.GetStaticListValues(sa.RelIdn);
		}

		/// <summary>
		/// Values come back sorted by LISTVALUE, in whatever form Get_MultipleValues returns them.
		/// </summary>
		public string[] GetStaticListValues(int iRelIdn)
		{
			string sCmd="SELECT LISTVALUE FROM AM_STATICLISTS WHERE METAOBJATTRRELATIONS_IDN = "+iRelIdn.ToString()+" ORDER BY LISTVALUE";
			return this.Get_MultipleValues(sCmd);
		}

		
		/// <summary>
		/// No database call: an attribute counts as a global list whenever its ForeignRelationship
		/// is positive.
		/// </summary>
		public bool IsGlobalList(SingleAttribute sa)
		{
			return (sa.ForeignRelationship>0);
		}

		public string[] GetGlobalListValues(SingleAttribute sa)
		{
			return this.GetGlobalListValues(sa.RelIdn);
		}


		/// <summary>
		/// Finds the key attribute of the related source object and returns its distinct values as
		/// strings, taken from the first column of each row. Returns null, not an empty array, when
		/// there is no source attribute or it has no values.
		/// </summary>
		public string[] GetGlobalListValues(int iRelIdn)
		{

			string[] rv=null;
			SingleAttribute saSource=this.GetKeyAttributeForGlobalListFromSource(iRelIdn);
			if(saSource!=null)
			{
				System.Data.DataTable dt=saSource.GetDistinctValues();
				if(dt!=null && dt.Rows.Count>0)
				{

					rv=new string[dt.Rows.Count];
					for(int i=0; i<dt.Rows.Count; i++)
						rv[i]=dt.Rows[i][0].ToString();
				}
			}
			return rv;
		}

		/// <summary>
		/// The inner query reads the foreign relationship of iRelIdn. The outer query picks the
		/// attribute relation flagged ISKEY = 1 within that relationship, and its key builds the
		/// returned SingleAttribute.
		/// </summary>
		public SingleAttribute GetKeyAttributeForGlobalListFromSource(int iRelIdn)
		{
			string sCmd=
				"SELECT METAOBJATTRRELATIONS_IDN FROM METAOBJATTRRELATIONS \r\n"+
				"                WHERE ISKEY = 1 AND METAOBJRELATIONS_IDN = \r\n"+
				"                    (SELECT FOREIGNRELATIONSHIP_IDN FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN = "+iRelIdn.ToString()+")";
			SingleAttribute rv=null;
			try
			{
				// Any failure here, whether the conversion or the SingleAttribute constructor, is
				// swallowed and leaves the result null.
				int iIdn=Convert.ToInt32(this.Get_SingleValue(sCmd));
				rv=new SingleAttribute(this, iIdn);
			}
			catch
			{
				//Assume it did not work
			}
			return rv;
		}

		/// <summary>
		/// Maps a display value back to its row key in the source table. With source Table X and
		/// Column Y, the command is SELECT X_IDN FROM X WHERE Y = ?. Returns NOT_EXIST when there
		/// is no source or the lookup throws.
		/// </summary>
		public int GetIDForGlobalListValue(SingleAttribute sa, string sValue)
		{
			SingleAttribute saSource=this.GetKeyAttributeForGlobalListFromSource(sa.RelIdn);
			int rv=QuabeRex.NOT_EXIST;
			if(saSource!=null)
			{
				string sCmd="SELECT "+saSource.Table+"_IDN FROM "+saSource.Table+" WHERE "+saSource.Column+" = ?";
				try
				{
					rv=Convert.ToInt32(this.Get_Single_Value_Param(sCmd, new string[]{saSource.Column}, new string[]{sValue}));
				}
				catch{}
			}
			return rv;
		}

		/// <summary>
		/// Does the reverse of GetIDForGlobalListValue. It returns an empty string when there is no
		/// source attribute or sID does not parse as an int, and otherwise whatever Get_SingleValue
		/// yields.
		/// </summary>
		public string GetGlobalListValueForID(SingleAttribute sa, string sID)
		{
			SingleAttribute saSource=this.GetKeyAttributeForGlobalListFromSource(sa.RelIdn);
			string rv="";
			int iID;
			if(saSource!=null && int.TryParse(sID, out iID))
			{
				string sCmd="SELECT "+saSource.Column+" FROM "+saSource.Table+" WHERE "+saSource.Table+"_IDN = "+iID.ToString();
				rv=this.Get_SingleValue(sCmd);
			}
			return rv;
		}

		#endregion StaticLists

		#region Queries

		/// <summary>
		/// Inserts the query and returns its new key, found again by Name. Returns NOT_EXIST for a
		/// null query, a failed insert or a failed read-back.
		/// </summary>
		public int AddMPQuery(MPQuery query)
		{
			int rv;
			string sCmd;
			if(query==null)
				rv=QuabeRex.NOT_EXIST;
			else
			{
				sCmd="INSERT INTO MP_QUERY(Name, QueryString) VALUES(?, ?)";
				if(this.IsOracle)
					sCmd="INSERT INTO MP_QUERY(MP_Query_Idn, Name, QueryString) VALUES(0, ?, ?)";

				if(this.Execute_Param(sCmd, new string[] {"Name", "QueryString"}, new string[] {query.Name, query.QueryString}))
				{
					// The new row is found by its name, so the key returned depends on how names
					// are stored in MP_Query.
					sCmd="SELECT MP_Query_Idn FROM MP_Query WHERE Name = ?";
					try
					{
						rv=System.Convert.ToInt32(this.Get_Single_Value_Param(sCmd, "Name", query.Name));
					}
					catch
					{
						rv=QuabeRex.NOT_EXIST;
					}
				}
				else
				{
					rv=QuabeRex.NOT_EXIST;
				}
			}
			return rv;
		}

		/// <summary>
		/// Removes the group-membership rows that reference the query before the query row itself.
		/// If the first delete fails, it stops there and the query row is kept.
		/// </summary>
		public bool DeleteMPQuery(MPQuery query)
		{
			if(query==null || query.Idn==QuabeRex.NOT_EXIST)
				return false;
			string sCmd="DELETE FROM MP_AC_Groups_MemsQuery WHERE MP_Query_Idn = "+query.Idn.ToString();
			if(!this.Execute_Statement(sCmd))
				return false;

			sCmd="DELETE FROM MP_Query WHERE MP_Query_Idn = "+query.Idn.ToString();
			return this.Execute_Statement(sCmd);
		}

		public MPQuery GetMPQuery(int iIdn)
		{
			string sCmd="SELECT * FROM MP_Query WHERE MP_Query_Idn = "+iIdn.ToString();
			DataTable dt=this.Get_TableValues(sCmd);
			if(dt!=null && dt.Rows.Count>0)
				return new MPQuery(dt.Rows[0]);
			else
				return null;
		}

		public MPQuery GetMPQuery(string sName)
		{
			string sCmd="SELECT * FROM MP_Query WHERE Name = ?";
			DataTable dt=this.Get_TableValues_Param(sCmd, "Name", sName);
			if(dt!=null && dt.Rows.Count>0)
				return new MPQuery(dt.Rows[0]);
			else
				return null;
		}

		public MPQuery[] GetAllMPQueries()
		{
			string sCmd="SELECT * FROM MP_Query ORDER BY Name";
			DataTable dt=this.Get_TableValues(sCmd);
			if(dt!=null && dt.Rows.Count>0)
			{
				MPQuery[] rv=new MPQuery[dt.Rows.Count];
				for(int i=0; i<dt.Rows.Count; i++)
					rv[i]=new MPQuery(dt.Rows[i]);
				return rv;
			}
			else
				return null;
		}

		/// <summary>
		/// Inserts a query whose Idn is NOT_EXIST and updates any other by its key. It returns the
		/// same instance on success and null on failure.
		/// </summary>
		public MPQuery UpdateMPQuery(MPQuery query)
		{
			if(query==null)
				return null;
			else if(query.Idn==QuabeRex.NOT_EXIST)
			{
				int iNewIdn=this.AddMPQuery(query);
				if(iNewIdn==QuabeRex.NOT_EXIST)
					return null;
				else
				{
					// The caller's object is modified in place, so it keeps its new key for later
					// updates.
					query.Idn=iNewIdn;
					return query;
				}
			}
			else
			{
				string sCmd="UPDATE MP_Query SET Name = ?, QueryString = ? WHERE MP_Query_Idn = "+query.Idn.ToString();
				if(this.Execute_Param(sCmd, new string[] {"Name", "QueryString"}, new string[] {query.Name, query.QueryString}))
					return query;
				else
					return null;
			}
		}

		#endregion Queries

		#region ConsoleExtender


		public ConsoleExtenderEntry[] GetAllConsoleExtenderEntries()
		{
			string sCmd="SELECT * FROM MP_ConsoleExtender ORDER BY GroupName, DisplayName";
			DataTable dt=this.Get_TableValues(sCmd);
			if(dt==null || dt.Rows.Count==0)
				return null;
			else
			{
				ConsoleExtenderEntry[] rv=new ConsoleExtenderEntry[dt.Rows.Count];
				for(int i=0; i<dt.Rows.Count; i++)
					rv[i]=new ConsoleExtenderEntry(dt.Rows[i]);
				return rv;
			}
		}

		public ConsoleExtenderEntry[] GetAllConsoleExtenderEntriesForProduct(LDPRODUCT prod)
		{
			return this.GetAllConsoleExtenderEntriesForProduct(prod, CEENABLED.ALL);
		}

		/// <summary>
		/// ALL adds no filter. DISABLED keeps only rows with EnabledAction 0. ENABLED also keeps
		/// rows where EnabledAction is NULL, so rows with no value count as enabled. Returns null
		/// when nothing matches.
		/// </summary>
		public ConsoleExtenderEntry[] GetAllConsoleExtenderEntriesForProduct(LDPRODUCT prod, SingleDatabase.CEENABLED status)
		{
			string sCmd="SELECT * FROM MP_ConsoleExtender WHERE Product = "+((int)prod).ToString();
			if(status==CEENABLED.DISABLED)
				sCmd+=" AND EnabledAction = 0";
			else if(status == CEENABLED.ENABLED)
				sCmd+=" AND (EnabledAction IS NULL OR EnabledAction = 1)";
			sCmd+=" ORDER BY DisplayOrder";
			DataTable dt=this.Get_TableValues(sCmd);
			if(dt==null || dt.Rows.Count==0)
				return null;
			else
			{
				ConsoleExtenderEntry[] rv=new ConsoleExtenderEntry[dt.Rows.Count];
				for(int i=0; i<dt.Rows.Count; i++)
					rv[i]=new ConsoleExtenderEntry(dt.Rows[i]);
				return rv;
			}
		}

		/// <summary>
		/// Returns one more than the largest DisplayOrder. If the maximum is 7 the result is 8, and
		/// if the conversion throws, rv stays 0 and the result is 1.
		/// </summary>
		public int GetConsoleExtenderNextDisplayOrder()
		{
			int rv=0;
			string sCmd="SELECT MAX(DisplayOrder) FROM MP_ConsoleExtender";
			try
			{
				rv=Convert.ToInt32(this.Get_SingleValue(sCmd));
			}
			catch{}
			return ++rv;
		}

		/// <summary>
		/// entry must not be null, since its fields are read while the SQL is built. Returns the
		/// stored entry reloaded from the table, or null if the insert or the read-back fails.
		/// </summary>
		public ConsoleExtenderEntry AddConsoleExtenderEntry(ConsoleExtenderEntry entry)
		{
			string sCmd="INSERT INTO MP_ConsoleExtender(Product, DisplayName, GroupName, Executable, CmdLine, Separator, QueryString, DisplayOrder, EnabledAction) Values(";
			if(this.IsOracle)
				sCmd="INSERT INTO MP_ConsoleExtender(MP_ConsoleExtender_Idn, Product, DisplayName, GroupName, Executable, CmdLine, Separator, QueryString, DisplayOrder, EnabledAction) Values(0, ";
			// Product, DisplayOrder and Enabled are formatted into the text, with Enabled written
			// as 1 or 0. The six ? placeholders bind in the order of the arrays below, so the
			// columns and the arrays must change together.
			sCmd+=((int)entry.Product).ToString()+", ?, ?, ?, ?, ?, ?, "+entry.DisplayOrder.ToString()+", "+(entry.Enabled? "1":"0")+")";

			if(this.Execute_Param(sCmd, 
				new string[]{"DisplayName", "GroupName", "Executable", "CmdLine", "Separator", "QueryString"},
				new string[]{entry.DisplayName, entry.GroupName, entry.Executable, entry.CmdLine, entry.Separator, entry.Query}))
			{
				// The key read back is the largest in the whole table, not one tied to this
				// entry's values.
				sCmd="SELECT MAX(MP_ConsoleExtender_Idn) FROM MP_ConsoleExtender";
				try
				{
					int iIdn=Convert.ToInt32(this.Get_SingleValue(sCmd));
					return this.GetConsoleExtenderEntry(iIdn);
				}
				catch
				{
					return null;
				}
			}
			else
				return null;
		}

		public ConsoleExtenderEntry GetConsoleExtenderEntry(int iIdn)
		{
			string sCmd="SELECT * FROM MP_ConsoleExtender WHERE MP_ConsoleExtender_Idn = "+iIdn.ToString();
			DataTable dt=this.Get_TableValues(sCmd);
			if(dt==null || dt.Rows.Count==0)
				return null;
			else
				return new ConsoleExtenderEntry(dt.Rows[0]);
		}

		/// <summary>
		/// Overwrites every editable column of the row whose key is entry.Idn. The six string
		/// values bind to the ? placeholders in the same order as in the insert.
		/// </summary>
		public bool UpdateConsoleExtenderEntry(ConsoleExtenderEntry entry)
		{
			string sCmd="UPDATE MP_ConsoleExtender SET Product = "+((int)entry.Product).ToString();
			sCmd+=", DisplayName = ?, GroupName = ?, Executable = ?, CmdLine = ?, Separator = ?, QueryString = ?";
			sCmd+=", DisplayOrder = "+entry.DisplayOrder.ToString();
			sCmd+=", EnabledAction = "+(entry.Enabled?"1":"0");
			sCmd+=" WHERE MP_ConsoleExtender_Idn = "+entry.Idn.ToString();
			return this.Execute_Param(sCmd,
				new string[]{"DisplayName", "GroupName", "Executable", "CmdLine", "Separator", "QueryString"},
				new string[]{entry.DisplayName, entry.GroupName, entry.Executable, entry.CmdLine, entry.Separator, entry.Query});
		}

		public bool DeleteConsoleExtenderEntry(ConsoleExtenderEntry entry)
		{
			return this.DeleteConsoleExtenderEntry(entry.Idn);
		}

		public bool DeleteConsoleExtenderEntry(int iIdn)
		{
			string sCmd="DELETE FROM MP_ConsoleExtender WHERE MP_ConsoleExtender_Idn = "+iIdn.ToString();
			return this.Execute_Statement(sCmd);
		}

		/// <summary>
		/// Any status other than ENABLED, including ALL, writes 0. Every row with that DisplayName
		/// is changed.
		/// </summary>
		public bool SetConsoleExtenderEntryEnable(string sName, SingleDatabase.CEENABLED status)
		{
			string sCmd="UPDATE MP_ConsoleExtender SET EnabledAction = "+( status==CEENABLED.ENABLED? "1": "0")+
				" WHERE DisplayName = ?";
			return this.Execute_Param(sCmd, "DisplayName", sName);
		}

		#endregion ConsoleExtender

		#region AgentBehavior

		public int GetAgentBehaviorIdn(string sName)
		{
			string sCmd="SELECT AgentBehavior_Idn FROM AgentBehavior WHERE Name = ?";
			int rv=QuabeRex.NOT_EXIST;
			try
			{
				rv=Convert.ToInt32(this.Get_Single_Value_Param(sCmd, "Name", sName));
			}
			catch{}
			return rv;
		}

		/// <summary>
		/// Only the name STANDARD PUSH DISTRIBUTION, matched without regard to case, is swapped for
		/// its localized form, and only for the language codes listed. Any other name or language
		/// is looked up unchanged. sName must not be null.
		/// </summary>
		public int GetAgentBehaviorIdnLang(string sName)
		{
			string sLang=LDMS.Language;
			switch(sName.ToUpper())
			{
				case "STANDARD PUSH DISTRIBUTION":
					switch(sLang)
					{
						case "CHS":
							sName="标准推方式分发";
							break;
						case "CHT":
							sName="標準推方式分發";
							break;
						case "DEU":
							sName="Push-Standardverteilung";
							break;
						case "ESP":
							sName="Distribución por envío estándar";
							break;
						case "FRA":
							sName="Distribution en mode Push standard";
							break;
						case "JPN":
							sName="標準プッシュ配布";
							break;
						case "KOR":
							sName="표준 밀어넣기 배포";
							break;
						case "PTB":
							sName="Distribuição por envio padrão";
							break;
					}
					break;
				default:
					break;
			}
			return this.GetAgentBehaviorIdn(sName);
		}
		#endregion AgentBehavior

		#region PermissionGroup
		/// <summary>
		/// Maps a group's Id to its row key, returning NOT_EXIST whenever the lookup or its
		/// conversion throws.
		/// </summary>
		public int GetPermissionGroup(int iID)
		{
			string sCmd="SELECT PermissionGroup_Idn FROM PermissionGroup WHERE Id= "+iID.ToString();
			try
			{
				return Convert.ToInt32(this.Get_SingleValue(sCmd));
			}
			catch
			{
				return QuabeRex.NOT_EXIST;
			}
		}

		/// <summary>
		/// Returns the existing key for iID, or inserts the group and reads its key back. The group
		/// is matched by Id alone, so an existing row keeps its old Name.
		/// </summary>
		public int AddPermissionGroup(string sName, int iID)
		{
			int rv=this.GetPermissionGroup(iID);
			if(rv==QuabeRex.NOT_EXIST)
			{
				string sCmd="INSERT INTO PermissionGroup(Name, Id) VALUES (?, "+iID.ToString()+")";
				if(this.Execute_Param(sCmd, "Name", sName))
					rv=this.GetPermissionGroup(iID);
			}
			return rv;
		}

		#endregion PermissionGroup

		#region PermissionDefinition
		public int GetPermissionDefinition(int iID)
		{
			string sCmd="SELECT PermissionDefinition_Idn FROM PermissionDefinition WHERE ID="+iID.ToString();
			try
			{
				return Convert.ToInt32(this.Get_SingleValue(sCmd));
			}
			catch
			{
				return QuabeRex.NOT_EXIST;
			}
		}

		/// <summary>
		/// Like AddPermissionGroup, it matches on Id only, so iGroupID and sName are used only when
		/// a new row is inserted.
		/// </summary>
		public int AddPermissionDefinition(string sName, int iGroupID, int iID)
		{
			int rv=this.GetPermissionDefinition(iID);
			if(rv==QuabeRex.NOT_EXIST)
			{
				string sCmd="INSERT INTO PermissionDefinition(Name, Id, PermissionGroup_Idn) VALUES (?, "+iID.ToString()+", "+iGroupID.ToString()+")";
				if(this.Execute_Param(sCmd, "Name", sName))
					rv=this.GetPermissionDefinition(iID);
			}
			return rv;
		}
		#endregion PermissionDefinition

		#region PermissionDefinitionRight
		/// <summary>
		/// Translates the LDRIGHT enum value into its LDRight row key through the Id column.
		/// Returns NOT_EXIST if that fails.
		/// </summary>
		public int GetLDRight(LDRIGHT ldr)
		{
			int rv=QuabeRex.NOT_EXIST;
			string sCmd="SELECT LDRight_Idn FROM LDRight WHERE Id = "+((int)ldr).ToString();
			try
			{
				rv=Convert.ToInt32(this.Get_SingleValue(sCmd));
			}
			catch
			{
			}
			return rv;
		}

		public int GetPermissionDefinitionRight(int iPerDef, int iLDRight)
		{
			string sCmd="SELECT PermissionDefinitionRight_Idn FROM PermissionDefinitionRight WHERE "+
				"PermissionDefinition_Idn ="+iPerDef.ToString()+" AND LDRight_Idn = "+iLDRight.ToString();
			try
			{
				return Convert.ToInt32(this.Get_SingleValue(sCmd));
			}
			catch
			{
				return QuabeRex.NOT_EXIST;
			}
		}

		/// <summary>
		/// Returns the link between a definition and a right, creating it if needed. The lookup
		/// first means repeated calls return the same key rather than adding duplicates.
		/// </summary>
		public int AddPermissionDefinitionRight(int iPerDef, int iLDRight)
		{
			int rv=GetPermissionDefinitionRight(iPerDef, iLDRight);
			if(rv==QuabeRex.NOT_EXIST)
			{
				string sCmd="INSERT INTO PermissionDefinitionRight(PermissionDefinition_Idn, LDRight_Idn) VALUES("+iPerDef.ToString()+", "+iLDRight.ToString()+")";
				if(this.Execute_Statement(sCmd))
					rv=this.GetPermissionDefinitionRight(iPerDef, iLDRight);
			}
			return rv;
		}
		#endregion PermissionDefinitionRight

		#region Permission
		public int GetPermission(int iPerDef)
		{
			string sCmd="SELECT Permission_Idn FROM Permission WHERE PermissionDefinition_Idn = "+iPerDef.ToString();
			int rv=QuabeRex.NOT_EXIST;
			try
			{
				rv=Convert.ToInt32(this.Get_SingleValue(sCmd));
			}
			catch
			{
			}
			return rv;
		}

		/// <summary>
		/// Unlike the other add methods, this one does not look for an existing row, so each call
		/// adds a new Permission for the definition.
		/// </summary>
		public int  AddPermission(int iPerDef)
		{
			string sCmd="INSERT INTO Permission(PermissionDefinition_Idn) VALUES ("+iPerDef.ToString()+")";
			int rv=QuabeRex.NOT_EXIST;
			if(this.Execute_Statement(sCmd))
			{
				try
				{
					// The key returned is the largest one for this definition, which is the row
					// just inserted unless another was added in between.
					rv=Convert.ToInt32(this.Get_SingleValue("SELECT MAX(Permission_Idn) FROM Permission WHERE PermissionDefinition_Idn = "+iPerDef.ToString()));
				}
				catch
				{}
			}
			return rv;
		}

		/// <summary>
		/// sees if a permission definition is in a custom group
		/// </summary>
		public bool IsPermissionDefInGroup(int iGroupIdn, int iPerDef)
		{
			// The query joins the definition to its Permission rows and checks whether any of them
			// is listed as a member of the custom group through Member_Idn.
			string sCmd=
				"SELECT DISTINCT A.Permission_Idn FROM Permission A, CustomGroupPermission B, PermissionDefinition C "+
				"WHERE B.CustomGroup_Idn = "+iGroupIdn.ToString()+" AND A.PermissionDefinition_Idn = C.PermissionDefinition_Idn "+
				"AND C.PermissionDefinition_Idn = "+iPerDef.ToString()+" AND A.Permission_Idn = B.Member_Idn";
			bool rv=false;
			try
			{
				int iIdn=Convert.ToInt32(this.Get_SingleValue(sCmd));
				rv=true;
			}
			catch
			{
				//Catch silent error - if returns no rows it will throw the error.
			}
			return rv;
		}

		#endregion Permission

		#region PermissionRight
		public int GetPermissionRight(int iPerm, int iLDRight)
		{
			int rv=QuabeRex.NOT_EXIST;
			string sCmd="SELECT PermissionRight_Idn FROM PermissionRight WHERE Permission_Idn = "+iPerm.ToString()+" AND LDRight_Idn = "+iLDRight.ToString();
			try
			{
				rv=Convert.ToInt32(this.Get_SingleValue(sCmd));
			}
			catch
			{
			}
			return rv;
		}

		/// <summary>
		/// Get-then-insert, as with the other permission tables: the existing key for this
		/// permission and right is returned if present. Otherwise the link is inserted and read
		/// back, and the result is NOT_EXIST if the insert fails.
		/// </summary>
		public int AddPermissionRight(int iPerm, int iLDRight)
		{
			int rv=this.GetPermissionRight(iPerm, iLDRight);
			if(rv==QuabeRex.NOT_EXIST)
			{
				string sCmd="INSERT INTO PermissionRight(Permission_Idn, LDRight_idn) VALUES("+iPerm.ToString()+", "+iLDRight.ToString()+")";
				if(this.Execute_Statement(sCmd))
					rv=this.GetPermissionRight(iPerm, iLDRight);
			}
			return rv;
		}
		#endregion PermissionRight
	}
}
