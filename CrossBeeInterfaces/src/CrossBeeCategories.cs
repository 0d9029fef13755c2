/*
 * Defines the CrossBee widget category, marked as a top category, with five nested subcategories.
 * Each category sets its Uid, Name and Order in its constructor. Each subcategory's Uid begins
 * with '#', and their Order values run from 1 to 5.
 */
using SmoothInterfaces.Attributes;

namespace CrossBeeInterfaces.CrossBeeCategories
{
    /// <summary>
    /// Widget categories of the CrossBee package.
    /// </summary>
    [IntfTopCategory]
    public class CrossBee : IntfCategory
    {
        /// <summary>
        /// The top category's Uid is a fixed GUID string, and its Order is 1.
        /// </summary>
        public CrossBee() { Uid = "9a2b7c3e-cbee-4d1e-9d5f-0c4a1f7e2b10"; Name = "CrossBee"; Order = 1; }

        /// <summary>
        /// The nested classes are the subcategories, numbered through Order 1 to 5 in the order
        /// they are declared.
        /// </summary>
        public class HeuristicsSpec : IntfCategory
        {
            public HeuristicsSpec() { Uid = "#heuristicsSpec"; Name = "Heuristics Specification"; Order = 1; }
        }

        public class Outliers : IntfCategory
        {
            public Outliers() { Uid = "#outliers"; Name = "Outliers"; Order = 2; }
        }

        public class HeuristicCalculation : IntfCategory
        {
            public HeuristicCalculation() { Uid = "#heuristicCalculation"; Name = "Heuristic Calculation"; Order = 3; }
        }

        public class TermRankingAndExploration : IntfCategory
        {
            public TermRankingAndExploration() { Uid = "#termRankingAndExploration"; Name = "Term Ranking and Exploration"; Order = 4; }
        }

        public class Evaluation : IntfCategory
        {
            public Evaluation() { Uid = "#evaluation"; Name = "Evaluation"; Order = 5; }
        }
    }
}
