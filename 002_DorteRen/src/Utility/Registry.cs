/*
 * Registry helpers of the product: read and write values under a hive given by name
 * ("HKEY_LOCAL_MACHINE") or as RegistryHive, on this machine or a named one.
 * Missing keys or values read as "" / 0 / null.
 */
using System;
using Microsoft.Win32;

namespace DorteRen.Utility
{
    public static class Registry
    {
        private static RegistryHive ToHive(string sHive)
        {
            // Names match without case and include the short forms; any other text, including
            // "HKEY_LOCAL_MACHINE", "HKLM" or a misspelt name, falls to LocalMachine. A null name
            // throws here, since no try surrounds this call.
            switch (sHive.ToUpper())
            {
                case "HKEY_CURRENT_USER": case "HKCU": return RegistryHive.CurrentUser;
                case "HKEY_CLASSES_ROOT": case "HKCR": return RegistryHive.ClassesRoot;
                case "HKEY_USERS": case "HKU": return RegistryHive.Users;
                case "HKEY_CURRENT_CONFIG": return RegistryHive.CurrentConfig;
                default: return RegistryHive.LocalMachine;
            }
        }

        private static RegistryKey OpenBase(string sMachine, RegistryHive hive)
        {
            // The local registry is used when no machine is named, or when the name equals this
            // machine's name or its DNS host name, compared without case; any other name opens
            // that machine's registry remotely.
            if (string.IsNullOrEmpty(sMachine) || string.Compare(sMachine, Environment.MachineName, true) == 0
                || string.Compare(sMachine, System.Net.Dns.GetHostName(), true) == 0)
                return RegistryKey.OpenBaseKey(hive, RegistryView.Default);
            return RegistryKey.OpenRemoteBaseKey(hive, sMachine);
        }

        public static object GetValue(RegistryHive hive, string sKey, string sValue)
        {
            return GetValue(null, hive, sKey, sValue);
        }

        private static object GetValue(string sMachine, RegistryHive hive, string sKey, string sValue)
        {
            try
            {
                // The using blocks close both keys. OpenSubKey opens read-only and gives null for
                // a missing key, and a missing value also reads as null.
                using (RegistryKey b = OpenBase(sMachine, hive))
                using (RegistryKey k = b.OpenSubKey(sKey))
                    return k == null ? null : k.GetValue(sValue);
            }
            catch
            {
                // Any failure, such as denied access or an unreachable machine, reads the same as
                // a missing value.
                return null;
            }
        }

        public static string GetStringValue(string sMachine, RegistryHive hive, string sKey, string sValue)
        {
            object o = GetValue(sMachine, hive, sKey, sValue);
            return o == null ? "" : o.ToString();
        }

        public static string GetStringValue(RegistryHive hive, string sKey, string sValue)
        {
            return GetStringValue(null, hive, sKey, sValue);
        }

        public static string GetStringValue(string sHive, string sKey, string sValue)
        {
            return GetStringValue(null, ToHive(sHive), sKey, sValue);
        }

        public static int GetDWORDValue(RegistryHive hive, string sKey, string sValue)
        {
            object o = GetValue(null, hive, sKey, sValue);
            int i;
            // The value goes through its text form, so a DWORD 30 and a string "30" both give 30.
            // A missing value, text such as "abc", or a number beyond int range gives 0.
            return o != null && int.TryParse(o.ToString(), out i) ? i : 0;
        }

        public static int GetDWORDValue(string sHive, string sKey, string sValue)
        {
            return GetDWORDValue(ToHive(sHive), sKey, sValue);
        }

        public static bool SetValue(RegistryHive hive, string sKey, string sValue, object oData)
        {
            try
            {
                // Writes always go to the local machine. CreateSubKey opens an existing key for
                // writing or creates the whole missing path, and the value kind is taken from the
                // type of oData.
                using (RegistryKey b = OpenBase(null, hive))
                using (RegistryKey k = b.CreateSubKey(sKey))
                    k.SetValue(sValue, oData);
                return true;
            }
            catch
            {
                // Failures such as missing write permission show only as the false result.
                return false;
            }
        }

        public static bool SetValue(string sHive, string sKey, string sValue, object oData)
        {
            return SetValue(ToHive(sHive), sKey, sValue, oData);
        }

        public static bool CheckIfKeyExists(RegistryHive hive, string sKey)
        {
            try
            {
                using (RegistryKey b = OpenBase(null, hive))
                using (RegistryKey k = b.OpenSubKey(sKey))
                    return k != null;
            }
            catch
            {
                return false;
            }
        }

        public static bool CheckIfKeyExists(string sHive, string sKey)
        {
            return CheckIfKeyExists(ToHive(sHive), sKey);
        }

        public static bool CreateKey(RegistryHive hive, string sKey)
        {
            try
            {
                // The result is also true when the key already existed, since CreateSubKey then
                // just opens it.
                using (RegistryKey b = OpenBase(null, hive))
                using (RegistryKey k = b.CreateSubKey(sKey))
                    return k != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
