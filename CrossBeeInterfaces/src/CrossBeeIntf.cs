/*
 * Exposes CrossBee term-ranking steps as workflow services, one public static method per step,
 * with inputs and outputs declared by the Intf attributes. Heuristic objects are built first
 * (standard, outlier, calculated, ensemble or merged lists) and carry no scores at that point.
 * ApplyHeurisitcs parses a term dataset, computes every score set once through
 * HeurisitcCalculation.ConstructAll, and attaches the matching result to each heuristic,
 * descending into nested lists. RankTerms and the ROC, performance and VIPER outputs read those
 * attached results, so they must run after that step. Outlier document sets come either from
 * repeated cross-validation misclassification counts or from a parsed text specification, and are
 * matched to outlier heuristics by name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Text;

using Latino;
using Latino.Model;
using ML = Latino.Model;
using BTerm = BTermDiscovery;
using H = CrossBeeInterfaces.Heurisitcs;

using SmoothInterfaces;
using SmoothInterfaces.Attributes;
using CrossBeeInterfaces;
using CrossBeeInterfaces.Extensions;
using CrossBeeInterfaces.Heurisitcs;

using BTermDiscovery;

namespace CrossBeeInterfaces
{
	/// <summary>
	/// The class declares no fields, so its methods share no state; each step passes data on only
	/// through its inputs and its returned object.
	/// </summary>
	[IntfService(Package = "crossbee")]
	public class CrossBeeIntf
	{
		/// <summary>
		/// Selects the shape of the value returned by OutlierDetectionViaCrossValidation: a plain
		/// index list or an index-to-weight dictionary.
		/// </summary>
		public enum OutlierWeighting
		{
			/// <summary>
			/// Result is a List&lt;int&gt; of document indexes, with no weights.
			/// </summary>
			NoWeighting = 0,
			/// <summary>
			/// Weight is the raw misclassification count, e.g. a document misclassified in 3 of 5
			/// repetitions gets 3.0.
			/// </summary>
			AbsoluteNumber = 1,
			/// <summary>
			/// Weight is the count divided by repetitionCount, so 3 of 5 gives 0.6; the switch's
			/// default branch also produces this for any other value.
			/// </summary>
			RelativePercentage = 2
		}

		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------       Standard Heuristics       ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------       Standard Heuristics       ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------       Standard Heuristics       ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------            []                ----------- ----------- ----------- -----------
		[IntfMethod("f9119aaf-1b14-4975-a968-fcd2716fdba9", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "Standard Heuristic", "crossbee_widget.png", Order = 11)]
		[IntfInput("name", "#in1", "Name", "str", Order = 1, Required = true, Parameter = true, ParamType = ParamType.String, Default = "")]
		[IntfInput("heurisitcSpec", "#in2", "Heurisitc Specification", "hsp", Order = 2, Required = true, Parameter = true, ParamType = ParamType.SelectBox,
			Default = StandardHeurisitc.Specification.random,
			SelectBoxValues = new string[] {
				"random | random: random baseline heuristic | #opt0",
				"appearInAllDomn | appearInAllDomn: better baseline heuristic which can separate two classes of terms - the ones that appear in both domains and the ones that appear only in one | #opt1",
				"freqTerm | freqTerm: term frequency across both domains | #opt2",
				"freqDoc | freqDoc: document frequency across both domains | #opt3",
				"freqRatio | freqRatio: term to document frequency ratio | #opt4",
				"freqDomnRatioMin | freqDomnRatioMin: minimum of term frequencies ratio between both domains | #opt5",
				"freqDomnProd | freqDomnProd: product of term frequencies in both domains | #opt6",
				"freqDomnProdRel | freqDomnProdRel: product of term frequencies in both domains relative to the term frequency in all domains | #opt7",
				"tfidfSum | tfidfSum: sum of all tf idf weights of a term across both domains | #opt8",
				"tfidfAvg | tfidfAvg: average tf idf of a term | #opt9",
				"tfidfDomnProd | tfidfDomnProd: product of a term’s importance in both domains | #opt10",
				"tfidfDomnSum | tfidfDomnSum: sum of a term’s importance in both domains | #opt11",
				"simAvgTerm | simAvgTerm: similarity to an average term – the distance from the center of the cluster of all terms | #opt12",
				"simDomnProd | simDomnProd: product of a term’s similarity to the centroids of both domains | #opt13",
				"simDomnRatioMin | simDomnRatioMin: minimum of a term‘s frequencies ratio between both domains | #opt14"
			})]
		[IntfOutput("heurisitc", "#out1", "Heuristic", "heu", Order = 1)]
		public static H.Heuristics ConstructStandardHeurisitc(string name, StandardHeurisitc.Specification heurisitcSpec)
		{
			// An empty or whitespace name falls back to the enum name, e.g. "freqTerm". Scores are
			// later looked up by Spec, not by name, but GetStatistics keys its dictionary by name,
			// so names within one list must differ.
			if (String.IsNullOrWhiteSpace(name)) { name = heurisitcSpec.ToString(); }

			// Every "heu" input expects an H.Heuristics container, so even a single heuristic is
			// wrapped before it is returned.
			return new H.Heuristics(new StandardHeurisitc(name, heurisitcSpec));
		}

		[IntfMethod("3d7fabc8-422f-4e3a-be92-040e30f13f50", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "All Standard Heuristics", "crossbee_widget.png", Order = 12)]
		[IntfOutput("heurisitcs", "#out1", "Heuristics", "heu", Order = 1)]
		public static H.Heuristics ConstructAllStandardHeurisitc()
		{
			// Builds one StandardHeurisitc for each Specification value, named after that value,
			// in the order Enum.GetValues returns them.
			return new H.Heuristics(Enum.GetValues(typeof(StandardHeurisitc.Specification)).Cast<StandardHeurisitc.Specification>().Select(she => new StandardHeurisitc(she.ToString(), she)));
		}

		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------        Outlier Heuristic     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------        Outlier Heuristic     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------        Outlier Heuristic     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------            []                ----------- ----------- ----------- -----------
		[IntfMethod("3e58e6e9-42a1-4ac7-9a3b-7088011840ba", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "Outlier Heuristic", "crossbee_widget.png", Order = 13)]
		[IntfInput("name", "#in1", "Name", "str", Order = 1, Required = true, Parameter = true, ParamType = ParamType.String, Default = "outlier")]
		[IntfInput("relative", "#in2", "Relative", "clc", Order = 2, Required = true, Parameter = true, ParamType = ParamType.Bool, Default = false,
			Description = "If false then absolute number of terms apearing in outlier documents is used. If true, the relative number of terms is used - based on the frequency of the term in the whole dataset.")]
		[IntfInput("outlierDocumentIndexes", "#in3", "Outlier Document Indexes", "lst", Order = 3, ParamType = ParamType.Any,
			Description = "Either unweighted list of indexes (List<int>) or weighted index dictionary (Dictionary<int, double>).")]
		[IntfOutput("newHeurisitcs", "#out1", "Ensemble Heuristics", "heu", Order = 1)]
		public static H.Heuristics ConstructOutlierHeuristics(string name, bool relative, object outlierDocumentIndexes)
		{
			// possibly convert list of indexes [int] into indexes dictionary [int, double]
			ICollection<KeyValuePair<int, double>> outIndxs = outlierDocumentIndexes as ICollection<KeyValuePair<int, double>>;

			// A Dictionary<int, double> passes the first cast because it implements
			// ICollection<KeyValuePair<int, double>>; only other inputs reach the List<int>
			// fallback.
			if (outIndxs == null)
			{
				// Only a List<int> is accepted here; an int[] or other sequence of ints fails this
				// cast.
				List<int> outIndxsList = outlierDocumentIndexes as List<int>;
				// A null input fails both casts and ends here as well.
				if (outIndxsList == null)
				{
					// Rejects any input that is neither form, so a mismatched upstream output is
					// caught at construction time, not when scores are computed.
					throw new Exception("'Outlier Document Indexes' input can be either unweighted list of indexes (List<int>) or weighted index dictionary (Dictionary<int, double>).");
				}
				// Each listed document gets weight 1.0, e.g. [0, 5, 8] becomes {0:1.0, 5:1.0,
				// 8:1.0}. A repeated index makes ToDictionary throw ArgumentException.
				outIndxs = outIndxsList.ToDictionary(elem => elem, elem => 1.0);
			}

			// The name matters later: ApplyHeurisitc finds this heuristic's scores under
			// "hvr:outFreq" or "hvr:outFreqRel" followed by the name. ApplyHeurisitcs also passes
			// the document set to the calculation keyed by this name.
			OutlierHeustistic outlierHeurisitc = new OutlierHeustistic(name, relative, outIndxs);

			return new H.Heuristics(outlierHeurisitc);
		}

		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------      Calculated Heuristic    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------      Calculated Heuristic    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------      Calculated Heuristic    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------            []                ----------- ----------- ----------- -----------
		[IntfMethod("9c0c1f1f-bdf2-4751-bc26-989094660e77", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "Calculated Heuristic", "crossbee_widget.png", Order = 13)]
		[IntfInput("name", "#in1", "Name", "str", Order = 1, Required = true, Parameter = true, ParamType = ParamType.String, Default = "calculated")]
		[IntfInput("calc", "#in2", "Calculation", "clc", Order = 2, Required = true, Parameter = true, ParamType = default(ParamType), Default = CalculatedHeustistic.Calculation.Sum)]
		[IntfInput("heuristics", "#in3", "Heurisitc(s)", "heu", Order = 3, Multi = true)]
		[IntfOutput("newHeurisitcs", "#out1", "Ensemble Heuristics", "heu", Order = 1)]
		public static H.Heuristics ConstructCalculatedHeuristics(string name, CalculatedHeustistic.Calculation calc, List<H.Heuristics> heuristics)
		{
			// Only the name and calculation kind are set here; the child heuristics are appended
			// next, and scores are attached later by ApplyHeurisitc.
			CalculatedHeustistic ensembleHeurisitc = new CalculatedHeustistic(name, calc);

			// Each input container is flattened: all of its elements become direct children, and
			// the containers themselves are not kept.
			foreach (H.Heuristics heurs in heuristics)
			{
				// Elements are appended in input order with duplicates kept; the calculated score
				// reads its term list from the first child.
				ensembleHeurisitc.Elements.AddRange(heurs.Elements);
			}

			// The whole tree is returned as one element, so downstream steps see a single
			// heuristic named 'name'.
			return new H.Heuristics(ensembleHeurisitc);
		}

		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------       Ensemble Heuristic     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------       Ensemble Heuristic     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------       Ensemble Heuristic     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------            []                ----------- ----------- ----------- -----------
		[IntfMethod("be6b62ef-e9a2-480f-a802-44b7ed1f0bab", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "Ensemble Heuristic", "crossbee_widget.png", Order = 14)]
		[IntfInput("name", "#in1", "Name", "str", Order = 1, Required = true, Parameter = true, ParamType = ParamType.String, Default = "ensemble")]
		[IntfInput("heuristics", "#in2", "Heurisitc(s)", "heu", Order = 2, Multi = true)]
		[IntfOutput("newHeurisitcs", "#out1", "Ensemble Heuristics", "heu", Order = 1)]
		public static H.Heuristics ConstructEnsembleHeuristics(string name, List<H.Heuristics> heuristics)
		{
			// Builds the same structure as ConstructCalculatedHeuristics. The scores are combined
			// differently later, through HeurisitcCalculation.GenerateEnsembleHevristics in
			// ApplyHeurisitc.
			EnsembleHeustistic ensembleHeurisitc = new EnsembleHeustistic(name);

			// Flattens every input container into the ensemble's children, keeping input order.
			foreach (H.Heuristics heurs in heuristics)
			{
				ensembleHeurisitc.Elements.AddRange(heurs.Elements);
			}

			// Returned as a single top-level element wrapping all children.
			return new H.Heuristics(ensembleHeurisitc);
		}

		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------     Combine Several Heuristics    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------     Combine Several Heuristics    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------     Combine Several Heuristics    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------         Heurisitc:           ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------            []                ----------- ----------- ----------- -----------
		[IntfMethod("a7a80313-60f2-4632-90ea-0c4d1b8e9725", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "Heuristics List", "crossbee_widget.png", Order = 20)]
		[IntfInput("heuristics", "#in1", "Heurisitc(s)", "heu", Order = 1, Multi = true)]
		[IntfOutput("newHeurisitcs", "#out1", "Heuristics", "heu", Order = 1)]
		public static H.Heuristics CombineHeuristics(List<H.Heuristics> heuristics)
		{
			// Unlike the ensemble builders, this adds no wrapping heuristic: the result is a flat
			// list of all input elements, each evaluated separately.
			H.Heuristics combined = new H.Heuristics();

			// Order follows the input list; duplicates are kept. Duplicate names later make
			// GetStatistics throw, because it keys its dictionary by name.
			foreach (H.Heuristics heurs in heuristics)
			{
				combined.Elements.AddRange(heurs.Elements);
			}

			// The input containers are left unchanged; only their element references are shared
			// with the new list.
			return combined;
		}

		// ----------- ----------- ----------- -----------      Heurisitc:              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Get Heurisitc Names        ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Get Heurisitc Names        ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Get Heurisitc Names        ----------- ----------- ----------- -----------
		[IntfMethod("98709623-b75b-4630-907e-d19956c09a4e", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "Get Heuristic Names", "crossbee_widget.png", Order = 31)]
		[IntfOutput("names", "#out1", "Name(s) of Heuristic(s)", "lst", Order = 1)]
		[IntfInput("heuristics", "#in1", "Heurisitc(s)", "heu", Order = 1)]
		public static List<String> GetHeuristicNames(H.Heuristics heuristics)
		{
			// Lists only top-level names; the children of ensemble or calculated heuristics are
			// not listed separately.
			return heuristics.Elements.Select(heu => heu.Name).ToList();
		}

		// ----------- ----------- ----------- -----------      Heurisitc:              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Get Heurisitc Structure    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Get Heurisitc Structure    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Get Heurisitc Structure    ----------- ----------- ----------- -----------
		[IntfMethod("72e23039-fc1b-4072-9fd8-ef07b9814292", typeof(CrossBeeCategories.CrossBee.HeuristicsSpec), "Get Heuristic Structure", "crossbee_widget.png", Order = 32)]
		[IntfOutput("structure", "#out1", "Structure of Heuristic(s)", "obj", Order = 1)]
		[IntfInput("heuristics", "#in1", "Heurisitc(s)", "heu", Order = 1)]
		public static List<Dictionary<string, object>> GetHeuristicStructure(H.Heuristics heuristics)
		{
			// One Structure dictionary per top-level element, in list order.
			return heuristics.Elements.Select(heu => heu.Structure).ToList();
		}

		// ----------- ----------- ----------- -----------      Outliers                ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Load Outlier Heursitics    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Load Outlier Heursitics    ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Load Outlier Heursitics    ----------- ----------- ----------- -----------
		[IntfMethod("a79ad967-5070-449b-bcd7-a76d341cc79c", typeof(CrossBeeCategories.CrossBee.Outliers), "Load Outlier Heuristics", "crossbee_widget.png", Order = 410)]
		[IntfInput("namePrefix", "#in1", "Heurisic Name Prefix", "str", Order = 1, Required = true, Parameter = true, ParamType = ParamType.String, Default = "outFreq")]
		[IntfInput("specification", "#in2", "Specification", "str", Order = 2, Required = true, ParamType = ParamType.TextArea, Default = "#comment\r\nsvmOutlier (5): 0, 5(0.9), 8, 11(0.85), 12")]
		[IntfInput("relative", "#in3", "Relative", "clc", Order = 3, Required = true, Parameter = true, ParamType = ParamType.Bool, Default = false,
			Description = "If false then absolute number of terms apearing in outlier documents is used. If true, the relative number of terms is used - based on the frequency of the term in the whole dataset.")]
		[IntfOutput("newHeurisitcs", "#out1", "Ensemble Heuristics", "heu", Order = 1)]
		public static H.Heuristics LoadOutlierHeuristics(string namePrefix, string specification, bool relative)
		{
			// Program.ParseOutliers turns the specification text into a map from set name to
			// weighted document indexes. The second argument is passed as null here.
			Dictionary<string, Dictionary<int, double>> outliersSets = Program.ParseOutliers(specification, null);

			// Each parsed set becomes one outlier heuristic named prefix plus set key, e.g. prefix
			// "outFreq" and key "X" give "outFreqX". That full name is what ApplyHeurisitc appends
			// to "hvr:outFreq" or "hvr:outFreqRel".
			return new H.Heuristics(outliersSets.Select(outHeur => new OutlierHeustistic(namePrefix + outHeur.Key, relative, outHeur.Value)));
		}

		// ----------- ----------- ----------- -----------      Outliers                ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Outlier Heursitcs          ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Outlier Heurisitcs         ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Outlier Heusristics        ----------- ----------- ----------- -----------
		[IntfMethod("c4984507-aa74-43d0-9a9c-861561fdb5fe", typeof(CrossBeeCategories.CrossBee.Outliers), "Outlier Heuristics Specification", "crossbee_widget.png", Order = 420)]
		[IntfInput("heuristics", "#in1", "Outlier Heurisitc(s)", "heu", Order = 1, Multi = true, Required = true, ParamType = ParamType.Any)]
		[IntfOutput("specification", "#out1", "Heuristics Specification", "str", Order = 1)]
		public static string OutlierHeuristicsSpec(List<H.Heuristics> heuristics)
		{
			// Reuses CombineHeuristics so that several inputs are read as one flat list.
			H.Heuristics heurs = CombineHeuristics(heuristics);
			// Keeps only top-level outlier heuristics; other kinds are dropped, and outlier
			// heuristics nested inside ensemble or calculated heuristics are not reached.
			List<OutlierHeustistic> outlHeurs = heurs.Elements.Where(inHeur => inHeur is OutlierHeustistic).Cast<OutlierHeustistic>().ToList();

			// Keys the text by heuristic name, so two outlier heuristics with the same name make
			// ToDictionary throw.
			return Program.ToStringOutlierSets(outlHeurs.ToDictionary(heur => heur.Name, heur => heur.DocOutlierWeighted));
		}

		// ----------- ----------- ----------- -----------   Outlier Detection        ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Outlier Detection        ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Outlier Detection        ----------- ----------- ----------- -----------
		[IntfMethod("a765e4a7-a840-408f-b7b1-849e4a583c8d", typeof(CrossBeeCategories.CrossBee.Outliers), "Document Outlier Detection", "crossbee_widget.png", Order = 510,
			Description = "Document outlier detection method is using missclassified document instances as otlier candidates.")]
		[IntfInput("csf", "#in1", "Classifier", "csf", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfInput("ds", "#in2", "Dataset", "ds", Order = 2, Required = true, ParamType = ParamType.Any)]
		[IntfInput("repetitionCount", "#in3", "Corss-Validation Repetitions", "int", Order = 3, Required = true, Parameter = true, ParamType = ParamType.String, Default = 5,
			Description = "How many times the whole cross-validation procedure is repeated.")]
		[IntfInput("outlierThreshold", "#in4", "Outlier Score Threshold", "int", Order = 4, Required = true, Parameter = true, ParamType = ParamType.String, Default = 2,
			Description = "Minimal number of times a single document needs to be that it is proclaimed outlier (usualy min=1 and max = 'Corss-Validation Repetitions').")]
		[IntfInput("numOfSets", "#in5", "Num of Cross Validation Sets/Splits", "int", Order = 5, Required = true, Parameter = true, ParamType = ParamType.String, Default = 10)]
		[IntfInput("random", "#in6", "Assign Sets Randomly", "bol", Order = 6, Required = true, Parameter = true, ParamType = ParamType.Bool, Default = true)]
		[IntfInput("useSeed", "#in7", "Use Specified Seed for Random", "bol", Order = 7, Required = true, Parameter = true, ParamType = ParamType.Bool, Default = false)]
		[IntfInput("randomSeed", "#in8", "Random Seed", "int", Order = 8, Required = true, Parameter = true, ParamType = ParamType.String, Default = 0)]
		[IntfInput("outlierWeighting", "#in9", "Outlier Weighting", "wgh", Order = 9, Required = true, Parameter = true, ParamType = ParamType.SelectBox, Default = OutlierWeighting.RelativePercentage,
			SelectBoxValues = new string[] {
				"NoWeighting | No weighting: output is list of indexes of outlier documents | #opt0",
				"AbsoluteNumber | Absolute: weight is absolute number of time a document was labeld outlier through all repetitions | #opt1",
				"RelativePercentage | Relative: weight is relative percentage how many times a document was labeled outlier through all repetitions | #opt2"
			})]
		[IntfOutput("out", "#out1", "List of Outlier Indexes (with Weights)", "lst", Order = 1)]
		public static object OutlierDetectionViaCrossValidation(IModel<string> csf, LabeledDataset<string, SparseVector<double>> ds, int repetitionCount, int outlierThreshold,
			int numOfSets, bool random, bool useSeed, int randomSeed, OutlierWeighting outlierWeighting)
		{
			// clone input classifier
			IModel<string> csfClone = csf.DeepCopy<IModel<string>>();
			// instance for reandomization if we don't nee same seed all the time
			Random rndGen = random ? (useSeed ? new Random(randomSeed) : new Random()) : null;

			// Every dataset position gets a counter, so the result can report documents by their
			// index in ds.
			int exCount = ds.Count;
			// cvErrCnt[i] counts the repetitions in which document i was misclassified, so it
			// ranges from 0 to repetitionCount.
			int[] cvErrCnt = new int[exCount];
			// An empty dataset skips cross-validation: its fold list would be empty, and sets[0]
			// below would throw.
			if (exCount != 0)
			{
				// Each repetition draws a new fold assignment, so a document's count reflects
				// several different training sets.
				for (int j = 0; j < repetitionCount; j++)  // 'repetitionCount' - is the repetition count of the CV evaluation
				{
					// With random set, one generator hands each repetition a fresh seed, so
					// useSeed makes the whole run reproducible. Without random, the seed is
					// ignored and every repetition gets the same sequential folds.
					List<int> sets = RandomizedSets_SameAsInLatinoCF(numOfSets, ds.Count, random, useSeed, rndGen != null ? rndGen.Next() : randomSeed);
					// Rotates the fold list left by one: [0,0,1,1,2] becomes [0,1,1,2,0]. Document
					// i takes the fold drawn for i+1, and the last takes the first one's; fold
					// sizes stay the same.
					List<int> shiftedSets = sets.Skip(1).ToList();
					shiftedSets.Add(sets[0]);
					sets = shiftedSets;
					// cross-validation prediction
					string[] hy = CrossValidationPredictions_SimilarAsInLatinoCF(csfClone, ds, sets);
					// hy holds one predicted label per document, produced by retraining the single
					// csfClone on each fold, so the caller's classifier is never trained here.
					for (int i = 0; i < exCount; i++)  // 'exCount' - number of horizontal dataset examples
					{
						// if currently predicted class is not the true one from dataset, then repeat the proces
						if (hy[i] != ds[i].Label)
							cvErrCnt[i]++;
					}
				}
			}

			// Select's indexed overload passes (element, index), so OutlierScore is the count and
			// DocId the position. With threshold 2 and 5 repetitions, a document missed 3 times is
			// kept; a threshold of 0 or less keeps every document.
			var outDocs = from outDoc in cvErrCnt.Select((OutlierScore, DocId) => new { DocId, OutlierScore })
						  where outDoc.OutlierScore >= outlierThreshold
						  select outDoc;

			// outDocs is a lazy query, evaluated once in whichever branch runs, always in
			// ascending DocId order.
			switch (outlierWeighting)
			{
				// The weights are dropped and only the indexes are returned, which matches the
				// List<int> form ConstructOutlierHeuristics accepts.
				case OutlierWeighting.NoWeighting:
					return outDocs.Select(outDoc => outDoc.DocId).ToList();
				// The dictionary form is also accepted directly by ConstructOutlierHeuristics as
				// weighted indexes.
				case OutlierWeighting.AbsoluteNumber:
					return outDocs.ToDictionary(outDoc => outDoc.DocId, outDoc => (double)outDoc.OutlierScore);
				// Divides by the repetition count, e.g. 4 misses in 5 repetitions gives 0.8. With
				// repetitionCount 0, every count is 0, so documents appear only when the threshold
				// is 0 or less, and then get NaN.
				default:
					return outDocs.ToDictionary(outDoc => outDoc.DocId, outDoc => (double)outDoc.OutlierScore / repetitionCount);
			}
		}

		/// <summary>
		/// Runs one cross-validation pass: for each distinct fold id, trains csf on all other
		/// documents and predicts that fold, returning the predicted label of every dataset
		/// position. The classifier passed in is trained in place, last on the final fold's
		/// training set.
		/// </summary>
		static public string[] CrossValidationPredictions_SimilarAsInLatinoCF(IModel<string> csf, LabeledDataset<string, SparseVector<double>> ds, List<int> sets)
		{
			// Removes duplicate fold ids and sorts them, e.g. [1,0,2,1] gives [0,1,2]. Only ids
			// that actually occur are processed, so empty folds cost nothing.
			Set<int> setSorted = new Set<int>(sets);
			List<int> sortedSet = new List<int>(setSorted);
			sortedSet.Sort();

			// Every position is filled only if sets assigns it some fold. Each position is then in
			// exactly one test fold, so it is written once.
			string[] hy = new string[ds.Count];

			int numOfSets = 0;
			int success = 0;
			foreach (int setId in sortedSet) // unique sets are applied in ascending order
			{
				// compile training dataset
				LabeledDataset<string, SparseVector<double>> trainDataset = new LabeledDataset<string, SparseVector<double>>();
				// compile testing dataset
				LabeledDataset<string, SparseVector<double>> testDataset = new LabeledDataset<string, SparseVector<double>>();

				// docIdx tracks the dataset position, because the loop iterates examples rather
				// than indexes.
				int docIdx = 0;
				// indxs of documents in testing set - these will be easier to modify predicted class on hy[]
				List<int> docIndxInTest = new List<int>();
				// Splits the dataset for the current fold: documents with this fold id go to test,
				// all others to training.
				foreach (LabeledExample<string, SparseVector<double>> d in ds)
				{
					// The modulo lets a shorter assignment list repeat cyclically. With one entry
					// per document, as the callers pass, it is simply sets[docIdx].
					if (sets[docIdx % sets.Count] == setId)
					{
						// Test examples get an empty label so the true class never reaches the
						// classifier; correctness is checked against ds afterwards.
						testDataset.Add(new LabeledExample<string, SparseVector<double>>("", d.Example));
						// Maps each test row back to its dataset position, so the i-th prediction
						// can be stored in hy at the right index.
						docIndxInTest.Add(docIdx);
					}
					else
					{
						// Training examples are added unchanged, with their real labels.
						trainDataset.Add(d);
					}
					docIdx++;
				}
				// insert dataset to classifier
				var trainMl = trainDataset.ConvertDataset(csf.RequiredExampleType, false);
				// The same classifier object is trained again for every fold before predicting
				// that fold's test rows.
				csf.Train(trainMl);

				// get true/false on testing set
				var testMl = testDataset.ConvertDataset(csf.RequiredExampleType, false);
				int foldSuccess = 0;
				// testMl rows follow testDataset order, so index i lines up with docIndxInTest[i].
				for (int i = 0; i < testDataset.Count; i++)
				{
					Prediction<string> prediction;
					// The converted rows must be cast to the concrete example type before Predict.
					// BinaryVector is handled here; every other required type is treated as
					// SparseVector<double>.
					if (csf.RequiredExampleType == typeof(BinaryVector))
					{
						prediction = csf.Predict(((LabeledExample<string, BinaryVector>)testMl[i]).Example);
					}
					else
					{
						prediction = csf.Predict(((LabeledExample<string, SparseVector<double>>)testMl[i]).Example);
					}

					// when cross-validaiton prediction is complete, correct indx increment is done based on 'docIndxInTest[]'
					hy[docIndxInTest[i]] = prediction.BestClassLabel;
					// indx increment must be also done for 'ds[]' - to get correct examples (because cross-validation prediction is complete)
					if (ds[docIndxInTest[i]].Label == prediction.BestClassLabel)
					{
						foldSuccess++;
					}
				}
				success += foldSuccess;
				numOfSets++;
			}
			return hy;
		}

		/// <summary>
        /// Generate randomized sets (this method is the same as in Latino.CF.cs class).
        /// </summary>
        /// <param name="numOfSets">How much subsets to make.</param>
        /// <param name="numOfDocuments">The number of examples which need to be split in subsets.</param>
        /// <param name="random">Whether the sets are random, or just a serial numbers (eg. 0, 1, 2, ..., 9, 0, 1, 2, ..., 9, 0, ...).</param>
        /// <param name="useSeed">If 'true', random is initialized with 'randomSeed', otherwise by time.</param>
        /// <param name="randomSeed">Seed used for random when 'useSeed' is 'true'.</param>
        /// <returns>Returns a set of subsets of examples.</returns>
		private static List<int> RandomizedSets_SameAsInLatinoCF(int numOfSets, int numOfDocuments, bool random, bool useSeed, int randomSeed)
		{
			// Pairs each document index with a sort key; sorting by the key decides the order in
			// which folds are handed out.
			List<Pair<int, double>> docKeys = new List<Pair<int,double>>();
    		int counter = 0;
            // A separate Random is created from the seed passed in, so the same seed always
            // reproduces the same assignment.
            Random rnd = random ? (useSeed ? new Random(randomSeed) : new Random()) : null;
			// Each document gets either a random key in [0,1) or its running counter, so the
			// non-random case keeps the original document order.
			for (int i = 0; i < numOfDocuments; i++)
            {
                docKeys.Add(new Pair<int, double>(i, random ? rnd.NextDouble() : counter++));
            }
            // Sorting by key shuffles the documents when the keys are random; counter keys leave
            // the order unchanged.
            docKeys.Sort(delegate(Pair<int, double> a, Pair<int, double> b)
            {
                return a.Second.CompareTo(b.Second);
            });
            int position = 0;
            int setLen = docKeys.Count;
            List<Pair<int, int>> docFolds = new List<Pair<int, int>>();
            foreach (Pair<int, double> p in docKeys)
            {
                // Assigns folds in contiguous blocks along the sorted order. For example, with 10
                // documents and 3 sets, positions 0..9 get folds 0,0,0,0,1,1,1,2,2,2 (i*3/10 using
                // integer division). Folds differ in size by at most one, and every id falls in
                // 0..numOfSets-1. The product position * numOfSets must fit in an int.
                docFolds.Add(new Pair<int, int>(p.First, position * numOfSets / setLen));
                position++;
            }
            // Sorting back by document index makes the result list position-aligned: res[i] is the
            // fold of document i.
            docFolds.Sort(delegate(Pair<int, int> a, Pair<int, int> b)
            {
                return a.First.CompareTo(b.First);
            });
            // With 3 documents and 5 sets, the folds are 0, 1 and 3, so folds 2 and 4 stay empty;
            // the cross-validation loop skips ids that never occur.
            List<int> res = new List<int>();
            foreach (Pair<int, int> p in docFolds)
                res.Add(p.Second);
            return res;
		}

		/// <summary>
        /// Input's are LatinoCF instances, 'ds' is converted to documents/terms matrix and them to B-terms problem.
        /// </summary>
        private static ParsedDocList ParseText(LabeledDataset<string, SparseVector<double>> ds, int startIndex, int maxWords, string[] inputTexts, string[] domainsWords,
			HashSet<string> stopwords, bool stopwordNgrams, int minTermFreq, int maxNGramLen, int minDomainOccurance, string stemmer, ProcessingObject procs)
		{
			// Turns labeled sparse vectors into a ParsedDocList. Each distinct label becomes a
			// domain, and each feature index present in a vector becomes a term whose text is that
			// index as a decimal string. The feature weights are not carried over.
			int docCount = ds.Count;
			string[] labels = new string[docCount];
			SparseVector<double>[] examples = new SparseVector<double>[docCount];

			// Labels and vectors are copied into arrays so both passes below can index them by
			// document position.
			for (int i = 0; i < docCount; i++)
			{
				labels[i] = ds[i].Label;
				examples[i] = ds[i].Example;
			}

			// fill up docments and their terms with domains definition
			ParsedDocList pdata = new ParsedDocList();

			// global settings for all documents
			List<DomainBow> docs = new List<DomainBow>();
			// termToId and idToTerm are filled only after the vocabulary is finalized, from its
			// final word ids.
			Dictionary<string, int> termToId = new Dictionary<string, int>();
			Dictionary<int, string> idToTerm = new Dictionary<int, string>();
			Dictionary<string, int> domainIds = new Dictionary<string, int>();
			VocabularyBuilder<string> vocB = new VocabularyBuilder<string>();
			// termDomIds[d] collects the vocabulary ids seen in domain d; it grows in step with
			// domainIds so the index always exists.
			List<HashSet<int>> termDomIds = new List<HashSet<int>>();

			// add domains
			int docIdx = 0;
			// First pass: registers domains and feeds every document's terms into the vocabulary
			// builder.
			for (; docIdx < docCount; docIdx++)
			{ // for each document
				string label = labels[docIdx];
				// Domain ids follow the order of first appearance: labels A, B, A give A=0 and
				// B=1.
				int domainId = -1;
				if (!domainIds.TryGetValue(label, out domainId))
				{ // a new domain is found

					domainId = domainIds.Count();
					domainIds.Add(label, domainId);
					// A new set is added whenever a domain is created, keeping termDomIds
					// indexable by domainId.
					termDomIds.Add(new HashSet<int>());
				}

				// Iterating a SparseVector yields its stored entries; only the index is used, e.g.
				// feature 17 becomes term "17".
				List<ParsedWord> terms = (from exm in examples[docIdx] select new ParsedWord{ Text = exm.Idx.ToString() }).ToList();

				// Documents with no features skip the vocabulary, but they still become a
				// DomainBow below.
				if (terms.Count > 0)
				{
					// Records the ids returned by AddList as occurring in this document's domain.
					HashSet<int> termIds = vocB.AddList(terms.Select(w => w.Text).ToList());
					foreach (int id in termIds)
						termDomIds[domainId].Add(id);
				}

				// add document to domain - domains count term occurances (istead of document count) - HashSet
				docs.Add(new DomainBow { id = docIdx, stringId = "Doc:" + docIdx, text = "", domain = domainId });
			}

			// Finalization receives the minimum term frequency, the per-domain term sets, the
			// minimum domain occurrence and the lower-cased domain words. ApplyHeurisitcs passes 1
			// for each minimum and no domain words.
			vocB.FinalizeAdditionsAndSort(minTermFreq, termDomIds, minDomainOccurance, new HashSet<string>(domainsWords.Select(word => word.ToLower())), true);

			// for eacn document, create term list and its bow text
			docIdx = 0;
			// Second pass: runs after finalization because bowText ordering needs the final
			// document frequencies.
			for (; docIdx < docCount; docIdx++)
			{ // for each document
				DomainBow doc = docs[docIdx];
				List<ParsedWord> terms = (from exm in examples[docIdx] select new ParsedWord{ Text = exm.Idx.ToString() }).ToList();
				// Builds bowText from the document's terms, ordered by descending document
				// frequency, with spaces turned into underscores and joined by single spaces.
				// Terms "3" and "7" with NumDoc 2 and 5 give "7 3". The indexer requires every
				// term to remain in vocB.vocabulary after finalization.
				doc.bowText = terms.Select(term => term.Text).OrderByDescending(term => vocB.vocabulary[term].NumDoc).Select(term => term.Replace(' ', '_'))
									.Aggregate(new StringBuilder(), (sb, term) => sb.Length > 0 ? sb.Append(" " + term) : sb.Append(term)).ToString();
				// The term list is rebuilt in the same way as in the first pass, so it matches
				// what was added to the vocabulary.
				doc.terms = terms; // attach terms to the document
			}

			// create term index attachment
			foreach (VocabularyBuilder<string>.VocWord voc in vocB.vocabulary.Values)
			{
				// Add throws on a repeated id or word, so each vocabulary entry must be unique in
				// both directions.
				idToTerm.Add(voc.Id, voc.Word);
				termToId.Add(voc.Word, voc.Id);
			}

			// Orders domain names by id, so pdata.domains[id] is the label of that domain.
			pdata.domains = domainIds.OrderBy(d => d.Value).Select(d => d.Key).ToArray();
			pdata.docs = docs;
			pdata.idToTerm = idToTerm;
			pdata.termToId = termToId;
			// domainTermId[d] is the set of term ids seen in domain d, indexed in the same way as
			// domains.
			pdata.domainTermId = termDomIds.ToArray();
			pdata.vocBuilder = vocB;

			return pdata;
		}

		// ----------- ----------- ----------- -----------      Heurisitc:              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Calculate Term Heurisitics ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Calculate Term Heurisitics ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Calculate Term Heurisitics ----------- ----------- ----------- -----------
		[IntfMethod("b3e9c690-e7cd-47e4-b70c-802a0e6df2d8", typeof(CrossBeeCategories.CrossBee.HeuristicCalculation), "Calculate Terms Heuristic Scores", "crossbee_widget.png", Order = 1)]
		[IntfInput("termDataset", "#in1", "Term Dataset", "tds", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfInput("heuristics", "#in2", "Heuristics", "heu", Order = 2, Required = true, ParamType = ParamType.Any)]
		[IntfOutput("heur", "#out1", "Applied Heuristics", "heu", Order = 1)]
		public static H.Heuristics ApplyHeurisitcs(object termDataset, H.Heuristics heuristics)
		{
			// The input must be a LabeledDataset<string, SparseVector<double>>, otherwise the cast
			// throws. Every score is then computed once and shared by all heuristics in the tree.
			ParsedDocList pdata = ParseText((LabeledDataset<string, SparseVector<double>>)termDataset, 0, 0, null, new string[0], new HashSet<string>(), false, 1, 1, 1, null, null);
			// Gathers outlier heuristics at any depth, keeping one document set per distinct name
			// (the first one found). ConstructAll can then produce an outlier score for every name
			// that ApplyHeurisitc will look up.
			var outlierSets = AllElements(heuristics.Elements).OfType<OutlierHeustistic>().GroupBy(heur => heur.Name).ToDictionary(heurs => heurs.Key, heurs => heurs.First().DocOutlierWeighted);
			// Returns a dictionary of computed score sets keyed by strings such as "hvr:freqTerm";
			// ApplyHeurisitc picks entries from it by key.
			var calculated = HeurisitcCalculation.ConstructAll(null, pdata.docs, new HashSet<string>(), false, false, false, outlierSets);
			// Only top-level elements are visited here; ApplyHeurisitc recurses into lists itself.
			foreach (var heur in heuristics.Elements)
				ApplyHeurisitc(heur, calculated);
			// Returns the same object it received, updated in place, so other holders of this
			// container also see the scores.
			return heuristics;
		}

		/// <summary>
		/// Flattens the tree in pre-order: each heuristic is followed by its descendants. An
		/// ensemble E holding [A, B], followed by C, gives E, A, B, C.
		/// </summary>
		private static IEnumerable<IHeurisitc> AllElements(IEnumerable<IHeurisitc> heuristics)
		{
			return heuristics.SelectMany(heur => new[] { heur }.Concat(heur is HeustisticList ? AllElements(((HeustisticList)heur).Elements) : new IHeurisitc[0]));
		}

		/// <summary>
		/// Attaches a computed score set to one heuristic. Children of a list are handled before
		/// the list itself, so ensemble and calculated heuristics can read their children's
		/// results.
		/// </summary>
		private static void ApplyHeurisitc(IHeurisitc heur, Dictionary<string, Heuristic> calculated)
		{
			// A standard heuristic reads the key "hvr:" plus its Spec name, e.g. "hvr:freqTerm". A
			// key missing from ConstructAll's result throws KeyNotFoundException.
			if (heur is StandardHeurisitc)
				heur.HeuristicCalculation = calculated["hvr:" + ((StandardHeurisitc)heur).Spec];
			else if (heur is OutlierHeustistic)
				heur.HeuristicCalculation = calculated[(((OutlierHeustistic)heur).Relative ? "hvr:outFreqRel" : "hvr:outFreq") + heur.Name];
			else if (heur is HeustisticList)
			{
				// Children are assigned first; a plain list that is neither ensemble nor
				// calculated gets no score of its own.
				var elements = ((HeustisticList)heur).Elements;
				foreach (var element in elements)
					ApplyHeurisitc(element, calculated);
				// The ensemble takes the last result from GenerateEnsembleHevristics over its
				// children's results. The term count is read from any computed entry, since every
				// entry covers the same terms.
				if (heur is EnsembleHeustistic)
					heur.HeuristicCalculation = HeurisitcCalculation.GenerateEnsembleHevristics(null, elements.Select(elem => elem.HeuristicCalculation).ToList(),
						new StringBuilder(), heur.Name, calculated.Values.First().scores.Length).Last();
				else if (heur is CalculatedHeustistic)
				{
					// Sum: the engine's own sum of the elements' L1-normalised scores
					var first = elements.First().HeuristicCalculation;
					// The first child supplies the dataset name and term array, so all children
					// must share the same term order. An empty child list makes First throw.
					heur.HeuristicCalculation = new Heuristic(first.dsName, heur.Name, first.terms, new HashSet<string>(), HeurisitcCalculation.BowProc.SumNorm(
						elements.Select(elem => new Tuple<double[], double>(elem.HeuristicCalculation.scores.Select(score => score.value).ToArray(), 0)).ToList(), 1).Item1);
				}
			}
		}

		/// <summary>
		/// Builds evaluation statistics per named heuristic, using bterms as the positive term set.
		/// Heuristics without an attached score are skipped, and duplicate names make ToDictionary
		/// throw.
		/// </summary>
		private static Dictionary<string, Heuristic.Statistics> GetStatistics(H.Heuristics heuristics, List<string> bterms)
		{
			// Only top-level elements are evaluated; children of ensembles appear only through
			// their parent's combined score.
			return heuristics.Elements.Where(heur => heur.HeuristicCalculation != null).ToDictionary(heur => heur.Name, heur =>
			{
				var hvr = heur.HeuristicCalculation;
				// A new Heuristic is built from the same terms and scores with bterms as its
				// marked set. The second argument grows with the list, e.g. 30 B-terms give 100
				// and 60 give 122.
				return new Heuristic(hvr.dsName, hvr.attrName, hvr.terms, new HashSet<string>(bterms), hvr.scores.Select(score => score.value).ToArray())
					.GetStatistics(true, Math.Max(100, 2 * bterms.Count + 2), false);
			});
		}

		// ----------- ----------- ----------- -----------      Heurisitc:              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Select Prime Heurisitc     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Select Prime Heurisitc     ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Select Prime Heurisitc     ----------- ----------- ----------- -----------
		[IntfMethod("a9ec256a-1660-44be-b066-1accc203e24d", typeof(CrossBeeCategories.CrossBee.TermRankingAndExploration), "Select Prime Heuristic", "crossbee_widget.png", Order = 10)]
		[IntfInput("heuristics", "#in1", "Heuristics", "heu", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfOutput("heuristics", "#out1", "Heuristics", "heu", Order = 1)]
		public static H.Heuristics SelectHeuristics(H.Heuristics heuristics)
		{
			// Returns the input unchanged; the prime heuristic is whichever element is first,
			// which is the one RankTerms reads.
			return heuristics;
		}

		// ----------- ----------- ----------- -----------      Heurisitc:              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Rank Terms                 ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Rank Terms                 ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------   Rank Terms                 ----------- ----------- ----------- -----------
		[IntfMethod("11b77438-8264-4234-9abf-f96aa9848fe0", typeof(CrossBeeCategories.CrossBee.TermRankingAndExploration), "Rank Terms", "crossbee_widget.png", Order = 20)]
		[IntfInput("heuristics", "#in1", "Heuristics", "heu", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfOutput("table", "#out1", "Table", "tbl", Order = 1)]
		public static object RankTerms(H.Heuristics heuristics)
		{
			// Reads only the first top-level heuristic, which must already have scores attached by
			// ApplyHeurisitcs.
			var hvr = heuristics.Elements.First().HeuristicCalculation;
			// Sorts the scores with ties broken by original id, then maps each score's orgPos back
			// to its term text. With datasets parsed here, that text is a feature index string.
			return Heuristic.OrderScoresExact(hvr.scores, true, Heuristic.SameScoreInnerOrdering.originalId)
				.Select(score => new KeyValuePair<string, double>(hvr.terms[score.orgPos], score.value)).ToList();
		}

		// ----------- ----------- ----------- -----------     Explore                  ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------              []              ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------     Explore In CrossBee      ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------     Explore In CrossBee      ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------     Explore In CrossBee      ----------- ----------- ----------- -----------
		[IntfMethod("d72801e0-e756-47f7-acd4-aad6ef88a6e1", typeof(CrossBeeCategories.CrossBee.TermRankingAndExploration), "Explore in CrossBee", "crossbee_widget.png", Order = 25)]
		[IntfInput("parsedDoc", "#in1", "Parsed Document Corpus", "pdc", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfInput("heuristics", "#in2", "Heuristics", "heu", Order = 2, Required = true, ParamType = ParamType.Any)]
		[IntfInput("bterms", "#in3", "List of B-terms", "str", Order = 3, Required = false, ParamType = ParamType.Any)]
		public static void ExploreInCrossbee(object parsedDoc, H.Heuristics heuristics, List<string> bterms)
		{
		}

		// ----------- ----------- ----------- -----------           Evaluation         ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------           ROC Curves         ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------           ROC Curves         ----------- ----------- ----------- -----------
		[IntfMethod("714a8b6a-5319-4d04-b3fc-a7da91fa42e6", typeof(CrossBeeCategories.CrossBee.Evaluation), "ROC Curves", "crossbee_widget.png", Order = 14)]
		[IntfInput("heuristics", "#in1", "Heuristics", "heu", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfInput("bterms", "#in2", "List of B-terms", "str", Order = 2, Required = true, ParamType = ParamType.Any)]
		[IntfOutput("roc", "#out1", "ROC curves", "roc", Order = 1)]
		public static object GetRocCurves(H.Heuristics heuristics, List<string> bterms)
		{
			// Reduces each heuristic's statistics to its rocAvg, keyed by heuristic name.
			return GetStatistics(heuristics, bterms).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.rocAvg);
		}

		[IntfMethod("dfad7617-0a42-434a-b2a7-aa9bfe5da22e", typeof(CrossBeeCategories.CrossBee.Evaluation), "Display ROC Curves", "crossbee_widget.png", Order = 16)]
		[IntfInput("roc", "#in1", "ROC Curves", "roc", Order = 1, Required = true, ParamType = ParamType.Any)]
		public static void DisplayRocCurves(object roc)
		{
		}

		// ----------- ----------- ----------- -----------           Evaluation         ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------    Performance Measures      ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------    Performance Measures      ----------- ----------- ----------- -----------
		[IntfMethod("d563613e-be5e-47fc-97fb-2703eb06d84e", typeof(CrossBeeCategories.CrossBee.Evaluation), "Performance Measures", "crossbee_widget.png", Order = 20)]
		[IntfInput("heuristics", "#in1", "Heuristics", "heu", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfInput("bterms", "#in2", "List of B-terms", "str", Order = 2, Required = true, ParamType = ParamType.Any)]
		[IntfOutput("perf", "#out1", "Performance Measures", "prf", Order = 1)]
		public static object GetPerformanceMeasures(H.Heuristics heuristics, List<string> bterms)
		{
			// Returns the full statistics object for each named heuristic.
			return GetStatistics(heuristics, bterms);
		}

		// ----------- ----------- ----------- -----------           Evaluation         ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------          Viper Measures      ----------- ----------- ----------- -----------
		// ----------- ----------- ----------- -----------          Viper Measures      ----------- ----------- ----------- -----------
		[IntfMethod("9f1ba178-3e88-4e60-87f7-4d4eaf5365b4", typeof(CrossBeeCategories.CrossBee.Evaluation), "VIPER Measures", "crossbee_widget.png", Order = 25)]
		[IntfInput("heuristics", "#in1", "Heuristics", "heu", Order = 1, Required = true, ParamType = ParamType.Any)]
		[IntfInput("bterms", "#in2", "List of B-terms", "str", Order = 2, Required = true, ParamType = ParamType.Any)]
		[IntfOutput("perf", "#out1", "Performance Measures", "prf", Order = 1)]
		public static object GetViperMeasures(H.Heuristics heuristics, List<string> bterms)
		{
			// Keeps positiveInFirstN for each named heuristic.
			return GetStatistics(heuristics, bterms).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.positiveInFirstN);
		}
	}
}
