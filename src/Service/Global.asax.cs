/*
 * Starts the web application by mapping two WCF service routes; the other application and session
 * handlers do nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.ServiceModel.Activation;
using System.Web.Routing;

namespace Service
{
    public class Global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {
            RegisterRoutes();
        }

        private void RegisterRoutes()
        {
            ServiceHostFactory factory = new ServiceHostFactory();
            // Both routes use the standard ServiceHostFactory; the path segment "FileTranfer" is
            // the address clients use for the blob file service.
            RouteTable.Routes.Add(new ServiceRoute("DZService1", factory, typeof(DZService)));
            RouteTable.Routes.Add(new ServiceRoute("FileTranfer", factory, typeof(FileTranfer)));
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
