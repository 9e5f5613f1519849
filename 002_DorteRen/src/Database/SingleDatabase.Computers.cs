/*
 * Reads and deletes inventory data through this partial database class. Most computer-list methods
 * follow the same pattern. They create the m_dw wrapper on first use and ask it for SELECT text
 * covering the requested attribute names. They append a WHERE or AND clause that filters by device
 * IDs, computer idns or nested saved-query SQL, then hand the result table to
 * BuildComputerListFromTable, which maps columns back to attribute names by position. Membership
 * checks cut stored query SQL down to its FROM part and probe for one idn, while the delete
 * methods clear child tables before the parent row.
 */
using System;
using System.Diagnostics;
using CyviVia.ManagementSuite.Database;
using LDSD = CyviVia.ManagementSuite.SoftwareDistribution;
using System.Data;
using System.Data.OleDb;
using SolneNix.QuabeRex;
using System.Windows.Forms;
using DorteRen.Utility;

namespace DorteRen.Database
{
	public partial class SingleDatabase:SolneNix.QuabeRex.QuabeRex
	{
		/// <summary>
		/// Builds a computer list whose DeviceId matches any entry of sDevIds, with one value per
		/// sAttribs entry in that order. Each id gets its own "DeviceId = ?" placeholder, and the
		/// terms are joined by OR. Example: two ids with alias A give "( A.DeviceId = ? OR
		/// A.DeviceId = ? )".
		/// </summary>
		public ComputerList GetComputerData(string [] sAttribs, string [] sDevIds)
		{
			// m_dw is created on first use and reused by every later call on this instance.
			if(m_dw == null)
				m_dw = DalWrapper.BuildDalWrapper(GetConString());

			string sSQL = m_dw.GetSQL(this.GetConString(), "", null, null, sAttribs, 0);
			// This runs before the alias lookup and the WHERE test, so both work on the text as
			// RemoveNoLock returns it.
			sSQL = this.RemoveNoLock(sSQL);
			
			string sCol = "", sTable = "";
			// Fills sTable with the table at index 0 of the generated query; sCol is not used
			// afterwards.
			m_dw.ParseSQLForColAndTable(sSQL, 0, ref sCol, ref sTable);

			// The alias, when present, prefixes every appended column so it resolves against that
			// table when several are joined; null means columns go unprefixed.
			string sAlias = m_dw.GetAlias(sSQL, sTable);
			if(sAlias != null)
				sAlias += ".";
			else
				sAlias = "";
			// The test is case-insensitive and needs a space on both sides, so an existing WHERE
			// from GetSQL turns the new filter into an AND term.
			if(sSQL.ToUpper().IndexOf(" WHERE ") > -1)
				sSQL += " AND ";
			else
				sSQL += " WHERE ";

			// The parentheses keep the OR chain grouped as one term after the AND.
			sSQL += " ( ";

			string [] sValues = new string [sDevIds.Length];
			string [] sCols = new string [sDevIds.Length];
			for(int i=0; i<sDevIds.Length; i++)
			{
				sSQL = sSQL + " " + sAlias + "DeviceId = ? ";
				sValues[i] = sDevIds[i];

				if(i < sDevIds.Length-1)
					sSQL += " OR ";

				sCols[i] = "DeviceId";
			}

			sSQL += " ) ";
			
			// The text ends with " ) " at this point, so this trailing-comma trim leaves it
			// unchanged.
			if(sSQL.EndsWith(","))
				sSQL = sSQL.Substring(0, sSQL.Length-1);

			// sCols and sValues hold one entry per ?, in the same order as the placeholders.
			DataTable dt = Get_TableValues_Param(sSQL, sCols, sValues);

			return BuildComputerListFromTable(dt, sAttribs);
		}

		/// <summary>
		/// Same as the string overload, but the numeric idns are written into an IN list. For {3,7}
		/// the text ends with "IN (3,7)". sAttribs must have at least one entry, because its first
		/// element picks the key column.
		/// </summary>
		public ComputerList GetComputerData(string [] sAttribs, int [] iCidns)
		{
			if(m_dw == null)
				m_dw = DalWrapper.BuildDalWrapper(GetConString());

			string sSQL = m_dw.GetSQL(this.GetConString(), "", null, null, sAttribs, 0);
			sSQL = this.RemoveNoLock(sSQL);

			string sCol = "", sTable = "";
			m_dw.ParseSQLForColAndTable(sSQL, 0, ref sCol, ref sTable);

			string sAlias = m_dw.GetAlias(sSQL, sTable);
			if(sAlias != null)
				sAlias += ".";
			else
				sAlias = "";
			if(sSQL.ToUpper().IndexOf(" WHERE ") > -1)
				sSQL += " AND ";
			else
				sSQL += " WHERE ";

			// Only sAttribs[0] decides the column: device items filter on MP_AC_Devices_Idn, and
			// everything else filters on Computer_Idn.
			if(SingleShared.IsDeviceItem(sAttribs[0]))
				sSQL = sSQL + " " + sAlias + "MP_AC_Devices_Idn IN (";
			else
				sSQL = sSQL + " " + sAlias + "Computer_Idn IN (";
			for(int i=0; i<iCidns.Length; i++)
				sSQL = sSQL + iCidns[i].ToString() + ",";
			// Removes the comma after the last idn, so "IN (3,7," becomes "IN (3,7" before the
			// closing parenthesis.
			if(sSQL.EndsWith(","))
				sSQL = sSQL.Substring(0, sSQL.Length-1);
			sSQL += ")";

			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sAttribs);
		}

