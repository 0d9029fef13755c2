/*
 * Serves the text explorer pages through ASP.NET MVC, handing model processing and document lookup
 * to a TextExplorerModelHelper built from the "Pubmed" connection string.
 */
using System;
using Latino;
using BTermServices.Models;
using System.Web.Mvc;

namespace BTermServices.Controllers
{
    public class ServicesController : Controller
    {
        TextExplorerModelHelper modelHelper;

        /// <summary>
        /// The helper is created once per controller instance, before the base initialization runs.
        /// </summary>
        protected override void Initialize(System.Web.Routing.RequestContext requestContext)
        {
            if (modelHelper == null)
            {
                modelHelper = new TextExplorerModelHelper(System.Configuration.ConfigurationManager.ConnectionStrings["Pubmed"].ConnectionString);
            }
            base.Initialize(requestContext);
        }

        /// <summary>
        /// A null model shows the defaults; otherwise the helper processes the posted model before
        /// the view renders it.
        /// </summary>
        public ActionResult Index(TextExplorerModel model)
        {
            // default values for model first page has to be set
            if (model == null)
                model = new TextExplorerModel();
            else
            {
                modelHelper.ProcessModel(model);    
            }


            return View(model);
        }

        public ActionResult GetDocument(int DocId)
        {
            
            return PartialView(modelHelper.GetDocument(DocId));
        }

    }

}
