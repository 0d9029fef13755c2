/*
 * Builds a TextExplorerModel by hand from the posted form instead of relying on default binding.
 * It reads DomainNum and ExploreSpace, then walks the numbered fields Domain_0_*, Domain_1_* and
 * so on, creating one DomainModel per index until the first index with no _Keywords field.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Collections.Specialized;

namespace BTermServices.Models
{
    public class TextExplorerBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var model = new TextExplorerModel();
            
            NameValueCollection form = controllerContext.HttpContext.Request.Form;
            Int32 val = 0;
            // A missing or non-numeric DomainNum leaves val at 0, since TryParse sets its out
            // value to 0 when it fails.
            Int32.TryParse(form["DomainNum"], out val);
            model.DomainNum = val;

            bool bVal = false;
            // bool.TryParse accepts only "true" or "false" in any case; a checkbox value such as
            // "on" gives false.
            bool.TryParse(form["ExploreSpace"], out bVal);
            model.ExploreSpace = bVal;

            bool isNext = true;
            int domainI = 0;
            while (isNext)
            {
                string obj = "Domain_" + domainI;
                // The scan stops at the first gap, so if Domain_0 and Domain_2 are posted but
                // Domain_1 is not, only Domain_0 is bound.
                if (form[obj + "_Keywords"]!=null)
                {                    
                    if (model.Domains == null) model.Domains = new List<DomainModel>();                    
                    var domain = new DomainModel(domainI);
                    model.Domains.Add(domain);
                    domain.Keywords = form[obj + "_Keywords"];
                    domain.DocIds = form[obj + "_DocIds"];
                    // Unlike the other fields, the height fields use Int32.Parse, so a missing or
                    // non-numeric value throws instead of defaulting to 0.
                    domain.KeywordsTextAreaHight =Int32.Parse(form[obj + "_KeywordsTextAreaHight"]);
                    domain.DocIdsTextAreaHight = Int32.Parse(form[obj + "_DocIdsTextAreaHight"]);
                    bool detailsVisible = false;
                    bool.TryParse(form[obj + "_DetailVisible"], out detailsVisible);
                    domain.DetailVisible = detailsVisible;

                    domainI++;
                }
                else
                {
                    isNext = false;
                }
            }

            return model;
        }
    }
}
