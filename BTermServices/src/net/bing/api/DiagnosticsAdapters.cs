namespace BTermServices.net.bing.api {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public enum SearchOption {
        
        /// <remarks/>
        DisableLocationDetection,
        
        /// <remarks/>
        EnableHighlighting,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public enum SourceType {
        
        /// <remarks/>
        Spell,
        
        /// <remarks/>
        Web,
        
        /// <remarks/>
        Image,
        
        /// <remarks/>
        RelatedSearch,
        
        /// <remarks/>
        Phonebook,
        
        /// <remarks/>
        Showtimes,
        
        /// <remarks/>
        Weather,
        
        /// <remarks/>
        Video,
        
        /// <remarks/>
        Ad,
        
        /// <remarks/>
        XRank,
        
        /// <remarks/>
        InstantAnswer,
        
        /// <remarks/>
        News,
        
        /// <remarks/>
        QueryLocation,
        
        /// <remarks/>
        MobileWeb,
        
        /// <remarks/>
        Translation,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/LiveSearch/2008/03/Search")]
    public enum VideoSortOption {
        
        /// <remarks/>
        Relevance,
        
        /// <remarks/>
        Date,
    }
}
