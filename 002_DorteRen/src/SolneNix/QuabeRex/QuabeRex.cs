using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using DorteRen.Utility;
using System.Text;
using System.Text.RegularExpressions;
using SolneNix.Utility;

using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.Data;

using DorteRen.Database;
using DorteRen.Database.Utilities;

namespace SolneNix.QuabeRex
{
    public class QuabeRex : i_QuabeRex
    {
        private System.Security.SecureString m_sConString = null;
        private OdbcConnection m_oConn;
        private OleDbConnection m_oleConn;
        private OleDbTransaction m_oleTran;
        private OdbcTransaction m_oTran;
        // sql stuff
        private SqlConnection m_sqlConn;
        private SqlTransaction m_sqlTran;

        ///<summary>
        /// Log file object for writing the log
        ///</summary>
        protected LogFile logFile;
        ///<summary>
        /// Constant to specify that a DataMart or Monitoring Production object doesn't exist in the
        ///	Management Suite Database.
        ///</summary>
        public static int NOT_EXIST = -1;
        /// <summary>The table that holds inventory values without a table of their own.</summary>
        public const string UNMODELEDTABLE = "UNMODELEDDATA";
        ///<summary>
        /// Constants to specify the type of database being accessed (DataMart or Monitoring Production)
        ///</summary>
        public enum DB_TYPE
        {
            ///<summary>
            /// Undetermined database type (not connected to a database)
            ///</summary>
            UNKNOWN = 0,
            ///<summary>
            /// Synchronization between products or customers in 9.x, or DataMart usage
            ///<summary>
            DATAMART,
            ///<summary>
            /// Collection and visualition of data from Desktop Agents
            ///<summary>
            PRODUCTION,
            ///<summary>
            /// Single tenant database.
            ///<summary>
            SINGLE,
            ///<summary>
            /// Multi tenant database.
            ///<summary>
            EMPOWER
        }

        private string m_sDSN = "";
        private string m_sUID = "";
        private string m_sPWD = "";
        private int m_iTimeout = 900;
        private DB_TYPE m_eType = DB_TYPE.UNKNOWN;
        private DB_VERSION m_eVer = DB_VERSION.UNKNOWN;
        // pick register value, otherwise, choose 900

        /// <summary>
        /// Constants to specify the version the database conforms to
        /// </summary>
        /// <remarks> The DB_VERSION with a digit after the 5 goes so whenever you find a 
        /// new 5.02 or a 5.051, you need to add a new constant since it follows their 
        /// branching conventions</remarks>
        public enum DB_VERSION
        {
            /// General purpose unknown database version
            UNKNOWN = 0,
            /// Default version, no longer based on DB version
            VER_65,
            /// Default version, no longer based on DB version
            VER_66,
            /// Default version, no longer based on DB version
            VER_70,
            /// Default version, no longer based on DB version
            VER_80,
            /// Database version 8.0.1 introduced
            VER_801,
            /// Database version 8.1 introduced
            VER_81,
            /// Database version 8.5 introduced
            VER_85,
            /// Database version 8.6 introduced
            VER_86,
            /// Database version 8.6.1 introduced
            VER_861,
            /// Database version 8.7 introduced
            VER_87,
            /// Database version 8.7.05 introduced
            VER_8705,
            /// Database version 8.7.06 introduced
            VER_8706,
            /// Database version 8.7.07 introduced
            VER_8707,
            /// Database version 8.8 introduced
            VER_88,
            /// Database version 9.0 introduced
            VER_90,
            /// Database version 9.0.2 introduced
            VER_902,
            /// Database version 9.5 introduced
            VER_95,
            /// Database version 9.5.1 introduced
            VER_951,
            /// Database version 9.5.1 SLM introduced
            VER_951SLM,
            /// Database version 9.5.2 introduced
            VER_952,
            /// Database version 9.6 introduced
            VER_96,
            /// Database version 9.6.1 introduced
            VER_961,
            /// Database version 10.0 introduced
            VER_100,
        }

        private bool m_bOle = false;
        private bool m_bSQL = false;

        protected string m_LastError = "";
        /// <summary>
        /// Returns the database connections database type concatenation operator to use in a SQL command.
        /// </summary>
        /// <returns>The appropriate concatenation operator "||" or "+"</returns>


        public string GetDBConcat()
        {
            if (IsOracle)
                return "||";
            else
                return "+";
        }

        /// <summary>
        /// This function returns the is oledbTrans property
        /// </summary>
        public OleDbTransaction OleTran
        { get { return m_oleTran; } }

        /// <summary>
        /// return if the connection is SQL Server
        /// </summary>
        public bool IsSQL
        { get { return m_bSQL; } }
		
		/// <summary>
        /// return if the connection is running in OLE ODBC Mode
        /// </summary>
        public bool IsOle
        { get { return m_bOle; } }

