/*
 * Stands in for System.Data.OleDb.OleDbTransaction, OleDbException and OleDbSchemaGuid (SQL Server
 * OLE DB provider, not implemented on Mono): a transaction of the ODBC connection to PostgreSQL,
 * the ODBC driver's errors as OleDbException, and the two schema rowsets the product asks for.
 */
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    public sealed class OleDbTransaction : IDisposable
    {
        internal OleDbTransaction(OleDbConnection connection, OdbcTransaction odbc)
        {
            Connection = connection;
            Odbc = odbc;
        }

        public OleDbConnection Connection { get; private set; }

        internal OdbcTransaction Odbc { get; private set; }

        public void Commit()
        {
            try { Odbc.Commit(); }
            catch (OdbcException e) { throw new OleDbException(e); }
        }

        public void Rollback()
        {
            try { Odbc.Rollback(); }
            catch (OdbcException e) { throw new OleDbException(e); }
        }

        public void Dispose()
        {
            Odbc.Dispose();
        }
    }

    public sealed class OleDbException : DbException
    {
        internal OleDbException(OdbcException inner) : base(inner.Message, inner)
        {
        }
    }

    public sealed class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }
}
