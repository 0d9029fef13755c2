/*
 * Runs a b-term discovery pipeline over documents from two or more domains and writes its results
 * as text files. RunPreprocess fills the shared ProcessingObject with the parsed b-terms, the
 * documents and their filtered vocabulary (through ParseText), and a TF-IDF bag-of-words space
 * (through GetBowSpace). Run calls it first, then parses and filters the outlier sets, computes
 * the base heuristics, reorders their terms and appends one ensemble result per entry of the
 * ensemble definition. The ToString methods only read procs afterwards, and most of them index the
 * heuristic list, so they need Run to have completed. All logging goes through ConsoleWriteLine
 * and ConsoleWrite, which write to the sbConsole buffer when it is set, to the real console when
 * it is null, and nowhere while output is suppressed.
 */
using Latino;
using Latino.TextMining;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using System.ServiceModel;
using BTermDiscovery.OutlierServices;
namespace BTermDiscovery
{
    public class Program
    {

        /// <summary>
        /// Builds the input and output file paths from one base folder and a ProcessingObject with
        /// fixed settings: terms must occur at least twice, n-grams have up to three words, words
        /// are lemmatized, and terms missing from a domain are penalized. It then runs the pipeline
        /// and writes each output file. With no argument, a built-in default folder is used.
        /// </summary>
        public static void Main(string[] args)
        {

            // Trailing slashes are trimmed and exactly one backslash is appended, so the relative
            // names below can be joined by plain concatenation. For example, the argument "data/"
            // becomes the full path of data followed by "\".
            string inputDir = args.Length > 0 ? Path.GetFullPath(args[0]).TrimEnd('/', '\\') + @"\" : @"C:\Data\Dokumenti\GARTAREN\Projects\B-Term Discovery\NewClean\MigMag_ForTBBArt2\";
            string documentsFile = inputDir + @"Input\Documents.txt";
            string bTermsFile = inputDir + @"Input\BTerms.txt";
            string outliersFile = inputDir + @"Input\Outliers.txt";

            string outDocsLng = inputDir + @"Output\Documents.lndoc";
            string outDocsBow = inputDir + @"Output\Documents.bow";

            string outHv = inputDir + @"Output\Hevrisitcs.txt";
            string outHvAtt = inputDir + @"Output\HevrisitcsScores.txt";
            string outEnsVotes = inputDir + @"Output\HevrisitcsVotes.txt";

            string outUsedOutliers = inputDir + @"Output\OutliersUsed.txt";
            // A null sbConsole sends every message straight to the console. The ensemble
            // definition is the static ensDefinition below, and the raw texts of the three input
            // files are held here until RunPreprocess and Run parse them.
            ProcessingObject procs = new ProcessingObject
            {
                sbConsole = null,
                domainsWords = new string[] { },
                ensembleDefin = ensDefinition,
                documentSource = File.ReadAllText(documentsFile),
                bTerms = File.ReadAllText(bTermsFile),
                outliers = File.ReadAllText(outliersFile),
                apperMin1EveryDomain = false,
                apperMin1EveryDomainPreproc = false,
                penalizeNotAppearMin1EveryDomain = true,
                normalizeScores = false,
                minFrequency = 2,
                nGram = 3,
                stemmer = "lemmatizer"
            };

            Run(procs);
            // Run returns before it assigns hevristics when RunPreprocess reports no document
            // text, so nothing is written in that case.
            if (procs.hevristics == null)
                return;
            // The folders are created only here, after processing, because Run writes no files
            // itself. CreateDirectory does nothing when a folder already exists.
            Directory.CreateDirectory(inputDir + @"Output");
            Directory.CreateDirectory(inputDir + @"OutputIxnoRo");
            File.WriteAllText(outDocsLng, ToStringLndoc(procs));
            File.WriteAllText(outDocsBow, ToStringBowSpace(procs));
            File.WriteAllText(outHvAtt, ToStringHevrScores(procs));
            File.WriteAllText(outHv, ToStringHevrStatistics(procs));
            File.WriteAllText(outEnsVotes, ToStringEnsembleVotes(procs));
            File.WriteAllText(outUsedOutliers, ToStringOutlierSets(procs));
            string outFile = inputDir + @"OutputIxnoRo\dataForExcel.txt";
            // This spreadsheet file goes to its own folder, next to Output, and holds the
            // per-heuristic ranked and rescaled scores.
            File.WriteAllText(outFile, ToStringHevrScoresIxnoRoExcel(procs));
            return;
        }

