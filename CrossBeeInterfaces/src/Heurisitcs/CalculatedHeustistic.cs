/*
 * Describes a named heuristic built from a list of sub-heuristics and a calculation kind, of which
 * Sum is the only value. The element list and its count-then-objects serialization come from
 * HeustisticList. Saving writes the name, then the calculation as its enum name, then the list,
 * and the reader constructor reads them back in that same order. Structure turns the whole tree
 * into nested dictionaries for display or export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Latino;
using BTermDiscovery;

namespace CrossBeeInterfaces.Heurisitcs
{
    /// <summary>
    /// Heuristic calculated from its element heuristics.
    /// </summary>
    public class CalculatedHeustistic : HeustisticList, IHeurisitc, ISerializable
    {
        public enum Calculation { Sum }

        public string Name { get; set; }
        public Calculation Calc;

        public Heuristic HeuristicCalculation { get; set; }

        public CalculatedHeustistic(string name, Calculation calc)
        {
            Name = name;
            Calc = calc;
        }

        public CalculatedHeustistic(BinarySerializer reader)
        {
            Name = reader.ReadString();
            // The calculation is stored by its enum name, so a stored name that no longer matches
            // a Calculation value makes Enum.Parse throw.
            Calc = (Calculation)Enum.Parse(typeof(Calculation), reader.ReadString());
            Load(reader);
        }

        /// <summary>
        /// This hides the base Save rather than overriding it. WriteObject calls it through
        /// ISerializable, which this class implements, so this version runs there. A call through a
        /// HeustisticList reference would write only the list.
        /// </summary>
        public new void Save(BinarySerializer writer)
        {
            writer.WriteString(Name);
            writer.WriteString(Calc.ToString());
            base.Save(writer);
        }

        public Dictionary<string, object> Structure
        {
            get
            {
                // subHeuristics holds each element's own Structure, so nested calculated
                // heuristics give nested dictionaries.
                return new Dictionary<string, object>
                {
                    { "type", GetType().Name },
                    { "name", Name },
                    { "calculation", Calc.ToString() },
                    { "subHeuristics", Elements.Select(elem => elem.Structure).ToList() }
                };
            }
        }
    }
}
