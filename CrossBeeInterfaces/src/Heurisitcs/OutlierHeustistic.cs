/*
 * Describes a heuristic by a name, a Relative flag and a map from int keys to double weights. The
 * scores themselves live in the optional HeuristicCalculation. Save writes the name, the flag, the
 * pair count, each key/value pair, and then a presence flag followed by the calculation only when
 * it is set. The reader constructor reads in exactly that order, so the two must change together.
 */
using System.Collections.Generic;
using System.Linq;
using Latino;
using BTermDiscovery;

namespace CrossBeeInterfaces.Heurisitcs
{
    /// <summary>
    /// Heuristic that scores terms by their (relative) frequency in the given weighted outlier documents.
    /// </summary>
    public class OutlierHeustistic : IHeurisitc, ISerializable
    {
        public string Name { get; set; }
        public bool Relative { get; set; }
        public Dictionary<int, double> DocOutlierWeighted { get; set; }

        public Heuristic HeuristicCalculation { get; set; }

        public OutlierHeustistic(string name, bool relative, ICollection<KeyValuePair<int, double>> docOutlierWeighted)
        {
            Name = name;
            Relative = relative;
            // ToDictionary copies the pairs into a new dictionary, so later changes to the
            // caller's collection do not show here. A key given twice throws.
            DocOutlierWeighted = docOutlierWeighted.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        public OutlierHeustistic(BinarySerializer reader)
        {
            Name = reader.ReadString();
            Relative = reader.ReadBool();
            DocOutlierWeighted = new Dictionary<int, double>();
            // The count read here is the one Save writes. C# evaluates arguments left to right, so
            // on the next line each key is read before its value, matching the write order.
            int count = reader.ReadInt();
            for (int i = 0; i < count; i++)
                DocOutlierWeighted.Add(reader.ReadInt(), reader.ReadDouble());
            // Save writes false and nothing more when HeuristicCalculation is null, so the
            // Heuristic reader runs only when true was stored.
            if (reader.ReadBool())
                HeuristicCalculation = new Heuristic(reader);
        }

        public void Save(BinarySerializer writer)
        {
            writer.WriteString(Name);
            writer.WriteBool(Relative);
            writer.WriteInt(DocOutlierWeighted.Count);
            foreach (var kvp in DocOutlierWeighted)
            {
                writer.WriteInt(kvp.Key);
                writer.WriteDouble(kvp.Value);
            }
            // This presence flag lets a heuristic that was never applied round-trip with a null
            // calculation.
            writer.WriteBool(HeuristicCalculation != null);
            if (HeuristicCalculation != null)
                HeuristicCalculation.Save(writer);
        }

        public Dictionary<string, object> Structure
        {
            get
            {
                // documents is the live dictionary, not a copy, so changing it through the
                // returned structure changes this heuristic.
                return new Dictionary<string, object>
                {
                    { "type", GetType().Name },
                    { "name", Name },
                    { "relative", Relative },
                    { "documents", DocOutlierWeighted }
                };
            }
        }
    }
}
