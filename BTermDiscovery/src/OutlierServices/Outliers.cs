/*
 * SOAP contract for a remote outlier service, with three operations: start, getProgress and
 * getResults. The start request carries data and a classifier type as strings, progress comes back
 * as an integer, and results come back as a single string.
 */
namespace BTermDiscovery.OutlierServices {
    using System.ServiceModel;
    using System.Runtime.Serialization;

    [ServiceContractAttribute(Namespace="http://www.example.org/Outliers/", ConfigurationName="OutlierServices.Outliers")]
    public interface Outliers {
        /// <summary>
        /// Each Action is the SOAPAction header sent, and "*" accepts a reply with any action.
        /// </summary>
        [OperationContractAttribute(Action="http://www.example.org/Outliers/start", ReplyAction="*")]
        startResponse start(startRequest request);

        [OperationContractAttribute(Action="http://www.example.org/Outliers/getProgress", ReplyAction="*")]
        getProgressResponse getProgress(getProgressRequest request);

        [OperationContractAttribute(Action="http://www.example.org/Outliers/getResults", ReplyAction="*")]
        getResultsResponse getResults(getResultsRequest request);
    }

    [MessageContractAttribute(IsWrapped=false)]
    public partial class startRequest {
        /// <summary>
        /// The body is serialized as one element named start in the service namespace.
        /// </summary>
        [MessageBodyMemberAttribute(Namespace="http://www.example.org/Outliers/", Order=0, Name="start")]
        public startRequestBody Body;
    }

    [DataContractAttribute(Namespace="")]
    public partial class startRequestBody {
        /// <summary>
        /// EmitDefaultValue false leaves a null string out of the message instead of sending an
        /// empty element.
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string data;

        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string classifierType;
    }

    [DataContractAttribute(Namespace="")]
    public partial class getProgressResponseBody {
        /// <summary>
        /// Without EmitDefaultValue false, progress is always emitted, including when it is 0.
        /// </summary>
        [DataMemberAttribute(Order=0)]
        public int progress;
    }

    [DataContractAttribute(Namespace="")]
    public partial class getResultsResponseBody {
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string outliers;
    }
}
