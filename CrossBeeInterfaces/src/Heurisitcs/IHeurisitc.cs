using System.Collections.Generic;
using BTermDiscovery;

namespace CrossBeeInterfaces.Heurisitcs
{
    /// <summary>
    /// A heuristic as the widgets pass it around: its name, its structure and, once applied, its scores.
    /// </summary>
    public interface IHeurisitc
    {
        string Name { get; set; }
        Dictionary<string, object> Structure { get; }
        Heuristic HeuristicCalculation { get; set; }
    }
}