        /// <summary>
        /// return if the connection is Oracle
        /// </summary>
        public bool IsOracle
        {
            get
            {
                if (EncryptDecrypt.ToInsecureString(m_sConString).ToUpper().StartsWith("Provider=OraOLEDB.Oracle".ToUpper()))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns the last error encountered
        /// </summary>
        public string LastError
        { get { return m_LastError; } }

        /// <summary>
        /// Sets the last error
        /// </summary>
        public void SetError(string sError)
        {
            m_LastError = sError;
        }

        /// <summary>
        /// Private variable to keep track of the logging level
        /// </summary>
        private int m_iLogLevel = 0;

        private string m_MDVersion                          = "";
        private bool   m_IsRollup                           = false;
        private int    m_RowsAffected                       = 0;

        /// <summary>
        /// Constructor - Creates a default database object
        ///</summary>
        public QuabeRex()
        {
            logFile = new LogFile("QuabeRex.log");
            TimeOut = GetTimeout();
        }

        public void SetConString(string sConString)
        {
            logFile = new LogFile("QuabeRex.log");
            TimeOut = GetTimeout();

            try
            {
                if (!string.IsNullOrEmpty(sConString))
                    m_sConString = EncryptDecrypt.ToSecureString(sConString);
                else
                    m_sConString = EncryptDecrypt.ToSecureString(LDMS.ConnectionString2);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
        }
        
        public QuabeRex(string sConString)
        {
            SetConString(sConString);
        }
        ///<summary>
        /// Constructor
        /// Creates a database object
        ///<param name="sDSN">
        /// The Data Source Name to use connect to
        ///</param>
        ///<param name="sUID">
        /// Stores the User ID for the database connection
        ///</param>
        ///<param name="sPWD">
        /// Stores the password for the database connection
        ///</param>
        ///</summary>
        public QuabeRex(string sDSN, string sUID, string sPWD)
        {
            logFile = new LogFile("QuabeRex.log");
            DSN = sDSN;
            PWD = sPWD;
            UID = sUID;
            TimeOut = GetTimeout();
        }

        ///<summary>
        /// Constructor
        /// Creates a database object
        ///<param name="sDSN">
        /// The Data Source Name to use connect to
        ///</param>
        ///<param name="sUID">
        /// Stores the User ID for the database connection
        ///</param>
        ///<param name="sPWD">
        /// Stores the password for the database connection
        ///</param>
        ///<param name="sLogFile">
        /// Stores the name of the log file to use for the object
        ///</param>
        ///</summary>
        public QuabeRex(string sDSN, string sUID, string sPWD, string sLogFile)
        {
            DSN = sDSN;
            PWD = sPWD;
            UID = sUID;
            logFile = new LogFile(sLogFile);
            TimeOut = GetTimeout();
        }

        private int GetTimeout()
        {
            try
            {
                return Convert.ToInt32(DorteRen.Utility.Registry.GetStringValue("HKEY_LOCAL_MACHINE", "Software\\DorteRen\\Database\\Connection", "TimeOut"));
            }
            catch
            {
                return 900;
            }
        }

        ///<summary>
        /// Destructor
        /// Closes the ODBC connection if open and releases all resources created by the class
        ///</summary>
        ~QuabeRex()
        {
            Close();
            if (logFile != null) logFile.Close();
        }
        #region Properties
        ///<summary>
        /// Timeout property
        ///</summary>
        public int TimeOut
        {
            get { return m_iTimeout; }
            set { m_iTimeout = value; }
        }
        ///<summary>
        /// ODBC Data Source Name property
        ///</summary>
        public string DSN
        {
            get { return m_sDSN; }
            set { m_sDSN = value; }
        }
        ///<summary>
        /// ODBC Password property
        ///</summary>
        public string PWD
        {
            get { return m_sPWD; }
            set { m_sPWD = value; }
        }
        ///<summary>
        /// ODBC User ID property
        ///</summary>
        public string UID
        {
            get { return m_sUID; }
            set { m_sUID = value; }
        }
        ///<summary>
        /// Type of database connected to property
        ///</summary>
        public DB_TYPE Type
        {
            get { return m_eType; }
        }
        ///<summary>
        /// LogLevel property
        ///</summary>
        public int LogLevel
        {
            get { return m_iLogLevel; }
            set { m_iLogLevel = value; }
        }
        ///<summary>
        /// Logfile property
        ///</summary>
        public LogFile Logfile
        {
            get { return logFile; }
            set { logFile = value; }
        }
        ///<summary>
        /// LogName property
        ///</summary>
        public string LogName
        {
            set
            {
                if (logFile != null) logFile.Close();
                logFile = new LogFile(value);
            }
        }
        ///<summary>
        /// Connection property
        ///</summary>
        public OdbcConnection Connection
        {
            get { return m_oConn; }
        }

        ///<summary>
        /// Connection property
        ///</summary>
        public OleDbConnection OleConnection
        {
            get { return m_oleConn; }
        }

        ///<summary>
        /// Sql Connection Property
        ///</summary>
        public SqlConnection SqlConn
        {
            get
            {
                return m_sqlConn;
            }
        }

        ///<summary>
        /// Version property
        ///</summary>
        public DB_VERSION Version
        {
            get { return m_eVer; }
            set { m_eVer = value; }
        }
        #endregion

		public bool IsRollup {
			get {
				return m_IsRollup;
			}
		}
		
		public int RowsAffected {
			get {
				return m_RowsAffected;
			}
		}
        ///<summary>
        /// Returns the current ODBC Connection String
        ///<returns>
        /// Returns the connection string currently being used
        ///</returns>
        ///</summary>
        public string GetConString()
        {
            return EncryptDecrypt.ToInsecureString(m_sConString);
        }
        ///<summary>
        /// Fixes SQL text such as a name to be used so that it won't generate 
        /// errors in SQL statements from single quotes in the text.
        ///<param name="sText">
        /// The single quoted text
        ///</param>
        ///<returns>
        /// The double single quoted text
        ///</returns>
        ///</summary>
        protected string FixText(string sText)
        {
            return sText.Replace("'", "''");
        }
        ///<summary>
        /// Sets the type of database being connected to
        ///</summary>
        private void SetType()
        {
            string sSQL = "SELECT Id From [Account].[Tenant] WHERE Id = 0";
            if (Execute_Statement(sSQL))
            {
                m_eType = DB_TYPE.EMPOWER;
            }
            else
            {
                sSQL = "SELECT * FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN = 1";
                if (Execute_Statement(sSQL))
                {
                    m_eType = DB_TYPE.SINGLE;
                }
            }
        }
        ///<summary>
        /// Sets the version of the database being connected to
        ///</summary>
        ///<remarks> Update this routine for each new version of the database to enable version
        /// querying for features and functions</remarks>

        private void SetVersion()
        {
            string sSQL = "SELECT MDVERSION FROM METASYSTEMS WHERE SYSTEM_IDN = 0";

            m_MDVersion = Get_SingleValue(sSQL);

            if (m_MDVersion != null)
            {
                m_IsRollup = m_MDVersion.ToUpper().Contains("ROLLUP");

                if (m_MDVersion.StartsWith("9.70.0") || m_MDVersion.StartsWith("10.0"))
                {
                    m_eVer = DB_VERSION.VER_100;
                    return;
                }
                if (m_MDVersion.StartsWith("9.60.1"))
                {
                    m_eVer = DB_VERSION.VER_961;
                    return;
                }
                if (m_MDVersion.StartsWith("9.60.0"))
                {
                    m_eVer = DB_VERSION.VER_96;
                    return;
                }

                sSQL = "SELECT SLM_LicenseUpgradeREF_Idn FROM SLM_LicenseUpgradeREF WHERE SLM_LicenseUpgradeREF_Idn = 0";
                if (Execute_Statement(sSQL))
                {
                    m_eVer = DB_VERSION.VER_952;
                    return;
                }
                if (m_MDVersion.StartsWith("9.50.1"))
                {
                    sSQL = "SELECT ShipAddr1 FROM SLM_SoftwareLicense WHERE SLM_SoftwareLicense_Idn = 1";
                    if (Execute_Statement(sSQL))
                        m_eVer = DB_VERSION.VER_951SLM;
                    else
                        m_eVer = DB_VERSION.VER_951;
                    return;
                }
                if (m_MDVersion.StartsWith("9.5"))
                {
                    m_eVer = DB_VERSION.VER_95;
                    return;
                }
            }
            else
                m_IsRollup = false;

            sSQL = "SELECT LASTSLMCOMPLIANCEDATE FROM METASYSTEMS WHERE METASYSTEMS_IDN = 0";
            if (Execute_Statement(sSQL))
            {
                m_eVer = DB_VERSION.VER_902;
            }
            else
            {
                sSQL = "SELECT METABLOCKED_IDN FROM METABLOCKED WHERE METABLOCKED_IDN = 0";
                if (Execute_Statement(sSQL))
                {
                    m_eVer = DB_VERSION.VER_90;
                }
                else
                {
                    sSQL = "SELECT DEVICEGROUPINFO_MASK FROM DEVICEGROUPINFO WHERE DEVICEGROUPINFO_IDN = 0";
                    if (Execute_Statement(sSQL))
                    {
                        m_eVer = DB_VERSION.VER_88;
                    }
                    else
                    {
                        sSQL = "SELECT Virtual FROM FileInfo WHERE FileInfo_Idn = 0";
                        if (Execute_Statement(sSQL))
                        {
                            m_eVer = DB_VERSION.VER_8707;
                        }
                        else
                        {
                            sSQL = "SELECT Publish FROM CustomGroup WHERE CustomGroup_Idn = 0";
                            if (Execute_Statement(sSQL))
                            {
                                m_eVer = DB_VERSION.VER_8706;
                            }
                            else
                            {
                                sSQL = "SELECT CANONICAL_NAME FROM APM_POLICY_USERS WHERE APM_POLICY_USERS_IDN = 0";
                                if (Execute_Statement(sSQL))
                                {
                                    m_eVer = DB_VERSION.VER_8705;
                                }
                                else
                                {
                                    sSQL = "SELECT KOR FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN = 0";
                                    if (Execute_Statement(sSQL))
                                    {
                                        m_eVer = DB_VERSION.VER_87;
                                    }
                                    else
                                    {
                                        sSQL = "SELECT ReadOnly FROM CustomGroup WHERE CustomGroup_Idn = 0";
                                        if (Execute_Statement(sSQL))
                                        {
                                            m_eVer = DB_VERSION.VER_861;
                                        }
                                        else
                                        {
                                            sSQL = "SELECT LD_TASK_SMTP_IDN FROM LD_TASK_SMTP WHERE LD_TASK_SMTP_IDN = 0";
                                            if (Execute_Statement(sSQL))
                                            {
                                                m_eVer = DB_VERSION.VER_86;
                                            }
                                            else
                                            {
                                                sSQL = "SELECT RUS FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN = 1";
                                                if (Execute_Statement(sSQL))
                                                {
                                                    m_eVer = DB_VERSION.VER_85;
                                                }
                                                else
                                                {
                                                    sSQL = "SELECT CHT FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN = 1";
                                                    if (Execute_Statement(sSQL))
                                                    {
                                                        m_eVer = DB_VERSION.VER_81;
                                                    }
                                                    else
                                                    {
                                                        sSQL = "SELECT REQUIREDATTR FROM METAOBJATTRRELATIONS WHERE METAATTRIBUTES_IDN = 1";
                                                        if (Execute_Statement(sSQL))
                                                        {
                                                            m_eVer = DB_VERSION.VER_801;
                                                        }
                                                        else
                                                        {
                                                            sSQL = "SELECT * FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN = 1";
                                                            if (Execute_Statement(sSQL))
                                                            {
                                                                m_eVer = DB_VERSION.VER_80;
                                                            }
                                                            // else the version is probably unknown
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        ///<summary>
        /// Internal Close connection function
        ///</summary>
        private void Close()
        {
            m_LastError = "";
            try
            {
                if (m_oConn != null)
                {
                    if (m_oConn.State == ConnectionState.Open)
                        m_oConn.Close();
                }
                if (m_oleConn != null)
                {
                    if (m_oleConn.State == ConnectionState.Open)
                        m_oleConn.Close();
                }
                if (m_sqlConn != null)
                {
                    if (m_sqlConn.State == ConnectionState.Open)
                        m_sqlConn.Close();
                }
                m_eType = DB_TYPE.UNKNOWN;
                m_eVer = DB_VERSION.UNKNOWN;
            }
            catch(Exception excp)
            {
                m_LastError = excp.Message;
            }
        }

        public static string GetConStringUnprotect(string sConString)
        {
            return SecureUtility.UnProtect(sConString);
        }

        /// <summary>
        /// Gets a read-only connection string
        /// </summary>

        public static string GetReadonlyConString
        {
            get 
            {
                var id = SolneNix.Utility.Registry.GetStringValue(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\CyviVia\ManagementSuite\Core\Connections\Reporting", "User");
                if (id == null || id.Length == 0)
                {
                    throw new Exception(DorteRen.Database.Properties.Resources.Please_set_reporting_read_only_connection);
                }

                string OLEDBConnectionString  = CyviViaConnection.GetReportingConnectionString(LDMS.CoreServer);
                string OLEDBConString  =  SecureUtility.UnProtect(OLEDBConnectionString);

                // Convert the OLEDBConnectionString to ADO.NET format

                try
                {
                    var builder = new DbConnectionStringBuilder();
                    builder.ConnectionString = OLEDBConString;
                    ConvertEncryptToAdoFormat(builder);
                    ConvertTrustServerCertToAdoFormat(builder);

                    OLEDBConString = builder.ConnectionString;
                }
                catch
                {
                    // Ignore conversion errors due to malformed connection string, so library consumers can still handle it using the original connection string
                }

                return SecureUtility.Protect(ref OLEDBConString);
            }
        }

        // If using "Encrypt=Yes" as part of the connection string, this function will return a new DbConnectionStringBuilder using "Use Encryption for Data=true" instead.
        // Needed because with MDAC-based OLEDB, the Encrypt option is SQL Server-specific.

        private static void ConvertEncryptToAdoFormat(DbConnectionStringBuilder dbConnectionString)
        {
            object value = null;

            try
            {
                const string EncryptKey = "encrypt";

                if (dbConnectionString.TryGetValue(EncryptKey, out value))
                    if (value.ToString().ToLower() == "yes")
                    {
                        dbConnectionString.Remove(EncryptKey);
                        dbConnectionString.Add("Use Encryption for Data", "true");
                    }
            }
            catch { }
        }

        // Can't use "Trust Server Certificate=no" in MDAC-based OLEDB connection strings

        private static void ConvertTrustServerCertToAdoFormat(DbConnectionStringBuilder dbConnectionString)
        {
            object value = null;

            try
            {
                const string TrustServerCertKey = "TrustServerCertificate";

                if (dbConnectionString.TryGetValue(TrustServerCertKey, out value))
                    if (value.ToString().ToLower() == "no")
                    {
                        dbConnectionString.Remove(TrustServerCertKey);
                        dbConnectionString.Add("Trust Server Certificate", "false");
                    }
            }
            catch { }
        }

        ///<summary>
        /// Connects to the database
        ///</summary>
        public virtual bool Connect()
        {
			m_RowsAffected = 0;
			m_LastError = "";
            
            try
            {
                string dsn = GetConStringUnprotect(EncryptDecrypt.ToInsecureString(m_sConString));
                string test = dsn.ToUpper();

                if (IsOracle || !test.Contains("PROVIDER=SQLNCLI11"))
                {
                    m_bOle = true;
                    m_bSQL = false;
                }
                else
                {
                    m_bOle = false;
                    m_bSQL = true;
                }
                LDMS.EraseString(ref test);

                if (m_bSQL)
                {
                    Close();
                    DbConnectionStringBuilder connectionString = new DbConnectionStringBuilder();
                    System.Security.SecureString pwd = null;
                    string uid = string.Empty;
                    string provider = null;

                    string[] str = dsn.Split(';');
                    foreach (string s in str)
                    {
                        string[] pair = s.Split(new char[] { '=' }, 2);

                        switch (pair[0].ToLower())
                        {
                            case "database":
                                connectionString["initial catalog"] = string.Copy(pair[1]);
                                break;

                            case "initial catalog":
                                connectionString["initial catalog"] = string.Copy(pair[1]);
                                break;

                            case "server":
                                connectionString["data source"] = string.Copy(pair[1]);
                                break;

                            case "data source":
                                connectionString["data source"] = string.Copy(pair[1]);
                                break;

                            case "pwd":
                                pwd = EncryptDecrypt.ToSecureString(pair[1]);
                                break;

                            case "password":
                                pwd = EncryptDecrypt.ToSecureString(pair[1]);
                                break;

                            case "uid":
                                uid = string.Copy(pair[1]);
                                break;

                            case "user id":
                                uid = string.Copy(pair[1]);
                                break;

                            case "provider":
                                provider = string.Copy(pair[1]);
                                break;
								
							case "encrypt":
                                connectionString["Encrypt"] = string.Copy(pair[1]);
                                break;
                            case "trustservercertificate":
                                connectionString["TrustServerCertificate"] = string.Copy(pair[1]);
                                break;
                        }

                        if (pair.Length > 1 && !string.IsNullOrEmpty(pair[1])) LDMS.EraseString(ref pair[1]);
                    }
                    LDMS.EraseStringArray(ref str);

                    m_sqlConn = new SqlConnection(connectionString.ConnectionString,
                                                  new SqlCredential(uid, pwd));
                }
                else if (m_bOle)
                {
                    Close();
                    m_oleConn = new OleDbConnection(GetConStringUnprotect(EncryptDecrypt.ToInsecureString(m_sConString)));
                }
                else
                {
                    Close();
                    m_oConn = new OdbcConnection(GetConString());
                }

                SetType();
                SetVersion();
                LDMS.EraseString(ref dsn);
            }
            catch (Exception excp)
            {
                // if connection is open, just return true, don't overwrite lasterror (on error connect)

                try
                {
                    if (m_bSQL)
                    {
                        if (m_sqlConn != null)
                        {
                            if (m_sqlConn.State == ConnectionState.Open)
                                return true;
                        }
                    }
                    else if (m_bOle)
                    {
                        if (m_oleConn != null)
                        {
                            if (m_oleConn.State == ConnectionState.Open)
                                return true;
                        }
                    }
                    else
                    {
                        if (m_oConn != null)
                        {
                            if (m_oConn.State == ConnectionState.Open)
                                return true;
                        }
                    }
                    
                    m_LastError = excp.Message;
                }
                catch (Exception exc)
                {
                    m_LastError = exc.Message;
                }
                return false;
            }
            return true;
        }

        ///<summary>
        /// Gets the first value in the table and column specified.
        ///<param name="sSQL">
        /// The SQL Query to be executed
        ///</param>
        ///<returns>
        /// A string containing the value in the table and column of the first row of the rowset returned
        ///</returns>
        ///</summary>
        public string Get_SingleValue(string sSQL)
        {
            m_RowsAffected = 0;
            m_LastError = "";
            string val = "";
            DataSet ds = null;
            try
            {
                ds = new DataSet(); 

                // check db type to do proper da fill
                if (m_bSQL)
                {
                    if (m_sqlTran == null && SqlConn.State == ConnectionState.Open)
                        SqlConn.Close();
                    SqlDataAdapter da = new SqlDataAdapter(sSQL, SqlConn);
                    da.SelectCommand.Transaction = m_sqlTran;
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                    da.Dispose();
                }
                else if (m_bOle)
                {
                    if (m_oleTran == null && OleConnection.State == ConnectionState.Open)
                        OleConnection.Close();
                    OleDbDataAdapter da = new OleDbDataAdapter(sSQL, OleConnection);
                    da.SelectCommand.Transaction = m_oleTran;
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                    da.Dispose();
                }
                else
                {
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
                    OdbcDataAdapter da = new OdbcDataAdapter(sSQL, Connection);
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                    da.Dispose();
                }
                    DataRow dr = ds.Tables[0].Rows[0];
                    if (dr[0].GetType() == typeof(byte[]))
                        val = DorteRen.Utility.Bytes.ConvertBytesToString((byte[])dr[0]);
                    else
                        if (dr[0].GetType() == typeof(DateTime))
                            val = Dates.GetAmericanStringFromDate((DateTime)dr[0]);
                        else
                            val = dr[0].ToString();
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
            }
            finally
            {
                ds.Dispose();
            }
            return val;
        }
        ///<summary>
        /// Gets the first value in the table and column specified.
        ///<param name="sTable">
        /// The database table to check for existence
        ///</param>
        ///<param name="sCol">
        /// The database column to check for existence
        ///</param>
        ///<param name="sWhere">
        /// The where clause of the query
        ///</param>
        ///<returns>
        /// A string containing the value in the table and column of the first row of the rowset returned
        ///</returns>
        ///</summary>
        public string Get_SingleValue(string sTable, string sCol, string sWhere)
        {
            string sSQL;
            sSQL = "SELECT " + sCol + " FROM " + sTable;
            if (sWhere.Length > 0)
                sSQL += " WHERE " + sWhere;
            return Get_SingleValue(sSQL);
        }

		
		public string Get_SingleValue_Param_Query(string sTable, string sCol, string sWhere)
        {
            string sSQL;
            sSQL = "SELECT " + sCol + " FROM " + sTable;
            if (sWhere.Length > 0)
                sSQL += " WHERE " + sWhere;
            return sSQL;
        }

        private DataTable GetDataBySQL(string sSQL)
        {
            m_RowsAffected = 0;
            try
            {
                DataSet ds = new DataSet();

                // check db type to do proper da fill
                if (m_bSQL)
                {
                    if (SqlConn.State == ConnectionState.Open)
                        SqlConn.Close();
                    SqlDataAdapter da = new SqlDataAdapter(sSQL, SqlConn);
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                else if (m_bOle)
                {
                    if (OleConnection.State == ConnectionState.Open)
                        OleConnection.Close();
                    OleDbDataAdapter da = new OleDbDataAdapter(sSQL, OleConnection);
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                else
                {
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
                    OdbcDataAdapter da = new OdbcDataAdapter(sSQL, Connection);
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                return ds.Tables[0];
            }
            catch {
                return null;
            }
        }

        ///<summary>
        /// Gets the values of the rows stored in the array sent in
        ///</summary>
        ///<param name="sSQL">
        /// The SQL Query to be executed
        ///</param>
        ///<returns>
        /// A string array consisting of the values of the rowset returned
        ///</returns>
        public string[] Get_MultipleValues(string sSQL)
        {
            m_RowsAffected = 0;
            m_LastError = "";
            string[] multivals = null;
            try
            {
                DataSet ds = new DataSet();

                // check db type to do proper da fill
                if (m_bSQL)
                {
                    if (m_sqlTran == null && SqlConn.State == ConnectionState.Open)
                        SqlConn.Close();
                    SqlDataAdapter da = new SqlDataAdapter(sSQL, SqlConn);
                    da.SelectCommand.Transaction = m_sqlTran;
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                else if (m_bOle)
                {
                    if (m_oleTran == null && OleConnection.State == ConnectionState.Open)
                        OleConnection.Close();
                    OleDbDataAdapter da = new OleDbDataAdapter(sSQL, OleConnection);
                    da.SelectCommand.Transaction = m_oleTran;
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                else
                {
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
                    OdbcDataAdapter da = new OdbcDataAdapter(sSQL, Connection);
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                multivals = new string[ds.Tables[0].Rows.Count];
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    multivals[i] =  ds.Tables[0].Rows[i][0].ToString();
                }
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
            }
            return multivals;
        }
        ///<summary>
        /// Gets the values of the rows stored in the array sent in
        ///</summary>
        ///<param name="sTable">
        /// The database table to check for existence
        ///</param>
        ///<param name="sCol">
        /// The database column to check for existence
        ///</param>
        ///<param name="sWhere">
        /// The where clause of the query
        ///</param>
        ///<returns>
        /// A string array consisting of the values of the rowset returned
        ///</returns>
        public string[] Get_MultipleValues(string sTable, string sCol, string sWhere)
        {
            string sSQL;
            sSQL = "SELECT " + sCol + " FROM " + sTable + " WHERE " + sWhere;
            return Get_MultipleValues(sSQL);
        }

        ///<summary>
        /// Gets the dataset values of the query
        ///</summary>
        ///<param name="sSQL">
        /// The SQL Query to be executed
        ///</param>
        ///<returns>
        /// A DataSet
        ///</returns>
        public virtual DataTable Get_TableValues(string sSQL)
        {
            m_RowsAffected = 0;

            if (m_iLogLevel >= 3)
                logFile.Write(LogFile.LOG_TYPE.LOG_INFORMATION, "QuabeRex.Get_TableValues: sSQL = " + sSQL);

            DataTable dt = null;
            m_LastError = "";
            try
            {
                
                DataSet ds = new DataSet();

                // check db type to do proper da fill
                if (m_bSQL)
                {
                    if (m_sqlTran == null && SqlConn.State == ConnectionState.Open)
                        SqlConn.Close();
                    SqlDataAdapter da = new SqlDataAdapter(sSQL, SqlConn);
                    da.SelectCommand.Transaction = m_sqlTran;
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                else if (m_bOle)
                {
                    if (m_oleTran == null && OleConnection.State == ConnectionState.Open)
                        OleConnection.Close();
                    OleDbDataAdapter da = new OleDbDataAdapter(sSQL, OleConnection);
                    da.SelectCommand.Transaction = m_oleTran;
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                else
                {
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
                    OdbcDataAdapter da = new OdbcDataAdapter(sSQL, Connection);
                    da.SelectCommand.CommandTimeout = TimeOut;
                    da.Fill(ds);
                }
                dt = ds.Tables[0];
                m_LastError = "";
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
                if (m_iLogLevel >= 3)
                    logFile.Write(LogFile.LOG_TYPE.LOG_INFORMATION, "QuabeRex.Get_TableValues: Error = " + m_LastError + " " + excp.StackTrace);
            }

            if (m_iLogLevel >= 3)
            {
                if (dt == null)
                    logFile.Write(LogFile.LOG_TYPE.LOG_INFORMATION, "QuabeRex.Get_TableValues: return table = is null");
                else
                    logFile.Write(LogFile.LOG_TYPE.LOG_INFORMATION, "QuabeRex.Get_TableValues: return table rows = " + dt.Rows.Count.ToString());
            }

            return dt;
        }
        ///<summary>
        /// Gets the dataset values of the query
        ///</summary>
        ///<param name="sTable">
        /// The database table to check for existence
        ///</param>
        ///<param name="sCol">
        /// The database column to check for existence
        ///</param>
        ///<param name="sWhere">
        /// The where clause of the query
        ///</param>
        ///<returns>
        /// A DataSet
        ///</returns>
        public DataTable Get_TableValues(string sTable, string sCol, string sWhere)
        {
            string sSQL;
            sSQL = "SELECT " + sCol + " FROM " + sTable + " WHERE " + sWhere;
            return Get_TableValues(sSQL);
        }
        ///<summary>
        /// Gets the dataset values of the query
        ///</summary>
        ///<param name="sTable">
        /// The database table to check for existence
        ///</param>
        ///<param name="sCol">
        /// The database column to check for existence
        ///</param>
        ///<param name="sWhere">
        /// The where clause of the query
        ///</param>
        ///<param name="sOrderBy">
        /// The Order By Columns to use
        ///</param>
        ///<returns>
        /// A DataSet
        ///</returns>
        public DataTable Get_TableValues(string sTable, string sCol, string sWhere, string sOrderBy)
        {
            string sSQL;
            sSQL = "SELECT " + sCol + " FROM " + sTable + " WHERE " + sWhere + " ORDER BY " + sOrderBy;
            return Get_TableValues(sSQL);
        }

        ///<summary>
        /// Boolean indicating whether the connection is currently connected.
        ///</summary>
        ///<returns>
        /// true if connected, false if not
        ///</returns>
        public bool IsConnected()
        {
            if (m_bSQL)
            {
                if (m_sqlConn == null)
                    return false;
                else
                {
                    if (m_sqlConn.State == ConnectionState.Open)
                        return true;
                    else
                    {
                        try
                        {
                            m_sqlConn.Open();
                        }
                        catch (Exception excp)
                        {
                            m_LastError = excp.Message;
                            return false;
                        }
                        return true;
                    }
                }

            }
            else if (m_bOle)
            {
                if (m_oleConn == null)
                    return false;
                else
                {
                    if (m_oleConn.State == ConnectionState.Open)
                        return true;
                    else
                    {
                        try
                        {
                            m_oleConn.Open();
                        }
                        catch (Exception excp)
                        {
                            m_LastError = excp.Message;
                            return false;
                        }
                        return true;
                    }
                }

            }
            else
            {
                if (m_oConn == null)
                    return false;
                else
                    return true;
            }
        }

        ///<summary>
        /// Gets the ComputerID from the Computer table given a DeviceID
        ///<param name="sDeviceID">
        /// The database table to check for existence
        ///</param>
        ///<returns>
        /// An int representing the integer id of the computer requested
        ///</returns>
        ///</summary>
        public int GetComputerID(string sDeviceID)
        {

            int iResult = -1;
            string val = "";
            if (sDeviceID.Length > 0)
            {
                try
                {
                    val = Get_SingleValue_Param_Query("Computer", "Computer_Idn", "DeviceId = ?");
                    string temp = Get_Single_Value_Param(val, new string[] { "DeviceId" }, new string[] { sDeviceID });
                    iResult = Convert.ToInt32(temp);
                }
                catch
                {
                    iResult = -1; // no match
                }
            }
            return iResult;
        }
        ///<summary>
        /// Gets the ComputerID from the Computer table given a DeviceName
        ///<param name="sDeviceName">
        /// The name of the device
        ///</param>
        ///<returns>
        /// An int representing the integer id of the computer requested
        ///</returns>
        ///</summary>
        public int GetComputerIDFromDeviceName(string sDeviceName)
        {

            int iResult = -1;
            string val = "";
            if (sDeviceName.Length > 0)
            {
                try
                {
                    val = Get_SingleValue("Computer", "Computer_Idn", "DeviceName = '" + FixText(sDeviceName) + "'");
                    iResult = Convert.ToInt32(val);
                }
                catch
                {
                    iResult = -1; // no match
                }
            }
            return iResult;
        }
        ///<summary>
        /// Update values in a table in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The columns being inserted in the table
        ///</param>
        ///<param name="sVals">
        /// The values being inserted in the table
        ///</param>
        ///<returns>
        /// True if update works, false if update failed
        ///</returns>
        ///</summary>
        public bool Update_Value_Params(string sSQL, string sCols, string sVals)
        {
            return Insert_Value_Param(sSQL, new string[] { sCols }, new string[] { sVals });
        }
        ///<summary>
        /// Update values in a table in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The columns being inserted in the table
        ///</param>
        ///<param name="sVals">
        /// The values being inserted in the table
        ///</param>
        ///<returns>
        /// True if update works, false if update failed
        ///</returns>
        ///</summary>
        public bool Update_Value_Params(string sSQL, string[] sCols, string[] sVals)
        {
            return Insert_Value_Param(sSQL, sCols, sVals);
        }
        ///<summary>
        /// Updates a table in the database
        ///<param name="sTable">
        /// The database table to use
        ///</param>
        ///<param name="sWhere">
        /// The where clause of the query
        ///</param>
        ///<param name="sCols">
        /// The column(s) to insert and their new values
        ///</param>
        ///<returns>
        /// True if update succeeded, false if update failed
        ///</returns>
        ///</summary>

        public bool Update_Value(string sTable, string sCols, string sWhere)
        {
            m_RowsAffected = 0;
            bool bFlag = false;
            string sSQL = "UPDATE " + sTable + " SET " + sCols + " WHERE " + sWhere;
            m_LastError = "";

            try
            {
                // sql stuff in here (with transactions since they are open anyways)
                if (m_bSQL)
                {
                    SqlCommand sqlCom = new SqlCommand();
                    sqlCom.Connection = SqlConn;
                    sqlCom.Transaction = m_sqlTran;
                    sqlCom.CommandText = sSQL;
                    sqlCom.CommandTimeout = TimeOut;
                    if (sqlCom.Connection.State == ConnectionState.Closed)
                        sqlCom.Connection.Open();
                    m_RowsAffected = sqlCom.ExecuteNonQuery();

                    // transactions must be closed manually
                    if (m_sqlTran == null)
                        sqlCom.Connection.Close();
                    sqlCom.Dispose();
                }
                else if (m_bOle)
                {
                    OleDbCommand oleCom = new OleDbCommand();
                    oleCom.Connection = OleConnection;
                    oleCom.Transaction = m_oleTran;
                    oleCom.CommandText = sSQL;
                    oleCom.CommandTimeout = TimeOut;
                    if (oleCom.Connection.State == ConnectionState.Closed)
                        oleCom.Connection.Open();
                    m_RowsAffected = oleCom.ExecuteNonQuery();

                    // transactions must be closed manually
                    if (m_oleTran == null)
                        oleCom.Connection.Close();
                    oleCom.Dispose();
                }
                else
                {
                    OdbcCommand com = new OdbcCommand();
                    com.Connection = Connection;
                    com.Transaction = m_oTran;
                    com.CommandText = sSQL;
                    com.CommandTimeout = TimeOut;
                    if (com.Connection.State == ConnectionState.Closed)
                        com.Connection.Open();
                    m_RowsAffected = com.ExecuteNonQuery();
                }
                bFlag = true;
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
            }
            return bFlag;
        }
        ///<summary>
        /// Inserts values in a table in the database
        ///<param name="sTable">
        /// The database table to use
        ///</param>
        ///<param name="sCols">
        /// The columns being inserted in the table
        ///</param>
        ///<param name="sVals">
        /// The values being inserted in the table
        ///</param>
        ///<returns>
        /// True if insert works, false if insert failed
        ///</returns>
        ///</summary>
        public bool Insert_Value(string sTable, string sCols, string sVals)
        {
            bool bFlag = false;
            m_LastError = "";
            string sSQL = "INSERT " + sTable + "(" + sCols + ") VALUES (" + sVals + ")";
            try
            {
                // sql stuff in here (with transactions since they are open anyways)
                if (m_bSQL)
                {
                    SqlCommand sqlCom = new SqlCommand();
                    sqlCom.Connection = SqlConn;
                    sqlCom.Transaction = m_sqlTran;
                    sqlCom.CommandText = sSQL;
                    sqlCom.CommandTimeout = TimeOut;
                    if (sqlCom.Connection.State == ConnectionState.Closed)
                        sqlCom.Connection.Open();
                    m_RowsAffected = sqlCom.ExecuteNonQuery();

                    // transactions must be closed manually
                    if (m_sqlTran == null)
                        sqlCom.Connection.Close();
                    sqlCom.Dispose();
                }
                else if (m_bOle)
                {
                    OleDbCommand oleCom = new OleDbCommand();
                    oleCom.Connection = OleConnection;
                    oleCom.Transaction = m_oleTran;
                    oleCom.CommandText = sSQL;
                    oleCom.CommandTimeout = TimeOut;
                    if (oleCom.Connection.State == ConnectionState.Closed)
                        oleCom.Connection.Open();
                    m_RowsAffected = oleCom.ExecuteNonQuery();
                    if (m_oleTran == null)
                        oleCom.Connection.Close();
                    oleCom.Dispose();
                }
                else
                {
                    OdbcCommand com = new OdbcCommand();
                    com.Connection = Connection;
                    com.Transaction = m_oTran;
                    com.CommandText = sSQL;
                    com.CommandTimeout = TimeOut;
                    if (com.Connection.State == ConnectionState.Closed)
                        com.Connection.Open();
                    m_RowsAffected = com.ExecuteNonQuery();
                }
                bFlag = true;
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
            }
            return bFlag;
        }
        ///<summary>
        /// Gets a single return value of a query from using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The query columns
        ///</param>
        ///<param name="sVals">
        /// The values to replace in the query
        ///</param>
        ///<returns>
        /// The results of the query
        ///</returns>
        ///</summary>
        public string Get_Single_Value_Param(string sSQL, string sCols, string sVals)
        {
            return Get_Single_Value_Param(sSQL, new string[] { sCols }, new string[] { sVals });
        }
		
		 private void BuildNamedParams(ref SqlCommand oComm, List<KeyValuePair<string, object>> columnsAndValues)
        {
            foreach(var columnAndValue in columnsAndValues)
            {
                oComm.Parameters.AddWithValue(columnAndValue.Key, columnAndValue.Value ?? DBNull.Value);
            }
        }

        private void BuildNamedParams(ref OleDbCommand oComm, List<KeyValuePair<string, object>> columnsAndValues)
        {
            foreach(var columnAndValue in columnsAndValues)
            {
                //overide SQL Server's bloody smalldatetime!
                try
                {
                    if (columnAndValue.Value.GetType() == typeof(DateTime))
                    {
                        DateTime temp = (DateTime)columnAndValue.Value;
                        //ditch ticks from the datetime, SQL Server hates them when you use smalldatetime
                        DateTime temp2 = new DateTime(temp.Year, temp.Month, temp.Day, temp.Hour, temp.Minute, temp.Second, 0);
                        oComm.Parameters.AddWithValue(columnAndValue.Key, temp2);
                    }
                    else
                    {
                        oComm.Parameters.AddWithValue(columnAndValue.Key, columnAndValue.Value ?? DBNull.Value);
                    }
                }
                catch
                {
                    oComm.Parameters.AddWithValue(columnAndValue.Key, columnAndValue.Value ?? DBNull.Value);
                }
            }
        }
        
        private void BuildParams(ref SqlCommand oComm, string[] sCols, object[] sVals)
        {
            for (int i = 0; i < sCols.Length; i++)
            {
                if (sCols.Length != 0)
                    oComm.Parameters.AddWithValue("@" + (i + 1).ToString(), sVals[i] == null ? DBNull.Value : sVals[i]);
            }
        }

        private void BuildParams(ref SqlCommand oComm, string[] sCols, string[] sVals)
        {
            object[] oVals = sVals;
            BuildParams(ref oComm, sCols, oVals);
        }

        private void BuildParams(ref OleDbCommand oComm, string[] sCols, string[] sVals)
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
					if ( m_bOle )
                    oComm.Parameters.AddWithValue(sCols[i], oVals[i]).Scale = 7;
					else
                    oComm.Parameters.AddWithValue(sCols[i], oVals[i]);
					
            }
        }
        
        private void BuildParams(ref OdbcCommand oComm, string[] sCols, string[] sVals)
        {
            for (int i = 0; i < sCols.Length; i++)
            {
                if (sCols.Length != 0)
                    oComm.Parameters.AddWithValue(sCols[i], sVals[i]);
            }
        }

        private void BuildParams(ref OdbcCommand oComm, string[] sCols, object[] sVals)
        {
            for (int i = 0; i < sCols.Length; i++)
            {
                if (sCols.Length != 0)
                    oComm.Parameters.AddWithValue(sCols[i], sVals[i]);
            }
        }
        
        private DataSet GetDataSet_Param(string sSQL, string[] sCols, string[] sVals)
        {
            object[] oVals = sVals;
            return GetDataSet_Param(sSQL, sCols, oVals);
        }

        public static string ExpandMacros(bool IsOracle, string sql)
        {
            StringBuilder temp = new StringBuilder(sql);
            temp = temp.Replace("#CURRENT_DATE#", IsOracle ? "SYSDATE" : "GETDATE()");
            temp = temp.Replace("#CURRENTDATE#", IsOracle ? "SYSDATE AS CURRENTDATE " : "GETDATE() AS CURRENTDATE ");
            temp = temp.Replace("#NO_LOCK#", IsOracle ? "" : "(nolock)");
            temp = temp.Replace("#NOLOCK#", IsOracle ? "" : "(nolock)");

            if (sql.Contains("#IDENTITY - "))
            {
                string tableName = sql.Replace("#IDENTITY - ", "");
                if (IsOracle)
                {
                    temp = new StringBuilder("SELECT " + tableName + "SEQ.CURRVAL FROM DUAL");
                }
                else
                {
                    temp = new StringBuilder("SELECT @@IDENTITY");
                }
            }

            if (!IsOracle)
            {
                Regex qry = new Regex(@"((?<=^([^""]|""[^""]*"")*)(?<=^([^']|'[^']*')*))\?");
                int argi = 1;
                while (qry.IsMatch(temp.ToString()))
                {
                    temp = new StringBuilder(qry.Replace(temp.ToString(), '@' + argi.ToString(), 1));
                    argi++;
                }
            }
            return temp.ToString();
        }

        private DataSet GetDataSet_Param(string sSQL, string[] sCols, object[] sVals)
        {
            m_RowsAffected = 0;
            try
            {
                DataSet ds = new DataSet();

                if (m_bSQL)
                {
                    sSQL = ExpandMacros(IsOracle, sSQL);

                    // parameters are "@1, @2, etc"
                    SqlCommand oComm = new SqlCommand();
                    oComm.CommandText = sSQL;
                    oComm.CommandTimeout = TimeOut;
                    oComm.Connection = SqlConn;
                    oComm.Transaction = m_sqlTran;

                    // replace parameters in query with proper values
                    BuildParams(ref oComm, sCols, sVals);

                    SqlDataAdapter da = new SqlDataAdapter(oComm);
                    da.Fill(ds);

                    if (m_sqlTran == null)
                        oComm.Connection.Close();
                    oComm.Dispose();
                }
                else if (m_bOle)
                {
                    // parameters are "?" in query

                    OleDbCommand oComm = new OleDbCommand();
                    oComm.CommandText = sSQL;
                    oComm.CommandTimeout = TimeOut;
                    oComm.Connection = OleConnection;
                    oComm.Transaction = m_oleTran;

                    // replace parameters in query with proper values
                    for (int i = 0; i < sCols.Length; i++)
                    {
                        if (sCols.Length != 0)
                            oComm.Parameters.AddWithValue(sCols[i], sVals[i]);
                    }

                    OleDbDataAdapter da = new OleDbDataAdapter(oComm);

                    da.Fill(ds); // didn't specify a table name to match sql server

                    if (m_oleTran == null)
                        oComm.Connection.Close();
                    oComm.Dispose();
                }
                else
                {
                    OdbcCommand oComm = new OdbcCommand();
                    oComm.CommandText = sSQL;
                    oComm.Connection = Connection;
                    oComm.CommandTimeout = TimeOut;

                    // replace parameters in query with proper values
                    for (int i = 0; i < sCols.Length; i++)
                    {
                        if (sCols.Length != 0)
                            oComm.Parameters.AddWithValue("@" + sCols[i], sVals[i]);
                    }
                }

                return ds;
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
            }
            return null;
        }

        ///<summary>
        /// Gets a single return value of a query from using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The query columns
        ///</param>
        ///<param name="sVals">
        /// The values to replace in the query
        ///</param>
        ///<returns>
        /// The results of the query
        ///</returns>
        ///</summary>
        public string Get_Single_Value_Param(string sSQL, string[] sCols, string[] sVals)
        {
            object[] oVals = sVals;
            return Get_Single_Value_Param(sSQL, sCols, oVals);
        }
        ///<summary>
        /// Gets a single return value of a query from using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The query columns
        ///</param>
        ///<param name="sVals">
        /// The values to replace in the query
        ///</param>
        ///<returns>
        /// The results of the query
        ///</returns>
        ///</summary>
        public string Get_Single_Value_Param(string sSQL, string[] sCols, object[] sVals)
        {
            string val = "";
            m_LastError = "";
            try
            {
                DataSet ds = GetDataSet_Param(sSQL, sCols, sVals);

                DataRow dr = ds.Tables[0].Rows[0];

                if (dr[0].GetType() == typeof(byte[]))
                    val = DorteRen.Utility.Bytes.ConvertBytesToString((byte[])dr[0]);
                else
                    val = dr[0].ToString();
                dr = null;
                ds = null;
                m_LastError = "";
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
            }
            return val;
        }
        ///<summary>
        /// Gets a single return table of a query from using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The query columns
        ///</param>
        ///<param name="sVals">
        /// The values to replace in the query
        ///</param>
        ///<returns>
        /// The results of the query
        ///</returns>
        ///</summary>
        public DataTable Get_TableValues_Param(string sSQL, string sCols, string sVals)
        {
            return Get_TableValues_Param(sSQL, new string[] { sCols }, new string[] { sVals });
        }
                
        public DataTable Get_TableValues_Param(string sSQL, string[] sCols, string[] sVals)
        {
            object[] oVals = sVals;
            return Get_TableValues_Param(sSQL, sCols, oVals);
        }
        ///<summary>
        /// Gets a single return table of a query from using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The query columns
        ///</param>
        ///<param name="sVals">
        /// The values to replace in the query
        ///</param>
        ///<returns>
        /// The results of the query
        ///</returns>
        ///</summary>
        ///
        public DataTable Get_TableValues_Param(string sSQL, string[] sCols, object[] sVals)
        {
            DataTable dt = null;
            m_LastError = "";
            try
            {
                DataSet ds = GetDataSet_Param(sSQL, sCols, sVals);
                dt = ds.Tables[0];
                m_LastError = "";
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message;
            }
            return dt;
        }
        ///<summary>
        /// Insert values in a table in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The columns being inserted in the table
        ///</param>
        ///<param name="sVals">
        /// The values being inserted in the table
        ///</param>
        ///<returns>
        /// True if insert works, false if insert failed
        ///</returns>
        ///</summary>
        public bool Insert_Value_Param(string sSQL, string sCols, string sVals)
        {
            return Insert_Value_Param(sSQL, new string[] { sCols }, new string[] { sVals });
        }
        ///<summary>
        /// Insert values in a table in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The columns being inserted in the table
        ///</param>
        ///<param name="sVals">
        /// The values being inserted in the table
        ///</param>
        ///<returns>
        /// True if insert works, false if insert failed
        ///</returns>
        ///</summary>
        public bool Insert_Value_Param(string sSQL, string[] sCols, string[] sVals)
        {
            return Execute_Param(sSQL, sCols, sVals);
        }
		
		public string BuildComputerListEx(int[] computerIdns, string tableName, string idnColumnName)
        {
			string columnName = "Idn";
            var checkForTable = "CREATE TABLE " + tableName + "(" + columnName + " int);";
            if(Execute_Statement(checkForTable))
            {
				var bulkInsert = BulkInsertToDb.Load(computerIdns, m_sqlConn, tableName, columnName, 10000);
				bulkInsert.Flush();
				return " AND " + idnColumnName + " IN " + " (SELECT " + columnName + " FROM " + tableName + ")";

            }
            return null;
        }
		
		public bool DropTempTable( string tableName)
        {
            string sql = "DROP TABLE " + tableName ;
            return Execute_Statement(sql);
        }

        ///<summary>
        /// Executes a query in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The columns being referenced in the query
        ///</param>
        ///<param name="sVals">
        /// The values used for the query parameters
        ///</param>
        ///<returns>
        /// True if query worked, false if query failed
        ///</returns>
        ///</summary>
        public bool Execute_Param(string sSQL, string sCols, string sVals)
        {
            return Execute_Param(sSQL, new string[] { sCols }, new string[] { sVals });
        }
                
        ///<summary>
        /// Executes a query in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCol">
        /// The queried column
        ///</param>
        ///<param name="oVal">
        /// The value being queried
        ///</param>
        ///<returns>
        /// True if query worked, false if query failed
        ///</returns>
        ///</summary>
        public virtual bool Execute_Param(string sSQL, string sCol, object oVal)
        {
            return Execute_Param(sSQL, new string[] { sCol }, new object[] { oVal});
        }
        ///<summary>
        /// Executes a query in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The columns being referenced in the query
        ///</param>
        ///<param name="sVals">
        /// The values used for the query parameters
        ///</param>
        ///<returns>
        /// True if query worked, false if query failed
        ///</returns>
        ///</summary>
        public virtual bool Execute_Param(string sSQL, string[] sCols, string[] sVals)
        {
            object[] oVals = sVals;
            return Execute_Param(sSQL, sCols, oVals);
        }

        public virtual bool Execute_Named_Param(string sql, List<KeyValuePair<string, object>> columnsAndValues)
        {
            try
            {
                if (m_bSQL)
                {
                    SqlCommand sqlCom = new SqlCommand();
                    sqlCom.Connection = SqlConn;
                    sqlCom.Transaction = m_sqlTran;
                    sqlCom.CommandText = sql;
                    sqlCom.CommandTimeout = TimeOut;

                    BuildNamedParams(ref sqlCom, columnsAndValues);

                    if (sqlCom.Connection.State == ConnectionState.Closed)
                        sqlCom.Connection.Open();

                    m_RowsAffected = sqlCom.ExecuteNonQuery();

                    if (m_sqlTran == null)
                        sqlCom.Connection.Close();

                    sqlCom.Dispose();
                    return true;
                }

                OleDbCommand oCom = new OleDbCommand();
                oCom.Connection = OleConnection;
                oCom.Transaction = m_oleTran;
                oCom.CommandText = sql;
                oCom.CommandTimeout = TimeOut;

                // replace parameters in query with proper values
                BuildNamedParams(ref oCom, columnsAndValues);

                if (oCom.Connection.State == ConnectionState.Closed)
                    oCom.Connection.Open();

                m_RowsAffected = oCom.ExecuteNonQuery();

                if (m_oleTran == null)
                    oCom.Connection.Close();

                oCom.Dispose();
                return true;
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message + " " + excp.StackTrace;
                logFile.Write(System.Diagnostics.EventLogEntryType.Error, m_LastError);
            }
            return false;
        }
        
        ///<summary>
        /// Executes a query in the database using ODBC Parameters
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<param name="sCols">
        /// The columns being referenced in the query
        ///</param>
        ///<param name="sVals">
        /// The values used for the query parameters
        ///</param>
        ///<returns>
        /// True if query worked, false if query failed
        ///</returns>
        ///</summary>
        public virtual bool Execute_Param(string sSQL, string[] sCols, object[] oVals)
        {
            m_RowsAffected = 0;
            bool bFlag = false;
            m_LastError = "";
            try
            {
                if (m_bSQL)
                {
                    sSQL = ExpandMacros(IsOracle, sSQL);

                    SqlCommand sqlCom = new SqlCommand();
                    sqlCom.Connection = SqlConn;
                    sqlCom.Transaction = m_sqlTran;
                    sqlCom.CommandText = sSQL;
                    sqlCom.CommandTimeout = TimeOut;

                    // replace parameters in query with proper values
                    BuildParams(ref sqlCom, sCols, oVals);

                    if (sqlCom.Connection.State == ConnectionState.Closed)
                        sqlCom.Connection.Open();
                    m_RowsAffected = sqlCom.ExecuteNonQuery();

                    if (m_sqlTran == null)
                        sqlCom.Connection.Close();
                    sqlCom.Dispose();
                }
                else if (m_bOle)
                {
                    OleDbCommand oCom = new OleDbCommand();
                    oCom.Connection = OleConnection;
                    oCom.Transaction = m_oleTran;
                    oCom.CommandText = sSQL;
                    oCom.CommandTimeout = TimeOut;

                    // replace parameters in query with proper values
                    BuildParams(ref oCom, sCols, oVals);	

                    if (oCom.Connection.State == ConnectionState.Closed)
                        oCom.Connection.Open();
                    m_RowsAffected = oCom.ExecuteNonQuery();

                    if (m_oleTran == null)
                        oCom.Connection.Close();
                    oCom.Dispose();
                }
                else
                {
                    OdbcCommand com = new OdbcCommand();
                    com.Connection = Connection;
                    com.Transaction = m_oTran;
                    com.CommandText = sSQL;
                    com.CommandTimeout = TimeOut;

                    // replace parameters in query with proper values
                    BuildParams(ref com, sCols, oVals);

                    if (com.Connection.State == ConnectionState.Closed)
                        com.Connection.Open();
                    m_RowsAffected = com.ExecuteNonQuery();
                }
                bFlag = true;
                m_LastError = "";
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message + " " + excp.StackTrace;
                logFile.Write(System.Diagnostics.EventLogEntryType.Error, m_LastError);
            }
            return bFlag;
        }
        ///<summary>
        /// Executes a query in the database
        ///<param name="sSQL">
        /// The SQL Query
        ///</param>
        ///<returns>
        /// True if query worked, false if query failed
        ///</returns>
        ///</summary>
        public virtual bool Execute_Statement(string sSQL)
        {
            m_RowsAffected = 0;
            bool bFlag = false;
            m_LastError = "";
            try
            {
                // sql stuff in here (with transactions since they are open anyways)
                if (m_bSQL)
                {
                    SqlCommand sqlCom = new SqlCommand();
                    sqlCom.Connection = SqlConn;
                    sqlCom.Transaction = m_sqlTran;
                    sqlCom.CommandText = sSQL;
                    sqlCom.CommandTimeout = TimeOut;
                    if (sqlCom.Connection.State == ConnectionState.Closed)
                        sqlCom.Connection.Open();
                    m_RowsAffected = sqlCom.ExecuteNonQuery();

                    // transactions must be closed manually
                    if (m_sqlTran == null)
                        sqlCom.Connection.Close();
                    sqlCom.Dispose();
                }
                else if (m_bOle)
                {
                    OleDbCommand oCom = new OleDbCommand();
                    oCom.Connection = OleConnection;
                    oCom.Transaction = m_oleTran;
                    oCom.CommandText = sSQL;
                    oCom.CommandTimeout = TimeOut;
                    if (oCom.Connection.State == ConnectionState.Closed)
                        oCom.Connection.Open();
                    m_RowsAffected = oCom.ExecuteNonQuery();
                    if (m_oleTran == null)
                        oCom.Connection.Close();
                }
                else
                {
                    OdbcCommand com = new OdbcCommand();
                    com.Connection = Connection;
                    com.Transaction = m_oTran;
                    com.CommandText = sSQL;
                    com.CommandTimeout = TimeOut;
                    if (com.Connection.State == ConnectionState.Closed)
                        com.Connection.Open();
                    m_RowsAffected = com.ExecuteNonQuery();
                }
                bFlag = true;
            }
            catch (Exception excp)
            {
                m_LastError = excp.Message + " " + excp.StackTrace;
            }
            return bFlag;
        }
        ///<summary>
        /// rolls back an open transaction
        ///<returns>
        /// True if transaction rolled back fine, false if error encountered
        ///</returns>
        ///</summary>
        public bool RollBackTransaction()
        {
            try
            {
                if (m_bSQL)
                {
                    if (m_sqlTran != null)
                    {
                        try
                        {
                            m_sqlTran.Rollback();
                        }
                        catch
                        {
                        }
                    }
                    m_sqlTran = null;
                    if (SqlConn.State == ConnectionState.Open)
                        SqlConn.Close();
                    
                }
                else if (m_bOle)
                {
                    if (m_oleTran != null)
                        m_oleTran.Rollback();
                    m_oleTran = null;
                    if (OleConnection.State == ConnectionState.Open)
                        OleConnection.Close();
                }
                else
                {
                    if (m_oTran != null)
                        m_oTran.Rollback();
                    m_oTran = null;
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
                }
            }
            catch (Exception excp)
            {
                m_LastError = "Error encountered during transaction rollback " + excp.Message;
                return false;
            }
            return true;
        }
		
		public bool BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.Serializable);
        }
        

        ///<summary>
        /// Starts a database transaction
        ///<returns>
        /// True if transaction started fine, false if transaction encountered an error
        ///</returns>
        ///</summary>
        ///
        public bool BeginTransaction(IsolationLevel level)
        {
            if (m_bSQL)
            {
                if (m_sqlConn.State == ConnectionState.Closed)
                    m_sqlConn.Open();
                if (level == IsolationLevel.Unspecified)
                    m_sqlTran = m_sqlConn.BeginTransaction();
                else
                    m_sqlTran = m_sqlConn.BeginTransaction(level);

            }
            else if (m_bOle)
            {
                if (m_oleConn.State == ConnectionState.Closed)
                    m_oleConn.Open();
                if (level == IsolationLevel.Unspecified)
                    m_oleTran = m_oleConn.BeginTransaction();
                else
                    m_oleTran = m_oleConn.BeginTransaction(level);
            }
            else
            {
                if (m_oConn.State == ConnectionState.Closed)
                    m_oConn.Open();

                m_oTran = m_oConn.BeginTransaction(level);
            }
            return true;
        }

        ///<summary>
        /// Commits a transaction
        ///<returns>
        /// True if transaction ends without error, false if transaction didn't commit
        ///</returns>
        ///</summary>
        public bool CommitTransaction()
        {
            try
            {
                if (m_bSQL)
                {
                    if (m_sqlTran != null)
                    {
                        try
                        {
                            m_sqlTran.Commit();
                        }
                        catch
                        {
                            throw;
                        }
                        m_sqlTran = null;
                    }
                    if (SqlConn.State == ConnectionState.Open)
                        SqlConn.Close();
                }
                else if (m_bOle)
                {
                    if (m_oleTran != null)
                    {
                        m_oleTran.Commit();
                        m_oleTran = null;
                    }
                    if (OleConnection.State == ConnectionState.Open)
                        OleConnection.Close();
                }
                else
                {
                    m_oTran.Commit();
                    m_oTran = null;
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
                }
            }
            catch (Exception excp)
            {
                m_LastError = "Error committing transaction " + excp.Message;
                RollBackTransaction();
                return false;
            }
            return true;
        }
        ///<summary>
        /// Converts a object type of int or decimal to an int
        ///<param name="oData">
        /// Object to attempt to convert
        ///</param>
        ///<returns>
        /// The (int) representation of the value passed into the function
        ///</returns>
        ///</summary>
        public static int GetInt(object oData)
        {
            if (Convert.IsDBNull(oData))
                throw (new System.ArgumentException("This is a null value, cannot convert", "oData"));
            if (oData.GetType() == System.Type.GetType("System.Decimal"))
                return Convert.ToInt32((decimal)oData);
            else
                if (oData.GetType() == System.Type.GetType("System.Int32"))
                    return (int)oData;
                else
                    return Convert.ToInt32(oData);
        }

        ///<summary>
        /// New version of AddLog using new sql query version compatible with Oracle.
        ///<param name="sProduct">
        /// The name of the product that submit this addlog record (Patch Management, Software License Manager, etc.)
        ///</param>
        ///<param name="sModule">
        /// The task name within the product (User Export, 3rd party patch release, etc.)
        ///</param>
        ///<param name="iNum">
        /// The number of objects (computers, files, etc.) affected by this event
        ///</param>
        ///<param name="sMsg">
        /// The human readable message associated with this event
        ///</param>
        ///<returns></returns>
        ///</summary>
        public void AddLog(string sProduct, string sModule, int iNum, string sMsg)
        {
            string sSQL = "INSERT INTO MP_AddOn_Log(Product, Module, EntryDate, LogCount, Message) VALUES('" + FixText(sProduct ?? "") + "','" + FixText(sModule ?? "") + "','" + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString() + "'," + iNum.ToString() + ",'" + FixText(sMsg ?? "") + "')";
            Execute_Statement(sSQL);
        }

        ///<summary>
        /// Update Value which inserts a blob (image data) into the specified BLOB column 
        /// of a table in the database
        ///<param name="aTable">
        /// The database table to use
        ///</param>
        ///<param name="aCol">
        /// The database column to use in the blob update
        ///</param>
        ///<param name="aVal">
        /// The image data being inserted in the table
        ///</param>
        ///<param name="sWhere">
        /// The where clause of the query
        ///</param>
        ///<returns>
        /// None
        ///</returns>
        ///</summary>
        public void Update_Value(string aTable, string aCol, byte[] aVal, string sWhere)
        {
            m_RowsAffected = 0;
            string sSQL;

            if (m_bSQL)
            {
                sSQL = "UPDATE " + aTable + " SET " + aCol + "=@1 WHERE " + sWhere;

                // create and swwap the new SqlParameter
                SqlCommand oComm = new SqlCommand(sSQL, SqlConn);
                oComm.Transaction = m_sqlTran;
                SqlParameter param = new SqlParameter("@1", System.Data.OleDb.OleDbType.Binary);
                param.Value = aVal;
                oComm.Parameters.Add(param);
                if (oComm.Connection.State == ConnectionState.Closed)
                    oComm.Connection.Open();
                m_RowsAffected = oComm.ExecuteNonQuery();
                if (m_sqlTran == null)
                    oComm.Connection.Close();
                oComm = null;
                param = null;
            }
            else if (m_bOle)
            {
                sSQL = "UPDATE " + aTable + " SET " + aCol + "=? WHERE " + sWhere;

                // create and swwap the new OleDbParameter
                OleDbCommand oComm = new OleDbCommand(sSQL, OleConnection);
                oComm.Transaction = m_oleTran;
                OleDbParameter param = new OleDbParameter("@data", System.Data.OleDb.OleDbType.Binary);
                param.Value = aVal;
                oComm.Parameters.Add(param);
                if (oComm.Connection.State == ConnectionState.Closed)
                    oComm.Connection.Open();
                m_RowsAffected = oComm.ExecuteNonQuery();
                if (m_oleTran == null)
                    oComm.Connection.Close();
                oComm = null;
                param = null;
            }
            else
            {
                sSQL = "UPDATE " + aTable + " SET " + aCol + "=? WHERE " + sWhere;

                // create and swwap the new OdbcParameter
                OdbcCommand oComm = new OdbcCommand(sSQL, Connection);
                OdbcParameter param = new OdbcParameter("@data", System.Data.OleDb.OleDbType.Binary);
                param.Value = aVal;
                oComm.Parameters.Add(param);
                if (oComm.Connection.State == ConnectionState.Closed)
                    oComm.Connection.Open();
                m_RowsAffected = oComm.ExecuteNonQuery();
                oComm = null;
                param = null;
            }

        }
        ///<summary>
        /// Get a ADO record set of the list of current Packages from
        /// the Patch and Remediation database.
        ///<returns>
        /// An ADO Record set containing a list of distribution packages
        ///</returns>
        ///</summary>
        public DataTable GetAllDistributionPackages()
        {
            string sSQL = "";

            sSQL = "SELECT * FROM PACKAGE ORDER BY Name";

            // be careful...this is the record set...do not create a new DataBase object within function
            DataTable ds = Get_TableValues(sSQL);

            return ds;
        }
        ///<summary>
        /// Get a ADO record set of the list of current Tasks from
        /// the Patch and Remediation database.
        ///<returns>
        /// An ADO Record set containing a list of Tasks
        ///</returns>
        ///</summary>

        public DataTable GetAllTasks()
        {
            string sSQL = "";

            sSQL = "SELECT DISTINCT(LD_TASK.TASK_NAME) as Name, LD_TASK.LD_TASK_IDN as ID, LD_TASK.PACKAGE_IDN as PackageID FROM LD_TASK ORDER BY Name";

            // be careful...this is the record set...do not create a new DataBase object within function
            DataTable ds = Get_TableValues(sSQL);

            return ds;
        }

        ///<summary>
        /// Gets a list of all LDAP Queries in the database
        ///<returns>
        /// An array of LDAP query names
        ///</returns>
        ///</summary>
        public string[] GetAllLDAPQueries()
        {
            string sSQL = "";

            sSQL = "SELECT DISTINCT(APM_POLICY_QUERY.QUERY_NAME) as Name FROM APM_POLICY_QUERY ORDER BY Name";

            // be careful...this is the record set...do not create a new DataBase object within function
            DataTable ds = Get_TableValues(sSQL);

            if (ds == null)
                return null;
            if (ds.Rows.Count == 0)
                return null;

            string[] sNames = new string[ds.Rows.Count];
            for (int iCount = 0; iCount < ds.Rows.Count; iCount++)
            {
                string sName = ds.Rows[iCount]["Name"].ToString();
                sNames[iCount] = sName;
            }

            return sNames;
        }


        /// <summary>
        /// Method to bulk insert the contents of a data table into the database.
        /// </summary>
        /// <param name="dt">The Datatable whose data needs to be bulk inserted into the database</param>
        /// <param name="table">The name of the table</param>
        public void BulkInsertIntoTable(DataTable dt, String table)
        {
            try
            {
                if (m_sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    m_sqlConn.Open();
                }
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(m_sqlConn))
                {
                    bulkCopy.DestinationTableName = table;
                    bulkCopy.WriteToServer(dt);
                }
            }
            finally
            {
                if (m_sqlConn.State == System.Data.ConnectionState.Open)
                {
                    m_sqlConn.Close();
                }
            }
        }


        /// <summary>
        /// Method to bulk insert the contents of a data table into the database.
        /// </summary>
        /// <param name="dt">The Datatable whose data needs to be bulk inserted into the database</param>
        /// <param name="table">The name of the table</param>
        /// <param name="mappings">A dictionary of name to column mappings, key=dataset column, value=destination column)</param>
        /// <returns>True if successful false if unsuccessful</returns>
        public bool BulkInsertIntoTable(DataTable dt, String table, IDictionary<string, string> mappings)
        {
            try
            {
                if (m_sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    m_sqlConn.Open();
                }
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(m_sqlConn))
                {
                    bulkCopy.DestinationTableName = table;

                    // Add the name and column mappings so we can map correctly to the DorteRen.Inventory tables.
                    foreach (string columnFrom in mappings.Keys)
                    {
                        bulkCopy.ColumnMappings.Add(columnFrom, mappings[columnFrom]);
                    }

                    bulkCopy.WriteToServer(dt);
                }
            }
            catch (Exception exc)
            {
                logFile?.Write(EventLogEntryType.Error, $"Error trying to bulk insert into {table}. Exception: {exc.InnerException}\nMEssage: {exc.Message}");
                return false;
            }
            finally
            {
                if (m_sqlConn.State == System.Data.ConnectionState.Open)
                {
                    m_sqlConn.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Method to bulk insert the contents of a data table into the database.
        /// </summary>
        /// <param name="dt">The Datatable whose data needs to be bulk inserted into the database</param>
        /// <param name="sql">The insert statment for the oleDb command.</param>
        /// <param name="mappings">A dictionary of parameter name to column type mappings, key=column name, value=System.Type)</param>
        /// <returns>True if successful false if unsuccessful</returns>
        public bool BulkInsertIntoTableOleDb(DataTable dt, string sql, IDictionary<string, Type> mappings)
        {
            try
            {
                using (var oleDbCommand = new OleDbCommand(sql, m_oleConn))
                {
                    foreach (var name in mappings.Keys)
                    {
                        var columnName = name.ToString();
                        var columnType = mappings[name];

                        if (columnType == typeof(int))
                        {
                            oleDbCommand.Parameters.Add(new OleDbParameter("?", OleDbType.Integer, 0, columnName));
                        }
                        else if(columnType == typeof(DateTime))
                        {
                            oleDbCommand.Parameters.Add(new OleDbParameter("?", OleDbType.Date, 0, columnName));
                        }
                        else if (columnType == typeof(string))
                        {
                            oleDbCommand.Parameters.Add(new OleDbParameter("?", OleDbType.VarChar, 255, columnName));
                        }
                    }

                    using (OleDbDataAdapter adapter = new OleDbDataAdapter())
                    {
                        adapter.InsertCommand = oleDbCommand;
                        adapter.Update(dt);
                    }
                }
            }
            catch (Exception exc)
            {
                logFile?.Write(EventLogEntryType.Error, $"Error trying to bulk insert. Exception: {exc.InnerException}\nMEssage: {exc.Message}");
                return false;
            }
            finally
            {
                if (m_oleConn.State == System.Data.ConnectionState.Open)
                {
                    m_oleConn.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Method to bulk insert data in a data table to database and update any existing rows.
        /// </summary>
        /// <param name="dt">The data table with the values to be bulk inserted</param>
        /// <param name="table">The name of the table in the database we are modifying</param>
        /// <param name="mappings">A dictionary key=NameInDataTable value=ColumnName</param>
        /// <param name="uniqueColumns">A list of columns that determines if a inserted row is unique or exists</param>
        /// <returns>True if bulk insert is successful, false if not</returns>
        /// 
        public bool BulkInsertOrUpdateIntoTable(DataTable dt, string table, IDictionary<string, string> mappings, IEnumerable<string> uniqueColumns)
        {
            const string tempTableName = "TempUpdateTable";

            DropTempTable(tempTableName);

            bool successful = CreateTemporaryTable(dt, tempTableName, mappings);

            if (!successful)
            {
                return false;
            }

            successful = BulkInsertIntoTable(dt, tempTableName, mappings);

            if (!successful)
            {
                return false;
            }

            successful = InsertOrUpdate(tempTableName, table, mappings.Values, uniqueColumns);

            if (!successful)
            {
                return false;
            }

            DropTempTable(tempTableName);

            return true;
        }

        /// <summary>
        /// Method to bulk insert data in a data table to database and update any existing rows.
        /// </summary>
        /// <param name="dt">The data table with the values to be bulk inserted</param>
        /// <param name="table">The name of the table in the database we are modifying</param>
        /// <param name="sql">The insert statment for the oleDb command.</param>
        /// <param name="columnTypeMappings">A dictionary key=ColumnName, value=ColumnDataType</param>
        /// <param name="mappings">A dictionary key=NameInDataTable value=ColumnName</param>
        /// <param name="uniqueColumns">A list of columns that determines if a inserted row is unique or exists</param>
        /// <returns>True if bulk insert is successful, false if not</returns>
        /// 
        public bool BulkInsertOrUpdateIntoTableOleDb(DataTable dt, string table, string sql, IDictionary<string, Type> columnTypeMappings, IDictionary<string, string> mappings, IEnumerable<string> uniqueColumns)
        {
            const string tempTableName = "TempUpdateTable";

            DropTempTable(tempTableName);

            bool successful = CreateTemporaryTable(dt, tempTableName, mappings);

            if (!successful)
            {
                return false;
            }

            successful = BulkInsertIntoTableOleDb(dt, sql, columnTypeMappings);

            if (!successful)
            {
                return false;
            }

            successful = InsertOrUpdate(tempTableName, table, mappings.Values, uniqueColumns);

            if (!successful)
            {
                return false;
            }

            DropTempTable(tempTableName);

            return true;
        }

        private bool InsertOrUpdate(string sourceTable, string destinationTable, IEnumerable<string> columns, IEnumerable<string> uniqueColumns)
        {
            try
            {
                var columnEquals = columns.Select(x => destinationTable + "." + x + " = " + sourceTable + "." + x);
                var columnsList = string.Join(",", columnEquals);

                var uniqueColumnEquals = uniqueColumns.Select(x => destinationTable + "." + x + " = " + sourceTable + "." + x);
                var whereList = string.Join(" AND ", uniqueColumnEquals);

                var insertSql = "INSERT INTO " + destinationTable + " (" + string.Join(",", columns) + ") SELECT " + string.Join(",", columns) + " FROM " + sourceTable + " WHERE NOT EXISTS (SELECT 1 FROM " + destinationTable + " WHERE " + whereList + ");";
                var updateSql = "UPDATE " + destinationTable + " SET " + columnsList + " FROM " + destinationTable + " INNER JOIN " + sourceTable + " ON (" + whereList + ");";
                var sql = insertSql + "\n" + updateSql;
                var successful = Execute_Statement(sql);

                return successful;
            }
            catch (Exception exc)
            {
                logFile?.Write(EventLogEntryType.Error, $"Error trying to update {destinationTable}. Exception: {exc.InnerException}\nMEssage: {exc.Message}");
                return false;
            }
        }

        private bool CreateTemporaryTable(DataTable dt, string tempTableName, IEnumerable<string> columns)
        {
            try
            {
                IList<string> columnList = new List<string>();

                foreach (var column in columns)
                {
                    if (dt.Columns[column] != null)
                    {
                        var columnName = column;
                        columnList.Add(columnName + " " + SqlHelper.GetDbType(dt.Columns[column].DataType));
                    }
                }

                var columnsList = string.Join(",", columnList);

                var sql = "CREATE TABLE " + tempTableName + " (" + columnsList + ");";

                var successful = Execute_Statement(sql);
                return successful;
            }
            catch (Exception exc)
            {
                logFile?.Write(EventLogEntryType.Error, $"Error trying to create temp table {tempTableName}. Exception: {exc.InnerException}\nMEssage: {exc.Message}");
                return false;
            }
        }

        private bool CreateTemporaryTable(DataTable dt, string tempTableName, IDictionary<string, string> mappings)
        {
            DataTable schema = new DataTable();
            foreach (var mapping in mappings)
            {
                if (dt.Columns[mapping.Key] != null)
                    schema.Columns.Add(mapping.Value, dt.Columns[mapping.Key].DataType);
            }
            return CreateTemporaryTable(schema, tempTableName, mappings.Values);
        }

        public static string FixSQLObjectName(string sName)
        {
            return CachedMetaData.FixSQLName(sName);
        }


    }

}
