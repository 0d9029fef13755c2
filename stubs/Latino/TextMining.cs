// Stand-in for the LATINO library (namespace Latino.TextMining): tokenizers, English stop words,
// stemmer and lemmatizer, and the bag-of-words space, with only the members the parts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Latino.Model;

namespace Latino.TextMining
{
    /// <summary>
    /// Only English is defined here, while LATINO's Language enum lists many languages.
    /// </summary>
    public enum Language
    {
        English
    }

    public enum WordWeightType
    {
        TermFreq,
        TfIdf
    }

    public enum TokenizerFilter
    {
        None,
        AlphabeticNumericUnderscore
    }

    public interface ITokenizer
    {
        IEnumerable<string> GetTokens(string text);
    }

    public interface IStemmer
    {
        string GetStem(string word);
    }

    public class RegexTokenizer : ITokenizer
    {
        public string TokenRegex { get; set; } = @"\w+";

        public IEnumerable<string> GetTokens(string text)
        {
            return Regex.Matches(text, TokenRegex).Cast<Match>().Select(m => m.Value);
        }
    }

    /// <summary>Splits at every character that is not a letter, a digit (or, with the filter, an underscore).</summary>
    public class UnicodeTokenizer : ITokenizer
    {
        public int MinTokenLen { get; set; } = 1;
        public TokenizerFilter Filter { get; set; }

        public IEnumerable<string> GetTokens(string text)
        {
            var pattern = Filter == TokenizerFilter.AlphabeticNumericUnderscore ? @"[\p{L}\p{Nd}_]+" : @"[\p{L}\p{Nd}]+";
            return Regex.Matches(text, pattern).Cast<Match>().Select(m => m.Value).Where(t => t.Length >= MinTokenLen);
        }
    }

    /// <summary>English suffix-stripping stemmer (the steps of Porter's algorithm).</summary>
    public class Stemmer : IStemmer
    {
        /// <summary>
        /// The language argument is ignored, so every word goes through the English suffix rules
        /// below; LATINO's Stemmer chooses its rules by the language it is given.
        /// </summary>
        public Stemmer(Language language) { }

        static bool Cons(string w, int i)
        {
            char c = w[i];
            if ("aeiou".IndexOf(c) >= 0) return false;
            if (c == 'y') return i == 0 || !Cons(w, i - 1);
            return true;
        }

        // number of vowel-consonant sequences in the stem w[0..len)
        static int Measure(string w, int len)
        {
            int m = 0, i = 0;
            while (i < len && Cons(w, i)) i++;
            while (i < len)
            {
                while (i < len && !Cons(w, i)) i++;
                if (i >= len) break;
                while (i < len && Cons(w, i)) i++;
                m++;
            }
            return m;
        }

        static bool HasVowel(string w, int len)
        {
            for (int i = 0; i < len; i++) if (!Cons(w, i)) return true;
            return false;
        }

        static bool DoubleCons(string w, int len)
        {
            return len >= 2 && w[len - 1] == w[len - 2] && Cons(w, len - 1);
        }

        static bool Cvc(string w, int len)
        {
            if (len < 3 || !Cons(w, len - 1) || Cons(w, len - 2) || !Cons(w, len - 3)) return false;
            return "wxy".IndexOf(w[len - 1]) < 0;
        }

        static bool Replace(ref string w, string suffix, string repl, int minM)
        {
            if (!w.EndsWith(suffix)) return false;
            int stem = w.Length - suffix.Length;
            if (Measure(w, stem) > minM) w = w.Substring(0, stem) + repl;
            return true;
        }

