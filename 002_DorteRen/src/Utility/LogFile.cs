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
        private StreamWriter m_Writer;
        private readonly object m_Lock = new object();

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
            lock (m_Lock)
            {
                if (m_Writer == null)
                {
                    string dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    m_Writer = new StreamWriter(m_Path, true);
                    m_Writer.AutoFlush = true;
                }
                m_Writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (sKind.Length > 0 ? " " + sKind + ": " : " ") + sMessage);
            }
        }

        public void Close()
        {
            lock (m_Lock)
            {
                // From a finalizer the file may already be closed by its own finalizer (nothing is buffered: AutoFlush).
                try { if (m_Writer != null) m_Writer.Close(); } catch (ObjectDisposedException) { }
                m_Writer = null;
            }
        }
    }
}