		/// <summary>
		/// Builds the shared prefix for the NotInQuery overloads using the same steps as
		/// GetComputerData up to WHERE or AND, and ends with the alias. sAlias comes back with its
		/// trailing dot, or empty, so callers can reuse it in later column references.
		/// </summary>
		private string GetModdedQuerySQL(string[] sAttribs, ref string sAlias)
		{
			if(m_dw == null)
				m_dw = DalWrapper.BuildDalWrapper(GetConString());

			string sSQL = m_dw.GetSQL(this.GetConString(), "", null, null, sAttribs, 0);
			sSQL = this.RemoveNoLock(sSQL);

			string sCol = "", sTable = "";
			m_dw.ParseSQLForColAndTable(sSQL, 0, ref sCol, ref sTable);

			sAlias = m_dw.GetAlias(sSQL, sTable);
			if(sAlias != null)
				sAlias += ".";
			else
				sAlias = "";
			if(sSQL.ToUpper().IndexOf(" WHERE ") > -1)
				sSQL += " AND ";
			else
				sSQL += " WHERE ";

			// Because the text ends with the alias, the caller's next text must start with a bare
			// column name.
			sSQL = sSQL + " " + sAlias;

			return sSQL;
		}

		/// <summary>
		/// Selects computers whose DeviceId is in sDevIds and whose Computer_Idn is not returned by
		/// the saved query sNotQuery. That query's SQL is nested as a subquery.
		/// </summary>
		public ComputerList GetComputerDataNotInQuery(string[] sAttribs, string[] sDevIds, string sNotQuery)
		{
			string sAlias = "";
			string sSQL = GetModdedQuerySQL(sAttribs, ref sAlias);

			string [] sValues = new string [sDevIds.Length];
			string [] sCols = new string [sDevIds.Length];
			// Here the placeholders are comma-separated inside one IN list rather than OR terms;
			// each value still pairs with its ? by index.
			sSQL += "DeviceId IN (";
			for(int i=0; i<sDevIds.Length; i++)
			{
				sSQL += "?,";
				sValues[i] = sDevIds[i];
				sCols[i] = "DeviceId";
			}
			if(sSQL.EndsWith(","))
				sSQL = sSQL.Substring(0, sSQL.Length-1);
			sSQL = sSQL + ") AND " + sAlias + "Computer_Idn NOT IN (";
			SingleQuery sq = GetSingleQuery(sNotQuery);
			string sqls = sq.SQL;
			// Only the first " ORDER BY " with spaces on both sides is found, and everything from
			// it onward is dropped before the SQL is nested inside NOT IN ( ).
			if(sqls.IndexOf(" ORDER BY ") > -1)
				sqls = sqls.Substring(0, sqls.IndexOf(" ORDER BY "));
			sSQL += sqls;
			sSQL += ")";

			DataTable dt = Get_TableValues_Param(sSQL, sCols, sValues);

			return BuildComputerListFromTable(dt, sAttribs);
		}

