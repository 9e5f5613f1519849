/*
 * Install folders: the core's folder is the LDMain path from the program's configuration, ending in a separator.
 */
namespace SolneNix.Utility
{
    public static class Paths
    {
        public static string Core()
        {
            return DorteRen.Database.LDMS.GetLDMainPath();
        }
    }
}
