/*
 * Versions of the core database schema, oldest first, so that they compare with < and >=.
 */
namespace CyviVia.ManagementSuite.Database
{
    public enum DBVERSION
    {
        UNKNOWN = 0,
        LDMS_8_5,
        LDMS_9_0,
        LDMS_9_6,
        LDMS_9_61,
    }
}
