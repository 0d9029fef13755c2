/*
 * Runs the term-discovery program end to end on a small labelled corpus and checks its report
 * strings, error messages and helper routines. RunCorpus fills a ProcessingObject with fixed
 * settings and passes it to Program.Run. The tests then read the results from that same object.
 * Each test that needs results makes its own run, so tests that change the object, such as
 * ChangeBterms, do not affect the others. The remaining tests call single helpers directly:
 * outlier parsing, vocabulary counting, n-gram splitting and the ROC and ordering functions of
 * Heuristic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BTermDiscovery;
using Latino;
using Xunit;

namespace Tests
{
    public class BTermDiscoveryTests
    {
        internal static readonly string Corpus = string.Join("\n", new[] {
            "1 !A migraine attack with serotonin release and platelet aggregation",
            "2 !A migraine headache and stress trigger the attack",
            "3 !A serotonin in migraine patients with stress",
            "4 !A platelet aggregation in migraine attack",
            "5 !B magnesium lowers platelet aggregation and stress",
            "6 !B magnesium deficiency and serotonin release",
            "7 !B magnesium in patients with stress",
            "8 !B magnesium blocks serotonin release in platelet" });

        /// <summary>
        /// A non-null docs replaces the built-in corpus. The other settings are fixed: two B-terms,
        /// one per line, and an outlier text with a "#" comment line and a set "svm" of two ids, of
        /// which id 6 has weight 0.9.
        /// </summary>
        internal static ProcessingObject RunCorpus(string docs = null)
        {
            var procs = new ProcessingObject
            {
                sbConsole = new StringBuilder(),
                domainsWords = new string[] { },
                ensembleDefin = Program.ensDefinition,
                documentSource = docs ?? Corpus,
                bTerms = "serotonin\nplatelet aggregation",
                outliers = "#comment\nsvm (2): 2, 6(0.9)",
                penalizeNotAppearMin1EveryDomain = true,
                minFrequency = 2,
                nGram = 2,
                stemmer = "stemmer"
            };
            // Run writes its results back into procs, which is returned so that callers can assert
            // on it.
            Program.Run(procs);
            return procs;
        }

        [Fact]
        public void BatchRunComputesHeuristicsAndOutputs()
        {
            var procs = RunCorpus();
            // A full run is expected to leave the progress at 80, while the whitespace-only run
            // below expects 100.
            Assert.Equal(80, procs.progressPercent);
            Assert.Contains(procs.hevristics, h => h.attrName == "ens:ensemble_Pos");
            var scores = Program.ToStringHevrScores(procs).Split('\n');
            Assert.StartsWith("TermId\tTerm\t", scores[0]);
            // The report is expected to have one line per term of the first heuristic plus two
            // more lines, and the header is one of them.
            Assert.Equal(procs.hevristics[0].terms.Length + 2, scores.Length);
            // The weight written as "6(0.9)" in the input is expected back with a space, as "6
            // (0.9)".
            Assert.Contains("svm (2): 2, 6 (0.9)", Program.ToStringOutlierSets(procs));
            Assert.Contains("1\tA\t", Program.ToStringLndoc(procs));
            // The bigram "platelet aggregation" is stemmed to "platelet aggreg" and is expected
            // with an underscore between the stems.
            Assert.Contains("platelet_aggreg", Program.ToStringBowSpace(procs));
            Assert.Contains("AuROC", Program.ToStringHevrStatistics(procs));
            Assert.Contains("Element Heuristics", Program.ToStringEnsembleVotes(procs));
        }

        [Fact]
        public void BadLinesAndEmptyInputAreReported()
        {
            var procs = RunCorpus(Corpus + "\nno domain here");
            Assert.Contains("1: Cannot parse line 9 from input", procs.sbConsole.ToString());
            // Whitespace-only input should stop with "No data!" and leave hevristics null.
            procs = RunCorpus("  ");
            Assert.Contains("No data!", procs.sbConsole.ToString());
            Assert.Equal(100, procs.progressPercent);
            Assert.Null(procs.hevristics);
        }

        [Fact]
        public void ParseOutliersReadsWeightsAndSkipsComments()
        {
            // The set name "set A" is expected as the key "set_A". An id given without a weight,
            // such as 4, gets 1.0, and sets keep their input order.
            var sets = Program.ParseOutliers("# note\nset A (3): 4, 7(0.8), 9\nb (1/5): 2", null);
            Assert.Equal(new[] { "set_A", "b" }, sets.Keys.ToArray());
            Assert.Equal(0.8, sets["set_A"][7]);
            Assert.Equal(1.0, sets["set_A"][4]);
            // With the threshold 0.5, id 1 (weight 0.5) is dropped, while ids 2 (0.6) and 3 (1.0
            // by default) are kept.
            var filtered = Program.FilterOutliers(Program.ParseOutliers("s (3): 1(0.5), 2(0.6), 3", null), 0.5);
            Assert.Equal(new[] { 2, 3 }, filtered["s"].Keys.ToArray());
        }

        [Theory]
        [InlineData("s (x): 1", "No valid outlier set")]
        [InlineData("s (99999999999): 1", "Error 3")]
        [InlineData("s (2): 1, 1", "Error 4")]
        [InlineData("s (2): 1, 2(a)", "Error 5")]
        [InlineData("s (3): 1, 2", "Error 6")]
        public void ParseOutliersReportsErrors(string spec, string error)
        {
            // With a console object, each bad spec must write its message there; with null
            // instead, the same spec must throw Exception.
            var procs = new ProcessingObject { sbConsole = new StringBuilder(), sbConsoleActive = true };
            Program.ParseOutliers(spec, procs);
            Assert.Contains(error, procs.sbConsole.ToString());
            Assert.Throws<Exception>(() => Program.ParseOutliers(spec, null));
        }

        [Fact]
        public void VocabularyCountsAndFinalizesByDomain()
        {
            var voc = new VocabularyBuilder<string>();
            var ids1 = voc.AddList(new List<string> { "a", "b", "a" });
            var ids2 = voc.AddList(new List<string> { "a", "c" });
            Assert.Equal(3, voc.vocabulary["a"].Num);
            Assert.Equal(2, voc.vocabulary["a"].NumDoc);
            // "b", seen in one list only, is expected to be dropped. "c", also seen once, is
            // expected to stay because it is in the set passed last. "a" is expected to get id 0.
            voc.FinalizeAdditionsAndSort(1, new List<HashSet<int>> { ids1, ids2 }, 2, new HashSet<string> { "c" });
            Assert.Equal(new[] { "a", "c" }, voc.vocabulary.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(0, voc.vocabulary["a"].Id);
            // integer keys spread over slots, merged when finalized
            var ints = new VocabularyBuilder<int>(2, 0);
            ints.AddList(new List<int> { 1, 2, 3, 2 });
            ints.FinalizeAdditionsAndSort(1);
            // 2, counted twice, is expected first, and 1 and 3, counted once each, follow it.
            Assert.Equal(new[] { 2, 1, 3 }, ints.vocabulary.OrderBy(w => w.Value.Id).Select(w => w.Key).ToArray());
        }

        [Fact]
        public void TextParserMakesNGramsWithOffsetsAndStopWords()
        {
            var text = "The Migraine attacks, of patients";
            var words = new TextParser(null, new HashSet<string> { "the", "of" }, new Latino.TextMining.Stemmer(Latino.TextMining.Language.English))
                .SplitWordsAndPreprocess(text, 0, null, 2, false, false);
            // The stop words "The" and "of" give no n-grams of their own, yet "attack patient"
            // joins the words on either side of the dropped "of".
            Assert.Equal(new[] { "migrain", "migrain attack", "attack", "attack patient", "patient" }, words.Select(w => w.Text).ToArray());
            // StartIndex and EndIndex point into the original text with an exclusive end, so the
            // n-gram maps back to its unstemmed, cased source.
            Assert.Equal("Migraine attacks", text.Substring(words[1].StartIndex, words[1].EndIndex - words[1].StartIndex));
            var ngramStop = new TextParser(new HashSet<string> { "of" }, null, null).SplitWordsAndPreprocess("pain of head", 0, null, 3, false, false);
            // A word in the first set, here "of", may sit inside an n-gram but is not expected
            // alone or at either end of one: there is no "pain of" or "of head".
            Assert.Equal(new[] { "pain", "pain of head", "head" }, ngramStop.Select(w => w.Text).ToArray());
        }

        [Fact]
        public void HeuristicRocOrderingAndSerialization()
        {
            var best = new[] { new Heuristic.Score { value = 3, positive = true }, new Heuristic.Score { value = 2 }, new Heuristic.Score { value = 1 } };
            // The only positive score has the highest value, so the AUC is 1. Reversed, it has the
            // lowest value and the AUC is 0.
            Assert.Equal(1.0, Heuristic.CalcAuROC(best));
            Assert.Equal(0.0, Heuristic.CalcAuROC(best.Reverse().ToArray()));
            var roc = Heuristic.GetRoc(4, best);
            Assert.Equal(2, roc.Length);
            var ties = new[] { new Heuristic.Score { value = 1, orgPos = 1 }, new Heuristic.Score { value = 1, orgPos = 0, positive = true } };
            // Both scores tie at 1. positiveFirst must put the positive score first, and
            // originalId must put orgPos 0 first.
            Assert.True(Heuristic.OrderScoresExact(ties, true, Heuristic.SameScoreInnerOrdering.positiveFirst)[0].positive);
            Assert.Equal(0, Heuristic.OrderScoresExact(ties, true, Heuristic.SameScoreInnerOrdering.originalId)[0].orgPos);

            var h = RunCorpus().hevristics.Last();
            var ms = new MemoryStream();
            new BinarySerializer(ms).WriteObject(h);
            // Reading starts from the beginning of the stream that was just written.
            ms.Position = 0;
            var back = new BinarySerializer(ms).ReadObject<Heuristic>();
            Assert.Equal(h.attrName, back.attrName);
            Assert.Equal(h.terms, back.terms);
            Assert.Equal(h.scores.Select(s => s.value), back.scores.Select(s => s.value));
        }

        [Fact]
        public void BtermFrequenciesAndAttributeFiles()
        {
            var procs = RunCorpus();
            var freqs = Program.GetBtermFrequencies(procs, new[] { "serotonin", "nothing" });
            Assert.Equal(4, freqs["serotonin"]);
            // A term that never occurs is expected as a key with 0, not as a missing key.
            Assert.Equal(0, freqs["nothing"]);
            var file = Path.GetTempFileName();
            Program.ToStringBowSpaceAttributed(procs, procs.BTerms, false, false, file, false);
            var lines = File.ReadAllLines(file);
            // The file has three header lines (names, types, roles) and then one line per corpus
            // document.
            Assert.Equal(3 + 8, lines.Length);
            Assert.StartsWith("id\tc_l_a_s_s\ttitle\t", lines[0]);
            Assert.StartsWith("d\td\td\tc\tc", lines[1]);
            Assert.StartsWith("ignore\tclass\tignore\t\t", lines[2]);
            var serotonin = lines[0].Split('\t').ToList().IndexOf("serotonin");
            // Document 1 contains serotonin and gets an eight-decimal weight; document 2 lacks it
            // and gets "0".
            Assert.Matches("^0\\.\\d{8}$", lines[3].Split('\t')[serotonin]);
            Assert.Equal("0", lines[4].Split('\t')[serotonin]);
            // With the changed flags, the file keeps only a "BTerm_" column of 1 and 0. Ids start
            // at 0, and each title is "noTitle".
            Program.ToStringBowSpaceAttributed(procs, procs.BTerms, true, false, file, true);
            lines = File.ReadAllLines(file);
            Assert.Equal(new[] { "id\tc_l_a_s_s\ttitle\tBTerm_serotonin", "d\td\td\td", "ignore\tclass\tignore\tmeta", "0\tA\tnoTitle\t1", "1\tA\tnoTitle\t0" }, lines.Take(5));
        }

        [Fact]
        public void ChangeBtermsRemarksScores()
        {
            var procs = RunCorpus();
            Program.ChangeBterms(procs, "magnesium");
            // After the change, each heuristic has exactly one positive score, and it points at
            // the term magnesium.
            Assert.All(procs.hevristics, h => Assert.Equal(1, h.scores.Count(s => s.positive)));
            Assert.All(procs.hevristics, h => Assert.Equal("magnesium", h.terms[h.scores.Single(s => s.positive).orgPos]));
            // A B-term given in stemmed form with a space is expected to match the stored key
            // "platelet_aggreg".
            Program.ChangeBterms(procs, "platelet aggreg");
            Assert.All(procs.hevristics, h => Assert.Equal("platelet_aggreg", h.terms[h.scores.Single(s => s.positive).orgPos]));
        }
    }
}