        /// <summary>
        /// Each tuple pairs an ensemble name with the names of the heuristics that vote in it. Run
        /// makes one GenerateEnsembleHevristics call per tuple. Here there is a single ensemble of
        /// six voters.
        /// </summary>
        static public HashSet<Tuple<string, HashSet<string>>> ensDefinition = new HashSet<Tuple<string, HashSet<string>>>( new Tuple<string, HashSet<string>>[]
        { 
            new Tuple<string, HashSet<string>>(
                "ens:ensemble", 
                new HashSet<string>(new string[] { "hvr:outFreqRelRF", "hvr:outFreqRelSVM", "hvr:outFreqRelCS", "hvr:outFreqSum", "hvr:tfidfDomnSum",  "hvr:freqRatio"} )
            )
        });
        /// <summary>
        /// Works in a fixed order: preprocessing, outlier sets, base heuristics, random term
        /// reordering, then ensembles. The reordering comes before the ensembles, so the ensembles
        /// see the reordered terms. progressPercent moves through 60, 70, 75 and 80 as each stage
        /// ends. Run stops early only when preprocessing fails.
        /// </summary>
        public static void Run(ProcessingObject procs)
        {

            // RunPreprocess is called with onlyPreprcess false, so it leaves progress at 20 and
            // does not print its own completion message.
            if(!RunPreprocess(procs,false))
                return;

            ConsoleRedirect(procs);

            ConsoleWriteLine(procs, new string('-', 70));

            DateTime start = DateTime.Now;
            ConsoleWriteLine(procs, "Processing outliers");
            // Only outlier entries with a weight strictly above 0.5 are kept. Entries written
            // without an explicit weight default to 1 and always pass, while a weight of exactly
            // 0.5 is dropped.
            procs.oulierSetsOrg = FilterOutliers(ParseOutliers(procs.outliers, procs), 0.5);
            // The sets were already filtered here, so each per-set count below is the number of
            // ids that survived the weight threshold. The sets are numbered from 1 in dictionary
            // enumeration order.
            ConsoleWriteLine(procs, "Loaded {0} sets of oultiers.", procs.oulierSetsOrg.Count());
            for (int i = 0; i < procs.oulierSetsOrg.Count(); i++ )
            {
                ConsoleWriteLine(procs, "    Set {0} contains {1} outliers.", (i + 1), procs.oulierSetsOrg.ElementAt(i).Value.Count());
            }
            procs.progressPercent = 60;



            ConsoleWriteLine(procs, new string('-', 70));

            start = DateTime.Now;
            ConsoleWriteLine(procs, "Calculating heuristics...");
            // ConstructAll receives the documents, the b-term set, the three flags and the
            // filtered outlier sets, and returns the heuristics keyed by name. The code below
            // indexes the key "stat:numDomains", so a result without that entry throws
            // KeyNotFoundException.
            Dictionary<string, Heuristic> heuristicsAll = HeurisitcCalculation.ConstructAll(procs, 
                procs.bows.docs,
                procs.BTerms,
                apperMin1EveryDomain: procs.apperMin1EveryDomain,
                penalizeNotAppearMin1EveryDomain: procs.penalizeNotAppearMin1EveryDomain,
                normalizeScores: procs.normalizeScores,
                extOutlierSets: procs.oulierSetsOrg);

            // This list starts with the base heuristics only. The ensemble loop later appends to
            // the same list, which all outputs read.
            procs.hevristics = heuristicsAll.Values.ToList();

            ConsoleWriteLine(procs, new string('-', 70));
            ExtensionMethods_DateTime.OutputTimeSpan(start, "generate heuristic votes", procs.hevristics.Count, procs);
            procs.progressPercent = 70;


            start = DateTime.Now;
            // Term order is randomized before the ensembles run, and the ensembles are built from
            // these already reordered heuristics.
            Heuristic.OrderTermsRandomly(procs.hevristics);
            ConsoleWriteLine(procs, new string('-', 70));
            // First() needs at least one heuristic, and the logged count is the number of terms of
            // the first heuristic.
            ExtensionMethods_DateTime.OutputTimeSpan(start, "order terms", procs.hevristics.First().terms.Count(), procs);
            procs.progressPercent = 75;

            ConsoleWriteLine(procs, new string('-', 70));
            // When terms must appear in every domain, only terms whose numDomains score is exactly
            // 2.0 count as entries, so the ensemble sees just the terms found in both domains.
            // Otherwise every scored term counts.
            int minDomEntries = procs.penalizeNotAppearMin1EveryDomain
                        ? heuristicsAll["stat:numDomains"].scores.Count(score => score.value == 2.0)
                        : heuristicsAll["stat:numDomains"].scores.Count();
            foreach (var ensembleHvr in procs.ensembleDefin)
            {
                start = DateTime.Now;
                StringBuilder ensembleGenOutput = new StringBuilder();
                // The voters are the heuristics whose names are listed in this ensemble's member
                // set. Names that are not among the computed heuristics are simply skipped.
                var voters = heuristicsAll.Where(kvp => ensembleHvr.Item2.Contains(kvp.Key)).Select(kvp => kvp.Value).ToList();
                // The ensemble generator writes its vote log into ensembleGenOutput. It gets
                // minDomEntries as its entry count, and it returns the heuristics that are
                // appended below.
                var ensembleHevristics = HeurisitcCalculation.GenerateEnsembleHevristics(
                    procs,
                    voters,
                    ensembleGenOutput,
                    ensembleHvr.Item1,
                    minDomEntries);
                // Ensemble results are appended after the base heuristics, so they appear as later
                // columns in every output.
                procs.hevristics.AddRange(ensembleHevristics);
                // The logs of all ensembles are concatenated in loop order. Main writes the result
                // to HevrisitcsVotes.txt through ToStringEnsembleVotes.
                procs.ensembleGenOutput += ensembleGenOutput.ToString();
                ExtensionMethods_DateTime.OutputTimeSpan(
                    start, 
                    "generating ensemble heuristic votes for ensemble heuristic " + ensembleHvr.Item1, 
                    voters.Count, 
                    procs);
            }

            ConsoleWriteLine(procs, new string('-', 70));
            ConsoleWriteLine(procs, "Successfully finished generating heuristics!");
            procs.progressPercent = 80;

        }

        /// <summary>
        /// Returns false, with progress set to 100, only when no document text exists after the
        /// optional online retrieval. Otherwise it parses the stop words and b-terms, runs
        /// ParseText, builds the TF-IDF space and logs which b-terms occur in the vocabulary. It
        /// then sets progress to 100 when onlyPreprcess is true, or to 20 when Run continues.
        /// </summary>
        public static bool RunPreprocess(ProcessingObject procs, bool onlyPreprcess = false)
        {
            ConsoleRedirect(procs);
            // Retrieval runs before the emptiness check, so documents fetched online can stand in
            // for an empty or missing uploaded file.
            RetrieveDataIfRequired(procs);
            if (string.IsNullOrWhiteSpace(procs.documentSource))
            {
                ConsoleWriteLine(procs, "No data! Either no file or empty file uploaded and no data providers were selected");
                ConsoleWriteLine(procs, "Processing terminated !!!");
                procs.progressPercent = 100;
                return false;
            }
            ConsoleRedirect(procs);
            ConsoleWriteLine(procs, "Processing...");

            // Stop words get the same treatment as b-terms: they are split on newlines, ';' or
            // ',', then trimmed, lowercased and given underscores in place of spaces.
            procs.Stopwords = SplitStringLower(procs.stopwords, true);
            // ChangeBterms also updates the positive flags of any heuristics already stored on
            // procs. On a first run there are none yet.
            ChangeBterms(procs, procs.bTerms);
            ConsoleWriteLine(procs, "Loaded {0} bterms.", procs.BTerms.Count);

            ConsoleWriteLine(procs, new string('-', 70));
            DateTime start = DateTime.Now;
            // Each non-empty line is one document in the form "id !class text". Lines in any other
            // form are counted as errors in ParseText.
            var docsData = procs.documentSource.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            ExtensionMethods_DateTime.OutputTimeSpan(start, "load from file", docsData.Length, procs);
            procs.progressPercent = 5;

            // The seventh argument is the minimum number of domains a term must occur in: 2 when
            // apperMin1EveryDomainPreproc is set, otherwise 1.
            procs.bows = ParseText(
                docsData,
                procs.domainsWords,
                procs.Stopwords,
                procs.stopwordNgrams,
                procs.minFrequency,
                procs.nGram,
                procs.apperMin1EveryDomainPreproc ? 2 : 1,
                stemmer: procs.stemmer,
                procs: procs);

            // The stemmer setting is matched exactly. "stemmer" selects the stemmer, "lemmatizer"
            // selects the lemmatizer, and any other value turns stemming off. ParseText uses the
            // same mapping.
            IStemmer stemmerL = null;
            if (procs.stemmer == "stemmer")
                stemmerL = new Stemmer(Language.English);
            else if (procs.stemmer == "lemmatizer")
                stemmerL = new Lemmatizer(Language.English);
            var tokenizer = new RegexTokenizer();
            // Tokens here are runs of ASCII letters, digits and apostrophes, so any other
            // character splits words.
            tokenizer.TokenRegex = @"[A-Za-z0-9']+";
            BowSpace bowSpace = new BowSpace()
            {
                StopWords = new Set<string>(procs.Stopwords),
                Stemmer = stemmerL,
                Tokenizer = tokenizer,
                WordWeightType = WordWeightType.TermFreq,
                MaxNGramLen = procs.nGram,
                MinWordFreq = procs.minFrequency,
                CutLowWeightsPerc = 0.0,
                NormalizeVectors = false,
            };
            // This lemmatized n-gram space is built from the raw texts, and its result is not
            // stored on procs.
            var occurances = bowSpace.Initialize(procs.bows.docs.Select(doc => doc.text));

            ConsoleWriteLine(procs, new string('-', 70));
            ExtensionMethods_DateTime.OutputTimeSpan(start, "load and parse files altogether", docsData.Length, procs);
            procs.progressPercent = 10;

            ConsoleWriteLine(procs, new string('-', 70));
            start = DateTime.Now;
            // While suppressed, ConsoleWriteLine and ConsoleWrite drop their output.
            // ConsoleRedirect below turns them back on.
            if (procs.sbConsole != null)
                ConsoleSupress(procs);
            // Suppression is applied only when output goes to the sbConsole buffer. With a null
            // buffer, messages keep going to the console.
            GetBowSpace(procs.bows.docs, out procs.bowSpace, out procs.bowVectors);
            ConsoleRedirect(procs);
            ExtensionMethods_DateTime.OutputTimeSpan(start, "generate bow space", docsData.Length, procs);
            procs.progressPercent = 17;

            ConsoleWriteLine(procs, new string('-', 70));
            start = DateTime.Now;
            // B-terms are stored with underscores, while vocabulary words use spaces. Converting
            // here lets the two be compared directly.
            HashSet<string> notFoundBterms = new HashSet<string>(procs.BTerms.Select(bt=>bt.Replace("_", " ")));
            string foundBterms = "";
            // Each vocabulary entry is taken as (word, total frequency, document frequency). The
            // two counts are logged for every b-term found.
            foreach (var vocWord in procs.bows.vocBuilder.vocabulary.Values.Select( trm => new Tuple<string,int, int>(trm.Word, trm.Num, trm.NumDoc)))
            {
                var word = vocWord.Item1;
                if (notFoundBterms.Contains(word))
                {
                    notFoundBterms.Remove(word);
                    // A b-term is removed from the set the first time it is seen, so each found
                    // b-term is listed once, with ", " between entries.
                    foundBterms += (foundBterms == "" ? "" : ", ") + string.Format("{0}(Freq:{1}|DocFreq:{2})", vocWord.Item1, vocWord.Item2, vocWord.Item3);
                }
            }
            // The found count is the b-term count minus those still unmatched. For example, 5
            // b-terms with 2 left unmatched print "Found 3/5".
            ConsoleWriteLine(procs, "Found {0}/{1} bterms: {2}", procs.BTerms.Count - notFoundBterms.Count, procs.BTerms.Count, foundBterms);
            if (notFoundBterms.Count > 0)
            {
                ConsoleWrite(procs, "Not found bterms: ");
                foreach (var bterm in notFoundBterms)
                    ConsoleWrite(procs, bterm + " ");
                ConsoleWriteLine(procs, "");
            }

            ConsoleWriteLine(procs, new string('-', 70));
            ExtensionMethods_DateTime.OutputTimeSpan(start, "check for bterms", docsData.Length, procs);

            // Only a preprocessing-only call reports completion here. In a full run, Run carries
            // progress on from 20.
            if (onlyPreprcess)
            {
                ConsoleWriteLine(procs, new string('-', 70));
                ConsoleWriteLine(procs, "Successfully finished preprocessing!");
                procs.progressPercent = 100;
            }
            else
            {
                procs.progressPercent = 20;
            }
            return true;
        }

