using System;
using System.Collections.Generic;
using System.Linq;
using Latino;

namespace BTermDiscovery
{
    /// <summary>
    /// The term space of a bag-of-words space: one vector per term over the documents that hold it.
    /// </summary>
    public class KindOfBowSpace
    {
        public enum WordWeighting
        {
            TFIDF,
            Binary
        }

        public ArrayList<SparseVector<double>> BowVectors { get; private set; }

        /// <param name="bowVectors">document vectors</param>
        /// <param name="docIds">document ids</param>
        /// <param name="terms">terms of the space</param>
        /// <param name="values">when given, the values are taken from these document vectors</param>
        public KindOfBowSpace(ArrayList<SparseVector<double>> bowVectors, string[] docIds, string[] terms, ArrayList<SparseVector<double>> values)
        {
            BowVectors = new ArrayList<SparseVector<double>>(terms.Select(t => new SparseVector<double>()));
            for (int docId = 0; docId < bowVectors.Count; docId++)
                foreach (var item in bowVectors[docId])
                    BowVectors[item.Idx][docId] = values == null ? item.Dat : values[docId].TryGet(item.Idx, 0);
        }

        public static void RecalcWeight(ArrayList<SparseVector<double>> vectors, WordWeighting weighting)
        {
            var docFreq = new Dictionary<int, int>();
            foreach (var vec in vectors)
                foreach (var item in vec)
                    docFreq[item.Idx] = (docFreq.ContainsKey(item.Idx) ? docFreq[item.Idx] : 0) + 1;
            foreach (var vec in vectors)
                for (int i = 0; i < vec.Count; i++)
                    vec.InnerDat[i] = weighting == WordWeighting.Binary ? 1.0
                        : vec.InnerDat[i] * Math.Log((double)vectors.Count / docFreq[vec.InnerIdx[i]]);
        }

        public static void Normalize(ArrayList<SparseVector<double>> vectors)
        {
            foreach (var vec in vectors)
            {
                double len = Math.Sqrt(vec.InnerDat.Sum(d => d * d));
                if (len > 0)
                    for (int i = 0; i < vec.Count; i++)
                        vec.InnerDat[i] /= len;
            }
        }
    }
}
