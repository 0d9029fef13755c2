using System;
using System.Linq;
using System.Reflection;
using System.Text;
using SmoothInterfaces.ParseNodes;
namespace SmoothInterfaces.Formatters
{
    /// <summary>
    /// Parse tree formater for .cs file containing static C# wrapper for WebService methods defined by SmoothInterfaces
    /// </summary>
    internal class ParseTreeFormatterWebServiceCs : IParseTreeFormatter
    {
        /// <summary>
        /// Formats the specified Category to WebService .cs output injected with formatted category
        /// </summary>
        /// <param name="wd">Parsed workspace</param>
        /// <returns>Output formatted with method info.</returns>
        public string Format(ParseTree wd)
        {
            var sb = new StringBuilder();
            foreach (var widget in wd.AllMethods)
            {
                if (widget.Data.OnlyDeclaration) continue;
                var s = String.Format(@"        [WebMethod(Description={5})]
        public static {0} {1}({2}) {{
            return {3}.{1}({4});
        }}

",
                    TypeToString(widget.MethodInfo.ReturnType),
                    widget.MethodInfo.Name,
                     GetInputs(widget,true),
                    TypeToString(widget.MethodInfo.ReflectedType),
                    GetInputs(widget, false),
                    SafeString(widget.Data.Description)
                    );

                sb.Append(s);
            }
            return String.Format(
@"// -----------------------------------------------------------------------------------------------------
// WARNING: THIS IS AUTOMATICALLY GENERATED FILE, DO NOT EDIT IT MANUALLY AS YOU MAY LOOSE YOUR CHANGES!
// -----------------------------------------------------------------------------------------------------

using System;
using System.Web.Services;

namespace WebServiceDefinition {{

    [WebService]
    public static class WsDef{1} {{
{0}
    }}
}}",
                sb, wd.AllMethods.Count == 0 ? "" : wd.AllMethods[0].Service.Type.Name
                );

        }

        /// <summary>
        /// Create input list for given widget
        /// </summary>
        private string GetInputs(Method wid, bool def)
        {
            var param = def ? "{0} {1}" : "{1}";
            var sb = new StringBuilder();
            foreach (var input in wid.Inputs)
            {
                var str = String.Format(param, TypeToString(input.ParameterInfo.ParameterType),input.ParameterInfo.Name);
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(str);
            }
            return sb.ToString();
        }

        private static string TypeToString(Type t)
        {
            if (!t.IsGenericType)
                return t.FullName;

            var baseType = t.GetGenericTypeDefinition().FullName;
            var genParm = new StringBuilder();
            var genArgs = t.GetGenericArguments();
            for (var i = 0; i < genArgs.Length; i++)
            {
                var arg = genArgs[i];
                if (genParm.Length > 0) genParm.Append(", ");
                genParm.Append(TypeToString(arg));
            }

            baseType = baseType.Substring(0, baseType.IndexOf('`'));

            return baseType + "<" + genParm + ">";
        }
        
        private static string SafeString(string str, bool noNull = false)
        {
            if (str == null) return noNull ? "\"\"" : "null";
            var s = str;
            s = s.Replace("\\", "\\\\");
            s = s.Replace("\"", "\\\"");
            s = s.Replace(Environment.NewLine, "\\n");
            s = s.Replace("\n", "\\n");
            return "\"" + s + "\"";
        }
    }
}