        /// <summary>
        /// Collects the documents returned by up to two online queries into one buffer, and uses
        /// that buffer as the document source only when the reported line count is positive.
        /// </summary>
        private static void RetrieveDataIfRequired(ProcessingObject procs)
        {
            var sbDocSource = new StringBuilder();
            int addedLines = 0;
            // Each domain query runs only when it is present and has non-blank text. The running
            // line count is passed on so the second query continues numbering after the first.
            if (procs.domain1Query != null && !string.IsNullOrWhiteSpace(procs.domain1Query.query))
                addedLines += RunRetrieveData(procs.domain1Query, procs.sbConsole, addedLines, sbDocSource, procs);
            if (procs.domain2Query != null && !string.IsNullOrWhiteSpace(procs.domain2Query.query))
                addedLines += RunRetrieveData(procs.domain2Query, procs.sbConsole, addedLines, sbDocSource, procs);
            // Downloaded documents replace the file contents only when at least one line was
            // retrieved. Otherwise the loaded source is kept.
            procs.documentSource = addedLines > 0 ? sbDocSource.ToString() : procs.documentSource;
        }

        /// <summary>
        /// Logs a header and fetches from PubMed only when PubMed is among the query's sources. The
        /// return value is what FetchAllArticles returns, or the incoming addedLines unchanged when
        /// PubMed is not requested. Retrieved text is appended to sbResult.
        /// </summary>
        public static int RunRetrieveData(QueryOnline q, StringBuilder sbConsole, int addedLines, StringBuilder sbResult, ProcessingObject procs)
        {

            // The set removes repeated sources, so each source is checked once.
            var setQ = new HashSet<QueryDB>(q.sources);

            ConsoleRedirect(procs);
            ConsoleWriteLine(procs, new string('-', 70));
            ConsoleWriteLine(procs, "Retrieving data...");

            if (setQ.Contains(QueryDB.PubMed))
                addedLines = RetrievePM.FetchAllArticles(procs, q.query, q.limitPerSource, 1000, 100, 3, q.label, addedLines, true, sbResult);

            return addedLines;
        }

        /// <summary>
        /// Keeps only the names with the "hvr:" prefix and strips that prefix. For example,
        /// "hvr:freqRatio" becomes "freqRatio", while names starting with "ens:" or "stat:" are
        /// dropped.
        /// </summary>
        public static HashSet<string> GetAvailableHeuristicsClean(ProcessingObject procs)
        {
            return new HashSet<string>(GetAvailableHeuristics(procs)
                .Where(hvr => hvr.StartsWith("hvr:"))
                .Select(hvr => hvr.Substring("hvr:".Length)));
        }

        public static HashSet<string> GetAvailableHeuristics(ProcessingObject procs)
        {
            return HeurisitcCalculation.GetAvailableHeuristics(procs);
        }

        /// <summary>
        /// Formats the message first, so the thrown exception carries the same text that would
        /// otherwise be logged.
        /// </summary>
        public static void ConsoleWriteLineOrThrow(ProcessingObject procs, string msg, params object[] args)
        {
            string output = string.Format(msg, args);
            // A null procs has nowhere to log to, so the message is raised as an exception.
            if (procs == null)
                throw new Exception(output);
            else
                ConsoleWriteLine(procs, output);
        }
        public static void ConsoleWriteLine(ProcessingObject procs, string msg, params object[] args)
        {
            if (procs == null)
                return;
            // Messages are dropped while output is suppressed. When sbConsole is null they go to
            // the real console instead of the buffer.
            if (!procs.sbConsoleActive)
                return;
            string output = string.Format(msg, args);
            // The buffer is locked, because a web poll reads and clears it from another thread.
            if(procs.sbConsole != null)
                lock (procs.sbConsole) procs.sbConsole.AppendLine(output);
            else
                Console.WriteLine(output);
        }

        /// <summary>
        /// Works like ConsoleWriteLine but adds no line break, so several calls can build one line.
        /// </summary>
        public static void ConsoleWrite(ProcessingObject procs, string msg, params object[] args)
        {
            if (procs == null)
                return;
            if (!procs.sbConsoleActive)
                return;
            string output = string.Format(msg, args);
            if (procs.sbConsole != null)
                lock (procs.sbConsole) procs.sbConsole.Append(output);
            else
                Console.Write(output);
        }

        /// <summary>
        /// Turns output back on. The caller must call it after every ConsoleSupress, or all later
        /// messages are lost.
        /// </summary>
        public static void ConsoleRedirect(ProcessingObject procs)
        {
            procs.sbConsoleActive = true;
        }
        public static void ConsoleSupress(ProcessingObject procs)
        {
            procs.sbConsoleActive = false;
        }

