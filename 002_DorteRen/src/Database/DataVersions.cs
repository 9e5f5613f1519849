/*
 * Schema versions named by the products that share this database, expressed as the schema
 * versions QuabeRex.SetVersion detects (DB_VERSION), so that they compare with Version.
 * A named version maps to the first detected version at or above it; versions newer than
 * anything SetVersion detects map to the newest one (VER_100).
 */
using DBV = SolneNix.QuabeRex.QuabeRex.DB_VERSION;

namespace DorteRen.Database
{
    public static class QuabeRexs
    {
        public const DBV DataVer7_0 = DBV.VER_70;
        public const DBV DataVer8_0 = DBV.VER_80;
        public const DBV DataVer10_0 = DBV.VER_100;
        public const DBV DataVer11_2 = DBV.VER_100;
        public const DBV DataVer14_1 = DBV.VER_100;
    }

    public static class CbXVersion
    {
        public const DBV Ver_7 = DBV.VER_70;
        public const DBV Ver_11 = DBV.VER_100;
        public const DBV Ver_13 = DBV.VER_100;
    }

    public static class DeviceDPI_Version
    {
        public const DBV CORE_70 = DBV.VER_70;
        public const DBV CORE_80 = DBV.VER_80;
        /// <summary>The 2005 core release, schema 8.5.</summary>
        public const DBV CORE_2005_R1 = DBV.VER_85;
    }

    public static class Database_Version
    {
        public const DBV V9_2 = DBV.VER_95;
    }

    /// <summary>Metadata (MaxDB) format versions, compared with the schema version as numbers.</summary>
    public enum MAXDB_VERSION
    {
        VERSION_5 = 5,
        VERSION_8 = 8
    }
}
