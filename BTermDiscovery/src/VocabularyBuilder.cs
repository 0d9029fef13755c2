/*
 * Gives each distinct key a sequential integer id and counts its total occurrences and the number
 * of AddList calls it appeared in. For Int32 or Int64 keys, entries are spread over twice the
 * given number of dictionaries, chosen by key modulo. Locks on each dictionary, each entry and the
 * array let several threads call AddList on one builder. FinalizeAdditionsAndSort then merges
 * everything into one dictionary ordered by count, drops keys below a threshold and renumbers ids
 * from zero, after which vocabulary can be read. Static helpers turn ids into base-62 strings and
 * back, and binary-search the largest collection size that can be allocated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace BTermDiscovery
{
    public class VocabularyBuilder<KeyType>
    {
        /// <summary>
        /// Equals the next id to be handed out, which is the number of ids assigned so far, or the
        /// number kept after finalizing.
        /// </summary>
        public int WordCount { get { return this.id; } }

        /// <summary>
        /// Digit symbols for NumToHash and HashToNum; the base is the string's length, 62.
        /// </summary>
        public static string HashMap = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        public static int HashMapLen = HashMap.Length;
        /// <summary>
        /// Built lazily by HashToNum and indexed by character code, so it has 'z' + 1 entries.
        /// </summary>
        public static int[] HashInvMap;

        private int threads;
        public Dictionary<KeyType, VocWord>[] vocSet;

        /// <summary>
        /// Probes once per closed generic type, since static fields are separate for each KeyType,
        /// and caches the result; 0 means not yet measured.
        /// </summary>
        private static int MaxDictionarySize { get {
            if (maxDictionarySize == 0)
                maxDictionarySize = FindMaxCollectionSize((int size) => { new Dictionary<KeyType, VocWord>(size); }, true);
            return maxDictionarySize;
        } }
        private static int maxDictionarySize = 0;
        /// <summary>
        /// Num is the total occurrences of the key, and NumDoc is the number of AddList calls that
        /// contained it.
        /// </summary>
        public class VocWord
        {
            public int Id;
            public string Word;
            public int Num;
            public int NumDoc;

            public string Hash { get { return NumToHash(Id); } }

            public VocWord(int id, string word, int num, int numDoc) {
                this.Id = id;
                this.Word = word;
                this.Num = num;
                this.NumDoc = numDoc;
            }

            public static implicit operator int(VocWord val) {
                return val.Num;
            }
        }
        /// <summary>
        /// Next id to assign, incremented under lock(vocSet) so ids stay unique across slots.
        /// </summary>
        private int id;

        /// <summary>
        /// Only valid when there is a single partition, which holds when threads was zero or after
        /// FinalizeAdditionsAndSort merged the slots into one.
        /// </summary>
        public Dictionary<KeyType, VocWord> vocabulary
        {
            get
            {
                if (vocSet.Length > 1)
                    throw new Exception("To access vocabulary, it has to be finalized first by FinalizeAdditionsAndSort()");
                return vocSet[0];
            }
        }

        public VocabularyBuilder() : this(0, 0) { }
        /// <summary>
        /// Integer keys get threads * 2 slots, so threads 4 gives 8 dictionaries, each presized to
        /// initialSize / 8; any other key type uses one dictionary.
        /// </summary>
        public VocabularyBuilder(int threads, int initialSize)
        {
            if (typeof(KeyType) == typeof(Int32) || typeof(KeyType) == typeof(Int64)) {
                this.threads = threads * 2;
            }
            else {
                this.threads = 0;
            }

            this.vocSet = new Dictionary<KeyType, VocWord>[this.threads > 0 ? this.threads : 1];
            for (int j = 0; j < this.vocSet.Length; j++) {
                this.vocSet[j] = new Dictionary<KeyType, VocWord>(initialSize / Math.Max(1, this.threads));
            }

    
            this.id = 0;
        }
        /// <summary>
        /// Returns the ids of the distinct keys in the list and returns an empty set for an empty
        /// list. Occurrences are first tallied locally, so each key is merged once and NumDoc grows
        /// by exactly one per call: [3,5,3] adds 2 to key 3's Num and 1 to its NumDoc.
        /// </summary>
        public HashSet<int> AddList(List<KeyType> sentence)
        {
            int localThreads = this.threads;
            bool isSingle = localThreads == 0;
            int blockIndex;

            HashSet<int> vocIds = new HashSet<int>();

            if (sentence.Count == 0)
                return vocIds;

            Dictionary<KeyType, int> localDictionary = new Dictionary<KeyType, int>();
            foreach (KeyType word in sentence)
            {
                int count;
                if (localDictionary.TryGetValue(word, out count))
                {
                    localDictionary[word] = count + 1;
                }
                else
                {
                    localDictionary.Add(word, 1);
                }
            }

            foreach (KeyValuePair<KeyType, int> newPair in localDictionary)
            {
                int newVocId;
                // With 8 slots, key 21 goes to slot 21 % 8 = 5.
                blockIndex = isSingle ? 0 : (int)(Convert.ToInt64((object)newPair.Key) % vocSet.Length);

                VocWord oldVoc;
                bool found;
                // The lookup takes the slot lock too, because another thread may be adding to it.
                lock (vocSet[blockIndex]) { found = vocSet[blockIndex].TryGetValue(newPair.Key, out oldVoc); }
                if (found)
                {
                    lock (oldVoc)
                    {
                        oldVoc.Num += newPair.Value;
                        oldVoc.NumDoc++;
                        vocIds.Add(oldVoc.Id);
                    }
                }
                else
                {
                    // Checks again under the slot lock, because another thread may have added the
                    // key since the first lookup.
                    lock (vocSet[blockIndex])
                    {
                        if (vocSet[blockIndex].TryGetValue(newPair.Key, out oldVoc))
                        {
                            lock (oldVoc)
                            {
                                oldVoc.Num += newPair.Value;
                                oldVoc.NumDoc++;
                                vocIds.Add(oldVoc.Id);
                            }
                        }
                        else
                        {
                            lock (vocSet) { newVocId = this.id++; }
                            vocSet[blockIndex].Add(newPair.Key, new VocWord(newVocId, newPair.Key.ToString(), newPair.Value, 1));
                            vocIds.Add(newVocId);
                        }
                    }
                }
            }

            return vocIds;
        }
        /// <summary>
        /// Ids are reassigned here, so id sets returned by earlier AddList calls refer to the old
        /// numbering. Keys are kept only when NumDoc (or Num, if useNumDoc is false) reaches
        /// minNum.
        /// </summary>
        public void FinalizeAdditionsAndSort(int minNum, bool useNumDoc = true)
        {
            // Builds an empty single dictionary sized to the count of all slots, which it merges.
            Dictionary<KeyType, VocWord> merged = new VocabularyBuilder<KeyType>(0, this.vocSet.Sum(voc => voc.Count)).vocabulary;
            int tempId = 0;
            // The sort key adds 1 - 1/NumDoc, which is under 1, so a higher Num always ranks first
            // and NumDoc only orders ties: Num 5 with NumDoc 4 gives 5.75, ahead of Num 5 with
            // NumDoc 1 at 5.0.
            foreach (KeyValuePair<KeyType, VocWord> pair in this.vocSet.SelectMany(voc => voc).OrderByDescending(elem => elem.Value.Num + (1.0 - 1.0 / elem.Value.NumDoc)))
            {
                if (useNumDoc && pair.Value.NumDoc >= minNum || !useNumDoc && pair.Value.Num >= minNum)
                    merged[pair.Key] = new VocWord(tempId++, pair.Value.Word, pair.Value.Num, pair.Value.NumDoc);
            }
            this.vocSet = new Dictionary<KeyType, VocWord>[] { merged };
            this.id = tempId;
        }

        /// <summary>
        /// domainTermId holds one set of ids per domain in the current numbering. A key is kept if
        /// it is in includeWords, or if it appears in at least minDomainOccurance of those sets and
        /// passes the same minNum threshold as the simpler overload.
        /// </summary>
        public void FinalizeAdditionsAndSort(int minNum, List<HashSet<int>> domainTermId, int minDomainOccurance, HashSet<KeyType> includeWords, bool useNumDoc = true)
        {
            Dictionary<KeyType, VocWord> merged = new VocabularyBuilder<KeyType>(0, this.vocSet.Sum(voc => voc.Count)).vocabulary;
            int numDomains = domainTermId.Count;
            
            int tempId = 0;
            foreach (KeyValuePair<KeyType, VocWord> pair in this.vocSet.SelectMany(voc => voc).OrderByDescending(elem => elem.Value.Num + (1.0 - 1.0 / elem.Value.NumDoc)))
            {
                int domainOccurance = 0;
                for (int i = 0; i < numDomains; i++)
                    if (domainTermId[i].Contains(pair.Value.Id))
                        domainOccurance++;
                if (includeWords.Contains(pair.Key) || domainOccurance >= minDomainOccurance && (useNumDoc && pair.Value.NumDoc >= minNum || !useNumDoc && pair.Value.Num >= minNum))
                    merged[pair.Key] = new VocWord(tempId++, pair.Value.Word, pair.Value.Num, pair.Value.NumDoc);
            }
            this.vocSet = new Dictionary<KeyType, VocWord>[] { merged };
            this.id = tempId;
        }

        /// <summary>
        /// Writes the least significant digit first: 100 = 1 * 62 + 38 gives HashMap[38] then
        /// HashMap[1], so "c1"; 0 gives "0".
        /// </summary>
        public static string NumToHash(int num)
        {
            char[] str = new char[10]; //2^32 / log_2(HashMapLen)
            int i = 0;
            int mod;
            int n = num;
            do
            {
                n = Math.DivRem(n, HashMapLen, out mod);
                str[i] = HashMap[mod];
                i++;
            }
            while (n > 0);

            return new string(str, 0, i);
        }
        /// <summary>
        /// Reverses NumToHash by reading the first character as the lowest digit: "c1" gives 38 + 1
        /// * 62 = 100.
        /// </summary>
        public static int HashToNum(string hash)
        {
            if (HashInvMap == null) {
                HashInvMap = new int[HashMap.Max() + 1];
                for (int i = 0; i < HashMapLen; i++)
                    HashInvMap[HashMap[i]] = i; 
            }
            int len = hash.Length;

            int num = 0;
            int exp = 1;
            for (int i = 0; i < len; i++) {
                num += HashInvMap[hash[i]] * exp;
                exp *= HashMapLen;
            }

            return num;
        }

        /// <summary>
        /// Binary-searches sizes from 0 to int.MaxValue and returns the largest size for which
        /// Initializer did not throw OutOfMemoryException; any other exception propagates.
        /// </summary>
        public static int FindMaxCollectionSize(Action<int> Initializer, bool consoleOut = false) {
            int lowIndex = 0;
            int inclHighIndex = int.MaxValue;
            int result = lowIndex;

            int n;
            do
            {
                // Takes the midpoint from the difference of the bounds, so the sum of two large
                // ints cannot overflow.
                n = lowIndex + (inclHighIndex - lowIndex) / 2;
                if (consoleOut)
                    Program.ConsoleWrite(null, "{0:N0}", n);
                try
                {
                    Initializer(n);
                    result = n;
                    lowIndex = n + 1;
                    if (consoleOut)
                        Program.ConsoleWriteLine(null, " OK");
                }
                catch (OutOfMemoryException)
                {
                    inclHighIndex = n - 1;
                    if (consoleOut)
                        Program.ConsoleWriteLine(null, " FAIL");
                }
            } while (inclHighIndex >= lowIndex);

            if (consoleOut)
                Program.ConsoleWriteLine(null, "Size is {0:N0}", result);

            return result;
        }
    }
}
