using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Latino;
using System.Text.RegularExpressions;
using BTermDiscovery.Extensions;

namespace BTermDiscovery
{
    // document hevristic is assesed by ordering terms according the value the score
    public class Heuristic
        : ISerializable
    {
        public enum RocType
        {
            Best,
            Worst,
            Average,
            Actual,
        }
        public enum SameScoreInnerOrdering
        {
            positiveFirst,
            negativeFirst,
            originalId,
        }

        // name of the dataset used
        public string dsName;

        // name of attribut used
        public string attrName;

        // scores and orders
        public Score[] scores;

        // statistics for this hevristic
        public Statistics stats;

        // terms optinal, used for displaying purpouses
        // for example for visualizing ROC curves
        public string[] terms;

        #region Constructors

        public Heuristic(string dsName, string attrName, string[] terms)
            : this(dsName, attrName, terms, new HashSet<string>(), null) { }

        /// <summary>
        /// positives must be at least as long as terms. Scores start at value 0, so every term
        /// ties.
        /// </summary>
        public Heuristic(string dsName, string attrName, string[] terms, bool[] positives)
            : this(dsName, attrName, terms, new HashSet<string>(), null)
        {
            for (int i = 0; i < terms.Length; i++)
                scores[i].positive = positives[i];
        }

        public Heuristic(string dsName, string attrName, string[] terms, HashSet<string> bterms)
            : this(dsName, attrName, terms, bterms, null) { }

        /// <summary>
        /// A null bterms marks every term as non-positive, and null scores gives all zeros. scores,
        /// when given, must be at least as long as terms.
        /// </summary>
        public Heuristic(string dsName, string attrName, string[] terms, HashSet<string> bterms, double[] scores)
        {
            this.dsName = dsName;
            this.attrName = attrName;
            this.terms = terms;

            this.scores = new Score[terms.Length];
            for (int i = 0; i < terms.Length; i++)
            {
                this.scores[i].orgPos = i;
                this.scores[i].positive = bterms != null && bterms.Contains(terms[i]);
                this.scores[i].value = scores == null ? 0.0 : scores[i];
            }
        }

        #endregion

        #region GetStatistics, OrderScoresExact

        // get a statistics for a hevristic
        public Statistics GetStatistics(bool orderingDesc, int rocDataPointNum = 0, bool rocNormalise = false)
        {
            Statistics stats = new Statistics();

            // order hevristic scores
            Score[] bestOrder = OrderScoresExact(this.scores, orderingDesc, SameScoreInnerOrdering.positiveFirst);
            Score[] worstOrder = OrderScoresExact(this.scores, orderingDesc, SameScoreInnerOrdering.negativeFirst);

            stats.auRocBest = CalcAuROC(bestOrder);
            stats.auRocWorst = CalcAuROC(worstOrder);

            // score sorting information
            stats.scoreDecending = orderingDesc;

            // average and difference of auROC curves
            stats.auRocAvg = (stats.auRocBest + stats.auRocWorst) / 2.0;
            // Half the spread between best and worst, so auRocAvg ± auRocDiff spans both bounds.
            // It is 0 when no tie mixes positive and non-positive scores.
            stats.auRocDiff = (stats.auRocBest - stats.auRocWorst) / 2.0;

            // various counts
            stats.btermNum = this.scores.Count(score => score.positive);
            stats.termNum = this.scores.Count();

            // roc curve
            stats.rocAvg = GetRoc(rocDataPointNum, bestOrder, RocType.Average);

            // compute all elements int the positiveInFirstNBreak
            // default value when data point num is insufficient (or zero) in one of the elements is maximum number of positives
            stats.positiveInFirstN = new double[0]; // should not be parametrized and is used for statistics only when rocDataPointNum > 1
            // Break points need a curve with at least two points; otherwise the result stays an
            // empty array.
            if (rocDataPointNum >= 2)
            {
                stats.positiveInFirstN = new double[Statistics.positiveInFirstNBreak.Length];

                for (int pnbId = 0; pnbId < Statistics.positiveInFirstNBreak.Length; pnbId++)
                {
                    // default maximum value
                    stats.positiveInFirstN[pnbId] = stats.rocAvg[1][stats.rocAvg[0].Length - 1];

                    var breakPoint = Statistics.positiveInFirstNBreak[pnbId];

                    // ignore the first data point, because its value is zero anyway
                    for (int rId = 1; rId < stats.rocAvg[0].Length; rId++)
                    {
                        // x + y on a raw curve is the number of terms ranked so far, so the break
                        // point is measured in ranked terms.
                        var currXTP = stats.rocAvg[0][rId] + stats.rocAvg[1][rId];
                        var prevXTP = stats.rocAvg[0][rId - 1] + stats.rocAvg[1][rId - 1];
                        var deltaXTP = currXTP - prevXTP;

                        if (currXTP > breakPoint)
                        {
                            // Linear interpolation along the segment that crosses the break point.
                            // For example, the previous point (3,2) has sum 5 and the current
                            // point (5,5) has sum 10. For a break of 8 the portion is 3/5=0.6,
                            // giving 2+0.6*3=3.8 positives.
                            var deltaY = breakPoint - prevXTP;
                            var portion = deltaY / deltaXTP;

                            var deltaP = stats.rocAvg[1][rId] - stats.rocAvg[1][rId - 1];
                            stats.positiveInFirstN[pnbId] = stats.rocAvg[1][rId - 1] + portion * deltaP;
                            break;
                        }
                    }
                }
            }

            // Normalised after the break points, which count terms on the raw curve: x is divided
            // by the non-positive count and y by the positive count, so the curve ends at (1,1).
            if (rocNormalise) stats.rocAvg = NormaliseRoc(stats.rocAvg, stats.btermNum, stats.termNum - stats.btermNum);

            return stats;
        }

        // this function orders scores as follows: 
        //  - if scoreDecending is true score will first be ordered from largest to smallest
        //  - in the case where scores are in the ex aequo state
        //  -> positiveFirst puts positive scores first, negativeFirst the oposite, originalId keeps the original ordering
        public static Score[] OrderScoresExact(Score[] scoreList, bool scoreDescending, SameScoreInnerOrdering innerOrder)
        {
            // LINQ OrderBy is stable. Ties not resolved by a ThenBy keep their order from
            // scoreList.
            IOrderedEnumerable<Score> order;
            if (scoreDescending)
                order = scoreList.OrderByDescending(score => score.value);
            else
                order = scoreList.OrderBy(score => score.value);

            switch (innerOrder)
            {
                case SameScoreInnerOrdering.positiveFirst:
                    // For bool, descending puts true before false, so positives come first within
                    // equal values.
                    return order.ThenByDescending(score => score.positive).ToArray();

                case SameScoreInnerOrdering.negativeFirst:
                    return order.ThenBy(score => score.positive).ToArray();

                case SameScoreInnerOrdering.originalId:
                    return order.ThenBy(score => score.orgPos).ToArray();

                // Any other value leaves ties in input order.
                default:
                    return order.ToArray();
            }
        }

        // abecedni uredeni za evristike ima smisel samo v svrho prikazovanja v tabelari obliki kot je narejeno v diplomi
        public static void OrderTermsAlphabeticaly(List<Heuristic> hevristics)
        {
            if (hevristics == null || hevristics.Count == 0)
                return;

            // uredi in shrani polozaj
            Heuristic firstOne = hevristics.First();
            // Captures each term's old index before sorting by term.
            var termsWithIndex = firstOne.terms
                .Select((term, index) => new { term = term, index = index })
                .OrderBy(termWithIndex => termWithIndex.term).ToArray();

            // popravi index mapping tako da vemo kasneje kako popraviti scores terms
            int[] orgPosMap = new int[termsWithIndex.Length];
            for (int i = 0; i < orgPosMap.Length; i++)
            {
                int currInd = termsWithIndex[i].index;
                orgPosMap[currInd] = i;
            }

            // pripravi novo sortirano aktivnost
            var newActive = termsWithIndex.Select(termWithIndex => termWithIndex.term).ToArray();

            // zdaj popravi se vse hevristike
            foreach (var hev in hevristics)
            {
                // najprej popravi pozicije
                for (int i = 0; i < hev.scores.Length; i++)
                    hev.scores[i].orgPos = orgPosMap[hev.scores[i].orgPos];

                // sedaj jih uredi po pozicijah in shrani
                hev.scores = hev.scores.OrderBy(score => score.orgPos).ToArray();

                // dodaj se
                hev.terms = newActive;
            }
        }

        public static void OrderTermsRandomly(List<Heuristic> hevristics)
        {
            if (hevristics == null || hevristics.Count == 0)
                return;

            // A fixed seed makes the shuffle the same on every run.
            Random rnd = new Random(0);

            // uredi in shrani polozaj
            Heuristic firstOne = hevristics.First();
            // Random keys are drawn once per term, and sorting by them gives the shuffle. The rest
            // works as in OrderTermsAlphabeticaly.
            var termsWithIndex = firstOne.terms
                .Select((term, index) => new { term = term, index = index, pos = rnd.NextDouble() })
                .OrderBy(termWithIndex => termWithIndex.pos).ToArray();
            
            // popravi index mapping tako da vemo kasneje kako popraviti scores terms
            int[] orgPosMap = new int[termsWithIndex.Length];
            for (int i = 0; i < orgPosMap.Length; i++)
            {
                int currInd = termsWithIndex[i].index;
                orgPosMap[currInd] = i;
            }

            // pripravi novo sortirano aktivnost
            var newActive = termsWithIndex.Select(termWithIndex => termWithIndex.term).ToArray();

            // zdaj popravi se vse hevristike
            foreach (var hev in hevristics)
            {
                // najprej popravi pozicije
                for (int i = 0; i < hev.scores.Length; i++)
                    hev.scores[i].orgPos = orgPosMap[hev.scores[i].orgPos];

                // sedaj jih uredi po pozicijah in shrani
                hev.scores = hev.scores.OrderBy(score => score.orgPos).ToArray();

                // dodaj se
                hev.terms = newActive;
            }
        }

        #endregion

        #region CalcAuROC, GetRoc, NormaliseRoc

        // get auROC curve for hevristics given by scoreList
        // uporabi kumulativni nacin izracuna auROC - glej diplomsko za enacbo
        public static double CalcAuROC(Score[] scoreList)
        {
            if (scoreList == null) return 0.0;

            double auROC = 0.0;
            double cntNonBterms = 0;
            double cntBTerms = 0;

            // iterate through all ordered scores from best to worst
            for (int i = 0; i < scoreList.Length; i++)
            {
                // determine if score in this line was positive, 0 if so else 1
                double isThisNonBterm = scoreList[i].positive ? 0 : 1;

                // number of non-BTerms
                cntNonBterms += isThisNonBterm;

                // number of BTerms is current possition+1 - number of non-BTerms found so far
                cntBTerms = i + 1 - cntNonBterms;

                // this is the new ROC area - number of non-BTerms multiplied with number of terms at this point
                double currArea = isThisNonBterm * cntBTerms;

                // save area
                auROC += currArea;
            }

            // normalize auROC
            double auROCn = auROC / cntNonBterms / cntBTerms;
            return auROCn;
        }

        /// <summary>
        /// Trapezoid area over a two-row curve (x row, y row). For example, the points (0,0) and
        /// (1,1) give 1*1/2=0.5. The result is in raw units unless the curve was normalised first.
        /// </summary>
        public static double CalcAuROC(double[][] roc)
        {
            if (roc == null || roc.Length != 2)
                return 0.0;

            double auROC = 0.0;

            // With fewer than two points the loop does not run and the area is 0.
            for (int i = 0; i < roc[0].Length - 1; i++)
                auROC += (roc[0][i + 1] - roc[0][i]) * (roc[1][i + 1] + roc[1][i]) / 2.0;

            return auROC;
        }

        public static double[][] GetRoc(int dataPointNum, Score[] scoreList, RocType type = RocType.Average)
        {
            // With dataPointNum of zero or less the result is two empty arrays and no curve is
            // computed.
            double[][] roc = new double[][] { new double[dataPointNum], new double[dataPointNum] };
            
            if (dataPointNum <= 0) return roc;

            // The curve needs room for one horizontal and one vertical step per positive, plus the
            // start and end points. For example, 3 positives need at least 8 data points, so fewer
            // points throws here rather than overflowing the arrays later.
            if (dataPointNum < scoreList.Count(score => score.positive) * 2 + 2)
                throw new Exception("There is insufficient number of data points available for this dataset");

            // cntNonBterms grows by one for each non-positive score and feeds roc[0] (x).
            // cntBTerms is the number of positives so far and feeds roc[1] (y).
            double cntNonBterms = 0;   // numer of processed terms
            double cntBTerms = 0;
            double prevScore = double.MaxValue;  // previous score value

            int currRoc = 0;    // number of ROC points so far

            // start roc at zero
            roc[0][currRoc] = 0.0;
            roc[1][currRoc] = 0.0;

            // The loop makes one extra pass with i == scoreList.Length so that the group of tied
            // scores still pending at the end is written out. It also stops early once the last
            // free slot is reached, which keeps at least one slot for the padding loop below.
            for (int i = 0; i < scoreList.Length + 1 && currRoc < dataPointNum - 1; i++)
            {
                // On the extra pass these stay at MaxValue. That makes the check against
                // roc[1][currRoc] below always true, so the final group is always emitted.
                double numNonBterms = double.MaxValue;
                double numBTerms = double.MaxValue;

                if (i < scoreList.Length)
                {
                    // determine if score in this line was BTerm, 0 if so else 1
                    numNonBterms = cntNonBterms + (scoreList[i].positive ? 0 : 1);

                    // number of BTerms up to and including this score is current possition+1 - number of non-BTerms found so far
                    numBTerms = i + 1 - numNonBterms;
                }

                // see if we can add new ROC point
                if (i == scoreList.Length || (scoreList[i].value != prevScore || type == RocType.Actual))
                    if (numBTerms != roc[1][currRoc])
                    {
                        // remember last score
                        prevScore = i == scoreList.Length ? double.MaxValue : scoreList[i].value;
                        
                        // The point written here uses the counts from before the current term,
                        // because cntNonBterms and cntBTerms are only advanced at the step below.
                        // The curve therefore closes the previous tie group.
                        switch (type)
                        {
                            // add best scenario
                            case RocType.Best:
                                // if new point can be made horizontally add it
                                if (cntBTerms != roc[1][currRoc])
                                {
                                    // add first xor point in horisontal line
                                    currRoc++;
                                    roc[0][currRoc] = roc[0][currRoc - 1];
                                    roc[1][currRoc] = cntBTerms;
                                }

                                if (cntNonBterms != roc[0][currRoc])
                                {
                                    // add the point in verticaly line
                                    currRoc++;
                                    roc[0][currRoc] = cntNonBterms;
                                    roc[1][currRoc] = roc[1][currRoc - 1];
                                }
                                break;

                            // add worst scenario
                            case RocType.Worst:

                                // if new point can be made vertically add it
                                if (cntNonBterms != roc[0][currRoc])
                                {
                                    // add first xor point in verticaly line
                                    currRoc++;
                                    roc[0][currRoc] = cntNonBterms;
                                    roc[1][currRoc] = roc[1][currRoc - 1];
                                }

                                if (cntBTerms != roc[1][currRoc])
                                {
                                    // add the second point in horisontal line
                                    currRoc++;
                                    roc[0][currRoc] = roc[0][currRoc - 1];
                                    roc[1][currRoc] = cntBTerms;
                                }
                                break;

                            // add mixed ((best and worst)/2) scenario
                            case RocType.Average:
                            case RocType.Actual:
                                currRoc++;
                                roc[0][currRoc] = cntNonBterms;
                                roc[1][currRoc] = cntBTerms;
                                break;
                        }
                    }

                // step
                if (i < scoreList.Length)
                {
                    cntNonBterms = numNonBterms;
                    cntBTerms = numBTerms;
                }
            }

            // flatten out zero derivative points
            for (; currRoc < dataPointNum; currRoc++)
            {
                roc[0][currRoc] = cntNonBterms;
                roc[1][currRoc] = cntBTerms;
            }


            // Consistency check on the finished curve: the last y must equal the number of
            // positives, and the last x must equal the term count minus that.
            if (roc[1][dataPointNum - 1] != scoreList.Count(score => score.positive) || roc[0][dataPointNum - 1] != (scoreList.Count() - roc[1][dataPointNum - 1]))
                throw new Exception("Something went wrong: either there was insufficient number of data points available or some bug occured!");
            return roc;
        }

        /// <summary>
        /// Reads the counts from the last point: x is the non-positive count and y the positive
        /// count. These are rounded to int, so this overload expects a raw, non-normalised curve.
        /// </summary>
        public static double[][] NormaliseRoc(double[][] roc)
        {
            int lastEl = roc[0].Length - 1;
            return NormaliseRoc(roc, (int)Math.Round(roc[1][lastEl]), (int)Math.Round(roc[0][lastEl]));
        }

        public static double[][] NormaliseRoc(double[][] roc, int btermNum, int nonBtermNum)
        {
            double[][] rocNorm = new double[][] { new double[roc[0].Length], new double[roc[0].Length] };

            for (int i = 0; i < roc[0].Length; i++)
            {
                // A zero count divides by zero and gives Infinity or NaN in double arithmetic.
                rocNorm[0][i] = roc[0][i] / nonBtermNum;
                rocNorm[1][i] = roc[1][i] / btermNum;
            }

            return rocNorm;
        }

        #endregion

        #region Parse, ToString, OutputStatistics
        
        public static List<Heuristic> Parse(string fileName, string dsName)
        {
            var hevristics = new List<Heuristic>();

            // Blank lines are dropped before any indexing, so line positions count only non-empty
            // lines. An empty file throws at lines[0].
            var lines = File.ReadAllLines(fileName).Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();

            // determine the numbeer of columns and offset
            var columnsTest = lines[0].Split('\t');
            int columnNum = columnsTest.Length;
            // With two columns or fewer the file has no header: column 0 holds terms and column 1
            // the scores. Otherwise the first three lines are skipped as header, and line 0
            // supplies the column names.
            bool noPositives = columnNum <= 2;
            int offset = noPositives ? 0 : 3;

            string[] columnNames;
            if (!noPositives)
                columnNames = lines[0].Split('\t');
            else
                columnNames = new string[columnNum];

            // allocate memory
            string[][] table = new string[columnNames.Length][];
            for (int i = 0; i < columnNames.Length; i++)
                table[i] = new string[lines.Length - offset];

            // parse all lines into the table
            for (int lineId = offset; lineId < lines.Length; lineId++)
            {
                var lineSplit = lines[lineId].Split('\t');

                for (int columnId = 0; columnId < columnNames.Length; columnId++)
                    table[columnId][lineId - offset] = lineSplit[columnId];
            }

            // create hevristics
            bool[] positives = table[0].Select((val, index) => val == "YES" ? true : false).ToArray();

            // determine terms
            string[] terms;
            // Column 4 holds terms in files with a header. When it is absent, the YES/NO flags
            // stand in as term labels.
            if (noPositives)
                terms = table[0].Select(val => val).ToArray();
            else if (table.Length > 4)
                terms = table[4].Select(val => val).ToArray();
            else
                terms = positives.Select(val => val ? "YES" : "NO").ToArray();

            // first column might be ID or Term
            int oneCount = noPositives ? 1 : 5;

            for (int currCol = oneCount; currCol < columnNames.Length; currCol++)
            {
                Heuristic newHev = new Heuristic(dsName, noPositives ? "column" + currCol + "Score" : columnNames[currCol], terms);
                // double.Parse uses the current culture, so the decimal separator in the file must
                // match it.
                newHev.scores = table[currCol].Select((val, index) => new Score() { positive = positives[index], value = double.Parse(val), orgPos = index }).ToArray();
                hevristics.Add(newHev);
            }

            // if there are no hevrstics then we maybe have one hevristic which has been sorted
            if (hevristics.Count == 0)
            {
                Heuristic newHev = new Heuristic(dsName, "preSorted", terms);
                newHev.scores = positives.Select((posit, index) => new Score() { positive = posit, value = positives.Length - index, orgPos = index }).ToArray();
                hevristics.Add(newHev);
            }

            return hevristics;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(ToStringNoScores());

            int index = 0;
            foreach (var score in scores)
                sb.AppendLine(string.Format("{0}: ({2}) score={1}", ++index, score.value, score.positive));

            return sb.ToString();
        }

        public string ToStringNoScores()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format("Dataset: {0}", dsName));
            sb.AppendLine(string.Format("Attribute: {0}", attrName));
            // The sort direction is inferred from the dataset name: a "_Desc" suffix means
            // descending. No ROC points are requested, so the curve and break-point fields stay
            // empty.
            sb.AppendLine(string.Format(GetStatistics(dsName.EndsWith("_Desc"), 0, false).ToString()));

