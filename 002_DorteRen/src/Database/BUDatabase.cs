/*
 * Keeps a tree of business units for each organization type in five MP_BU_ tables, and offers the
 * reads, inserts, renames and cascading deletes over them, all as SQL sent through the inherited
 * SingleDatabase helpers. Building an instance connects at once and throws unless each table
 * answers a probe query. Units link to their parent through Parent_Idn, where 0 marks the top, and
 * each unit points at a level row of its own type. Value rows hang off units by MP_BU_Maps_Idn.
 * New keys come from MAX plus one on the target table, except the fixed key 1 of the untyped field
 * row. The cascading deletes remove value rows before the unit rows they reference, and unit rows
 * before levels, fields and types.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;
using Microsoft.Win32;

namespace DorteRen.Database
{
	public class BUDatabase : SingleDatabase
	{
		/// <summary>
		/// Builds month/day/year hour:minute:second from the local clock with no zero padding, so
		/// 21:05:07 comes out as "21:5:7".
		/// </summary>
		public string GetNow()
		{
			DateTime dtTime = DateTime.Now;
			return dtTime.Month.ToString() + "/" + dtTime.Day.ToString() + "/" + dtTime.Year.ToString() + " " +
				dtTime.Hour.ToString() + ":" + dtTime.Minute.ToString() + ":" + dtTime.Second.ToString();					
		}

		/// <summary>
		/// Resource message that AddValue stores in m_LastError when the value already exists in
		/// the same organization type and overwriting is off.
		/// </summary>
		public static string DUPLICATE_ERROR = DorteRen.Database.Properties.Resources.The_value_already_exists_for; 

		/// <summary>
		/// Connects during construction, so a connection string for a database without the five
		/// tables throws ArgumentException here.
		/// </summary>
		public BUDatabase(string sConString) : base(sConString)
		{
			Connect();
		}

		/// <summary>
		/// The result of base.Connect is ignored. Success is judged only by ValidateDB, and a
		/// failure throws instead of returning false.
		/// </summary>
		public override bool Connect()
		{
			base.Connect();
			if (!ValidateDB())
				throw new ArgumentException(DorteRen.Database.Properties.Resources.This_is_not_valid_business, "sConString");

			return true;		
		}

		/// <summary>
		/// Each probe names the columns the rest of the class reads, so only whether
		/// Execute_Statement succeeds matters. The key = 0 filter means no rows are needed, and the
		/// first table that fails stops the check.
		/// </summary>
		private bool ValidateDB()
		{
			//Check whether the Fields table exists.
			string sQuery = "SELECT MP_BU_Fields_Idn, MP_BU_OrgType_Idn, FieldName FROM MP_BU_Fields WHERE MP_BU_Fields_Idn = 0";
			if (!Execute_Statement(sQuery))
				return false;

			//Check whether the Levels table exists.
			sQuery = "SELECT MP_BU_Levels_Idn, LevelName FROM MP_BU_Levels WHERE MP_BU_Levels_Idn = 0";
			if (!Execute_Statement(sQuery))
				return false;

			//Check whether the Map_Values table exists.
			sQuery = "SELECT MP_BU_Map_Values_Idn, MP_BU_Maps_Idn, Value FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn = 0";
			if (!Execute_Statement(sQuery))
				return false;

			sQuery = "SELECT MP_BU_Maps_Idn, MP_BU_Levels_Idn, MP_BU_OrgType_Idn, BUName, Parent_Idn, Imported, LastImported FROM MP_BU_Maps WHERE MP_BU_Maps_Idn = 0";
			if (!Execute_Statement(sQuery))
				return false;

			//Check whether the Org Type table exists.
			sQuery = "SELECT MP_BU_OrgType_Idn, TypeName FROM MP_BU_OrgType WHERE MP_BU_OrgType_Idn = 0";
			if (!Execute_Statement(sQuery))
				return false;
			return true;
		}

		/// <summary>
		/// Uses organization type 1 as the default.
		/// </summary>
		public OrgLevel[] GetOrgLevels()
		{
			return GetOrgLevels(1);
		}

		public OrgLevel[] GetOrgLevels(int iOrgType)
		{
			// Returns one OrgLevel per level row of the type in key order, or null when there are
			// none (see BuildLevels).
			string sQuery = "SELECT * FROM MP_BU_Levels WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + " ORDER BY MP_BU_Levels_Idn";
			DataTable dt = Get_TableValues(sQuery);
			return BuildLevels(dt);
		}

		/// <summary>
		/// Runs the same query as GetOrgLevels but hands back the raw table.
		/// </summary>
		public DataTable GetOrgLevelsAsDataTable(int iOrgType)
		{
			string sQuery = "SELECT * FROM MP_BU_Levels WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + " ORDER BY MP_BU_Levels_Idn";
			return Get_TableValues(sQuery);
		}

		/// <summary>
		/// Looks in organization type 1.
		/// </summary>
		public OrgUnit[] GetChildBUs(int iParentRel)
		{
			return GetChildBUs(1, iParentRel);
		}
		/// <summary>
		/// A parent of 0 lists the top-level units. Returns null rather than an empty array when
		/// there are no children. Each child costs one extra query to load its value rows, which go
		/// into the OrgUnit together with the unit row.
		/// </summary>
		public OrgUnit[] GetChildBUs(int iOrgType, int iParentRel)
		{
			string sQuery = "SELECT * FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + " AND Parent_Idn = " + iParentRel.ToString() + " ORDER BY BUName";
			DataTable dt = Get_TableValues(sQuery);
			if (dt == null)
				return null;
			if (dt.Rows.Count == 0)
				return null;

			OrgUnit[] rels = new OrgUnit[dt.Rows.Count];
			sQuery = "SELECT MP_BU_Map_Values_Idn, MP_BU_Maps_Idn, Value FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn = ";
			for(int i=0; i<dt.Rows.Count; i++)
			{
				DataTable dtTemp = Get_TableValues(sQuery + dt.Rows[i]["MP_BU_Maps_Idn"].ToString());
				rels[i] = new OrgUnit(dt.Rows[i], dtTemp);
			}
			return rels;
		
		}

		/// <summary>
		/// Counts children across every organization type. Any failure of the query or the
		/// conversion reads as "no children".
		/// </summary>
		public bool BUHasChildren(int iMapID)
		{
			string sQuery = "SELECT COUNT(*) FROM MP_BU_Maps WHERE Parent_Idn = " + iMapID.ToString();
			int iCount = 0;
			try
			{
				iCount = Convert.ToInt32(Get_SingleValue(sQuery));
				return (iCount > 0);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Ids that do not convert to int become NOT_EXIST, which DeleteBU then treats as already
		/// gone. Returns null when there are no children.
		/// </summary>
		public int[] GetChildBUIdns(int iMapID)
		{
			string sQuery = "SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE Parent_Idn = " + iMapID.ToString();
			string[] sIdns = Get_MultipleValues(sQuery);
			if (sIdns == null)
				return null;
			else if (sIdns.Length == 0)
				return null;

			int[] iIdns = new int[sIdns.Length];
			for (int i = 0; i < iIdns.Length; i++)
			{
				try
				{
					iIdns[i] = Convert.ToInt32(sIdns[i]);
				}
				catch
				{
					iIdns[i] = NOT_EXIST;
				}
			}
			return iIdns;
		}

        /// <summary>
        /// Same as GetChildBUIdns, but limited to children of one organization type.
        /// </summary>
        public int[] GetChildBUIdnsForType(int iMapID, int iOrgType)
        {
            string sQuery = "SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE Parent_Idn = " + iMapID.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString();
            string[] sIdns = Get_MultipleValues(sQuery);
            if (sIdns == null)
                return null;
            else if (sIdns.Length == 0)
                return null;

            int[] iIdns = new int[sIdns.Length];
            for (int i = 0; i < iIdns.Length; i++)
            {
                try
                {
                    iIdns[i] = Convert.ToInt32(sIdns[i]);
                }
                catch
                {
                    iIdns[i] = NOT_EXIST;
                }
            }
            return iIdns;
        }

		/// <summary>
		/// Deletes depth first: all descendants, then this unit's values, then its row. Values go
		/// before the row because they reference it by MP_BU_Maps_Idn. A failing child returns
		/// false before this unit's own values and row are touched.
		/// </summary>
		public bool DeleteBU(int iMapID)
		{
            if (iMapID == NOT_EXIST)
                return true;
            
            	if (BUHasChildren(iMapID))
			{
				//If this BU has children, first delete those.
				int[] iChildIdns = GetChildBUIdns(iMapID);
				if (iChildIdns == null)
				{
					//Shouldn't happen, as we have already established that the BU has children.
				}
				else
				{
					for (int i = 0; i < iChildIdns.Length; i++)
					{
						if (!DeleteBU(iChildIdns[i]))
							return false;
					}
				}
			}

			//Next delete all values for this BU.
			if (!DeleteValuesForBU(iMapID))
				return false;

			//Next delete the node itself.
			string sQuery = "DELETE FROM MP_BU_Maps WHERE MP_BU_Maps_Idn = " + iMapID.ToString();
			return Execute_Statement(sQuery);
		}

		/// <summary>
		/// Level names shift down and the top level is the one removed. With max level 4, deleting
		/// level 2 copies the name of level 3 onto level 2 and the name of level 4 onto level 3. It
		/// then deletes the values and units at level 4, then the level 4 row. Units below the top
		/// keep their level rows, so only the names move. When iLevel is above the max, only that
		/// level row is deleted.
		/// </summary>
		public bool DeleteLevel(int iLevel, int iOrgType)
		{
			//Need to look up what max level is. Then:
			//	- if the level being deleted is not the max level:
			//		- move each level over [new level = old level - 1]
			//		- delete bu's for the max level
			//		- delete the mappings for the max level BU's
			//	- if the level being deleted is the max level
			//		- delete bu's
			//		- delete the mappings
			//		- delete the level
			string sQuery = "SELECT MAX(LevelA) FROM MP_BU_Levels WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString();
			int iMaxLevel = NOT_EXIST;
			try
			{
				iMaxLevel = Convert.ToInt32(Get_SingleValue(sQuery));
			}
			catch{}

			//Check if need to delete any bus.
			if (iMaxLevel >= iLevel)
			{
				int iOld = iLevel;

				// Walks upward one level at a time so each name is copied before the level above
				// is overwritten in turn.
				while(iMaxLevel > iLevel)
				{
					//Copy each level name over.
					CopyLevelName(iLevel + 1, iLevel, iOrgType);
					iLevel++;
				}
				
				// Puts back the requested level only for the loop's sake; the final delete uses
				// the max level set below.
				iLevel = iOld;

				//First, delete values for all bus at last level.
				sQuery = "DELETE FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn IN (SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE MP_BU_Levels_Idn = (SELECT MP_BU_Levels_Idn FROM MP_BU_Levels WHERE LevelA = " + iMaxLevel.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString() + "))";
				if (!Execute_Statement(sQuery))
					return false;

				//Next delete all the bus.
				sQuery = "DELETE FROM MP_BU_Maps WHERE MP_BU_Levels_Idn = (SELECT MP_BU_Levels_Idn FROM MP_BU_Levels WHERE LevelA = " + iMaxLevel.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString() + ")";
				if (!Execute_Statement(sQuery))
					return false;

				//Now turn back on the proper level.
				iLevel = iMaxLevel;
			}
			
			//Finally, delete the level.
			sQuery = "DELETE FROM MP_BU_Levels WHERE LevelA = " + iLevel.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString();
			return Execute_Statement(sQuery);
		}

		/// <summary>
		/// Works on level keys (MP_BU_Levels_Idn), not on level numbers. The name at iNew is read
		/// first because the next update overwrites it. For levels 5 "Region" and 6 "Site",
		/// SwapLevelName(5, 6) leaves 6 named "Region" and 5 named "Site".
		/// </summary>
		public bool SwapLevelName(int iOrg, int iNew)
		{
			//First, save the name of the new guy.
			string sQuery = "SELECT LevelName FROM MP_BU_Levels WHERE MP_BU_Levels_Idn = " + iNew.ToString();
			string sName = Get_SingleValue(sQuery);

			//Overwrite name wither the org name.
			sQuery = "UPDATE MP_BU_Levels SET LevelName = (SELECT LevelName FROM MP_BU_Levels WHERE MP_BU_Levels_Idn = " + iOrg.ToString() + ") WHERE MP_BU_Levels_Idn = " + iNew.ToString();
			if (!Execute_Statement(sQuery))
				return false;
						
			//Now save the new name into the original guy.
			sQuery = "UPDATE MP_BU_Levels SET LevelName = ? WHERE MP_BU_Levels_Idn = " + iOrg.ToString();
			return Execute_Param(sQuery, "LevelName", sName);
		}
		
		/// <summary>
		/// Looks up the level by key and passes the name as a parameter.
		/// </summary>
		public bool RenameLevel(int iOrg, string sNewName)
		{
			//Save the new name.
			string sQuery = "UPDATE MP_BU_Levels SET LevelName = ? WHERE MP_BU_Levels_Idn = " + iOrg.ToString();
			return Execute_Param(sQuery, "LevelName", sNewName);
		}

		/// <summary>
		/// Unlike SwapLevelName and RenameLevel, this matches levels by their LevelA number within
		/// one organization type.
		/// </summary>
		public bool CopyLevelName(int iOrg, int iNew, int iOrgType)
		{
			string sQuery = "UPDATE MP_BU_Levels SET LevelName = (SELECT LevelName FROM MP_BU_Levels WHERE LevelA = " + iOrg.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString() + ") WHERE LevelA = " + iNew.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString();
			return Execute_Statement(sQuery);
		}

		//Deletes all imported org units that haven't been imported since dt.
		public bool DeleteOldImported(DateTime dt, int iOrgType)
		{
			//First, delete the values associated with those org units.
			if (dt == DateTime.MinValue)
				return true;

			// Only imported units of the type count, and rows whose LastImported is null are
			// removed as well. Values go first because the second statement removes the units this
			// subquery selects.
			string sQuery = "DELETE FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn IN (SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + " AND Imported = 1 AND (LastImported < ? OR LastImported IS NULL))";
			if (!Execute_Param(sQuery, "LastImported", dt))
				return false;
			//Next, delete the org units themselves.
			sQuery = "DELETE FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + " AND Imported = 1 AND (LastImported < ? OR LastImported IS NULL)";
			return Execute_Param(sQuery, "LastImported", dt);
		}

        /// <summary>
        /// Returns the newest import time of any unit of the type, or DateTime.MinValue when the
        /// query or conversion fails.
        /// </summary>
        public System.DateTime GetLastImported(int iOrgType)
        {
            try
            {
                string sQuery = "SELECT MAX(LastImported) FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString();
                return Convert.ToDateTime(Get_SingleValue(sQuery));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

		/// <summary>
		/// Uses organization type 1 as the default.
		/// </summary>
		public bool DeleteAllValues()
		{
			return DeleteAllValues(1);	
		}
		/// <summary>
		/// Clears value rows of every unit of the type but keeps the units themselves.
		/// </summary>
		public bool DeleteAllValues(int iOrgType)
		{
			string sQuery = "DELETE FROM MP_BU_MAP_Values WHERE MP_BU_Maps_Idn IN (SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + ")";
			return Execute_Statement(sQuery);
		}

		public bool DeleteValuesForBU(int iMapID)
		{
			string sQuery = "DELETE FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn = " + iMapID.ToString();
			return Execute_Statement(sQuery);
		}

		public bool DeleteValue(int iValueID)
		{
			string sQuery = "DELETE FROM MP_BU_Map_Values WHERE MP_BU_Map_Values_Idn = " + iValueID.ToString();
			return Execute_Statement(sQuery);
		}
        
        /// <summary>
        /// Removes matching value rows across all organization types.
        /// </summary>
        public bool DeleteValue(string sValue)
        {
            string sQuery = "DELETE FROM MP_BU_Map_Values WHERE Value = ?";
            return Execute_Param(sQuery, "Value", sValue);
        }

		/// <summary>Removes the value from this one organization only (other types may map the same value).</summary>
		public bool DeleteValue(int iMapID, string sValue)
		{
			string sQuery = "DELETE FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn = ? AND Value = ?";
			return Execute_Param(sQuery, new string[] { "MP_BU_Maps_Idn", "Value" }, new object[] { iMapID, sValue });
		}

		public int AddBU(string sFullPath, int iOrgType, bool bImported)
		{
			return AddBU(sFullPath, iOrgType, bImported, false);
		}

		/// <summary>
		/// Pieces are read from the last one back, so the last piece is the top unit and the first
		/// is the deepest. "Dept.Division.Company" finds or creates Company under 0, then Division
		/// under Company, then Dept under Division, and returns Dept's id. With bDontSplit the
		/// whole string, dots included, is one name. An empty piece, as in "a..b", is looked up or
		/// created as a unit named "".
		/// </summary>
		public int AddBU(string sFullPath, int iOrgType, bool bImported, bool bDontSplit)
		{
			if (sFullPath == null)
				return NOT_EXIST;
			else if (sFullPath.Length == 0)
				return NOT_EXIST;

			string[] sPieces = null;
			if (bDontSplit)
				sPieces = new string[]{sFullPath};
			else
				sPieces = sFullPath.Split(".".ToCharArray());

			if (sPieces == null)
				return NOT_EXIST;

			int iParent = 0;
			for (int iIndex = sPieces.Length - 1; iIndex >= 0; iIndex--)
			{
				int iID = GetBUIdnByNameAndParent(sPieces[iIndex], iParent, iOrgType);
				if (iID == NOT_EXIST)
				{
					iID = AddBU(sPieces[iIndex], iParent, iOrgType, bImported);
					if (iID == NOT_EXIST)
						return NOT_EXIST;
				}

				// Every piece on the path, whether found or created, gets a fresh LastImported,
				// which keeps ancestors of imported units out of DeleteOldImported. The update's
				// result is not checked.
				if (bImported)
				{
					UpdateImportDate(iID);
				}

				iParent = iID;
			}
			return iParent;
		}

		/// <summary>
		/// Stamps the unit with the local current time.
		/// </summary>
		private bool UpdateImportDate(int iMap)
		{
			string sQuery = "UPDATE MP_BU_Maps SET LastImported = ? WHERE MP_BU_Maps_Idn = " + iMap.ToString();
			return Execute_Param(sQuery, "LastImported", DateTime.Now);
		}

		/// <summary>
		/// Key 0 is the top-level parent and answers 1. Otherwise the unit's level number comes
		/// from its level row, with NOT_EXIST on any failure.
		/// </summary>
		public int GetLevel(int iMapIdn)
		{
			if (iMapIdn == 0)
				return 1;

			string sQuery = "SELECT LevelA FROM MP_BU_Levels WHERE MP_BU_Levels_Idn = (SELECT MP_BU_Levels_Idn FROM MP_BU_Maps WHERE MP_BU_Maps_Idn = " + iMapIdn.ToString() + ")";
			try
			{
				return Convert.ToInt32(Get_SingleValue(sQuery));
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		/// <summary>
		/// Returns the level's key, not its number. When no level row has that number, AddNewLevel
		/// creates one numbered max + 1 for the type, so a type with levels 1 and 2 asked for level
		/// 5 gets a new level 3.
		/// </summary>
		public int CheckIfLevelExists(int iOrgType, int iLevel)
		{
			//See if a level exists.
			string sQuery = "SELECT MP_BU_Levels_Idn FROM MP_BU_Levels WHERE LevelA = " + iLevel.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString();
			try
			{
				return Convert.ToInt32(Get_SingleValue(sQuery));
			}
			catch
			{
				//Otherwise, add a new level below that one.
				return AddNewLevel(iOrgType);
			}
		}

		/// <summary>
		/// The key is MAX + 1 over all types, while the level number is MAX + 1 within this type. A
		/// failed lookup keeps the default of 1, and a null result converts to 0, which also gives
		/// 1. The default name is "LevelA " plus the number, e.g. "LevelA 3".
		/// </summary>
		public int AddNewLevel(int iOrgType)
		{
			//This is the first of the PK.
			string sQuery = "SELECT MAX(MP_BU_Levels_Idn) FROM MP_BU_Levels";
			int iPK = 1;
			try
			{
				iPK = Convert.ToInt32(Get_SingleValue(sQuery)) + 1;
			}
			catch{}

			//This is the Level number.
			sQuery = "SELECT MAX(LevelA) FROM MP_BU_Levels WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString();
			int iLevel = 1;
			try
			{
				iLevel = Convert.ToInt32(Get_SingleValue(sQuery)) + 1;
			}
			catch{}

			sQuery = "INSERT INTO MP_BU_Levels(MP_BU_Levels_Idn, MP_BU_OrgType_Idn, LevelA, LevelName) VALUES(" + iPK.ToString() + ", " + iOrgType.ToString() + ", " + iLevel.ToString() + ", 'LevelA " + iLevel.ToString() + "')";
			if (Execute_Statement(sQuery))
				return iPK;
			return NOT_EXIST;
		}

		
		/// <summary>
		/// An existing unit with this name, parent and type is returned unchanged, so bImported is
		/// not applied to it. When the lookup or its conversion fails, a new row is inserted
		/// instead, and NOT_EXIST is returned if that insert fails.
		/// </summary>
		public int AddBU(string sBUName, int iParent, int iOrgType, bool bImported)
		{
			//See if the row already exists.
			string sQuery = "SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE BUName = ? AND Parent_Idn = " + iParent.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString();
			int iExisted = NOT_EXIST;
			int iReturn;
			try
			{
				iReturn = System.Convert.ToInt32(Get_Single_Value_Param(sQuery, "BUName", sBUName));
			}
			catch
			{
				if (iExisted == NOT_EXIST)
				{
					//This is the first part of the PK.
					int iPK = GetNextMapsIdn();
					
					//Need to see what level this guy would be. The lookup is iLevel = GetLevel(Parent) + 1;
					int iLevel = GetLevel(iParent);
					if (iParent > 0)
						iLevel++;

					// The column holds the level's key, so the level number is turned into the key
					// of an existing or newly added level row.
					iLevel = CheckIfLevelExists(iOrgType, iLevel);

					// The name and the LastImported time are passed as parameters, in that order,
					// to match the two placeholders.
					sQuery = "INSERT INTO MP_BU_Maps(MP_BU_Maps_Idn, MP_BU_Levels_Idn, MP_BU_OrgType_Idn, BUName, Parent_Idn, Imported, LastImported) VALUES(" + iPK.ToString() + ", " + iLevel.ToString() + ", " + iOrgType.ToString() + ",?, " + iParent.ToString() + ",";
					if (bImported)
						sQuery += "1";
					else
						sQuery += "0";

					sQuery += ", ?)";

					try
					{
						if (!Execute_Param(sQuery, new string[] {"BUName", "LastImported"},
							new object[] {sBUName, DateTime.Now}))
						{
							iReturn = NOT_EXIST;
						}
						else
							iReturn = iPK;
					}
					catch
					{
						iReturn = NOT_EXIST;
					}
				}
				else
				{
					sQuery = "UPDATE MP_BU_Maps SET BUName = ?, Parent_Idn = " + iParent.ToString() + ", Imported = ";
					if (bImported)
						sQuery += "1";
					else
						sQuery += "0";

					sQuery = sQuery + ", LastImported = ? WHERE MP_BU_Maps_Idn = " + iExisted.ToString();
					Execute_Param(sQuery, new string[] {"BUName", "LastImported"},
						new object[] {sBUName, DateTime.Now});
					iReturn = iExisted;
				}
			}
			return iReturn;
		}

		/// <summary>
		/// Runs the same lookup AddBU uses for its existence check, and returns NOT_EXIST when the
		/// query or the conversion fails.
		/// </summary>
		public int GetBUIdnByNameAndParent(string sName, int iParent, int iOrgType)
		{
		
			string sQuery = "SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE BUName = ? AND Parent_Idn = " + iParent.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString();
			try
			{
				return System.Convert.ToInt32(Get_Single_Value_Param(sQuery, "BUName", sName));
			}
			catch
			{
				return NOT_EXIST;
			}
		}


		/// <summary>
		/// Values are added only when the unit id is above NOT_EXIST. AddValues overwrites, so each
		/// value moves off any other unit of the same type onto this one.
		/// </summary>
		public int AddBU(OrgUnit bu)
		{
			int iRel = AddBU(bu.Name, bu.ParentID, bu.OrgType, bu.Imported);
			if (iRel > NOT_EXIST)
				AddValues(iRel, bu.Values);
			return iRel;
		}

		/// <summary>
		/// Matches the value in any organization type and returns NOT_EXIST when nothing converts.
		/// </summary>
		public int GetValueIdn(string sValue)
		{
			int iIdn = NOT_EXIST;
			string sQuery = "SELECT MP_BU_Map_Values_Idn FROM MP_BU_Map_Values WHERE Value = ?";
			try
			{
				iIdn = Convert.ToInt32(Get_Single_Value_Param(sQuery, "Value", sValue));
			}
			catch
			{}
			return iIdn;
		}

		/// <summary>
		/// Null or empty arrays succeed without doing anything. Adding stops at the first value
		/// that fails, and values already added stay.
		/// </summary>
		public bool AddValues(int iMapsIdn, OrgValue[] vals)
		{
			if (vals == null)
				return true;
			else if (vals.Length == 0)
				return true;

			for (int i=0; i <vals.Length; i++)
			{
				if (!AddValue(iMapsIdn, vals[i], true))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Starts by reading the unit's row, both to prove the id exists and to learn its
		/// organization type, which scopes the duplicate check and the overwrite. A missing row, or
		/// any error reading it, sets m_LastError and returns false.
		/// </summary>
		public bool AddValue(int iMapsIdn, OrgValue val, bool bOverwrite)
		{
			//Need to see what OrgTypeIdn the map belongs to.
			//Check that it is a valid Map IDN as well.
			string sQuery = "SELECT MP_BU_Maps_Idn, MP_BU_OrgType_Idn FROM MP_BU_Maps WHERE MP_BU_Maps_Idn = " + iMapsIdn.ToString();
			int iOrgType = -1;
			try
			{
				DataTable dt = Get_TableValues(sQuery);
				if (Convert.ToInt32(dt.Rows[0]["MP_BU_Maps_Idn"].ToString()) != iMapsIdn)
					return false;
				iOrgType = Convert.ToInt32(dt.Rows[0]["MP_BU_OrgType_Idn"].ToString());
			}
			catch
			{
				m_LastError = "MP_BU_Maps_Idn " + iMapsIdn.ToString() + " does not exist.";
				return false;
			}
			
			//If not overwriting, check for dups.
			if (!bOverwrite)
			{
				sQuery = "SELECT A.MP_BU_Map_Values_Idn, A.MP_BU_Maps_Idn FROM MP_BU_Map_Values A, MP_BU_Maps B WHERE Value = ? AND A.MP_BU_Maps_Idn = B.MP_BU_Maps_Idn " +
                    " AND B.MP_BU_OrgType_Idn = " + iOrgType.ToString();
				// Errors from the duplicate lookup are swallowed, and the insert below goes ahead.
				try
				{
					DataTable dt = Get_TableValues_Param(sQuery, "Value", val.Value);
					if (dt != null && dt.Rows.Count > 0)
					{
						m_LastError = DUPLICATE_ERROR;
						return false;
					}
				}
				catch{}
			}
			else
			{
				// Removes the value from every unit of this type, this one included, so after the
				// insert the type holds the value once. The result of this delete is not checked.
				sQuery = "DELETE FROM MP_BU_Map_Values WHERE Value = ? AND MP_BU_Maps_Idn IN (SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + ")";
				Execute_Param(sQuery, "Value", val.Value);
			}

			//Otherwise, get the next index.
			sQuery = "SELECT MAX(MP_BU_Map_Values_Idn) FROM MP_BU_Map_Values";
			int iMetric = 1;
			try
			{
				iMetric = Convert.ToInt32(Get_SingleValue(sQuery)) + 1;
			}
			catch {}

			//And insert the row.
			sQuery = "INSERT INTO MP_BU_Map_Values(MP_BU_Map_Values_Idn, MP_BU_Maps_Idn, Value) VALUES (" + iMetric.ToString() + "," + iMapsIdn.ToString() + ",?)";
			return Insert_Value_Param(sQuery, "Value", val.Value);
		}

		/// <summary>
		/// Rewrites the text of the value row with key val.ID, with no duplicate check within the
		/// type.
		/// </summary>
		public bool ModifyValue(OrgValue val)
		{
			string sQuery = "UPDATE MP_BU_Map_Values SET Value = ? WHERE MP_BU_Map_Values_Idn = " + val.ID.ToString();
			return Update_Value_Params(sQuery, "Value", val.Value);
		}

		/// <summary>
		/// Highest unit key plus one over all types, or 1 when the lookup fails.
		/// </summary>
		private int GetNextMapsIdn()
		{
			string sQuery = "SELECT MAX(MP_BU_Maps_Idn) FROM MP_BU_Maps";
			int iMetric = 1;
			try
			{
				iMetric = Convert.ToInt32(Get_SingleValue(sQuery)) + 1;
			}
			catch {}
			return iMetric;
		}

		/// <summary>
		/// Reads the untyped field row with the fixed key 1 that SaveFieldText(string) writes.
		/// </summary>
		public string GetFieldText()
		{
			string sQuery = "SELECT FieldName FROM MP_BU_Fields WHERE MP_BU_Fields_Idn = 1";
			return Get_SingleValue(sQuery);
		}
		/// <summary>
		/// Reads the NAME field row of the type that SaveFieldText(string, int, string) writes.
		/// </summary>
		public string GetFieldText(int iOrgType)
		{
			string sQuery = "SELECT FieldName FROM MP_BU_Fields WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + " AND MP_BU_Type = " + ((int) MP_BU_FieldType.NAME).ToString();
			
			return Get_SingleValue(sQuery);
		}

		public string GetFieldTextAC(int iOrgType)
		{
			string sQuery = "SELECT FieldName FROM MP_BU_Fields WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString() + " AND MP_BU_Type = " + ((int) MP_BU_FieldType.ACTIVE_DIRECTORY).ToString();
			
			return Get_SingleValue(sQuery);
		}

		/// <summary>
		/// The delete's result is ignored, so the insert of key 1 runs even if the delete fails.
		/// </summary>
		public bool SaveFieldText(string sText)
		{
			string sQuery = "DELETE FROM MP_BU_Fields WHERE MP_BU_Fields_Idn = 1";
			Execute_Statement(sQuery);

			sQuery = "INSERT INTO MP_BU_Fields(MP_BU_Fields_Idn, FieldName) VALUES(1, ?)";
			return Insert_Value_Param(sQuery, "FieldName", sText);
		}

		/// <summary>
		/// Passes "" as the attribute, so an ACTIVE_DIRECTORY row with an empty name is still
		/// written.
		/// </summary>
		public bool SaveFieldText(string sText, int iOrgType)
		{
			return SaveFieldText(sText, iOrgType, "");
		}

		/// <summary>
		/// Replaces every field row of the type with two rows: NAME at MAX + 1 and ACTIVE_DIRECTORY
		/// at MAX + 2, so a max key of 8 gives keys 9 and 10. The second row is written only if the
		/// first insert succeeds.
		/// </summary>
		public bool SaveFieldText(string sText, int iOrgType, string sACAttr)
		{
			string sQuery = "DELETE FROM MP_BU_Fields WHERE MP_BU_OrgType_Idn = " + iOrgType.ToString();
			Execute_Statement(sQuery);

			//Get the next index.
			sQuery = "SELECT MAX(MP_BU_Fields_Idn) FROM MP_BU_Fields";
			int iMetric = 1;
			try
			{
				iMetric = Convert.ToInt32(Get_SingleValue(sQuery)) + 1;
			}
			catch{}

            sQuery = "INSERT INTO MP_BU_Fields(MP_BU_Fields_Idn, FieldName, MP_BU_OrgType_Idn, MP_BU_Type) VALUES(" + iMetric.ToString() + ", ?, " + iOrgType.ToString() + ", " + ((int) MP_BU_FieldType.NAME).ToString() + ")";
			if (Insert_Value_Param(sQuery, "FieldName", sText))
			{
				sQuery = "INSERT INTO MP_BU_Fields(MP_BU_Fields_Idn, FieldName, MP_BU_OrgType_Idn, MP_BU_Type) VALUES(" + (iMetric+1).ToString() + ", ?, " + iOrgType.ToString() + ", " + ((int) MP_BU_FieldType.ACTIVE_DIRECTORY).ToString() + ")";
				return Execute_Param(sQuery, "FieldName", sACAttr);
			}
			return false;

		}		

		public string GetBUNameForMap(int iMapID)
		{
			string sQuery = "SELECT BUName FROM MP_BU_Maps WHERE MP_BU_Maps_Idn = " + iMapID.ToString();
			return Get_SingleValue(sQuery);
		}

		/// <summary>
		/// Searches every organization type and returns NOT_EXIST when nothing converts.
		/// </summary>
		public int GetMapIdnForValue(string sValue)
		{
			string sQuery = "SELECT MP_BU_Maps_Idn FROM MP_BU_Map_Values WHERE Value = ?";
			try
			{
				return Convert.ToInt32(Get_Single_Value_Param(sQuery, "Value", sValue));
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		/// <summary>The organization of this type that holds the value (each type maps a value once).</summary>
		public int GetMapIdnForValue(string sValue, int iOrgType)
		{
			// The two placeholders are filled from the value array in order: first the value, then
			// the type.
			string sQuery = "SELECT A.MP_BU_Maps_Idn FROM MP_BU_Map_Values A, MP_BU_Maps B WHERE A.Value = ? AND A.MP_BU_Maps_Idn = B.MP_BU_Maps_Idn AND B.MP_BU_OrgType_Idn = ?";
			try
			{
				return Convert.ToInt32(Get_Single_Value_Param(sQuery, new string[] { "Value", "OrgType" }, new object[] { sValue, iOrgType }));
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		public bool RenameBU(int iMap, string sName)
		{
			string sQuery = "UPDATE MP_BU_Maps SET BUName = ? WHERE MP_BU_Maps_Idn = " + iMap.ToString();
			return Insert_Value_Param(sQuery, "BUName", sName);
		}

		/// <summary>
		/// Walks from the unit up to the top, putting each parent's name in front. Unit "Dept"
		/// under "Division" under "Company" gives "Company.Division.Dept". Key 0, or any missing
		/// row along the way, gives "".
		/// </summary>
		public string GetFullOrgPath(int iMap)
		{
			string sQuery = "SELECT BUName, MP_BU_Maps_Idn, Parent_Idn FROM MP_BU_Maps WHERE MP_BU_Maps_Idn = ";
			string sOrg = "";
			while(iMap != 0)
			{
				DataTable dt = Get_TableValues(sQuery + iMap.ToString());
				if (dt == null)
					return "";
				else if (dt.Rows.Count == 0)
					return "";

				if (sOrg.Length > 0)
					sOrg = "." + sOrg;
				sOrg = dt.Rows[0]["BUName"].ToString() + sOrg;

				iMap = Convert.ToInt32(dt.Rows[0]["Parent_Idn"].ToString());
			}
			return sOrg;
		}

		/// <summary>
		/// Returns the unit's values sorted by text, or null when it has none.
		/// </summary>
		public OrgValue[] GetValues(int iMap)
		{
			string sQuery = "SELECT MP_BU_Map_Values_Idn, MP_BU_Maps_Idn, Value FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn = " + iMap.ToString() + " ORDER BY Value";
			return BuildValues(Get_TableValues(sQuery));
		}

		/// <summary>
		/// Returns null for a null or empty table, so callers get null rather than an empty array.
		/// </summary>
		private OrgLevel[] BuildLevels(DataTable dt)
		{
			if (dt == null)
				return null;
			else if (dt.Rows.Count == 0)
				return null;
			
			OrgLevel[] vals = new OrgLevel[dt.Rows.Count];
			for (int i=0; i < dt.Rows.Count; i++)
			{
				vals[i] = new OrgLevel(dt.Rows[i]);
			}
			return vals;
		}

		private OrgValue[] BuildValues(DataTable dt)
		{
			if (dt == null)
				return null;
			else if (dt.Rows.Count == 0)
				return null;
			
			OrgValue[] vals = new OrgValue[dt.Rows.Count];
			for (int i=0; i < dt.Rows.Count; i++)
			{
				vals[i] = new OrgValue(dt.Rows[i]);
			}
			return vals;
		}

		/// <summary>
		/// Rows with a null name become "" entries so the array keeps one entry per row.
		/// </summary>
		public OrgValue[] GetScopeValues()
		{
			DataTable dt = Get_TableValues("SELECT Name FROM Scope WHERE ScopeType NOT IN (0,1) ORDER BY Name");
			if (dt == null || dt.Rows.Count == 0)
				return null;
			OrgValue[] vals = new OrgValue[dt.Rows.Count];
			for(int i=0; i<dt.Rows.Count; i++)
			{
				if (!Convert.IsDBNull(dt.Rows[i][0]))
					vals[i] = new OrgValue(dt.Rows[i][0].ToString());
				else
					vals[i] = new OrgValue("");
			}
			return vals;
		}

		/// <summary>
		/// Trailing spaces are trimmed, so "Sales   " becomes "Sales". A null becomes "".
		/// </summary>
		public OrgValue[] GetAttributeValues(SingleAttribute sa)
		{
			//Get all the owners.
			DataTable dt = sa.GetDistinctValues();
			if (dt == null)
				return null;
			else if (dt.Rows.Count == 0)
				return null;
		
			OrgValue[] vals = new OrgValue[dt.Rows.Count];
			for(int i=0; i<dt.Rows.Count; i++)
			{
				if (!Convert.IsDBNull(dt.Rows[i][0]))
					vals[i] = new OrgValue(dt.Rows[i][0].ToString().TrimEnd());
				else
					vals[i] = new OrgValue("");
			}
			return vals;
		}

		/// <summary>
		/// A null or empty sText lists every distinct value. Otherwise sText is used as a LIKE
		/// pattern with its wildcards left as given and single quotes doubled, so "it's%" is sent
		/// as 'it''s%'.
		/// </summary>
		public string[] GetValueNames(string sText)
		{
			string sQuery = "SELECT DISTINCT Value FROM MP_BU_Map_Values";
			if (sText == null)
			{}
			else if (sText.Length > 0)
				sQuery = sQuery + " WHERE Value LIKE '" + sText.Replace("'", "''") + "'";
			return Get_MultipleValues(sQuery);
		}

		/// <summary>
		/// iLevel is compared against the level key column, MP_BU_Levels_Idn.
		/// </summary>
		public DataTable GetIDsAndNamesForLevel(int iLevel)
		{
			string sQuery = "SELECT MP_BU_Maps_Idn, BUName FROM MP_BU_Maps WHERE MP_BU_Levels_Idn = " + iLevel.ToString();
			return Get_TableValues(sQuery);
		}

		/// <summary>
		/// Above level 1, each name gets iLevel - 1 ancestor names put in front, and the rows of
		/// the returned table are rewritten. For iLevel 3, "Dept" with parent 7 "Division", whose
		/// parent is 2 "Company", becomes "Company.Division.Dept". A missing ancestor stops the
		/// prefixing for that row.
		/// </summary>
		public DataTable GetIDsAndNamesForLevelForType(int iLevel, int iOrgType)
		{
			string sQuery = "SELECT MP_BU_Maps_Idn, BUName, Parent_Idn FROM MP_BU_Maps WHERE MP_BU_Levels_Idn = " + iLevel.ToString() + " AND MP_BU_OrgType_Idn = " + iOrgType.ToString() + " ORDER BY BUName";
			DataTable dt = Get_TableValues(sQuery);
			if (iLevel > 1)
			{
				string sParentIdn;
				string sLookup = "SELECT BUName, Parent_Idn FROM MP_BU_Maps WHERE MP_BU_Maps_Idn = ";
				//Get all the names without the final one in place.
				for(int i=0; i < dt.Rows.Count; i++)
				{
					//Get the parent id.
					sParentIdn = dt.Rows[i][2].ToString();
					
					//Do a lookup for each of the names.
					for (int j=iLevel-1; j > 0; j--)
					{
						DataTable dtThis = Get_TableValues(sLookup + sParentIdn);
						if (dtThis != null && dtThis.Rows.Count > 0)
						{
							sParentIdn = dtThis.Rows[0][1].ToString();
							dt.Rows[i][1] = dtThis.Rows[0][0].ToString() + "." + dt.Rows[i][1].ToString();
						}
						else //Bad values.
						{
							break;
						}
					}					
				}
			}
			return dt;
		}

        /// <summary>
        /// Falls back to 1 when the lookup fails.
        /// </summary>
        private int GetMaxOrgTypeIdn()
        {
            string sLookup = "SELECT MAX(MP_BU_OrgType_Idn) FROM MP_BU_OrgType";
            try
            {
                return Convert.ToInt32(Get_SingleValue(sLookup));
            }
            catch
            {
                return 1;
            }
        }

		/// <summary>
		/// Lowest organization type key, or 1 when the lookup fails.
		/// </summary>
		public int GetFirstOrgType()
		{
			string sLookup = "SELECT MIN(MP_BU_OrgType_Idn) FROM MP_BU_OrgType";
			try
			{
				return Convert.ToInt32(Get_SingleValue(sLookup));
			}
			catch
			{
				return 1;
			}
		}

		/// <summary>
		/// The new key is the current maximum plus one. Returns NOT_EXIST if the insert fails.
		/// </summary>
		public int AddOrgType(OrgType ot)
		{
			int iIdn = GetMaxOrgTypeIdn() + 1;
			string sLookup = "INSERT INTO MP_BU_OrgType(MP_BU_OrgType_Idn, TypeName) VALUES(" + iIdn.ToString() + ", ?)";
			if (Execute_Param(sLookup, "TypeName", ot.Name))
				return iIdn;
			return NOT_EXIST;
		}

		/// <summary>
		/// Removes dependents before what they reference: values, units, fields, levels, then the
		/// type. Returns false at the first failing step, and earlier deletions are not undone.
		/// </summary>
		public bool DeleteOrgType(OrgType ot)
		{
			//Delete all values for the org type.
			string sQuery = "DELETE FROM MP_BU_Map_Values WHERE MP_BU_Maps_Idn IN (SELECT MP_BU_Maps_Idn FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + ot.ID.ToString() + ")";
			if (!Execute_Statement(sQuery))
				return false;

			//Delete all maps for the org type.
			sQuery = "DELETE FROM MP_BU_Maps WHERE MP_BU_OrgType_Idn = " + ot.ID.ToString();
			if (!Execute_Statement(sQuery))
				return false;

			//Delete all fields.
			sQuery = "DELETE FROM MP_BU_Fields WHERE MP_BU_OrgType_Idn = " + ot.ID.ToString();
			if (!Execute_Statement(sQuery))
				return false;

			//Delete all levels.
			sQuery = "DELETE FROM MP_BU_Levels WHERE MP_BU_OrgType_Idn = " + ot.ID.ToString();
			if (!Execute_Statement(sQuery))
				return false;

			//Delete the org type itself.
			sQuery = "DELETE FROM MP_BU_OrgType WHERE MP_BU_OrgType_Idn = " + ot.ID.ToString();
			if (!Execute_Statement(sQuery))
				return false;

			//Got this far, looks like success!
			return true;
		}

		/// <summary>
		/// Matches the name exactly and returns the first row, or null when there is none.
		/// </summary>
		public OrgType GetOrgType(string sName)
		{
			string sQuery = "SELECT * FROM MP_BU_OrgType WHERE TypeName = ?";
			DataTable dt = Get_TableValues_Param(sQuery, "TypeName", sName);
			if (dt == null || dt.Rows.Count == 0)
				return null;
			else
				return new OrgType(dt.Rows[0]);
		}

		public OrgType[] GetAllOrgTypes()
		{
			string sQuery = "SELECT * FROM MP_BU_OrgType ORDER BY TypeName";
			DataTable dt = Get_TableValues(sQuery);
			if (dt == null || dt.Rows.Count == 0)
				return null;
			else
			{
				OrgType[] ots = new OrgType[dt.Rows.Count];
				for(int i=0; i < dt.Rows.Count; i++)
					ots[i] = new OrgType(dt.Rows[i]);
				return ots;
			}
		}

		/// <summary>
		/// Lists only types that have at least one field row.
		/// </summary>
		public OrgType[] GetAllOrgTypesForReport()
		{
			string sQuery = "SELECT * FROM MP_BU_OrgType WHERE MP_BU_OrgType_Idn IN (SELECT MP_BU_OrgType_Idn FROM MP_BU_Fields) ORDER BY TypeName";
			DataTable dt = Get_TableValues(sQuery);
			if (dt == null || dt.Rows.Count == 0)
				return null;
			else
			{
				OrgType[] ots = new OrgType[dt.Rows.Count];
				for(int i=0; i < dt.Rows.Count; i++)
					ots[i] = new OrgType(dt.Rows[i]);
				return ots;
			}
		}

        /// <summary>
        /// Tries the resource prefix followed by 1, 2 and so on, one query per candidate, until it
        /// finds a name no type has.
        /// </summary>
        public string GetNextOrgTypeName()
        {
            string sOrg = DorteRen.Database.Properties.Resources.Organization + " ";
            int iIndex = 1;
            while (true)
            {
                if (GetOrgType(sOrg + iIndex.ToString()) == null)
                    return sOrg + iIndex.ToString();
                iIndex++;
            }
        }

		/// <summary>
		/// Returns the same object on success and null when the update fails.
		/// </summary>
		public OrgType UpdateOrgType(OrgType ot)
		{
			string sQuery = "UPDATE MP_BU_OrgType SET TypeName = ? WHERE MP_BU_OrgType_Idn = " + ot.ID.ToString();
			if (Execute_Param(sQuery, "TypeName", ot.Name))
				return ot;
			return null;
		}

		/// <summary>
		/// Matches the attribute against any field row, NAME or ACTIVE_DIRECTORY, and returns the
		/// first type found or null.
		/// </summary>
		public OrgType GetOrgTypeForAttribute(string sAttribute)
		{
			string sQuery = "SELECT * FROM MP_BU_OrgType WHERE MP_BU_OrgType_Idn IN (SELECT MP_BU_OrgType_Idn FROM MP_BU_Fields WHERE FieldName = ?)";
			DataTable dt = Get_TableValues_Param(sQuery, "FieldName", sAttribute);
			if (dt != null && dt.Rows.Count > 0)
				return new OrgType(dt.Rows[0]);
			else
				return null;
		}

		public OrgLevel GetOrgLevel(int iIdn)
		{
			return null;
		}
	}
}