        static readonly string[][] Step2 = {
            new[] {"ational","ate"}, new[] {"tional","tion"}, new[] {"enci","ence"}, new[] {"anci","ance"}, new[] {"izer","ize"},
            new[] {"bli","ble"}, new[] {"alli","al"}, new[] {"entli","ent"}, new[] {"eli","e"}, new[] {"ousli","ous"},
            new[] {"ization","ize"}, new[] {"ation","ate"}, new[] {"ator","ate"}, new[] {"alism","al"}, new[] {"iveness","ive"},
            new[] {"fulness","ful"}, new[] {"ousness","ous"}, new[] {"aliti","al"}, new[] {"iviti","ive"}, new[] {"biliti","ble"}, new[] {"logi","log"} };
        static readonly string[][] Step3 = {
            new[] {"icate","ic"}, new[] {"ative",""}, new[] {"alize","al"}, new[] {"iciti","ic"}, new[] {"ical","ic"}, new[] {"ful",""}, new[] {"ness",""} };
        static readonly string[] Step4 = { "al","ance","ence","er","ic","able","ible","ant","ement","ment","ent","ion","ou","ism","ate","iti","ous","ive","ize" };

        public string GetStem(string word)
        {
            string w = word.ToLower(CultureInfo.InvariantCulture);
            if (w.Length <= 2) return w;
            // step 1a
            if (w.EndsWith("sses")) w = w.Substring(0, w.Length - 2);
            else if (w.EndsWith("ies")) w = w.Substring(0, w.Length - 2);
            else if (!w.EndsWith("ss") && w.EndsWith("s")) w = w.Substring(0, w.Length - 1);
            // step 1b
            bool extra = false;
            if (w.EndsWith("eed")) { if (Measure(w, w.Length - 3) > 0) w = w.Substring(0, w.Length - 1); }
            else if (w.EndsWith("ed") && HasVowel(w, w.Length - 2)) { w = w.Substring(0, w.Length - 2); extra = true; }
            else if (w.EndsWith("ing") && HasVowel(w, w.Length - 3)) { w = w.Substring(0, w.Length - 3); extra = true; }
            if (extra)
            {
                if (w.EndsWith("at") || w.EndsWith("bl") || w.EndsWith("iz")) w += "e";
                else if (DoubleCons(w, w.Length) && "lsz".IndexOf(w[w.Length - 1]) < 0) w = w.Substring(0, w.Length - 1);
                else if (Measure(w, w.Length) == 1 && Cvc(w, w.Length)) w += "e";
            }
            // step 1c
            if (w.EndsWith("y") && HasVowel(w, w.Length - 1)) w = w.Substring(0, w.Length - 1) + "i";
            // steps 2 and 3
            foreach (var p in Step2) if (Replace(ref w, p[0], p[1], 0)) break;
            foreach (var p in Step3) if (Replace(ref w, p[0], p[1], 0)) break;
            // step 4
            foreach (var s in Step4)
            {
                if (!w.EndsWith(s)) continue;
                int stem = w.Length - s.Length;
                if (Measure(w, stem) > 1 && (s != "ion" || (stem > 0 && "st".IndexOf(w[stem - 1]) >= 0))) w = w.Substring(0, stem);
                break;
            }
            // step 5
            if (w.EndsWith("e"))
            {
                int m = Measure(w, w.Length - 1);
                if (m > 1 || (m == 1 && !Cvc(w, w.Length - 1))) w = w.Substring(0, w.Length - 1);
            }
            if (Measure(w, w.Length) > 1 && DoubleCons(w, w.Length) && w.EndsWith("l")) w = w.Substring(0, w.Length - 1);
            return w;
        }
    }

    /// <summary>Small rule-based English lemmatizer: irregular forms, plurals and verb endings.</summary>
    public class Lemmatizer : IStemmer
    {
        /// <summary>
        /// The language argument is ignored and lemmas come only from the small table and suffix
        /// rules below, whereas LATINO sets up its lemmatizer for the language it is given.
        /// </summary>
        public Lemmatizer(Language language) { }

        static readonly Dictionary<string, string> Irregular = new Dictionary<string, string> {
            {"is","be"},{"are","be"},{"was","be"},{"were","be"},{"been","be"},{"has","have"},{"had","have"},{"does","do"},{"did","do"},
            {"done","do"},{"went","go"},{"gone","go"},{"made","make"},{"took","take"},{"taken","take"},{"found","find"},{"shown","show"},
            {"children","child"},{"men","man"},{"women","woman"},{"mice","mouse"},{"feet","foot"},{"teeth","tooth"},{"data","data"},
            {"analyses","analysis"},{"studies","study"},{"better","good"},{"best","good"},{"led","lead"},{"seen","see"},{"saw","see"} };

