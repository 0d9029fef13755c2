using System;
using System.Linq;
using System.Text;
using SmoothInterfaces.ParseNodes;

namespace SmoothInterfaces.Formatters
{
    /// <summary>
    /// Parse tree formatter for the python library loaded by ClowdFlows: one function per widget,
    /// calling the widget through the web service wrapper written by ParseTreeFormatterWebServiceCs.
    /// </summary>
    internal class ParseTreeFormatterClowdFlowsPy : IParseTreeFormatter
    {
        public string Format(ParseTree wd)
        {
            var sb = new StringBuilder();
            sb.Append("# -----------------------------------------------------------------------------------------------------\n");
            sb.Append("# WARNING: THIS IS AUTOMATICALLY GENERATED FILE, DO NOT EDIT IT MANUALLY AS YOU MAY LOOSE YOUR CHANGES!\n");
            sb.Append("# -----------------------------------------------------------------------------------------------------\n\n");
            sb.Append("import clr\nclr.AddReference('WebServiceDefinition')\n");
            foreach (var service in wd.AllMethods.Select(m => m.Service.Type.Name).Distinct())
                sb.AppendFormat("from WebServiceDefinition import WsDef{0}\n", service);

            foreach (var widget in wd.AllMethods)
            {
                if (widget.Data.OnlyDeclaration) continue;
                sb.AppendFormat("\ndef {0}(input_dict):\n", widget.Data.Action);
                foreach (var input in widget.Inputs)
                    sb.AppendFormat("    _{0} = input_dict['{1}']\n", input.ParameterInfo.Name, input.Data.Variable);
                sb.AppendFormat("    execResult = WsDef{0}.{1}({2})\n", widget.Service.Type.Name, widget.MethodInfo.Name,
                    String.Join(", ", widget.Inputs.Select(i => "_" + i.ParameterInfo.Name)));
                sb.Append("    outputDict = {}\n");
                foreach (var output in widget.Outputs)
                    sb.AppendFormat(widget.Outputs.Count == 1 ? "    outputDict['{0}'] = execResult\n" : "    outputDict['{0}'] = execResult['{1}']\n",
                        Element<Attributes.IntfOutputAttribute>.GetSplitedName(output.Data.Variable, "_"), output.Data.Variable);
                sb.Append("    return outputDict\n");
            }
            return sb.ToString();
        }
    }
}
