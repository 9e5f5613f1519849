/*
 * Connects to one inventory database and reads and writes the metadata that describes objects and
 * attributes, plus the per-computer values stored under them. A dotted BNF path is split into
 * objects in METAOBJECTS, chained through parent links in METAOBJRELATIONS; attributes go into
 * METAATTRIBUTES and are tied to an object relation in METAOBJATTRRELATIONS. Most insert helpers
 * run an INSERT and then SELECT the new row back to learn its id, with Oracle variants writing 0
 * into the id column. AddToMOR, AddToMA and AddToMOA stamp METASYSTEMS through SetModifiedTime,
 * and licensing questions go to a KeyCache created on first use.
 */
using System;
using System.Collections;
using System.IO;

using CyviVia.ManagementSuite;
using SolneNix.QuabeRex;
using DorteRen.Licensing;
using DorteRen.WinConsole;
using DorteRen.Database;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using DorteRen.Database.Properties;


namespace DorteRen.Database
{
	public partial class SingleDatabase:QuabeRex
	{
		public const string CODE = "87YYGGO09";
		/// <summary>
		/// Verbatim string, so the constant holds two backslash characters.
		/// </summary>
		public const string GROUPDIV = @"\\";
		
		#region Properties
		private int m_iMaxRollup = 2097152;

		private FileStream m_strm;
		/// <summary>
		/// When non-null, AddToTextBox appends a timestamped line to it; null turns file logging
		/// off.
		/// </summary>
		private StreamWriter m_writer;

		private DalWrapper m_dw = null;

		/// <summary>
		/// Only stored and handed out through SchedAccess; nothing here opens or closes it.
		/// </summary>
		protected OleDbConnection m_SchedAccess = null;

		/// <summary>
		/// Created on first use by RefreshKeys or any licensing query, so callers never need to set
		/// it up first.
		/// </summary>
		KeyCache m_kCache = null;

		TableOrder m_To = null;

		/// <summary>
		/// Set by Connect from IsOracle; the query builders below test IsOracle directly rather
		/// than this field.
		/// </summary>
		bool m_bIsOracle = false;

		CachedMetaData m_Cache = null;

		string m_ConsoleUser = "";

		Scope[] m_aScopes = null;

		/// <summary>
		/// AddAttribute compares a table name against this and substitutes it when no table is
		/// given.
		/// </summary>
		public static string UNMODTABLE = QuabeRex.UNMODELEDTABLE;
        	public string ConsoleUser
        	{
            	get { return m_ConsoleUser; }
            	set { m_ConsoleUser = value; }
        	}

		/// <summary>
		/// On first read, the getter builds a second SingleDatabase from the same connection string
		/// and passes it by ref to CachedMetaData. That constructor connects immediately, so this
		/// first read can throw the same ArgumentException that Connect throws.
		/// </summary>
		public CachedMetaData Cache
		{
			get
			{
				if ( m_Cache == null )
				{
					SingleDatabase db = new SingleDatabase ( GetConString() );
					m_Cache = new CachedMetaData ( ref db );
				}
				return m_Cache;
			}
			set { m_Cache = value; }
		}


		public TableOrder TableO
		{
			get { return m_To; }
			set { m_To = value; }
		}

		#endregion

		#region Licensing
		/// <summary>
		/// The first call only creates the cache; later calls ask the existing cache to refresh
		/// itself.
		/// </summary>
		public virtual void RefreshKeys()
		{
			if ( m_kCache == null )
				m_kCache = new DorteRen.Licensing.KeyCache ( this );
			else
				m_kCache.RefreshKeys();
		}

		/// <summary>
		/// An EMPOWER database counts as licensed for every computer and product without consulting
		/// keys; otherwise the answer comes from the lazily built key cache.
		/// </summary>
		public bool IsLicensed( int iComputerID, DorteRen.Licensing.PRODUCTNAMES prod,
			 DorteRen.Licensing.PRODUCTVERSION sVer )
		{
			if ( Type == QuabeRex.DB_TYPE.EMPOWER )
				return true;
			if ( m_kCache == null )
				m_kCache = new DorteRen.Licensing.KeyCache ( this );

			return m_kCache.IsLicensed ( iComputerID, prod, sVer );
		}

		/// <summary>
		/// Same EMPOWER short-circuit as IsLicensed, but it delegates to the cache's looser
		/// IsLicensedLike match.
		/// </summary>
		public bool IsLicensedLike( int iComputerID, DorteRen.Licensing.PRODUCTNAMES prod,
			 DorteRen.Licensing.PRODUCTVERSION sVer )
		{
			if ( Type == QuabeRex.DB_TYPE.EMPOWER )
				return true;
			if ( m_kCache == null )
				m_kCache = new DorteRen.Licensing.KeyCache ( this );

			return m_kCache.IsLicensedLike ( iComputerID, prod, sVer );
		}

		/// <summary>
		/// The product string is mapped through Key2.GetName before the lookup; unlike IsLicensed,
		/// there is no EMPOWER short-circuit here.
		/// </summary>
		public int GetMaxLicensedComputerIdn( string sProd, DorteRen.Licensing.PRODUCTVERSION ver )
		{
			if ( m_kCache == null )
				m_kCache = new DorteRen.Licensing.KeyCache ( this );

			return m_kCache.GetMaxComputerIdn( Key2.GetName ( sProd ), ver );
		}
		public int GetMaxLicensedComputerIdn( DorteRen.Licensing.PRODUCTNAMES prod, DorteRen.Licensing.PRODUCTVERSION ver )
		{
			if ( m_kCache == null )
				m_kCache = new DorteRen.Licensing.KeyCache ( this );

			return m_kCache.GetMaxComputerIdn( prod, ver );
		}

