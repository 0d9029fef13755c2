namespace SmoothInterfaces.Attributes
{
    using System;
    using System.Linq;
    /// <summary>
    /// AllowMultiple lets one method declare several inputs, one attribute per input.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class IntfInputAttribute : IntfInputOutputAttribute {
        private string m_ParameterName;
        private bool m_Required;
        private bool m_Parameter;
        private bool m_Multi;
        private object m_Default;
        /// <summary>
        /// The type of the parameter, if set, this value will override the type found in the method
        /// </summary>
        private ParamType m_ParamType;
        
        /// <summary>
        /// if this parameter selected, this list will be used to generate a select box for the user to choose from.
        /// </summary>
        private string[] m_SelectBoxValues = null;
        
        /// <summary>
        /// Required, Parameter and Multi stay false and Default stays null unless given as named
        /// arguments.
        /// </summary>
        public IntfInputAttribute(string parameterName): base() {
            this.ParameterName = parameterName;
        }
        /// <summary>
        /// Omitted optional arguments leave Name and ShortName null and Parameter false.
        /// </summary>
        public IntfInputAttribute(string parameterName, string uid, string name = null, string shortName = null, bool parameter = false) : base() {
            this.ParameterName = parameterName;
            this.Uid = uid;
            this.Name = name;
            this.ShortName = shortName;
            this.Parameter = parameter;
        }
        
        public string ParameterName { get => m_ParameterName; set => m_ParameterName = value; }
        public bool Required { get => m_Required; set => m_Required = value; }
        public bool Parameter { get => m_Parameter; set => m_Parameter = value; }
        public bool Multi { get => m_Multi; set => m_Multi = value; }
        public object Default { get => m_Default; set => m_Default = value; }
        
        public ParamType ParamType { get => m_ParamType; set => m_ParamType = value; }
        /// <summary>
        /// Null by default, which means no select box is offered.
        /// </summary>
        public string[] SelectBoxValues { get => m_SelectBoxValues; set => m_SelectBoxValues = value; }
    }
}
