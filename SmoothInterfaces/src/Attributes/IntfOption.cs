using System;
using SmoothInterfaces.ParseNodes;

namespace SmoothInterfaces.Attributes
{
    /// <summary>
    /// Attribute template for the method's possible options.
    /// </summary>
    public class IntfOption : IntfElementNodeAttribute
    {
        /// <summary>
        /// Construct new Option attribute template for the method's input parameter possible values.
        /// </summary>
        public IntfOption()
        {
        }
    }
}
