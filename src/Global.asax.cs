/*
 * Registers the Web API routes once at application start by passing WebApiConfig.Register to
 * GlobalConfiguration.Configure.
 */
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;

namespace ZeusLite
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
