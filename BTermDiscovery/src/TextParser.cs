using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Latino.TextMining;

namespace BTermDiscovery
{
    /// <summary>
    /// Splits a text into lower-cased, stemmed words and n-grams, remembering where each stands in the text.
    /// </summary>
    public class TextParser
    {
        private static readonly Regex WordRegex = new Regex(@"[A-Za-z0-9']+", RegexOptions.Compiled);
        private readonly HashSet<string> ngramStopwords;
        private readonly HashSet<string> wordStopwords;
        private readonly IStemmer stemmer;

        /// <param name="ngramStopwords">n-grams that start or end with one of these words are dropped (or null)</param>
        /// <param name="wordStopwords">these words are removed before n-grams are formed (or null)</param>
        /// <param name="stemmer">stemmer or lemmatizer applied to each word (or null)</param>
        public TextParser(HashSet<string> ngramStopwords, HashSet<string> wordStopwords, IStemmer stemmer)
        {
            this.ngramStopwords = ngramStopwords;
            this.wordStopwords = wordStopwords;
            this.stemmer = stemmer;
        }

        /// <param name="vocabulary">when given, only terms of its vocabulary are returned</param>
        /// <param name="keepCase">words are not lower-cased</param>
        /// <param name="skipStemming">words are not stemmed</param>
        public List<ParsedWord> SplitWordsAndPreprocess(string text, int threadId, VocabularyBuilder<string> vocabulary, int maxNGramLen, bool keepCase, bool skipStemming)
        {
            var words = new List<ParsedWord>();
            foreach (Match m in WordRegex.Matches(text ?? ""))
            {
                string word = keepCase ? m.Value : m.Value.ToLower();
                if (wordStopwords != null && (wordStopwords.Contains(word) || wordStopwords.Contains(m.Value.ToLower())))
                    continue;
                if (stemmer != null && !skipStemming)
                    word = stemmer.GetStem(word);
                words.Add(new ParsedWord { Text = word, StartIndex = m.Index, EndIndex = m.Index + m.Length });
            }

            var terms = new List<ParsedWord>();
            for (int i = 0; i < words.Count; i++)
                for (int n = 1; n <= maxNGramLen && i + n <= words.Count; n++)
                {
                    var first = words[i];
                    var last = words[i + n - 1];
                    if (ngramStopwords != null && (ngramStopwords.Contains(first.Text) || ngramStopwords.Contains(last.Text)))
                        continue;
                    string term = string.Join(" ", words.Skip(i).Take(n).Select(w => w.Text));
                    if (vocabulary != null && !vocabulary.vocabulary.ContainsKey(term))
                        continue;
                    terms.Add(new ParsedWord { Text = term, StartIndex = first.StartIndex, EndIndex = last.EndIndex });
                }
            return terms;
        }
    }
}
