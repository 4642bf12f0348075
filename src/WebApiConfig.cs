/*
 * Maps attribute routes first, then two conventional routes that send REST/v1/... and
 * REST/v1.1/... to the same controllers. The prefix therefore selects no separate code path.
 */
using System.Web.Http;

namespace ZeusLite
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();

            // The {id} segment is optional, so REST/v1/PickingList matches as well as
            // REST/v1/PickingClose/7.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "REST/v1/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Routes.MapHttpRoute(
                name: "ExtendedApi",
                routeTemplate: "REST/v1.1/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
