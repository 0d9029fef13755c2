using System;
using SmoothInterfaces.ParseNodes;

namespace SmoothInterfaces.Attributes
{
    /// <summary>
    /// Attribute template for the method's output parameter
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class IntfOutputAttribute : IntfInputOutputAttribute
    {
        /// <summary>
        /// Construct new Output attribute template for the method's output parameter
        /// </summary>
        /// <param name="variable">Kind of variable name, without whitespaces, for example "input_list"</param>
        public IntfOutputAttribute(string variable)
        {
            // Only the variable is set here. Uid, Name and ShortName are later filled in by
            // Output's correction.
            Variable = variable;
        }

        /// <summary>
        /// Construct new Output attribute template for the method's output parameter
        /// </summary>
        /// <param name="variable">Kind of variable name, without whitespaces, for example "input_list"</param>
        /// <param name="uid">uid of the Output area</param>
        /// <param name="name">name of the Output area</param>
        /// <param name="shortName">short name of the Output area</param>
        public IntfOutputAttribute(string variable, string uid, string name=null, string shortName=null)
        {
            // Name and ShortName may stay null. Output later defaults them to "outN" and "out".
            Variable = variable;
            Uid = uid;
            Name = name;
            ShortName = shortName;
        }
    }

}