		/// <summary>
		/// Pure delegation to the key cache, which is built on first use.
		/// </summary>
		public int GetLicenseCountForProduct( DorteRen.Licensing.PRODUCTNAMES prod, DorteRen.Licensing.PRODUCTVERSION ver )
		{
			if ( m_kCache == null )
				m_kCache = new DorteRen.Licensing.KeyCache ( this );

			return m_kCache.GetCountForProduct( prod, ver );

		}
		public int GetLicensedComputerCount()
		{
			if ( m_kCache == null )
				m_kCache = new DorteRen.Licensing.KeyCache ( this );

			return m_kCache.GetLicensedComputerCount();
		}
#endregion

		#region SingleDatabaseSpecific

		protected OleDbConnection SchedAccess
		{
			get { return m_SchedAccess; }
			set { m_SchedAccess = value; }
		}

		/// <summary>
		/// The returned hint has spaces on both sides so it can be pasted straight after a table
		/// name; Oracle gets an empty string because it takes no such hint.
		/// </summary>
		public string GetNoLock()
		{
			if ( IsOracle )
				return "";
			else
				return " (nolock) ";
		}

		/// <summary>
		/// The text first goes to the attached form when one is set, then to the log file as "short
		/// date, short time, tab, text". File write failures are caught and dropped so logging
		/// never interrupts the caller.
		/// </summary>
		protected void AddToTextBox ( string sText )
		{
			if ( m_Tb != null )
				m_Tb.SetText ( sText );
			try
			{
				if ( m_writer != null )
					m_writer.WriteLine ( System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString() + "\t" + sText );
			}
			catch
			{

			}
		}
		#endregion SingleDatabaseSpecific


		#region Constructor & Destructor
		/// <summary>
		/// Does not connect; a caller using this constructor must call Connect before issuing
		/// queries.
		/// </summary>
		public SingleDatabase() : base() {}
		/// <summary>
		/// Connects at once, so construction fails with ArgumentException when the connection or
		/// version check fails.
		/// </summary>
		public SingleDatabase ( string sConString ) : base ( sConString )
		{
           	 	Connect();
		}

		/// <summary>
		/// Closes the log file when the object is finalized.
		/// </summary>
		~SingleDatabase()
		{
			CloseLogFile();
		}
		#endregion Constructor & Destructor

		#region Connect methods
		/// <summary>
		/// Either returns true or throws: a failed base connect becomes an ArgumentException, and
		/// so does a database whose Version is below 4.
		/// </summary>
		public override bool Connect()
		{
			bool bret = base.Connect();
			if ( !bret )
				throw new System.ArgumentException ( Properties.Resources.Could_not_connect_to_the, Resources.Connection_String );
			m_bIsOracle = IsOracle;

			if ( (int) Version < 4 )
				throw new System.ArgumentException ( Resources.This_is_not_valid_database,
					 "sConString" );
			return bret;
		}

		public virtual DB_VERSION GetVersion()
		{
			return Version;
		}

		
		#endregion Connect methods

		

		#region DataInsert methods

		/// <summary>
		/// Writes one attribute value for a computer. A negative computer id returns false before
		/// any query, and UNMODELEDDATA rows go to InsertOrUpdateUnmodeledData using the
		/// attribute's column. For other tables, existing rows for the computer are updated; if
		/// there are none, a row is inserted. DATETIME attributes are converted with
		/// Convert.ToDateTime before binding, and other types are bound as the raw string.
		/// </summary>
		public bool InsertOrUpdateData ( int iComputer, SingleAttribute sa, string sValue )
		{
			if ( iComputer < 0 )
				return false;
			if ( sa.Table == "UNMODELEDDATA" )
				return InsertOrUpdateUnmodeledData ( iComputer, sa, sValue, sa.Column );
			else
			{
				string sIdnColumn = sa.GetIdnColumn();
				string sSQL = "SELECT " + sa.Column + " FROM " + sa.Table
					+ " WHERE " + sIdnColumn + " = " + iComputer.ToString();
				DataTable dt = Get_TableValues ( sSQL );
                
				// A null table, from a failed select, is treated like no rows and leads to the
				// insert path.
				if ( dt == null || dt.Rows.Count == 0 )
				{
					int iMaxSeqIdn = 1;
					// Only one-to-many tables in a rollup database carry their own sequence id. It
					// is the computer's current MAX plus one, so a max of 3 gives 4, and an empty
					// result leaves it at 1.
					if ( IsRollup && sa.OneToMany )
					{
						string sMaxSeqIdn = "SELECT MAX(" + sa.Table + "_IDN) FROM "
							+ sa.Table + " WHERE Computer_Idn = "
							+ iComputer.ToString();
						string sMax = Get_SingleValue ( sMaxSeqIdn );
						if ( sMax != null && sMax.Length > 0 )
						{
							try
							{
								// If the MAX value is not an integer, the sequence id stays at 1.
								iMaxSeqIdn = Convert.ToInt32 ( sMax ) + 1;
							}
							catch
							{
							}
						}
					}
					//temp fixup we should not insert into computer if it does not exist
					if ( sa.Table.ToUpper() == "COMPUTER" )
					{
						// Returning false here, with m_LastError set, keeps a new Computer row
						// from being created through this path; the check ignores case.
						m_LastError = "Cannot insert into Computer since a computer does not exist";
						return false;
					}
					// Example with id column Computer_Idn, table Processor, column Speed, rollup
					// one-to-many, computer 5 and max 2: INSERT INTO Processor(Computer_Idn,
					// Processor_Idn, Speed) VALUES(5, 3, ?).
					sSQL = "INSERT INTO " + sa.Table + "(" + sIdnColumn + ", "
						+ ( ( sa.OneToMany && IsRollup ) ? ( sa.Table + "_Idn, " ) : "" ) + sa.Column + ") VALUES("
						+ iComputer.ToString()
						+ ( ( sa.OneToMany && IsRollup ) ? ( ", " + iMaxSeqIdn.ToString() ) : "" ) + ", ?)";
				}
				else
				{
					// The WHERE clause matches on the computer only, so every existing row for
					// that computer gets the new value.
					sSQL = "UPDATE " + sa.Table + " SET " + sa.Column + " = ? WHERE "
						+ sIdnColumn + " = " + iComputer.ToString();
				}
				if ( sa.Type == SingleAttribute.TypeNames.DATETIME.ToString() )
					return Execute_Param ( sSQL, new string[] { sa.Column }, new object[] { Convert.ToDateTime ( sValue ) } );
				return Execute_Param ( sSQL, new string[] { sa.Column }, new object[] { sValue } );
			}
		}

