/*
 * Scores how strongly two sparse term-weight vectors overlap, and scores one vector against a
 * stored set. Initialize stores the set, and the array-filling GetSimilarity overloads compare
 * against each stored vector through the pairwise GetSimilarity. The pairwise score walks both
 * index lists together and adds a term only for indices present in both, so vectors sharing no
 * index score 0.
 */
using System;
using Latino.Model;
using Latino;

namespace BTermDiscovery
{
    public class BisociationIndex : ISimilarityMulti<SparseVector<double>.ReadOnly>, ISimilarity<SparseVector<double>.ReadOnly>, ISerializable
    {
        SparseVector<double>.ReadOnly[] mVec = null;
        /// <summary>
        /// Exponent applied to each product of matching weights; the default 1/e is the same as a
        /// boosting factor k of e.
        /// </summary>
        double mInvFactorK = 1d/Math.Exp(1);
        int mVecLen = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factorK">boosting factor k</param>
        public BisociationIndex(double factorK)
        {
            this.mInvFactorK = 1d / factorK;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BisociationIndex()
        {
        }

        public void Initialize(SparseVector<double>.ReadOnly[] vec)
        {
            this.mVec = vec;
            this.mVecLen = vec.Length;
        }

        /// <summary>
        /// Before Initialize, mVecLen is 0, so this returns an empty array; slots below iStart stay
        /// 0.
        /// </summary>
        public double[] GetSimilarity(SparseVector<double>.ReadOnly a, int iStart)
        {
            double[] similarities = new double[mVecLen];
            GetSimilarity(a, iStart, similarities);
            return similarities;
        }

        public void GetSimilarity(SparseVector<double>.ReadOnly a, int iStart, double[] similarities)
        {
            if (similarities == null || similarities.Length != mVecLen)
                throw new Exception("Length of list for similarities does not match number of bow vectors");

            // Slots below iStart are not written and keep whatever the caller left in them.
            for (int i = iStart; i < mVecLen; i++)
            {
                similarities[i] = GetSimilarity(a, mVec[i]);
            }
        }

        /// <summary>
        /// Merge walk that needs each vector's indices in ascending order, advancing whichever side
        /// holds the smaller index.
        /// </summary>
        public double GetSimilarity(SparseVector<double>.ReadOnly a, SparseVector<double>.ReadOnly b)
        {
            double dVal = 0;
            int i = 0;
            int j = 0;
            int m = a.Count;
            int n = b.Count;

            if (m == 0 || n == 0) return 0;

            ArrayList<int> idxA = a.Inner.InnerIdx;
            ArrayList<double> datA = a.Inner.InnerDat;
            ArrayList<int> idxB = b.Inner.InnerIdx;
            ArrayList<double> datB = b.Inner.InnerDat;            

            int idxValA = m == 0 ? 0 : idxA[0];
            int idxValB = n == 0 ? 0 : idxB[0];

            // Each shared index adds (wa*wb)^(1/k) scaled by 1 minus the arctangent gap over
            // atan(1). With the default k of e, weights 1 and 1 add 1, while weights 4 and 1 add
            // about 1.66 * 0.31, roughly 0.52, so unequal weights are damped.
            while (true)
            {
                if (idxValA < idxValB)
                {
                    // Compare the index of words
                    // No match; go to the next column of A.                
                    if (++i == m) { break; }
                    idxValA = idxA[i];
                }
                else if (idxValA > idxValB)
                {
                    // Compare the index of words
                    // No match; go to the next column of B.                    
                    if (++j == n) { break; }
                    idxValB = idxB[j];
                }
                else
                {
                    // count values that words, the vector positions, appear all in same vector:
                    dVal += Math.Pow((datA[i] * datB[j]), mInvFactorK) * (1-((Math.Abs(Math.Atan(datA[i]) - Math.Atan(datB[j])) / Math.Atan(1))));
                    
                    // Match!
                    if (++i == m || ++j == n) { break; }
                    // The || stops as soon as either list runs out, so j is not advanced when A
                    // ends first.
                    idxValA = idxA[i];
                    idxValB = idxB[j];
                }
            }

            return dVal;
        }

        /// <summary>
        /// Constructor; used for the deserialization.
        /// </summary>
        /// <param name="reader">Deserializer.</param>
        public BisociationIndex(BinarySerializer reader)
        {
        }

        /// <summary>
        /// Serialization method.
        /// </summary>
        /// <param name="writer">Serializer.</param>
        public void Save(BinarySerializer writer)
        {
        }
    }
}