        static bool Vowel(char c) { return "aeiou".IndexOf(c) >= 0; }

        public string GetStem(string word)
        {
            string w = word.ToLower(CultureInfo.InvariantCulture);
            string lemma;
            if (Irregular.TryGetValue(w, out lemma)) return lemma;
            if (w.Length <= 3) return w;
            if (w.EndsWith("ies") && w.Length > 4) return w.Substring(0, w.Length - 3) + "y";
            if (w.EndsWith("sses") || w.EndsWith("shes") || w.EndsWith("ches") || w.EndsWith("xes") || w.EndsWith("zes")) return w.Substring(0, w.Length - 2);
            if (w.EndsWith("s") && !w.EndsWith("ss") && !w.EndsWith("us") && !w.EndsWith("is")) return w.Substring(0, w.Length - 1);
            string stem = null;
            if (w.EndsWith("ing") && w.Length > 5) stem = w.Substring(0, w.Length - 3);
            else if (w.EndsWith("ied") && w.Length > 4) return w.Substring(0, w.Length - 3) + "y";
            else if (w.EndsWith("ed") && w.Length > 4) stem = w.Substring(0, w.Length - 2);
            if (stem == null || !stem.Any(Vowel)) return w;
            int n = stem.Length;
            if (n >= 2 && stem[n - 1] == stem[n - 2] && !Vowel(stem[n - 1]) && "lsz".IndexOf(stem[n - 1]) < 0) return stem.Substring(0, n - 1);
            if (n >= 3 && !Vowel(stem[n - 1]) && Vowel(stem[n - 2]) && !Vowel(stem[n - 3]) && "wxy".IndexOf(stem[n - 1]) < 0) return stem + "e";
            if (stem.EndsWith("at") || stem.EndsWith("as") || stem.EndsWith("iz") || stem.EndsWith("bl") || stem.EndsWith("us") || stem.EndsWith("rg") || stem.EndsWith("v")) return stem + "e";
            return stem;
        }
    }

    public static class TextMiningUtils
    {
        static readonly string[] EnglishStopWords = (
            "a about above after again against all am an and any are as at be because been before being below between both but by " +
            "can could did do does doing down during each few for from further had has have having he her here hers herself him himself " +
            "his how i if in into is it its itself just me more most my myself no nor not now of off on once only or other our ours " +
            "ourselves out over own same she should so some such than that the their theirs them themselves then there these they this " +
            "those through to too under until up very was we were what when where which while who whom why will with would you your yours " +
            "yourself yourselves also may might must shall upon within without however thus").Split(' ');

        public static void GetLanguageTools(Language language, out Set<string>.ReadOnly stopWords, out IStemmer stemmer)
        {
            // Both outputs are English whatever language is asked for, unlike LATINO, which
            // returns the stop words and stemmer of the requested language.
            stopWords = new Set<string>(EnglishStopWords);
            stemmer = new Stemmer(language);
        }
    }

    public class Word
    {
        internal readonly Dictionary<string, int> Forms = new Dictionary<string, int>();
        public string Stem { get; internal set; }
        public int Idx { get; internal set; }
        public int Freq { get; internal set; }
        public int DocFreq { get; internal set; }
        public double IdfSum { get; internal set; }
        public string MostFrequentForm
        {
            get { return Forms.OrderByDescending(f => f.Value).ThenBy(f => f.Key, StringComparer.Ordinal).First().Key; }
        }
    }

    /// <summary>Bag-of-words space: words and n-grams of texts with TF or TF-IDF weights.</summary>
    public class BowSpace
    {
        private readonly Dictionary<string, Word> mWordInfo = new Dictionary<string, Word>();

        public ITokenizer Tokenizer { get; set; } = new UnicodeTokenizer();
        public Set<string>.ReadOnly StopWords { get; set; }
        public IStemmer Stemmer { get; set; }
        public int MaxNGramLen { get; set; } = 2;
        public int MinWordFreq { get; set; } = 5;
        public WordWeightType WordWeightType { get; set; } = WordWeightType.TermFreq;
        public double CutLowWeightsPerc { get; set; } = 0.2;
        public bool NormalizeVectors { get; set; } = true;
        public ArrayList<Word> Words { get; } = new ArrayList<Word>();

