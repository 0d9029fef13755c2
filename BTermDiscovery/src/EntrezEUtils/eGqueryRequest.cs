using System.Xml.Serialization;

namespace BTermDiscovery.EntrezEUtils
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ncbi.nlm.nih.gov/soap/eutils/egquery")]
    public class eGqueryRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string termField;
        
        private string toolField;
        
        private string emailField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string term {
            get {
                return this.termField;
            }
            set {
                this.termField = value;
                this.RaisePropertyChanged("term");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string tool {
            get {
                return this.toolField;
            }
            set {
                this.toolField = value;
                this.RaisePropertyChanged("tool");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
                this.RaisePropertyChanged("email");
            }
        }
        
        [field: System.NonSerializedAttribute()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
