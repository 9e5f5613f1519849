using System;

namespace CyviVia.ReportingServices
{
    /// <summary>
    /// Write to Stream.
    /// 
    /// Why don't we just reference StreamWriter?
    /// 
    /// Because StreamWriter is a class, and I'd rather have an object without that links
    /// to the file system.
    /// 
    /// This also allows us to write test classes should we want to do so.
    /// </summary>
    public interface IStreamWriter : IDisposable
    {
        /// <summary>
        /// Write to stream.
        /// </summary>
        void Write(string value);
    }
}
