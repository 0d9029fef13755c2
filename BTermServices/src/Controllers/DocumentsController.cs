/*
 * Serves the Documents index page by rendering its default view, with no model.
 */
using System; 
using System.Web; 
using System.Web.Mvc; 
using BTermServices.Models; 
namespace BTermServices.Controllers { 
 public class DocumentsController : Controller 
 { 
 // GET: /Documents/

        public ActionResult Index()
        {
            return View();
        }

    }
}
