/*
 * SOAP contract and client for the e-utilities search operation. An eSearchRequest names the
 * database, query term, paging and caller, and run_eSearch wraps it in an unwrapped message, sends
 * it and returns the hit count with the list of ids. Address is read from application settings on
 * each access, and the fetch client reads it as well.
 */
using System.Configuration;
using System.ServiceModel;
using System.Xml.Serialization;

namespace BTermDiscovery.EntrezEUtils
{
    [ServiceContract(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/", ConfigurationName = "EntrezEUtils.eUtilsServiceSoap")]
    [XmlSerializerFormat]
    public interface eUtilsServiceSoap
    {
        /// <summary>
        /// Sent with SOAPAction "esearch"; a reply with any action is accepted.
        /// </summary>
        [OperationContract(Action = "esearch", ReplyAction = "*")]
        [XmlSerializerFormat]
        run_eSearchResponse run_eSearch(run_eSearchRequest request);
    }

    [MessageContract(IsWrapped = false)]
    public class run_eSearchRequest
    {
        [MessageBodyMember(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/esearch", Order = 0)]
        public eSearchRequest eSearchRequest;
    }

    [MessageContract(IsWrapped = false)]
    public class run_eSearchResponse
    {
        [MessageBodyMember(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/esearch", Order = 0)]
        public eSearchResult eSearchResult;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/esearch")]
    public class eSearchRequest
    {
        [XmlElement(Order = 0)] public string db;
        [XmlElement(Order = 1)] public string term;
        /// <summary>
        /// Paging values travel as strings: for example, RetStart "20" with RetMax "10" asks for
        /// the hits from offset 20, at most ten of them.
        /// </summary>
        [XmlElement(Order = 2)] public string RetStart;
        [XmlElement(Order = 3)] public string RetMax;
        [XmlElement(Order = 4)] public string tool;
        [XmlElement(Order = 5)] public string email;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/esearch")]
    public class eSearchResult
    {
        /// <summary>
        /// The total hit count, as text, which can be larger than the number of ids returned.
        /// </summary>
        [XmlElement(Order = 0)] public string Count;
        /// <summary>
        /// The Id children of IdList, in reply order; this stays null when the element is absent.
        /// </summary>
        [XmlArray(Order = 1)] [XmlArrayItem("Id", IsNullable = false)] public string[] IdList;
    }

    /// <summary>
    /// Client of the e-utilities search service; its address is the PubMedServiceAddress setting.
    /// </summary>
    public class eUtilsServiceSoapClient : ClientBase<eUtilsServiceSoap>
    {
        public static string Address
        {
            // Returns the local fallback only when the setting is missing.
            get { return ConfigurationManager.AppSettings["PubMedServiceAddress"] ?? "http://127.0.0.1:8095/eutils"; }
        }

        /// <summary>
        /// Replies above 67,108,864 bytes make the call throw.
        /// </summary>
        public eUtilsServiceSoapClient()
            : base(new BasicHttpBinding { MaxReceivedMessageSize = 64 * 1024 * 1024 }, new EndpointAddress(Address))
        {
        }

        public eSearchResult run_eSearch(eSearchRequest request)
        {
            return Channel.run_eSearch(new run_eSearchRequest { eSearchRequest = request }).eSearchResult;
        }
    }
}
