/*
 * Builds the description of one widget input from a method parameter. Any attribute value left
 * empty is filled with a default taken from the parameter: a spaced-out name, a three-letter type
 * abbreviation, the type's full name as description, and a 1-based position as order. One Option
 * is then created for each select-box value.
 */
using System.Collections.Generic;
using System.Reflection;
using SmoothInterfaces.Attributes;

namespace SmoothInterfaces.ParseNodes
{
    /// <summary>
    /// Description for one widget's input: one per method parameter.
    /// </summary>
    public class Input : Element<IntfInputAttribute>
    {
        public Method Method { get; set; }
        public ParameterInfo ParameterInfo { get; set; }
        public List<Option> Options { get; set; }

        public Input(Method method, ParameterInfo parameterInfo, IntfInputAttribute defined, int sequenceId)
        {
            Method = method;
            ParameterInfo = parameterInfo;
            Data = defined ?? new IntfInputAttribute(parameterInfo.Name);
            if (string.IsNullOrEmpty(Data.Name)) Data.Name = GetSplitedName(parameterInfo.Name, " ", true, true);
            // ShortName is the lower-cased type name cut to at most three characters. For Int32
            // this gives "int32", then "int". Min keeps type names shorter than three characters
            // from overrunning Substring.
            if (string.IsNullOrEmpty(Data.ShortName))
                Data.ShortName = parameterInfo.ParameterType.Name.ToLower().Substring(0, System.Math.Min(parameterInfo.ParameterType.Name.Length, 3));
            if (string.IsNullOrEmpty(Data.Variable)) Data.Variable = Data.ParameterName;
            if (Data.Description == null) Data.Description = parameterInfo.ParameterType.FullName;
            // Order falls back to the parameter's 1-based position, so sequenceId 0 gives 1.
            if (Data.Order <= 0) Data.Order = sequenceId + 1;
            CorrectUid(Data, method.Data.Uid, "#" + parameterInfo.Name);

            // Options is always a list, empty when no select-box values are given. Options.Count
            // serves as each option's sequence id, so the options get orders 1, 2, 3 and so on.
            Options = new List<Option>();
            if (Data.SelectBoxValues != null)
                foreach (var value in Data.SelectBoxValues)
                    Options.Add(new Option(this, value, Options.Count));
        }
    }
}
