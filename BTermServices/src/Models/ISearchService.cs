/*
 * Contract for running a search from query box input and returning a result model.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using BTermServices.net.bing.api;
using System.Web;
using BTermServices.Views;

namespace BTermServices.Models
{
    public interface ISearchService
    {
        SearchResultModel Search(QueryBoxModel queryBox);

    }
}
