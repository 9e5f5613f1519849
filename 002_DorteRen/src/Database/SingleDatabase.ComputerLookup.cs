/*
 * Looks up, creates and links device, group, console-user, task and scope rows for SingleDatabase.
 * Most methods build SQL text and run it through Get_SingleValue, Get_TableValues or their _Param
 * variants, and many turn a failed conversion into NOT_EXIST. The insert methods branch on
 * IsRollup. In a rollup database the next key is computed as MAX plus one and written explicitly.
 * Otherwise the database assigns the key and the code reads it back by a value it just wrote. The
 * InsertComputer overloads and InsertUnassignedComputer then call InsertComputerNeededTables so
 * the new computer gets its companion rows.
 */
using System;
using System.Data;
using System.Data.Common;
using SolneNix.QuabeRex;
using DorteRen.Utility;
using DorteRen.Database;
using Microsoft.Win32;
using System.Net;
using DorteRen.Licensing;

namespace DorteRen.Database
{
	public partial class SingleDatabase : QuabeRex
	{
        /// <summary>
        /// Adds event sources that are not yet in EventLog_LogSources. It works through each child
        /// log of the Computer.Event Logs object, adds ".Event Source" to its path to get an
        /// attribute, and selects that attribute's distinct values missing from the list. For
        /// example, if GetBNFByRel returns "System", the attribute path is "System.Event Source".
        /// The method returns true in every case.
        /// </summary>
        public bool UpdateEventLogSources()
        {
            SingleObject obj = new SingleObject("Computer.Event Logs");
            obj.DB = this;

            // GetDBValues loads the object's data, so ObjRelIdn is filled before the child lookup
            // on the next line.
            obj.GetDBValues();

            int[] LogsRel = obj.GetChildObjects(obj.ObjRelIdn);

            // A null child list means there is no log to scan, and that counts as success.
            if (LogsRel == null)
            {
                return true; // success if we don't have any records
            }

            for (int i = 0; i < LogsRel.Length; i++)
            {
                // Each child log has its own try block. A log whose attribute or query throws is
                // skipped, and the remaining logs are still processed.
                try
                {
                    string lg = obj.GetBNFByRel(LogsRel[i]);
                    lg += ".Event Source";
                    SingleAttribute sa = new SingleAttribute(this, lg);
                    // SingleAttribute turns the path into a physical table and column. The NOT IN
                    // subquery keeps already listed sources from being added again.
                    string sql = "SELECT DISTINCT " + sa.Column + " FROM " + sa.Table + " WHERE " + sa.Column + " NOT IN (SELECT DISTINCT LogSource FROM EventLog_LogSources)";
                    DataTable dt = Get_TableValues(sql);
                    if (dt != null)
                    {          
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            AddEventLogSource((string)dt.Rows[j][0]);
                        }
                    }
                }
                catch { }
            }

            return true;
        }

        /// <summary>
        /// Follows the same steps as UpdateEventLogSources but for categories. It uses the
        /// ".Category" attribute of each child log and fills EventLog_LogCats through
        /// AddEventLogCat. Changes to one of these two methods usually belong in the other.
        /// </summary>
        public bool UpdateEventLogCats()
        {
            SingleObject obj = new SingleObject("Computer.Event Logs");
            obj.DB = this;

            obj.GetDBValues();

            int[] LogsRel = obj.GetChildObjects(obj.ObjRelIdn);

            if (LogsRel == null)
            {
                return true; // success if we don't have any records
            }

            // A failure on one log only skips that log, and the method still returns true.
            for (int i = 0; i < LogsRel.Length; i++)
            {
                try
                {
                    string lg = obj.GetBNFByRel(LogsRel[i]);
                    lg += ".Category";
                    SingleAttribute sa = new SingleAttribute(this, lg);
                    string sql = "SELECT DISTINCT " + sa.Column + " FROM " + sa.Table + " WHERE " + sa.Column + " NOT IN (SELECT DISTINCT LogCat FROM EventLog_LogCats)";
                    DataTable dt = Get_TableValues(sql);
                    if (dt != null)
                    {
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            AddEventLogCat((string)dt.Rows[j][0]);
                        }
                    }
                }
                catch {}
            }

