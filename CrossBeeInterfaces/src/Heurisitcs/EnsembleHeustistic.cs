/*
 * Serializes a named heuristic that groups other heuristics. Save writes the name, then the
 * heuristic calculation, then the inherited list of sub-heuristics. Load reads them back in that
 * same order, so the two methods must change together. Structure describes the ensemble as a
 * nested dictionary with one entry per sub-heuristic.
 */
using System.Collections.Generic;
using System.Linq;
using Latino;
using BTermDiscovery;

namespace CrossBeeInterfaces.Heurisitcs
{
    public class EnsembleHeustistic : HeustisticList, IHeurisitc, ISerializable
    {
        public string Name { get; set; }

        public Heuristic HeuristicCalculation { get; set; }

        public EnsembleHeustistic(string name)
        {
            Name = name;
        }

        public EnsembleHeustistic(BinarySerializer reader)
        {
            Load(reader);
        }

        /// <summary>
        /// Declared with new, so a call through a HeustisticList-typed reference runs only the base
        /// list's save.
        /// </summary>
        public new void Save(BinarySerializer writer)
        {
            writer.WriteString(Name);
            HeuristicCalculation.Save(writer);
            base.Save(writer);
        }

        public new void Load(BinarySerializer reader)
        {
            Name = reader.ReadString();
            HeuristicCalculation = new Heuristic(reader);
            base.Load(reader);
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
                    { "subHeuristics", Elements.Select(elem => elem.Structure).ToList() }
                };
            }
        }

        #endregion
    }
}
