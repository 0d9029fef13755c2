// Stand-in for the LATINO library (namespace Latino): collections, sparse vectors and binary
// serialization, with only the members the parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Latino
{
    public interface ISerializable
    {
        void Save(BinarySerializer writer);
    }

    public class ArrayList<T> : List<T>
    {
        public ArrayList() { }
        public ArrayList(IEnumerable<T> items) : base(items) { }

        public class ReadOnly : IEnumerable<T>
        {
            private readonly ArrayList<T> mList;
            public ReadOnly(ArrayList<T> list) { mList = list; }
            public int Count { get { return mList.Count; } }
            public T this[int index] { get { return mList[index]; } }
            public ArrayList<T> GetWritableCopy() { return new ArrayList<T>(mList); }
            public IEnumerator<T> GetEnumerator() { return mList.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        /// <summary>Copies the list and every element that can be deep-cloned.</summary>
        public ArrayList<T> DeepClone()
        {
            return new ArrayList<T>(this.Select(item => Utils.Clone(item)));
        }
    }

    public class Set<T> : HashSet<T>
    {
        public Set() { }
        public Set(IEnumerable<T> items) : base(items) { }

        public class ReadOnly
        {
            private readonly Set<T> mSet;
            public ReadOnly(Set<T> set) { mSet = set; }
            public bool Contains(T item) { return mSet.Contains(item); }
            public int Count { get { return mSet.Count; } }
        }

        public static implicit operator ReadOnly(Set<T> set)
        {
            return set == null ? null : new ReadOnly(set);
        }
    }

    public class Pair<T1, T2>
    {
        public T1 First;
        public T2 Second;
        public Pair() { }
        public Pair(T1 first, T2 second) { First = first; Second = second; }
    }

    public struct IdxDat<T>
    {
        public IdxDat(int idx, T dat) { Idx = idx; Dat = dat; }
        public int Idx { get; }
        public T Dat { get; }
    }

    /// <summary>Sparse vector: index/value pairs kept sorted by index.</summary>
    public class SparseVector<T> : IEnumerable<IdxDat<T>>, ISerializable, ICloneable
    {
        private ArrayList<int> mIdx = new ArrayList<int>();
        private ArrayList<T> mDat = new ArrayList<T>();

        public SparseVector() { }

        public SparseVector(IEnumerable<IdxDat<T>> items)
        {
            foreach (var item in items.OrderBy(i => i.Idx)) { mIdx.Add(item.Idx); mDat.Add(item.Dat); }
        }

        public SparseVector(BinarySerializer reader)
        {
            int n = reader.ReadInt();
            for (int i = 0; i < n; i++) { mIdx.Add(reader.ReadInt()); mDat.Add((T)reader.ReadValue(typeof(T))); }
        }

        public void Save(BinarySerializer writer)
        {
            writer.WriteInt(mIdx.Count);
            for (int i = 0; i < mIdx.Count; i++) { writer.WriteInt(mIdx[i]); writer.WriteValue(mDat[i]); }
        }

        public ArrayList<int> InnerIdx { get { return mIdx; } }
        public ArrayList<T> InnerDat { get { return mDat; } }
        public int Count { get { return mIdx.Count; } }
        public int LastNonEmptyIndex { get { return mIdx.Count == 0 ? -1 : mIdx[mIdx.Count - 1]; } }

        public T this[int index]
        {
            get
            {
                int pos = mIdx.BinarySearch(index);
                if (pos < 0) throw new KeyNotFoundException("No value at index " + index);
                return mDat[pos];
            }
            set
            {
                int pos = mIdx.BinarySearch(index);
                if (pos >= 0) mDat[pos] = value;
                else { mIdx.Insert(~pos, index); mDat.Insert(~pos, value); }
            }
        }

        public bool ContainsAt(int index) { return mIdx.BinarySearch(index) >= 0; }

        public T TryGet(int index, T defaultValue)
        {
            int pos = mIdx.BinarySearch(index);
            return pos >= 0 ? mDat[pos] : defaultValue;
        }

        public SparseVector<T> Clone()
        {
            var clone = new SparseVector<T>();
            clone.mIdx.AddRange(mIdx);
            clone.mDat.AddRange(mDat);
            return clone;
        }

        object ICloneable.Clone() { return Clone(); }

        public IEnumerator<IdxDat<T>> GetEnumerator()
        {
            for (int i = 0; i < mIdx.Count; i++) yield return new IdxDat<T>(mIdx[i], mDat[i]);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public class ReadOnly : IEnumerable<IdxDat<T>>
        {
            public ReadOnly(SparseVector<T> vec) { Inner = vec; }
            public SparseVector<T> Inner { get; }
            public int Count { get { return Inner.Count; } }
            public T this[int index] { get { return Inner[index]; } }
            public T TryGet(int index, T defaultValue) { return Inner.TryGet(index, defaultValue); }
            public IEnumerator<IdxDat<T>> GetEnumerator() { return Inner.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public static implicit operator ReadOnly(SparseVector<T> vec)
        {
            return vec == null ? null : new ReadOnly(vec);
        }
    }

    internal static class Utils
    {
        public static T Clone<T>(T item)
        {
            object o = item;
            return o is ICloneable c ? (T)c.Clone() : item;
        }
    }

    /// <summary>Binary reader and writer over a stream.</summary>
    public class BinarySerializer
    {
        private readonly BinaryWriter mWriter;
        private readonly BinaryReader mReader;

        public BinarySerializer(Stream stream)
        {
            Stream = stream;
            if (stream.CanWrite) mWriter = new BinaryWriter(stream, Encoding.UTF8, true);
            if (stream.CanRead) mReader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public Stream Stream { get; }

        public void WriteBool(bool val) { mWriter.Write(val); mWriter.Flush(); }
        public void WriteInt(int val) { mWriter.Write(val); mWriter.Flush(); }
        public void WriteDouble(double val) { mWriter.Write(val); mWriter.Flush(); }
        public void WriteString(string val)
        {
            mWriter.Write(val != null);
            if (val != null) mWriter.Write(val);
            mWriter.Flush();
        }

        public bool ReadBool() { return mReader.ReadBoolean(); }
        public int ReadInt() { return mReader.ReadInt32(); }
        public double ReadDouble() { return mReader.ReadDouble(); }
        public string ReadString() { return mReader.ReadBoolean() ? mReader.ReadString() : null; }

        internal void WriteValue(object val)
        {
            if (val is bool b) WriteBool(b);
            else if (val is int i) WriteInt(i);
            else if (val is double d) WriteDouble(d);
            else if (val is string s) WriteString(s);
            else if (val == null) WriteString(null);
            else throw new ArgumentException("Cannot serialize type " + val.GetType());
        }

        internal object ReadValue(Type type)
        {
            if (type == typeof(bool)) return ReadBool();
            if (type == typeof(int)) return ReadInt();
            if (type == typeof(double)) return ReadDouble();
            if (type == typeof(string)) return ReadString();
            throw new ArgumentException("Cannot deserialize type " + type);
        }

        /// <summary>Writes the object's type name and its own Save output (null allowed).</summary>
        public void WriteObject(ISerializable obj)
        {
            WriteString(obj == null ? null : obj.GetType().FullName);
            if (obj != null) obj.Save(this);
        }

        /// <summary>Reads an object written by WriteObject through its BinarySerializer constructor.</summary>
        public T ReadObject<T>()
        {
            string typeName = ReadString();
            if (typeName == null) return default(T);
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? Type.GetType(typeName, true);
            return (T)Activator.CreateInstance(type, this);
        }
    }
}