		/// <summary>
		/// Unmodeled values are keyed by computer plus METAOBJATTRRELATIONS_IDN. Any text in
		/// LastError after the lookup makes the method return false. When the table has no matching
		/// row, a new one is inserted; otherwise the first returned row is updated. The value is
		/// always bound as a string, with no date conversion.
		/// </summary>
		public bool InsertOrUpdateUnmodeledData ( int iComputer, int iMetaOAIdn, string sValue, string sColumn )
		{
			string sSQL = "SELECT UNMODELEDDATA_IDN FROM UNMODELEDDATA"
				+ "  WHERE COMPUTER_IDN = " + iComputer.ToString()
				+ " AND METAOBJATTRRELATIONS_IDN = " + iMetaOAIdn.ToString();
			DataTable dt = Get_TableValues ( sSQL );
			// This check runs before the empty-result test, so a reported query error is never
			// mistaken for a missing row.
			if ( LastError.Length > 0 )
				return false;
			if ( dt == null || dt.Rows.Count == 0 )
			{
				int iMaxSeqIdn = 1;
				if ( IsRollup )
				{
					string sMaxSeqIdn = "SELECT MAX(UNMODELEDDATA_IDN) FROM UNMODELEDDATA"
						+ " WHERE Computer_Idn = "
						+ iComputer.ToString();
					string sMax = Get_SingleValue ( sMaxSeqIdn );
					if ( sMax != null && sMax.Length > 0 )
					{
						try
						{
							iMaxSeqIdn = Convert.ToInt32 ( sMax ) + 1;
						}
						catch
						{
						}
					}
				}
				// The id column is written explicitly on rollup or Oracle databases. Since the MAX
				// lookup runs only under rollup, an Oracle database without rollup always gets 1
				// here; for example, computer 7 and relation 40 give VALUES(1, 7,40, ?).
				sSQL = "INSERT INTO UNMODELEDDATA(" +
					( ( IsRollup || IsOracle ) ? "UNMODELEDDATA_IDN, " : "" ) + " COMPUTER_IDN, "
					+ "METAOBJATTRRELATIONS_IDN, " + sColumn + ") VALUES("
					+ ( ( IsRollup || IsOracle ) ? ( iMaxSeqIdn.ToString() + ", " ) : "" ) + iComputer.ToString() + "," + iMetaOAIdn.ToString() + ", ?)";
				return Execute_Param ( sSQL, sColumn, sValue );
			}
			else
			{
				// The update also filters on the UNMODELEDDATA_IDN of the first row found, so only
				// that one row changes.
				sSQL = "UPDATE UNMODELEDDATA SET " + sColumn + " = ? WHERE COMPUTER_IDN = " + iComputer.ToString()
				+ " AND METAOBJATTRRELATIONS_IDN = " + iMetaOAIdn.ToString() + " AND UNMODELEDDATA_IDN = " + QuabeRex.GetInt ( dt.Rows [ 0 ] [ 0 ] ).ToString();
				return Execute_Param ( sSQL, sColumn, sValue );
			}
		}

		/// <summary>
		/// Same flow as the overload above, but the relation id comes from sa.RelIdn. DATETIME
		/// attributes are converted to DateTime on both the insert and update paths. The parameter
		/// is named after sa.Column, while the SQL writes to sColumn.
		/// </summary>
		public bool InsertOrUpdateUnmodeledData ( int iComputer, SingleAttribute sa, string sValue, string sColumn )
		{
			string sSQL = "SELECT UNMODELEDDATA_IDN FROM UNMODELEDDATA"
				+ "  WHERE COMPUTER_IDN = " + iComputer.ToString ()
				+ " AND METAOBJATTRRELATIONS_IDN = " + sa.RelIdn.ToString ();
			DataTable dt = Get_TableValues ( sSQL );
			if ( LastError.Length > 0 )
				return false;
			if ( dt == null || dt.Rows.Count == 0 )
			{
				int iMaxSeqIdn = 1;
				if ( IsRollup )
				{
					string sMaxSeqIdn = "SELECT MAX(UNMODELEDDATA_IDN) FROM UNMODELEDDATA"
						+ " WHERE Computer_Idn = "
						+ iComputer.ToString ();
					string sMax = Get_SingleValue ( sMaxSeqIdn );
					if ( sMax != null && sMax.Length > 0 )
					{
						try
						{
							iMaxSeqIdn = Convert.ToInt32 ( sMax ) + 1;
						}
						catch
						{
						}
					}
				}
				sSQL = "INSERT INTO UNMODELEDDATA(" + ( ( IsRollup || IsOracle ) ? "UNMODELEDDATA_IDN, " : "" ) + " COMPUTER_IDN, "
					+ "METAOBJATTRRELATIONS_IDN, " + sColumn + ") VALUES("
					+ ( ( IsRollup || IsOracle ) ? ( iMaxSeqIdn.ToString () + ", " ) : "" ) + iComputer.ToString () + "," + sa.RelIdn.ToString () + ", ?)";
				if ( sa.Type == SingleAttribute.TypeNames.DATETIME.ToString () )
					return Execute_Param ( sSQL, new string [] { sa.Column }, new object [] { Convert.ToDateTime ( sValue ) } );
				return Execute_Param ( sSQL, new string [] { sa.Column }, new object [] { sValue } );
			}
			else
			{
				sSQL = "UPDATE UNMODELEDDATA SET " + sColumn + " = ? WHERE COMPUTER_IDN = " + iComputer.ToString ()
					+ " AND METAOBJATTRRELATIONS_IDN = " +
					sa.RelIdn.ToString() + " AND UNMODELEDDATA_IDN = "
					+ QuabeRex.GetInt (dt.Rows[0][0]).ToString ();
				if ( sa.Type == SingleAttribute.TypeNames.DATETIME.ToString() )
					return Execute_Param ( sSQL, new string [] { sa.Column }, new object [] { Convert.ToDateTime ( sValue ) } );
				return Execute_Param ( sSQL, new string [] { sa.Column }, new object [] { sValue } );
			}
		}

