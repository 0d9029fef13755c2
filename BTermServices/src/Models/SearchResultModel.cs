/*
 * Carries a query and its page number to the search, then brings the query back with either the
 * response or an error message for the view.
 */
using System;
using System.Web;
using BTermServices.net.bing.api;

namespace BTermServices.Models
{
    public class QueryBoxModel
    {
        [System.ComponentModel.DisplayName("QueryString")]
        [System.ComponentModel.DataAnnotations.Required]
        public string QueryString { get; set; }

        public int PageId { get; set; }

        /// <summary>
        /// Fixed at 10 and read-only, so page size cannot be set from input.
        /// </summary>
        public uint ResultsPerPage { get { return 10; } }
    }

    public class SearchResultModel
    {
        public QueryBoxModel QueryBox { get; set; }

        public SearchResponse Response { get; set; }

        public string Exception { get; set; }
    }
}
