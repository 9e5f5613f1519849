/*
 * Wraps one database connection whose kind is fixed at construction: ODBC, OLE DB, SQL Server
 * through SqlClient, or an OTHER provider supplied by a subclass. Each method switches on that
 * kind. Connect must run first to create the connection object. The Get_* routines then fill
 * DataTables through data adapters, and the Execute_* routines run non-query commands, opening a
 * closed connection and closing it again afterwards. Parameterised calls pass SQL containing ?
 * markers through ExpandMacros and BuildParams, which rename or bind them per provider. Failures
 * are not thrown to callers: they are recorded in LastError and LastException, and the routine
 * returns an empty, null or false result.
 */
using System;
using DorteRen.Utility;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
    //-------------------------------------------------
    // ODatabase
    //
    // This class is the base database class that
    // can be used to connect to different types
    // of underlying database types and execute queries
    //--------------------------------------------------
    public class ODatabase
    {
        public const string DB_DLL = "DLL";
        public const string DB_TYPE = "TYPE";
        public const string DB_CONTEXT = "CONTEXT";
        public const string DB_CORE = "COREDLL";
        public static int NOT_EXIST = -1;
        /// <summary>
        /// When true, GetConStringUnprotect passes the SQL Server connection string through
        /// SecureUtility.UnProtect before Connect parses it. The two-argument constructor sets it
        /// to false.
        /// </summary>
        public bool UseDB { get; set; }

        //----------------------
        // Variable definitions
        //----------------------
        #region Variable definitions
        private OdbcConnection	m_oConn;
        /// <summary>
        /// Connect creates only the field that matches m_dbType; the other connection fields stay
        /// null.
        /// </summary>
        private OleDbConnection m_oleConn;

        public LogFile Logfile = null;

        // Properties
        private string	m_sDSN = "";
        private string	m_sUID = "";
        /// <summary>
        /// The password and the full connection string are kept as SecureString. They become plain
        /// strings again only in the PWD getter, GetConString and the SQL Server branch of Connect.
        /// </summary>
        private System.Security.SecureString m_sPWD = SolneNix.Utility.EncryptDecrypt.ToSecureString("");
        private System.Security.SecureString m_sConString = SolneNix.Utility.EncryptDecrypt.ToSecureString("");
        /// <summary>
        /// Command timeout in seconds. Only GetDataSet_Param copies it onto its commands, so the
        /// Execute routines and Get_TableValues run with the provider's default.
        /// </summary>
        private int		m_iTimeout = 900;

        // Private member variables
        // m_bOle = true if we are using OLEDB, otherwise we are using ODBC
        private bool	m_bOle = false;
        /// <summary>
        /// The parameterless constructor leaves this at OLEDB with an empty connection string.
        /// </summary>
        private DATABASETYPE m_dbType = DATABASETYPE.OLEDB;

        // SQL Server specific properties
        private SqlConnection m_SQLConn = null;
        
        // MySQL specific properties
        private DbConnection m_MySQLConn = null;
        
        /// <summary>
        /// Most public routines clear these at their start and set them in their catch blocks, so
        /// they describe only the latest call.
        /// </summary>
        protected string m_LastError = "";
        protected Exception m_LastException = null;
        private string m_CoreServer = "";
        /// <summary>
        /// Set from ExecuteNonQuery by the Execute routines. It is reset to 0 by Connect, the
        /// Execute routines, GetObjects and GetDataSet_Param. ExecuteNonQuery returns -1 for
        /// statements such as SELECT.
        /// </summary>
        private int m_RowsAffected = 0;
        public int RowsAffected
        {
            get
            {
                return m_RowsAffected;
            }
        }
        private CachedMetaDataBase m_Cache = null;
        public CachedMetaDataBase Cache
        {
            get { return m_Cache; }
            set { m_Cache = value; }
        }
        public string CoreServerName
        {
            get { return m_CoreServer; }
            set { m_CoreServer = value; }
        }
        public DATABASETYPE DBType
        {
            get { return m_dbType; }
        }
        #endregion

        //----------------------
        // Constructors
        //----------------------
        #region Constructors
        public ODatabase()
        {
        }

        /// <summary>
        /// Stores the whole string for Connect and also extracts DSN, plus UID and PWD for ODBC and
        /// OLE DB only. It searches for the exact upper-case keys, and each value runs up to the
        /// next ';' or the end of the string. For "DSN=inv;UID=u1" this gives DSN "inv" and UID
        /// "u1". A parse failure is kept in LastException rather than thrown.
        /// </summary>
        public ODatabase(string sConString, DATABASETYPE dbtype)
        {
            UseDB = false;
            m_LastException = null;
            m_dbType = dbtype;
            m_sConString = SolneNix.Utility.EncryptDecrypt.ToSecureString(sConString);
            try
            {
                // Get values for UID, PWD, DSN from connection string
                int pos;
                // The SQL Server type skips this step; Connect reads its user ID and password when
                // it parses the string.
                if (dbtype == DATABASETYPE.ODBC || dbtype == DATABASETYPE.OLEDB)
                {
                    pos = sConString.IndexOf("UID=", 0);
                    if (pos > -1)
                    {
                        pos = pos + "UID=".Length;
                        m_sUID = sConString.Substring(pos, ValueEnd(sConString, pos) - pos);
                    }
                    pos = sConString.IndexOf("PWD=", 0);
                    if (pos > -1)
                    {
                        pos = pos + "PWD=".Length;
                        m_sPWD = SolneNix.Utility.EncryptDecrypt.ToSecureString(sConString.Substring(pos, ValueEnd(sConString, pos) - pos));
                    }
                }

                // DSN is looked up for every database type.
                pos = sConString.IndexOf("DSN=", 0);
                if (pos > -1)
                {
                    pos = pos + "DSN=".Length;
                    m_sDSN = sConString.Substring(pos, ValueEnd(sConString, pos) - pos);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                m_LastException = e;
            }
        }

        //----------------------
        // Destructor
        //----------------------
        ~ODatabase()
        {
            // The finalizer closes any connection the caller left open when the object is
            // collected.
            Close();
        }
        /// <summary>
        /// Returns the index of the ';' that ends the value starting at pos, or the string length
        /// when the value is the last one. For "DSN=inv;UID=u1" with pos 4 it returns 7, so the
        /// substring is "inv".
        /// </summary>
        private static int ValueEnd(string s, int pos)
        {
            int end = s.IndexOf(";", pos);
            return end < 0 ? s.Length : end;
        }
        /// <summary>
        /// Writes only when a LogFile has been assigned; otherwise the message is dropped.
        /// </summary>
        protected void LogMessage(LogFile.LOG_TYPE eType, string sMessage)
        {
            if (Logfile != null) Logfile.Write(eType, sMessage);
        }
        #endregion

        //----------------------
        // Property Accessors
        //----------------------
        #region Property Accessors
        public int TimeOut
        {
            get { return m_iTimeout; }
            set { m_iTimeout = value; }
        }
        public string DSN
        {
            get { return m_sDSN; }
            set { m_sDSN = value; }
        }
        public string PWD
        {
            get { return SolneNix.Utility.EncryptDecrypt.ToInsecureString(m_sPWD); }
            set { m_sPWD = SolneNix.Utility.EncryptDecrypt.ToSecureString(value); }
        }
        public string UID
        {
            get { return m_sUID; }
            set { m_sUID = value;}
        }
        public string LastError
        {
            get { return m_LastError; }
        }
        public Exception LastException
        {
            get { return m_LastException; }     
        }
        /// <summary>
        /// These accessors return the raw connection objects, which stay null until Connect has run
        /// for the matching type.
        /// </summary>
        public OdbcConnection Connection
        {
            get { return m_oConn; }
        }
        public OleDbConnection OleConnection
        {
            get { return m_oleConn; }
        }
        public SqlConnection SqlConn
        {
            get { return m_SQLConn; }
        }
        public DbConnection MySqlConn
        {
            get { return m_MySQLConn; }
        }
        #endregion

        //---------------------
        // Misc. routines 
        //---------------------
        #region Misc Routines
        public string GetConString()
        {
            return SolneNix.Utility.EncryptDecrypt.ToInsecureString(m_sConString);
        }

        /// <summary>
        /// Closes every connection object that exists and is open, but keeps the objects. As a
        /// result IsConnected still reports true and the Execute routines can reopen them. A
        /// failure is stored in LastException; LastError is left unchanged.
        /// </summary>
        public void Close()
        {
            m_LastException = null;
            try
            {
                if (m_oConn != null)
                {
                    if (m_oConn.State == System.Data.ConnectionState.Open)
                        m_oConn.Close();
                }
                if (m_oleConn != null)
                {
                    if (m_oleConn.State == System.Data.ConnectionState.Open)
                        m_oleConn.Close();
                }
                if (m_SQLConn != null)
                {
                    if (m_SQLConn.State == System.Data.ConnectionState.Open)
                        m_SQLConn.Close();
                }
                if (m_MySQLConn != null)
                {
                    if (m_MySQLConn.State == System.Data.ConnectionState.Open)
                        m_MySQLConn.Close();
                }
            }
            catch (Exception ex)
            {
                m_LastException = ex;
            }
        }

        /// <summary>
        /// Checks only that the connection object for the current type exists, not that it is open.
        /// The Execute routines close the connection after each statement, so true here does not
        /// mean the connection is open.
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                switch (m_dbType)
                {
                    case DATABASETYPE.ODBC:
                        if (m_oConn != null)
                            return true;
                        break;
                    case DATABASETYPE.OLEDB:
                        if (m_oleConn != null)
                            return true;
                        break;
                    case DATABASETYPE.SQL:
                        if (m_SQLConn != null)
                            return true;
                        break;
                    case DATABASETYPE.OTHER:
                        if (m_MySQLConn != null)
                            return true;
                        break;
                }
                return false;
            }
        }
        #endregion

        //----------------------
        // Connect/Disconnect
        //----------------------
        #region Connect/Disconnect
        protected virtual DbConnection BuildOtherConnection()
        {
            return null;
        }
        /// <summary>
        /// Returns the argument unchanged unless UseDB is true.
        /// </summary>
        public string GetConStringUnprotect(string sConString)
        {
            if (UseDB)
                return SecureUtility.UnProtect(sConString);
            else return sConString;
        }
        /// <summary>
        /// Closes any previous connection, then builds and opens a new one of the configured type.
        /// For SQL Server, the stored string is parsed key by key so that the user ID and password
        /// travel in a SqlCredential rather than in the connection string. Returns false with
        /// LastError set when creating or opening the connection fails. The exception is when that
        /// type's connection is open anyway; then it returns true.
        /// </summary>
        public virtual bool Connect()
        {
            m_LastException = null;
            m_LastError = "";
            m_RowsAffected = 0;

            try
            {
                // Close existing connection first
                Close();

                switch (m_dbType)
                {
                    case DATABASETYPE.ODBC:
                        m_oConn = new OdbcConnection(GetConString());
                        m_oConn.Open();
                        break;
                    case DATABASETYPE.OLEDB:
                        m_oleConn = new OleDbConnection(GetConString());
                        m_oleConn.Open();
                        break;
                    case DATABASETYPE.SQL:
                        try
                        {
                            bool bSSPI = false;
                            string sCon = GetConStringUnprotect(SolneNix.Utility.EncryptDecrypt.ToInsecureString(m_sConString));
                            System.Data.Common.DbConnectionStringBuilder dbcsb = new System.Data.Common.DbConnectionStringBuilder();
                            string sUID = string.Empty;
                            string sProvider = null;
                            System.Security.SecureString sPWD = new System.Security.SecureString();
                            string[] conParts = sCon.Split(';');
                            foreach (string sPart in conParts)
                            {
                                // Each ';'-separated part is split only at its first '=', so a
                                // value containing '=' stays whole, and parts without '=' are
                                // skipped. Keys are lower-cased and each alias maps to one builder
                                // key. For example, "Server=h1;Database=d1" yields data source h1
                                // and initial catalog d1.
                                string[] sSection = sPart.Split(new char[] { '=' }, 2);
                                if (sSection != null && sSection.Length > 1)
                                {
                                    switch (sSection[0].ToLower())
                                    {
                                        case "database":
                                        case "initial catalog":
                                            dbcsb["initial catalog"] = string.Copy(sSection[1]);
                                            break;
                                        case "data source":
                                        case "server":
                                            dbcsb["data source"] = string.Copy(sSection[1]);
                                            break;
                                        // The password and the user ID never enter dbcsb; they
                                        // reach the connection only through SqlCredential.
                                        case "pwd":
                                        case "password":
                                            sPWD = SolneNix.Utility.EncryptDecrypt.ToSecureString(sSection[1]);
                                            break;
                                        case "uid":
                                        case "user id":
                                            sUID = string.Copy(sSection[1]);
                                            break;
                                        // Provider and Driver are not copied into the builder,
                                        // because SqlConnection rejects keywords it does not know.
                                        case "provider":
                                            sProvider = string.Copy(sSection[1]);
                                            break;
                                        // Only the values sspi, true or yes, in any case, switch
                                        // to a connection without credentials. Any other value,
                                        // such as false, is still written to the builder, but the
                                        // SqlCredential path is taken.
                                        case "integrated security":
                                            dbcsb["integrated security"] = string.Copy(sSection[1]);
                                            if (String.Compare(sSection[1], "sspi", true) == 0 || String.Compare(sSection[1], "true", true) == 0 || String.Compare(sSection[1], "yes", true) == 0)
                                                bSSPI = true;
                                            break;
                                        case "driver":
                                            break;
                                        // Unrecognised keys pass through lower-cased, so
                                        // SqlConnection itself decides whether they are valid.
                                        default:
                                            dbcsb[sSection[0].ToLower()] = string.Copy(sSection[1]);
                                            break;
                                    }
                                    // The values stored in dbcsb were produced with string.Copy,
                                    // so they are separate strings from the section values passed
                                    // to EraseString here.
                                    if (sSection.Length > 1 && !string.IsNullOrEmpty(sSection[1]))
                                        LDMS.EraseString(ref sSection[1]);
                                }
                            }
                            LDMS.EraseStringArray(ref conParts);
                            // With bSSPI set, Windows authentication is used. Otherwise sUID and
                            // sPWD, which are empty if absent from the string, are sent as a
                            // SqlCredential.
                            if (bSSPI)
                                m_SQLConn = new SqlConnection(dbcsb.ConnectionString);
                            else
                                m_SQLConn = new SqlConnection(dbcsb.ConnectionString, new SqlCredential(sUID, sPWD));
                        }
                        catch (Exception ex)
                        {
                            // Debug output only. The rethrow lets the outer handler record the
                            // error and return false.
                            System.Diagnostics.Debug.WriteLine("Error = " + ex.Message + " " + ex.StackTrace);
                            throw;
                        }
                        // Open runs outside the parsing try, so an Open failure goes straight to
                        // the outer handler.
                        m_SQLConn.Open();
                        break;
                    case DATABASETYPE.OTHER:
                        m_MySQLConn = BuildOtherConnection();
                        m_MySQLConn.Open();
                        break;
                }
            }
            catch (Exception e)
            {
                // If there is an exception, and we are already connected, just return TRUE
                // We can be "connected" even if there is an exception
                try
                {
                    // If this state check itself throws, LastError takes the second message while
                    // LastException keeps the original exception.
                    switch (m_dbType)
                    {
                        case DATABASETYPE.ODBC:
                            if (m_oConn != null && m_oConn.State == System.Data.ConnectionState.Open)
                                return true;
                            break;
                        case DATABASETYPE.OLEDB:
                            if (m_oleConn != null && m_oleConn.State == System.Data.ConnectionState.Open)
                                return true;
                            break;
                        case DATABASETYPE.SQL:
                            if (m_SQLConn != null && m_SQLConn.State == System.Data.ConnectionState.Open)
                                return true;
                            break;
                        case DATABASETYPE.OTHER:
                            if (m_MySQLConn != null && m_MySQLConn.State == System.Data.ConnectionState.Open)
                                return true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    m_LastError = "Error in Connect: " + ex.Message;
                    m_LastException = e;
                    return false;
                }
                m_LastError = "Error in Connect: " + e.Message;
                m_LastException = e;
                return false;

            }
            // If we got here we are OK
            return true;
        }
        #endregion

        //----------------------
        // Fetch routines
        //----------------------
        #region Fetch Routines
        public string Get_SingleValue( string sSQL )
        {
            string sVal = "";
            m_LastError = "";
            m_LastException = null;

            try
            {
                DataTable oTable = Get_TableValues( sSQL );
                if (oTable == null)
                    return sVal;
                sVal = oTable.Rows[0][0].ToString();
            }
            catch ( Exception e )
            {
                m_LastError = "Error in Get_SingleValue: " + e.Message;
                m_LastException = e;
            }
            return sVal;
        }

        /// <summary>
        /// Collects column 0 of every row. An empty result gives an empty array. A failed query
        /// gives null, with the error from Get_TableValues left in LastError.
        /// </summary>
        public string[] Get_MultipleValues( string sSQL )
        {
            string[] sReturn = null;
            m_LastError = "";
            m_LastException = null;

            try
            {
                DataTable oTable = Get_TableValues( sSQL );
                if (oTable == null)
                    return sReturn;
                sReturn = new string[oTable.Rows.Count];
                for ( int i = 0; i < oTable.Rows.Count; i++ )
                {                   
                     sReturn[i] = oTable.Rows[i][0].ToString();
                    
                }
            }
            catch ( Exception e )
            {
                m_LastError = "Error in Get_MultipleValues: " + e.Message;
                m_LastException = e;
            }
            
            return sReturn;
        }
        /// <summary>
        /// Two adapter hooks for OTHER: GetDataSet_Param uses the command form, and Get_TableValues
        /// uses the form taking SQL text and a connection.
        /// </summary>
        protected virtual DbDataAdapter BuildOtherAdapter(DbCommand oComm)
        {
            return null;
        }
        protected virtual DbDataAdapter BuildOtherAdapter(string sSQL, DbConnection oConn)
        {
            return null;
        }
        /// <summary>
        /// Runs sSQL exactly as given, with no ExpandMacros and no parameters, and returns the
        /// first table filled. Fill opens a closed connection for the duration and closes it again,
        /// so this still works after an Execute routine has closed the connection. Returns null on
        /// any failure, including a statement that produces no result set, where Tables[0] throws.
        /// </summary>
        public DataTable Get_TableValues(string sSQL)
        {
            DataTable myDataTable = null;

            m_LastError = "";
            m_LastException = null;

            try
            {
                DataSet oData = new DataSet();
                switch (m_dbType)
                {
                    case DATABASETYPE.ODBC:
                        OdbcDataAdapter myCommand = new OdbcDataAdapter(sSQL, this.Connection );
                        myCommand.Fill(oData);
                        break;
                    case DATABASETYPE.OLEDB:
                        OleDbDataAdapter myCommand2 = new OleDbDataAdapter(sSQL, this.OleConnection);
                        myCommand2.Fill(oData);
                        break;
                    case DATABASETYPE.SQL:
                        SqlDataAdapter myCommand3 = new SqlDataAdapter(sSQL, this.SqlConn);
                        myCommand3.Fill(oData);
                        break;
                    case DATABASETYPE.OTHER:
                        DbDataAdapter myCommand4 = BuildOtherAdapter(sSQL, MySqlConn);
                        myCommand4.Fill(oData);
                        break;
                }
                myDataTable = oData.Tables[0];
            }
            catch ( Exception e )
            {
                m_LastError = "Error in Get_TableValues: " + e.Message;
                m_LastException = e;
            }

            return myDataTable;
        }

        #endregion

        //----------------------
        // Execute routines
        //----------------------
        #region Execute Routines
        protected virtual DbCommand BuildOtherCommand()
        {
            return null;
        }
        /// <summary>
        /// Runs a non-query exactly as given, without ExpandMacros. It opens the connection if it
        /// is closed and closes it afterwards, even if the caller had it open. Connect must have
        /// run first: otherwise the connection is null, State throws, and false is returned.
        /// </summary>
        public bool Execute_Statement( string sSQL )
        {
            bool bVal = false;
            m_LastError = "";
            m_LastException = null;
            m_RowsAffected = 0;

            try
            {
                switch (m_dbType)
                {
                    case DATABASETYPE.ODBC:
                        OdbcCommand oComm = new OdbcCommand();
                        oComm.Connection = this.Connection;
                        oComm.CommandText = sSQL;

                        // Make sure connection is open, then execute query
                        if (oComm.Connection.State == System.Data.ConnectionState.Closed)
                            oComm.Connection.Open();
                            m_RowsAffected = oComm.ExecuteNonQuery();
                            oComm.Connection.Close();
                        break;
                    case DATABASETYPE.OLEDB:
                        OleDbCommand oComm2 = new OleDbCommand();
                        oComm2.Connection = this.OleConnection;
                        oComm2.CommandText = sSQL;

                        // Make sure connection is open, then execute query
                        if (oComm2.Connection.State == System.Data.ConnectionState.Closed)
                            oComm2.Connection.Open();
                        m_RowsAffected = oComm2.ExecuteNonQuery();
                        oComm2.Connection.Close();
                        break;
                    case DATABASETYPE.SQL:
                        SqlCommand oComm3 = new SqlCommand();
                        oComm3.Connection = this.SqlConn;
                        oComm3.CommandText = sSQL;

                        // Make sure connection is open, then execute query
                        if (oComm3.Connection.State == System.Data.ConnectionState.Closed)
                            oComm3.Connection.Open();
                        m_RowsAffected = oComm3.ExecuteNonQuery();
                        oComm3.Connection.Close();
                        break;
                    case DATABASETYPE.OTHER:
                        DbCommand oComm4 = BuildOtherCommand();
                        oComm4.Connection = MySqlConn;
                        oComm4.CommandText = sSQL;

                        // Make sure connection is open, then execute query
                        if (oComm4.Connection.State == System.Data.ConnectionState.Closed)
                            oComm4.Connection.Open();
                        m_RowsAffected = oComm4.ExecuteNonQuery();
                        oComm4.Connection.Close();
                        break;
                }
                bVal = true;
            }
            catch ( Exception e )
            {
                m_LastError = "Error in Execute_Statement: " + e.Message;
                m_LastException = e;
            }

            return bVal;
        }

        /// <summary>
        /// The single-column forms wrap the name and the value in one-element arrays. Every
        /// overload ends in the object[] version.
        /// </summary>
        public bool Execute_Statement_Params( string sSQL, string sCols, string sVals )
        {
            string[] sCs = new string[] { sCols };
            string[] sVs = new string[] { sVals };
            
            return ( Execute_Statement_Params( sSQL, sCs, sVs) );
        }
        public bool Execute_Statement_Params(string sSQL, string sCols, object oVals)
        {
            string[] sCs = new string[] { sCols };
            object[] sVs = new object[] { oVals };

            return (Execute_Statement_Params(sSQL, sCs, sVs));
        }
        /// <summary>
        /// The string[] is used as an object[] through array covariance, so no copy is made.
        /// </summary>
        public bool Execute_Statement_Params( string sSQL, string[] sCols, string[] sVals )
        {
            object[] oVals = sVals;
            return Execute_Statement_Params(sSQL, sCols, oVals);
        }
        /// <summary>
        /// Expands macros first, then binds sVals[i] to the i-th marker for each entry of sCols.
        /// sVals must be at least as long as sCols. A shorter sVals throws IndexOutOfRange, and a
        /// null sCols throws NullReferenceException; both are recorded as a failure and false is
        /// returned.
        /// </summary>
        public bool Execute_Statement_Params(string sSQL, string[] sCols, object[] oVals)
        {
            m_RowsAffected = 0;
            bool bVal = false;
            m_LastError = "";
            m_LastException = null;
            try
            {
                // IsNotSQL is true for every type except SQL. So ODBC, OLE DB and OTHER keep their
                // ? markers and get the SYSDATE form of the date macros, while SQL Server gets @1,
                // @2 and so on.
                sSQL = ExpandMacros(DBType != DATABASETYPE.SQL, sSQL);
                switch (m_dbType)
                {
                    case DATABASETYPE.ODBC:
                        OdbcCommand oComm = new OdbcCommand();
                        oComm.Connection = this.Connection;
                        oComm.CommandText = sSQL;

                        // Make sure connection is open, then execute query
                        if (oComm.Connection.State == System.Data.ConnectionState.Closed)
                            oComm.Connection.Open();

                        // Add parameters
                        BuildParams(ref oComm, sCols, oVals);
                            m_RowsAffected = oComm.ExecuteNonQuery();

                        // Close the connection
                        oComm.Connection.Close();
                        break;
                    case DATABASETYPE.OLEDB:
                        OleDbCommand oComm2 = new OleDbCommand();
                        oComm2.Connection = this.OleConnection;
                        oComm2.CommandText = sSQL;

                        // Make sure connection is open, then execute query
                        if (oComm2.Connection.State == System.Data.ConnectionState.Closed)
                            oComm2.Connection.Open();

                        // Add parameters
                        BuildParams(ref oComm2, sCols, oVals);
                        m_RowsAffected = oComm2.ExecuteNonQuery();

                        // Close the connection
                        oComm2.Connection.Close();
                        break;
                    case DATABASETYPE.SQL:
                        SqlCommand oComm3 = new SqlCommand();
                        oComm3.Connection = this.SqlConn;
                        oComm3.CommandText = sSQL;

                        // Make sure connection is open, then execute query
                        if (oComm3.Connection.State == System.Data.ConnectionState.Closed)
                            oComm3.Connection.Open();

                        // Add parameters
                        BuildParams(ref oComm3, sCols, oVals);
                        m_RowsAffected = oComm3.ExecuteNonQuery();

                        // Close the connection
                        oComm3.Connection.Close();
                        break;
                    case DATABASETYPE.OTHER:
                        DbCommand oComm4 = BuildOtherCommand();
                        oComm4.Connection = MySqlConn;
                        // For OTHER, FixParams rewrites each ? as @ followed by the column name,
                        // so the names passed to AddOtherParam match the markers.
                        oComm4.CommandText = FixParams(sSQL, sCols);

                        // Make sure connection is open, then execute query
                        if (oComm4.Connection.State == System.Data.ConnectionState.Closed)
                            oComm4.Connection.Open();

                        // Add parameters
                        BuildParams(ref oComm4, sCols, oVals);
                        m_RowsAffected = oComm4.ExecuteNonQuery();

                        // Close the connection
                        oComm4.Connection.Close();
                        break;
                }
                bVal = true;
            }
            catch (Exception e)
            {
                m_LastError = "Error in Execute_Statement: " + e.Message;
                m_LastException = e;
            }
            return bVal;
        }
        private string FixParams(string sSQL, string[] sCols)
        {
            if (sCols == null)
                return sSQL;

            string QM = "?";
            string[] sSegments = sSQL.Split(QM.ToCharArray());
            if (sSegments.Length != sCols.Length + 1)
                throw new Exception("Wrong number of ? in FixParams");

            string sFixed = sSegments[0];
            for (int i = 0; i < sCols.Length; i++)
            {
                sFixed += "@" + sCols[i] + sSegments[i + 1];
            }
            return sFixed;
        }
        #endregion

        //------------------------
        // Miscellaneous columns
        //------------------------
        #region Miscellaneous routines
        //-------------------------------------
        // GetObjects
        //-------------------------------------
        // For a given database, and given type (say Tables, or Columns, it will return
        // an array of strings for available objects.
        //
        // Example: 
        //    GetObject(System.Data.OleDb.OleDbSchemaGuid.Tables)
        //
        // Will retrieve an array of strings that contains the names of all availabe tables
        // in the database.
        //
        // Example:
        //    GetObject(System.Data.OleDb.OleDbSchemaGuid.Columns, "MUsers")
        //
        // Will retrieve an array of strings that contains the names of columns for the
        // MUsers table.

        public string[] GetObjects(System.Guid oType )
        {
            return GetObjects(oType, null);
        }
        /// <summary>
        /// With m_bOle set, the OLE DB schema table is read directly. Otherwise only the SQL Server
        /// information-schema queries run, because IsMSSQL returns true. On that path
        /// Information_Schema.Tables lists views as well as base tables.
        /// </summary>
        public string[] GetObjects(System.Guid oType, string sObject)
        {
            m_RowsAffected = 0;
            string sQuery = "";
            DataTable oData = null;
            try
            {
                string sResult = "";
                if (m_bOle)
                {
                    // Get Available Tables
                    object[] oArr = null;
                    if (oType == System.Data.OleDb.OleDbSchemaGuid.Tables)
                    {
                        // Schema restrictions come in the order catalog, schema, table name, then
                        // table type or column name. Tables therefore asks for type TABLE only,
                        // and Columns filters by table name.
                        oArr = new object[] { null, null, null, "TABLE" };
                        sResult = "TABLE_NAME";
                    }
                    else if (oType == System.Data.OleDb.OleDbSchemaGuid.Columns)
                    {
                        oArr = new object[] { null, null, sObject, null };
                        sResult = "COLUMN_NAME";
                    }

                    // Open and close so that we don't
                    // close a connection that someone 
                    // else opened.
                    if (this.OleConnection.State == System.Data.ConnectionState.Closed)
                        this.OleConnection.Open();
                    oData = this.OleConnection.GetOleDbSchemaTable(oType, oArr);
                    this.OleConnection.Close();
                }
                else
                {
                    if (oType == System.Data.OleDb.OleDbSchemaGuid.Tables)
                    {
                        if (this.IsMSSQL)
                        {
                            sQuery = "SELECT * FROM Information_Schema.Tables ORDER BY TABLE_NAME";
                            oData = this.Get_TableValues(sQuery);
                            sResult = "TABLE_NAME";
                        }
                        else if (this.IsOracle)
                        {
                        }
                    }
                    else if (oType == System.Data.OleDb.OleDbSchemaGuid.Columns)
                    {
                        if (this.IsMSSQL)
                        {
                            sQuery = "SELECT * FROM Information_Schema.Columns WHERE TABLE_NAME = ? ORDER BY COLUMN_NAME";
                            // On SQL Server, ExpandMacros renames the ? to @1 and BuildParams
                            // names the value @1, so "TABLE_NAME" is not used there. ODBC and OLE
                            // DB bind the value by position.
                            oData = this.Get_TableValues_Param(sQuery, new string[] { "TABLE_NAME" }, new string[] { sObject });
                            sResult = "COLUMN_NAME";
                        }
                        else if (this.IsOracle)
                        {
                        }
                    }
                }
                // An empty result returns null, the same as an error, so callers cannot tell the
                // two apart by the return value alone.
                if (oData != null && oData.Rows.Count > 0)
                {
                    string[] oRetVal = new string[oData.Rows.Count];
                    for (int i = 0; i < oData.Rows.Count; i++)
                        oRetVal[i] = oData.Rows[i][sResult].ToString();
                    return oRetVal;
                }
            }
            catch (Exception e)
            {
                m_LastError = "Error in GetObjects: " + e.Message;
                m_LastException = e;
            }
            return null;
        }
        //------------------------
        // Misc. routines 
        //------------------------
        public bool IsOracle
        {
            get
            {
                return false;
            }
        }
        public bool IsMSSQL
        {
            get
            {
                return true;
            }
        }
        #endregion

        //---------------------
        // *Param( routines
        //---------------------
        #region *Param( routines
        public string Get_SingleValue_Param(string sSQL, string sCol, string sVal)
        {
            return Get_SingleValue_Param(sSQL, new string[] { sCol }, new string[] { sVal });
        }
        /// <summary>
        /// Same contract as Get_SingleValue, but the SQL goes through macro expansion and parameter
        /// binding in GetDataSet_Param.
        /// </summary>
        public string Get_SingleValue_Param( string sSQL, string[] sCols, string[] sVals )
        {
            string sVal = "";
            m_LastError = "";
            m_LastException = null;

            try
            {
                DataTable oTable = Get_TableValues_Param( sSQL, sCols, sVals);
                if (oTable == null)
                    return sVal;
                sVal = oTable.Rows[0][0].ToString();
            }
            catch ( Exception e )
            {
                m_LastError = "Error in Get_SingleValue_Param: " + e.Message;
                m_LastException = e;
            }
            return sVal;
        }

        public DataTable Get_TableValues_Param(string sSQL, string sCols, string sVals)
        {
            return Get_TableValues_Param(sSQL, new string[] { sCols } , new string[] { sVals });
        }
        public DataTable Get_TableValues_Param(string sSQL, string[] sCols, string[] sVals)
        {
            object[] oVals = sVals;
            return Get_TableValues_Param(sSQL, sCols, oVals);
        }
        /// <summary>
        /// When GetDataSet_Param returns null, its LastError survives, because the early return
        /// skips this method's catch.
        /// </summary>
        public DataTable Get_TableValues_Param(string sSQL, string[] sCols, object[] sVals)
        {
            DataTable myDataTable = null;
            m_LastError = "";
            m_LastException = null;

            try
            {
                DataSet myDataSet = GetDataSet_Param(sSQL, sCols, sVals);
                if (myDataSet == null)
                    return null;
                myDataTable = myDataSet.Tables[0];
                m_LastError = "";
            }
            catch ( Exception e )
            {
                m_LastError = "Error in Get_TableValues_Param:" + e.Message;
                m_LastException = e;
            }

            return myDataTable;
        }

        /// <summary>
        /// ODBC and OLE DB bind parameters by position, so the i-th value fills the i-th ? and the
        /// names in sCols only label the parameters. The loop runs over sCols, so extra values are
        /// ignored and missing ones throw.
        /// </summary>
        private void BuildParams(ref OdbcCommand oComm, string[] sCols, object[] sVals)
        {
            for (int i = 0; i < sCols.Length; i++)
            {
                if (sCols.Length != 0)
                    oComm.Parameters.AddWithValue(sCols[i], sVals[i]);
            }
        }
        private void BuildParams(ref OleDbCommand oComm, string[] sCols, object[] oVals)
        {
            for (int i = 0; i < sCols.Length; i++)
            {
                if (sCols.Length != 0)
                    oComm.Parameters.AddWithValue(sCols[i], oVals[i]);
            }
        }

        private void BuildParams(ref SqlCommand oComm, string[] sCols, object[] sVals)
        {
            // SQL server doesn't care about the name of the column (?)
            for (int i = 0; i < sCols.Length; i++)
            {
                if (sCols.Length != 0)
                    oComm.Parameters.AddWithValue("@" + (i + 1).ToString(), sVals[i]);
            }
        }
        /// <summary>
        /// Passes each name-value pair to AddOtherParam. The base AddOtherParam adds nothing, so a
        /// subclass using OTHER must override it for any parameters to reach the command.
        /// </summary>
        private void BuildParams(ref DbCommand oComm, string[] sCols, object[] sVals)
        {
            for (int i = 0; i < sCols.Length; i++)
            {
                if (sCols.Length != 0)
                    AddOtherParam(ref oComm, sCols[i], sVals[i]);
            }
        }
        protected virtual void AddOtherParam(ref DbCommand oComm, string sName, object oVal)
        {
        }
        public static String ExpandMacros(bool IsNotSQL, String sql)
        {
            StringBuilder curr_sql;

            /* -- Special replacements
             *   #CURRENT_DATE#     Date from Oracle/SQL
             *   #CURRENTDATE#      Get date, and add alias of "CURRENTDATE",  Date aliased from Oracle/SQL
             *   #NO_LOCK#          Table level lock on SQL Server (No lock) lock table level - No lock in Oracle
             */

            curr_sql = new StringBuilder(sql);
            // IsNotSQL selects SYSDATE instead of GETDATE(), and the lock-hint tokens are removed
            // entirely on that side.
            curr_sql = curr_sql.Replace("#CURRENT_DATE#", IsNotSQL ? "SYSDATE" : "GETDATE()");
            curr_sql = curr_sql.Replace("#CURRENTDATE#", IsNotSQL ? "SYSDATE AS CURRENTDATE " : "GETDATE() AS CURRENTDATE ");
            curr_sql = curr_sql.Replace("#NO_LOCK#", IsNotSQL ? "" : "(nolock)");
            curr_sql = curr_sql.Replace("#NOLOCK#", IsNotSQL ? "" : "(nolock)");
            // "#IDENTITY - " replaces the entire statement, discarding the replacements above, and
            // the rest of the original text becomes a sequence-name prefix. For example,
            // "#IDENTITY - ORDERS_" gives "SELECT ORDERS_SEQ.CURRVAL FROM DUAL" with IsNotSQL, and
            // "SELECT @@IDENTITY" on SQL Server.
            if (sql.Contains("#IDENTITY - "))
            {
                String pre = sql.Replace("#IDENTITY - ", "");
                if (IsNotSQL)
                {
                    curr_sql = new StringBuilder("SELECT " + pre + "SEQ.CURRVAL FROM DUAL");
                }
                else
                {
                    curr_sql = new StringBuilder("SELECT @@IDENTITY");
                }
            }

            if (!IsNotSQL)
            {
                // '?' -- > '@x'
                Regex regExpr = new Regex(
                                  @"((?<=^([^""]|""[^""]*"")*)(?<=^([^']|'[^']*')*))" +
                                      @"\?");

                // Each pass replaces only the first remaining match (count 1), so the counter
                // numbers the markers from left to right.
                int matchCount = 1;

                while (regExpr.IsMatch(curr_sql.ToString()))
                {
                    curr_sql = new StringBuilder(
                                     regExpr.Replace(curr_sql.ToString(),
                                     "@" + matchCount, 1)
                                );
                    matchCount++;
                }
            }

            return curr_sql.ToString();
        }
        private DataSet GetDataSet_Param(string sSQL, string[] sCols, string[] sVals)
        {
            object[] oVals = sVals;
            return GetDataSet_Param(sSQL, sCols, oVals);
        }
        /// <summary>
        /// Shared by the parameterised queries. It expands macros, builds a command with TimeOut,
        /// binds the parameters and fills a new DataSet, returning null on failure. Fill opens a
        /// closed connection for the duration of the query.
        /// </summary>
        private DataSet GetDataSet_Param(string sSQL, string[] sCols, object[] sVals)
        {
            m_LastError = "";
            m_LastException = null;
            m_RowsAffected = 0;
            sSQL = ExpandMacros(DBType != DATABASETYPE.SQL, sSQL);

            try
            {
                DataSet myDataSet = new DataSet();
                switch (m_dbType)
                {
                    case DATABASETYPE.ODBC:
                        OdbcCommand oComm = new OdbcCommand();
                        oComm.CommandText = sSQL;
                        oComm.Connection = this.Connection;
                        oComm.CommandTimeout = this.TimeOut;
                        BuildParams(ref oComm, sCols, sVals);
                        OdbcDataAdapter myCommand = new OdbcDataAdapter(oComm);
                        myCommand.Fill(myDataSet);
                        break;
                    case DATABASETYPE.OLEDB:
                        OleDbCommand oComm2 = new OleDbCommand();
                        oComm2.CommandText = sSQL;
                        oComm2.CommandTimeout = this.TimeOut;
                        oComm2.Connection = this.OleConnection;
                        BuildParams(ref oComm2, sCols, sVals);
                        OleDbDataAdapter myCommand2 = new OleDbDataAdapter(oComm2);
                        myCommand2.Fill(myDataSet);
                        break;
                    case DATABASETYPE.SQL:
                        SqlCommand oComm3 = new SqlCommand();
                        oComm3.CommandText = sSQL;
                        oComm3.CommandTimeout = this.TimeOut;
                        oComm3.Connection = this.SqlConn;
                        BuildParams(ref oComm3, sCols, sVals);
                        SqlDataAdapter myCommand3 = new SqlDataAdapter(oComm3);
                        myCommand3.Fill(myDataSet);
                        break;
                    case DATABASETYPE.OTHER:
                        DbCommand oComm4 = BuildOtherCommand();
                        // The OTHER path gets @name markers from FixParams, as in
                        // Execute_Statement_Params.
                        oComm4.CommandText = FixParams(sSQL, sCols);
                        oComm4.CommandTimeout = this.TimeOut;
                        oComm4.Connection = this.MySqlConn;
                        BuildParams(ref oComm4, sCols, sVals);
                        DbDataAdapter myCommand4 = BuildOtherAdapter(oComm4);
                        myCommand4.Fill(myDataSet);
                        break;
                }
                
                return ( myDataSet );
            }
            catch ( Exception e )
            {
                m_LastError = "Error in Get_DataSet_Param: " + e.Message;
                m_LastException = e;
            }
            return null;
        }
        #endregion


        #region Helpers
        //--------------------------------------
        // Common methods to rip apart results
        //--------------------------------------
        public static int GetInt(object oData)
        {
            if (Convert.IsDBNull(oData))
                throw new ArgumentException("This is a null value, cannot convert", "oData");

            if (oData.GetType() == System.Type.GetType("System.Decimal"))
                return Convert.ToInt32((decimal)oData);
            else if (oData.GetType() == System.Type.GetType("System.Int32"))
                return (int)oData;
            else
                return Convert.ToInt32(oData);
        }

        /// <summary>
        /// A backslash in the server name selects the Data Source/Initial Catalog keys; otherwise
        /// SERVER/DATABASE with a DRIVER entry is used. Values are inserted as given, without
        /// quoting. Connect's SQL Server parsing accepts both forms: it maps each pair to the same
        /// builder keys and drops Provider and DRIVER.
        /// </summary>
        public static string CreateConnectionString(
            string sServer,
            string sDB,
            string sUser,
            string sPassword)
        {
            if (sServer.IndexOf("\\") > -1)
                return "Provider=SQLOLEDB.1;Data Source=" + 
                    sServer + 
                    ";Initial Catalog=" + sDB +
                    ";User ID=" + sUser + 
                    ";Password=" + sPassword + ";";
            else
                return "Provider=SQLOLEDB.1;DRIVER={SQL Server};SERVER=" +
                    sServer +
                    ";DATABASE=" + sDB +
                    ";User ID=" + sUser +
                    ";Password=" + sPassword + ";";
        }
        #endregion
    }
}
