namespace BTermDiscovery.OutlierServices {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ComponentModel;
    

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(IsWrapped=false)]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class startResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://www.example.org/Outliers/", Order=0, Name="startResponse")]
        public BTermDiscovery.OutlierServices.startResponseBody Body;
        
        public startResponse() {
        }
        
        public startResponse(BTermDiscovery.OutlierServices.startResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="")]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class startResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string jobID;
        
        public startResponseBody() {
        }
        
        public startResponseBody(string jobID) {
            this.jobID = jobID;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(IsWrapped=false)]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class getProgressRequest {
        
        [MessageBodyMemberAttribute(Namespace="http://www.example.org/Outliers/", Order=0, Name="getProgress")]
        public BTermDiscovery.OutlierServices.getProgressRequestBody Body;
        
        public getProgressRequest() {
        }
        
        public getProgressRequest(BTermDiscovery.OutlierServices.getProgressRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(IsWrapped=false)]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class getProgressResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://www.example.org/Outliers/", Order=0, Name="getProgressResponse")]
        public BTermDiscovery.OutlierServices.getProgressResponseBody Body;
        
        public getProgressResponse() {
        }
        
        public getProgressResponse(BTermDiscovery.OutlierServices.getProgressResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="")]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class getProgressRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string jobID;
        
        public getProgressRequestBody() {
        }
        
        public getProgressRequestBody(string jobID) {
            this.jobID = jobID;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(IsWrapped=false)]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class getResultsRequest {
        
        [MessageBodyMemberAttribute(Namespace="http://www.example.org/Outliers/", Order=0, Name="getResults")]
        public BTermDiscovery.OutlierServices.getResultsRequestBody Body;
        
        public getResultsRequest() {
        }
        
        public getResultsRequest(BTermDiscovery.OutlierServices.getResultsRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(IsWrapped=false)]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class getResultsResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://www.example.org/Outliers/", Order=0, Name="getResultsResponse")]
        public BTermDiscovery.OutlierServices.getResultsResponseBody Body;
        
        public getResultsResponse() {
        }
        
        public getResultsResponse(BTermDiscovery.OutlierServices.getResultsResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="")]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public partial class getResultsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string jobID;
        
        public getResultsRequestBody() {
        }
        
        public getResultsRequestBody(string jobID) {
            this.jobID = jobID;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class OutliersClient : System.ServiceModel.ClientBase<BTermDiscovery.OutlierServices.Outliers>, BTermDiscovery.OutlierServices.Outliers {
        
        public OutliersClient() {
        }
        
        public OutliersClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OutliersClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OutliersClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OutliersClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        BTermDiscovery.OutlierServices.startResponse BTermDiscovery.OutlierServices.Outliers.start(BTermDiscovery.OutlierServices.startRequest request) {
            return base.Channel.start(request);
        }
        
        public string start(string data, string classifierType) {
            BTermDiscovery.OutlierServices.startRequest inValue = new BTermDiscovery.OutlierServices.startRequest();
            inValue.Body = new BTermDiscovery.OutlierServices.startRequestBody();
            inValue.Body.data = data;
            inValue.Body.classifierType = classifierType;
            BTermDiscovery.OutlierServices.startResponse retVal = ((BTermDiscovery.OutlierServices.Outliers)(this)).start(inValue);
            return retVal.Body.jobID;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        BTermDiscovery.OutlierServices.getProgressResponse BTermDiscovery.OutlierServices.Outliers.getProgress(BTermDiscovery.OutlierServices.getProgressRequest request) {
            return base.Channel.getProgress(request);
        }
        
        public int getProgress(string jobID) {
            BTermDiscovery.OutlierServices.getProgressRequest inValue = new BTermDiscovery.OutlierServices.getProgressRequest();
            inValue.Body = new BTermDiscovery.OutlierServices.getProgressRequestBody();
            inValue.Body.jobID = jobID;
            BTermDiscovery.OutlierServices.getProgressResponse retVal = ((BTermDiscovery.OutlierServices.Outliers)(this)).getProgress(inValue);
            return retVal.Body.progress;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        BTermDiscovery.OutlierServices.getResultsResponse BTermDiscovery.OutlierServices.Outliers.getResults(BTermDiscovery.OutlierServices.getResultsRequest request) {
            return base.Channel.getResults(request);
        }
        
        public string getResults(string jobID) {
            BTermDiscovery.OutlierServices.getResultsRequest inValue = new BTermDiscovery.OutlierServices.getResultsRequest();
            inValue.Body = new BTermDiscovery.OutlierServices.getResultsRequestBody();
            inValue.Body.jobID = jobID;
            BTermDiscovery.OutlierServices.getResultsResponse retVal = ((BTermDiscovery.OutlierServices.Outliers)(this)).getResults(inValue);
            return retVal.Body.outliers;
        }
    }
}