		/// <summary>
		/// Adds one parent/child link and returns its id, or NOT_EXIST on any failure. A NOT_EXIST
		/// parent is stored as 0, the root parent that AddObject searches for at the first path
		/// segment. The new id is read back by parent and object, and SetModifiedTime runs just
		/// before that value is converted.
		/// </summary>
		public int AddToMOR ( int iParentRel, int iMetaObjectsIdn, string sBitMap )
		{
			if ( iParentRel == QuabeRex.NOT_EXIST )
				iParentRel = 0;
			string sSQL = "INSERT INTO METAOBJRELATIONS(PARENTREL_IDN, "
				+ "METAOBJECTS_IDN, BITMAP) VALUES(" + iParentRel + ","
				+ iMetaObjectsIdn.ToString () + ",";
			// The Oracle form writes 0 into METAOBJRELATIONS_IDN explicitly.
			if ( IsOracle )
				sSQL = "INSERT INTO METAOBJRELATIONS(METAOBJRELATIONS_IDN, PARENTREL_IDN, "
					+ "METAOBJECTS_IDN, BITMAP) VALUES(0, " + iParentRel + ","
					+ iMetaObjectsIdn.ToString () + ",";
			// A null bitmap is written as a literal NULL instead of a bound parameter.
			if ( sBitMap == null )
				sSQL += "NULL";
			else
				sSQL += "?";
			sSQL += ")";
			if ( Execute_Param ( sSQL, "BITMAP", sBitMap ) == true )
			{
				sSQL = "SELECT METAOBJRELATIONS_IDN FROM METAOBJRELATIONS WHERE PARENTREL_IDN = "
					+ iParentRel.ToString () + " AND METAOBJECTS_IDN = " + iMetaObjectsIdn.ToString ();
				string sqid = Get_SingleValue ( sSQL );

				if ( sqid == null )
					return QuabeRex.NOT_EXIST;
				if ( sqid.Length == 0 )
					return QuabeRex.NOT_EXIST;

				try
				{
					SetModifiedTime();
					return Convert.ToInt32 ( sqid );
				}
				catch ( Exception eOuter )
				{
					m_LastError = eOuter.Message;
					return QuabeRex.NOT_EXIST;
				}
			}
			return QuabeRex.NOT_EXIST;
		}

		/// <summary>
		/// Inserts an object whose name fills OBJECTNAME, DEF and ENU, with fixed flags OBJTYPE 0,
		/// INVDATA 1, RELTBL 0 and TBLRESET 0. The id is read back by OBJECTNAME, so with duplicate
		/// names the row that Get_Single_Value_Param returns wins. Unlike AddToMOR, this method
		/// does not call SetModifiedTime.
		/// </summary>
		public int AddToMO ( string sObject )
		{
        		string sSQL = "INSERT INTO METAOBJECTS(OBJECTNAME, OBJTYPE, INVDATA, RELTBL, TBLRESET, DEF, ENU) VALUES( ?, 0,1,0,0, ?, ?)";
        		if (IsOracle)
        			sSQL = "INSERT INTO METAOBJECTS(METAOBJECTS_IDN, OBJECTNAME, OBJTYPE, INVDATA, RELTBL, TBLRESET, DEF, ENU) VALUES(0, ?, 0,1,0,0, ?, ?)";
        
        		if (Execute_Param(sSQL, new string[]{"OBJECTNAME", "DEF", "ENU"}, new string[] { sObject, sObject, sObject})== true)
        		{
        			sSQL = "SELECT METAOBJECTS_IDN FROM METAOBJECTS WHERE OBJECTNAME = ?";
        			string sqid = Get_Single_Value_Param ( sSQL, "OBJECTNAME", sObject );
        
        			if (sqid == null)
        				return QuabeRex.NOT_EXIST;
        			if (sqid.Length == 0)
        				return QuabeRex.NOT_EXIST;
        
        			try
        			{
        				int iMOIdn = Convert.ToInt32( sqid );
                        if (iMOIdn != QuabeRex.NOT_EXIST)
                        {
        				    // Copies the name into all ten language columns; the result of this
        				    // update is not checked and does not change the returned id.
        				    sSQL = "UPDATE METAOBJECTS SET ENU = ?, FRA = ?, DEU = ?, JPN = ?, CHS = ?, PTB = ?, ESP = ?, CHT = ?, RUS = ?, KOR = ? WHERE METAOBJECTS_IDN = " + iMOIdn.ToString();
        				    Execute_Param ( sSQL, new string[]{"ENU", "FRA", "DEU", "JPN", "CHS", "PTB", "ESP", "CHT", "RUS", "KOR"},
        						new string[] { sObject, sObject, sObject, sObject, sObject, sObject, sObject, sObject, sObject, sObject } );
                        }
        				return iMOIdn;
        			}
        			catch (Exception eOuter)
        			{
        				m_LastError = eOuter.Message;
        				return QuabeRex.NOT_EXIST;
        			}
        		}
			return QuabeRex.NOT_EXIST;
		}

