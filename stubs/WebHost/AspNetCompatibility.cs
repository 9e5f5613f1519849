// Stands in for IIS's ASP.NET compatibility mode of WCF services (.svc files): IIS runs a service operation
// within the ASP.NET request that carries it, with that request's HttpContext and session. Mono's WCF
// hosting runs the operation on a thread of its own with HttpContext.Current unset and acquires no session.
// The module asks for the session of .svc requests (web.config httpModules); the host factory (Factory= in
// the .svc file) sets HttpContext.Current to the carrying request's context while an operation runs.
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web;
using System.Web.SessionState;

namespace WebHost
{
    public class AspNetCompatibilityModule : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            app.PostMapRequestHandler += (s, e) =>
            {
                if (app.Request.Path.EndsWith(".svc", StringComparison.OrdinalIgnoreCase) && app.Context.Handler != null)
                    app.Context.Handler = new SessionHandler(app.Context.Handler);
            };
        }

        public void Dispose() { }

        /// <summary>The .svc handler, marked as one that needs the session (Mono's session module asks the handler).</summary>
        private class SessionHandler : IHttpHandler, IRequiresSessionState
        {
            private readonly IHttpHandler m_Handler;
            public SessionHandler(IHttpHandler handler) { m_Handler = handler; }
            public bool IsReusable { get { return false; } }
            public void ProcessRequest(HttpContext context) { m_Handler.ProcessRequest(context); }
        }
    }

    public class AspNetCompatibleServiceHostFactory : ServiceHostFactory
    {
        /// <summary>What Mono's .svc handler calls (its own ServiceHostFactory leaves it unimplemented).</summary>
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return CreateServiceHost(System.Web.Compilation.BuildManager.GetType(constructorString, true), baseAddresses);
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            ServiceHost host = base.CreateServiceHost(serviceType, baseAddresses);
            host.Description.Behaviors.Add(new RequestContextBehavior());
            return host;
        }

        private class RequestContextBehavior : IServiceBehavior, ICallContextInitializer
        {
            private const BindingFlags Field = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
            {
                foreach (ChannelDispatcher cd in host.ChannelDispatchers)
                    foreach (EndpointDispatcher ed in cd.Endpoints)
                        foreach (DispatchOperation op in ed.DispatchRuntime.Operations)
                            op.CallContextInitializers.Add(this);
            }

            /// <summary>The request's HttpContext, held by Mono's request context (its HttpContextInfo).</summary>
            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                if (HttpContext.Current != null) return null;
                RequestContext rc = OperationContext.Current.RequestContext;
                object info = rc.GetType().GetField("context", Field)?.GetValue(rc);
                HttpContext ctx = info?.GetType().GetField("ctx", Field)?.GetValue(info) as HttpContext;
                HttpContext.Current = ctx;
                return ctx;
            }

            public void AfterInvoke(object state)
            {
                if (state != null) HttpContext.Current = null;
            }

            public void AddBindingParameters(ServiceDescription d, ServiceHostBase h, Collection<ServiceEndpoint> e, BindingParameterCollection p) { }
            public void Validate(ServiceDescription d, ServiceHostBase h) { }
        }
    }
}
