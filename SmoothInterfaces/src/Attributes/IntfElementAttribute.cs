using System;

namespace SmoothInterfaces.Attributes
{
    /// <summary>
    /// Common base of all interface attributes: unique id and free "key: value" properties.
    /// </summary>
    public class IntfElementAttribute : Attribute
    {
        public string Uid { get; set; }
        public string[] AdditionalProperties { get; set; }
    }
}
