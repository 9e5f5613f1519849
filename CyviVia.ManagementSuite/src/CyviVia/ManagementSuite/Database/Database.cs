/*
 * The suite's database object: runs SQL with positional "?" parameters against the core database
 * named by the "LDMS" connection string of the program's .config file, through System.Data.OleDb
 * (on Linux the replacement in stubs/OleDb, compiled into this assembly).
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;

namespace CyviVia.ManagementSuite.Database
{
    public class Database : CyviVia.DataServices.IDatabase, IOldDatabase
    {
        private Interop.IDALLib.IDalClass _idal;

        public Database(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>The "LDMS" connection string of the program's configuration file.</summary>
        public static string ConfiguredConnectionString
        {
            get
            {
                ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["LDMS"];
                if (cs == null)
                    throw new ConfigurationErrorsException("No connection string named LDMS in the configuration file.");
                return cs.ConnectionString;
            }
        }

        public string ConnectionString { get; private set; }

        public string CoreName { get; set; }

        /// <summary>The data-access layer that turns saved queries into SQL.</summary>
        public Interop.IDALLib.IDalClass IDal
        {
            get
            {
                if (_idal == null)
                    _idal = new Interop.IDALLib.IDalClass(this);
                return _idal;
            }
        }

        protected OleDbConnection Open()
        {
            OleDbConnection conn = new OleDbConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        protected static OleDbCommand Command(OleDbConnection conn, string sql, object[] parameters)
        {
            // The suite's SQL names the server's clock with the #CURRENT_DATE# macro.
            OleDbCommand cmd = new OleDbCommand(sql.Replace("#CURRENT_DATE#", "GETDATE()"), conn);
            if (parameters != null)
                for (int i = 0; i < parameters.Length; i++)
                    cmd.Parameters.AddWithValue("@" + (i + 1), parameters[i] is Enum ? Convert.ToInt32(parameters[i]) : parameters[i] ?? DBNull.Value);
            return cmd;
        }

        public DataTable ExecuteDataTableP(string sql, params object[] parameters)
        {
            using (OleDbConnection conn = Open())
            using (OleDbCommand cmd = Command(conn, sql, parameters))
            {
                DataTable table = new DataTable();
                new OleDbDataAdapter(cmd).Fill(table);
                return table;
            }
        }

        public DataTable ExecuteDataTable(string sql, params object[] parameters)
        {
            return ExecuteDataTableP(sql, parameters);
        }

        public DataRow ExecuteRow(string sql, params object[] parameters)
        {
            return ExecuteRowP(sql, parameters);
        }

        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            return ExecuteNonQueryP(sql, parameters);
        }

        /// <summary>First row of the result, or null when there is none.</summary>
        public DataRow ExecuteRowP(string sql, params object[] parameters)
        {
            DataTable table = ExecuteDataTableP(sql, parameters);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        public int ExecuteNonQueryP(string sql, params object[] parameters)
        {
            if (_tx != null)
            {
                using (OleDbCommand cmd = Command(_txConn, sql, parameters))
                {
                    cmd.Transaction = _tx;
                    return cmd.ExecuteNonQuery();
                }
            }
            using (OleDbConnection conn = Open())
            using (OleDbCommand cmd = Command(conn, sql, parameters))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Inserts one row and returns the identity value it was given.</summary>
        public int ExecuteInsert(string table, string[] columns, object[] values)
        {
            string sql = "insert into " + table + " (" + string.Join(", ", columns) + ") values (" +
                string.Join(", ", Array.ConvertAll(columns, c => "?")) + ")";
            using (OleDbConnection conn = Open())
            {
                using (OleDbCommand cmd = Command(conn, sql, values))
                    cmd.ExecuteNonQuery();
                using (OleDbCommand cmd = Command(conn, "select lastval()", null))
                    return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>The database server's current time.</summary>
        public DateTime GetDate()
        {
            using (OleDbConnection conn = Open())
            using (OleDbCommand cmd = Command(conn, "select current_timestamp", null))
                return Convert.ToDateTime(cmd.ExecuteScalar());
        }
    
        private OleDbConnection _txConn;
        private OleDbTransaction _tx;

        /// <summary>Starts a transaction that ExecuteNonQueryP and ExecuteBulkInsert run in until commit or rollback.</summary>
        public void BeginTransaction()
        {
            _txConn = Open();
            _tx = _txConn.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (_tx == null) return;
            _tx.Commit();
            EndTransaction();
        }

        /// <summary>Undoes the open transaction; does nothing when none is open.</summary>
        public void RollbackTransaction()
        {
            if (_tx == null) return;
            _tx.Rollback();
            EndTransaction();
        }

        private void EndTransaction()
        {
            _txConn.Dispose();
            _txConn = null;
            _tx = null;
        }

        /// <summary>Runs the insert statement once per row, with the row's values as its parameters.</summary>
        public void ExecuteBulkInsert(DataTable table, string insertSql)
        {
            foreach (DataRow row in table.Rows)
                ExecuteNonQueryP(insertSql, row.ItemArray);
        }

        /// <summary>First column of the first row as an int; 0 when there is no row or it is null.</summary>
        public int ExecuteScalarP(string sql, params object[] parameters)
        {
            return ExecuteScalarP(sql, 0, parameters);
        }

        /// <summary>First column of the first row as an int, or the default when there is no row or it is null.</summary>
        public int ExecuteScalarP(string sql, int defaultValue, params object[] parameters)
        {
            DataRow row = ExecuteRowP(sql, parameters);
            return row == null || row.IsNull(0) ? defaultValue : Convert.ToInt32(row[0]);
        }

        /// <summary>
        /// Sets one column of the row with the given id in a table whose id column is table + "_Idn";
        /// text for a binary column is stored as UTF-8.
        /// </summary>
        public int ExecuteUpdate(string table, string column, object value, int id)
        {
            if (value is string && ExecuteDataTableP("select " + column + " from " + table + " where 1 = 0").Columns[0].DataType == typeof(byte[]))
                value = System.Text.Encoding.UTF8.GetBytes((string)value);
            return ExecuteNonQueryP("update " + table + " set " + column + " = ? where " + table + "_Idn = ?", value, id);
        }

        /// <summary>True when this program runs on the core server itself.</summary>
        public bool IsCore
        {
            get { return string.Compare(CoreShortName, System.Net.Dns.GetHostName().Split('.')[0], true) == 0; }
        }

        /// <summary>The core name up to its first dot.</summary>
        public string CoreShortName
        {
            get { return (CoreName ?? "").Split('.')[0]; }
        }

        /// <summary>The core's fully qualified name as the resolver gives it.</summary>
        public string CoreFQDN
        {
            get
            {
                try { return System.Net.Dns.GetHostEntry(CoreName).HostName; }
                catch (Exception) { return CoreName; }
            }
        }

        /// <summary>The core's first IPv4 address.</summary>
        public string CoreIpAddress
        {
            get
            {
                try
                {
                    foreach (System.Net.IPAddress a in System.Net.Dns.GetHostAddresses(CoreName))
                        if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            return a.ToString();
                }
                catch (Exception) { }
                return System.Net.IPAddress.Loopback.ToString();
            }
        }
}
}
