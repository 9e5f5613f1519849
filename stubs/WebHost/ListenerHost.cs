// Stands in for IIS: lives in the site's application domain, accepts requests on 127.0.0.1 and hands each
// to HttpRuntime through ListenerWorkerRequest.
using System;
using System.Net;
using System.Threading;
using System.Web;

namespace WebHost
{
    public class ListenerHost : MarshalByRefObject
    {
        private HttpListener listener;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + HttpRuntime.AppDomainAppVirtualPath + "/");
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(Serve, context);
            }
        }

        private static void Serve(object state)
        {
            var context = (HttpListenerContext)state;
            try
            {
                var wr = new ListenerWorkerRequest(context);
                HttpRuntime.ProcessRequest(wr);
                wr.Done.WaitOne(TimeSpan.FromMinutes(5));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }
    }
}
