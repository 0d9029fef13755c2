using System;
using System.Collections.Generic;
using System.Reflection;
using SmoothInterfaces.Formatters;
using SmoothInterfaces.ParseNodes;
namespace SmoothInterfaces
{
    /// <summary>
    /// Factory for generating interfaces between external server side or web function
    /// or any other environment and client side code like python or C# interactive windows
    /// 
    /// Input for the factory is interface type and parse tree in form of multilevel hirarchy
    /// of categories and methods and other non order depending properties of methods.
    /// </summary>
    public static class InterfaceFactory
    {
        /// <summary>
        /// Parses given assembly and generates code to appropriate type
        /// </summary>
        /// <param name="ifType">Interface type</param>
        /// <param name="splitPackages">if true multiple files will be written using different suffixes</param>
        /// <returns>Generated [filename,file_content] pairs.</returns>
        public static Dictionary<string, string> Get(InterfaceTypes ifType, bool splitPackages = false)
        {
            // GetCallingAssembly resolves to the caller of this overload, so wrapping this call in
            // another helper would parse the wrong assembly.
            return Get(ifType, Assembly.GetCallingAssembly(), splitPackages);
        }

        /// <summary>
        /// Parses given assembly and generates code to appropriate type
        /// </summary>
        /// <param name="ifType">Interface type</param>
        /// <param name="assembly">Assembly to parse</param>
        /// <param name="splitPackages">if true multiple files will be written using different suffixes</param>
        /// <returns>Generated [filename,file_content] pairs.</returns>
        public static Dictionary<string, string> Get(InterfaceTypes ifType, Assembly assembly, bool splitPackages = false)
        {
            // Keys are "name|extension", which the entry point splits into the {0} and {1} file
            // mask fields.
            var formatters = new Dictionary<string, IParseTreeFormatter>();
            switch (ifType)
            {
                // The full ClowdFlows type produces both the JSON package data and the Python
                // library.
                case InterfaceTypes.ClowdFlows:
                    formatters.Add("package_data|json", new ParseTreeFormatterClowdFlowsJson());
                    formatters.Add("library|py", new ParseTreeFormatterClowdFlowsPy());
                    break;

                case InterfaceTypes.ClowdFlowsJson:
                    formatters.Add("package_data|json", new ParseTreeFormatterClowdFlowsJson());
                    break;
                case InterfaceTypes.ClowdFlowsPy:
                    formatters.Add("library|py", new ParseTreeFormatterClowdFlowsPy());
                    break;

                case InterfaceTypes.WebService:
                    formatters.Add("webservice|cs", new ParseTreeFormatterWebServiceCs());
                    break;

                default:
                    // Reached only for enum values not listed above, including casts of undefined
                    // numbers.
                    throw new ArgumentOutOfRangeException("Interface Type");
            }

            return AssemblyParser.ParseAndFormat(assembly, formatters, splitPackages);
        }
    }
}
