/*
 * Stands in for System.Data.OleDb.OleDbConnection with the SQL Server OLE DB provider (SQLOLEDB,
 * SQLNCLI*, MSOLEDBSQL), which Mono does not implement. The connection goes to the project's
 * PostgreSQL server through System.Data.Odbc and the "PostgreSQL Unicode" driver (unixODBC); the
 * provider connection string is mapped onto the ODBC one. Only the members the product calls.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>
    /// Opens an ODBC connection to PostgreSQL instead of going through a SQL Server provider: Open
    /// first turns the provider connection string into an ODBC one with ToOdbc, then commands,
    /// transactions and schema queries run on the one shared OdbcConnection, and ODBC errors are
    /// rethrown as OleDbException.
    /// </summary>
    public sealed class OleDbConnection : IDisposable
    {
        private const string OdbcDriver = "PostgreSQL Unicode";
        private static readonly string[] SqlServerProviders = { "SQLOLEDB", "SQLNCLI", "MSOLEDBSQL" };

        private readonly OdbcConnection odbc = new OdbcConnection();
        private string connectionString = "";

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                if (!string.IsNullOrEmpty(value) && (!b.ContainsKey("Provider") || string.IsNullOrEmpty(b["Provider"].ToString())))
                    throw new ArgumentException("An OLE DB Provider was not specified in the ConnectionString.  An example would be, 'Provider=SQLOLEDB;'.");
                connectionString = value ?? "";
            }
        }

        public ConnectionState State
        {
            get { return odbc.State; }
        }

        internal OdbcConnection Odbc
        {
            get { return odbc; }
        }

        public void Open()
        {
            odbc.ConnectionString = ToOdbc(connectionString);
            try
            {
                odbc.Open();
            }
            catch (OdbcException e)
            {
                throw new OleDbException(e);
            }
        }

        public void Close()
        {
            odbc.Close();
        }

        public void Dispose()
        {
            odbc.Dispose();
        }

        public OleDbTransaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.ReadCommitted);
        }

        public OleDbTransaction BeginTransaction(IsolationLevel level)
        {
            try
            {
                return new OleDbTransaction(this, odbc.BeginTransaction(level));
            }
            catch (OdbcException e)
            {
                throw new OleDbException(e);
            }
        }

        /// <summary>Tables (restrictions catalog, schema, table, type) or Columns (catalog, schema, table, column)
        /// of the database, with the rowset's column names TABLE_NAME, TABLE_TYPE, COLUMN_NAME, ...</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            string sql;
            // Unlike the provider's schema rowsets, which have more columns, only these four or
            // six columns come back; DATA_TYPE is a PostgreSQL type name rather than an OLE DB
            // type number, and any other schema throws.
            if (schema == OleDbSchemaGuid.Tables)
                sql = "SELECT table_catalog AS \"TABLE_CATALOG\", table_schema AS \"TABLE_SCHEMA\", table_name AS \"TABLE_NAME\", " +
                      "CASE table_type WHEN 'BASE TABLE' THEN 'TABLE' ELSE table_type END AS \"TABLE_TYPE\" FROM information_schema.tables " +
                      "WHERE table_schema NOT IN ('pg_catalog', 'information_schema')";
            else if (schema == OleDbSchemaGuid.Columns)
                sql = "SELECT table_catalog AS \"TABLE_CATALOG\", table_schema AS \"TABLE_SCHEMA\", table_name AS \"TABLE_NAME\", " +
                      "column_name AS \"COLUMN_NAME\", ordinal_position AS \"ORDINAL_POSITION\", data_type AS \"DATA_TYPE\" FROM information_schema.columns " +
                      "WHERE table_schema NOT IN ('pg_catalog', 'information_schema')";
            else
                throw new ArgumentException("The schema rowset " + schema + " is not supported.");

            string[] columns = schema == OleDbSchemaGuid.Tables
                ? new[] { "table_catalog", "table_schema", "table_name", "CASE table_type WHEN 'BASE TABLE' THEN 'TABLE' ELSE table_type END" }
                : new[] { "table_catalog", "table_schema", "table_name", "column_name" };
            OdbcCommand cmd = new OdbcCommand("", odbc);
            StringBuilder where = new StringBuilder(sql);
            for (int i = 0; restrictions != null && i < restrictions.Length && i < columns.Length; i++)
            {
                if (restrictions[i] == null)
                    continue;
                // names are kept lower case in the database (unquoted names fold to lower case)
                where.Append(" AND ").Append(columns[i]).Append(i == 3 && schema == OleDbSchemaGuid.Tables ? " = ?" : " = lower(?)");
                cmd.Parameters.AddWithValue("p" + i, restrictions[i].ToString());
            }
            cmd.CommandText = where + " ORDER BY 3" + (schema == OleDbSchemaGuid.Columns ? ", 5" : "");
            DataTable table = new DataTable();
            try
            {
                new OdbcDataAdapter(cmd).Fill(table);
            }
            catch (OdbcException e)
            {
                throw new OleDbException(e);
            }
            return table;
        }

        /// <summary>The ODBC connection string for a SQL Server provider connection string:
        /// Data Source=host[,port] (or Server/Address), Initial Catalog (or Database), User ID (or UID),
        /// Password (or PWD); Integrated Security / Trusted_Connection give no user and password.</summary>
        internal static string ToOdbc(string oleDbConnectionString)
        {
            // For example, Provider=SQLOLEDB;Data Source=tcp:db,5433;Initial Catalog=Shop;User
            // ID=app;Password=pw gives Driver={PostgreSQL
            // Unicode};Server=db;Port=5433;Database=Shop;Uid=app;Pwd=pw;.
            DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = oleDbConnectionString };
            string provider = Get(b, "Provider");
            bool sqlServer = false;
            foreach (string p in SqlServerProviders)
                sqlServer |= provider.StartsWith(p, StringComparison.OrdinalIgnoreCase);
            if (!sqlServer)
                throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");

            string host = Get(b, "Data Source", "Server", "Address", "Addr");
            if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
                host = host.Substring(4);
            string port = "";
            int comma = host.IndexOf(',');
            if (comma >= 0)
            {
                port = host.Substring(comma + 1).Trim();
                host = host.Substring(0, comma).Trim();
            }
            if (host == "" || host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase))
                host = "localhost";

            StringBuilder odbc = new StringBuilder();
            odbc.Append("Driver={").Append(OdbcDriver).Append("};");
            Add(odbc, "Server", host);
            Add(odbc, "Port", port);
            Add(odbc, "Database", Get(b, "Initial Catalog", "Database"));
            string integrated = Get(b, "Integrated Security", "Trusted_Connection");
            if (integrated == "" || integrated.Equals("false", StringComparison.OrdinalIgnoreCase) || integrated.Equals("no", StringComparison.OrdinalIgnoreCase))
            {
                Add(odbc, "Uid", Get(b, "User ID", "UID", "User"));
                Add(odbc, "Pwd", Get(b, "Password", "PWD"));
            }
            return odbc.ToString();
        }

        private static string Get(DbConnectionStringBuilder b, params string[] keys)
        {
            foreach (string k in keys)
            {
                object v;
                if (b.TryGetValue(k, out v) && v != null)
                    return v.ToString().Trim();
            }
            return "";
        }

        private static void Add(StringBuilder odbc, string key, string value)
        {
            if (value == "")
                return;
            // braces only where the value needs them: the driver takes e.g. Port={55432} for no number
            if (value.IndexOfAny(new[] { ';', '{', '}', '=' }) >= 0 || value.Trim() != value)
                value = "{" + value.Replace("}", "}}") + "}";
            odbc.Append(key).Append('=').Append(value).Append(';');
        }
    }
}