		/// <summary>
		/// Returns NOT_EXIST when the name, data type or BNF is null, and turns a null display mask
		/// into "". sBNF fills DEF and ENU and later every language column.
		/// </summary>
		public int AddToMA ( string sAttrName, int iLength, string sDataType, string sDisplayMask, string sBNF )
		{
			if ( sAttrName == null || sDataType == null || sBNF == null )
				return QuabeRex.NOT_EXIST;
			if ( sDisplayMask == null )
				sDisplayMask = "";
			// An empty attribute name picks a storage column and length from the type: DATETIME
			// gives DATADATE and 8, BLOB gives DATABLOB and 16, INT gives DATAINT and 4, and
			// anything else gives DATASTRING and 255.
			if ( sAttrName.Length == 0 )
			{
				switch ( sDataType )
				{
					case "DATETIME":
						{
							sAttrName = "DATADATE";
							iLength = 8;
							break;
						}
					case "BLOB":
						{
							sAttrName = "DATABLOB";
							iLength = 16;
							break;
						}
					case "INT":
						{
							sAttrName = "DATAINT";
							iLength = 4;
							break;
						}
					default:
						{
							sAttrName = "DATASTRING";
							iLength = 255;
							break;
						}
				}
			}
			string sSQL = "INSERT INTO METAATTRIBUTES(ATTRNAME, LENGTH, DATATYPE, "
				+ "DISPLAYMASK, DEF, ENU) VALUES (?, "
				+ iLength.ToString ()
				+ ", ?, ?, ?, ?)";
			if (IsOracle)
				sSQL = "INSERT INTO METAATTRIBUTES(METAATTRIBUTES_IDN, ATTRNAME, LENGTH, DATATYPE, "
				+ "DISPLAYMASK, DEF, ENU) VALUES (0, ?, "
				+ iLength.ToString ()
				+ ", ?, ?, ?, ?)";
			if ( Execute_Param ( sSQL, new string [] { "ATTRNAME", "DATATYPE", "DISPLAYMASK", "DEF", "ENU" }, new string [] { sAttrName, sDataType, sDisplayMask, sBNF, sBNF } ) == true )
			{
				// The new row is found again by matching name, length, type, DEF and ENU together.
				sSQL = "SELECT METAATTRIBUTES_IDN FROM METAATTRIBUTES WHERE ATTRNAME = ? AND LENGTH = "
					+ iLength.ToString () + " AND DATATYPE = ? AND DEF = ? AND ENU = ?";
				string sqid = Get_Single_Value_Param ( sSQL, new string [] { "ATTRNAME", "DATATYPE", "DEF", "ENU" }, new string [] { sAttrName, sDataType, sBNF, sBNF } );

				try
				{
					int i = Convert.ToInt32 ( sqid );
					sSQL = "UPDATE METAATTRIBUTES SET ENU = ?, FRA = ?, DEU = ?, JPN = ?, CHS = ?, PTB = ?, ESP = ?, CHT = ?, RUS = ?, KOR = ? WHERE METAATTRIBUTES_IDN = "+ i.ToString();
					Execute_Param(sSQL, new string[]{"ENU", "FRA", "DEU", "JPN", "CHS", "PTB", "ESP", "CHT", "RUS", "KOR"}, 
						new string[]{sBNF, sBNF, sBNF, sBNF, sBNF, sBNF, sBNF, sBNF, sBNF, sBNF});
					SetModifiedTime();
					return i;
				}
				catch ( Exception eOuter )
				{
					m_LastError = eOuter.Message;
					return QuabeRex.NOT_EXIST;
				}
			}
			return QuabeRex.NOT_EXIST;
		}

		/// <summary>
		/// Stamps METASYSTEMS row 0 with the server clock, using SYSDATE on Oracle and GetDate()
		/// otherwise; the statement's result is not checked.
		/// </summary>
		public void SetModifiedTime()
        	{
        		if (IsOracle)
        		{
        			Execute_Statement("UPDATE METASYSTEMS SET MDMODIFIED = SYSDATE WHERE SYSTEM_IDN = 0");
        		}
        		else
        		{
        			Execute_Statement("UPDATE METASYSTEMS SET MDMODIFIED = GetDate() WHERE SYSTEM_IDN = 0");
        		}
        	}
	
		
		/// <summary>
		/// Forwards with the later-version columns off: display type 0, foreign id 0, section -1
		/// and an empty input mask, which is stored as null.
		/// </summary>
		public int AddToMOA ( int iMetaAttr, int iMetaObjRel, string sTable, string sParent,
			int PKey, int DispOrder, int Scan, int Rollup, int TrackHist, int Identity, int RelType )
		{
			return AddToMOA ( iMetaAttr, iMetaObjRel, sTable, sParent,
			PKey, DispOrder, Scan, Rollup, TrackHist, Identity, RelType, false, false, false, 0, false, 0, -1, "" ); //default is a string so not requird, notunique & not shown in summary
		}
		
