/*
 * Computes the element-by-element product and minimum of two sparse double vectors by walking both
 * index lists together in one pass, like a merge. The two methods share the same loop and differ
 * only in how a matched pair of values is combined. Only indices stored in both inputs appear in
 * the result, so a = {1:2, 4:3} and b = {4:5, 7:1} give a product of {4:15} and a minimum of
 * {4:3}.
 */
using System;

using Latino;

namespace BTermDiscovery
{
    /// <summary>
    /// Extension methods for Latino .NET library
    /// </summary>
    internal class LatinoExtensions
    {
        /// <summary>
        /// Returns the element by element product of 'a' and 'b'
        /// </summary>
        /// <param name="a">Sparse vector</param>
        /// <param name="b">Sparse vector</param>
        /// <returns>Element by element product of 'a' and 'b'</returns>
        public static SparseVector<double> GetProdVec(SparseVector<double>.ReadOnly a, SparseVector<double>.ReadOnly b)
        {
            SparseVector<double> prod = new SparseVector<double>();

            int idxA = 0, idxB = 0, countA = a.Count, countB = b.Count;

            // With no stored entries there can be no shared index, and this check also keeps the
            // reads of element 0 below in range.
            if (countA == 0 || countB == 0) return prod;

            // Reads the stored index and value lists directly; the inputs are only read.
            ArrayList<int> innerIdxA = a.Inner.InnerIdx;
            ArrayList<double> innerDatA = a.Inner.InnerDat;
            ArrayList<int> innerIdxB = b.Inner.InnerIdx;
            ArrayList<double> innerDatB = b.Inner.InnerDat;

            int index1 = innerIdxA[0];
            int index2 = innerIdxB[0];

            while (true)
            {
                // The walk relies on both index lists rising, so a smaller index cannot appear
                // later in the other vector and can be skipped.
                if (index1 < index2)
                {
                    if (++idxA == countA) break;
                    index1 = innerIdxA[idxA];
                }
                else if (index1 > index2)
                {
                    if (++idxB == countB) break;

                    index2 = innerIdxB[idxB];
                }
                else
                {
                    // Matches arrive in rising index order, so appending straight to the inner
                    // lists keeps the result sorted.
                    prod.InnerIdx.Add(index1);
                    prod.InnerDat.Add(innerDatA[idxA] * innerDatB[idxB]);

                    // Short-circuiting leaves idxB unadvanced when a runs out, which is harmless
                    // because the loop ends.
                    if (++idxA == countA || ++idxB == countB) break;

                    index1 = innerIdxA[idxA];
                    index2 = innerIdxB[idxB];
                }
            }

            return prod;
        }

        /// <summary>
        /// Returns the element by element minimum of 'a' and 'b'
        /// </summary>
        /// <param name="a">Sparse vector</param>
        /// <param name="b">Sparse vector</param>
        /// <returns>Element by element minimum of 'a' and 'b'</returns>
        public static SparseVector<double> GetMinCompVec(SparseVector<double>.ReadOnly a, SparseVector<double>.ReadOnly b)
        {
            SparseVector<double> min = new SparseVector<double>();

            int idxA = 0, idxB = 0, countA = a.Count, countB = b.Count;

            if (countA == 0 || countB == 0) return min;

            ArrayList<int> innerIdxA = a.Inner.InnerIdx;
            ArrayList<double> innerDatA = a.Inner.InnerDat;
            ArrayList<int> innerIdxB = b.Inner.InnerIdx;
            ArrayList<double> innerDatB = b.Inner.InnerDat;

            int index1 = innerIdxA[0];
            int index2 = innerIdxB[0];

            while (true)
            {
                if (index1 < index2)
                {
                    if (++idxA == countA) break;
                    index1 = innerIdxA[idxA];
                }
                else if (index1 > index2)
                {
                    if (++idxB == countB) break;

                    index2 = innerIdxB[idxB];
                }
                else
                {
                    min.InnerIdx.Add(index1);
                    // Same merge as the product; only the combining step differs.
                    min.InnerDat.Add(Math.Min(innerDatA[idxA], innerDatB[idxB]));

                    if (++idxA == countA || ++idxB == countB) break;

                    index1 = innerIdxA[idxA];
                    index2 = innerIdxB[idxB];
                }
            }

            return min;
        }
    }
}
