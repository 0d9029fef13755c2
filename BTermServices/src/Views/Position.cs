/*
 * Placement options, either top or left, used by views.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Mvc;
using System.Web.WebPages;

namespace BTermServices.Views
{
    public enum Position { Top, Left };

}
