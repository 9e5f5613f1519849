/*
 * Hands out the database of a core. This console serves one core, whose database is the
 * configured "LDMS" connection.
 */
namespace CyviVia.DataServices
{
    public static class DBProvider
    {
        public static IDatabase GetDatabaseInstance(string coreName)
        {
            return new CyviVia.ManagementSuite.Database.Database(CyviVia.ManagementSuite.Database.Database.ConfiguredConnectionString) { CoreName = coreName };
        }
    }
}
