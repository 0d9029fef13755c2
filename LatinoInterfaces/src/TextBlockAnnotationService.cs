using System;
using System.Collections.Generic;
using System.Linq;
using Latino.Workflows.TextMining;

namespace LatinoInterfaces
{
    /// <summary>
    /// Gives the text of the blocks of one annotation whose features pass the feature conditions
    /// ("-F", "-F=V" exclude, a later "+F" or "+F=V" includes again).
    /// </summary>
    public class TextBlockAnnotationService
    {
        private readonly Dictionary<string, bool> conditions;

        public TextBlockAnnotationService(string annotation, string featureConditions)
        {
            Annotation = annotation;
            conditions = GetFeatureConditionsDict(featureConditions);
        }

        public string Annotation { get; private set; }

        public string GetText(TextBlock block)
        {
            return FeatureConditionsFail(conditions, block.Features, false) ? null : block.Text;
        }

        /// <summary>
        /// Each condition ("F" or "F=V") mapped to true for "+" (include) and false for "-" (exclude), in their order.
        /// </summary>
        public static Dictionary<string, bool> GetFeatureConditionsDict(string featureConditions)
        {
            var dict = new Dictionary<string, bool>();
            foreach (var cond in (featureConditions ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (cond.Length > 1 && (cond[0] == '+' || cond[0] == '-'))
                    dict[cond.Substring(1)] = cond[0] == '+';
            return dict;
        }

        public static bool FeatureConditionsFail(Dictionary<string, bool> conditions, Features features, bool negativeInitCondition)
        {
            bool fail = negativeInitCondition;
            foreach (var cond in conditions)
            {
                int eq = cond.Key.IndexOf('=');
                string value = features.GetFeatureValue(eq < 0 ? cond.Key : cond.Key.Substring(0, eq));
                if (value != null && (eq < 0 || value == cond.Key.Substring(eq + 1)))
                    fail = !cond.Value;
            }
            return fail;
        }
    }

    public static class HierObjectProcessor
    {
        /// <summary>
        /// Strings of nested lists, arrays and dictionaries (their values) in one flat list.
        /// </summary>
        public static List<string> FlattenObjectToStringArray(object data)
        {
            var flat = new List<string>();
            if (data is string)
                flat.Add((string)data);
            else if (data is System.Collections.IDictionary)
                foreach (var value in ((System.Collections.IDictionary)data).Values)
                    flat.AddRange(FlattenObjectToStringArray(value));
            else if (data is System.Collections.IEnumerable)
                foreach (var item in (System.Collections.IEnumerable)data)
                    flat.AddRange(FlattenObjectToStringArray(item));
            else if (data != null)
                flat.Add(data.ToString());
            return flat;
        }
    }
}