        /// <summary>
        /// For example, "Foo Bar; baz,\nFOO bar" with spaceToUnderscore true splits into "Foo Bar",
        /// " baz" and "FOO bar". These become "foo bar", "baz" and "foo bar", then "foo_bar", "baz"
        /// and "foo_bar", so the result is {foo_bar, baz}. Null input gives an empty set.
        /// </summary>
        public static HashSet<string> SplitStringLower(string input, bool spaceToUnderscore)
        {
            HashSet<string> retSet = new HashSet<string>();
            // Entries may be separated by newlines, ';' or ','. Entries are trimmed and
            // lowercased, blank entries are dropped, and duplicates are kept once.
            string[] tokens = input == null ? new string[] { } : input.Split(new char[] { '\n', '\r', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> elements = tokens.Select(line => line.Trim().ToLower()).Where(line => !string.IsNullOrWhiteSpace(line));
            if (spaceToUnderscore)
                elements = elements.Select(trm => trm.Replace(' ', '_'));
            foreach (var element in elements)
                if (!retSet.Contains(element))
                    retSet.Add(element);
            return retSet;
        }

        /// <summary>
        /// Stores both the raw b-term text and its parsed set, so later calls see the same list in
        /// both forms.
        /// </summary>
        public static void ChangeBterms(ProcessingObject procs, string bTerms)
        {
            procs.bTerms = bTerms;
            procs.BTerms = SplitStringLower(bTerms, true);
            if (procs.hevristics != null && procs.hevristics.Count() > 0)
            {
                foreach (var hvr in procs.hevristics)
                    for (int s = 0; s < hvr.scores.Length; s++)
                    {
                        // The ref points at the array element itself, so the flag written below
                        // changes the stored score and not a copy. The term is found through the
                        // score's orgPos, not through s, because score order and term order can
                        // differ.
                        ref var score = ref hvr.scores[s];
                        // Marks each score as positive when its term is one of the current
                        // b-terms. This keeps existing heuristic results in line after the
                        // b-term list changes.
                        if (procs.BTerms.Contains(hvr.terms[score.orgPos]))
                            score.positive = true;
                        else
                            score.positive = false;
                    }
            }
        }

        /// <summary>
        /// B-terms are kept with underscores, while vocabulary keys use spaces, so each one is
        /// converted before the lookup. B-terms that are not in the vocabulary are left out of the
        /// result.
        /// </summary>
        public static HashSet<int> GetBtermIds(ProcessingObject procs)
        {
            HashSet<int> retSet = new HashSet<int>();
            foreach (string term in procs.BTerms.Select(bt=>bt.Replace("_", " ")))
                if (procs.bows.termToId.ContainsKey(term))
                    retSet.Add(procs.bows.termToId[term]);
            return retSet;
        }

        /// <summary>
        /// Uses the same underscore-to-space conversion as GetBtermIds. Returns the converted forms
        /// of the b-terms that have no vocabulary id.
        /// </summary>
        public static HashSet<string> GetNonExistingBterms(ProcessingObject procs, bool idsFromHectistics)
        {
            HashSet<string> retSet = new HashSet<string>();
            foreach (string term in procs.BTerms.Select(bt=>bt.Replace("_", " ")))
                if (!procs.bows.termToId.ContainsKey(term))
                    retSet.Add(term);
            return retSet;
        }

        /// <summary>
        /// parsedBTerms are compared with vocabulary words exactly as given, with no underscore
        /// conversion. Repeated entries in parsedBTerms make ToDictionary throw an
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, int> GetBtermFrequencies(ProcessingObject procs, string[] parsedBTerms)
        {
            // Every requested term starts at 0, so terms missing from the vocabulary still appear
            // with a zero count. The value stored is document frequency, not total frequency.
            Dictionary<string, int> btFreqs = parsedBTerms.ToDictionary(term => term, term => 0);
            foreach (var term in procs.bows.vocBuilder.vocabulary.Values)
                if (btFreqs.ContainsKey(term.Word))
                    btFreqs[term.Word] = term.NumDoc;
            return btFreqs;
        }

        public static string ToStringEnsembleVotes(ProcessingObject procs)
        {
            return procs.ensembleGenOutput;
        }

        /// <summary>
        /// Needs Run to have filled hevristics, since the statistics are computed from that list.
        /// </summary>
        public static string ToStringHevrStatistics(ProcessingObject procs)
        {
            return Heuristic.OutputStatistics(procs, procs.hevristics).ToString();
        }


        /// <summary>
        /// Writes a tab-separated table with a header row of TermId, Term and one column per
        /// heuristic name in list order, ensembles last. The score values are formatted with
        /// string.Format's default current culture, unlike the invariant-culture outputs.
        /// </summary>
        public static string ToStringHevrScores(ProcessingObject procs)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0}\t{1}", "TermId" , "Term"));
            foreach (var hvr in procs.hevristics)
            {
                sb.Append(string.Format("\t{0}", hvr.attrName));
            }
            sb.AppendLine();

            // Rows follow the term positions of the first heuristic, and each heuristic's score at
            // the same index fills the column.
            for (int i = 0; i < procs.hevristics[0].terms.Count(); i++)
            {
                sb.Append(string.Format("{0}\t{1}", i, procs.hevristics[0].terms[i]));
                foreach (var hvr in procs.hevristics)
                {
                    sb.Append(string.Format("\t{0}", hvr.scores[i].value));
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one line per term of the named heuristic: its positive flag as 1 or 0, then its
        /// min-max scaled score. First() throws when no heuristic has that name. When all scores
        /// are equal, the range is 0 and every scaled value comes out as NaN.
        /// </summary>
        public static string ToStringHevrScoresIxnoRo(ProcessingObject procs, string heuristicName)
        {
            StringBuilder sb = new StringBuilder();

            var hvr = procs.hevristics.Where(hc => hc.attrName == heuristicName).First();
            var scoreMax = hvr.scores.Max(s => s.value);
            var scoreMin = hvr.scores.Min(s => s.value);
            var scoreRange = scoreMax - scoreMin;

            // Target 0 and spread 1 leave the scaled range at [0,1]. A different target would
            // shift the values and a different spread would stretch them, as value*spread+target.
            double emw_outputTarget = 0.0;
            double emw_outputSpread = 1.0;
            for (int j = 0; j < hvr.terms.Count(); j++)
            {
                // Min-max scaling into [0,1]. For example, with a minimum of 2 and a maximum of 6,
                // a score of 5 becomes (5-2)/4 = 0.75.
                var hvrScoreNorm = ((hvr.scores[j].value - scoreMin) / scoreRange) * emw_outputSpread + emw_outputTarget;
                sb.Append(string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0}\t{1}", hvr.scores[j].positive ? 1 : 0, hvrScoreNorm));
                sb.AppendLine();
            }


            return sb.ToString();
        }


        /// <summary>
        /// Writes three cells per heuristic in each row: the positive flag, the scaled score and an
        /// empty separator cell. The header matches this with the name followed by two empty cells.
        /// </summary>
        public static string ToStringHevrScoresIxnoRoExcel(ProcessingObject procs)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var hvr in procs.hevristics)
            {
                sb.Append(string.Format("{0}\t\t\t", hvr.attrName));
            }
            sb.AppendLine();

            
            // Each heuristic's scores are sorted by value, with ties kept in original-id order.
            // Row i therefore holds the i-th ranked term of every heuristic, not the same term.
            var orderedScores = procs.hevristics.Select(h => Heuristic.OrderScoresExact(h.scores, true, Heuristic.SameScoreInnerOrdering.originalId)).ToList();
            // These three lists are indexed like orderedScores, so scoreMin[j] and scoreRange[j]
            // belong to heuristic j. Each heuristic is therefore scaled separately.
            var scoreMax = orderedScores.Select(hvrScore => hvrScore.Max(s => s.value)).ToList();
            var scoreMin = orderedScores.Select(hvrScore => hvrScore.Min(s => s.value)).ToList();
            var scoreRange = scoreMax.Select((hvrScore, index) => scoreMax[index] - scoreMin[index]).ToList();

            
            var emw_outputTarget = orderedScores.Select(hvrScore=>0.0).ToList();
            var emw_outputSpread = orderedScores.Select(hvrScore=>1.0).ToList();
            // The row count comes from the first heuristic's terms, so every ordered score list
            // must have at least that many entries.
            for (int i = 0; i < procs.hevristics[0].terms.Count(); i++)
            {
                for (int j = 0; j < orderedScores.Count(); j++)
                {
                    var hvrScoreNorm = ((orderedScores[j][i].value - scoreMin[j]) / scoreRange[j]) * emw_outputSpread[j] + emw_outputTarget[j];
                    // Uses the current culture, so the decimal separator matches the local
                    // spreadsheet settings. The other outputs use the invariant culture.
                    string hvrScoreStr = string.Format(
                        System.Globalization.NumberFormatInfo.CurrentInfo,
                        "{0}\t{1}\t\t",
                        orderedScores[j][i].positive ? 1 : 0, hvrScoreNorm);
                    sb.Append(hvrScoreStr);
                }
                sb.AppendLine();
            }
            



            return sb.ToString();
        }

        public static string ToStringOutliers(ProcessingObject procs)
        {
            return procs.outliers;
        }

        /// <summary>
        /// Writes the filtered sets that Run stored, not the raw input text that ToStringOutliers
        /// returns.
        /// </summary>
        public static string ToStringOutlierSets(ProcessingObject procs)
        {
            return ToStringOutlierSets(procs.oulierSetsOrg);
        }

        /// <summary>
        /// Writes one line per set, in dictionary enumeration order.
        /// </summary>
        public static string ToStringOutlierSets(Dictionary<string, Dictionary<int, double>> outlierSets)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string setName in outlierSets.Keys)
                sb.AppendLine(ToStringOutlierSet(setName, outlierSets[setName]));
            return sb.ToString();
        }