		/// <summary>
		/// Returns the id of the attribute-to-relation link, creating the link only when none
		/// exists. An existing link is returned unchanged, and every other argument is ignored.
		/// SetModifiedTime runs in both cases.
		/// </summary>
		public int AddToMOA ( int iMetaAttr, int iMetaObjRel, string sTable, string sParent,
			int PKey, int DispOrder, int Scan, int Rollup, int TrackHist, int Identity, int RelType, bool bRequired,
			bool bUnique, bool bShowInSum, int iDispType, bool bIsKey, int iForeign, int iAmSection, string sInputMask)
		{
			string sSQL = "SELECT METAOBJATTRRELATIONS_IDN FROM METAOBJATTRRELATIONS "
				+ "WHERE METAATTRIBUTES_IDN = " + iMetaAttr.ToString ()
				+ " AND METAOBJRELATIONS_IDN = " + iMetaObjRel.ToString ();
			string sqid = Get_SingleValue ( sSQL );
			// Kept because sSQL is reused for the INSERT, and the same SELECT must run again to
			// read the new id.
			string sSelect = sSQL;

			if ( sqid == null || sqid.Length == 0 )
			{
				sSQL = "INSERT INTO METAOBJATTRRELATIONS(METAATTRIBUTES_IDN, "
					+ "METAOBJRELATIONS_IDN, TABLENAME, PARENTTABLE, PKEY, DISPORDER, SCAN, ROLLUP, "
					+ "TRACKHIST, IDENTITYATTRIBUTE, RELATIONSHIPTYPE";
				if ( IsOracle )
					sSQL = "INSERT INTO METAOBJATTRRELATIONS(METAOBJATTRRELATIONS_IDN, METAATTRIBUTES_IDN, "
						+ "METAOBJRELATIONS_IDN, TABLENAME, PARENTTABLE, PKEY, DISPORDER, SCAN, ROLLUP, "
						+ "TRACKHIST, IDENTITYATTRIBUTE, RELATIONSHIPTYPE";
				// Databases at VERSION_5 or above get eight more columns; older schemas receive
				// only the first eleven values.
				if (!((int)Version < (int)MAXDB_VERSION.VERSION_5))
					sSQL = sSQL + ", REQUIREDATTR, UNIQUEATTR, SHOWINSUMMARY, DISPTYPE, ISKEY, FOREIGNRELATIONSHIP_IDN, AM_SECTIONS_IDN, INPUTMASK ";
				sSQL = sSQL + ") VALUES(";
				if ( IsOracle )
					sSQL += "0, ";
				// A DispOrder of 0 is written as NULL. Example with attribute 12, relation 34,
				// PKey 0, DispOrder 0, Scan 1, Rollup 1, TrackHist 0, Identity 0 and RelType 2:
				// "12, 34, ?, ?,0,NULL, 1, 1, 0, 0, 2".
				sSQL = sSQL +  iMetaAttr.ToString () + ", "
				+ iMetaObjRel.ToString () + ", ?, ?," + PKey.ToString () + "," + (DispOrder == 0 ? "NULL" : DispOrder.ToString ()) + ", " + Scan.ToString () + ", "
				+ Rollup.ToString () + ", " + TrackHist.ToString () + ", " + Identity.ToString () + ", " + RelType.ToString ();
				if (!((int)Version < (int)MAXDB_VERSION.VERSION_5))
					sSQL = sSQL + ", " + (bRequired ? 1 : 0).ToString() + "," + (bUnique ? 1 : 0).ToString()
						+ ", " + (bShowInSum ? 1 : 0).ToString() + ", " + iDispType.ToString()
					    + ", " + (bIsKey ? 1 : 0).ToString() + ", " + iForeign.ToString() + ", " + iAmSection.ToString()
					    + ", " + ((sInputMask == null || sInputMask.Length == 0) ? "null" : "?");
				sSQL += ")";
				// The parameter list must match the placeholders, so three names are bound only
				// when the mask produced a third "?", and two otherwise.
				if ( !((int)Version < (int)MAXDB_VERSION.VERSION_5) && sInputMask != null && sInputMask.Length > 0 )
				{
					if (Execute_Param ( sSQL, 
						new string[]{"TABLENAME", "PARENTTABLE", "INPUTMASK" }, 
						new string[]{sTable, sParent, sInputMask } ) == false)
					return QuabeRex.NOT_EXIST;
				}
				else
				if (Execute_Param ( sSQL, 
						new string[]{"TABLENAME", "PARENTTABLE"}, 
						new string[]{sTable, sParent} ) == false)
					return QuabeRex.NOT_EXIST;
				sqid = Get_SingleValue ( sSelect );
			}

			try
			{
				SetModifiedTime();
				return Convert.ToInt32 ( sqid );
			}
			catch ( Exception eOuter )
			{
				m_LastError = eOuter.Message;
				return QuabeRex.NOT_EXIST;
			}
		}
		#endregion DataInsert methods

		#region MetaData
		/// <summary>
		/// Walks a dotted path from the root and makes sure each segment exists as an object linked
		/// under the previous segment. For "Computer.Network.Adapter", Network is looked up only
		/// among objects whose relation has Computer's relation as parent. Missing objects and
		/// links are created, and each new link gets the same bitmap. The first failure returns
		/// false, and segments already added stay in place.
		/// </summary>
		public bool AddObject ( string sBNF, string sBitmap )
		{
			if ( sBNF == null )
				return false;
			if ( sBNF.Length == 0 )
				return false;
			string[] sz = sBNF.Split(".".ToCharArray());
			int intOID = QuabeRex.NOT_EXIST, intORel = QuabeRex.NOT_EXIST, intOIDOld = QuabeRex.NOT_EXIST, intORelOld = QuabeRex.NOT_EXIST;

			for ( int i = 0; i < sz.Length; i++ )
			{
                // Saved at the top of every pass, so segment i uses the relation found for the
                // last non-empty segment; an empty segment such as the middle of "A..B" leaves the
                // chain intact.
                intOIDOld = intOID;
                intORelOld = intORel;   
				if ( sz [ i ].Length > 0 )
				{
					//check and/or add to METAOBJECTS
					string sSQL = "SELECT * FROM METAOBJECTS WHERE DEF = ?";
					if ( i == 0 )
						sSQL += " AND METAOBJECTS_IDN IN (SELECT METAOBJECTS_IDN FROM METAOBJRELATIONS WHERE PARENTREL_IDN = 0)";
					else
						sSQL += " AND METAOBJECTS_IDN IN (SELECT METAOBJECTS_IDN FROM METAOBJRELATIONS WHERE PARENTREL_IDN = " + intORelOld.ToString () + ")";

					DataTable dt = Get_TableValues_Param( sSQL, "DEF", sz[i]);
					if ( dt == null || dt.Rows.Count == 0 )
					{
						intOID = AddToMO ( sz [ i ] );
						if ( intOID == QuabeRex.NOT_EXIST )
							return false;
					}
					else
					{
						intOID = GetInt ( dt.Rows[0]["METAOBJECTS_IDN"] );
					}

					sSQL = "SELECT * FROM METAOBJRELATIONS WHERE METAOBJECTS_IDN = " + intOID.ToString ();
					if ( i == 0 )
						sSQL += " AND PARENTREL_IDN = 0";
					else
						sSQL += " AND PARENTREL_IDN = " + intORelOld.ToString ();
					dt = Get_TableValues ( sSQL );
					// A null result and an empty result both lead to a new link.
					if ( dt == null )
					{
						intORel = AddToMOR ( intORelOld, intOID, sBitmap );
						if ( intORel == QuabeRex.NOT_EXIST )
							return false;
					}
					else
					{
						if ( dt.Rows.Count == 0 )
						{
							intORel = AddToMOR ( intORelOld, intOID, sBitmap );
							if ( intORel == QuabeRex.NOT_EXIST )
								return false;
						}
						else
						{
							intORel = QuabeRex.GetInt ( dt.Rows [ 0 ] [ "METAOBJRELATIONS_IDN" ] );
						}

					}
				}
			}
			return true;

		}