		/// <summary>
		/// Both sides come from saved queries: rows in sQuery's result that are not in sNotQuery's
		/// result. Each query's SQL is cut at " ORDER BY " before nesting, and a subquery used with
		/// IN has to return a single column.
		/// </summary>
		public ComputerList GetComputerDataNotInQuery(string[] sAttribs, string sQuery, string sNotQuery)
		{
			string sAlias = "";
			string sSQL = GetModdedQuerySQL(sAttribs, ref sAlias);
			
			sSQL += "Computer_Idn IN (";
			SingleQuery sq = GetSingleQuery(sQuery);
			string sIncl = sq.SQL;
			if(sIncl.IndexOf(" ORDER BY ") > -1)
				sIncl = sIncl.Substring(0, sIncl.IndexOf(" ORDER BY "));
			sSQL += sIncl;
			sSQL = sSQL + ") AND " + sAlias + "Computer_Idn NOT IN (";
			sq = GetSingleQuery(sNotQuery);
			string sqls = sq.SQL;
			if(sqls.IndexOf(" ORDER BY ") > -1)
				sqls = sqls.Substring(0, sqls.IndexOf(" ORDER BY "));
			sSQL += sqls;
			sSQL += ")";

			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sAttribs);
		}

		/// <summary>
		/// Starts from every row the attribute SELECT returns and removes those whose Computer_Idn
		/// appears in sNotQuery's result.
		/// </summary>
		public ComputerList GetComputerDataNotInQuery(string[] sAttribs, string sNotQuery)
		{
			string sAlias = "";
			string sSQL = GetModdedQuerySQL(sAttribs, ref sAlias);
			
			sSQL += "Computer_Idn NOT IN (";
			SingleQuery sq = GetSingleQuery(sNotQuery);
			string sqls = sq.SQL;
			if(sqls.IndexOf(" ORDER BY ") > -1)
				sqls = sqls.Substring(0, sqls.IndexOf(" ORDER BY "));
			sSQL += sqls;
			sSQL += ")";

			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sAttribs);
		}

		/// <summary>
		/// Combines an explicit idn list with exclusion by saved query. Unlike the int[]
		/// GetComputerData overload, the column is always Computer_Idn, whatever the first
		/// attribute is.
		/// </summary>
		public ComputerList GetComputerDataNotInQuery(string[] sAttribs, int[] iCidns, string sNotQuery)
		{
			string sAlias = "";
			string sSQL = GetModdedQuerySQL(sAttribs, ref sAlias);

			sSQL += "Computer_Idn IN (";
			for(int i=0; i<iCidns.Length; i++)
				sSQL = sSQL + iCidns[i].ToString() + ",";
			if(sSQL.EndsWith(","))
				sSQL = sSQL.Substring(0, sSQL.Length-1);
			sSQL = sSQL + ") AND " + sAlias + "Computer_Idn NOT IN (";
			SingleQuery sq = GetSingleQuery(sNotQuery);
			string sqls = sq.SQL;
			if(sqls.IndexOf(" ORDER BY ") > -1)
				sqls = sqls.Substring(0, sqls.IndexOf(" ORDER BY "));
			sSQL += sqls;
			sSQL += ")";

			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sAttribs);
		}

		/// <summary>
		/// sWhere goes straight to GetSQL as the filter, so the caller supplies the whole condition
		/// text. RemoveNoLock is not applied on this path.
		/// </summary>
		public ComputerList GetComputerListWhere(string [] sDisplay, string sWhere)
		{
			if(m_dw == null)
				m_dw = DalWrapper.BuildDalWrapper(GetConString());

			string sSQL = m_dw.GetSQL(this.GetConString(), sWhere, null, null, sDisplay, 0);
			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sDisplay);
		}

		/// <summary>
		/// Same as the previous overload, with sOrderBy passed to GetSQL as its third argument.
		/// </summary>
		public ComputerList GetComputerListWhere(string [] sDisplay, string sWhere, string [] sOrderBy)
		{
			if(m_dw == null)
				m_dw = DalWrapper.BuildDalWrapper(GetConString());

			string sSQL = m_dw.GetSQL(this.GetConString(), sWhere, sOrderBy, null, sDisplay, 0);
			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sDisplay);
		}

		/// <summary>
		/// Lists computers whose Last Hardware Scan Date is earlier than now minus iDays. For iDays
		/// 30, the cutoff is the current local time 30 days back.
		/// </summary>
		public ComputerList GetOldComputerList(string [] sDisplay, int iDays)
		{
			if(m_dw == null)
				m_dw = DalWrapper.BuildDalWrapper(GetConString());

			DateTime datetime = System.DateTime.Now.AddDays(-iDays);
			// DateTime.ToString() uses the current culture's format, so the literal text in this
			// filter changes with regional settings.
			string sWhere = "Computer.\"Last Hardware Scan Date\" < \"" + datetime.ToString() + "\"";

			string sSQL = m_dw.GetSQL(this.GetConString(), sWhere, null, null, sDisplay, 0);

			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sDisplay);
		}

		/// <summary>
		/// Runs the caller's SQL as given. sArr must name the result columns in the same order,
		/// since values are mapped by position.
		/// </summary>
		public ComputerList GetAllComputerList(string [] sArr, string sSQL)
		{
			DataTable dt = Get_TableValues(sSQL);
			return BuildComputerListFromTable(dt, sArr);
		}

		public ComputerList GetAllComputerList(string [] sArr)
		{
			if(m_dw == null)
				m_dw = DalWrapper.BuildDalWrapper(GetConString());

			string sSQL = m_dw.GetSQL(this.GetConString(), "", null, null, sArr, 0);
			// A null from GetSQL ends the call with null before any query runs.
			if(sSQL == null)
				return null;

			DataTable dt = Get_TableValues(sSQL);

			return BuildComputerListFromTable(dt, sArr);
		}

		/// <summary>
		/// Turns each row into a ComputerItem and stores column x under the name sArr[x], so the
		/// table needs at least sArr.Length columns lined up with sArr. A null or empty table gives
		/// null rather than an empty list. DBNull cells become null values, and other cells are
		/// stringified and trimmed.
		/// </summary>
		protected ComputerList BuildComputerListFromTable(DataTable dt, string [] sArr)
		{
			if(dt == null)
				return null;
			if(dt.Rows.Count == 0)
				return null;

			ComputerList colList = new ComputerList();
			for(int i=0; i<dt.Rows.Count; i++)
			{
				ComputerItem info = new ComputerItem();
				for(int x=0; x<sArr.Length; x++)
				{
					if(Convert.IsDBNull(dt.Rows[i][x]))
						info.SetValue(sArr[x], null);
					else
						info.SetValue(sArr[x], dt.Rows[i][x].ToString().Trim());

					// A case-insensitive match on these attribute names also fills the typed ID
					// and Name properties, and a DBNull id gives -1. When sArr holds both a device
					// and a computer id, the one later in sArr wins.
					switch(sArr[x].ToUpper())
					{
						case "DEVICE.ID":
							if(Convert.IsDBNull(dt.Rows[i][x]))
								info.ID = -1;
							else
								info.ID = GetInt(dt.Rows[i][x]);
							break;
						case "COMPUTER.ID":
							if(Convert.IsDBNull(dt.Rows[i][x]))
								info.ID = -1;
							else
								info.ID = GetInt(dt.Rows[i][x]);
							break;
						case "DEVICE.DEVICE NAME":
							if(Convert.IsDBNull(dt.Rows[i][x]))
								info.Name = "";
							info.Name = dt.Rows[i][x].ToString().Trim();
							break;
						case "COMPUTER.DISPLAY NAME":
							if(Convert.IsDBNull(dt.Rows[i][x]))
								info.Name = "";
							info.Name = dt.Rows[i][x].ToString().Trim();
							break;
					}
				}
				colList.Items.Add(info);
			}
			return colList;
		}

		/// <summary>
		/// Returns every Computer_Idn in ascending order. An empty table gives an empty array, and
		/// a null table gives null.
		/// </summary>
		public int [] GetAllComputerIdns()
		{
			string sSQL = "SELECT Computer_Idn FROM Computer ORDER BY Computer_Idn";

			DataTable dt = Get_TableValues(sSQL);
			if(dt == null)
				return null;

			int [] icidns = new int[dt.Rows.Count];
			for(int i=0; i<dt.Rows.Count; i++)
			{
				icidns[i] = GetInt(dt.Rows[i]["Computer_Idn"]);
			}

			return icidns;
		}

		public int [] GetAllLicensedComputerIdns()
		{
			// Same as GetAllComputerIdns, but skips rows whose DeviceId is the literal
			// 'Unassigned'.
			string sSQL = "SELECT Computer_Idn FROM Computer WHERE DeviceId <> 'Unassigned' ORDER BY Computer_Idn";

			DataTable dt = Get_TableValues(sSQL);
			if(dt == null)
				return null;

			int [] icidns = new int[dt.Rows.Count];
			for(int i=0; i<dt.Rows.Count; i++)
			{
				icidns[i] = GetInt(dt.Rows[i]["Computer_Idn"]);
			}

			return icidns;
		}
		
		/// <summary>
		/// Same shape as the computer version, reading MP_AC_Devices_Idn from MP_AC_Devices.
		/// </summary>
		public int []  GetAllDeviceIdns()
		{
			string sSQL = "SELECT MP_AC_Devices_Idn FROM MP_AC_Devices ORDER BY MP_AC_Devices_Idn";

			DataTable dt = Get_TableValues(sSQL);
			if(dt == null)
				return null;

			int [] icidns = new int[dt.Rows.Count];
			for(int i=0; i<dt.Rows.Count; i++)
			{
				icidns[i] = GetInt(dt.Rows[i]["MP_AC_Devices_Idn"]);
			}

			return icidns;
		}

		/// <summary>
		/// Does a linear search over the idns the named query returns. A null or empty result gives
		/// false.
		/// </summary>
		public bool IsComputerInQuery(string sQueryName, int iID)
		{
			int [] icidns = GetQueryComputerIdns(sQueryName);
			if(icidns == null)
				return false;
			if(icidns.Length == 0)
				return false;

			for(int i=0; i<icidns.Length; i++)
			{
				if(iID == icidns[i])
					return true;
			}

			return false;
		}

		/// <summary>
		/// Loads the stored QuerySQL and replaces its SELECT list with A0.Computer_Idn, dropping
		/// GROUP BY or ORDER BY and everything after it. It then appends " AND A0.Computer_Idn =
		/// id", so the stored SQL must already have a WHERE clause and use alias A0. Example:
		/// "SELECT A0.X FROM Computer A0 WHERE c ORDER BY A0.X" with id 5 becomes "SELECT
		/// A0.Computer_Idn FROM Computer A0 WHERE c AND A0.Computer_Idn = 5".
		/// </summary>
		public bool IsComputerInQuery(int iQueryIdn, int iComputerIdn)
		{
			string sSQL = "SELECT QuerySQL FROM Query WHERE Query_Idn = " + iQueryIdn.ToString();
			sSQL = Get_SingleValue(sSQL);

			if(sSQL != null && sSQL.Length > 0)
			{
				// IndexOf finds the first "FROM" anywhere in the text, case-insensitively, and
				// that position is the cut point.
				int idx = sSQL.ToUpper().IndexOf("FROM");
				string sFrom = sSQL.Substring(idx);
				// GROUP BY is searched first, so when it is present the cut there also removes any
				// ORDER BY that follows it.
				idx = sFrom.ToUpper().IndexOf("GROUP BY");
				if(idx < 0)
					idx = sFrom.ToUpper().IndexOf("ORDER BY");
				if(idx < 0)
					idx = sFrom.Length;

				sFrom = sFrom.Substring(0, idx);
				sSQL = "SELECT A0.Computer_Idn " + sFrom;
			}

			if(sSQL == null || sSQL.Length == 0)
				return false;

			sSQL = sSQL + " AND A0.Computer_Idn = " + iComputerIdn.ToString();
			// Any non-empty returned value counts as membership.
			string sVal = Get_SingleValue(sSQL);
			if(sVal == null || sVal.Length == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Same membership test for an MP query. Here the SQL comes from Cache.BuildSQL with
		/// Device.ID as the only column, and the original SELECT list is kept. The appended filter
		/// uses A0.MP_AC_Devices_Idn, so iComputerIdn is a device idn here.
		/// </summary>
		public bool IsComputerInACQuery(int iQueryIdn, int iComputerIdn)
		{
			MPQuery ql = GetMPQuery(iQueryIdn);
			string sSQL = this.Cache.BuildSQL(new string [] { "Device.ID" }, ql.QueryString);

			if(sSQL != null && sSQL.Length > 0)
			{
				int idx = sSQL.ToUpper().IndexOf("FROM");
				string sFrom = sSQL.Substring(idx);
				idx = sFrom.ToUpper().IndexOf("GROUP BY");
				if(idx < 0)
					idx = sFrom.ToUpper().IndexOf("ORDER BY");
				if(idx < 0)
					idx = sFrom.Length;

				sFrom = sFrom.Substring(0, idx);
				// Rejoins the text before the first FROM with the trimmed FROM part, so only the
				// trailing GROUP BY or ORDER BY part is removed.
				sSQL = sSQL.Substring(0, sSQL.ToUpper().IndexOf("FROM")) + sFrom;
			}

			if(sSQL == null || sSQL.Length == 0)
				return false;

			sSQL = sSQL + " AND A0.MP_AC_Devices_Idn = " + iComputerIdn.ToString();
			string sVal = Get_SingleValue(sSQL);
			if(sVal == null || sVal.Length == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Looks up the stored SQL by name with a parameter instead of by idn, and returns false at
		/// once when no SQL is found.
		/// </summary>
		public bool IsComputerInQuery2(string sQueryName, int iComputerIdn)
		{
			string sSQL = "SELECT QuerySQL FROM Query WHERE Name = ?";
			sSQL = Get_Single_Value_Param(sSQL, "Name", sQueryName);

			if(sSQL != null && sSQL.Length > 0)
			{
				int idx = sSQL.ToUpper().IndexOf("FROM");
				string sFrom = sSQL.Substring(idx);
				idx = sFrom.ToUpper().IndexOf("GROUP BY");
				if(idx < 0)
					idx = sFrom.ToUpper().IndexOf("ORDER BY");
				if(idx < 0)
					idx = sFrom.Length;

				sFrom = sFrom.Substring(0, idx);
				sSQL = "SELECT A0.Computer_Idn " + sFrom;

				sSQL = sSQL + " AND A0.Computer_Idn = " + iComputerIdn.ToString();
				
				string sVal = Get_SingleValue(sSQL);
				if(sVal == null || sVal.Length == 0)
					return false;

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Static form of the same rewrite: it keeps the text from the first FROM up to GROUP BY or
		/// ORDER BY and puts "SELECT A0.Computer_Idn" in front. Null or empty input is returned
		/// unchanged.
		/// </summary>
		public static string ReplaceSelectWithComputerIdn(string sSQL)
		{
			if(sSQL != null && sSQL.Length > 0)
			{
				int idx = sSQL.ToUpper().IndexOf("FROM");
				string sFrom = sSQL.Substring(idx);
				idx = sFrom.ToUpper().IndexOf("GROUP BY");
				if(idx < 0)
					idx = sFrom.ToUpper().IndexOf("ORDER BY");
				if(idx < 0)
					idx = sFrom.Length;

				sFrom = sFrom.Substring(0, idx);
				sSQL = "SELECT A0.Computer_Idn " + sFrom;
			}
			return sSQL;
		}

		/// <summary>
		/// Checks that a target's query has a non-empty filter: Filter from Query for LDMS, or
		/// QueryString from MP_Query for INVENTORY. For any other product, filter stays null, Trim
		/// throws, and the catch turns that into false. An empty trimmed filter also gives false.
		/// </summary>
		public bool CheckQueryAssociation(LDPRODUCT product, int query_idn)
		{
			bool ret = true;
			string filter = null;
			try
			{
				if (product == LDPRODUCT.LDMS)
				{
					filter = Get_SingleValue(String.Format("SELECT Filter FROM Query WHERE Query_Idn = {0}", query_idn));
				}
				else if (product == LDPRODUCT.INVENTORY)
				{
					filter = Get_SingleValue(String.Format("SELECT QueryString FROM MP_Query WHERE MP_Query_Idn = {0}", query_idn));
				}
				if(String.IsNullOrEmpty(filter.Trim()))
				{
					ret = false;
				}
			}
			catch
			{
				ret = false;
			}
			// Every false result writes an error entry with the query id to the Application log,
			// whichever step failed.
			if (!ret)
			{
				EventLog log = new EventLog();
				log.Log = "Application";
				log.Source = "CYVIVIA Data Analytics";
				log.WriteEntry(String.Format("One or more of the Target definitions are missing.  Please correct the Target list.  Query id: {0}",query_idn), EventLogEntryType.Error);
			}

			return ret;
		}

		/// <summary>
		/// Returns the computer idns for a named query. It first rebuilds SQL from the stored
		/// Filter through GetSQL with Computer.ID as the only column, and falls back to the stored
		/// QuerySQL if that throws. Either way, the SELECT list is then replaced and each value is
		/// converted with Convert.ToInt32, which throws on non-numeric text.
		/// </summary>
		public int[] GetQueryComputerIdns(string sQueryName)
		{
			string sSQL = "SELECT Filter FROM Query WHERE Name = ?";
			string sWhere = Get_Single_Value_Param(sSQL, "Name", sQueryName);
			try
			{
				if (m_dw == null)
					m_dw = DalWrapper.BuildDalWrapper(GetConString());

				sSQL = m_dw.GetSQL(this.GetConString(), sWhere, null, null, new string[] { "Computer.ID" }, 0);
			}
			catch
			{
				sSQL = "SELECT QuerySQL FROM Query WHERE Name = ?";
				sSQL = Get_Single_Value_Param(sSQL, "Name", sQueryName);
			}
			if(sSQL == null || sSQL.Length == 0)
				return null;

			// The rewrite also strips GROUP BY and ORDER BY, so the returned idns come in whatever
			// order the database produces.
			sSQL = ReplaceSelectWithComputerIdn(sSQL);

			string[] sCidns = Get_MultipleValues(sSQL);
			if(sCidns == null)
				return null;

			int [] icidns = new int[sCidns.Length];
			for(int i=0; i<sCidns.Length; i++)
			{
				icidns[i] = System.Convert.ToInt32(sCidns[i]);
			}

			return icidns;
		}

		/// <summary>
		/// Device counterpart of GetQueryComputerIdns: SQL is built from the MP query's QueryString
		/// with Device.ID and run without rewriting. A missing query, no SQL, or a failed lookup
		/// each give null.
		/// </summary>
		public int[] GetQueryDeviceIdns(string sQueryName)
		{
			MPQuery mp = GetMPQuery(sQueryName);
			if (mp == null)
				return null;

			string sSQL = this.Cache.BuildSQL(new string[] { "Device.ID" }, mp.QueryString);

			if (sSQL == null || sSQL.Length == 0)
				return null;

			string[] sCidns = Get_MultipleValues(sSQL);
			if (sCidns == null)
				return null;

			int[] icidns = new int[sCidns.Length];
			for (int i = 0; i < sCidns.Length; i++)
			{
				icidns[i] = System.Convert.ToInt32(sCidns[i]);
			}

			return icidns;

		}

		/// <summary>
		/// Deletes a computer's rows from every table in TableOrder within one transaction,
		/// matching each table's own column to iComputer. The first failing DELETE rolls back and
		/// returns false. Otherwise the result is the success of the commit.
		/// </summary>
		public bool DeleteComputer(int iComputer)
		{
			// m_To is built once per instance and reused by later deletes.
			if (m_To == null)
				m_To = new TableOrder(this);

			this.BeginTransaction();

			bool retVal = true;
			// Walking from last to first clears tables later in m_To.Tables before earlier ones,
			// so the list order sets the delete order.
			for(int i= (m_To.Tables.Count-1); i>=0; i--)
			{
				TableCol tc = (TableCol)m_To.Tables[i];
				if(!Execute_Statement("DELETE FROM " + tc.Table + " WHERE " + tc.Column + " = " + iComputer.ToString()))
				{
					retVal = false;
					this.RollBackTransaction();
					break;
				}
			}

			if(retVal)
			{
				if(!this.CommitTransaction())
					return false;
			}
			else
				return false;

			return true;
		}

		/// <summary>
		/// Passes the id, boxed in an object array, by ref to the data layer's DeleteDevices with
		/// DBCache's connection string. Any exception's message is kept in m_LastError, and false
		/// is returned.
		/// </summary>
		public bool DeleteDevice(int computerId)
		{
            try
            {
                object array = new object[] { computerId };
                DBCache.db.IDal.DeleteDevices(DBCache.db.ConnectionString, ref array);
                return true;
            }
            catch(System.Exception ex)
            {
                m_LastError = ex.Message;
                return false;
            }
		}

		public string GetDeviceIdFromComputerIdn(int iComputer)
		{
            // Trims the DeviceId text returned for this idn.
            return Get_SingleValue("SELECT DeviceId FROM Computer WHERE Computer_Idn = " + iComputer.ToString()).Trim();

		}

		/// <summary>
		/// QUERY_TYPE.ALL skips the type filter, and any other value filters on its numeric enum
		/// value. Rows are sorted by Name, and null is returned when there are none.
		/// </summary>
		public SingleQuery [] GetAllQueries(QUERY_TYPE eType)
		{
			String strSQL = "SELECT * FROM Query ";

			switch(eType)
			{
				case QUERY_TYPE.ALL:
					break;

				default:
					strSQL = strSQL + " WHERE QueryType = " + ((int)eType).ToString();
					break;
			}

			strSQL = strSQL + " ORDER BY Name";

			DataTable dt = Get_TableValues(strSQL);
			return BuildQueriesFromTable(dt);
		}

		/// <summary>
		/// Joins console users to their queries and returns "UserName\Name" strings with trailing
		/// spaces removed, sorted by user then name. For example, user "admin " with query "All
		/// PCs" gives "admin\All PCs". Returns null when nothing matches.
		/// </summary>
		public string[] GetAllQueryUserNamesAndNames(QUERY_TYPE eType)
		{
			String strSQL = "SELECT A.UserName, B.Name FROM ConsoleUser A, Query B WHERE A.ConsoleUser_Idn = B.ConsoleUser_Idn";

			switch(eType)
			{
				case QUERY_TYPE.ALL:
					break;

				default:
					strSQL = strSQL + " AND QueryType = " + ((int)eType).ToString();
					break;
			}

			strSQL = strSQL + " ORDER BY A.UserName, B.Name";

			DataTable dt = Get_TableValues(strSQL);
			if(dt != null && dt.Rows.Count > 0)
			{
				String [] strList = new String[dt.Rows.Count];
				for(int i=0; i<dt.Rows.Count; i++)
					strList[i] = dt.Rows[i]["UserName"].ToString().TrimEnd() + "\\" + dt.Rows[i]["Name"].ToString().TrimEnd();

				return strList;
			}

			return null;
		}

		/// <summary>
		/// When several queries share the name, only the first row is used; null means no query has
		/// that name.
		/// </summary>
		public SingleQuery GetSingleQuery(string sQueryName)
		{
			string sSQL = "SELECT * FROM Query WHERE Name = ?";
			DataTable dt = Get_TableValues_Param(sSQL, "Name", sQueryName);

			SingleQuery [] sql = BuildQueriesFromTable(dt);
			if(sql == null)
				return null;
			if(sql.Length == 0)
				return null;

			return sql[0];
		}

		/// <summary>
		/// A null or empty table gives null, so callers get null rather than an empty array.
		/// </summary>
		private SingleQuery[] BuildQueriesFromTable(DataTable dt)
		{
			if(dt == null)
				return null;

			if(dt.Rows.Count == 0)
				return null;

			SingleQuery [] queries = new SingleQuery[dt.Rows.Count];
			for(int i=0; i<dt.Rows.Count; i++)
			{
				queries[i] = new SingleQuery(dt.Rows[i]);
			}

			return queries;
		}

		public bool DeleteDeliveryMethod(string sMethodName)
		{
			string sSQL = "DELETE FROM DeliveryMethod WHERE Name = ?";
			return Execute_Param(sSQL, "Name", sMethodName);
		}

		/// <summary>
		/// Clears QueryFields, QuerySort, CustomGroupQuery and CustomGroupColumnSet while the Query
		/// row still exists, because each subquery finds the idn through that row. Only the last
		/// delete's result is returned, and no transaction wraps the steps.
		/// </summary>
		public bool DeleteQuery(string sQueryName)
		{
			string sSQL = "DELETE FROM QueryFields WHERE Query_idn in (SELECT Query_Idn FROM Query WHERE Name = ?)";
			this.Execute_Param(sSQL, "Name", sQueryName);
			sSQL = "DELETE FROM QuerySort WHERE Query_idn in (SELECT Query_Idn FROM Query WHERE Name = ?)";
			this.Execute_Param(sSQL, "Name", sQueryName);
			sSQL = "DELETE FROM CustomGroupQuery WHERE Member_idn in (SELECT Query_Idn FROM Query WHERE Name = ?)";
			this.Execute_Param(sSQL, "Name", sQueryName);
			sSQL = "DELETE FROM CustomGroupColumnSet WHERE Member_idn in (SELECT Query_Idn FROM Query WHERE Name = ?)";
			this.Execute_Param(sSQL, "Name", sQueryName);
			sSQL = "DELETE FROM Query WHERE Name = ?";
			
			return this.Execute_Param(sSQL, "Name", sQueryName);
		}

		/// <summary>
		/// Uses the same pattern for packages: the relationships, files and detection rows go first
		/// while PACKAGE can still resolve the idn. Only the final delete's result is returned.
		/// </summary>
		public bool DeletePackage(string sPackageName)
		{
			string sSQL = "DELETE FROM PACKAGE_RELATIONSHIPS WHERE PACKAGE_IDN = (SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ?)";
			this.Execute_Param(sSQL, "NAME", sPackageName);
			sSQL = "DELETE FROM PACKAGE_FILES WHERE PACKAGE_IDN = (SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ?)";
			this.Execute_Param(sSQL, "NAME", sPackageName);
			sSQL = "DELETE FROM PACKAGE_DETECTION WHERE PACKAGE_IDN = (SELECT PACKAGE_IDN FROM PACKAGE WHERE NAME = ?)";
			this.Execute_Param(sSQL, "NAME", sPackageName);
			sSQL = "DELETE FROM PACKAGE WHERE NAME = ?";
			
			return this.Execute_Param(sSQL, "NAME", sPackageName);
		}

		/// <summary>
		/// Deletes a task's child rows from tables chosen by database version, then
		/// LD_TASK_MACHINE, then LD_TASK. Each deeper version level adds newer tables, and the
		/// deepest level runs first. A statement that returns false stops the method with false,
		/// while an exception from a child delete is swallowed and the next table is tried.
		/// </summary>
		public bool DeleteTask(int iIdn)
		{
			string sSQL = "";

			if(LDMS.Version >= DBVERSION.LDMS_8_5)
			{
				if(LDMS.Version >= DBVERSION.LDMS_9_0)
				{
					if(LDMS.Version >= DBVERSION.LDMS_9_6)
					{
						// Only 9.61 and later clear TaskPolicy and ApmTaskObjects, ahead of the
						// 9.6 tables below.
						if(LDMS.Version >= DBVERSION.LDMS_9_61)
						{
							try
							{
								sSQL = "DELETE FROM TaskPolicy WHERE LD_TASK_IDN = " + iIdn.ToString();
								if(!this.Execute_Statement(sSQL))
									return false;
							}
							catch
							{
							}

							try
							{
								sSQL = "DELETE FROM ApmTaskObjects WHERE LD_TASK_IDN = " + iIdn.ToString();
								if(!this.Execute_Statement(sSQL))
									return false;
							}
							catch
							{
							}
						}

						try
						{
							sSQL = "DELETE FROM TaskAllowedMachines WHERE LD_TASK_IDN = " + iIdn.ToString();
							if(!this.Execute_Statement(sSQL))
								return false;
						}
						catch
						{
						}
					
						try
						{
							sSQL = "DELETE FROM TaskContent WHERE LD_TASK_IDN = " + iIdn.ToString();
							if(!this.Execute_Statement(sSQL))
								return false;
						}
						catch
						{
						}
					
						try
						{
							sSQL = "DELETE FROM TaskFiles WHERE LD_TASK_IDN = " + iIdn.ToString();
							if(!this.Execute_Statement(sSQL))
								return false;
						}
						catch
						{
						}
					}

					try
					{
						sSQL = "DELETE FROM LD_TASK_USER WHERE LD_TASK_IDN = " + iIdn.ToString();
						if(!this.Execute_Statement(sSQL))
							return false;
					}
					catch
					{
					}
				
					try
					{
						sSQL = "DELETE FROM LD_TASK_SMTP WHERE LD_TASK_IDN = " + iIdn.ToString();
						if(!this.Execute_Statement(sSQL))
							return false;
					}
					catch
					{
					}
				
					try
					{
						sSQL = "DELETE FROM TaskBnfMacros WHERE LD_TASK_IDN = " + iIdn.ToString();
						if(!this.Execute_Statement(sSQL))
							return false;
					}
					catch
					{
					}

					try
					{
						sSQL = "DELETE FROM ScheduledQueries WHERE LD_TASK_IDN = " + iIdn.ToString();
						if(!this.Execute_Statement(sSQL))
							return false;
					}
					catch
					{
					}
				}

				try
				{
					sSQL = "DELETE FROM ApmCommandLines WHERE LD_TASK_IDN = " + iIdn.ToString();
					if(!this.Execute_Statement(sSQL))
						return false;
				}
				catch
				{
				}

				try
				{
					sSQL = "DELETE FROM DistributionTaskLog WHERE LD_TASK_IDN = " + iIdn.ToString();
					if(!this.Execute_Statement(sSQL))
						return false;
				}
				catch
				{
				}

				try
				{
					sSQL = "DELETE FROM LD_LDAP_TARGETS WHERE LD_TASK_IDN = " + iIdn.ToString();
					if(!this.Execute_Statement(sSQL))
						return false;
				}
				catch
				{
				}
			}

			try
			{
				sSQL = "DELETE FROM LD_TASK_MACHINE WHERE LD_TASK_IDN = " + iIdn.ToString();
				if(!this.Execute_Statement(sSQL))
					return false;
			}
			catch
			{
			}

			// This delete has no try, so exceptions reach the caller; DeleteTask(string) catches
			// them.
			sSQL = "DELETE FROM LD_TASK WHERE LD_TASK_IDN = " + iIdn.ToString();
			if(!this.Execute_Statement(sSQL))
				return false;
			
			return true;
		}

		/// <summary>
		/// Deletes every task with that name and keeps going past failures. Returns false if any
		/// deletion failed or threw, and true when no task matches.
		/// </summary>
		public bool DeleteTask(string sTaskName)
		{
			string sSQL = "SELECT LD_TASK_IDN FROM LD_TASK WHERE TASK_NAME = ?";
			DataTable dt = Get_TableValues_Param(sSQL, "TASK_NAME", sTaskName);
			bool bRet = true;

			if(dt != null && dt.Rows.Count > 0)
			{
				for(int i=0; i<dt.Rows.Count; i++)
				{
					try
					{
						if(!DeleteTask(Convert.ToInt32(dt.Rows[i][0])))
							bRet = false;
					}
					catch
					{
						bRet = false;
					}
				}
			}

			return bRet;
		}

		/// <summary>
		/// Below version 9.0, ProductLicense rows are found by Product_Idn; from 9.0 on they are
		/// found through CustomGroupProduct. That license delete must run before CustomGroupProduct
		/// is cleared further down, since it reads those rows. Only the final Product delete's
		/// result is returned.
		/// </summary>
		public bool DeleteProduct(string sProductName)
		{
			string sSQL = "";
			if(LDMS.Version < CyviVia.ManagementSuite.Database.DBVERSION.LDMS_9_0)
			{
				sSQL = "DELETE FROM ProductLicense WHERE Product_Idn = (SELECT Product_Idn FROM Product WHERE Title = ?)";
				this.Execute_Param(sSQL, "Title", sProductName);
			}
			else
			{
				sSQL = "DELETE FROM ProductLicense WHERE CustomGroupProduct_Idn IN (SELECT CustomGroupProduct_Idn FROM CustomGroupProduct WHERE Member_Idn = (SELECT Product_Idn FROM Product WHERE Title = ?))";
				this.Execute_Param(sSQL, "Title", sProductName);
			}

			sSQL = "DELETE FROM ProductDowngrade WHERE Product_Idn = (SELECT Product_Idn FROM Product WHERE Title = ?)";
			this.Execute_Param(sSQL, "Title", sProductName);
			sSQL = "DELETE FROM ProductGroup WHERE Product_Idn = (SELECT Product_Idn FROM Product WHERE Title = ?)";
			this.Execute_Param(sSQL, "Title", sProductName);
			sSQL = "DELETE FROM ProductFile WHERE Product_Idn = (SELECT Product_Idn FROM Product WHERE Title = ?)";
			this.Execute_Param(sSQL, "Title", sProductName);
			sSQL = "DELETE FROM CustomGroupProduct WHERE Member_Idn = (SELECT Product_Idn FROM Product WHERE Title = ?)";
			this.Execute_Param(sSQL, "Title", sProductName);
			sSQL = "DELETE FROM Product WHERE Title = ?";
			
			return this.Execute_Param(sSQL, "Title", sProductName);
		}

		/// <summary>
		/// Closes m_SchedAccess if it is open, then clears the field. Exceptions are ignored, so
		/// the field stays set if Close throws.
		/// </summary>
		protected void DisconnectFromAccess()
		{
			try
			{
				if(m_SchedAccess != null)
				{
					if(m_SchedAccess.State == ConnectionState.Open)
						m_SchedAccess.Close();

					m_SchedAccess = null;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Opens m_SchedAccess on the given file through the Jet OLE DB 4.0 provider. Returns false
		/// if creating or opening the connection throws.
		/// </summary>
		protected bool ConnectToAccess(string sFileName)
		{
			//Path to our Access database
			string conString = "Provider=Microsoft.Jet.Oledb.4.0; data source=" + sFileName;
			try
			{
				//Initialize the connection
				m_SchedAccess = new OleDbConnection(conString);
				m_SchedAccess.Open();

				return true;
			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// GetDBValues loads the object's Idn, which is written into the UPDATE text, while the
		/// image string is bound as the BITMAP parameter.
		/// </summary>
		public bool SetObjectImage(string sObject, string sImage)
		{
			SingleObject so = new SingleObject(sObject);
			so.DB = this;
			so.GetDBValues();

			string sSQL = "UPDATE METAOBJRELATIONS SET BITMAP = ? WHERE METAOBJECTS_IDN = " + so.Idn.ToString();
			return Execute_Param(sSQL, "BITMAP", sImage);
		}

		/// <summary>
		/// Inserts the name only when the lookup returns an empty string; a non-empty result means
		/// it already exists and counts as success. Length is read directly, so a missing row must
		/// come back as empty text.
		/// </summary>
		public bool AddEventLogName(string sName)
		{
			string sSQL = "SELECT LogName FROM EventLog_LogNames WHERE LogName = ?";
			string sValue = Get_Single_Value_Param(sSQL, "LogName", sName);

			if(sValue.Length == 0)
				return Insert_Value_Param("INSERT INTO EventLog_LogNames(LogName) VALUES (?)", "LogName", sName);
			else
				return true;	// already added
		}

		/// <summary>
		/// Same check-then-insert as AddEventLogName, for the log source table.
		/// </summary>
		public bool AddEventLogSource(string sName)
		{
			string sSQL = "SELECT LogSource FROM EventLog_LogSources WHERE LogSource = ?";
			string sValue = Get_Single_Value_Param(sSQL, "LogSource", sName);

			if(sValue.Length == 0)
				return Insert_Value_Param("INSERT INTO EventLog_LogSources(LogSource) VALUES (?)", "LogSource", sName);
			else
				return true;	// already added
		}

		/// <summary>
		/// Same check-then-insert as AddEventLogName, for the log category table.
		/// </summary>
		public bool AddEventLogCat(string sName)
		{
			string sSQL = "SELECT LogCat FROM EventLog_LogCats WHERE LogCat = ?";
			string sValue = Get_Single_Value_Param(sSQL, "LogCat", sName);

			if(sValue.Length == 0)
				return Insert_Value_Param("INSERT INTO EventLog_LogCats(LogCat) VALUES (?)", "LogCat", sName);
			else
				return true;	// already added
		}

		/// <summary>
		/// Walks the child objects of "Computer.Event Logs" and registers the last dot-separated
		/// segment of each child's BNF path as a log name. For example, a path ending in ".System"
		/// adds "System". Failures for one child are skipped, and having no children also returns
		/// true.
		/// </summary>
		public bool UpdateEventLogNames()
		{
			SingleObject so = new SingleObject("Computer.Event Logs");
			so.DB = this;
			so.GetDBValues();
			int [] sChildren = so.GetChildObjects(so.ObjRelIdn);
			if(sChildren == null)
				return true;
			for(int i=0; i<sChildren.Length; i++)
			{
				try
				{
					string sFull = so.GetBNFByRel(sChildren[i]);
					string sName = sFull.Substring(sFull.LastIndexOf(".") + 1);
					this.AddEventLogName(sName);
				}
				catch
				{
				}
			}

			return true;
		}
	}
}
