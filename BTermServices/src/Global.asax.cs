using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using BTermServices.Models;

namespace BTermServices
{
    public class MvcApplication : System.Web.HttpApplication
    {
        public static string GoogleAnalyticsId = "UA-00000000-0";

        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps handler requests such as trace.axd out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // The documentation page is Documents/Index; the default action of the other controllers is Start.
            routes.MapRoute("Documents", "Documents", new { controller = "Documents", action = "Index" });
            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Start", id = UrlParameter.Optional } // Parameter defaults
            );
            // Catch-all route registered last so any URL the default route does not match reaches
            // the error controller.
            routes.MapRoute(
                "Error", // Route name
                "{*url}",
                new { controller = "Error", action = "Error" }
            );

        }

        protected void Application_Start()
        {
            // cache will remove "NotRemovable" object when application is restarted
            HttpRuntime.Cache.Add("AppStartup", DateTime.Now, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            // Areas must be registered before the routes below so their more specific routes are
            // matched first.
            AreaRegistration.RegisterAllAreas();

            //register text explorer related models and binders
            ModelBinders.Binders[typeof(TextExplorerModel)] = new TextExplorerBinder();
            
            RegisterRoutes(RouteTable.Routes);
            foreach (var route in RouteTable.Routes.OfType<Route>().Where(route => route.RouteHandler is MvcRouteHandler))
                route.RouteHandler = new ReadOnlySessionRouteHandler();
        }

        protected void Session_Start()
        {
            SessionData.Instance.Start = DateTime.Now;
        }
    }
}
