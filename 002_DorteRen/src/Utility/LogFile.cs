/*
 * Plain text log: one time-stamped line per entry, appended to the file named at construction.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DorteRen.Utility
{
    public class LogFile
    {
        public enum LOG_TYPE { BASE, LOG_INFORMATION, ERROR, WARNING, INFORMATION }

        private readonly string m_Path;
        // One lock for every log: a file is opened, appended to and closed for each line, so several logs
        // on the same file (one per request of the web site) take turns.
        private static readonly object s_Lock = new object();

        public LogFile(string sPath)
        {
            m_Path = sPath;
        }

        public void Write(LOG_TYPE eType, string sMessage)
        {
            WriteLine(eType == LOG_TYPE.BASE ? "" : eType.ToString(), sMessage);
        }

        public void Write(EventLogEntryType eType, string sMessage)
        {
            WriteLine(eType.ToString().ToUpper(), sMessage);
        }

        private void WriteLine(string sKind, string sMessage)
        {
            lock (s_Lock)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                File.AppendAllText(m_Path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (sKind.Length > 0 ? " " + sKind + ": " : " ") + sMessage + Environment.NewLine);
            }
        }

        public void Close()
        {
            // Nothing stays open between lines.
        }
    }
}
