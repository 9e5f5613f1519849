// Stands in for IIS, the host program of the report web site: a small web server on 127.0.0.1 that
// runs an ASP.NET Web Forms site in-process (System.Web.Hosting.ApplicationHost + HttpListener), under the
// virtual path /report/ where the site sits on the core's web server.
// Usage: mono WebHost.exe <port> <site folder>
using System;
using System.IO;
using System.Threading;
using System.Web.Hosting;

namespace WebHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: WebHost.exe <port> <site folder>");
                return 2;
            }
            int port = int.Parse(args[0]);
            string site = Path.GetFullPath(args[1]);
            // The application domain of the site loads this assembly from the site's bin folder.
            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            string self = typeof(Program).Assembly.Location;
            string copy = Path.Combine(bin, Path.GetFileName(self));
            if (!File.Exists(copy) || File.GetLastWriteTimeUtc(copy) < File.GetLastWriteTimeUtc(self))
                File.Copy(self, copy, true);
            var host = (ListenerHost)ApplicationHost.CreateApplicationHost(typeof(ListenerHost), "/report", site);
            host.Start(port);
            Console.WriteLine("Serving " + site + " on http://127.0.0.1:" + port + "/report/");
            using (var stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