			ArrayList m_aTableList = null;

			string m_sObjectTables = "";


		/// <summary>
		/// The text after the last dot is the attribute name, and everything before it is the
		/// object path; "Computer.System.Model" gives object "Computer.System" and attribute
		/// "Model". A path without a dot makes Substring throw. A missing object path is added
		/// through SingleObject and then looked up again. The attribute goes into the unmodeled
		/// table because no table is passed on.
		/// </summary>
		public bool AddAttribute ( string sBNF, string sDataType, int iLength, string sBitmap )
		{
			if ( sBNF == null )
				return false;
			if ( sBNF.Length == 0 )
				return false;
			SingleObject so = new SingleObject ();
			so.DB = this;
			so.BNF = sBNF.Substring ( 0, sBNF.LastIndexOf ( "." ) );
			so.Bitmap = sBitmap;
			int iMetaObjRelIdn = so.GetRelByBNF ( so.BNF );
			if ( iMetaObjRelIdn == QuabeRex.NOT_EXIST )
			{
				so.AddToMetaData ();
				iMetaObjRelIdn = so.GetRelByBNF ( so.BNF );
			}
			return AddAttribute( iMetaObjRelIdn, sBNF.Substring(sBNF.LastIndexOf(".")+1), sDataType, iLength);
		}

		public bool AddAttribute ( string sBNF, string sDataType, int iLength )
		{
			return AddAttribute ( sBNF, sDataType, iLength, "" );
		}

		/// <summary>
		/// This and the overloads below each fill in defaults and forward: empty display mask,
		/// empty table and column, relation type NOT_EXIST, no primary key, and finally parent
		/// "Computer".
		/// </summary>
		public bool AddAttribute ( int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength )
		{
			return AddAttribute ( iMetaObjRelIdn, sAttrName, sDataType, iLength, "" );
		}
		public bool AddAttribute ( int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength, string sDisplayMask )
		{
			return AddAttribute ( iMetaObjRelIdn, sAttrName, sDataType, iLength, sDisplayMask, "", "" );
		}

		public bool AddAttribute ( int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength, string sDisplayMask, string sTable, string sColumn )
		{
			return AddAttribute(iMetaObjRelIdn, sAttrName, sDataType, iLength, sDisplayMask, sTable, sColumn, QuabeRex.NOT_EXIST);
		}

		public bool AddAttribute ( int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength, string sDisplayMask, string sTable, string sColumn, int iRelType )
		{
			return AddAttribute(iMetaObjRelIdn, sAttrName, sDataType, iLength, sDisplayMask, sTable, sColumn, iRelType, false);
		}

		public bool AddAttribute(int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength, string sDisplayMask, string sTable, string sColumn, int iRelType, bool bPKey)
		{
			return AddAttribute(iMetaObjRelIdn, sAttrName, sDataType, iLength, sDisplayMask, sTable, sColumn, iRelType, bPKey, false, false, false, 0, false, 0, -1, "");
		}
		public bool AddAttribute(int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength, string sDisplayMask, string sTable, string sColumn, int iRelType, bool bPKey, string sParent)
		{
			return AddAttribute(iMetaObjRelIdn, sAttrName, sDataType, iLength, sDisplayMask, sTable, sColumn, iRelType, bPKey, false, false, false, 0, false, 0, -1, "" , sParent);
		}
		public bool AddAttribute(int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength, string sDisplayMask, string sTable, string sColumn, int iRelType, 
			bool bPKey, bool bRequired, bool bUnique, bool bShowInSum, int iDispType, bool bIsKey, int iForeign, int iAmSection, string sInputMask)
		{
			return AddAttribute(iMetaObjRelIdn, sAttrName, sDataType, iLength, sDisplayMask, sTable, sColumn, iRelType, 
				bPKey, bRequired, bUnique, bShowInSum, iDispType, bIsKey, iForeign, iAmSection, sInputMask, "Computer");
		}

