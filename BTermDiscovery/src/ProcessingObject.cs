using System;
using System.Collections.Generic;
using System.Text;
using Latino.TextMining;
using Latino;

namespace BTermDiscovery
{
    /// <summary>
    /// Auxiliary class to group procesing related variables
    /// </summary>
    public class ProcessingObject
    {
        /// <summary>
        /// The Sb console.
        /// </summary>
        public StringBuilder sbConsole;

        /// <summary>
        /// Is used for live view
        /// </summary>
        public bool sbConsoleActive;
        /// <summary>
        /// This is a second buffer kept next to sbConsole and has the same type; which one is read
        /// for the live view depends on code outside this class.
        /// </summary>
        public StringBuilder sbConsoleShadow;

        /// <summary>
        /// The domains words.
        /// </summary>
        public string[] domainsWords;

        /// <summary>
        /// The ensemble defin.
        /// </summary>
        public HashSet<Tuple<string, HashSet<string>>> ensembleDefin;

        /// <summary>
        /// The domain 1 query.
        /// </summary>
        public QueryOnline domain1Query;

        /// <summary>
        /// The domain 2 query.
        /// </summary>
        public QueryOnline domain2Query;

        /// <summary>
        /// The document source.
        /// </summary>
        public string documentSource;

        /// <summary>
        /// The document file name.
        /// </summary>
        public string documentFileName;

        /// <summary>
        /// The stopword ngrams.
        /// </summary>
        public bool stopwordNgrams;

        /// <summary>
        /// The stopwords.
        /// </summary>
        public string stopwords;

        /// <summary>
        /// The b terms.
        /// </summary>
        public string bTerms;

        /// <summary>
        /// The outliers.
        /// </summary>
        public string outliers;

        /// <summary>
        /// The minimum frequency.
        /// </summary>
        public int minFrequency = 0;

        /// <summary>
        /// The n gram.
        /// </summary>
        public int nGram = 0;

        /// <summary>
        /// The apper min 1 every domain.
        /// </summary>
        public bool apperMin1EveryDomain = false;

        /// <summary>
        /// The apper min 1 every domain preproc.
        /// </summary>
        public bool apperMin1EveryDomainPreproc = false;

        /// <summary>
        /// The penalize not appear min 1 every domain.
        /// </summary>
        public bool penalizeNotAppearMin1EveryDomain = false;

        /// <summary>
        /// The normalize scores.
        /// </summary>
        public bool normalizeScores = false;

        /// <summary>
        /// The stemmer.
        /// </summary>
        public string stemmer;

        /// <summary>
        /// The progress percent.
        /// </summary>
        public int progressPercent = 0;

        /// <summary>
        /// The bows.
        /// </summary>
        public ParsedDocList bows;

        /// <summary>
        /// The bow space.
        /// </summary>
        public BowSpace bowSpace;

        /// <summary>
        /// The bow vectors.
        /// </summary>
        public ArrayList<Latino.SparseVector<double>> bowVectors;

        /// <summary>
        /// The hevristics.
        /// </summary>
        public List<Heuristic> hevristics;

        /// <summary>
        /// The ensemble gen output.
        /// </summary>
        public string ensembleGenOutput = null;

        /// <summary>
        /// The stopwords.
        /// </summary>
        public HashSet<string> Stopwords;

        /// <summary>
        /// The Bisociative terms
        /// </summary>
        public HashSet<string> BTerms;

        /// <summary>
        /// The Outliers, term, domain and raw distances
        /// </summary>
        public Dictionary<string, Dictionary<int, double>> oulierSetsOrg = null;

        /// <summary>
        /// The quality (score) for the bisociative terms found so far
        /// </summary>
        public Dictionary<string, double> termQuality = null;
    }
}
