using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using NetScape;
using BTermServices.net.bing.api;
using NetScape.Parsing;
using System.Web;
using BTermServices.Views;

namespace BTermServices.Models
{
    public interface ISearchService
    {
        SearchResultModel Search(QueryBoxModel queryBox);

    }
}
