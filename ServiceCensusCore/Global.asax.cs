using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace ServiceCensusCore.Controllers
{
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// Registers the Web API attribute routes, then the MVC route {controller}/{action}/{id}.
        /// </summary>
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config => config.MapHttpAttributeRoutes());
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
