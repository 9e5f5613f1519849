/*
 * The patch-automation log: one line per message, with time, level and thread, appended to
 * PatchAutomation.log in the program's folder (appSetting "PatchAutomationLog" names another file).
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace Quamenia.ManagementSuite.PatchAutomation.Common
{
    public class PatchAutomationLog
    {
        private static readonly object Sync = new object();

        public static readonly PatchAutomationLog Log = new PatchAutomationLog();

        private readonly string _path;

        private PatchAutomationLog()
        {
            _path = ConfigurationManager.AppSettings["PatchAutomationLog"];
            if (string.IsNullOrEmpty(_path))
                _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PatchAutomation.log");
        }

        private readonly System.Collections.Generic.List<string> _warnings = new System.Collections.Generic.List<string>();

        /// <summary>How many warnings were written so far; with WarningsSince a caller reports what a run warned about.</summary>
        public int WarningCount { get { lock (Sync) return _warnings.Count; } }

        public string[] WarningsSince(int count)
        {
            lock (Sync) return _warnings.GetRange(count, _warnings.Count - count).ToArray();
        }

        public void Debug(string message) { Write("DEBUG", message); }
        public void Info(string message) { Write("INFO", message); }
        public void Warn(string message) { lock (Sync) _warnings.Add(message); Write("WARN", message); }
        public void Error(string message) { Write("ERROR", message); }

        private void Write(string level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} [{2}] {3}", DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, message);
            lock (Sync)
            {
                try { File.AppendAllText(_path, line + Environment.NewLine); }
                catch (IOException) { Console.Error.WriteLine(line); }
                catch (UnauthorizedAccessException) { Console.Error.WriteLine(line); }
            }
        }
    }
}
