/*
 * Exercises the CrossBee heuristic widgets from construction to evaluation. Dataset turns the
 * BTermDiscovery test corpus into a labeled bag-of-words dataset, and Outliers builds a small
 * weighted outlier heuristic that several tests reuse. The tests build standard, outlier, ensemble
 * and calculated heuristics and combine them. They round-trip outlier specifications through their
 * text form, detect outliers by cross-validation with a centroid classifier, apply heuristics to
 * rank and measure terms against a chosen b-term, and serialize applied heuristics. Each test
 * builds its own data, so no state is shared between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BTermDiscovery;
using CrossBeeInterfaces;
using CrossBeeInterfaces.Heurisitcs;
using Latino;
using Latino.Model;
using Latino.TextMining;
using LatinoInterfaces;
using Xunit;

namespace Tests
{
    public class CrossBeeTests
    {
        /// <summary>
        /// Builds the labeled dataset that the evaluation and serialization tests use. bowSpace is
        /// handed back so that callers can map a feature index, which RankTerms returns as a string
        /// key, back to its word and frequency.
        /// </summary>
        static LabeledDataset<string, SparseVector<double>> Dataset(out BowSpace bowSpace)
        {
            // Each corpus line is split on its first two spaces only, so p[2] keeps the whole text
            // with its spaces. p[1] becomes the label.
            var lines = BTermDiscoveryTests.Corpus.Split('\n').Select(l => l.Split(new[] { ' ' }, 3)).ToList();
            // Only words seen at least twice become features, using unigrams, with no low-weight
            // cutting and no normalization.
            bowSpace = new BowSpace { MinWordFreq = 2, MaxNGramLen = 1, CutLowWeightsPerc = 0, NormalizeVectors = false };
            var vectors = bowSpace.Initialize(lines.Select(p => p[2]));
            // Vectors come back in input order, so example i pairs line i's label with vector i.
            return new LabeledDataset<string, SparseVector<double>>(lines.Select((p, i) => new LabeledExample<string, SparseVector<double>>(p[1], vectors[i])));
        }

        static Heuristics Outliers()
        {
            // Gives document 1 weight 1.0 and document 4 weight 0.5. The spec test expects this to
            // print as "out (2): 1, 4 (0.5)", so a weight of 1.0 is written without a parenthesis.
            return CrossBeeIntf.ConstructOutlierHeuristics("out", false, new Dictionary<int, double> { { 1, 1.0 }, { 4, 0.5 } });
        }

        [Fact]
        public void HeuristicWidgetsBuildNamesAndStructure()
        {
            var standard = CrossBeeIntf.ConstructStandardHeurisitc(" ", StandardHeurisitc.Specification.freqDoc);
            // The all-in-one constructor is expected to produce exactly 15 standard heuristics.
            Assert.Equal(15, CrossBeeIntf.ConstructAllStandardHeurisitc().Elements.Count);
            var fromList = CrossBeeIntf.ConstructOutlierHeuristics("list", true, new List<int> { 3, 5 });
            // A plain index list gives every listed document weight 1.0, as read here for document
            // 5.
            Assert.Equal(1.0, ((OutlierHeustistic)fromList.Elements[0]).DocOutlierWeighted[5]);
            var ensemble = CrossBeeIntf.ConstructEnsembleHeuristics("ens", new List<Heuristics> { standard, fromList });
            var calc = CrossBeeIntf.ConstructCalculatedHeuristics("calc", CalculatedHeustistic.Calculation.Sum, new List<Heuristics> { standard });
            var all = CrossBeeIntf.CombineHeuristics(new List<Heuristics> { standard, ensemble, calc });
            // Only top-level names are listed. The standard heuristic is named after its
            // specification, freqDoc, and the single-space name passed above does not show up. The
            // ensemble's and calculation's members are not listed.
            Assert.Equal(new[] { "freqDoc", "ens", "calc" }, CrossBeeIntf.GetHeuristicNames(all));
            var structure = CrossBeeIntf.GetHeuristicStructure(all);
            // The structure holds one dictionary per top element. Index 1 is the ensemble, and its
            // subHeuristics entry lists its two members.
            Assert.Equal("EnsembleHeustistic", structure[1]["type"]);
            Assert.Equal(2, ((IList<Dictionary<string, object>>)structure[1]["subHeuristics"]).Count);
            // An int array is accepted neither as a list nor as a weighted dictionary. It throws a
            // plain Exception whose message names the 'Outlier Document Indexes' input.
            var e = Assert.Throws<Exception>(() => CrossBeeIntf.ConstructOutlierHeuristics("x", false, new[] { 1 }));
            Assert.Contains("'Outlier Document Indexes' input", e.Message);
        }

        [Fact]
        public void OutlierSpecificationRoundTrip()
        {
            // The "#c" line yields no heuristic, and the p_ prefix is prepended to svm. "5(0.9)"
            // weights document 5 by 0.9, while 0 and 8 carry no weight suffix.
            var loaded = CrossBeeIntf.LoadOutlierHeuristics("p_", "#c\nsvm (3): 0, 5(0.9), 8", true);
            Assert.Equal("p_svm", loaded.Elements.Single().Name);
            var spec = CrossBeeIntf.OutlierHeuristicsSpec(new List<Heuristics> { loaded, Outliers() });
            // Writing adds a space before the weight parenthesis and puts one heuristic per line
            // in input order. Each line ends with the platform newline, hence the Replace.
            Assert.Equal("p_svm (3): 0, 5 (0.9), 8\r\nout (2): 1, 4 (0.5)\r\n".Replace("\r\n", Environment.NewLine), spec);
            // The prefix is empty on reload because the written names already carry p_.
            var again = CrossBeeIntf.LoadOutlierHeuristics("", spec, true);
            Assert.Equal(0.9, ((OutlierHeustistic)again.Elements[0]).DocOutlierWeighted[5]);
        }

        [Fact]
        public void OutlierDetectionByCrossValidation()
        {
            BowSpace bow;
            var ds = Dataset(out bow);
            // swap two labels: those documents are misclassified in every repetition
            ds = new LabeledDataset<string, SparseVector<double>>(ds.Select((ex, i) => i == 0 ? new LabeledExample<string, SparseVector<double>>("!B", ex.Example)
                : i == 7 ? new LabeledExample<string, SparseVector<double>>("!A", ex.Example) : ex));
            var csf = new CentroidClassifier();
            // Documents 0 and 7 are expected in the result. With the other arguments unchanged,
            // raising the fourth argument from 3 to 4 gives an empty list, as checked further
            // down.
            var list = (List<int>)CrossBeeIntf.OutlierDetectionViaCrossValidation(csf, ds, 3, 3, 4, false, false, 0, CrossBeeIntf.OutlierWeighting.NoWeighting);
            Assert.Empty(csf.Predict(ds[0].Example).Scores); // the folds train a copy, not the given classifier
            Assert.Contains(0, list);
            Assert.Contains(7, list);
            var abs = (Dictionary<int, double>)CrossBeeIntf.OutlierDetectionViaCrossValidation(new CentroidClassifier(), ds, 3, 1, 4, true, true, 5, CrossBeeIntf.OutlierWeighting.AbsoluteNumber);
            // Under AbsoluteNumber, document 0 scores 3.0. Under RelativePercentage, the same call
            // gives 1.0, that is, 3 out of 3.
            Assert.Equal(3.0, abs[0]);
            var rel = (Dictionary<int, double>)CrossBeeIntf.OutlierDetectionViaCrossValidation(new CentroidClassifier(), ds, 3, 1, 4, true, true, 5, CrossBeeIntf.OutlierWeighting.RelativePercentage);
            Assert.Equal(1.0, rel[0]);
            Assert.Empty((List<int>)CrossBeeIntf.OutlierDetectionViaCrossValidation(new CentroidClassifier(), ds, 3, 4, 4, false, false, 0, CrossBeeIntf.OutlierWeighting.NoWeighting));
            // One fold index is given per example, alternating 0 and 1 over the 8 examples, and
            // one predicted label comes back per example.
            var folds = CrossBeeIntf.CrossValidationPredictions_SimilarAsInLatinoCF(new CentroidClassifier(), ds, new List<int> { 0, 1, 0, 1, 0, 1, 0, 1 });
            Assert.Equal(8, folds.Length);
            Assert.All(folds, label => Assert.Contains(label, new[] { "!A", "!B" }));
        }

        [Fact]
        public void EvaluationWidgetsRankAndMeasure()
        {
            BowSpace bow;
            var ds = Dataset(out bow);
            var heuristics = CrossBeeIntf.CombineHeuristics(new List<Heuristics> {
                CrossBeeIntf.ConstructStandardHeurisitc("", StandardHeurisitc.Specification.freqTerm),
                Outliers(),
                CrossBeeIntf.ConstructEnsembleHeuristics("ens", new List<Heuristics> { CrossBeeIntf.ConstructStandardHeurisitc("", StandardHeurisitc.Specification.tfidfSum), Outliers() }),
                CrossBeeIntf.ConstructCalculatedHeuristics("calc", CalculatedHeustistic.Calculation.Sum, new List<Heuristics> { CrossBeeIntf.ConstructStandardHeurisitc("", StandardHeurisitc.Specification.freqTerm), Outliers() }) });
            var applied = CrossBeeIntf.ApplyHeurisitcs(ds, heuristics);
            // the calculated sum: each element's scores over their L1 length, halved, added
            var freq = applied.Elements[0].HeuristicCalculation.scores.Select(s => s.value).ToArray();
            var outl = applied.Elements[1].HeuristicCalculation.scores.Select(s => s.value).ToArray();
            // Worked example: with freq {2, 2} and outl {1, 0}, the first term gets (2/4 + 1/1) /
            // 2 = 0.75 and the second (2/4 + 0/1) / 2 = 0.25.
            var sum = freq.Select((f, i) => (f / freq.Sum() + outl[i] / outl.Sum()) / 2).ToArray();
            // A tolerance is used because the summation order may differ from the library's.
            Assert.Equal(sum, applied.Elements[3].HeuristicCalculation.scores.Select(s => s.value), (a, b) => Math.Abs(a - b) < 1e-12);
            Assert.All(applied.Elements, h => Assert.NotNull(h.HeuristicCalculation));
            // The ensemble's attribute name is its own name followed by a suffix describing its
            // voting rule.
            Assert.Equal("ens_VotesAndPos_1/3_OfAllTerms", applied.Elements[2].HeuristicCalculation.attrName);
            // Keys are feature indexes as strings, in descending order of value, as the next line
            // checks.
            var ranked = (List<KeyValuePair<string, double>>)CrossBeeIntf.RankTerms(applied);
            Assert.True(ranked.Zip(ranked.Skip(1), (a, b) => a.Value >= b.Value).All(x => x));
            var top = bow.Words[int.Parse(ranked[0].Key)];
            // The top value equals that word's frequency in the BowSpace, so the ranking follows
            // the freqTerm scores.
            Assert.Equal(top.Freq, ranked[0].Value);
            var bterms = new List<string> { ranked[0].Key };
            // Taking the top-ranked term as the only b-term gives freqTerm a best-case AUROC of
            // 1.0.
            var perf = (Dictionary<string, Heuristic.Statistics>)CrossBeeIntf.GetPerformanceMeasures(applied, bterms);
            Assert.Equal(1, perf["freqTerm"].btermNum);
            Assert.Equal(1.0, perf["freqTerm"].auRocBest);
            var roc = (Dictionary<string, double[][]>)CrossBeeIntf.GetRocCurves(applied, bterms);
            // ROC curves are keyed by heuristic name in the order of the combined elements.
            Assert.Equal(new[] { "freqTerm", "out", "ens", "calc" }, roc.Keys.ToArray());
            var viper = (Dictionary<string, double[]>)CrossBeeIntf.GetViperMeasures(applied, bterms);
            // There is one value per break in positiveInFirstNBreak. The last is 1.0, since by
            // then the single b-term is counted.
            Assert.Equal(Heuristic.Statistics.positiveInFirstNBreak.Length, viper["freqTerm"].Length);
            Assert.Equal(1.0, viper["freqTerm"].Last());
        }

        [Fact]
        public void HeuristicsSerializationRoundTrip()
        {
            BowSpace bow;
            var applied = CrossBeeIntf.ApplyHeurisitcs(Dataset(out bow), CrossBeeIntf.CombineHeuristics(new List<Heuristics> {
                CrossBeeIntf.ConstructStandardHeurisitc("", StandardHeurisitc.Specification.freqDoc),
                CrossBeeIntf.ConstructEnsembleHeuristics("ens", new List<Heuristics> { Outliers() }) }));
            // Save and Load round-trip the whole applied object, including the ensemble's nested
            // outlier weights.
            var back = (Heuristics)LatinoCF.Load(LatinoCF.Save(applied));
            Assert.Equal(new[] { "freqDoc", "ens" }, CrossBeeIntf.GetHeuristicNames(back));
            Assert.Equal(applied.Elements[0].HeuristicCalculation.scores.Select(s => s.value), back.Elements[0].HeuristicCalculation.scores.Select(s => s.value));
            // Document 1 keeps the weight of 1 that Outliers gave it.
            Assert.Equal(1, ((OutlierHeustistic)((EnsembleHeustistic)back.Elements[1]).Elements[0]).DocOutlierWeighted[1]);
        }
    }
}