            return true;
        }

        /// <summary>
        /// Returns the distinct log names, sorted and without NULLs, as a single-column table.
        /// </summary>
        public DataTable GetEventLogNames()
        {
            string sql = "SELECT DISTINCT LogName FROM EventLog_LogNames WHERE LogName IS NOT NULL ORDER BY LogName";
            return this.Get_TableValues(sql);
        }

        /// <summary>
        /// Reads back the sources that UpdateEventLogSources adds, sorted and without NULLs.
        /// </summary>
        public DataTable GetEventLogSources()
        {
            string sql = "SELECT DISTINCT LogSource FROM EventLog_LogSources WHERE LogSource IS NOT NULL ORDER BY LogSource";
            return this.Get_TableValues(sql);
        }

        /// <summary>
        /// Reads back the categories that UpdateEventLogCats adds, sorted and without NULLs.
        /// </summary>
        public DataTable GetEventLogCats()
        {
            string sql = "SELECT DISTINCT LogCat FROM EventLog_LogCats WHERE LogCat IS NOT NULL ORDER BY LogCat";
            return this.Get_TableValues(sql);
        }


        /// <summary>
        /// Returns the lowest Computer_Idn. Any result that Convert.ToInt32 rejects comes back as
        /// NOT_EXIST.
        /// </summary>
        public int GetFirstComputerID()
        {
            string strSql = "SELECT MIN(Computer_Idn) FROM Computer";
            string strRet = Get_SingleValue(strSql);
            try
            {
                return Convert.ToInt32(strRet);
            }
            catch
            {
                return NOT_EXIST;
            }
                      
        }

        /// <summary>
        /// Finds all the tables that have foreign key relationships to the given table
        /// </summary>
        public string[] GetForeignKeyTables(string sTable)
        {
            // The query below reads the SQL Server catalog view sysreferences, so Oracle databases
            // get null straight away.
            if (IsOracle == true)
            {
                return null;
            }

            // The referenced table's name is bound to the placeholder. Each row gives a constraint
            // name and the name of the referencing table.
            string strSql = "select object_name(constid) as constraint_name, object_name(fkeyid) as table_name from sysreferences where object_name(rkeyid) = ?";

            DataTable dt = Get_TableValues_Param(strSql, "rkeyid", sTable);

            if (dt == null)
                return null;

            // An empty result gives null, not an empty array, so callers must test for null.
            if (dt.Rows.Count == 0)
                return null;

            string [] sTables = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sTables[i] = dt.Rows[i]["table_name"].ToString();
            }
            return sTables;
        }

        /// <summary>
        /// Counts computers whose ScanType differs from "Unmanaged Device". Under SQL comparison
        /// rules, rows with a NULL ScanType are not counted. Any failure returns 0 rather than
        /// NOT_EXIST.
        /// </summary>
        public int GetAllComputerCountLicensed()
        {
            string strSql = "SELECT COUNT(Computer_Idn) FROM Computer WHERE ScanType != ?";

            try
            {
                return Convert.ToInt32(Get_Single_Value_Param(strSql, "ScanType", "Unmanaged Device"));
            }
            catch
            { 
                return 0;
            }
        }

        /// <summary>
        /// Reads the METAOBJATTRRELATIONS keys whose TABLENAME equals UNMODTABLE and builds a
        /// SingleAttribute from each key. It returns null when there are none.
        /// </summary>
        public SingleAttribute[] GetUnmodeledAttribs()
        {
            string sql = "SELECT METAOBJATTRRELATIONS_IDN FROM METAOBJATTRRELATIONS WHERE TABLENAME = ?";
            DataTable dt = Get_TableValues_Param(sql, "TABLENAME", UNMODTABLE);
                
            if (dt == null || dt.Rows.Count == 0)
                return null;

            string[] cols = new string[dt.Rows.Count];
            SingleAttribute[] attrs = null;

            for (int i = 0; i < dt.Rows.Count; i++)
                cols[i] = dt.Rows[i][0].ToString();

            if (cols == null || cols.Length == 0)
                return null;

            attrs = new SingleAttribute[cols.Length];
            for (int i = 0; i < cols.Length; i++)
            {
                // Each key goes back through string form and Convert.ToInt32, so a non-numeric
                // value throws here.
                attrs[i] = new SingleAttribute(this, Convert.ToInt32(cols[i]));
            }

            return attrs;
        }

		/// <summary>
		/// Finds a free table name. It uses a successful SELECT * as the test that a table exists,
		/// and adds the smallest counter that gives no table. For example, if "Foo" and "Foo1"
		/// exist but "Foo2" does not, i ends at 2 and the method returns "Foo2".
		/// </summary>
		public virtual string GetNewTableName(string sName) 
		{
            // The name is cleaned by FixSQLName first, so both the probe and the returned name use
            // the fixed form.
            sName = CachedMetaData.FixSQLName(sName);
			string sSQL = "SELECT * FROM ";
			// see if the table exists first
			if(Execute_Statement(sSQL + sName) == true)
			{
				int i = 0;
				string sTempName = sName;
				while(Execute_Statement(sSQL + sTempName) == true)
				{
					i++;
					sTempName = sName + i.ToString();
				}
				return sName + i.ToString();
			}
			return sName;
		}

		/// <summary>
		/// Finds a computer by IP address. When DoResolveByName is set, it switches to a reverse
		/// DNS lookup whose exceptions are not caught here. Otherwise it searches the
		/// Computer.Network.TCPIP.Address attribute, or Computer.Network.IP Address when the first
		/// attribute is not in the model. If several computers match, the first returned key wins.
		/// </summary>
		public int GetComputerIdnByIP(string IP)
		{
			if (DoResolveByName() == true)
			{
				return GetComputerIdnByResolvedDeviceName(IP);
			}

			SingleAttribute IPaddr = new SingleAttribute(this, "Computer.Network.TCPIP.Address");
			if (IPaddr.RelIdn == NOT_EXIST)
			{
				IPaddr = new SingleAttribute(this, "Computer.Network.IP Address");
			}

			// The address is passed through MP_IPFuncs.PadIP so it matches the form stored in the
			// attribute column.
			string PaddedIP = MP_IPFuncs.PadIP(IP);
			int[] retval = IPaddr.GetComputersWhereValue(PaddedIP);
			if(retval != null && retval.Length > 0)
				return retval[0];
			else
				return NOT_EXIST;					
		}

		/// <summary>
		/// Has the same body as GetComputerIdnByIP(string), so a change to one should be made in
		/// the other.
		/// </summary>
		public int GetComputerIdnByIP2(string IP)
		{
			if (DoResolveByName() == true)
			{
				return GetComputerIdnByResolvedDeviceName(IP);
			}

			SingleAttribute IPaddr = new SingleAttribute(this, "Computer.Network.TCPIP.Address");
			if (IPaddr.RelIdn == NOT_EXIST)
			{
				IPaddr = new SingleAttribute(this, "Computer.Network.IP Address");
			}

			string PaddedIP = MP_IPFuncs.PadIP(IP);
			int[] retval = IPaddr.GetComputersWhereValue(PaddedIP);
			if(retval != null && retval.Length > 0)
				return retval[0];
			else
				return NOT_EXIST;					
		}

		/// <summary>
		/// Reads the ResolveByName value under the Scheduling key of HKLM. Only a string exactly
		/// equal to "true" turns the option on.
		/// </summary>
		public bool DoResolveByName()
		{
			object oResolve = DorteRen.Utility.Registry.GetValue(RegistryHive.LocalMachine, "SOFTWARE\\DorteRen\\Scheduling", "ResolveByName");
			if (oResolve == null)
			{
				return false;
			}

			try
			{
				// "True" gives false because Equals is case-sensitive. A value that is not a
				// string fails the cast, which is caught and also gives false.
				if(((string)oResolve).Equals("true"))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Resolves the address to a host name with Dns.GetHostEntry, then matches it against
		/// Computer.DeviceName without regard to case. It tries both the full name and the part
		/// before the first dot. Dns.GetHostEntry throws when the lookup fails, and this method
		/// does not catch that.
		/// </summary>
		public int GetComputerIdnByResolvedDeviceName(string IP)
		{
			System.Net.IPHostEntry host = Dns.GetHostEntry(IP);
			if (host == null || host.HostName == null) 
			{
				return NOT_EXIST;
			}

			string hostName = host.HostName.ToUpper();
			string hostName2 = hostName;
			// IndexOf > 0 keeps a name that starts with a dot whole. For example, "pc1.corp.local"
			// becomes "PC1.CORP.LOCAL" and "PC1".
			if (hostName.IndexOf(".") > 0)
			{
				hostName2 = hostName.Substring(0, hostName.IndexOf("."));
			}

			string strSql = "SELECT Computer_Idn FROM Computer WHERE UPPER(DeviceName) = ? OR UPPER(DeviceName) = ?";
			string[] paramNames = { "HostName", "HostName2" };
			string[] paramVals  = { hostName, hostName2 };

			// Both upper-cased forms are bound as parameters, so either a fully qualified or a
			// short DeviceName matches.
			string sComputerIdn = Get_Single_Value_Param(strSql, paramNames, paramVals);
			if (sComputerIdn == null || sComputerIdn.Length == 0)
			{
				return NOT_EXIST;
			}

			try
			{
				return int.Parse(sComputerIdn);
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		/// <summary>
		/// Lets the caller choose DNS resolution instead of reading the registry. A thrown DNS
		/// failure falls through to the attribute search. A DNS result of NOT_EXIST without an
		/// exception is returned as it is, with no attribute search.
		/// </summary>
		public int GetComputerIdnByIP(string IP, bool bDNSResolve)
		{
			if(bDNSResolve)
				try
				{
					return GetComputerIdnByResolvedDeviceName(IP);
				}
				catch{}
			SingleAttribute IPaddr = new SingleAttribute(this, "Computer.Network.TCPIP.Address");
			if (IPaddr.RelIdn == NOT_EXIST)
			{
				IPaddr = new SingleAttribute(this, "Computer.Network.IP Address");
			}

			string PaddedIP = MP_IPFuncs.PadIP(IP);
			int[] retval = IPaddr.GetComputersWhereValue(PaddedIP);
			if(retval != null && retval.Length > 0)
				return retval[0];
			else
				return NOT_EXIST;					
		}
		
		/// <summary>
		/// Searches the Computer.Device Name attribute for an exact value and returns the first
		/// matching computer, or NOT_EXIST.
		/// </summary>
		public int GetComputerIdnByDeviceName(string sDeviceName)
		{
			SingleAttribute deviceName = new SingleAttribute(this, "Computer.Device Name");
			int [] retval = deviceName.GetComputersWhereValue(sDeviceName);
			if (retval != null && retval.Length > 0)
				return retval[0];
			else
				return NOT_EXIST;						
		}

		/// <summary>
		/// Runs SQL supplied by the caller and converts the first column of each row to an int. It
		/// returns null when there are no rows. A value that does not convert, including NULL,
		/// throws, because no catch is present.
		/// </summary>
		public int[] GetComputerIdnInSQL(string sSQL)
		{
			DataTable dt = Get_TableValues(sSQL);
			if(dt != null && dt.Rows.Count > 0)
			{				
				int[] retVal = new int[dt.Rows.Count];
				for (int i = 0; i < dt.Rows.Count; i++)
					retVal[i] = Convert.ToInt32(dt.Rows[i][0].ToString());
				return retVal;
			}
			return null;						
		}

		/// <summary>
		/// Returns an empty string when no name comes back. Otherwise trailing spaces are trimmed.
		/// </summary>
		public string GetComputerDeviceNameByIdn(int iIdn)
		{
			string sName = Get_SingleValue("SELECT DeviceName FROM Computer WHERE Computer_Idn = " + iIdn.ToString());
			if(sName == null)
				return "";
			return sName.TrimEnd();
		}

		/// <summary>
		/// Uses the Computer.Device ID attribute, with the same first-match rule as the device-name
		/// lookup.
		/// </summary>
		public int GetComputerIdnByDeviceId(string sDeviceId)
		{
			SingleAttribute deviceId = new SingleAttribute(this, "Computer.Device ID");
			int [] retval = deviceId.GetComputersWhereValue(sDeviceId);
			if (retval != null && retval.Length > 0)
				return retval[0];
			else
				return NOT_EXIST;						
		}

		/// <summary>
		/// Queries Computer.DeviceID directly rather than going through the attribute model. Any
		/// exception gives NOT_EXIST.
		/// </summary>
		public int GetComputerIdnByDeviceId2(string sDeviceId)
		{
			try 
			{
                if (IsOracle == true)
                {
                    // On Oracle the value is written inline. A null becomes empty, and each single
                    // quote is doubled so the literal stays closed.
                    return Convert.ToInt32(Get_SingleValue("SELECT Computer_Idn FROM Computer WHERE DeviceID = '" + (sDeviceId ?? "").Replace("'", "''") + "'"));
                }
                else
                {
                    return Convert.ToInt32(Get_Single_Value_Param("SELECT Computer_Idn FROM Computer WHERE DeviceID = ?", "DeviceId", sDeviceId));
                }
			}
			catch
			{
				return NOT_EXIST;
			}
		}

        /// <summary>
        /// Deletes every membership row of the group. The group row itself stays.
        /// </summary>
        public bool ClearDevicesFromGroup(int iGroup)
        {
            string strSql = "DELETE FROM CustomGroupComputer WHERE CustomGroup_Idn = " + iGroup;
            return Execute_Statement(strSql);
        }

        /// <summary>
        /// Adds a device to a group only when it is not already a member. An existing membership
        /// returns true without inserting, so calling this twice does not create a duplicate.
        /// </summary>
        public bool AddDeviceToGroup(int iGroup, int iComputerIdn)
        {
            // check to see if the device is already there
            string strSql = "SELECT CustomGroupComputer_Idn FROM CustomGroupComputer WHERE CustomGroup_Idn = " + iGroup + " AND Member_Idn = " + iComputerIdn;

            // return true if it is
            if (this.Get_SingleValue(strSql).Length > 0)
                return true;

            strSql = "INSERT INTO CustomGroupComputer(CustomGroup_Idn, Member_Idn) VALUES (" + iGroup + "," + iComputerIdn + ")";
            return Execute_Statement(strSql);
        }

		/// <summary>
		/// Finds a matching device group for all the parents and the name, creates a device group when needed
		/// </summary>
		public int CreateDeviceGroup(string[] sParent, string sName, int iConsoleUserIdn) 
		{
			// NOT_EXIST stands for "no parent", so the first name is looked up among root groups.
			int iParent = NOT_EXIST;
			// Every group on the path uses the Device Group type number read from
			// CustomGroupTypeEnum.
			int iType = GetGroupTypeNumber(GROUP_TYPE.Device_Group);
			
			// it is not a problem if they are not there
			if(sParent != null && sParent.Length > 0)
			{
				int iGroupIdn;
				// loop through the parents, just to be sure they exist
				for(int i = 0; i < sParent.Length; i++)
				{
					// see if the parent group exists in the valid type of group too
					iGroupIdn = GetGroupNumber(iType, iParent, sParent[i], iConsoleUserIdn);
					if(iGroupIdn == NOT_EXIST)
					{
						// can not add children to a group without the parent, go ahead and create it
						
						iParent = InsertGroup(iType, iParent, sParent[i], iConsoleUserIdn);
						if(iParent == NOT_EXIST)
							return NOT_EXIST;
					}
					// it exists so all is well with the parent
					else
						iParent = iGroupIdn;
				}
			}

			int iGroup = GetGroupNumber(iType, iParent, sName, iConsoleUserIdn);
			if(iGroup == NOT_EXIST)
			{
				return InsertGroup(iType, iParent, sName, iConsoleUserIdn);
			}
			else
				return iGroup;
		}

		/// <summary>
		/// Inserts a group of set type with the given name under the given parent and console user idn, returns the new idn, NOT_EXIST on error
		/// </summary>
		private int InsertGroup(int iType, int iParent, string sName, int iConsoleUserIdn)
		{
			// The database assigns the key, so after the insert the new key is read back by
			// matching the same parent, name, type and console user.
			string strSql = "INSERT INTO CustomGroup(ParentCustomGroup_Idn, Name, Type, ConsoleUser_Idn)  VALUES(";
			// A missing parent is stored as SQL NULL. GetGroupNumber and GetGroupRootNumber rely
			// on that to find root groups.
			if(iParent == NOT_EXIST)
				strSql += " NULL";
			else
				strSql += iParent;

			strSql += ", ?, " + iType + "," + iConsoleUserIdn + ")";

			if(Execute_Param(strSql, "Name", sName) == false)
				return NOT_EXIST;

			strSql = "SELECT CustomGroup_Idn FROM CustomGroup WHERE " + (iParent == NOT_EXIST ? "ParentCustomGroup_Idn IS NULL" : "ParentCustomGroup_Idn = " + iParent) + " AND Name = ? AND Type = " + iType + " AND ConsoleUser_Idn = " + iConsoleUserIdn;
			try
			{
				return Convert.ToInt32(Get_Single_Value_Param(strSql, "Name", sName));
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		/// <summary>
		/// Returns the root group, the one with a NULL parent, for a group type and console user,
		/// or NOT_EXIST.
		/// </summary>
		public int GetGroupRootNumber(int iType, int iConsoleUserIdn)
		{
			string strSql = "SELECT CustomGroup_Idn FROM CustomGroup WHERE Type = " + iType + " AND ConsoleUser_Idn = " + iConsoleUserIdn + " AND ParentCustomGroup_Idn IS NULL";
			try
			{
				return Convert.ToInt32(Get_SingleValue(strSql));
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		/// <summary>
		/// Looks up a group by name, type and console user under one parent. Only the name is bound
		/// as a parameter.
		/// </summary>
		public int GetGroupNumber(int iType, int iParent, string sName, int iConsoleUserIdn)
		{
			string strSql = "SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ? AND Type = " + iType + " AND ConsoleUser_Idn = " + iConsoleUserIdn;
			// Any iParent not greater than NOT_EXIST is treated as "root" and matched with IS
			// NULL.
			if(iParent > NOT_EXIST)
				strSql += " AND ParentCustomGroup_Idn = " + iParent;
			else
				strSql += " AND ParentCustomGroup_Idn IS NULL";
			try
			{
				return Convert.ToInt32(Get_Single_Value_Param(strSql, "Name", sName));
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		/// <summary>
		/// Turns the enum name into the stored name by replacing underscores with spaces. For
		/// example, Device_Group is looked up as "Device Group" in CustomGroupTypeEnum.Name.
		/// </summary>
		public int GetGroupTypeNumber(GROUP_TYPE gType)
		{
			string strSql = "SELECT Type FROM CustomGroupTypeEnum WHERE Name = ?";
			try
			{
				return Convert.ToInt32(Get_Single_Value_Param(strSql, "Name", gType.ToString().Replace("_", " ")));
			}
			catch
			{
				return NOT_EXIST;
			}
		}

		/// <summary>
		/// Chooses the localized name of the public console user from the LDMS.Language code. Codes
		/// not listed keep "Public User". The name is then resolved through GetConsoleUserIdn.
		/// </summary>
		public int GetConsoleUserIdnPublic()
		{
			string lang = LDMS.Language;
			string userId = "Public User";
			switch (lang)
			{
				case "FRA":
					userId = "Utilisateur Public"; 
					break;
				case "ESP":
					userId = "Usuario público";
					break;
				case "PTB":
					userId = "Usuário público";
					break;
				case "DEU":
					userId = "Öffentlicher Benutzer";
					break;
				case "CHT":
					userId = "公用使用者";
					break;
				case "JPN":
					userId = "公開ユーザ";
					break;
				case "KOR":
					userId = "공용 사용자";
					break;
				case "CHS":
					userId = "公共用户";
					break;
				default:
					break;
			}
			return GetConsoleUserIdn(userId);
		}

		public int GetConsoleUserIdn(string sName)
		{
			// LIKE is used, so wildcard characters in sName act as patterns.
			string strSql = "SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName LIKE ?";
			try
			{
				return Convert.ToInt32(Get_Single_Value_Param(strSql, "UserName", sName));
			}
			catch
			{ 
				if (sName.Contains("\\") == false)
				{
					try
					{
						return Convert.ToInt32(Get_Single_Value_Param(strSql, "UserName", "%\\" + sName));
					}
					catch{}
				}
				return NOT_EXIST;
			}
		}

        public string[] GetAllConsoleUsers()
        {
            // Returns each distinct user name through Get_MultipleValues.
            string strSql = "SELECT DISTINCT UserName FROM ConsoleUser";
            return this.Get_MultipleValues(strSql);
        }

        /// <summary>
        /// Builds a ConsoleUser from each ConsoleUser row, ordered by UserName. It returns null,
        /// not an empty array, when the table is empty.
        /// </summary>
        public ConsoleUser[] GetAllConsoleUserObjects()
        {
            string strSql = "SELECT * FROM ConsoleUser ORDER BY UserName";
            DataTable dt = base.Get_TableValues(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                ConsoleUser[] objUsers = new ConsoleUser[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    objUsers[i] = new ConsoleUser(dt.Rows[i]);

                return objUsers;
            }
            return null;
        }

        /// <summary>
        /// Returns the console users listed as members of a group in CustomGroupConsoleUser,
        /// ordered by UserName, or null when there are none.
        /// </summary>
        public ConsoleUser[] GetConsoleUserGroupMembers(int iGroup)
        {
            string strSql = "SELECT * FROM ConsoleUser WHERE ConsoleUser_Idn IN (SELECT Member_Idn FROM CustomGroupConsoleUser WHERE CustomGroup_Idn = " + iGroup + ") ORDER BY UserName";
            DataTable dt = base.Get_TableValues(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                ConsoleUser[] objUsers = new ConsoleUser[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    objUsers[i] = new ConsoleUser(dt.Rows[i]);

                return objUsers;
            }
            return null;
        }

        /// <summary>
        /// Reads every LD_TASK row ordered by name, then by key. Tasks that share a name therefore
        /// keep a stable order.
        /// </summary>
        public ScheduledTask[] GetAllTaskObjects()
        {
            string strSql = "SELECT * FROM LD_TASK ORDER BY TASK_NAME, LD_TASK_IDN";
            DataTable dt = base.Get_TableValues(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                ScheduledTask[] objTasks = new ScheduledTask[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    objTasks[i] = new ScheduledTask(dt.Rows[i]);

                return objTasks;
            }
            return null;
        }

        /// <summary>
        /// Only the first row becomes a ScheduledTask, and null means no task has that key.
        /// </summary>
        public ScheduledTask GetScheduledTask(int iIdn)
        {
            string strSql = "SELECT * FROM LD_TASK WHERE LD_TASK_IDN = " + iIdn;
            DataTable dt = base.Get_TableValues(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return new ScheduledTask(dt.Rows[0]);
            }
            return null;
        }

        /// <summary>
        /// TASK_NAME is not treated as unique, so every task with the name is returned. The name is
        /// bound as a parameter.
        /// </summary>
        public ScheduledTask[] GetScheduledTasks(string sName)
        {
            string strSql = "SELECT * FROM LD_TASK WHERE TASK_NAME = ?";
            DataTable dt = base.Get_TableValues_Param(strSql, "TASK_NAME", sName);
            if (dt != null && dt.Rows.Count > 0)
            {
                ScheduledTask[] objTasks = new ScheduledTask[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    objTasks[i] = new ScheduledTask(dt.Rows[i]);

                return objTasks;
            }
            return null;
        }

        /// <summary>
        /// Returns the LD_TASK_MACHINE rows of one task as ScheduledTaskMachine objects, or null
        /// when there are none.
        /// </summary>
        public ScheduledTaskMachine[] GetScheduledTaskMachines(int iTaskIdn)
        {
            string strSql = "SELECT * FROM LD_TASK_MACHINE WHERE LD_TASK_IDN = " + iTaskIdn;
            DataTable dt = base.Get_TableValues(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                ScheduledTaskMachine[] objMachines = new ScheduledTaskMachine[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    objMachines[i] = new ScheduledTaskMachine(dt.Rows[i]);

                return objMachines;
            }
            return null;
        }

        /// <summary>
        /// Maps a product code string to Products.Product without regard to case, then checks the
        /// key. "ERP" and "EXECRP" map to the same value, as do "SS" and "SOFTSTOR". Unknown
        /// strings return false without any lookup.
        /// </summary>
        public bool DoesKeyExistForProduct(string sProd)
        {
            // check to see if the key exists
            Products.Product prod;
            switch (sProd.ToUpper())
            {
                case ("ERP"):
                case ("EXECRP"):
                    prod = Products.Product.EXECRP;
                    break;
                case("DBDR"):
                    prod = Products.Product.DBDR;
                    break;
                case("DTS"):
                    prod = Products.Product.DTS;
                    break;
                case("SS"):
                case("SOFTSTOR"):
                    prod = Products.Product.SOFTSTOR;
                    break;
                case("ISM"):
                    prod = Products.Product.ISM;
                    break;
                case("EPNP"):
                    prod = Products.Product.EPNP;
                    break;
                case("RD"):
                    prod = Products.Product.RD;
                    break;
                case("AC"):
                    prod = Products.Product.AC;
                    break;
                case("DS"):
                    prod = Products.Product.DS;
                    break;
                default:
                    return false;
            }
            return this.DoesKeyExistForProduct(prod);
        }

        /// <summary>
        /// Maps the enum to the code passed to Key2.GetName, and asks the KeyCache whether that
        /// product is licensed. DBDR is checked under the code "EXPORTDB".
        /// </summary>
        public bool DoesKeyExistForProduct(Products.Product prod)
        {
            // The KeyCache is created on the first call and kept in m_kCache for later checks on
            // this instance.
            if (m_kCache == null)
                m_kCache = new KeyCache(this);

            string sProdCode = "";
            switch(prod)
            {
                case Products.Product.DBDR:
                    sProdCode += "EXPORTDB";
                    break;
                case Products.Product.DTS:
                    sProdCode += "DTS";
                    break;
                case Products.Product.EXECRP:
                    sProdCode += "EXECRP";
                    break;
                case Products.Product.ISM:
                    sProdCode += "ISM";
                    break;
                case Products.Product.SOFTSTOR:
                    sProdCode += "SOFTSTOR";
                    break;
                case Products.Product.EPNP:
                    sProdCode += "EPNP";
                    break;
                case Products.Product.RD:
                    sProdCode += "RD";
                    break;
                case Products.Product.DS:
                    sProdCode += "DS";
                    break;
                case Products.Product.AC:
                    sProdCode += "AC";
                    break;
            }

            return m_kCache.IsProductLicensed(Key2.GetName(sProdCode));
        }

        /// <summary>
        /// Returns the distinct, right-trimmed, non-NULL values of one column of one table. The
        /// alias keeps the original column name, so callers can read the result by it.
        /// </summary>
        public DataTable GetAllComputerIDandField(string sTable, string sColumn)
        {
            string strSql = "SELECT DISTINCT(RTRIM(" + sColumn + ")) AS " + sColumn + " FROM " + sTable + " WHERE  NOT " + sColumn + " IS NULL";

            return Get_TableValues(strSql);
        }

        /// <summary>
        /// Picks the next MP_AC_Devices key itself as MAX plus one. If the table is empty or the
        /// maximum does not convert, the key stays 1. For example, a maximum of 41 gives 42. It
        /// returns the key on success.
        /// </summary>
        public int InsertRollupDevice(string sDeviceName)
        {
            int devidn = 1;
            string strSql = "SELECT MAX(MP_AC_Devices_Idn) FROM MP_AC_Devices";
            string sDev = Get_SingleValue(strSql);
            if (sDev == null || sDev.Length == 0)
            {
            }
            else
            {
                try
                {
                    devidn = Convert.ToInt32(sDev) + 1;
                }
                catch { }
            }

            strSql = "INSERT INTO MP_AC_Devices (MP_AC_Devices_Idn, DeviceName) VALUES (" + devidn + ", ?)";
            if (this.Execute_Param(strSql, "DeviceName", sDeviceName) == false)
            {
                return NOT_EXIST;
            }
            else
                return devidn;
        }

        /// <summary>
        /// In a rollup database the key is chosen by InsertRollupDevice. Otherwise the database
        /// assigns it, and the key is read back as the highest key for that device name. So with
        /// duplicate names, the newest row is returned.
        /// </summary>
        public int InsertDevice(string sDeviceName)
        {
            if (this.IsRollup)
                return InsertRollupDevice(sDeviceName);
            else
            {
                string strSql = "INSERT INTO MP_AC_Devices (DeviceName) VALUES (?)";

                if (IsOracle == true)
                {
                    // On Oracle the key column is named explicitly with the value 0.
                    strSql = "INSERT INTO MP_AC_Devices (MP_AC_Devices_Idn, DeviceName) VALUES (0, ?)";
                }

                if (this.Execute_Param(strSql, "DeviceName", sDeviceName) == false)
                {
                    return NOT_EXIST;
                }
                else
                {
                    strSql = "SELECT MAX(MP_AC_Devices_Idn) FROM MP_AC_Devices WHERE DeviceName = ?";
                    // int.Parse throws if the read-back finds nothing, because no catch is
                    // present.
                    return int.Parse(Get_Single_Value_Param(strSql, "DeviceName", sDeviceName));
                }
            }            
        }

        /// <summary>
        /// Picks the next rollup computer key as the largest Computer_idn below the smallest
        /// positive METASYSTEMS.SYSTEM_IDN, plus one. For example, with a smallest SYSTEM_IDN of
        /// 1000000 and a largest key under it of 250, the new key is 251. If nothing converts, the
        /// key is 1.
        /// </summary>
        public int InsertRollupComputerIdn(string sDeviceID)
        {
            int compidn = 1;
            string strSql = "SELECT MAX(Computer_idn) FROM Computer WHERE COMPUTER_IDN < " +
			    	        "(SELECT MIN (SYSTEM_IDN) FROM METASYSTEMS WHERE SYSTEM_IDN > 0)";
            string sComp = Get_SingleValue(strSql);
            if (sComp == null || sComp.Length == 0)
            {
            }
            else 
            {
                try
                {
                    compidn = Convert.ToInt32(sComp) + 1;
                }
                catch { }
            }
            // The device ID is written into DeviceID, DisplayName and DeviceName.
            strSql = "INSERT INTO Computer (Computer_Idn, DeviceID, DisplayName, DeviceName) " +
                     "VALUES(" + compidn + ", ?, ?, ?)";
            if (this.Execute_Param(strSql, new string[] { "DeviceID", "DisplayName", "DeviceName" },
                                           new string [] {sDeviceID, sDeviceID, sDeviceID}) == true)
            {
                return compidn;
            }
            return NOT_EXIST;
        }

        /// <summary>
        /// Inserts a computer and returns its key. In a rollup database the key comes from
        /// InsertRollupComputerIdn. Otherwise the database assigns it and it is read back by
        /// DeviceID. The companion rows are added only when a key was obtained.
        /// </summary>
        public int InsertComputer(string sGUID)
        {
            int gsetid = NOT_EXIST;
            if (this.IsRollup == true)
            {
                gsetid = InsertRollupComputerIdn(sGUID);
            }
            else
            {
                string strSql = "INSERT INTO Computer (DeviceID, DisplayName, DeviceName) VALUES (?, ?, ?)";
                if (this.Execute_Param(strSql, new string[] { "DeviceID", "DisplayName", "DeviceName" },
                                               new string[] { sGUID, sGUID, sGUID }) == false)
                {
                    return NOT_EXIST;
                }

                // now we have to get the new ComputerIdn 
                strSql = "SELECT Computer_Idn FROM Computer WHERE DeviceID = ?";
                // int.Parse throws if no row with this DeviceID is found.
                gsetid = int.Parse(Get_Single_Value_Param(strSql, "DeviceID", sGUID));
            }
            if (gsetid != NOT_EXIST)
                InsertComputerNeededTables(gsetid);

            return gsetid;
        }

        /// <summary>
        /// Makes sure a computer has rows in Operating_System, MobileDeviceAttributes and
        /// NetworkSoftware. Each row is inserted only when none exists yet, so repeated calls add
        /// nothing.
        /// </summary>
        public void InsertComputerNeededTables(int iComputer)
        {
            string sRet = "SELECT Computer_Idn FROM Operating_System WHERE Computer_Idn = " + iComputer.ToString();
            string sTest = Get_SingleValue(sRet);
            if (sTest == null || sTest.Length == 0)
            {
                if (this.IsRollup)
                {
                    // In a rollup database the Operating_System key is the largest key below
                    // m_iMaxRollup plus one, or 1 if that read does not convert.
                    int ops = 1;
                    sRet = "SELECT MAX(Operating_System_Idn) FROM Operating_System WHERE Operating_System_Idn < " + this.m_iMaxRollup;
                    try
                    {
                        ops = Convert.ToInt32(Get_SingleValue(sRet)) + 1;
                    }
                    catch { }
                    sRet = "INSERT INTO Operating_System(Computer_Idn, Operating_System_Idn) VALUES(" + iComputer + ", " + ops + ")";
                }
                else
                {
                    sRet = "INSERT INTO Operating_System(Computer_Idn) VALUES(" + iComputer + ")";
                }
                Execute_Statement(sRet);
            }
            // Create MobileDeviceAttributes relation row, if needed
            sRet = "SELECT Computer_Idn FROM MobileDeviceAttributes WHERE Computer_Idn = " + iComputer.ToString();
            sTest = Get_SingleValue(sRet);
            if (sTest == null || sTest.Length == 0)
            {
                sRet = "INSERT INTO MobileDeviceAttributes(Computer_Idn) VALUES(" + iComputer + ")";
                Execute_Statement(sRet);
            }
            // Create NetworkSoftware relation row, if needed
            sRet = "SELECT Computer_Idn FROM NetworkSoftware WHERE Computer_Idn = " + iComputer.ToString();
            sTest = Get_SingleValue(sRet);
            if (sTest == null || sTest.Length == 0)
            {
                // In a rollup database a TCP row with the same NetworkSoftware_Idn is created as
                // well. The non-rollup branch adds no TCP row.
                if (this.IsRollup)
                {
                    int ns = 1;
                    sRet = "SELECT MAX(NetworkSoftware_Idn) FROM NetworkSoftware WHERE NetworkSoftware_Idn < " + this.m_iMaxRollup;
                    try
                    {
                        ns = Convert.ToInt32(Get_SingleValue(sRet)) + 1;
                    }
                    catch { }
                    sRet = "INSERT INTO NetworkSoftware(Computer_Idn, NetworkSoftware_Idn) VALUES(" + iComputer + ", " + ns + ")";
                    Execute_Statement(sRet);
                    sRet = "INSERT INTO TCP(Computer_Idn, NetworkSoftware_Idn) VALUES(" + iComputer + ", " + ns + ")";
                }
                else
                {
                    sRet = "INSERT INTO NetworkSoftware(Computer_Idn) VALUES(" + iComputer + ")";
                }
                // Runs the last statement built: the TCP insert in a rollup database, or the
                // NetworkSoftware insert otherwise.
                Execute_Statement(sRet);
            }
        }

        /// <summary>
        /// Inserts a computer and its address. Unlike the one-argument overload, the non-rollup
        /// insert leaves DeviceName unset. A NetworkSoftware row is added directly, then a TCP row
        /// holding the address.
        /// </summary>
        public int InsertComputer(string sGUID, string sIP)
        {
            int gsetid = NOT_EXIST;
            if (this.IsRollup == true)
            {
                gsetid = InsertRollupComputerIdn(sGUID);
            }
            else
            {
                string strSql = "INSERT INTO Computer (DeviceID, DisplayName) VALUES (?, ?)";
                if (this.Execute_Param(strSql, new string[] { "DeviceID", "DisplayName" },
                                               new string[] { sGUID, sGUID }) == false)
                {
                    return gsetid;
                }

                // now we have to get the new ComputerIdn 
                strSql = "SELECT Computer_Idn FROM Computer WHERE DeviceID = ?";
                gsetid = int.Parse(Get_Single_Value_Param(strSql, "DeviceID", sGUID));
            }
            if (gsetid > NOT_EXIST)
            {
                int nsgsetid = NOT_EXIST;
                // In a rollup database the computer key is also used as the NetworkSoftware key.
                string strSql = "INSERT INTO NetworkSoftware(Computer_Idn" + 
                               (this.IsRollup == true ? ", NetworkSoftware_Idn" : "") + ") VALUES (" + gsetid + 
                               (this.IsRollup == true ? ", " + gsetid : "") + ")";
                this.Execute_Statement(strSql);
                // The NetworkSoftware key is read back so the TCP row can point to it.
                nsgsetid = Convert.ToInt32(Get_SingleValue("SELECT NetworkSoftware_Idn " +
                                                           "FROM NetworkSoftware WHERE Computer_Idn = " + gsetid));

                if (nsgsetid > NOT_EXIST)
                {
                    strSql = "INSERT INTO TCP(Computer_Idn, NetworkSoftware_Idn, Address) VALUES(" + gsetid + ", " + nsgsetid + ", ?)";
                    Execute_Param(strSql, "Address", sIP);
                }
                // NetworkSoftware already exists at this point, so InsertComputerNeededTables only
                // adds the other missing rows.
                InsertComputerNeededTables(gsetid);
            }
            return gsetid;
        }
        /// <summary>
        /// Adds a placeholder computer whose DeviceID and DisplayName are "Unassigned". Several
        /// such rows can exist, so the new key is read back with MAX. Any failure after the insert
        /// returns NOT_EXIST.
        /// </summary>
        public int InsertUnassignedComputer()
        {
            string strSql = "INSERT INTO Computer (DeviceID, DisplayName) VALUES (?, ?)";
            if (Execute_Param(strSql, new string[] { "DeviceID", "DisplayName" },
                                      new string[] { "Unassigned", "Unassigned" }) == true)
            {
                // now we have to get the new ComputerIdn 
                strSql = "SELECT MAX(Computer_Idn) FROM Computer WHERE DeviceId = ?";
                try
                {                  
                    int iComputer = Convert.ToInt32(Get_Single_Value_Param(strSql, "DeviceID", "Unassigned"));
                    InsertComputerNeededTables(iComputer);
                    return iComputer;
                }
                catch
                {
                }
            }
            return NOT_EXIST;
        }
        /// <summary>
        /// Returns the key of the scope with this name, creating the scope when none exists. If it
        /// exists and bOverWrite is true, its type and BNF are updated. -1, not NOT_EXIST, marks
        /// "not found" and failure.
        /// </summary>
        public int AddScope(bool bOverWrite, string sName, int iType, string sBNF)
        {
            int iIdn = -1;

            // check to see if exists already
            try
            {
                // If this lookup throws, including when no row matches, iIdn stays -1 and the code
                // below inserts a new scope.
                iIdn = Convert.ToInt32(Get_Single_Value_Param("SELECT Scope_Idn FROM Scope WHERE Name = ?", "Name", sName));
                if (bOverWrite)
                {
                    Execute_Param("UPDATE Scope SET Name = ?, ScopeType = ?, BNF = ? WHERE Scope_Idn = " + iIdn,
                        new string[] {"Name", "ScopeType", "BNF"},
                        new string[] {sName, iType.ToString(), sBNF});
                }
            }
            catch
            { }

            if (iIdn == -1)
            {
                string strSql = "INSERT INTO Scope(Name, ScopeType, BNF) VALUES(?,?,?)";

                if (IsOracle == true)
                {
                    // On Oracle the key column is named explicitly with the value 0.
                    strSql = "INSERT INTO Scope(Scope_Idn, Name, ScopeType, BNF) VALUES(0,?,?,?)";
                }

                if (Execute_Param(strSql, new string[] { "Name", "ScopeType", "BNF" },
                    new Object[] { sName, iType, sBNF }) == false)
                    return -1;

                try
                {
                    // After the insert, the new key is read back by name.
                    return Convert.ToInt32(Get_Single_Value_Param("SELECT Scope_Idn FROM Scope WHERE Name = ?", "Name", sName));
                }
                catch
                {
                    return -1;
                }
            }
            else
                return iIdn;
        }
	}
}
