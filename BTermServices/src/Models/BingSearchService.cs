/*
 * Runs a web search through the Bing SOAP client. BuildRequest fills in a request from the query
 * box, and Search sends it and returns the query box together with either the response or an error
 * message.
 */
using BTermServices.net.bing.api;
using System.Web.Configuration;

namespace BTermServices.Models
{
    public class BingSearchService : ISearchService
    {
        private delegate string IdToString(int id);
        private const string AppId = "YOUR_BING_APP_ID";
        private BingService Service { get; set; }

        public BingSearchService()
        {
            this.Service = new BingService();
        }

        public SearchResultModel Search(QueryBoxModel queryBox)
        {
            var sm = new SearchResultModel();
            sm.QueryBox = queryBox;
            try
            {
                sm.Response = this.Service.Search(BuildRequest(queryBox));
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // Only SOAP and network errors are turned into a message; other exceptions reach
                // the caller. In both caught cases Response stays unset.
                sm.Exception = e.Message;
            }
            catch (System.Net.WebException e)
            {
                sm.Exception = e.Message;
            }
            return sm;
        }

        private SearchRequest BuildRequest(QueryBoxModel queryBox)
        {
            var request = new SearchRequest();
            request.AppId = AppId;
            // Prefixing the query limits the results to one site.
            request.Query = "site:research-lab.example " + queryBox.QueryString;
            request.Sources = new SourceType[] { SourceType.Web };
            request.Version = "2.2";
            request.Adult = AdultOption.Moderate;
            // Generated proxies write optional value fields only when their Specified flag is
            // true, so every value that is set needs its flag.
            request.AdultSpecified = true;
            request.Options = new SearchOption[] { default(SearchOption), SearchOption.EnableHighlighting };
            request.Web = new BTermServices.net.bing.api.WebRequest();
            request.Web.Count = queryBox.ResultsPerPage;
            request.Web.CountSpecified = true;
            // Pages count from zero, so page 3 at 10 results per page skips 30 results.
            request.Web.Offset = (uint)queryBox.PageId * queryBox.ResultsPerPage;
            request.Web.OffsetSpecified = true;
            request.Web.Options = new WebSearchOption[] { default(WebSearchOption), WebSearchOption.DisableQueryAlterations };
            return request;
        }
    }
}
