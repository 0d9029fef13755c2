using System.Collections.Generic;
using Latino;

namespace CrossBeeInterfaces.Heurisitcs
{
    /// <summary>
    /// A list of heuristics; saved as the count followed by each element as an object.
    /// </summary>
    public class HeustisticList
    {
        public List<IHeurisitc> Elements { get; } = new List<IHeurisitc>();

        public void Save(BinarySerializer writer)
        {
            writer.WriteInt(Elements.Count);
            foreach (var element in Elements)
                writer.WriteObject((ISerializable)element);
        }

        public void Load(BinarySerializer reader)
        {
            Elements.Clear();
            int count = reader.ReadInt();
            for (int i = 0; i < count; i++)
                Elements.Add(reader.ReadObject<IHeurisitc>());
        }
    }

    /// <summary>
    /// The heuristics that flow between the widgets.
    /// </summary>
    public class Heuristics : HeustisticList, ISerializable
    {
        public Heuristics()
        {
        }

        public Heuristics(IHeurisitc heurisitc)
        {
            Elements.Add(heurisitc);
        }

        public Heuristics(IEnumerable<IHeurisitc> heurisitcs)
        {
            Elements.AddRange(heurisitcs);
        }

        public Heuristics(BinarySerializer reader)
        {
            Load(reader);
        }
    }
}
