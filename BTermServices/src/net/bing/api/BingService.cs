// The search-engine SOAP API types that BingSearchService names; nothing calls the service.
namespace BTermServices.net.bing.api {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "BingPortBinding", Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public partial class BingService : SoapHttpClientProtocol {
        /// <summary>
        /// The endpoint is read from the application's settings when the proxy is made, and it can
        /// be changed later through Url.
        /// </summary>
        public BingService() {
            Url = Properties.Settings.Default.BTermServices_net_bing_api_BingService;
        }

        /// <summary>
        /// With literal use and bare parameters, the SearchRequest element itself is the SOAP body,
        /// and SearchResponse is read as the body element of the reply.
        /// </summary>
        [SoapDocumentMethod("http://schemas.microsoft.com/LiveSearch/2008/03/Search/Search", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("SearchResponse", Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
        public SearchResponse Search([XmlElement(Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")] SearchRequest SearchRequest) {
            // Invoke returns the reply's values as an array, and the response is its first
            // element.
            return (SearchResponse)Invoke("Search", new object[] { SearchRequest })[0];
        }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public partial class SearchRequest {
        public string Version;
        public string Market;
        public string UILanguage;
        public string Query;
        public string AppId;
        public AdultOption Adult;
        /// <summary>
        /// The serializer writes Adult only when AdultSpecified is true; otherwise the element is
        /// left out of the request.
        /// </summary>
        [XmlIgnore] public bool AdultSpecified;
        public SearchOption[] Options;
        public SourceType[] Sources;
        public WebRequest Web;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public partial class WebRequest {
        public uint Offset;
        /// <summary>
        /// Offset and Count are sent only when their Specified flags are true, so leaving a flag
        /// false leaves that element out.
        /// </summary>
        [XmlIgnore] public bool OffsetSpecified;
        public uint Count;
        [XmlIgnore] public bool CountSpecified;
        public WebSearchOption[] Options;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public partial class SearchResponse {
        public string Version;
        public WebResponse Web;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public partial class WebResponse {
        /// <summary>
        /// Total can exceed the number of Results returned, and Offset gives the position of the
        /// first one.
        /// </summary>
        public uint Total;
        public uint Offset;
        public WebResult[] Results;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public partial class WebResult {
        public string Title;
        public string Description;
        public string Url;
    }

    public partial class SearchCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// The completed call's values, where index 0 holds the response.
        /// </summary>
        private readonly object[] results;

        internal SearchCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public SearchResponse Result {
            // Casts the first value to SearchResponse.
            get { return (SearchResponse)results[0]; }
        }
    }
}
