/*
 * Registry read used by the database layer: a string value under a hive of this machine ("" when absent).
 */
using Microsoft.Win32;

namespace SolneNix.Utility
{
    public static class Registry
    {
        public static string GetStringValue(RegistryHive hive, string sKey, string sValue)
        {
            return DorteRen.Utility.Registry.GetStringValue(hive, sKey, sValue);
        }
    }
}
