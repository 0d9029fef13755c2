using System.Web.Mvc;

namespace BTermServices.Controllers
{
    // Implement an MVC action and view instead of using customErrors redirect to static page
    // so that 40x status code is maintained
    public class ErrorController : Controller
    {
        public ActionResult Error(string url)
        {
            // Every request routed here answers 404, whatever the original failure was, and the
            // view still renders.
            Response.StatusCode = 404;
            ViewData["url"] = url;
            return View();
        }
    }
}
