// Stands in for IIS's request plumbing: one HttpListener request seen by ASP.NET as an HttpWorkerRequest
// (method, path, query, headers, posted body in; status, headers, body out).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly HttpListenerRequest request;
        private readonly MemoryStream body = new MemoryStream();
        private readonly byte[] posted;
        private readonly string path;
        private int status = 200;
        private string statusText = "OK";
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(Resolve(context.Request.Url.AbsolutePath), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            path = HttpRuntime.AppDomainAppVirtualPath + "/" + Resolve(context.Request.Url.AbsolutePath);
            request = context.Request;
            using (var ms = new MemoryStream())
            {
                if (request.HasEntityBody) request.InputStream.CopyTo(ms);
                posted = ms.ToArray();
            }
        }

        public override string GetHttpVerbName() { return request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + request.ProtocolVersion; }
        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; }
        /// <summary>
        /// Path info is always empty here, so a URL such as service.svc/op reaches ASP.NET as one
        /// file path, where IIS passes the part after the file as path info.
        /// </summary>
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, path.Substring(HttpRuntime.AppDomainAppVirtualPath.Length + 1)); }

        // IIS on Windows finds files whatever the case of the URL; so does this host (pages link to
        // both mp_report_run.aspx and MP_Report_Run.aspx).
        // The URL's path below the site's virtual path, with the names of its files.
        private static string Resolve(string urlPath)
        {
            string dir = HttpRuntime.AppDomainAppPath;
            var parts = urlPath.Substring(HttpRuntime.AppDomainAppVirtualPath.Length).Trim('/').Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                string exact = Path.Combine(dir, parts[i]);
                if (!File.Exists(exact) && !Directory.Exists(exact) && Directory.Exists(dir))
                    foreach (string e in Directory.GetFileSystemEntries(dir))
                        if (string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase))
                        {
                            parts[i] = Path.GetFileName(e);
                            break;
                        }
                dir = Path.Combine(dir, parts[i]);
            }
            return string.Join("/", parts);
        }
        public override string GetRawUrl() { return request.RawUrl; }
        public override string GetQueryString() { return request.Url.Query.TrimStart('?'); }
        public override string GetRemoteAddress() { return request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return request.LocalEndPoint.Port; }
        public override string GetServerName() { return request.Url.Host; }

        public override string GetKnownRequestHeader(int index)
        {
            return request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name) { return request.Headers[name]; }

        public override string[][] GetUnknownRequestHeaders()
        {
            var list = new List<string[]>();
            foreach (string name in request.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0)
                    list.Add(new[] { name, request.Headers[name] });
            return list.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return posted; }
        public override int GetPreloadedEntityBodyLength() { return posted.Length; }
        public override int GetTotalEntityBodyLength() { return posted.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        // IIS names its gateway CGI/1.1; System.Web then sends no chunks of its own (with a flushed page it
        // would frame them itself and say chunked), and the whole answer goes out with its length.
        public override string GetServerVariable(string name)
        {
            return name == "GATEWAY_INTERFACE" ? "CGI/1.1" : base.GetServerVariable(name);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            status = statusCode;
            statusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value));
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public override void SendResponseFromMemory(byte[] data, int length) { body.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var f = File.OpenRead(filename)) SendFrom(f, offset, length);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            // Responses sent by file handle are refused with NotSupportedException, where IIS
            // sends the file's content.
            throw new NotSupportedException("file handles");
        }

        private void SendFrom(Stream f, long offset, long length)
        {
            f.Seek(offset, SeekOrigin.Begin);
            var buf = new byte[length < 0 ? f.Length - offset : length];
            int n = f.Read(buf, 0, buf.Length);
            body.Write(buf, 0, n);
        }

        /// <summary>
        /// A flush sends nothing. The whole answer is held in memory and goes out in EndOfRequest,
        /// where IIS sends flushed output to the client at once.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            var response = context.Response;
            try
            {
                response.StatusCode = status;
                response.StatusDescription = statusText ?? "";
                foreach (var h in headers)
                {
                    // The Content-Length that ASP.NET sends is dropped. The length is set from the
                    // buffered body instead, after all other headers.
                    if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = h.Value;
                    else if (string.Equals(h.Key, "Location", StringComparison.OrdinalIgnoreCase)) response.RedirectLocation = h.Value;
                    else response.AddHeader(h.Key, h.Value);
                }
                response.ContentLength64 = body.Length;
                body.Position = 0;
                body.CopyTo(response.OutputStream);
                response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                Done.Set();
            }
        }
    }
}
