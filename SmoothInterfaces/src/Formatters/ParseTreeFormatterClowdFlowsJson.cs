/*
 * Serializes a parse tree into one JSON array of records, each with "pk", "model" and "fields".
 * The records are categories, widgets (methods), inputs, options and outputs. Format walks the
 * root categories depth-first: a category record, then each of its methods (the method, then each
 * input followed by its options, then its outputs), then its subcategories recursively. Records
 * point to one another through Id values (parent, category, widget, abstract_input). Every record
 * is a String.Format template ending in "},\n", with doubled braces for literal JSON braces. Only
 * descriptions and input defaults are escaped by the serializer; other text fields are placed
 * between quotes unchanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using SmoothInterfaces.ParseNodes;

namespace SmoothInterfaces.Formatters
{
    /// <summary>
    /// Parse tree formatter for the JSON format used by ClowdFlows interface
    /// </summary>
    internal class ParseTreeFormatterClowdFlowsJson : IParseTreeFormatter
    {
        /// <summary>
        /// Formats the specified Category to JSON used by ClowdFlows
        /// </summary>
        /// <param name="wd">Parsed workspace</param>
        /// <returns>Output injected with formatted category</returns>
        public string Format(ParseTree wd)
        {
            // Each category chunk ends with "},\n" (or "},\r\n" where the source has CRLF line
            // ends), so trimming trailing commas and line ends removes the separator after the last
            // record and leaves a valid JSON array. With no root categories the result is "[\n\n]".
            return "[\n" + wd.RootCategories.Aggregate(new StringBuilder(), (sb,rootCat) => sb.Append(ToJsonHierar(rootCat)), sb => sb.ToString()).TrimEnd(',', '\r', '\n') + "\n]";
        }

        /// <summary>
        /// A single serializer instance is shared by every call to JsonSafeString.
        /// </summary>
        private static readonly JavaScriptSerializer JsonSerializer = new JavaScriptSerializer();
        /// <summary>
        /// Returns a complete JSON literal, quotes included: a"b becomes "a\"b". Null serializes to
        /// null, unless noNull turns it into "" first, which yields "".
        /// </summary>
        private static string JsonSafeString(string str, bool noNull = false)
        {
            if (str == null && noNull) str = "";
            return JsonSerializer.Serialize(str);
        }

        /// <summary>
        /// Root categories have no Parent, so their "parent" field is the JSON literal null instead
        /// of an id.
        /// </summary>
        private static string Json(Category cat)
        {
            return String.Format(@"  {{
    ""pk"": {0},
    ""model"": ""workflows.category"",
    ""fields"": {{
      ""uid"": ""{1}"",
      ""parent"": {2},
      ""workflow"": null,
      ""user"": null,
      ""order"": {3},
      ""name"": ""{4}""
    }}
  }},
",
                cat.Id,cat.Data.Uid, cat.Parent!=null ? cat.Parent.Id.ToString() : "null", cat.Data.Order, cat.Data.Name);
        }
        /// <summary>
        /// "interactive" is derived, not stored: it is true exactly when InteractionView is
        /// non-empty. Booleans are lowercased because ToString gives "True"/"False".
        /// </summary>
        private static string Json(Method wid)
        {
            return String.Format(@"  {{
    ""pk"": {0},
    ""model"": ""workflows.abstractwidget"",
    ""fields"": {{
      ""category"": {1},
      ""treeview_image"": null,
      ""name"": ""{2}"",
      ""is_streaming"": false,
      ""uid"": ""{3}"",
      ""interaction_view"": ""{4}"",
      ""image"": null,
      ""package"": ""{5}"",
      ""static_image"": ""{6}"",
      ""post_interact_action"": ""{7}"",
      ""user"": null,
      ""visualization_view"": ""{8}"",
      ""action"": ""{9}"",
      ""windows_queue"": true,
      ""wsdl"": """",
      ""interactive"": {10},
      ""has_progress_bar"": {11},
      ""order"": {12},
      ""description"": {13}
    }}
  }},
",
                wid.Id, wid.Category.Id,
                wid.Data.Name??"",
                wid.Data.Uid,wid.Data.InteractionView??"",
                wid.Data.Package,
                wid.Data.Image??"",
                wid.Data.PostInteractAction??"",
                wid.Data.VisualizationView??"",
                wid.Data.Action,
                (!string.IsNullOrEmpty(wid.Data.InteractionView)).ToString().ToLower(),
                wid.Data.HasProgressBar.ToString().ToLower(),
                wid.Data.Order,
                JsonSafeString(wid.Data.Description,true)
                );
        }
        private static string Json(Input inp)
        {
            string s  = (inp.Data.Default!=null? String.Format(System.Globalization.CultureInfo.InvariantCulture,"{0}",inp.Data.Default):"");

            if (inp.Data.Default is Boolean)
                s = s.ToLower();

            return String.Format(@"  {{
    ""pk"": {0},
    ""model"": ""workflows.abstractinput"",
    ""fields"": {{
      ""widget"": {1},
      ""name"": ""{2}"",
      ""short_name"": ""{3}"",
      ""uid"": ""{4}"",
      ""default"": {5},
      ""required"": {6},
      ""multi"": {7},
      ""parameter_type"": {8},
      ""variable"": ""{9}"",
      ""parameter"": {10},
      ""order"": {11},
      ""description"": {12}
    }}
  }},
",
                inp.Id, inp.Method.Id, 
                inp.Data.Name??"",
                inp.Data.ShortName??"",inp.Data.Uid,
                JsonSafeString(s,true), 
                inp.Data.Required.ToString().ToLower(),
                inp.Data.Multi.ToString().ToLower(),
                inp.Data.ParamType == Attributes.ParamType.@null ? "null" : @""""+inp.Data.ParamType.ToString().ToLower()+@"""" ,
                inp.Data.Variable,
                inp.Data.Parameter.ToString().ToLower(),
                inp.Data.Order,
                JsonSafeString(inp.Data.Description,true)
                );
        }
        /// <summary>
        /// The variable goes through Element.GetSplitedName with "_" as the separator before it is
        /// inserted, while the other fields are used as stored.
        /// </summary>
        private static string Json(Output outp)
        {
            return String.Format(@"  {{
    ""pk"": {0},
    ""model"": ""workflows.abstractoutput"",
    ""fields"": {{
      ""widget"": {1},
      ""name"": ""{2}"",
      ""short_name"": ""{3}"",
      ""variable"": ""{4}"",
      ""uid"": ""{5}"",
      ""order"": {6},
      ""description"": {7}
    }}
  }},
",
                outp.Id, outp.Method.Id, 
                outp.Data.Name??"",
                outp.Data.ShortName,
                Element<Attributes.IntfOutputAttribute>.GetSplitedName(outp.Data.Variable, "_"),
                outp.Data.Uid,
                outp.Data.Order,
                JsonSafeString(outp.Data.Description,true)
                );
        }
        /// <summary>
        /// The option points to its input through Parent.Id. Its "value" comes from Data.Name, and
        /// its JSON "name" comes from the escaped Description.
        /// </summary>
        private static string Json(Option opt)
        {
            return String.Format(@"  {{
    ""pk"": {0},
    ""model"": ""workflows.abstractoption"",
    ""fields"": {{
      ""uid"": ""{1}"",
      ""abstract_input"": {2},
      ""value"": ""{3}"",
      ""name"": {4}
    }}
  }},
",
                opt.Id, opt.Data.Uid,
                opt.Parent.Id,
                opt.Data.Name,
                JsonSafeString(opt.Data.Description,true)
            );
        }

        /// <summary>
        /// Builds the block for one method: the method, then each input immediately followed by its
        /// options, and then all outputs.
        /// </summary>
        private static string ToJsonWidget(Method wid)
        {
            var sb = new StringBuilder();

            sb.Append(Json(wid));
            foreach (var inp in wid.Inputs)
            {
                sb.Append(Json(inp));
                foreach (var opt in inp.Options)
                {
                    sb.Append(Json(opt));
                }
            }
            foreach (var outp in wid.Outputs)
            {
                sb.Append(Json(outp));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pre-order recursion: a category is emitted before its own methods, and those come before
        /// its subcategories, at every depth.
        /// </summary>
        private static string ToJsonHierar(Category cat)
        {
            var sb = new StringBuilder();
            sb.Append(Json(cat));

            foreach (var wid in cat.Methods)
                sb.Append(ToJsonWidget(wid));
            foreach (var subcat in cat.SubCategories)
                sb.Append(ToJsonHierar(subcat));

            return sb.ToString();
        }
        /// <summary>
        /// Uses the flattened lists instead: every category record first, then every method with
        /// its inputs, options and outputs, in list order.
        /// </summary>
        private static string ToJsonCatFirst(ParseTree wd)
        {
            var sb = new StringBuilder();
            foreach (var category in wd.AllCategories)
                sb.Append(Json(category));  
            foreach (var wid in wd.AllMethods)
                sb.Append(ToJsonWidget(wid));

            return sb.ToString();
        }
    }
}
