/*
 * The console's shared database object.
 */
namespace CyviVia.ManagementSuite.Database
{
    public static class DBCache
    {
        public static Database db
        {
            get { return CyviViaDatabase.Get(); }
        }

        /// <summary>The same database, through its data-services interface (key-value store).</summary>
        public static CyviVia.DataServices.IDatabase idb
        {
            get { return db; }
        }

        /// <summary>The database object, for callers that want it afresh.</summary>
        public static Database GetFresh()
        {
            return db;
        }

        /// <summary>ConsoleUser_Idn of the console user; 1 (public) until a user is set.</summary>
        public static int CurrentUserIdn = Data.DBConsoleUser.PublicUserIdn;
    }
}
