/*
 * SOAP contract and client for the e-utilities fetch operation. A caller fills an eFetchRequest
 * with id, tool and email, and run_eFetch wraps it in the unwrapped message contract, sends it and
 * returns the eFetchResult from the reply. The reply body is deserialized into a PubmedArticleSet
 * of articles, each holding a PMID, a title and the text pieces of its abstract. The client takes
 * its endpoint from the search client's Address, so both services use one address.
 */
using System.ServiceModel;
using System.Xml.Serialization;

namespace BTermDiscovery.EntrezEFetchPubmed
{
    [ServiceContract(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/", ConfigurationName = "EntrezEFetchPubmed.eUtilsServiceSoap")]
    [XmlSerializerFormat]
    public interface eUtilsServiceSoap
    {
        /// <summary>
        /// SOAPAction is sent as "efetch", and ReplyAction "*" accepts a reply with any action
        /// header.
        /// </summary>
        [OperationContract(Action = "efetch", ReplyAction = "*")]
        [XmlSerializerFormat]
        run_eFetchResponse run_eFetch(run_eFetchRequest request);
    }

    /// <summary>
    /// With IsWrapped false, the eFetchRequest element itself is the body, with no operation
    /// wrapper around it; the response contract below works the same way.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class run_eFetchRequest
    {
        [MessageBodyMember(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed", Order = 0)]
        public eFetchRequest eFetchRequest;
    }

    [MessageContract(IsWrapped = false)]
    public class run_eFetchResponse
    {
        [MessageBodyMember(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed", Order = 0)]
        public eFetchResult eFetchResult;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class eFetchRequest
    {
        /// <summary>
        /// The Order values fix the element sequence id, tool, email, both for writing and for
        /// reading.
        /// </summary>
        [XmlElement(Order = 0)] public string id;
        [XmlElement(Order = 1)] public string tool;
        [XmlElement(Order = 2)] public string email;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class eFetchResult
    {
        /// <summary>
        /// Maps a PubmedArticleSet element holding PubmedArticle children; if the reply has no such
        /// element, the field stays null rather than becoming an empty array.
        /// </summary>
        [XmlArray(Order = 0)] [XmlArrayItem("PubmedArticle", IsNullable = false)] public PubmedArticleType[] PubmedArticleSet;
    }

    [XmlType(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class PubmedArticleType
    {
        [XmlElement(Order = 0)] public MedlineCitationType MedlineCitation;
    }

    [XmlType(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class MedlineCitationType
    {
        [XmlElement(Order = 0)] public PMIDType PMID;
        [XmlElement(Order = 1)] public ArticleType Article;
    }

    [XmlType(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class PMIDType
    {
        /// <summary>
        /// The element's text content becomes Value: for example, &lt;PMID&gt;123&lt;/PMID&gt;
        /// gives "123".
        /// </summary>
        [XmlText] public string Value;
    }

    [XmlType(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class ArticleType
    {
        [XmlElement(Order = 0)] public ArticleTitleType ArticleTitle;
        [XmlElement(Order = 1)] public AbstractType Abstract;
    }

    [XmlType(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class ArticleTitleType
    {
        [XmlText] public string Value;
    }

    [XmlType(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class AbstractType
    {
        /// <summary>
        /// Without an XmlArray wrapper, each AbstractText element directly under Abstract becomes
        /// one array item, in document order.
        /// </summary>
        [XmlElement("AbstractText", Order = 0)] public AbstractTextType[] AbstractText;
    }

    [XmlType(Namespace = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed")]
    public class AbstractTextType
    {
        [XmlText] public string Value;
    }

    /// <summary>
    /// Client of the e-utilities fetch service; its address is the PubMedServiceAddress setting.
    /// </summary>
    public class eUtilsServiceSoapClient : ClientBase<eUtilsServiceSoap>
    {
        /// <summary>
        /// Replies up to 64 * 1024 * 1024 = 67,108,864 bytes are accepted, and a larger one makes
        /// the call throw.
        /// </summary>
        public eUtilsServiceSoapClient()
            : base(new BasicHttpBinding { MaxReceivedMessageSize = 64 * 1024 * 1024 }, new EndpointAddress(EntrezEUtils.eUtilsServiceSoapClient.Address))
        {
        }

        public eFetchResult run_eFetch(eFetchRequest request)
        {
            // Wraps the request, calls the channel and unwraps the body; a reply without an
            // eFetchResult element returns null.
            return Channel.run_eFetch(new run_eFetchRequest { eFetchRequest = request }).eFetchResult;
        }
    }
}