        // the n-grams of one text as (stem key, surface form)
        private List<KeyValuePair<string, string>> GetNGrams(string text)
        {
            var words = new List<KeyValuePair<string, string>>();
            foreach (var token in Tokenizer.GetTokens(text))
            {
                string lower = token.ToLower(CultureInfo.InvariantCulture);
                if (StopWords != null && StopWords.Contains(lower)) continue;
                words.Add(new KeyValuePair<string, string>(Stemmer == null ? lower : Stemmer.GetStem(lower), lower));
            }
            var ngrams = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < words.Count; i++)
                for (int n = 1; n <= MaxNGramLen && i + n <= words.Count; n++)
                {
                    var part = words.Skip(i).Take(n).ToList();
                    ngrams.Add(new KeyValuePair<string, string>(string.Join(" ", part.Select(p => p.Key)), string.Join(" ", part.Select(p => p.Value))));
                }
            return ngrams;
        }

        public ArrayList<SparseVector<double>> Initialize(IEnumerable<string> documents)
        {
            var docs = documents.Select(GetNGrams).ToList();
            var counts = new Dictionary<string, Word>();
            foreach (var doc in docs)
            {
                foreach (var ng in doc)
                {
                    Word w;
                    if (!counts.TryGetValue(ng.Key, out w)) counts[ng.Key] = w = new Word { Stem = ng.Key };
                    w.Freq++;
                    int f;
                    w.Forms.TryGetValue(ng.Value, out f);
                    w.Forms[ng.Value] = f + 1;
                }
                foreach (var key in doc.Select(ng => ng.Key).Distinct()) counts[key].DocFreq++;
            }
            Words.Clear();
            mWordInfo.Clear();
            foreach (var w in counts.Values.Where(w => w.Freq >= MinWordFreq))
            {
                w.Idx = Words.Count;
                w.IdfSum = Math.Log((double)docs.Count / w.DocFreq);
                Words.Add(w);
                mWordInfo[w.Stem] = w;
            }
            var vectors = new ArrayList<SparseVector<double>>();
            foreach (var doc in docs)
            {
                var tf = new Dictionary<int, double>();
                foreach (var ng in doc)
                {
                    Word w;
                    if (!mWordInfo.TryGetValue(ng.Key, out w)) continue;
                    double v;
                    tf.TryGetValue(w.Idx, out v);
                    tf[w.Idx] = v + 1;
                }
                var vec = new SparseVector<double>(tf.Select(kv => new IdxDat<double>(kv.Key,
                    WordWeightType == WordWeightType.TfIdf ? kv.Value * Words[kv.Key].IdfSum : kv.Value)));
                if (CutLowWeightsPerc > 0) vec = CutLowWeights(vec, CutLowWeightsPerc);
                if (NormalizeVectors)
                {
                    double len = Math.Sqrt(vec.InnerDat.Sum(d => d * d));
                    if (len > 0) for (int i = 0; i < vec.Count; i++) vec.InnerDat[i] /= len;
                }
                vectors.Add(vec);
            }
            return vectors;
        }

        // drops the lowest weights whose sum stays within the given share of the total weight
        private static SparseVector<double> CutLowWeights(SparseVector<double> vec, double perc)
        {
            double total = vec.InnerDat.Sum(), cut = 0;
            var keep = new List<IdxDat<double>>();
            foreach (var item in vec.OrderBy(i => i.Dat))
            {
                if (cut + item.Dat <= perc * total) cut += item.Dat;
                else keep.Add(item);
            }
            return new SparseVector<double>(keep);
        }

        public string GetKeywordsStr(SparseVector<double> vec, int n)
        {
            return string.Join(", ", vec.OrderByDescending(i => i.Dat).Take(n).Select(i => Words[i.Idx].MostFrequentForm));
        }
    }
}