            return sb.ToString();
        }

        // output whole hevristic statistics and auRoc curve
        public static string OutputStatistics(ProcessingObject procs, List<Heuristic> hevristics)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);

            // calculate statistics
            Program.ConsoleWrite(procs, string.Format("Calculating {0} statistics: ", hevristics.Count));
            for (int i = 0; i < hevristics.Count; i++)
            {
                var hev = hevristics[i];
                // 100 ROC points are requested, so GetRoc throws for any heuristic with more than
                // 49 positives.
                hev.stats = hev.GetStatistics(hev.dsName.EndsWith("_Desc"), 100, false);
                if (i % 10 == 0) Program.ConsoleWrite(procs, ".");
            }
            Program.ConsoleWriteLine(procs, " Done.");

            // sprt data by their enssemble type
            Program.ConsoleWrite(procs, "Sorting hevristics by average roc curve: ");
            // Groups by the text before the first ':' (empty when there is none), then by average
            // area, best first. The index i below relies on this list and the two arrays derived
            // from it sharing one order.
            List<Heuristic> sortedHevs = hevristics.OrderBy(v => v.attrName.Contains(":") ? v.attrName.Split(':')[0] : "").ThenByDescending(v => v.stats.auRocAvg).ToList();
            Program.ConsoleWriteLine(procs, " Done.");

            // split ensemble type from hevristic attr name
            var ensambeTypes = sortedHevs.Select(h => h.attrName.Contains(":") ? h.attrName.Split(new char[] { ':' }, 2)[0] : "").ToArray();
            // Splitting with a limit of 2 keeps any further ':' inside the attribute part.
            var attrName = sortedHevs.Select(h => h.attrName.Contains(":") ? h.attrName.Split(new char[] { ':' }, 2)[1] : "").ToArray();

            // create output tab separated
            Program.ConsoleWrite(procs, string.Format("Outputing tab separated output file for {0} hevristics: ", hevristics.Count));
            // Max throws on an empty list, so at least one heuristic is required.
            int maxDSLen = hevristics.Max(h => h.dsName.Length);
            // Minimum widths match the header texts "Type" and "Attribute Name".
            int maxNameLen = Math.Max(4, ensambeTypes.Max(a => a.Length));
            int maxAttrLen = Math.Max(14, attrName.Max(a => a.Length));
            string lineFormatTS = "{0,4}\t{1," + maxDSLen + "}\t{2," + maxNameLen + "}\t{3," + maxAttrLen + "}\t{4}\t{5}\t{6}";
            string title = string.Format(lineFormatTS, "ID", "DataSet", "Type", "Attribute Name", Statistics.ToStringTabSepTitles(), Statistics.ToStringRocTitles(100), Statistics.ToStringPositiveInFirstNTitles());
            // Replacing every non-tab character with '-' gives a bar aligned with the title under
            // tab stops.
            string titleHBar = new Regex("[^\t]").Replace(title, "-");
            sw.WriteLine(title);

            string currEnsambleType = null;
            // output hevristics
            for (int i = 0; i < sortedHevs.Count; i++)
            {
                var hv = sortedHevs[i];

                // make a seperator bar when ensemble type changes
                if (currEnsambleType != ensambeTypes[i])
                {
                    currEnsambleType = ensambeTypes[i];
                    sw.WriteLine(titleHBar);
                }
 
                // write line
                sw.WriteLine(lineFormatTS, (i + 1), hv.dsName, ensambeTypes[i], attrName[i], hv.stats.ToStringTabSep(), hv.stats.ToStringRoc(), hv.stats.ToStringPositiveInFirstN());
                if(i%10 == 0) Program.ConsoleWrite(procs, ".");
            }
            sw.WriteLine(titleHBar);
            Program.ConsoleWriteLine(procs, " Done.");
            
            sw.Flush();

            return sb.ToString();
        }

        #endregion

        #region Helper Structures

        public struct Score
            : ISerializable
        {
            // did this score describe a BTerm or a NonBTerm
            public bool positive;

            // score value
            public double value;

            // original position
            public int orgPos;

            #region ISerializable Members

            /// <summary>
            /// The field order here must match Score.Save exactly, because the stream carries no
            /// field names.
            /// </summary>
            public Score(BinarySerializer reader)
            {
                positive = reader.ReadBool();
                value = reader.ReadDouble();
                orgPos = reader.ReadInt();
            }

            public void Save(BinarySerializer writer)
            {
                writer.WriteBool(positive);
                writer.WriteDouble(value);
                writer.WriteInt(orgPos);
            }

            #endregion
        }

        public struct Statistics
            : ISerializable
        {
            // auRoc for best order of BTerms in heuristic
            public double auRocBest;
            // auRroc for worst order of BTerms in heuristic
            public double auRocWorst;
            // average of above auRoc curves
            public double auRocAvg;
            // difference between above curves, 0.0 == no difference, 1.0 == max difference
            public double auRocDiff;
            // number of all terms
            public int termNum;
            // number of positive terms
            public int btermNum;
            // way how scores were sorted
            public bool scoreDecending;
            // average roc curve
            public double[][] rocAvg;
            // statistics based on roc curves
            public double[] positiveInFirstN;
            /// <summary>
            /// The last entry is large enough to act as a catch-all that usually resolves to the
            /// total positive count.
            /// </summary>
            static public int[] positiveInFirstNBreak = new int[] { 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 1000000 };

            public static string ToStringTabSepTitles()
            {
                return string.Format("{0,9}\t{1,9}\t{2,6}\t{3,7}\t{4,11}",
                    "AuROCAvg", "AuROCDiff", "Terms", "BTerms", "Sorting");
            }

            public string ToStringTabSep()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0,9:0.00%}\t{1,9:0.00%}\t{2,6}\t{3,7}\t{4,11}",
                    auRocAvg, auRocDiff, termNum, btermNum, scoreDecending ? "Decending" : "Ascending");
                return sb.ToString();
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("AuROC statistics: avg={0,7:0.00%} +-{1,7:0.00%}, worst={2,7:0.00%}, best={3,7:0.00%}, Numbers: term={4,5} bTerm={5,2}, Score Sorting: {6}",
                    auRocAvg, auRocDiff, auRocWorst, auRocBest, termNum, btermNum, scoreDecending ? "Decending" : "Ascending");
                return sb.ToString();
            }

            public static string ToStringRocTitles(int len)
            {
                var sb = new StringBuilder();

                sb.Append("RocX"); for (int i = 0; i < len; i++) sb.AppendFormat("\t{0,6}", i);
                sb.Append("\tRocY"); for (int i = 0; i < len; i++) sb.AppendFormat("\t{0,6}", i);

                return sb.ToString();
            }

            public string ToStringRoc()
            {
                var sb = new StringBuilder();

                sb.Append("RocX"); foreach (var el in rocAvg[0]) sb.AppendFormat("\t{0,6}", el);
                sb.Append("\tRocY"); foreach (var el in rocAvg[1]) sb.AppendFormat("\t{0,6}", el);

                return sb.ToString();
            }

            public static string ToStringPositiveInFirstNTitles()
            {
                var sb = new StringBuilder();
                
                sb.Append("PositiveInFirstNBrakPoints"); foreach (var breakPoint in positiveInFirstNBreak) sb.AppendFormat("\t{0,7}", breakPoint);

                return sb.ToString();
            }

            public string ToStringPositiveInFirstN()
            {
                var sb = new StringBuilder();

                sb.Append("          PositiveInFirstN"); foreach (var el in positiveInFirstN) sb.AppendFormat("\t{0,7:0.00}", el);

                return sb.ToString();
            }

            #region ISerializable Members

            /// <summary>
            /// The read order must mirror Statistics.Save, including the nested array-of-arrays
            /// layout for rocAvg.
            /// </summary>
            public Statistics(BinarySerializer reader)
            {
                auRocBest = reader.ReadDouble();
                auRocWorst = reader.ReadDouble();
                auRocAvg = reader.ReadDouble();
                auRocDiff = reader.ReadDouble();
                termNum = reader.ReadInt();
                btermNum = reader.ReadInt();
                scoreDecending = reader.ReadBool();
                rocAvg = reader.ReadArray<double[]>(() => reader.ReadArray<double>(reader.ReadDouble));
                positiveInFirstN = reader.ReadArray<double>(reader.ReadDouble);
            }

            public void Save(BinarySerializer writer)
            {
                writer.WriteDouble(auRocBest);
                writer.WriteDouble(auRocWorst);
                writer.WriteDouble(auRocAvg);
                writer.WriteDouble(auRocDiff);
                writer.WriteInt(termNum);
                writer.WriteInt(btermNum);
                writer.WriteBool(scoreDecending);
                writer.WriteCollection(rocAvg, dblArr => writer.WriteCollection(dblArr, writer.WriteDouble));
                writer.WriteCollection(positiveInFirstN, writer.WriteDouble);
            }

            #endregion
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// The example has no terms, and every orgPos is 0. It fits score and ROC calculations but
        /// not term reordering or display by term.
        /// </summary>
        public static Heuristic GetExample()
        {
            return new Heuristic("Dataset", "Attribut", new string[0])
            {
                scores = new Score[]
            {
                new Score() { value = 17, positive = false }, 	new Score() { value = 18, positive = false },	new Score() { value =  9, positive = false }, 	new Score() { value =  2, positive = false },	new Score() { value = 19, positive = false }, 	new Score() { value =  8, positive = false }, 	new Score() { value =  1, positive = false }, 	new Score() { value =  6, positive = false }, 	new Score() { value =  9, positive = false }, 	new Score() { value =  9, positive = false }, 	new Score() { value =  9, positive = false }, 	new Score() { value =  7, positive = false }, 	new Score() { value = 16, positive = false }, 	new Score() { value = 11, positive = false }, 	new Score() { value = 14, positive = false }, 	new Score() { value =  6, positive = false }, 	new Score() { value =  6, positive = false }, 	new Score() { value = 13, positive =  true }, 	new Score() { value =  7, positive = false }, 	new Score() { value = 10, positive = false }, 	new Score() { value =  3, positive = false }, 	new Score() { value = 18, positive =  true }, 	new Score() { value = 18, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value =  6, positive =  true }, 	new Score() { value = 15, positive = false }, 	new Score() { value =  4, positive = false }, 	new Score() { value =  5, positive = false }, 	new Score() { value = 14, positive = false }, 	new Score() { value = 13, positive = false }, 	new Score() { value =  4, positive = false }, 	new Score() { value = 20, positive = false }, 	new Score() { value = 16, positive = false }, 	new Score() { value =  9, positive = false }, 	new Score() { value = 18, positive = false }, 	new Score() { value = 16, positive =  true }, 	new Score() { value =  4, positive = false }, 	new Score() { value =  3, positive = false }, 	new Score() { value =  1, positive =  true }, 	new Score() { value =  7, positive = false }, 	new Score() { value = 14, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value =  4, positive = false }, 	new Score() { value = 15, positive = false }, 	new Score() { value =  3, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value = 16, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value =  3, positive = false }, 	new Score() { value =  9, positive =  true }, 	new Score() { value = 15, positive = false }, 	new Score() { value = 20, positive = false }, 	new Score() { value = 15, positive =  true }, 	new Score() { value =  1, positive = false }, 	new Score() { value =  9, positive = false }, 	new Score() { value =  6, positive = false }, 	new Score() { value = 15, positive = false }, 	new Score() { value =  1, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value = 20, positive = false }, 	new Score() { value = 15, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value = 15, positive = false }, 	new Score() { value = 16, positive = false }, 	new Score() { value =  7, positive = false }, 	new Score() { value = 17, positive = false }, 	new Score() { value = 18, positive = false }, 	new Score() { value = 18, positive = false }, 	new Score() { value = 19, positive =  true }, 	new Score() { value = 20, positive = false }, 	new Score() { value = 14, positive = false }, 	new Score() { value = 10, positive = false }, 	new Score() { value =  2, positive = false }, 	new Score() { value = 14, positive = false }, 	new Score() { value = 11, positive = false }, 	new Score() { value = 14, positive = false }, 	new Score() { value =  9, positive = false }, 	new Score() { value = 17, positive = false }, 	new Score() { value =  5, positive = false }, 	new Score() { value = 16, positive =  true }, 	new Score() { value =  7, positive = false }, 	new Score() { value =  7, positive = false }, 	new Score() { value = 11, positive = false }, 	new Score() { value = 14, positive = false }, 	new Score() { value =  7, positive = false }, 	new Score() { value =  3, positive = false }, 	new Score() { value = 17, positive =  true }, 	new Score() { value = 17, positive = false }, 	new Score() { value =  9, positive =  true }, 	new Score() { value = 10, positive = false }, 	new Score() { value =  5, positive = false }, 	new Score() { value =  9, positive = false }, 	new Score() { value =  5, positive =  true }, 	new Score() { value =  6, positive = false }, 	new Score() { value = 17, positive = false }, 	new Score() { value = 15, positive = false }, 	new Score() { value =  7, positive = false }, 	new Score() { value = 18, positive = false }, 	new Score() { value =  5, positive =  true }
            }};
        }

        /// <summary>
        /// The read order must mirror Heuristic.Save: names, scores, stats, then terms.
        /// </summary>
        public Heuristic(BinarySerializer reader)
        {
            dsName = reader.ReadString();
            attrName = reader.ReadString();
            scores = reader.ReadArray<Score>(() => new Score(reader));
            stats = new Statistics(reader);
            terms = reader.ReadArray<string>(reader.ReadString);
        }

        public void Save(BinarySerializer writer)
        {
            writer.WriteString(dsName);
            writer.WriteString(attrName);
            writer.WriteCollection(scores, score => score.Save(writer));
            stats.Save(writer);
            writer.WriteCollection(terms, writer.WriteString);
        }

        #endregion
    }
}