        /// <summary>
        /// For example, the set Set_A with weights {9:1, 4:1, 7:0.8} is written as "Set_A (3): 4, 7
        /// (0.8), 9", with ids sorted ascending. This is a space-separated variant of the format
        /// that ParseOutliers reads.
        /// </summary>
        private static string ToStringOutlierSet(string outlierSetName, Dictionary<int, double> outlierSet)
        {
            int[] outlierIds = outlierSet.Keys.OrderBy(key => key).ToArray();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} ({1}): ", outlierSetName, outlierIds.Length);
            for (int i = 0; i < outlierIds.Length; i++)
            {
                int id = outlierIds[i];
                double weight = outlierSet[id];

                if (i > 0)
                    sb.Append(", ");
                sb.AppendFormat("{0}", id);
                // The weight is printed only when it differs from 1, which mirrors the input
                // format's default.
                if (weight != 1.0)
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " ({0})", weight);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one tab-separated line per document: the id string from the input, the domain
        /// name and the preprocessed term text.
        /// </summary>
        public static string ToStringLndoc(ProcessingObject procs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string bowOutput in procs.bows.docs.Select(bow => string.Format("{0}\t{1}\t{2}", bow.stringId, procs.bows.domains[bow.domain], bow.bowText)))
                sb.AppendLine(bowOutput);
            return sb.ToString();
        }

        public static string ToStringBowSpace(ProcessingObject procs)
        {
            return ToStringBowSpace(procs.bowSpace, procs.bowVectors, procs.bows, true);
        }

        /// <summary>
        /// Writes one line per vector, starting with its class. Then each non-zero term follows as
        /// "term(weight) " with eight invariant-culture decimals, using the word's most frequent
        /// surface form. The vector at position i is paired with bows.docs[i], which holds because
        /// GetBowSpace builds the vectors in document order. longVersion adds the original and
        /// preprocessed texts.
        /// </summary>
        public static string ToStringBowSpace(BowSpace bowSpace, ArrayList<SparseVector<double>> bowVectors, ParsedDocList bows, bool longVersion)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CLASS\tBOW");
            if(longVersion)
                sb.Append("\tORIGINAL_TITLE\tPREPROCESSED_TITLE");
            sb.AppendLine();
            int docId = 0;
            foreach (SparseVector<double> sv in bowVectors)
            {
                SparseVector<double>.ReadOnly vec = sv;
                sb.AppendFormat("{0}\t", bows.domains[bows.docs[docId].domain]);
                foreach (IdxDat<double> data in vec)
                {
                    string term = bowSpace.Words[data.Idx].MostFrequentForm;
                    double freq = data.Dat;
                    string freqStr = freq.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture);
                    sb.AppendFormat("{0}({1}) ", term, freqStr);
                }
                if (longVersion)
                    sb.AppendFormat("\t[ORG_TITLE:\"{0}\"]\t[PREP_TITLE:\"{1}\"]",
                        bows.docs[docId].text,
                        bows.docs[docId].bowText
                        );
                sb.AppendLine();

                docId++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes a tab-separated file to tempFileName, replacing any existing file. Either every
        /// term of the space or only the marked b-terms becomes a column. markedBTerms are compared
        /// with each word's most frequent form, so they must be given in that form. The same id set
        /// is enumerated for the headers and for every row, so its columns stay aligned.
        /// </summary>
        public static void ToStringBowSpaceAttributed(ProcessingObject procs, HashSet<string> markedBTerms, bool binaryOutput, bool skipEmptyDocuments, string tempFileName, bool onlyBterms)
        {
            // The writer closes the file also when writing fails.
            using (FileStream fileStream = new FileStream(tempFileName, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(fileStream))
            {
                string[] terms = procs.bowSpace.Words.Select(wrd => wrd.MostFrequentForm).ToArray();
                HashSet<int> markedBTermIds = new HashSet<int>(terms.Select((term, id) => new { term, id }).Where(t => markedBTerms.Contains(t.term)).Select(t => t.id));
                int termCount = terms.Length;
                int markedBtCount = markedBTermIds.Count;
                int docCount = procs.bowVectors.Count;

                // Three header rows are written: column names, then types ("d" for discrete, "c" for
                // continuous), then roles (id and title ignored, domain as class).
                writer.Write("id\tc_l_a_s_s\ttitle");
                // In b-term-only mode, each column name has a "BTerm_" prefix. Its type row says
                // discrete and its role row says meta.
                if (onlyBterms)
                {
                    foreach (int id in markedBTermIds)
                    {
                        writer.Write("\tBTerm_{0}", terms[id]);
                    }
                }
                if (!onlyBterms)
                    foreach (var term in terms)
                        writer.Write("\t{0}", term);
                writer.WriteLine();

                writer.Write("d\td\td");
                if (onlyBterms)
                {
                    foreach (int id in markedBTermIds)
                    {
                        writer.Write("\td");
                    }
                }
                if (!onlyBterms)
                    for (int i = 0; i < termCount; i++)
                        if (binaryOutput)
                            writer.Write("\td");
                        else
                            writer.Write("\tc");
                writer.WriteLine();

                writer.Write("ignore\tclass\tignore");
                if (onlyBterms)
                {
                    foreach (int id in markedBTermIds)
                    {
                        writer.Write("\tmeta");
                    }
                }
                // In full mode, the role cell of each term column is left empty.
                if (!onlyBterms)
                    for (int i = 0; i < termCount; i++)
                        writer.Write("\t");
                writer.WriteLine();

                // The id column holds the document's position, not its input id, and the title
                // column is the fixed text "noTitle".
                for (int docId = 0; docId < docCount; docId++)
                {

                    var vec = procs.bowVectors[docId];
                    var doc = procs.bows.docs[docId];

                    writer.Write("{0}", docId);
                    writer.Write("\t");
                    writer.Write("{0}", procs.bows.domains[doc.domain]);
                    writer.Write("\t");
                    writer.Write("{0}", "noTitle");
                    if (onlyBterms)
                    {
                        foreach (int id in markedBTermIds)
                        {
                            // TryGet gives 0 for a term the document's sparse vector has no entry
                            // for, so those cells print "0".
                            double freq = vec.TryGet(id, 0);
                            string freqStr;
                            // Zero is written as "0". Non-zero values become "1" in binary mode or the
                            // frequency to eight decimals otherwise.
                            if (freq == 0)
                                freqStr = "0";
                            else
                                freqStr = binaryOutput ? "1" : freq.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture);
                            writer.Write("\t");
                            writer.Write("{0}", freqStr);
                        }
                    }
                    if (!onlyBterms)
                        for (int id = 0; id < termCount; id++)
                        {
                            double freq = vec.TryGet(id, 0);
                            string freqStr;
                            if (freq == 0)
                                freqStr = "0";
                            else
                                freqStr = binaryOutput ? "1" : freq.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture);
                            writer.Write("\t");
                            writer.Write("{0}", freqStr);
                        }
                    writer.WriteLine();
                }

                writer.Flush();
            }
        }

        /// <summary>
        /// When attached as a CancelKeyPress handler, setting Cancel keeps the process running
        /// after Ctrl+C instead of ending it.
        /// </summary>
        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Builds the TF-IDF space from the bowText strings that ParseText produced. The maximum
        /// n-gram length is 1 because n-grams already arrive joined by underscores. The minimum
        /// frequency is 1 because ParseText has already filtered the vocabulary.
        /// </summary>
        private static void GetBowSpace(
            List<DomainBow> preparedBows,
            out BowSpace bowSpace,
            out ArrayList<SparseVector<double>> bowVectors)
        {
            var tokenizer = new RegexTokenizer();
            // "\w+" matches underscores, so the joined n-grams from bowText are kept whole. Stop
            // words and stemming are off because bowText is already preprocessed.
            tokenizer.TokenRegex = @"\w+";
            BowSpace newBowSpace = new BowSpace()
            {
                StopWords = null,
                Stemmer = null,
                Tokenizer = tokenizer,
                WordWeightType = WordWeightType.TfIdf,
                MaxNGramLen = 1,
                MinWordFreq = 1,
                CutLowWeightsPerc = 0.0,
                NormalizeVectors = false,
            };
            // The vectors come back in the order of preparedBows, which later outputs rely on to
            // pair vectors with documents.
            bowVectors = newBowSpace.Initialize(preparedBows.Select(bow => bow.bowText));
            bowSpace = newBowSpace;
        }

        /// <summary>
        /// Parses each line into a document in two passes over a shared TextParser and vocabulary.
        /// The first pass builds the vocabulary and the per-domain term sets. After filtering, the
        /// second pass rebuilds each document's term list against the kept vocabulary. Domains are
        /// numbered by first appearance.
        /// </summary>
        private static ParsedDocList ParseText(
            string[] inputTexts,
            string[] domainsWords,
            HashSet<string> stopwords,
            bool stopwordNgrams,
            int minTermFreq,
            int maxNGramLen,
            int minDomainOccurance,
            string stemmer,
            ProcessingObject procs)
        {

            // For example, "12 !A heart disease text" gives docId "12", Class "A" and Title "heart
            // disease text". A line with no match is counted as an error and skipped.
            string patternData = @"(?<docId>\S*)\s+!(?<Class>\S*)\s+(?<Title>[^\n]*)";
            Regex reDataHdr = new Regex(patternData, RegexOptions.Compiled);
            int errors = 0;

            ConsoleWriteLine(procs, new string('-', 70));

            DateTime start = DateTime.Now;
            long start_cpuTime = Process.GetCurrentProcess().TotalProcessorTime.Ticks;
            ParsedDocList bows = new ParsedDocList();

            List<DomainBow> preparedBows = new List<DomainBow>();
            var domainStringToId = new Dictionary<string, int>();

            VocabularyBuilder<string> vocB = new VocabularyBuilder<string>();
            List<HashSet<int>> termDomains = new List<HashSet<int>>();

            IStemmer stemmerE = null;
            if (stemmer == "stemmer")
                stemmerE = new Latino.TextMining.Stemmer(Language.English);
            else if (stemmer == "lemmatizer")
                stemmerE = new Latino.TextMining.Lemmatizer(Language.English);
            // The stop word set goes into the first argument when stopwordNgrams is true and into
            // the second otherwise. The other argument gets null.
            TextParser parser = new TextParser(
                stopwordNgrams ? stopwords : null,
                stopwordNgrams ? null : stopwords,
                stemmerE
                );

            int linesRead = 0;
            foreach (var inputText in inputTexts)
            {
                linesRead++;

                bool problem = false;
                var match = reDataHdr.Matches(inputText);
                if (match.Count != 1)
                {
                    problem = true;
                }
                else
                {
                    // A group value that comes back as its own placeholder text is treated as
                    // missing.
                    string allres = match[0].Result("${0}");
                    string gid = match[0].Result("${docId}");
                    string domain = match[0].Result("${Class}");
                    string text = match[0].Result("${Title}");
                    if (allres == "${0}")
                        allres = null;
                    if (gid == "${docId}")
                        gid = null;
                    if (domain == "${Class}")
                        domain = null;
                    if (text == "${Title}")
                        text = null;

                    int domainId = -1;
                    // The domain is registered before the id and text checks below. A line that is
                    // then rejected can still have added its domain.
                    if (domain != null)
                    {
                        int id;
                        bool contains = domainStringToId.TryGetValue(domain, out id);
                        if (!contains)
                        {
                            // Domain ids are given in first-seen order starting at 0. Each new
                            // domain gets its own term set at the same index in termDomains.
                            id = domainStringToId.Count;
                            domainStringToId.Add(domain, id);
                            termDomains.Add(new HashSet<int>());
                        }
                        domainId = id;
                    }

                    if (gid == null || domain == null || text == null || domainId == -1)
                        problem = true;
                    if (!problem)
                    {
                        {
                            // First pass: only collects terms into the vocabulary and records
                            // which domains each term id occurs in. Filtering happens afterwards,
                            // once all lines are read.
                            var data = parser.SplitWordsAndPreprocess(text, 0, null, maxNGramLen, false, false);
                            // A document with no terms is still kept. It just adds nothing to the
                            // vocabulary or to its domain's term set.
                            if (data.Count > 0)
                            {
                                var wordsAdded = vocB.AddList(data.Select(w => w.Text).ToList());
                                foreach (var wordId in wordsAdded)
                                    termDomains[domainId].Add(wordId);
                            }
                        }

                        // The id is the document's position in preparedBows, which is also its
                        // index in the bow vectors built later.
                        preparedBows.Add(new DomainBow()
                        {
                            id = preparedBows.Count(),
                            stringId = gid == null ? "Line:" + (preparedBows.Count() + 1).ToString() : gid,
                            text = text,
                            domain = domainId
                        });
                    }
                }
                if (problem)
                {
                    // errors is incremented before printing, so the first bad line is reported as
                    // 1. linesRead counts only the non-empty lines left after splitting, so it can
                    // differ from the line number in the file.
                    ConsoleWriteLine(procs, "{0}: Cannot parse line {1} from input", ++errors, linesRead);
                }
            }


            ExtensionMethods_DateTime.OutputTimeSpan(start, "create vocabulary", vocB.vocabulary.Count, procs);

            ConsoleWriteLine(procs, new string('-', 70));

            start = DateTime.Now;
            // minDomainOccurance is 2 when the preprocessing flag asks for terms present in both
            // domains, and 1 otherwise. Words listed in domainsWords are passed in lowercased.
            vocB.FinalizeAdditionsAndSort(minTermFreq, termDomains, minDomainOccurance,
                new HashSet<string>(domainsWords.Select(word => word.ToLower())), true);
            ExtensionMethods_DateTime.OutputTimeSpan(start, "finalize vocabulary", vocB.vocabulary.Count, procs);


            foreach (var bow in preparedBows)
            {
                // Second pass: parses again against the finalized vocabulary, so only terms that
                // survived the frequency and domain filters remain.
                var data = parser.SplitWordsAndPreprocess(bow.text, 0, vocB, maxNGramLen, false, false);
                // Terms are ordered by descending document frequency, and spaces inside n-grams
                // become underscores. Each n-gram thus stays a single token for the "\w+"
                // tokenizer used in GetBowSpace.
                bow.bowText = data.Select(term => term.Text).OrderByDescending(term => vocB.vocabulary[term].NumDoc).Select(term => term.Replace(' ', '_')).Aggregate(new StringBuilder(), (sb, term) => sb.Length > 0 ? sb.Append(" " + term) : sb.Append(term)).ToString();
                // terms keeps each parsed term's text together with its start and end offsets in
                // the original text.
                bow.terms = data;
            }
            // Both maps are keyed by the vocabulary's own word form, which uses spaces. This is
            // why GetBtermIds converts underscores before looking terms up.
            Dictionary<int, string> idToTerm = new Dictionary<int, string>();
            Dictionary<string, int> termToId = new Dictionary<string, int>();
            foreach (var w in vocB.vocabulary.Values)
            {
                idToTerm.Add(w.Id, w.Word);
                termToId.Add(w.Word, w.Id);
            }

            start = DateTime.Now;

            // Domain names are ordered by id, so domains[id] is the name for a document's domain
            // number.
            bows.domains = domainStringToId.OrderBy(d => d.Value).Select(d => d.Key).ToArray();
            bows.docs = preparedBows;
            bows.idToTerm = idToTerm;
            bows.termToId = termToId;
            bows.domainTermId = termDomains.ToArray();
            bows.vocBuilder = vocB;

            return bows;
        }
        private static void InitVocabularySentence(VocabularyBuilder<string> vocB, TextParser parser, int threadId, string sentence, int nGram)
        {
        }


        private static string ProcessSentence(string parsedTitle)
        {
            return "";
        }

        /// <summary>
        /// Builds new dictionaries and leaves the input unchanged. Every set name is kept, even one
        /// whose ids are all filtered out. For example, threshold 0.5 turns {4:1, 7:0.8, 9:0.5}
        /// into {4:1, 7:0.8}.
        /// </summary>
        public static Dictionary<string, Dictionary<int, double>> FilterOutliers(Dictionary<string, Dictionary<int, double>> oulierSets, double threshold)
        {
            Dictionary<string, Dictionary<int, double>> retDict = oulierSets.ToDictionary(
                heur => heur.Key,
                heur => heur.Value.Where(weightedId => weightedId.Value > threshold).ToDictionary(
                    weightedId => weightedId.Key,
                    weightedId => weightedId.Value));
            return retDict;
        }

        /// <summary>
        /// Each accepted line becomes one named set that maps ids to weights. Every error goes
        /// through ConsoleWriteLineOrThrow. With a non-null procs, the faulty line or id is logged
        /// and skipped. With a null procs, the first error throws.
        /// </summary>
        public static Dictionary<string, Dictionary<int, double>> ParseOutliers(string outlierSpec, ProcessingObject procs)
        {
            string[] outlierLines = outlierSpec == null ? new string[] { } : outlierSpec.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, Dictionary<int, double>> oulierSets = new Dictionary<string, Dictionary<int, double>>();
            int lineCount = 1;
            // Accepted line shape is "name (count): id, id(weight), ..." with an optional
            // "/number" after the count. For example, "Set A (3): 4, 7(0.8), 9" gives ids 4, 7 and
            // 9 with weights 1, 0.8 and 1.
            string pattern = @"(?<name>[^(]*) \((?<docs>[0-9]+)(/(?<bterms>[0-9]+))?\): (?<idList>[0-9,\.E\-+ ()]+)";
            Regex reRow = new Regex(pattern, RegexOptions.Compiled);
            foreach (string setDecl in outlierLines)
            {
                // Lines starting with '#' are skipped. Lines that do not match the pattern are
                // skipped without any message.
                if (setDecl.StartsWith("#")) // comment ignore
                {

                }
                else
                { 
                    var matches = reRow.Matches(setDecl);
                    if (matches.Count == 0)
                        continue;
                    var match = matches[0];
                    string allres = match.Result("${0}");
                    string name = match.Result("${name}");
                    string idCount = match.Result("${docs}");
                    string bterms = match.Result("${bterms}");
                    string ids = match.Result("${idList}");
                    if (allres == "${0}")
                        allres = null;
                    if (name == "${name}")
                        name = null;
                    if (idCount == "${docs}")
                        idCount = null;
                    if (bterms == "${bterms}")
                        bterms = null;
                    if (ids == "${idList}")
                        ids = null;
                    if (name == null || idCount == null || ids == null)
                    {
                        ConsoleWriteLineOrThrow(procs, "Errors during parsing the outliers string: (Error 1: some properties cannot be parsed)");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(name))
                        {
                            ConsoleWriteLineOrThrow(procs, "Errors during parsing the outliers string \"{0}\" (Error 2: empty outlier name)", name);
                        }
                        else
                        {
                            // Runs of non-word characters in the name collapse to a single
                            // underscore, so "Set A" is stored as "Set_A". Two names that become
                            // the same after this collide when added to the dictionary.
                            string validName = new Regex(@"\W+", RegexOptions.IgnoreCase).Replace(name, "_");
                            int idCountInt = -1;
                            int btermsInt = -1;

                            // The declared count must parse as an int. An optional "/number", when
                            // present, must also parse, or the whole line is rejected.
                            if (!int.TryParse(idCount, out idCountInt) || (!string.IsNullOrEmpty(bterms) && !int.TryParse(bterms, out btermsInt)))
                            {
                                ConsoleWriteLineOrThrow(procs, "Errors during parsing the outliers string, outlier set name:\"{0}\" (Error 3: not correct format)", validName);
                            }
                            else
                            {
                                Dictionary<int, double> outlierSet = new Dictionary<int, double>();
                                // The id list is split on commas only. Each piece may keep spaces
                                // around it, such as " 9", which int.TryParse accepts with its
                                // default number style.
                                foreach (string idRaw in ids.Split(','))
                                {
                                    int newInt = -1;
                                    double newDouble = -1;
                                    string id = idRaw;
                                    string doub = "1";
                                    // An id may carry its weight in parentheses, for example
                                    // "7(0.8)". Without parentheses the weight stays "1".
                                    if (idRaw.Contains('(') && idRaw.Contains(')'))
                                    {
                                        id = idRaw.Substring(0,idRaw.IndexOf('('));
                                        doub = idRaw.Substring(idRaw.IndexOf('(') + 1, idRaw.IndexOf(')') - idRaw.IndexOf('(') - 1);
                                    }
                                    // The weight is parsed with the invariant culture, so a
                                    // decimal point is always '.'. The list separator ','
                                    // therefore cannot be used as a decimal mark.
                                    if (int.TryParse(id, out newInt) &&
                                        double.TryParse(doub, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out newDouble))
                                    {
                                        if(!outlierSet.ContainsKey(newInt))
                                            outlierSet.Add(newInt, newDouble);
                                        else
                                            ConsoleWriteLineOrThrow(procs, "Errors during parsing the outliers string, outlier set name:\"{0}\" (Error 4: id: {1} duplicated in the list)", validName, newInt);
                                    }
                                    else
                                    {
                                        ConsoleWriteLineOrThrow(procs, "Errors during parsing the outliers string, outlier set name:\"{0}\" (Error 5: id: {1} cannot be parsed as int)", validName, idRaw);
                                    }
                                }
                                // The set is accepted only if the number of distinct parsed ids
                                // equals the declared count. Duplicates and unparsable ids are
                                // left out of the set, so either of them makes this check fail.
                                if(outlierSet.Count != idCountInt)
                                {
                                    ConsoleWriteLineOrThrow(procs, "Errors during parsing the outliers string, outlier set name:\"{0}\" (Error 6: count of documents different from actual number of document ids)", validName);
                                }
                                else
                                {
                                    oulierSets.Add(validName, outlierSet);
                                }
                                lineCount++;
                            }
                        }
                    }
                }
            }

            // An input that yields no set at all is reported. With a null procs this throws
            // instead of logging.
            if (!oulierSets.Any())
            {
                ConsoleWriteLineOrThrow(procs, "No valid outlier set could be parsed out of outliers string!");
            }
            return oulierSets;
        }

        /// <summary>
        /// Sends data to the outlier web service, polls its progress and parses the returned ids.
        /// Only FaultException is caught, and that case logs and returns an empty array. Any other
        /// exception reaches the caller.
        /// </summary>
        private static int[] GetOutliersWS(string data, string classifierType, int numElem, int progressSleep, ProcessingObject procs)
        {
            int[] ret = new int[] { };


            long tstart = DateTime.Now.Ticks;

            try
            {
                OutliersClient client = new OutliersClient();
                ConsoleWriteLine(procs, "Calculating outliers using external procedure");

                ConsoleWriteLine(procs, "    calling web service start... (may take a while)");
                long wsStartStart = DateTime.Now.Ticks;
                string jobID = client.start(data, classifierType);
                ConsoleWriteLine(procs, "    web service started with id: {0} in {1}ms", jobID, (int)TimeSpan.FromTicks(DateTime.Now.Ticks - wsStartStart).TotalMilliseconds);

                bool finish = false;
                wsStartStart = DateTime.Now.Ticks;
                ConsoleWriteLine(procs, "    waiting for: {0}ms", (int)TimeSpan.FromTicks(DateTime.Now.Ticks - wsStartStart).TotalMilliseconds);
                // Polls until the service reports exactly 100 percent, sleeping progressSleep
                // milliseconds between calls.
                while (!finish)
                {
                    wsStartStart = DateTime.Now.Ticks;
                    int prgrs = client.getProgress(jobID);
                    ConsoleWriteLine(procs, "    web service progress reported: {0}% in {1}ms", prgrs, (int)TimeSpan.FromTicks(DateTime.Now.Ticks - wsStartStart).TotalMilliseconds);
                    finish = (prgrs == 100);
                    if (!finish)
                        Thread.Sleep(progressSleep);
                }
                ConsoleWriteLine(procs, "    web service job {0} finished, getting results", jobID);
                wsStartStart = DateTime.Now.Ticks;
                string results = client.getResults(jobID);
                ConsoleWriteLine(procs, "    web service job {0} results retrieved in {1}ms", jobID, (int)TimeSpan.FromTicks(DateTime.Now.Ticks - wsStartStart).TotalMilliseconds);
                ConsoleWriteLine(procs, "    results length: {0} characters", results.Length);
                // Only the first 256 characters are logged, or the whole result when it is
                // shorter.
                ConsoleWriteLine(procs, "    result (first 256 chars): {0}", results.Substring(0, Math.Min(results.Length, 256)));

                ConsoleWriteLine(procs, "Finished calculating outliers using external procedure");
                // The result text is split on every non-digit, and only ids within [0, numElem)
                // are kept. Any other format of result therefore reduces to its digit runs.
                string[] outliers = (new Regex("[^0-9]")).Split(results).Where(s => !string.IsNullOrWhiteSpace(s) && int.TryParse(s, out var dummy)).ToArray();
                // For example, the result "3;17,x42" with numElem 20 splits into the digit runs 3,
                // 17 and 42. Only 3 and 17 are kept, since 42 is not below 20.
                ret = outliers.Select(match => int.Parse(match)).Where(index => index >= 0 && index < numElem).ToArray();
            }
            catch (FaultException e)
            {
                ConsoleWriteLine(procs, "Internal Outlier Web Service Error. Error description: {0}!", e.Message);
            }

            // The elapsed milliseconds are divided by 1000f, so the time prints in seconds with a
            // fraction. For example, 2500 ms prints as 2.5.
            ConsoleWriteLine(procs, "Total time spent for outlier detection {0}s", (int)TimeSpan.FromTicks(DateTime.Now.Ticks - tstart).TotalMilliseconds / 1000f);
            return ret;
        }

        /// <summary>
        /// Joins the indexes with ", ". An empty array gives "{no outliers}".
        /// </summary>
        private static string OultiersIndexesToString(int[] outlierIndexes, int maxOutput)
        {
            string outliers = "";
            if (outlierIndexes.Length == 0)
                outliers = "{no outliers}";
            else
            {
                if (outlierIndexes.Length > maxOutput)
                {
                    // When there are too many indexes, a head and a tail are printed around "...".
                    for (int i = 0; i < maxOutput / 2; i++)
                        outliers += outlierIndexes[i] + ", ";
                    outliers += "...";
                    // The tail starts one position later than the head's length would suggest. For
                    // example, ten indexes with maxOutput 4 print entries 0 and 1, then "...",
                    // then only entry 9.
                    for (int i = outlierIndexes.Length - maxOutput / 2 + 1; i < outlierIndexes.Length; i++)
                        outliers += ", " + outlierIndexes[i];
                }
                else
                {
                    for (int i = 0; i < outlierIndexes.Length - 1; i++)
                        outliers += outlierIndexes[i] + ", ";

                    outliers += outlierIndexes[outlierIndexes.Length - 1];
                }
            }
            return outliers;
        }

    }
}
