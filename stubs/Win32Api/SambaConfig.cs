/*
 * Reads a setting of the [global] section of the Samba configuration (/etc/samba/smb.conf), the
 * place where a Linux machine records its workgroup, domain membership and server role.
 */
using System;
using System.IO;

namespace Win32Api
{
    internal static class SambaConfig
    {
        private const string ConfigPath = "/etc/samba/smb.conf";

        public static string Get(string key)
        {
            if (!File.Exists(ConfigPath))
            {
                return null;
            }
            bool global = false;
            foreach (string raw in File.ReadAllLines(ConfigPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    global = line.Equals("[global]", StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (global && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return null;
        }
    }
}