		/// <summary>
		/// Finds or creates the attribute, then links it to the relation. From VERSION_8 on,
		/// VARCHAR becomes NVARCHAR. A bad relation id or a null name sets m_LastError and returns
		/// false. It returns true both when a new link is added and when one already exists.
		/// </summary>
		public bool AddAttribute(int iMetaObjRelIdn, string sAttrName, string sDataType, int iLength, string sDisplayMask, string sTable, string sColumn, int iRelType, 
			bool bPKey, bool bRequired, bool bUnique, bool bShowInSum, int iDispType, bool bIsKey, int iForeign, int iAmSection, string sInputMask, string sParent)
		{
			if ((int)Version >= (int)MAXDB_VERSION.VERSION_8 && sDataType == "VARCHAR")
				sDataType = "NVARCHAR";
			if ( iMetaObjRelIdn == QuabeRex.NOT_EXIST )
			{
				m_LastError = "Invalid parameter 0 iMetaObjRelIdn cannot be -1.";
				return false;
			}
			if ( sAttrName == null )
			{
				m_LastError = "Invalid parameter 1 sAttrName cannot be null.";
				return false;
			}
			string sSQL = "SELECT * FROM METAATTRIBUTES WHERE DEF = ? AND DATATYPE = ? ";
			// Without a real table the value goes to the unmodeled table, and the type decides
			// both length and storage column. For example, INT gives length 4 and DATAINT, an
			// empty type gives a 255-long VARCHAR or NVARCHAR, and CHAR keeps the length passed
			// in.
			if ( sTable == null || sTable.Length == 0 || sTable == UNMODTABLE )
			{
				sTable = UNMODTABLE;
				if ( sDataType == null || ( sDataType ).Length == 0 )
				{
					if ((int)Version < (int)MAXDB_VERSION.VERSION_8)
						sDataType = ATTR_TYPE.VARCHAR.ToString();
					else
						sDataType = ATTR_TYPE.NVARCHAR.ToString();
					iLength = 255;
				}
				else if (sDataType == "VARCHAR" || sDataType == "NVARCHAR")
					iLength = 255;
				else if (sDataType == "INT")
					iLength = 4;
				else if (sDataType == "DATETIME")
					iLength = 8;
				else if (sDataType == "IMAGE")
					iLength = 16;
				// The default means any type not named in the switch is stored in DATASTRING.
				sColumn = "DATASTRING";
				switch ( sDataType )
				{
					case "NVARCHAR":
					case "VARCHAR":
					case "CHAR":
						sColumn = "DATASTRING";
						break;
					case "INT":
						sColumn = "DATAINT";
						break;
					case "DATETIME":
						sColumn = "DATADATE";
						break;
					case "IMAGE":
						sColumn = "DATABLOB";
						break;
				}
			}
			// An existing attribute must match on name (DEF), type, length and storage column
			// (ATTRNAME); a difference in any of them creates a new METAATTRIBUTES row.
			sSQL += " AND LENGTH = " + iLength.ToString () + " AND ATTRNAME = ?";


			int iAttribute = QuabeRex.NOT_EXIST;
			DataTable dt = Get_TableValues_Param( sSQL, new string []{"DEF", "DATATYPE", "ATTRNAME"},
				new string [] { sAttrName, sDataType, sColumn} );
			if ( dt == null || dt.Rows.Count == 0 )
			{
				// AddToMA takes the storage column as its attribute name and the caller's name as
				// its BNF, which matches the DEF/ATTRNAME lookup above.
				iAttribute = AddToMA ( sColumn, iLength, sDataType, sDisplayMask, sAttrName );
				if ( iAttribute == QuabeRex.NOT_EXIST )
					return false;
			}
			else
			{
				iAttribute = GetInt ( dt.Rows [ 0 ] [ "METAATTRIBUTES_IDN" ] );
			}
			sSQL = "SELECT * FROM METAOBJATTRRELATIONS WHERE METAATTRIBUTES_IDN = " + iAttribute.ToString () + " AND METAOBJRELATIONS_IDN = " + iMetaObjRelIdn.ToString ();
			dt = Get_TableValues ( sSQL );


			// An unset relation type becomes STRING, and an unmodeled STRING becomes
			// COMPUTERUNMODEL.
			if ( iRelType == QuabeRex.NOT_EXIST )
				iRelType = (int) REL_TYPE.STRING;

			if ( sTable == UNMODTABLE && iRelType == (int) REL_TYPE.STRING )
				iRelType = (int) REL_TYPE.COMPUTERUNMODEL;
			if ( dt == null || dt.Rows.Count == 0 )
			{
				int iPKey = 0;
				if ( bPKey )
					iPKey = 1;
				// New links get DispOrder 0 (written as NULL), Scan 1, Rollup 1, TrackHist 0 and
				// Identity 0.
				if (AddToMOA ( iAttribute, iMetaObjRelIdn, sTable, sParent,
					iPKey, 0, 1, 1, 0, 0, iRelType, bRequired, bUnique, bShowInSum, iDispType, bIsKey, iForeign, iAmSection, sInputMask ) == QuabeRex.NOT_EXIST)
					return false;
			}
			return true;
		}
		#endregion MetaData
		/// <summary>
		/// Trims the query and, ignoring case, drops a trailing "(NOLOCK)"; "SELECT * FROM T
		/// (nolock) " becomes "SELECT * FROM T". Hints anywhere other than the end are left in
		/// place.
		/// </summary>
		string RemoveNoLock(string sSQL)
		{
			sSQL = sSQL.Trim();
			if (sSQL.ToUpper().EndsWith("(NOLOCK)"))
				return sSQL.Substring(0, sSQL.Length - "(NOLOCK)".Length).Trim();
			return sSQL;
		}

		#region Variables

        /// <summary>
        /// Write-only: AddToTextBox is the reader, and it sends text to the form when this is set.
        /// </summary>
        public ImmediateForm Tb
        {
            set { m_Tb = value; }
        }
        protected ImmediateForm m_Tb = null;      
        
        DateTime m_MDTime = DateTime.MinValue;

        DateTime m_RollupCompletionTime = DateTime.MinValue;
        
		/// <summary>
		/// Twenty minutes, as a TimeSpan.
		/// </summary>
		TimeSpan m_rollupwait = new TimeSpan ( 0, 20, 0 );
			

		CyviVia.ManagementSuite.Database.CyviViaDatabase cyviviadb = null;
		#endregion Variables
	}

}
