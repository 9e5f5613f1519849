/*
 * The console's log: one line per entry, appended to RollingLog.log in the temporary folder.
 */
using System;
using System.IO;

namespace CyviVia.ManagementSuite.Database
{
    public static class RollingLog
    {
        public static string LogPath = Path.Combine(Path.GetTempPath(), "RollingLog.log");

        public static void Log(string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            File.AppendAllText(LogPath, DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
        }
    }
}
