/*
 * Database connection kinds and field data kinds, numbered from zero in declaration order.
 */
namespace DorteRen.Database.Common
{
    public enum DATABASETYPE
    {
        ODBC = 0,
        OLEDB = 1,
        SQL = 2,
        OTHER = 3,
    }

    public enum DATAFIELDTYPE
    {
        INT = 0,
        STRING = 1,
        DATETIME = 2,
        IMAGE = 3,
    }
}
