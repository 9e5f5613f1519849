/*
 * Supplies stream writers by path, append flag and encoding; SaveAsCSV writes its CSV text through
 * one.
 */
using System.Text;

namespace CyviVia.ReportingServices
{
    public interface IFileIO
    {
        IStreamWriter GetStreamWriterInstance(string path, bool append, Encoding encoding);
    }
}
