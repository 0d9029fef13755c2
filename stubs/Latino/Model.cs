// Stand-in for the LATINO library (namespace Latino.Model): datasets, similarities, centroids,
// k-means clustering and one nearest-centroid classifier, with only the members the parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Latino.Model
{
    public interface ISimilarity<T>
    {
        double GetSimilarity(T a, T b);
    }

    public interface ISimilarityMulti<T>
    {
        void Initialize(T[] vec);
        double[] GetSimilarity(T a, int iStart);
    }

    public class DotProductSimilarity : ISimilarity<SparseVector<double>.ReadOnly>
    {
        public double GetSimilarity(SparseVector<double>.ReadOnly a, SparseVector<double>.ReadOnly b)
        {
            return ModelUtils.Dot(a.Inner, b.Inner);
        }
    }

    public class CosineSimilarity : ISimilarity<SparseVector<double>.ReadOnly>
    {
        public double GetSimilarity(SparseVector<double>.ReadOnly a, SparseVector<double>.ReadOnly b)
        {
            double lenA = Math.Sqrt(ModelUtils.Dot(a.Inner, a.Inner));
            double lenB = Math.Sqrt(ModelUtils.Dot(b.Inner, b.Inner));
            if (lenA == 0 || lenB == 0) return 0;
            return ModelUtils.Dot(a.Inner, b.Inner) / (lenA * lenB);
        }
    }

    public enum CentroidType
    {
        Sum,
        Avg,
        NrmL2
    }

    public static class ModelUtils
    {
        internal static double Dot(SparseVector<double> a, SparseVector<double> b)
        {
            double sum = 0;
            int i = 0, j = 0;
            var ia = a.InnerIdx; var ib = b.InnerIdx;
            while (i < ia.Count && j < ib.Count)
            {
                if (ia[i] < ib[j]) i++;
                else if (ia[i] > ib[j]) j++;
                else sum += a.InnerDat[i++] * b.InnerDat[j++];
            }
            return sum;
        }

        public static SparseVector<double> ComputeCentroid(IEnumerable<SparseVector<double>> vectors, CentroidType type)
        {
            var sum = new Dictionary<int, double>();
            int count = 0;
            foreach (var vec in vectors)
            {
                count++;
                foreach (var item in vec)
                {
                    double val;
                    sum.TryGetValue(item.Idx, out val);
                    sum[item.Idx] = val + item.Dat;
                }
            }
            var centroid = new SparseVector<double>(sum.Select(kv => new IdxDat<double>(kv.Key, kv.Value)));
            double factor = 1;
            if (type == CentroidType.Avg && count > 0) factor = 1.0 / count;
            if (type == CentroidType.NrmL2)
            {
                double len = Math.Sqrt(Dot(centroid, centroid));
                if (len > 0) factor = 1.0 / len;
            }
            for (int i = 0; i < centroid.InnerDat.Count; i++) centroid.InnerDat[i] *= factor;
            return centroid;
        }

        public static SparseVector<double> ComputeCentroid(IEnumerable<int> items, UnlabeledDataset<SparseVector<double>> dataset, CentroidType type)
        {
            return ComputeCentroid(items.Select(i => dataset[i]), type);
        }
    }

    public class UnlabeledDataset<T> : IEnumerable<T>
    {
        private readonly ArrayList<T> mItems;
        public UnlabeledDataset() { mItems = new ArrayList<T>(); }
        public UnlabeledDataset(IEnumerable<T> items) { mItems = new ArrayList<T>(items); }
        public int Count { get { return mItems.Count; } }
        public T this[int index] { get { return mItems[index]; } }
        public void Add(T item) { mItems.Add(item); }
        public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A labelled dataset of any example type, as a classifier receives it.</summary>
    public interface ILabeledDataset<L> : IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
    }

    public class LabeledExample<L, E>
    {
        public LabeledExample(L label, E example) { Label = label; Example = example; }
        public L Label { get; }
        public E Example { get; }
    }

    public class LabeledDataset<L, E> : ILabeledDataset<L>, IEnumerable<LabeledExample<L, E>>
    {
        private readonly ArrayList<LabeledExample<L, E>> mItems = new ArrayList<LabeledExample<L, E>>();
        public LabeledDataset() { }
        public LabeledDataset(IEnumerable<LabeledExample<L, E>> items) { mItems.AddRange(items); }
        public int Count { get { return mItems.Count; } }
        public LabeledExample<L, E> this[int index] { get { return mItems[index]; } }
        object ILabeledDataset<L>.this[int index] { get { return mItems[index]; } }
        public void Add(LabeledExample<L, E> example) { mItems.Add(example); }
        public void Add(L label, E example) { mItems.Add(new LabeledExample<L, E>(label, example)); }

        /// <summary>Converts the examples into the given type (SparseVector&lt;double&gt; or BinaryVector).</summary>
        public ILabeledDataset<L> ConvertDataset(Type outType, bool move)
        {
            if (outType == typeof(E)) return move ? this : new LabeledDataset<L, E>(mItems);
            if (outType == typeof(BinaryVector))
                return new LabeledDataset<L, BinaryVector>(mItems.Select(ex => new LabeledExample<L, BinaryVector>(ex.Label, BinaryVector.From(ex.Example))));
            if (outType == typeof(SparseVector<double>))
                return new LabeledDataset<L, SparseVector<double>>(mItems.Select(ex => new LabeledExample<L, SparseVector<double>>(ex.Label, BinaryVector.ToSparse(ex.Example))));
            throw new ArgumentException("Cannot convert dataset to " + outType);
        }

        public IEnumerator<LabeledExample<L, E>> GetEnumerator() { return mItems.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Set of indexes whose value is 1.</summary>
    public class BinaryVector : Set<int>
    {
        internal static BinaryVector From(object example)
        {
            var bv = new BinaryVector();
            if (example is SparseVector<double> sv)
                foreach (var item in sv) { if (item.Dat != 0) bv.Add(item.Idx); }
            else if (example is BinaryVector b) bv.UnionWith(b);
            return bv;
        }

        internal static SparseVector<double> ToSparse(object example)
        {
            if (example is SparseVector<double> sv) return sv;
            return new SparseVector<double>(((BinaryVector)example).Select(i => new IdxDat<double>(i, 1)));
        }
    }

    public class Prediction<L>
    {
        public Prediction(IEnumerable<KeyValuePair<double, L>> scores)
        {
            Scores = scores.OrderByDescending(s => s.Key).ToList();
        }
        public List<KeyValuePair<double, L>> Scores { get; }
        public L BestClassLabel { get { return Scores.Count == 0 ? default(L) : Scores[0].Value; } }
    }

    public interface IModel<L>
    {
        Type RequiredExampleType { get; }
        void Train(ILabeledDataset<L> dataset);
        Prediction<L> Predict(object example);
    }

    /// <summary>Classifier that assigns the label whose L2-normalized centroid is most cosine-similar.</summary>
    public class CentroidClassifier : IModel<string>, ISerializable
    {
        private Dictionary<string, SparseVector<double>> mCentroids = new Dictionary<string, SparseVector<double>>();

        public CentroidClassifier() { }

        public CentroidClassifier(BinarySerializer reader)
        {
            int n = reader.ReadInt();
            for (int i = 0; i < n; i++) mCentroids[reader.ReadString()] = new SparseVector<double>(reader);
        }

        public void Save(BinarySerializer writer)
        {
            writer.WriteInt(mCentroids.Count);
            foreach (var kv in mCentroids) { writer.WriteString(kv.Key); kv.Value.Save(writer); }
        }

        public Type RequiredExampleType { get { return typeof(SparseVector<double>); } }

        public void Train(ILabeledDataset<string> dataset)
        {
            mCentroids = ((IEnumerable<LabeledExample<string, SparseVector<double>>>)dataset)
                .GroupBy(ex => ex.Label)
                .ToDictionary(g => g.Key, g => ModelUtils.ComputeCentroid(g.Select(ex => ex.Example), CentroidType.NrmL2));
        }

        public Prediction<string> Predict(object example)
        {
            var sim = new CosineSimilarity();
            var vec = BinaryVector.ToSparse(example);
            return new Prediction<string>(mCentroids.Select(kv => new KeyValuePair<double, string>(sim.GetSimilarity(kv.Value, vec), kv.Key)));
        }
    }

    public class Cluster
    {
        public Set<int> Items { get; } = new Set<int>();

        public SparseVector<double> ComputeCentroid(UnlabeledDataset<SparseVector<double>> dataset, CentroidType type)
        {
            return ModelUtils.ComputeCentroid(Items, dataset, type);
        }
    }

    public class ClusteringResult
    {
        public ArrayList<Cluster> Roots { get; } = new ArrayList<Cluster>();
    }

    /// <summary>k-means over L2-normalized sparse vectors with cosine similarity; best of Trials runs.</summary>
    public class KMeansClusteringFast
    {
        private readonly int mK;
        public KMeansClusteringFast(int k) { mK = k; }
        public int Trials { get; set; } = 1;
        public double Eps { get; set; } = 0.0005;
        public Random Random { get; set; } = new Random(1);

        public ClusteringResult Cluster(UnlabeledDataset<SparseVector<double>> dataset)
        {
            var sim = new CosineSimilarity();
            int n = dataset.Count, k = Math.Min(mK, n);
            int[] best = null;
            double bestQuality = double.MinValue;
            for (int trial = 0; trial < Math.Max(1, Trials); trial++)
            {
                var centroids = Enumerable.Range(0, n).OrderBy(i => Random.Next()).Take(k)
                    .Select(i => ModelUtils.ComputeCentroid(new[] { dataset[i] }, CentroidType.NrmL2)).ToList();
                var assign = new int[n];
                double quality = double.MinValue;
                while (true)
                {
                    double newQuality = 0;
                    for (int i = 0; i < n; i++)
                    {
                        int bestC = 0; double bestSim = double.MinValue;
                        for (int c = 0; c < k; c++)
                        {
                            double s = sim.GetSimilarity(dataset[i], centroids[c]);
                            if (s > bestSim) { bestSim = s; bestC = c; }
                        }
                        assign[i] = bestC; newQuality += bestSim;
                    }
                    newQuality /= Math.Max(1, n);
                    for (int c = 0; c < k; c++)
                    {
                        var items = Enumerable.Range(0, n).Where(i => assign[i] == c).ToList();
                        if (items.Count > 0) centroids[c] = ModelUtils.ComputeCentroid(items, dataset, CentroidType.NrmL2);
                    }
                    if (newQuality - quality <= Eps) { quality = newQuality; break; }
                    quality = newQuality;
                }
                if (quality > bestQuality) { bestQuality = quality; best = assign; }
            }
            var result = new ClusteringResult();
            for (int c = 0; c < k; c++) result.Roots.Add(new Cluster());
            for (int i = 0; i < n; i++) result.Roots[best[i]].Items.Add(i);
            return result;
        }
    }
}
