/*
 * Where the core is, read from the program's configuration file: the connection string
 * (<connectionStrings> name "LDMS", handed out protected), the core server's name (appSettings "CoreServer", else this
 * host), the core's install folder (appSettings "LDMainPath", a relative one below the program's folder; else the
 * program's folder), the
 * language code (appSettings "Language", else ENU) and the core's version (appSettings "LDMSVersion",
 * e.g. "9.6", else the newest). Also wipes secrets from memory once used.
 */
using System;
using System.Configuration;
using System.IO;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database
{
    public static class LDMS
    {
        /// <summary>Named core versions, as values of the schema version.</summary>
        public static class LDMSVERSION
        {
            public const DBVERSION Crux = DBVERSION.LDMS_9_61;
        }

        public static class VERSIONS
        {
            /// <summary>The first version at or above 8.8 that DBVERSION names.</summary>
            public const DBVERSION CYVIVIA_8_8_0_0 = DBVERSION.LDMS_9_0;
        }

        private static string Setting(string sName)
        {
            try
            {
                return ConfigurationManager.AppSettings[sName];
            }
            catch (ConfigurationException)
            {
                return null;
            }
        }

        private static string PlainConnectionString
        {
            get
            {
                ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["LDMS"];
                return cs == null ? "" : cs.ConnectionString;
            }
        }

        /// <summary>The core database's connection string, protected for the current user as the
        /// core hands it out (QuabeRex and ODatabase unprotect it); "" when the configuration names none.</summary>
        public static string ConnectionString
        {
            get
            {
                string s = PlainConnectionString;
                return s.Length == 0 ? "" : SecureUtility.Protect(ref s);
            }
        }

        /// <summary>The connection string QuabeRex falls back on when given none.</summary>
        public static string ConnectionString2
        {
            get { return ConnectionString; }
        }

        /// <summary>The database server the configured connection string names (its Data Source without the port).</summary>
        public static string Server
        {
            get { return ConnectionPart("Data Source").Split(',')[0]; }
        }

        /// <summary>The database the configured connection string names (its Initial Catalog).</summary>
        public static string DB
        {
            get { return ConnectionPart("Initial Catalog"); }
        }

        private static string ConnectionPart(string sKey)
        {
            var b = new System.Data.Common.DbConnectionStringBuilder();
            b.ConnectionString = PlainConnectionString;
            object o;
            return b.TryGetValue(sKey, out o) ? Convert.ToString(o) : "";
        }

        public static string CoreServer
        {
            get { return GetCoreServerName(); }
        }

        public static string GetCoreServerName()
        {
            string s = Setting("CoreServer");
            return string.IsNullOrEmpty(s) ? System.Net.Dns.GetHostName() : s;
        }

        public static string GetCoreServerName(SingleDatabase db)
        {
            return GetCoreServerName();
        }

        /// <summary>The core's install folder, ending in a directory separator.</summary>
        public static string GetLDMainPath()
        {
            string s = Setting("LDMainPath");
            if (string.IsNullOrEmpty(s)) s = AppDomain.CurrentDomain.BaseDirectory;
            else if (!Path.IsPathRooted(s)) s = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, s));
            if (!s.EndsWith("\\") && !s.EndsWith("/")) s += Path.DirectorySeparatorChar;
            return s;
        }

        /// <summary>The core's own device id (appSettings "DeviceID", as the core's agent records it); null when not set.</summary>
        public static string GetMyDeviceID()
        {
            string s = Setting("DeviceID");
            return string.IsNullOrEmpty(s) ? null : s;
        }

        public static bool IsOracle
        {
            get { return PlainConnectionString.ToUpper().StartsWith("PROVIDER=ORAOLEDB.ORACLE"); }
        }

        public static string Language
        {
            get
            {
                string s = Setting("Language");
                return string.IsNullOrEmpty(s) ? "ENU" : s.ToUpper();
            }
        }

        public static DBVERSION Version
        {
            get
            {
                Version v;
                if (!System.Version.TryParse(Setting("LDMSVersion") ?? "", out v))
                    return DBVERSION.LDMS_9_61;
                if (v >= new Version(9, 61) || v >= new Version(9, 6, 1)) return DBVERSION.LDMS_9_61;
                if (v >= new Version(9, 6)) return DBVERSION.LDMS_9_6;
                if (v >= new Version(9, 0)) return DBVERSION.LDMS_9_0;
                return DBVERSION.LDMS_8_5;
            }
        }

        /// <summary>Overwrites a secret's characters (unless the string is interned) and drops the reference.</summary>
        public static unsafe void EraseString(ref string s)
        {
            if (s != null && string.IsInterned(s) == null)
            {
                fixed (char* p = s)
                {
                    for (int i = 0; i < s.Length; i++) p[i] = '\0';
                }
            }
            s = null;
        }

        public static void EraseStringArray(ref string[] a)
        {
            if (a != null)
                for (int i = 0; i < a.Length; i++) EraseString(ref a[i]);
            a = null;
        }
    }
}
