// Stand-in for WCF's System.ServiceModel.Activation.ServiceRoute, which Mono does not ship.
// Compiled into Service.dll only off Windows; it hands each request on the route to Mono's own .svc handler.
using System.Reflection;
using System.Web;
using System.Web.Routing;

namespace System.ServiceModel.Activation
{
    public class ServiceRoute : Route
    {
        /// <summary>
        /// serviceHostFactory is ignored here, unlike WCF's ServiceRoute, which builds each host
        /// with it.
        /// </summary>
        public ServiceRoute(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
            : base(routePrefix + "/{*pathInfo}", new SvcRouteHandler(serviceType, VirtualPathUtility.ToAbsolute("~/" + routePrefix)))
        {
        }

        private class SvcRouteHandler : IRouteHandler
        {
            private readonly Type serviceType;
            private readonly string path;
            private IHttpHandler handler;

            public SvcRouteHandler(Type serviceType, string path)
            {
                this.serviceType = serviceType;
                this.path = path;
            }

            public IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                if (handler == null)
                {
                    Assembly wcf = typeof(ServiceHost).Assembly;
                    // The factory's constructor tells WCF that it runs inside ASP.NET.
                    Activator.CreateInstance(wcf.GetType("System.ServiceModel.Channels.SvcHttpHandlerFactory"), true);
                    // A null host factory gives a plain ServiceHost for serviceType.
                    handler = (IHttpHandler)Activator.CreateInstance(wcf.GetType("System.ServiceModel.Channels.SvcHttpHandler"),
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { serviceType, null, path }, null);
                }
                return handler;
            }
        }
    }
}
