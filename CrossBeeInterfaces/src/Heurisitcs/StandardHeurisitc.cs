/*
 * Serializes a named heuristic whose kind comes from a fixed set. Save writes the name, then the
 * kind, then the heuristic calculation, and Load reads them back in the same order. Structure
 * reports the type, name and kind as a flat dictionary.
 */
using System;
using Latino;
using System.Collections.Generic;
using BTermDiscovery;

namespace CrossBeeInterfaces.Heurisitcs
{
    public class StandardHeurisitc : IHeurisitc, ISerializable
    {
        public enum Specification { random, appearInAllDomn, freqTerm, freqDoc, freqRatio, freqDomnRatioMin, freqDomnProd, freqDomnProdRel, tfidfSum, tfidfAvg, tfidfDomnProd, tfidfDomnSum, simAvgTerm, simDomnProd, simDomnRatioMin }
        public Specification Spec;
        public string Name { get; set; }

        public Heuristic HeuristicCalculation { get; set; }

        public StandardHeurisitc(string name, Specification spec)
        {
            Name = name;
            Spec = spec;
        }

        public StandardHeurisitc(BinarySerializer reader)
        {
            Load(reader);
        }

        public void Save(BinarySerializer writer)
        {
            writer.WriteString(Name);
            // The kind is stored by its enum member name, not its number. Reordering the enum
            // leaves saved data readable, but renaming a member makes Enum.Parse throw on load.
            writer.WriteString(Spec.ToString());
            HeuristicCalculation.Save(writer);
        }

        public void Load(BinarySerializer reader)
        {
            Name = reader.ReadString();
            Spec = (Specification)Enum.Parse(typeof(Specification), reader.ReadString());
            HeuristicCalculation = new Heuristic(reader);
        }

        #region properties

        public Dictionary<string, object> Structure
        {
            get
            {
                return new Dictionary<string, object>
                {
                    { "type", GetType().Name },
                    { "name", Name },
                    { "specification", Spec.ToString() }
                };
            }
        }

        #endregion
    }
}
