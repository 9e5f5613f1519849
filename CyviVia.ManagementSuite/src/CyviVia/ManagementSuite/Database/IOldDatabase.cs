/*
 * The database calls that the older add-on libraries make on the core database: SQL with
 * positional "?" parameters, read as a table or as one number.
 */
using System.Data;

namespace CyviVia.ManagementSuite.Database
{
    public interface IOldDatabase
    {
        DataTable ExecuteDataTableP(string sql, params object[] parameters);

        int ExecuteScalarP(string sql, params object[] parameters);
    }
}
