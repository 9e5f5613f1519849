/*
 * Hands out text writers behind the IStreamWriter interface. FileIO builds a StreamWriterInstance,
 * which opens the file when it is constructed, passes each Write straight to a
 * System.IO.StreamWriter and closes the file on Dispose, so callers must dispose it.
 */
using System.Text;

namespace CyviVia.ReportingServices
{
    public class FileIO : IFileIO
    {
        public IStreamWriter GetStreamWriterInstance(string path, bool append, Encoding encoding)
        {
            return new StreamWriterInstance(path, append, encoding);
        }
    }

    public class StreamWriterInstance : IStreamWriter, System.IDisposable
    {
        System.IO.StreamWriter m_sw = null;
        public StreamWriterInstance(string path, bool append, Encoding encoding)
        {
            m_sw = new System.IO.StreamWriter(path, append, encoding);
        }
        public void Write(string value)
        {
            m_sw.Write(value);
        }
        public void Dispose()
        {
            m_sw.Dispose();
        }
    }

}
