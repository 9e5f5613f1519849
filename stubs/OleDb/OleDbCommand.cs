/*
 * Stands in for System.Data.OleDb.OleDbCommand with the SQL Server OLE DB provider (not implemented
 * on Mono): the statement, rewritten from SQL Server's dialect by SqlDialect, runs through an
 * OdbcCommand on the connection's ODBC connection, with the "?" parameters handed on in order.
 */
using System.Data.Odbc;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : IDisposable
    {
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand()
        {
            CommandText = "";
            CommandTimeout = 30;
        }

        public OleDbCommand(string cmdText) : this()
        {
            CommandText = cmdText;
        }

        public OleDbCommand(string cmdText, OleDbConnection connection) : this(cmdText)
        {
            Connection = connection;
        }

        public string CommandText { get; set; }

        /// <summary>Seconds; 0 waits for ever.</summary>
        public int CommandTimeout { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbTransaction Transaction { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            using (OdbcCommand cmd = ToOdbc(false))
            {
                try { return cmd.ExecuteNonQuery(); }
                catch (OdbcException e) { throw new OleDbException(e); }
            }
        }

        public object ExecuteScalar()
        {
            using (OdbcCommand cmd = ToOdbc(false))
            {
                try { return cmd.ExecuteScalar(); }
                catch (OdbcException e) { throw new OleDbException(e); }
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            OdbcCommand cmd = ToOdbc(false);
            try { return new OleDbDataReader(cmd.ExecuteReader(), CommandText); }
            catch (OdbcException e) { throw new OleDbException(e); }
        }

        public void Dispose()
        {
        }

        /// <summary>The ODBC command for this one: the rewritten statement, the connection, the transaction
        /// and the parameters (with their values, or bound to source columns for a data adapter).</summary>
        internal OdbcCommand ToOdbc(bool forAdapter)
        {
            if (Connection == null)
                throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            OdbcCommand cmd = new OdbcCommand(SqlDialect.Rewrite(CommandText), Connection.Odbc);
            if (Transaction != null)
                cmd.Transaction = Transaction.Odbc;
            // ODBC counts seconds in a 32-bit field that the driver turns into milliseconds
            cmd.CommandTimeout = CommandTimeout > 86400 ? 0 : CommandTimeout;
            foreach (OleDbParameter p in parameters)
                cmd.Parameters.Add(p.ToOdbc(forAdapter));
            return cmd;
        }
    }
}
