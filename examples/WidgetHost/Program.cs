// Does the workflow host's part for the widgets of CrossBeeInterfaces and LatinoInterfaces:
// reads the inputs, calls the widgets in a small workflow and prints what comes back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BTermDiscovery;
using CrossBeeInterfaces;
using CrossBeeInterfaces.Heurisitcs;
using Latino;
using Latino.Model;
using Latino.TextMining;
using LatinoInterfaces;

namespace WidgetHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Exactly two arguments are required; with any other count only the usage line is
            // printed and nothing is run.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: WidgetHost.exe <data folder with Input/Documents.txt, BTerms.txt, Outliers.txt> <corpus text file>");
                return;
            }
            // The CrossBee inputs are read from the Input subfolder of the first argument, while
            // the corpus file is used as given, so both parts run on every call.
            CrossBee(Path.Combine(args[0], "Input"));
            Latino(args[1]);
        }

        static void Print(string title, object value)
        {
            // Title and value go on one line, with the value rendered recursively by Format.
            Console.WriteLine("{0}: {1}", title, Format(value));
        }

        static string Format(object value)
        {
            // Strings are tested before IEnumerable because a string is itself enumerable and
            // would otherwise print as a list of characters; null prints as the bare word null.
            if (value is string || value == null)
                return value == null ? "null" : "\"" + value + "\"";
            // Dictionaries are tested before IEnumerable so that they print as {key: value} rather
            // than as a list of entry objects; for example a map from "k" to a list holding "d"
            // prints as {"k": ["d"]}.
            if (value is IDictionary)
                return "{" + string.Join(", ", ((IDictionary)value).Keys.Cast<object>().Select(key => Format(key) + ": " + Format(((IDictionary)value)[key]))) + "}";
            if (value is IEnumerable)
                return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Format)) + "]";
            // Statistics rows use their tab-separated text, trimmed so that no trailing line break
            // splits the printed line.
            if (value is Heuristic.Statistics)
                return ((Heuristic.Statistics)value).ToStringTabSep().Trim();
            return value.ToString();
        }

        static void CrossBee(string input)
        {
            // the host builds the labelled term dataset from "id !domain text" lines
            var lines = File.ReadAllLines(Path.Combine(input, "Documents.txt")).Select(line => line.Split(new[] { ' ' }, 3)).Where(p => p.Length == 3 && p[1].StartsWith("!")).ToList();
            // Words kept in the vocabulary must occur at least twice, n-grams go up to two words,
            // and vectors stay unnormalised.
            var bowSpace = new BowSpace { Stemmer = new Lemmatizer(Language.English), MinWordFreq = 2, MaxNGramLen = 2, CutLowWeightsPerc = 0, NormalizeVectors = false };
            var vectors = bowSpace.Initialize(lines.Select(p => p[2]));
            // Each line was split into at most three parts, so p[1] is the "!domain" token and the
            // label is that token without its "!"; the i-th label is paired with vectors[i], which
            // relies on Initialize returning vectors in the order of the texts it was given.
            var ds = new LabeledDataset<string, SparseVector<double>>(lines.Select((p, i) => new LabeledExample<string, SparseVector<double>>(p[1].Substring(1), vectors[i])));

            var standard = CrossBeeIntf.ConstructStandardHeurisitc("", StandardHeurisitc.Specification.freqTerm);
            Print("Standard heuristic", CrossBeeIntf.GetHeuristicNames(standard));
            Print("All standard heuristics", CrossBeeIntf.GetHeuristicNames(CrossBeeIntf.ConstructAllStandardHeurisitc()));
            // Both runs use the same classifier settings and differ only in weighting, so the two
            // outputs can be compared directly.
            var weighted = CrossBeeIntf.OutlierDetectionViaCrossValidation(new CentroidClassifier(), ds, 5, 1, 5, true, true, 1, CrossBeeIntf.OutlierWeighting.RelativePercentage);
            var unweighted = CrossBeeIntf.OutlierDetectionViaCrossValidation(new CentroidClassifier(), ds, 5, 1, 5, true, true, 1, CrossBeeIntf.OutlierWeighting.NoWeighting);
            Print("Outlier documents (weighted)", weighted);
            Print("Outlier documents (list)", unweighted);
            var outlierW = CrossBeeIntf.ConstructOutlierHeuristics("cvWeighted", true, weighted);
            var outlierL = CrossBeeIntf.ConstructOutlierHeuristics("cvList", false, unweighted);
            // A plain number list given as outlier input is expected to fail here; the failure is
            // caught and only its message is printed, so the rest of the run goes on.
            try { CrossBeeIntf.ConstructOutlierHeuristics("wrong", false, "1, 2"); }
            catch (Exception e) { Print("Wrong outlier input", e.Message); }
            var calculated = CrossBeeIntf.ConstructCalculatedHeuristics("calculated", CalculatedHeustistic.Calculation.Sum, new List<Heuristics> { standard, outlierW });
            var ensemble = CrossBeeIntf.ConstructEnsembleHeuristics("ensemble", new List<Heuristics> { standard, outlierL, outlierW });
            var loaded = CrossBeeIntf.LoadOutlierHeuristics("outFreq", File.ReadAllText(Path.Combine(input, "Outliers.txt")), true);
            Print("Loaded outlier heuristics", CrossBeeIntf.GetHeuristicNames(loaded));
            Print("Outlier specification", CrossBeeIntf.OutlierHeuristicsSpec(new List<Heuristics> { loaded, outlierW }));
            var all = CrossBeeIntf.CombineHeuristics(new List<Heuristics> { standard, outlierW, calculated, ensemble, loaded });
            Print("Combined heuristic names", CrossBeeIntf.GetHeuristicNames(all));
            Print("Structure", CrossBeeIntf.GetHeuristicStructure(all));

            var applied = CrossBeeIntf.ApplyHeurisitcs(ds, all);
            // RankTerms is cast to a list of pairs, and each key is parsed as an index into
            // bowSpace.Words on the next line, so the keys are treated as feature indexes.
            var ranked = (List<KeyValuePair<string, double>>)CrossBeeIntf.RankTerms(CrossBeeIntf.SelectHeuristics(applied));
            Print("Top terms", ranked.Take(10).Select(t => bowSpace.Words[int.Parse(t.Key)].MostFrequentForm + " " + t.Value));
            // b-terms are given to the evaluation widgets as the dataset's feature indexes
            var btermWords = new HashSet<string>(File.ReadAllLines(Path.Combine(input, "BTerms.txt")).Select(b => b.Trim().ToLower()));
            // Each line of the b-term file is trimmed and lower-cased and then compared exactly
            // with a word's MostFrequentForm, so a word whose most frequent form is spelt
            // differently is not found.
            var bterms = bowSpace.Words.Where(w => btermWords.Contains(w.MostFrequentForm)).Select(w => w.Idx.ToString()).ToList();
            Print("ROC curves", CrossBeeIntf.GetRocCurves(applied, bterms));
            Print("Performance measures", CrossBeeIntf.GetPerformanceMeasures(applied, bterms));
            Print("VIPER measures", CrossBeeIntf.GetViperMeasures(applied, bterms));
        }

        static void Latino(string file)
        {
            var adc = LatinoCF.LoadADC(file, true, true);
            // The same file is loaded a second time from its text with trailing whitespace
            // removed, and the two document counts are printed side by side.
            var fromString = LatinoCF.LoadADCFromString(File.ReadAllText(file).TrimEnd(), true, true);
            Print("Documents from file / from string", adc.Documents.Count + " / " + fromString.Documents.Count);
            var xml = LatinoCF.SaveADCToXml(adc);
            Print("Corpus XML", xml.Length + " characters");
            // The corpus is written to XML and read back, and the texts below are taken from the
            // reloaded copy.
            var back = LatinoCF.LoadADCFromXml(xml);
            Print("Plain texts", LatinoCF.GetDocStrings(back, "TextBlock", "", " ", false));
            Print("Plain texts with ids", LatinoCF.GetDocStrings(back, "TextBlock", "", " ", true));
            // The condition string has the "-F=V" form that TextBlockAnnotationService parses, so
            // blocks whose labels feature equals sport are excluded.
            Print("Plain texts without sport", LatinoCF.GetDocStrings(back, "TextBlock", "-labels=sport", " ", true));
            Print("Labels", LatinoCF.ExtractDocumentsFeatures(adc, "labels"));
            var withGroups = LatinoCF.AddDocumentsFeatures(adc, LatinoCF.ExtractDocumentsFeatures(adc, "labels"), "group:value", "g_");
            withGroups = LatinoCF.AddDocumentsFeatures(withGroups, withGroups.Documents.Select(d => d.Name).ToList(), "group:name", "");
            var computed = LatinoCF.AddComputedFeatures(withGroups, "summary", "{group:name} is {group}", "group");
            Print("Computed features", LatinoCF.ExtractDocumentsFeatures(computed, "summary"));
            // The template names a feature, {missing}, that the documents do not carry; the
            // failure is caught and only its message is printed.
            try { LatinoCF.AddComputedFeatures(withGroups, "summary", "{group} {missing}", "group"); }
            catch (Exception e) { Print("Wrong computation", e.Message); }
            var split = LatinoCF.SplitDocumentsByFeatureValue(computed, "-labels=sport", false);
            // The split result is indexed by the names "adcFiltered" and "adcRest" and each entry
            // is cast to a corpus to count its documents.
            Print("Split kept / rest", ((Latino.Workflows.TextMining.DocumentCorpus)split["adcFiltered"]).Documents.Count + " / "
                + ((Latino.Workflows.TextMining.DocumentCorpus)split["adcRest"]).Documents.Count);
            // The same split is run with its last argument true, and the "adcRest" entry is
            // printed as it comes back.
            Print("Split rest discarded", LatinoCF.SplitDocumentsByFeatureValue(computed, "-labels=sport", true)["adcRest"]);
            Print("Integer range", LatinoCF.GenerateIntegerRange(1, 10, 3));
            Print("Flattened", LatinoCF.FlattenObjectToStringArray(new List<object> { "a", new[] { "b", "c" }, new Dictionary<string, object> { { "k", new List<string> { "d" } } } }));
            // The vector holds only indexes 3 and 7, so the round trip below should print 3:0.5
            // and 7:2.
            var vector = new SparseVector<double>(new[] { new IdxDat<double>(3, 0.5), new IdxDat<double>(7, 2) });
            var saved = LatinoCF.Save(vector);
            Print("Saved then loaded", ((SparseVector<double>)LatinoCF.Load(saved)).Select(i => i.Idx + ":" + i.Dat));
        }
    }
}
