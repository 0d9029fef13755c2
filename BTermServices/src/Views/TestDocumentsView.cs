using System.Web;
using System.Web.Mvc;
using BTermServices.Models;

namespace BTermServices.Views
{
}
