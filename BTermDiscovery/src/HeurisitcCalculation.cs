using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Latino;
using Latino.TextMining;
using Latino.Model;


namespace BTermDiscovery
{
    /// <summary>
    /// Keeps no state between calls. Every method shown is static, and the only argument
    /// ConstructAll changes is extOutlierSets, to which it can add a "CS" entry.
    /// </summary>
    public class HeurisitcCalculation
    {
        #region taSSKs

        // TA SSTKA BO VRNE VSA IMENA HEVRISTIK 
        public static HashSet<string> GetAvailableHeuristics(ProcessingObject procs)
        {
            List<DomainBow> exampleBowSpace;
            string[] domains;
            HashSet<string> heuristicNames;
            // Only penalize is initialized in this declaration. apperMin1EveryDomain and
            // normalizeScores are assigned below before use.
            bool apperMin1EveryDomain, normalizeScores, penalize = true;
            Dictionary<string, Dictionary<int, double>> extOutlierSets;

            // A two-document, two-domain dummy corpus lets ConstructAll run cheaply, and only the
            // resulting heuristic names are kept.
            exampleBowSpace = new List<DomainBow>{new DomainBow() {domain = 0, terms = new List<ParsedWord>(new ParsedWord[]{new ParsedWord() { Text = "a"}})},
                                                  new DomainBow() {domain = 1, terms = new List<ParsedWord>(new ParsedWord[]{new ParsedWord() { Text = "a"}})}};
            // These domain labels are not passed to ConstructAll, which numbers domains by the
            // integer domain field of each DomainBow instead.
            domains = new string[] {"0",  "1"};
            // An empty b-term set is enough here, because only the names of the returned
            // heuristics are read, and stat:isBterm then scores every term 0.
            heuristicNames = new HashSet<string>();
            // With filtering on, the single term "a" still survives because it occurs in both
            // dummy domains, so every later array has length one instead of zero.
            apperMin1EveryDomain = true;
            normalizeScores = false;
            // Starting with no outlier sets makes ConstructAll compute and add its own "CS" set,
            // so the names include hvr:outFreqCS and hvr:outFreqRelCS. A real run whose caller
            // passes other outlier keys produces names that this method does not list.
            extOutlierSets = new Dictionary<string, Dictionary<int, double>>();

            // The call also prints the "Found ... outliers" line through Program.ConsoleWriteLine,
            // because ConstructAll logs every outlier set it holds.
            Dictionary<string, Heuristic> heuristics = HeurisitcCalculation.ConstructAll(procs, exampleBowSpace, heuristicNames,apperMin1EveryDomain, penalize, normalizeScores, extOutlierSets);
            // The names come from the dictionary keys, which are the heuristics' attrName values.
            // They include per-domain names such as stat:freqDocDomain1 and stat:freqDocDomain2
            // for the two dummy domains.
            return new HashSet<string>(heuristics.Keys.ToArray());
        }

        // TA SSTKA BO ZGENEIRALA HEVRISTIKE
        public static Dictionary<string, Heuristic> ConstructAll(ProcessingObject procs, 
                                                            List<DomainBow> preparedBows, 
                                                            HashSet<string> bTermsUnderscore,
                                                            bool apperMin1EveryDomain, bool penalizeNotAppearMin1EveryDomain, bool normalizeScores,
                                                            Dictionary<string, Dictionary<int, double>> extOutlierSets)
        {
            // Runs in fixed stages. It builds the count space and term ids, optionally filters and
            // renumbers terms, and computes raw frequency statistics, TF-IDF statistics,
            // term-to-domain similarities and outlier-set frequencies. It then wraps each array as
            // a Heuristic over allTerms. Every statistic array is indexed by the dense filtered
            // term id, so allTerms[i] names the term scored at position i.
            Dictionary<string, int> termdIds;
            // Each document is a tuple of a list of (term id, count) entries sorted by term id and
            // a double length. bowSpTOAll uses the original ids, and bowSpTO uses the filtered
            // ones.
            List<Tuple<List<Tuple<int, double>>, double>> bowSpTOAll, bowSpTO;
            int docCount, termCountFinal, domainCount;
            int[] docDomain;
            string[] allTerms;
            // Maps an original term id to its filtered id, or to -1 when the term is dropped. Its
            // length is always the number of original ids.
            int[] termMapping;

            termdIds = new Dictionary<string, int>();
            // termdIds is filled as a side effect, with ids assigned in first-seen order, so id 0
            // is the first token of the first DomainBow.
            bowSpTOAll = GetBowSpaceAndFillTermIds(preparedBows, termdIds);

            // docDomain[i] is the domain of preparedBows[i], and the same position i identifies
            // the document in every bag-of-words list built below.
            docDomain = preparedBows.Select(bow => bow.domain).ToArray();
            // Domain ids are taken as 0 to the maximum id. If some id below the maximum has no
            // documents, no term can reach termDomainsCount == domainCount, and filtering keeps no
            // term at all. An empty preparedBows makes Max throw.
            domainCount = preparedBows.Max(pb => pb.domain) + 1;
            // One bag per DomainBow, used as the document count in every later loop.
            docCount = bowSpTOAll.Count();
            termCountFinal = 0;
            int termCount = termdIds.Count;
            // These counts use the original ids. They are needed by the filter below and by the
            // outlier step when it falls back to the unfiltered space.
            TermFrequencies tf = GetTermFrequencies(bowSpTOAll, docDomain, termCount);
            // Terms seen in fewer than all domains are dropped. termMapping sends each old id to a
            // dense new id, or to -1 for a dropped term. Example: counts per term [2,1,2] with two
            // domains give the mapping [0,-1,1].
            if (apperMin1EveryDomain)
            {
                termCount = termdIds.Count;
                // The first pass only counts kept terms, so that invIt can be sized before the
                // second pass fills the mapping.
                for (int termId = 0; termId < termCount; termId++) if (tf.termDomainsCount[termId] == domainCount) termCountFinal++;
                
                
                termMapping = new int[termdIds.Count];
                // invIt is the inverse of termMapping: invIt[newId] holds the original id.
                int[] invIt = new int[termCountFinal];
                int t = 0;
                for (int termId = 0; termId < termCount; termId++)
                {
                    if (tf.termDomainsCount[termId] == domainCount)
                    {
                        // t increases only for kept terms, so new ids are dense and keep the
                        // original first-seen order.
                        termMapping[termId] = t;
                        invIt[t++] = termId;
                    }
                    else
                    {
                        termMapping[termId] = -1;
                    }
                }
            } 
            else
            {
                // Without filtering, every original id maps to itself and termCountFinal equals
                // the number of ids, so the branch below reuses the unfiltered space.
                termCountFinal = termdIds.Count;
                termMapping = new int[termCountFinal];
                for (int i = 0; i < termCountFinal; i++) termMapping[i] = i;
            }

            // Documents are rebuilt only when some term was dropped. Otherwise the unfiltered
            // space is reused as is.
            if (termCountFinal == termdIds.Count)
            {
                // Both names then refer to the same list object, so any later code in this method
                // that reads either one sees the same vectors.
                bowSpTO = bowSpTOAll;
            } 
            else
            {
                bowSpTO = new List<Tuple<List<Tuple<int, double>>, double>>();
                for (int docId = 0; docId < docCount; docId++)
                {
                    List<Tuple<int, double>> newVecTI = new List<Tuple<int, double>>();
                    List<Tuple<int, double>> oldVecTI = bowSpTOAll[docId].Item1;
                    double len = 0;
                    foreach (Tuple<int, double> word in oldVecTI)
                    {
                        // A document whose terms are all dropped still gets an entry, with an
                        // empty list and length 0, so document positions stay aligned with
                        // docDomain.
                        if (termMapping[word.Item1] != -1)
                        {
                            // The document length is recomputed as the sum of the kept counts, so
                            // later TF values divide by the filtered length and not by the
                            // original token count.
                            len += word.Item2;
                            newVecTI.Add(new Tuple<int, double>(termMapping[word.Item1], word.Item2));
                        }
                    }
                    Tuple<List<Tuple<int, double>>, double> newVecTO = new Tuple<List<Tuple<int, double>>, double>(newVecTI, len);
                    // The sparse merge in DotProductSimilarity requires entries ordered by term
                    // id, and the remapped ids must be re-sorted to keep that order.
                    newVecTO = BowProc.SparseVectorOrder(newVecTO);
                    bowSpTO.Add(newVecTO);
                }
            }

            // allTerms is indexed by the filtered id and built from termdIds, so it has exactly
            // termCountFinal entries, each set once.
            allTerms = new string[termCountFinal];
            foreach (var kvp in termdIds)
            {
                if (termMapping[kvp.Value] != -1)
                {
                    // Spaces become underscores so that names match bTermsUnderscore and the
                    // underscore form used in the vote report.
                    allTerms[termMapping[kvp.Value]] = kvp.Key.Replace(' ', '_');
                }
            }

            // Frequencies are recomputed over the filtered space, so every statistic below is
            // indexed by the dense new term ids.
            TermFrequencies counts = GetTermFrequencies(bowSpTO, docDomain, termCountFinal);
            // Fifteen per-term arrays follow. Each has length termCountFinal and is filled once in
            // the loop below from the filtered counts.
            double[] hvrStat_TermCount = new double[termCountFinal];
            double[] hvrStat_DocCount = new double[termCountFinal];
            double[] hvrStat_TermDocCountRatio = new double[termCountFinal];
            double[] hvrStat_TermDomainCountProd = new double[termCountFinal];
            double[] hvrStat_termDomainRatioMin = new double[termCountFinal];
            double[] hvrStat_termDomain1Ratio = new double[termCountFinal];
            double[] hvrStat_termDomain2Ratio = new double[termCountFinal];
            double[] hvrStat_termDomainSum = new double[termCountFinal];
            double[] hvrStat_termDomainBalanceMin = new double[termCountFinal];
            double[] hvrStat_termDomainBalanceMax = new double[termCountFinal];
            double[] hvrStat_termDocDomainProd = new double[termCountFinal];
            double[] hvrStat_termDocDomainProdRel = new double[termCountFinal];
            double[] hvrStat_docDomain1Count = new double[termCountFinal];
            double[] hvrStat_docDomain2Count = new double[termCountFinal];
            double[] hvrStat_termDomainProdRel = new double[termCountFinal];
            for (int termId = 0; termId < termCountFinal; termId++)
            {
                // termAll is the total number of occurrences of the term over all documents, and
                // docAll is the number of documents containing it.
                hvrStat_TermCount[termId] = counts.termAll[termId];
                hvrStat_DocCount[termId] = counts.docAll[termId];
                // After the filter the ratio is always at least 1, because docAll counts each
                // document once and termAll counts every occurrence. Without the filter, a term
                // absent from the kept documents gives 0/0 = NaN.
                hvrStat_TermDocCountRatio[termId] = counts.termAll[termId] / counts.docAll[termId];
                double termDomainProd = 1;
                // This is the product of per-domain occurrence counts. It is zero whenever the
                // term is missing from any domain, so only terms present everywhere score above
                // zero.
                for (int i = 0; i < domainCount; i++) termDomainProd *= counts.termDomains[i, termId];
                hvrStat_TermDomainCountProd[termId] = termDomainProd;
                // Example: counts of 3 in domain 0 and 2 in domain 1 give a product of 6 and a
                // termAll of 5, so the relative value is 1.2.
                hvrStat_termDomainProdRel[termId] = termDomainProd / counts.termAll[termId];
                // Starting at MaxValue lets the first domain's ratio replace it, so with at least
                // one domain the minimum is a real ratio.
                double ratioMin = Double.MaxValue;
                for (int i = 0; i < domainCount; i++)
                {
                    // This is the ratio of a domain's occurrences to the occurrences in all other
                    // domains, and the minimum over domains is kept. Example: 6 in domain 0 and 2
                    // in domain 1 gives min(6/2, 2/6) = 0.333. A term found in only one domain
                    // divides by zero and yields 0 there.
                    double ratio = counts.termDomains[i, termId] / (counts.termAll[termId] - counts.termDomains[i, termId]);
                    ratioMin = Math.Min(ratioMin, ratio);
                }
                hvrStat_termDomainRatioMin[termId] = ratioMin;

                // Domains 0 and 1 are indexed directly, so these statistics assume at least two
                // domains. A zero denominator yields 0 instead of infinity.
                hvrStat_termDomain1Ratio[termId] = counts.termDomains[1, termId] == 0 ? 0 : counts.termDomains[0, termId] / counts.termDomains[1, termId];
                hvrStat_termDomain2Ratio[termId] = counts.termDomains[0, termId] == 0 ? 0 : counts.termDomains[1, termId] / counts.termDomains[0, termId];
                // Example: counts 6 and 2 give ratios 3 and 0.333, so the sum is 3.333, the
                // balance minimum 0.333 and the balance maximum 3. A term equally frequent in both
                // domains scores 1 and 1, summing to 2.
                hvrStat_termDomainSum[termId] = hvrStat_termDomain1Ratio[termId] + hvrStat_termDomain2Ratio[termId];
                hvrStat_termDomainBalanceMin[termId] = Math.Min(hvrStat_termDomain1Ratio[termId], hvrStat_termDomain2Ratio[termId]);
                hvrStat_termDomainBalanceMax[termId] = Math.Max(hvrStat_termDomain1Ratio[termId], hvrStat_termDomain2Ratio[termId]);

                double prod = 1;
                // This is the document-count analogue of the occurrence product: zero when any
                // domain has no document with the term. Example: 4 documents in domain 0 and 1 in
                // domain 1 give 4, and dividing by a docAll of 5 gives 0.8.
                for (int i = 0; i < domainCount; i++) prod *= counts.docDomains[i, termId];
                hvrStat_termDocDomainProd[termId] = prod;
                hvrStat_termDocDomainProdRel[termId] = prod / counts.docAll[termId];
                // These two copies of the per-domain document counts are later passed through
                // ShiftAndMult unchanged, as stat:domain1Freq and stat:domain2Freq.
                hvrStat_docDomain1Count[termId] = counts.docDomains[0, termId];
                hvrStat_docDomain2Count[termId] = counts.docDomains[1, termId];
            }
            // Only six of the fifteen arrays feed the combined sum:freqSum score. The two-domain
            // ratios, balances and document products appear only as separate test heuristics.
            double[][] stats = new double[][] {hvrStat_TermCount, hvrStat_DocCount, hvrStat_TermDocCountRatio, hvrStat_termDomainRatioMin, hvrStat_TermDomainCountProd, hvrStat_termDomainProdRel};
            // Each statistic is scaled to unit L1 norm and weighted 1/6, so no single raw-count
            // scale dominates the sum. A statistic that sums to zero divides by zero.
            double[] hvrStatSum = BowProc.SumNorm(stats.Select(scores => new Tuple<double[], double>(scores, 0)).ToList(), 1).Item1;


            // IDF uses counts.docAll, the number of documents containing each term across the
            // domains where it occurs.
            List<Tuple<List<Tuple<int, double>>, double>> bowSpTIDF = GetBowSpaceTFIDF(bowSpTO, counts.docAll);
            // Builds one dense centroid per domain over the filtered ids. Item1[termId] is the
            // term's TF-IDF weight in that domain as a whole.
            var bowSpTIDomainCentroids = GetDomainCentroids(counts);

            double[] hvrTfIdfSum = new double[termCountFinal];
            double[] hvrTfIdfAvg = new double[termCountFinal];
            double[] hvrTfIdfDomainCentrProd = new double[termCountFinal];
            double[] hvrTfIdfDomainCentrSum = new double[termCountFinal];
            double[] hvrTfIdfDomainCentrMax = new double[termCountFinal];
            double[] hvrTfIdfDomainCentrMin = new double[termCountFinal];
            // Adds each document's TF-IDF weight per term. A term absent from a document adds
            // nothing, so hvrTfIdfSum only gathers weight from documents containing it.
            foreach (var vec in bowSpTIDF)
            {
                foreach (Tuple<int, double> idx_val in vec.Item1)
                {
                    hvrTfIdfSum[idx_val.Item1] += idx_val.Item2;
                }
            }
            for (int i = 0; i < termCountFinal; i++)
            {
                // This averages TF-IDF over the documents containing the term. docAll is at least
                // 1 after filtering, but can be 0 without filtering when the term never occurs.
                hvrTfIdfAvg[i] = hvrTfIdfSum[i] / counts.docAll[i];
            }
            for (int termId = 0; termId < termCountFinal; termId++)
            {
                // Double.MinValue is the most negative double, so the first domain's weight always
                // replaces both extremes.
                double tmpProd =1, tmpSum = 0, tmpMin = Double.MaxValue, tmpMax = Double.MinValue;
                for (int domainId = 0; domainId < domainCount; domainId++)
                {
                    // The product is zero when the term has zero centroid weight in any domain.
                    // That also happens when the term occurs in every document, since its IDF is
                    // ln(1) = 0.
                    tmpProd *= bowSpTIDomainCentroids[domainId].Item1[termId];
                    tmpSum += bowSpTIDomainCentroids[domainId].Item1[termId];
                    if (tmpMin > bowSpTIDomainCentroids[domainId].Item1[termId]) tmpMin = bowSpTIDomainCentroids[domainId].Item1[termId];
                    if (tmpMax < bowSpTIDomainCentroids[domainId].Item1[termId]) tmpMax = bowSpTIDomainCentroids[domainId].Item1[termId];
                }
                hvrTfIdfDomainCentrProd[termId] = tmpProd;
                hvrTfIdfDomainCentrSum[termId] = tmpSum;
                hvrTfIdfDomainCentrMin[termId] = tmpMin;
                hvrTfIdfDomainCentrMax[termId] = tmpMax;
            }

            // hvrTfIdfDomainCentrMax and hvrTfIdfDomainCentrMin are left out of this four-part sum
            // and appear only as test heuristics.
            double[][] statsTfIdfVec = new double[][] {hvrTfIdfSum, hvrTfIdfAvg, hvrTfIdfDomainCentrProd, hvrTfIdfDomainCentrSum};
            double[] hvrTfIdfVecSum = BowProc.SumNorm(statsTfIdfVec.Select(scores => new Tuple<double[], double>(scores, 0)).ToList(), 1).Item1;

            // similarity of each term (as a vector over documents) to the document set of every domain
            double[] hvrSimAvgTerm = new double[termCountFinal];
            double[] hvrSimDomainProd = new double[termCountFinal];
            double[] hvrSimDomainRatioMin = new double[termCountFinal];
            // The space is transposed so that each term becomes a sparse vector over document ids,
            // carrying the term's weight in each document. Document ids are added in increasing
            // order, so the lists stay sorted.
            List<Tuple<List<Tuple<int, double>>, double>> termSpTO = new List<Tuple<List<Tuple<int, double>>, double>>();
            // Each domain's array spans all documents, but only positions of that domain's
            // documents receive weight, so it serves as the domain's document profile.
            double[][] domainDocLength = new double[domainCount][];
            for (int domainId = 0; domainId < domainCount; domainId++) domainDocLength[domainId] = new double[docCount];
            double[] docLength = new double[docCount];
            // One empty list per filtered term is created first, so the loop below can index
            // termSpTO by term id directly.
            for (int termId = 0; termId < termCountFinal; termId++) termSpTO.Add(new Tuple<List<Tuple<int, double>>, double>(new List<Tuple<int, double>>(), 0d));
            for (int docId = 0; docId < docCount; docId++)
            {
                int domainId = docDomain[docId];
                foreach (Tuple<int, double> word in bowSpTO[docId].Item1)
                {
                    // Each document's filtered counts are added at its own position. After the
                    // loop, docLength[doc] equals the kept token count, the same value used as
                    // that document's length in bowSpTO.
                    termSpTO[word.Item1].Item1.Add(new Tuple<int, double>(docId, word.Item2));
                    domainDocLength[domainId][docId] += word.Item2;
                    docLength[docId] += word.Item2;
                }
            }
            // L1 lengths are used here, so GetVecTFIDF below divides each entry by the term's
            // total count.
            termSpTO = BowProc.BowSpaceCalcLengths(termSpTO, 1);
            // docLength takes the place of the document-frequency array: each document id's "IDF"
            // is log(termCount / docLength[doc]). The roles of terms and documents are swapped.
            List<Tuple<List<Tuple<int, double>>, double>> termSpTI = GetBowSpaceTFIDF(termSpTO, docLength);
            // Documents with zero kept tokens drop out of the sparse form. Item2 is the total kept
            // token count, which GetVecTFIDF uses as the TF denominator.
            Tuple<List<Tuple<int, double>>, double> docLengthSparse = BowProc.BowVectorMakeSparse(new Tuple<double[], double>(docLength, docLength.Sum()));
            // termCountFinal is passed as the "document count", matching the swapped roles in the
            // IDF of the transposed space.
            Tuple<List<Tuple<int, double>>, double> docLengthTI = GetVecTFIDF(docLengthSparse, termCountFinal, docLength);
            // Converts back to a dense array over document positions, so DotProductSimilarity can
            // pair it with each sparse term vector. Its Item2 is the L2 norm computed by
            // GetVecTFIDF.
            Tuple<double[], double> allDocsCentroid = BowProc.BowVectorMakeNonSparse(docLengthTI, docCount);
            Tuple<double[], double>[] domainDocsCentroids = new Tuple<double[], double>[domainCount];
            for (int domainId = 0; domainId < domainCount; domainId++)
            {
                // The domain profile goes through the same TF-IDF transform as the all-document
                // profile, so domain and term vectors share one weighting.
                Tuple<List<Tuple<int, double>>, double> domainSparse = BowProc.BowVectorMakeSparse(new Tuple<double[], double>(domainDocLength[domainId], domainDocLength[domainId].Sum()));
                Tuple<List<Tuple<int, double>>, double> domainTI = GetVecTFIDF(domainSparse, termCountFinal, docLength);
                domainDocsCentroids[domainId] = BowProc.BowVectorMakeNonSparse(domainTI, docCount);
            }
            for (int termId = 0; termId < termCountFinal; termId++)
            {
                // simSum is needed by the ratio loop below. sims keeps each domain's value,
                // because each ratio divides one value by the sum of the others.
                double simProd = 1, simSum = 0;
                double[] sims = new double[domainCount];
                for (int domainId = 0; domainId < domainCount; domainId++)
                {
                    // This is cosine similarity between a term's document profile and a domain's
                    // document profile. Documents of other domains are zero in that domain's
                    // profile.
                    double sim = BowProc.DotProductSimilarity(domainDocsCentroids[domainId], termSpTI[termId], true);
                    simProd *= sim;
                    simSum += sim;
                    sims[domainId] = sim;
                }
                double simRatioMin = Double.MaxValue;
                for (int domainId = 0; domainId < domainCount; domainId++)
                {
                    // Same form as the frequency ratio above. With two domains and sims 0.4 and
                    // 0.1, min(0.4/0.1, 0.1/0.4) = 0.25.
                    double ratio = sims[domainId] / (simSum - sims[domainId]);
                    simRatioMin = Math.Min(simRatioMin, ratio);
                }
                // Similarity to the profile of all documents, regardless of domain.
                hvrSimAvgTerm[termId] = BowProc.DotProductSimilarity(allDocsCentroid, termSpTI[termId], true);
                hvrSimDomainProd[termId] = simProd;
                hvrSimDomainRatioMin[termId] = simRatioMin;
            }
            double[][] statsSim = new double[][] {hvrSimAvgTerm, hvrSimDomainProd, hvrSimDomainRatioMin};
            // The three similarity statistics are combined in the same L1-normalized, equally
            // weighted sum as the frequency statistics, here with weight 1/3 each.
            double[] hvrSimSum = BowProc.SumNorm(statsSim.Select(scores => new Tuple<double[], double>(scores, 0)).ToList(), 1).Item1;

            // A "CS" set supplied by the caller is kept as given. Otherwise one is computed from
            // documents that are closer to another domain's centroid.
            if (!extOutlierSets.ContainsKey("CS"))
            {
                // These hold the space and centroids the outlier search uses. Which pair is chosen
                // depends on whether any term was dropped.
                List<Tuple<List<Tuple<int, double>>, double>> tfidf_bowSpaceCe;
                List<Tuple<double[], double>> bowSpTIDomainCentroid;
                // Outliers are found in the unfiltered term space when filtering removed terms, so
                // every word still counts toward document similarity.
                if (termCountFinal == termdIds.Count)
                {
                    tfidf_bowSpaceCe = bowSpTIDF;
                    bowSpTIDomainCentroid = bowSpTIDomainCentroids;
                }
                else
                {
                    // tf was computed over the unfiltered space at the start, so this fallback
                    // needs no second pass over the raw counts.
                    tfidf_bowSpaceCe = GetBowSpaceTFIDF(bowSpTOAll, tf.docAll);
                    bowSpTIDomainCentroid = GetDomainCentroids(tf);
                }

                // The returned ids are document positions, the same indices as in preparedBows and
                // docDomain.
                HashSet<int> outliersCS = GetOutliersBySimilarity(tfidf_bowSpaceCe, bowSpTIDomainCentroid, docDomain);
                // Every outlier gets the value 1. Only the keys are read later, so the value
                // carries no weight.
                extOutlierSets.Add("CS", outliersCS.ToDictionary(id => id, id => 1d));
            }

            // One row per outlier set, in dictionary enumeration order. extOutlierSetsD, tfOuts
            // and the generated names below all enumerate the same unmodified dictionary, which
            // keeps their rows aligned.
            double[][] hvrOutThermst = new double[extOutlierSets.Count][];
            double[][] hvrOutTerms_Rel = new double[extOutlierSets.Count][];
            for (int i = 0; i < extOutlierSets.Count; i++)
            {
                hvrOutThermst[i] = new double[termCountFinal];
                hvrOutTerms_Rel[i] = new double[termCountFinal];
            }

            // Only the keys (document ids) of each outlier set are used here. The values are
            // ignored.
            HashSet<int>[] extOutlierSetsD = extOutlierSets.Select(outSet => new HashSet<int>(outSet.Value.Select(i => i.Key))).ToArray();
            
            // Union of all outlier document positions, used for the combined frequency below.
            HashSet<int> oultiersAll = new HashSet<int>();
            foreach (var kvp in extOutlierSetsD)
            {
                foreach (int id in kvp)
                {
                    oultiersAll.Add(id);
                }
            }

            foreach (var kvp in extOutlierSets)
            {
                // Reports the size of each set, including any caller-supplied set and the computed
                // "CS" set.
                Program.ConsoleWriteLine(procs, "Found {0} {1} outliers", kvp.Value.Count, kvp.Key);
            }

            // These frequencies cover the union of all outlier sets. A document in several sets is
            // counted once.
            TermFrequencies tfOut2Complement = GetTermFrequencies(bowSpTO.Where((x, id) => oultiersAll.Contains(id)).ToList(),
                                                                  docDomain.Where((x, id) => oultiersAll.Contains(id)).ToArray(),
                                                                  termCountFinal);

            // The Where filters on bowSpTO and docDomain use the same predicate, so the filtered
            // lists stay aligned. GetTermFrequencies renumbers the kept documents from 0, but term
            // ids remain the filtered ids.
            TermFrequencies[] tfOuts = extOutlierSetsD.Select(ou => GetTermFrequencies(bowSpTO.Where((x, id) => ou.Contains(id)).ToList(),
                                                                                       docDomain.Where((x, id) => ou.Contains(id)).ToArray(),
                                                                                       termCountFinal)).ToArray();


            double[] hvrOutFreqAll = new double[termCountFinal];
            double[] hvrOutFreqRel_All = new double[termCountFinal];
            double[] hvrOutFreqSum = new double[termCountFinal];
            double[] hvrOutFreqRel_Sum = new double[termCountFinal];

            for (int termId = 0; termId < termCountFinal; termId++)
            {
                for (int outlierId = 0; outlierId < extOutlierSets.Count; outlierId++)
                {
                    // Raw occurrence count of the term inside the documents of this outlier set.
                    hvrOutThermst[outlierId][termId] = tfOuts[outlierId].termAll[termId];
                    hvrOutFreqSum[termId] += tfOuts[outlierId].termAll[termId];
                    // This is the share of a term's occurrences that fall in outlier documents,
                    // between 0 and 1.
                    hvrOutTerms_Rel[outlierId][termId] = tfOuts[outlierId].termAll[termId] / counts.termAll[termId];
                }
                // Counts occurrences in the union of outlier documents. When sets overlap, this is
                // smaller than hvrOutFreqSum, which counts a shared document once per set.
                hvrOutFreqAll[termId] = tfOut2Complement.termAll[termId];
                hvrOutFreqRel_All[termId] = tfOut2Complement.termAll[termId] / counts.termAll[termId];

                // This overwrites the sum built in the loop above with the same total over
                // hvrOutThermst. The loop accumulation therefore has no effect.
                hvrOutFreqSum[termId] = hvrOutThermst.Sum(set => set[termId]);
                hvrOutFreqRel_Sum[termId] = hvrOutFreqSum[termId] / counts.termAll[termId];
            }

            // Every heuristic here gets a dataset name ending in "_Desc".
            // GenerateEnsembleHevristics and CreateOutputHeuristicVotes check for this suffix to
            // rank scores in descending order.
            string dsName = "TheDS_Desc";
            List<Heuristic> h = new List<Heuristic>();

            // Scores 1 for terms whose underscored form is in bTermsUnderscore and 0 otherwise.
            // The same set is also passed to every Heuristic.
            double[] hvrStatBTerm_dd = allTerms.Select(term => bTermsUnderscore.Contains(term) ? 1d : 0d).ToArray();
            h.Add(new Heuristic(dsName, "stat:isBterm", allTerms, bTermsUnderscore, hvrStatBTerm_dd));

            for (int domainId = 0; domainId < domainCount; domainId++)
            {
                double[] hvrDomainFreq = new double[termCountFinal];
                for (int i = 0; i < termCountFinal; i++) hvrDomainFreq[i] = counts.docDomains[domainId, i];
                // Names are 1-based, so domain 0 gives stat:freqDocDomain1, and the number of
                // these names grows with domainCount.
                string name = "stat:freqDocDomain" + (domainId + 1).ToString();
                h.Add(new Heuristic(dsName, name, allTerms, bTermsUnderscore, hvrDomainFreq));
            }

            // The number of domains in which each term has at least one document. With filtering
            // on, every kept term scores domainCount.
            h.Add(new Heuristic(dsName, "stat:numDomains", allTerms, bTermsUnderscore, counts.termDomainsCount.Select(termDomains => (double)termDomains).ToArray()));

            int penalty;
            int penalize;
            // With penalizing on, freq is 0 for terms missing from some domain, so their scores
            // become 0. With penalizing off, freq is 1 and every score is shifted by 0. penalize
            // is passed as the additive shift.
            penalty = penalizeNotAppearMin1EveryDomain ? 0 : 1;
            penalize = penalizeNotAppearMin1EveryDomain ? 1 : 0;

            // freq is indexed by filtered term. When filtering is on, every kept term is in all
            // domains, so freq is all 1s.
            double[] freq = counts.termDomainsCount.Select(termDomains => termDomains == domainCount ? 1d : penalty).ToArray();
            // A null multiplier makes ShiftAndMult return the array unchanged, so these stats are
            // neither shifted nor normalized.
            h.Add(new Heuristic(dsName, "stat:domain1Freq", allTerms, bTermsUnderscore, ShiftAndMult(null, penalize, hvrStat_docDomain1Count, normalizeScores)));
            h.Add(new Heuristic(dsName, "stat:domain2Freq", allTerms, bTermsUnderscore, ShiftAndMult(null, penalize, hvrStat_docDomain2Count, normalizeScores)));
            // Every value is 0, and with a null multiplier ShiftAndMult returns the array as is,
            // so this heuristic scores all terms equally.
            double[] hvrRandom = counts.termDomainsCount.Select(termDomains => 0d).ToArray();
            // Scores 1 for terms found in every domain and 0 otherwise. With filtering on, it is 1
            // for all kept terms.
            double[] hvrAllDomain = counts.termDomainsCount.Select(termDomains => termDomains == domainCount ? 1d : 0d).ToArray();
            h.Add(new Heuristic(dsName, "hvr:random", allTerms, bTermsUnderscore, ShiftAndMult(null, penalize, hvrRandom, normalizeScores)));
            h.Add(new Heuristic(dsName, "hvr:appearInAllDomn", allTerms, bTermsUnderscore, ShiftAndMult(null, penalize, hvrAllDomain, normalizeScores)));

            // Each of these scores is freq[i] * (stat[i] + penalize), min-max scaled when
            // normalizeScores is set. Example with penalizing on: a term in every domain with stat
            // 5 scores 1 * (5 + 1) = 6, and a term missing from a domain scores 0 * (5 + 1) = 0.
            h.AddRange(new Heuristic[] {
                new Heuristic(dsName, "hvr:freqTerm", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_TermCount, normalizeScores)),
                new Heuristic(dsName, "hvr:freqDoc", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_DocCount, normalizeScores)),
                new Heuristic(dsName, "hvr:freqRatio", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_TermDocCountRatio, normalizeScores)),
                new Heuristic(dsName, "hvr:freqDomnRatioMin", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDomainRatioMin, normalizeScores)),
                new Heuristic(dsName, "hvr:freqDomnProd", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_TermDomainCountProd, normalizeScores)),
                new Heuristic(dsName, "hvr:freqDomnProdRel", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDomainProdRel, normalizeScores)),
                new Heuristic(dsName, "sum:freqSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStatSum, normalizeScores)),
                new Heuristic(dsName, "test:freqDomn1Bal", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDomain1Ratio, normalizeScores)),
                new Heuristic(dsName, "test:freqDomn2Bal", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDomain2Ratio, normalizeScores)),
                new Heuristic(dsName, "test:freqDomnBalSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDomainSum, normalizeScores)),
                new Heuristic(dsName, "test:freqDomnBalMin", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDomainBalanceMin, normalizeScores)),
                new Heuristic(dsName, "test:freqDomnBalMax", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDomainBalanceMax, normalizeScores)),
                new Heuristic(dsName, "test:freqDomnProdDoc", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDocDomainProd, normalizeScores)),
                new Heuristic(dsName, "test:freqDomnProdRelDoc", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrStat_termDocDomainProdRel, normalizeScores)),
            });

            // The TF-IDF heuristics use the same multiplier and shift, so the penalty applies to
            // them in the same way.
            h.AddRange(new Heuristic[] {
                new Heuristic(dsName, "hvr:tfidfSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrTfIdfSum, normalizeScores)),
                new Heuristic(dsName, "hvr:tfidfAvg", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrTfIdfAvg, normalizeScores)),
                new Heuristic(dsName, "hvr:tfidfDomnProd", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrTfIdfDomainCentrProd, normalizeScores)),
                new Heuristic(dsName, "hvr:tfidfDomnSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrTfIdfDomainCentrSum, normalizeScores)),
                new Heuristic(dsName, "sum:tfidfSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrTfIdfVecSum, normalizeScores)),
                new Heuristic(dsName, "test:tfidfDomnMax", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrTfIdfDomainCentrMax, normalizeScores)),
                new Heuristic(dsName, "test:tfidfDomnMin", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrTfIdfDomainCentrMin, normalizeScores)),
            });

            h.AddRange(new Heuristic[] {
                new Heuristic(dsName, "hvr:simAvgTerm", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrSimAvgTerm, normalizeScores)),
                new Heuristic(dsName, "hvr:simDomnProd", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrSimDomainProd, normalizeScores)),
                new Heuristic(dsName, "hvr:simDomnRatioMin", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrSimDomainRatioMin, normalizeScores)),
                new Heuristic(dsName, "sum:simSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrSimSum, normalizeScores)),
            });


            // Names are the prefix plus the outlier key, so a caller key "X" gives hvr:outFreqX
            // and hvr:outFreqRelX, and the computed set gives hvr:outFreqCS.
            for (int i = 0; i < extOutlierSets.Count; i++)
            {
                h.AddRange(new Heuristic[] {
                    new Heuristic(dsName, "hvr:outFreq" + extOutlierSets.Keys.ElementAt(i), allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrOutThermst[i], normalizeScores)),
                    new Heuristic(dsName, "hvr:outFreqRel" + extOutlierSets.Keys.ElementAt(i), allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrOutTerms_Rel[i], normalizeScores))
                });
            }
            // These four combine all outlier sets, so there is one of each regardless of how many
            // sets exist.
            h.AddRange(new Heuristic[] {
                    new Heuristic(dsName, "hvr:outFreqSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrOutFreqSum, normalizeScores)),
                    new Heuristic(dsName, "hvr:outFreqRelSum", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrOutFreqRel_Sum, normalizeScores)),
                    new Heuristic(dsName, "test:outFreqAll", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrOutFreqAll, normalizeScores)),
                    new Heuristic(dsName, "test:outFreqRelAll", allTerms, bTermsUnderscore, ShiftAndMult(freq, penalize, hvrOutFreqRel_All, normalizeScores))
            });
            // Heuristics are keyed by attribute name. Two outlier sets whose keys produce the same
            // generated name would throw here.
            return h.ToDictionary(hvr => hvr.attrName);
        }



        /// <summary>
        /// Computes three fixed heuristics, Domain0DocCount, Domain1DocCount and OccursInBoth. It
        /// also fills the requested names bisocPotential, tpfIdpfFact, bisFact and percInOutlyer
        /// when present, and a document-share score for each requested name that is also an
        /// outlier-set key. Only domains 0 and 1 are read. Per-term vectors from KindOfBowSpace are
        /// indexed by word position and use document positions as their indices.
        /// </summary>
        private static Dictionary<string, Heuristic> ConstructAll_PostHevristicSimplification(ProcessingObject procs, HashSet<string> hevrNames,
                                                                   List<DomainBow> preparedBows, BowSpace bow_space, ArrayList<SparseVector<double>> bowVectors, string[] domains,
                                                                   Dictionary<string, Dictionary<int, double>> extOutlierSets, bool apperMin1EveryDomain, HashSet<string> BTermsUnderscore)
        {
            HashSet<string> userHevrNames = new HashSet<string>();
            HashSet<string> extOutMethNames = new HashSet<string>();
            // A requested name that is an outlier-set key goes to extOutMethNames and is scored by
            // document share. Any other name goes to userHevrNames.
            foreach (string hevrName in hevrNames)
            {
                if (extOutlierSets.ContainsKey(hevrName)) extOutMethNames.Add(hevrName); else userHevrNames.Add(hevrName);
            }
            
            Dictionary<string, Heuristic> heuristics = new Dictionary<string, Heuristic>();
            // Term names come from bow_space.Words, so scores below are indexed by word position
            // in bow_space, not by ids from GetBowSpaceAndFillTermIds.
            string[] terms = bow_space.Words.Select(wrd => wrd.MostFrequentForm).ToArray();
            string[] StaticHeuristics = new string[] { "Domain0DocCount", "Domain1DocCount", "OccursInBoth" };
            // Union drops a requested name that repeats a fixed one, so heuristics.Add never meets
            // a duplicate key. A requested name that no branch below fills keeps the scores the
            // Heuristic constructor gives it.
            foreach (string heuristicName in StaticHeuristics.Union(hevrNames))
            {
                Heuristic h = new Heuristic("TheDS_Desc", heuristicName, terms, BTermsUnderscore);
                heuristics.Add(h.attrName, h);
            }

            int noDomains = preparedBows.Max(bow => bow.domain) + 1;
            ArrayList<SparseVector<double>> bowSpaceOrig = new ArrayList<SparseVector<double>>(bowVectors);
            // stepsCount only sets the denominator of the progress messages. The calls below
            // increment step before each message.
            var stepsCount = 34;
            var step = 0;

            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            ArrayList<SparseVector<double>> bowSpaceCo = new ArrayList<SparseVector<double>>(bowVectors);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            ArrayList<SparseVector<double>> bowSpaceBi = new ArrayList<SparseVector<double>>(bowVectors);

            ArrayList<SparseVector<double>> boweSpaceTfIdf_TFDatasetCount; 
            ArrayList<SparseVector<double>> boweSpaceBinary_DFDatasetCount;
            ArrayList<SparseVector<double>> bowvecCetroidsTfIdf;
            ArrayList<SparseVector<double>> bowvecCetroidsBin;
            ArrayList<SparseVector<double>> boweSpaceTfIdfCetroids; 
            ArrayList<SparseVector<double>> boweSpaceTfIdfCetroidsSum;
            ArrayList<SparseVector<double>> boweSpaceSumBinaryCetroids; 
            // zaenkrat bo boewSpacecoTfIdf kar browvectors
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(bowSpaceCo, KindOfBowSpace.WordWeighting.TFIDF);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(bowSpaceBi, KindOfBowSpace.WordWeighting.Binary);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            // Both KindOfBowSpace objects receive the documents' string ids and the term names.
            // The first is built over bowSpaceOrig; the second over bowSpaceCo after its
            // RecalcWeight call, with bowSpaceOrig as the last argument.
            KindOfBowSpace kbsCoTP = new KindOfBowSpace(bowSpaceOrig, preparedBows.Select(bow => bow.stringId).ToArray(), terms, null);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace kbsBITP = new KindOfBowSpace(bowSpaceCo, preparedBows.Select(bow => bow.stringId).ToArray(), terms, bowSpaceOrig);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            // This is the list kbsCoTP exposes, not a clone, unlike the three lists that follow.
            boweSpaceTfIdf_TFDatasetCount = kbsCoTP.BowVectors;
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            // These clones are taken before the RecalcWeight and Normalize calls further down, and
            // the order of the two blocks decides which weights each list starts with.
            boweSpaceBinary_DFDatasetCount = kbsCoTP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            bowvecCetroidsTfIdf = kbsCoTP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            bowvecCetroidsBin = kbsCoTP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            // As above, this list is the one kbsBITP exposes, while the two lists after it are
            // clones.
            boweSpaceTfIdfCetroids = kbsBITP.BowVectors;
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            boweSpaceTfIdfCetroidsSum = kbsBITP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            boweSpaceSumBinaryCetroids = kbsBITP.BowVectors.DeepClone();

            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            // Each reweighting or normalizing call is given one of the lists prepared above.
            // boweSpaceSumBinaryCetroids and boweSpaceTfIdfCetroidsSum are taken from the same
            // source and then treated differently.
            KindOfBowSpace.RecalcWeight(bowvecCetroidsTfIdf, KindOfBowSpace.WordWeighting.TFIDF);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(boweSpaceSumBinaryCetroids, KindOfBowSpace.WordWeighting.TFIDF);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(boweSpaceTfIdf_TFDatasetCount, KindOfBowSpace.WordWeighting.Binary);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.Normalize(bowvecCetroidsTfIdf);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.Normalize(boweSpaceSumBinaryCetroids);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.Normalize(boweSpaceTfIdfCetroidsSum);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);


            // Finds the first bag-of-words word matching each domain name, ignoring case. -1 means
            // not found.
            int didxA = -1, didxB = -1;
            int wordIdx = 0;
            foreach (string wordStrFrom in bow_space.Words.Select(wrd => wrd.MostFrequentForm))
            {
                if (wordStrFrom.Equals(domains[0], StringComparison.InvariantCultureIgnoreCase) && didxA==-1) didxA = wordIdx; 
                if (wordStrFrom.Equals(domains[1], StringComparison.InvariantCultureIgnoreCase) && didxB==-1) didxB = wordIdx;
                wordIdx++;
            }

            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);

            // Passes the domain-0 vectors of bowSpaceCo to ComputeCentroid with
            // CentroidType.NrmL2; the domain-1 centroid follows. Position idx in bowSpaceCo must
            // match preparedBows[idx].
            var vecCtTIDF = ModelUtils.ComputeCentroid(bowSpaceCo.Where((vec, idx) => preparedBows[idx].domain == 0), CentroidType.NrmL2);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecCtTIDF2 = ModelUtils.ComputeCentroid(bowSpaceCo.Where((vec, idx) => preparedBows[idx].domain == 1), CentroidType.NrmL2);
            // vecProd_TFIDF is read below at each word position, and a missing index is treated as
            // 0.
            var vecProd_TFIDF = LatinoExtensions.GetProdVec(vecCtTIDF, vecCtTIDF2);

            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var cosSimilarity = new CosineSimilarity();
            var dpVec = new DotProductSimilarity();
            var outlierSim = new BisociationIndex();
            var outliersBin = new SparseVector<double>();
            var outliersAll = new SparseVector<double>();
            // Sorts every document into outliersBin or outliersAll. outliersBin then serves as a
            // 0/1 indicator over document positions in the dot product below.
            for (int docId = 0; docId < bowSpaceCo.Count; docId++)
            {
                var vec = bowSpaceCo[docId];
                var len0 = cosSimilarity.GetSimilarity(vec, vecCtTIDF);
                var len1 = cosSimilarity.GetSimilarity(vec, vecCtTIDF2);

                // An equal similarity to both centroids counts as an outlier, as does being closer
                // to the other domain's centroid.
                if (len0 == len1 ||
                    (len0 > len1 && preparedBows[docId].domain == 1) || 
                    (len0 < len1 && preparedBows[docId].domain == 0))
                {
                    outliersBin[docId] = 1d;
                }
                else
                {
                    outliersAll[docId] = 1d;
                }
            }
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);


            DateTime startTime = DateTime.Now;
            int wordCounter = 0;

            // wordCounter runs over bow_space.Words, and every per-term list indexed with it must
            // have one entry per word, in the same order.
            for (; wordCounter < bow_space.Words.Count; wordCounter++)
            {
                var word = bow_space.Words[wordCounter];

                SparseVector<double> nDoc0_children = boweSpaceTfIdfCetroidsSum[wordCounter];
                SparseVector<double> nDoc1_children = boweSpaceSumBinaryCetroids[wordCounter];

                SparseVector<double> nDoc0bi = boweSpaceTfIdf_TFDatasetCount[wordCounter];
                SparseVector<double> nDoc1bi = boweSpaceBinary_DFDatasetCount[wordCounter];

                // These two names refer to the same vectors as nDoc0bi and nDoc1bi.
                SparseVector<double> nDoc0_children_bin = boweSpaceTfIdf_TFDatasetCount[wordCounter];
                SparseVector<double> nDoc1_children_bin = boweSpaceBinary_DFDatasetCount[wordCounter];

                SparseVector<double> nDoc0 = bowvecCetroidsTfIdf[wordCounter];
                SparseVector<double> nDoc1 = bowvecCetroidsBin[wordCounter];

                double nDoc0_and_Doc1_TfIdf = vecProd_TFIDF.InnerIdx.Contains(wordCounter) ? vecProd_TFIDF[wordCounter] : 0d;
                double wordFreq = bow_space.Words[wordCounter].Freq;

                // Each side pairs the term's per-document vectors with a domain centroid. Log10 of
                // the document count over the sum of the GetProdVec result acts as an
                // inverse-frequency factor. Example: 100 documents and a sum of 4 give log10(25) =
                // 1.398, multiplied by the largest GetMinCompVec value.
                var w0_acc = LatinoExtensions.GetProdVec(nDoc0_children_bin, vecCtTIDF).InnerDat;
                var w1_acc = LatinoExtensions.GetMinCompVec(nDoc1_children_bin, vecCtTIDF).InnerDat;
                // 0.001 stands in for an empty product so Log10 has a finite argument.
                var tfidf_measure_num0 = (w1_acc.Count > 0 ? w1_acc.Max() : 0d) * Math.Log10(bowVectors.Count / (w0_acc.Count() > 0 ? w0_acc.Sum() : 0.001));
                var w0_acc2 = LatinoExtensions.GetProdVec(nDoc0_children_bin, vecCtTIDF2).InnerDat;
                var w1_acc2 = LatinoExtensions.GetMinCompVec(nDoc1_children_bin, vecCtTIDF2).InnerDat;
                var tfidf_measure_num1 = (w1_acc2.Count > 0 ? w1_acc2.Max() : 0d) * Math.Log10(bowVectors.Count / (w0_acc2.Count() > 0 ? w0_acc2.Sum() : 0.001));

                // BISOCIATION POTENTIAL
                var num_DataSetCount_bisoc = outlierSim.GetSimilarity(nDoc0_children, vecCtTIDF);
                var num_DataSetCount2_bisoc = outlierSim.GetSimilarity(nDoc0_children, vecCtTIDF2);

                // Against the 0/1 outlier indicator, the dot product gathers the term's weights
                // over outlier documents only. Dividing by wordFreq below turns this into a share
                // of the word's frequency.
                var outliers_cos_twoSided = dpVec.GetSimilarity(nDoc1_children_bin, outliersBin);

                // Counts, from the term's document indices, how many documents of domain 0 and of
                // domain 1 contain it. Documents of other domains are in neither count.
                var appearsInoutlier = nDoc0.InnerIdx.Where(idx => preparedBows[idx].domain==0).Count();
                var appearsInFirst = nDoc0.InnerIdx.Where(idx => preparedBows[idx].domain==1).Count();
                double appearsInTotal = appearsInoutlier + appearsInFirst;
                // Maps each document position to its preparedBows id, which the outlier-set lookup
                // below tests.
                var appearsIn = nDoc0.InnerIdx.Select(idx => preparedBows[idx].id).ToArray();

                // Multiplying by one million only rescales the value, so the order of terms does
                // not change.
                var tfidf_measure_inv = nDoc0_and_Doc1_TfIdf * Math.Pow(10, 6);
                // The two one-sided measures are multiplied in place, so tpfIdpfFact is their
                // product.
                tfidf_measure_num0 *= tfidf_measure_num1;
                var bisoc_measure = num_DataSetCount_bisoc * num_DataSetCount2_bisoc;
                outliers_cos_twoSided /= wordFreq;

                // This is 1 only for terms found in documents of both domain 0 and domain 1.
                int occursInBothNum = appearsInoutlier > 0 && appearsInFirst > 0 ? 1 : 0;

                heuristics["Domain0DocCount"].scores[wordCounter].value = appearsInoutlier;
                heuristics["Domain1DocCount"].scores[wordCounter].value = appearsInFirst;
                heuristics["OccursInBoth"].scores[wordCounter].value = occursInBothNum;
                if (heuristics.ContainsKey("bisocPotential")) heuristics["bisocPotential"].scores[wordCounter].value = tfidf_measure_inv;
                if (heuristics.ContainsKey("tpfIdpfFact")) heuristics["tpfIdpfFact"].scores[wordCounter].value = tfidf_measure_num0;
                // The bisociation product is stored negated, so any descending ranking puts a
                // lower product first.
                if (heuristics.ContainsKey("bisFact")) heuristics["bisFact"].scores[wordCounter].value = -bisoc_measure;
                if (heuristics.ContainsKey("percInOutlyer")) heuristics["percInOutlyer"].scores[wordCounter].value = outliers_cos_twoSided;

                foreach (string outHvrName in extOutMethNames)
                {
                    // Outlier-set keys are offset by one from document ids here, unlike the
                    // pre-simplification variant. A term in no document gives 0/0.
                    heuristics[outHvrName].scores[wordCounter].value = appearsIn.Count(id => extOutlierSets[outHvrName].ContainsKey(id + 1)) / appearsInTotal;
                }
            }

            if (apperMin1EveryDomain)
            {
                // From here on, only terms found in both domain 0 and domain 1 remain.
                var occursInBoth = heuristics["OccursInBoth"];


                // Scores are filtered against the original positions of OccursInBoth. It is
                // processed last, so its scores are still unfiltered while the other heuristics
                // use them.
                var terms_ = occursInBoth.terms.Where((term, termId) => occursInBoth.scores[termId].value == 1).ToArray();

                // Every other heuristic is filtered before OccursInBoth, because the Union below
                // appends its name last.
                IEnumerable<string> otherHevristics = heuristics.Keys.Where(n => n != occursInBoth.attrName);

                foreach (var heuristicName in otherHevristics.Union(new string[] { occursInBoth.attrName }))
                {
                    Heuristic h = heuristics[heuristicName];
                    h.terms = terms_;
                    h.scores = h.scores.Where((score, termId) => occursInBoth.scores[termId].value == 1).ToArray();
                    // orgPos is renumbered to the new positions, so code that indexes terms by
                    // orgPos sees the filtered array.
                    for (int i = 0; i < h.scores.Length; i++) h.scores[i].orgPos = i;
                }
            }
            return heuristics;
        }

        /// <summary>
        /// Follows the same pipeline as ConstructAll_PostHevristicSimplification with two
        /// differences. The tpfIdpfFact and bisFact measures use the per-term vectors of the words
        /// that match the two domain names. Outlier-set keys are compared with preparedBows ids as
        /// they are.
        /// </summary>
        private static Dictionary<string, Heuristic> ConstructAlls_PreHevristicSimplification(ProcessingObject procs, HashSet<string> hevrNames, 
                                                                   List<DomainBow> preparedBows, BowSpace bow_space, ArrayList<SparseVector<double>> bowVectors, string[] domains, 
                                                                   Dictionary<string, Dictionary<int, double>> extOutlierSets, bool apperMin1EveryDomain, HashSet<string> BTermsUnderscore)
        { 
            HashSet<string> userHevrNames = new HashSet<string>();
            HashSet<string> extOutMethNames = new HashSet<string>();
            foreach(string hevrName in hevrNames)
            {
                if (extOutlierSets.ContainsKey(hevrName)) extOutMethNames.Add(hevrName); else userHevrNames.Add(hevrName);
            }
            
            Dictionary<string, Heuristic> heuristics = new Dictionary<string, Heuristic>();
            string[] terms = bow_space.Words.Select(wrd => wrd.MostFrequentForm).ToArray();
            string[] StaticHeuristics = new string[] { "Domain0DocCount", "Domain1DocCount", "OccursInBoth" };
            foreach (string heuristicName in StaticHeuristics.Union(hevrNames))
            {
                Heuristic h = new Heuristic("TheDS_Desc", heuristicName, terms, BTermsUnderscore);
                heuristics.Add(h.attrName, h);
            }

            int noDomains = preparedBows.Max(bow => bow.domain) + 1;
            ArrayList<SparseVector<double>> bowSpaceOrig = new ArrayList<SparseVector<double>>(bowVectors);
            var stepsCount = 34;
            var step = 0;

            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            ArrayList<SparseVector<double>> bowSpaceCo = new ArrayList<SparseVector<double>>(bowVectors);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            ArrayList<SparseVector<double>> bowSpaceBi = new ArrayList<SparseVector<double>>(bowVectors);

            ArrayList<SparseVector<double>> boweSpaceTfIdf_TFDatasetCount; 
            ArrayList<SparseVector<double>> boweSpaceBinary_DFDatasetCount;
            ArrayList<SparseVector<double>> bowvecCetroidsTfIdf;
            ArrayList<SparseVector<double>> bowvecCetroidsBin;
            ArrayList<SparseVector<double>> boweSpaceTfIdfCetroids; 
            ArrayList<SparseVector<double>> boweSpaceTfIdfCetroidsSum;
            ArrayList<SparseVector<double>> boweSpaceSumBinaryCetroids; 
            // zaenkrat bo boewSpacecoTfIdf kar browvectors
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(bowSpaceCo, KindOfBowSpace.WordWeighting.TFIDF);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(bowSpaceBi, KindOfBowSpace.WordWeighting.Binary);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace kbsCoTP = new KindOfBowSpace(bowSpaceOrig, preparedBows.Select(bow => bow.stringId).ToArray(), terms, null);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace kbsBITP = new KindOfBowSpace(bowSpaceCo, preparedBows.Select(bow => bow.stringId).ToArray(), terms, bowSpaceOrig);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            boweSpaceTfIdf_TFDatasetCount = kbsCoTP.BowVectors;
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            boweSpaceBinary_DFDatasetCount = kbsCoTP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            bowvecCetroidsTfIdf = kbsCoTP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            bowvecCetroidsBin = kbsCoTP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            boweSpaceTfIdfCetroids = kbsBITP.BowVectors;
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            boweSpaceTfIdfCetroidsSum = kbsBITP.BowVectors.DeepClone();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            boweSpaceSumBinaryCetroids = kbsBITP.BowVectors.DeepClone();

            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(bowvecCetroidsTfIdf, KindOfBowSpace.WordWeighting.TFIDF);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(boweSpaceSumBinaryCetroids, KindOfBowSpace.WordWeighting.TFIDF);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.RecalcWeight(boweSpaceTfIdf_TFDatasetCount, KindOfBowSpace.WordWeighting.Binary);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.Normalize(bowvecCetroidsTfIdf);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.Normalize(boweSpaceSumBinaryCetroids);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            KindOfBowSpace.Normalize(boweSpaceTfIdfCetroidsSum);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);


            // -1 means no word equals that domain name, ignoring case. Each -1 then selects an
            // empty sparse vector below.
            int didxA = -1, didxB = -1;
            int wordIdx = 0;
            foreach (string wordStrFrom in bow_space.Words.Select(wrd => wrd.MostFrequentForm))
            {
                if (wordStrFrom.Equals(domains[0], StringComparison.InvariantCultureIgnoreCase) && didxA==-1) didxA = wordIdx; 
                if (wordStrFrom.Equals(domains[1], StringComparison.InvariantCultureIgnoreCase) && didxB==-1) didxB = wordIdx;
                wordIdx++;
            }
            // Each of these picks the per-term vector of the domain-name word from one of the
            // prepared lists, so a domain is represented by the documents where its name occurs
            // rather than by a document centroid.
            var vecCtTIDF = didxA >= 0 ? boweSpaceSumBinaryCetroids[didxA] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecCtTIDF2 = didxB >= 0 ? boweSpaceSumBinaryCetroids[didxB] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecCtBin = didxA >= 0 ? boweSpaceTfIdfCetroidsSum[didxA] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecCtBin2 = didxB >= 0 ? boweSpaceTfIdfCetroidsSum[didxB] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            // Only these two are document centroids. They drive the outlier split and
            // vecnDoc0_x_Doc1_TfIdf.
            var vecTfIdf_CountDocsOfTermWhereInDomain = ModelUtils.ComputeCentroid(bowSpaceCo.Where((vec, idx) => preparedBows[idx].domain == 0), CentroidType.NrmL2);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecTfIdf_CountDocsOfTermWhereInDomain2 = ModelUtils.ComputeCentroid(bowSpaceCo.Where((vec, idx) => preparedBows[idx].domain == 1), CentroidType.NrmL2);
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecBin_CountDocsOfTermWhereInDomain = didxA >= 0 ? bowvecCetroidsTfIdf[didxA] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecBin_CountDocsOfTermWhereInDomain2 = didxB >= 0 ? bowvecCetroidsTfIdf[didxB] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecSum_TfIdf_CtyOfDocHavingTerm = didxA >= 0 ? boweSpaceBinary_DFDatasetCount[didxA] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecSum_TfIdf_CtyOfDocHavingTerm2 = didxB >= 0 ? boweSpaceBinary_DFDatasetCount[didxB] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecSum_Bin_CtyOfDocHavingTerm = didxA >= 0 ? boweSpaceTfIdf_TFDatasetCount[didxA] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecSum_Bin_CtyOfDocHavingTerm2 = didxB >= 0 ? boweSpaceTfIdf_TFDatasetCount[didxB] : new SparseVector<double>();
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var vecnDoc0_x_Doc1_TfIdf = LatinoExtensions.GetProdVec(vecTfIdf_CountDocsOfTermWhereInDomain, vecTfIdf_CountDocsOfTermWhereInDomain2);

            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);
            var cosSimilarity = new CosineSimilarity();
            var dpVec = new DotProductSimilarity();
            var outlierSim = new BisociationIndex();
            var outliersBin = new SparseVector<double>();
            var outliersAll = new SparseVector<double>();
            // Uses the same outlier split as the other variant: ties and documents closer to the
            // other domain's centroid go to outliersBin.
            for (int docId = 0; docId < bowSpaceCo.Count; docId++)
            {
                var vec = bowSpaceCo[docId];
                var len0 = cosSimilarity.GetSimilarity(vec, vecTfIdf_CountDocsOfTermWhereInDomain);
                var len1 = cosSimilarity.GetSimilarity(vec, vecTfIdf_CountDocsOfTermWhereInDomain2);

                if (len0 == len1 ||
                    (len0 > len1 && preparedBows[docId].domain == 1) || 
                    (len0 < len1 && preparedBows[docId].domain == 0))
                {
                    outliersBin[docId] = 1d;
                }
                else
                {
                    outliersAll[docId] = 1d;
                }
            }
            Program.ConsoleWriteLine(procs, "Calcualting heuristics, preparing data: step {0}/{1}", ++step, stepsCount);


            DateTime startTime = DateTime.Now;

            for (int wordCounter = 0; wordCounter < bow_space.Words.Count; wordCounter++)
            {
                var word = bow_space.Words[wordCounter];

                SparseVector<double> nDoc0_children = boweSpaceTfIdfCetroidsSum[wordCounter];
                SparseVector<double> nDoc1_children = boweSpaceSumBinaryCetroids[wordCounter];

                SparseVector<double> nDoc0bi = boweSpaceTfIdf_TFDatasetCount[wordCounter];
                SparseVector<double> nDoc1bi = boweSpaceBinary_DFDatasetCount[wordCounter];

                SparseVector<double> nDoc0_children_bin = boweSpaceTfIdf_TFDatasetCount[wordCounter];
                SparseVector<double> nDoc1_children_bin = boweSpaceBinary_DFDatasetCount[wordCounter];

                SparseVector<double> nDoc0 = bowvecCetroidsTfIdf[wordCounter];
                SparseVector<double> nDoc1 = bowvecCetroidsBin[wordCounter];

                double nDoc0_and_Doc1_TfIdf = vecnDoc0_x_Doc1_TfIdf.InnerIdx.Contains(wordCounter) ? vecnDoc0_x_Doc1_TfIdf[wordCounter] : 0d;
                double wordFreq = bow_space.Words[wordCounter].Freq;

                // Unlike the other variant, each side pairs the term's vectors with the
                // domain-name vectors chosen above instead of the document centroids.
                var w0_acc = LatinoExtensions.GetProdVec(nDoc0_children_bin, vecSum_TfIdf_CtyOfDocHavingTerm).InnerDat;
                var w1_acc = LatinoExtensions.GetMinCompVec(nDoc1_children_bin, vecSum_Bin_CtyOfDocHavingTerm).InnerDat;
                var tfidf_measure_num0 = (w1_acc.Count > 0 ? w1_acc.Max() : 0d) * Math.Log10(bowVectors.Count / (w0_acc.Count() > 0 ? w0_acc.Sum() : 0.001));
                var w0_acc2 = LatinoExtensions.GetProdVec(nDoc0_children_bin, vecSum_Bin_CtyOfDocHavingTerm2).InnerDat;
                var w1_acc2 = LatinoExtensions.GetMinCompVec(nDoc1_children_bin, vecSum_TfIdf_CtyOfDocHavingTerm2).InnerDat;
                var tfidf_measure_num1 = (w1_acc2.Count > 0 ? w1_acc2.Max() : 0d) * Math.Log10(bowVectors.Count / (w0_acc2.Count() > 0 ? w0_acc2.Sum() : 0.001));

                // BISOCIATION POTENTIAL
                var num_DataSetCount_bisoc = outlierSim.GetSimilarity(nDoc0_children, vecCtBin);
                var num_DataSetCount2_bisoc = outlierSim.GetSimilarity(nDoc0_children, vecCtBin2);

                var outliers_cos_twoSided = dpVec.GetSimilarity(nDoc1_children_bin, outliersBin);

                var appearsInoutlier = nDoc0.InnerIdx.Where(idx => preparedBows[idx].domain==0).Count();
                var appearsInFirst = nDoc0.InnerIdx.Where(idx => preparedBows[idx].domain==1).Count();
                double appearsInTotal = appearsInoutlier + appearsInFirst;
                var appearsIn = nDoc0.InnerIdx.Select(idx => preparedBows[idx].id).ToArray();

                var tfidf_measure_inv = nDoc0_and_Doc1_TfIdf * Math.Pow(10, 6);
                tfidf_measure_num0 *= tfidf_measure_num1;
                var bisoc_measure = num_DataSetCount_bisoc * num_DataSetCount2_bisoc;
                outliers_cos_twoSided /= wordFreq;

                // 1 only when both document counts are positive.
                int occursInBothNum = appearsInoutlier > 0 && appearsInFirst > 0 ? 1 : 0;

                heuristics["Domain0DocCount"].scores[wordCounter].value = appearsInoutlier;
                heuristics["Domain1DocCount"].scores[wordCounter].value = appearsInFirst;
                heuristics["OccursInBoth"].scores[wordCounter].value = occursInBothNum;
                if (heuristics.ContainsKey("bisocPotential")) heuristics["bisocPotential"].scores[wordCounter].value = tfidf_measure_inv;
                if (heuristics.ContainsKey("tpfIdpfFact")) heuristics["tpfIdpfFact"].scores[wordCounter].value = tfidf_measure_num0;
                if (heuristics.ContainsKey("bisFact")) heuristics["bisFact"].scores[wordCounter].value = -bisoc_measure;
                if (heuristics.ContainsKey("percInOutlyer")) heuristics["percInOutlyer"].scores[wordCounter].value = outliers_cos_twoSided;

                foreach (string outHvrName in extOutMethNames)
                {
                    // appearsInTotal is a double, so the share of documents found in the outlier
                    // set is fractional.
                    heuristics[outHvrName].scores[wordCounter].value = appearsIn.Count(id => extOutlierSets[outHvrName].ContainsKey(id)) / appearsInTotal;
                }
            }

            // Applies the same both-domains filter as the other variant.
            if (apperMin1EveryDomain)
            {
                var occursInBoth = heuristics["OccursInBoth"];


                var terms_ = occursInBoth.terms.Where((term, termId) => occursInBoth.scores[termId].value == 1).ToArray();

                IEnumerable<string> otherHevristics = heuristics.Keys.Where(n => n != occursInBoth.attrName);

                foreach (var heuristicName in otherHevristics.Union(new string[] { occursInBoth.attrName }))
                {
                    Heuristic h = heuristics[heuristicName];
                    h.terms = terms_;
                    h.scores = h.scores.Where((score, termId) => occursInBoth.scores[termId].value == 1).ToArray();
                    for (int i = 0; i < h.scores.Length; i++) h.scores[i].orgPos = i;
                }
            }
            return heuristics;
        }

        /// <summary>
        /// Prints the top-scoring terms and an edge list of weighted co-occurrences among them. It
        /// uses the count space bowSpTO and a score array aligned with terms.
        /// </summary>
        private static void OutputNetwork(ProcessingObject procs, int docCount, string[] terms, List<Tuple<List<Tuple<int, double>>, double>> bowSpTO, double[] hvr)
        {
            Program.ConsoleWriteLine(procs, new string('-', 50));
            // The top 50 terms by score, with ties ordered by LINQ's stable sort. Two fixed terms
            // are appended unless they are among the top 50 already.
            var terms_ = terms.Select((term, index) => new Tuple<double, string, int>(hvr[index], term, index)).OrderByDescending(t => t.Item1).ToList();
            // Take(50) keeps fewer when there are fewer terms.
            var best = terms_.Take(50).ToList();

            for (int idx = 0 ; idx < terms.Length; idx++)
                if ((terms[idx] == "migraine" || terms[idx] == "magnesium") && !best.Any(b => b.Item3 == idx))
                    best.Add(new Tuple<double, string, int>(hvr[idx], terms[idx], idx));

            // Each row prints the list position, term id, score and term.
            for (int idx = 0 ; idx < best.Count; idx++)
                Program.ConsoleWriteLine(procs, "{0} {1} {2} {3}", idx, best[idx].Item3, best[idx].Item1, best[idx].Item2);

            int noBest = best.Count;
            
            // A square matrix over positions in best, not over term ids.
            double[,] strh_cooccured_with = new double[noBest, noBest];
            
            // Term ids in best are distinct, so Add never meets a duplicate key.
            Dictionary<int, int> invTerms = new Dictionary<int, int>();

            for (int idx = 0 ; idx < best.Count; idx++)
                invTerms.Add(best[idx].Item3, idx);

            for (int docId = 0; docId < docCount; docId++)
            {
                List<Tuple<int, double>> belongingTerms = new List<Tuple<int, double>>();
                List<Tuple<int, double>> d = bowSpTO[docId].Item1;
                // This is the stored document length. With the lengths built in this class,
                // tup.Item2 / len is the term's relative frequency in the document.
                double len = bowSpTO[docId].Item2;
                foreach (Tuple<int, double> tup in d)
                {
                    int termInBest = tup.Item1;
                    if (invTerms.ContainsKey(termInBest))
                        belongingTerms.Add(new Tuple<int, double>(invTerms[termInBest], tup.Item2 / len));
                }
                int bTermsCount = belongingTerms.Count();
                // A pair needs at least two top terms in the same document.
                if (bTermsCount > 1)
                {
                    for (int idx1 = 0; idx1 < bTermsCount; idx1++)
                    {
                        var b1 = belongingTerms[idx1];
                        var t1 = best[b1.Item1];
                        for (int idx2 = idx1 + 1; idx2 < bTermsCount; idx2++)
                        {

                            // Example: relative weights 0.4 and 0.1 give sqrt(0.04) = 0.2, times 1
                            // - (0.3805 - 0.0997) / 0.7854 = 0.642, about 0.128. This amount is
                            // added for each document containing both terms.
                            var b2 = belongingTerms[idx2];
                            var t2 = best[b2.Item1];

                            // The geometric mean of the two relative weights, damped by how far
                            // apart their arctangents are. Equal weights keep full strength.
                            // Dividing by atan(1) = π/4 scales the gap.
                            double val = Math.Sqrt(b1.Item2 * b2.Item2) * (1-(Math.Abs(Math.Atan(b1.Item2) - Math.Atan(b2.Item2)) / (Math.Atan(1))));
                            
                            // Only cells with the first term's list index lower than the second's
                            // are filled, because idx2 starts after idx1.
                            strh_cooccured_with[b1.Item1, b2.Item1] += val;
                        }
                    }

                }
            }

            Program.ConsoleWriteLine(procs, new string('#', 50));
            Program.ConsoleWriteLine(procs, "");
            Program.ConsoleWriteLine(procs, "# _symmetric cooccures_with");
            Program.ConsoleWriteLine(procs, "");
            // Every cell is visited and only nonzero ones are printed, in row-major order. The
            // invariant number format keeps a period as the decimal separator.
            for (int term1 = 0; term1 < noBest; term1++)
            {
                var t1 = best[term1];
                for (int term2 = 0; term2 < noBest; term2++)
                {
                    var t2 = best[term2];
                    if (strh_cooccured_with[term1, term2] != 0)
                        Program.ConsoleWriteLine(procs, "node_{0} node_{1} cooccures_with goodness={2}", t1.Item2, t2.Item2, strh_cooccured_with[term1, term2].ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                }
            }
            Program.ConsoleWriteLine(procs, "");
            Program.ConsoleWriteLine(procs, new string('#', 50));
        }

        /// <summary>
        /// Returns multArray[i] * (normalized[i] + shift) over the shorter length. When
        /// normalizeScores is set, the result is min-max scaled to [0,1]. If every value is equal,
        /// diff is 0 and every result is NaN.
        /// </summary>
        private static double[] ShiftAndMult(double[] multArray, double shift, double[] normalized, bool normalizeScores)
        {
            // Either argument being null returns the other array itself, not a copy, and it is
            // never normalized.
            if (multArray == null) return normalized;
            if (normalized == null) return multArray;
            // The shorter length wins, so a multiplier shorter than the scores truncates the
            // result.
            int len = Math.Min(multArray.Length, normalized.Length);
            double[] ret = new double[len];
            for (int i = 0; i < len; i++)
                ret[i] = multArray[i] * (normalized[i] + shift);
            if (normalizeScores)
            {
                // Example: products [2, 4, 6] give min 2, max 6 and diff 4, so the results are [0,
                // 0.5, 1].
                var max = ret.Max();
                var min = ret.Min();
                var diff = max - min;
                // start and end fix the target range to [0, 1].
                var start = 0;
                var end = 1;
                for (int i = 0; i < len; i++)
                    ret[i] = ((ret[i] - min) / diff) * (end - start) + start;

            }

            return ret;
        }

        /// <summary>
        /// Each domain centroid is term frequency in the domain (relative to the domain's total
        /// occurrences) times log(docs / docs containing term). Item2 is the L2 norm.
        /// </summary>
        private static List<Tuple<double[], double>> GetDomainCentroids(TermFrequencies freq)
        {
            // docCount is the length of freq.docDomain, so freq must come from the same document
            // set as the space the centroids are compared with.
            int docCount = freq.docDomain.Length;
            int domCount = freq.domainCount;
            int termCount = freq.docAll.Length;

            List<Tuple<double[], double>> bowSpTIDomainCentroid = new List<Tuple<double[], double>>();

            for (int domainId = 0; domainId < domCount; domainId++)
            {
                double[] centroid = new double[termCount];
                double vecLen = 0d;
                double totalFreq = 0d;
                // totalFreq is the domain's total occurrences. An empty domain makes it 0 and
                // every weight NaN.
                for (int i = 0; i < termCount; i++) totalFreq += freq.termDomains[domainId, i];
                for (int termId = 0; termId < termCount; termId++)
                {
                    double occuress = freq.termDomains[domainId, termId];
                    double freqPart = occuress / totalFreq;
                    // The division is floating point because docAll is double. A term in no
                    // document gives log(inf), and a term in every document gives log(1) = 0.
                    double IDFPart = Math.Log(docCount / freq.docAll[termId]);
                    double tfIdf = freqPart * IDFPart;
                    centroid[termId] = tfIdf;
                    // vecLen holds the plain sum here, but VectorCalcLength replaces it with the
                    // L2 norm before the centroid is returned.
                    vecLen += tfIdf;
                }
                // The stored tuple shares the centroid array, and its Item2 is the L2 norm used by
                // the cosine and dot-product calls.
                bowSpTIDomainCentroid.Add(BowProc.VectorCalcLength(new Tuple<double[], double>(centroid, vecLen), 2));
            }
            return bowSpTIDomainCentroid;
        }

        /// <summary>
        /// Applies GetVecTFIDF to each document, with N being the number of vectors in bowSpTO.
        /// Example: 10 documents and a term in 2 of them give ln(5) = 1.609, so a count of 3 in a
        /// document of length 30 weighs 0.1 * 1.609 = 0.161.
        /// </summary>
        private static List<Tuple<List<Tuple<int, double>>, double>> GetBowSpaceTFIDF(List<Tuple<List<Tuple<int, double>>, double>> bowSpTO, double[] termInAllDocCount)
        {
            int docCount = bowSpTO.Count();

            List<Tuple<List<Tuple<int, double>>, double>> bowSpTI = new List<Tuple<List<Tuple<int, double>>, double>>();
            for (int docId = 0; docId < docCount; docId++)
                bowSpTI.Add(GetVecTFIDF(bowSpTO[docId], docCount, termInAllDocCount));
            return bowSpTI;
        }

        /// <summary>
        /// TF is count / bv.Item2 (the stored vector length), and IDF is natural log. The returned
        /// Item2 is the L2 norm of the TF-IDF weights, ready for cosine division.
        /// </summary>
        private static Tuple<List<Tuple<int, double>>, double> GetVecTFIDF(Tuple<List<Tuple<int, double>>, double> bv, int docCount, double[] termInAllDocCount)
        {
            double norm1 = 0;
            List<Tuple<int, double>> newVec = new List<Tuple<int, double>>();
            foreach (Tuple<int, double> word in bv.Item1)
            {
                double freqTotVec = word.Item2 / bv.Item2;
                // docCount is an int but termInAllDocCount is double, so the division is floating
                // point, and a zero document frequency gives infinity.
                double IDF = Math.Log(docCount / termInAllDocCount[word.Item1]);
                double TFIDF = freqTotVec * IDF;

                newVec.Add(new Tuple<int, double>(word.Item1, TFIDF));
                // norm1 is only a placeholder length; the returned length is the L2 norm computed
                // below.
                norm1 += TFIDF;
            }

            // The weights keep the same indices and order as bv, so a sorted input stays sorted.
            var TFIDF_BowDoc = BowProc.VectorCalcLength(new Tuple<List<Tuple<int, double>>, double>(newVec, norm1), 2);
            return TFIDF_BowDoc;
        }

        /// <summary>
        /// Assigns term ids in first-seen order across all documents and fills termdIds as a side
        /// effect. Each vector's Item2 is the raw token count, duplicates included.
        /// </summary>
        private static List<Tuple<List<Tuple<int, double>>, double>> GetBowSpaceAndFillTermIds(List<DomainBow> preparedBows, Dictionary<string, int> termdIds)
        {
            List<Tuple<List<Tuple<int, double>>, double>> bowSpTO = new List<Tuple<List<Tuple<int, double>>, double>>();

            int termAppearance;
            foreach (DomainBow domBow in preparedBows)
            {
                // Counts per document are gathered in a dictionary keyed by term id, which is why
                // each id occurs once per document vector.
                Dictionary<int, int> word2freqPerDoc = new Dictionary<int, int>();
                foreach (ParsedWord word in domBow.terms)
                {
                    if (!termdIds.TryGetValue(word.Text, out termAppearance)) // make id of word
                    {
                        termAppearance = termdIds.Count;
                        termdIds.Add(word.Text, termAppearance);
                    }                        
                    // gather some sparse vector data
                    int freqInDoc = 0;
                    word2freqPerDoc.TryGetValue(termAppearance, out freqInDoc);
                    // Example: tokens "a b a" in the first document give ids a=0 and b=1, counts
                    // {0:2, 1:1} and length 3.
                    word2freqPerDoc[termAppearance] = ++freqInDoc;
                }

                List<Tuple<int, double>> wordFreqLst = word2freqPerDoc.Select(kvp => new Tuple<int, double>(kvp.Key, kvp.Value)).ToList();
                // The length is the DomainBow's token count, which equals the sum of the counts in
                // the list.
                var ret = new Tuple<List<Tuple<int, double>>, double>(wordFreqLst, domBow.terms.Count);
                // Dictionary enumeration order is not specified, so this sort is needed for the
                // sparse merge dot product.
                ret = BowProc.SparseVectorOrder(ret);
                bowSpTO.Add(ret);
            }
            return bowSpTO;
        }

        /// <summary>
        /// A document is an outlier when the centroid most similar to it belongs to a different
        /// domain than its own. On a tie, the lower domain id wins, because only a strictly greater
        /// similarity replaces the best.
        /// </summary>
        private static HashSet<int> GetOutliersBySimilarity(List<Tuple<List<Tuple<int, double>>, double>> bowSpTI, List<Tuple<double[], double>> bowSpTIDomainCentroid, int[] docDomain)
        {
            // domNum is the number of documents, one per entry of docDomain.
            int domNum = docDomain.Length;
            // Centroids 0 to maxDom-1 are read, so bowSpTIDomainCentroid needs at least that many
            // entries.
            int maxDom = docDomain.Max() + 1;
            HashSet<int> potentialOutliers = new HashSet<int>();
            for (int docId = 0; docId < domNum; docId++)
            {
                // This starts at -1 so that a zero similarity still selects domain 0.
                double maxSimilarity = -1;
                int d_id = 0;
                for (int dom = 0; dom < maxDom; dom++)
                {
                    // This is a plain dot product, not a cosine, so the lengths of centroids and
                    // documents affect which domain wins.
                    double similarity = BowProc.DotProductSimilarity(bowSpTIDomainCentroid[dom], bowSpTI[docId], false);
                    if (similarity > maxSimilarity)
                    {
                        d_id = dom;
                        maxSimilarity = similarity;
                    }
                }
                // A document is added only when its best domain differs from its own, and each id
                // is tested once.
                if (d_id != docDomain[docId]) potentialOutliers.Add(docId);
            }
            return potentialOutliers;
        }

        /// <summary>
        /// Aggregated counts for one document set over a fixed term range. All arrays are indexed
        /// by term id, and the 2-D ones by domain first.
        /// </summary>
        private class TermFrequencies
        {
            /// <summary>
            /// Total occurrences of each term per domain.
            /// </summary>
            public double[,] termDomains;
            /// <summary>
            /// Number of documents per domain containing the term.
            /// </summary>
            public double[,] docDomains;
            /// <summary>
            /// Occurrences over all domains.
            /// </summary>
            public double[] termAll;
            /// <summary>
            /// Documents containing the term over all domains.
            /// </summary>
            public double[] docAll;
            /// <summary>
            /// Number of domains with at least one document containing the term.
            /// </summary>
            public int[] termDomainsCount;
            /// <summary>
            /// Maximum domain id plus one, or 0 for an empty document set.
            /// </summary>
            public int domainCount;
            /// <summary>
            /// The array passed in, kept so that GetDomainCentroids can read the document count.
            /// </summary>
            public int[] docDomain;
        }

        /// <summary>
        /// bowSpTO and docDomain must be aligned by position, and every term id must be below
        /// termCount, or indexing throws.
        /// </summary>
        private static TermFrequencies GetTermFrequencies(List<Tuple<List<Tuple<int, double>>, double>> bowSpTO, int[] docDomain, int termCount)
        {
            TermFrequencies tf = new TermFrequencies();
            int docCount = docDomain.Length;
            // An empty docDomain gives zero domains, so outlier subsets with no documents produce
            // all-zero arrays instead of throwing on Max().
            tf.domainCount = docDomain.Count() == 0 ? 0 : docDomain.Max() + 1;
            tf.termDomains = new double[tf.domainCount, termCount];
            tf.docDomains = new double[tf.domainCount, termCount];
            tf.termAll = new double[termCount];
            tf.docAll = new double[termCount];
            tf.termDomainsCount = new int[termCount];
            tf.docDomain = docDomain;

            for (int docId = 0; docId < docCount; docId++)
            {
                List<Tuple<int, double>> ti = bowSpTO[docId].Item1;
                int domId = docDomain[docId];
                foreach (Tuple<int, double> t in ti)
                {
                    tf.termDomains[domId, t.Item1] += t.Item2;
                    // In the spaces built here, each document lists a term id at most once, so
                    // this counts documents rather than occurrences.
                    tf.docDomains[domId, t.Item1]++;
                }
            }
            
            // termAll, docAll and termDomainsCount only count domains where the term appears in at
            // least one document. termDomainsCount[t] == domainCount therefore means the term
            // occurs in every domain.
            for (int domId = 0; domId < tf.domainCount; domId++)
            {
                for (int termId = 0; termId < termCount; termId++)
                {
                    // termDomains is nonzero only where docDomains is, so skipping domains without
                    // documents leaves termAll and docAll equal to plain totals.
                    if (tf.docDomains[domId, termId] != 0)
                    {
                        tf.termDomainsCount[termId]++;
                        tf.termAll[termId] += tf.termDomains[domId, termId];
                        tf.docAll[termId] += tf.docDomains[domId, termId];
                    }
                }
            }
            return tf;
        }
        #endregion

        /// <summary>
        /// Vectors come in two shapes, a sparse list of (index, weight) or a dense array, each
        /// paired with a stored length. These methods build new tuples instead of changing the ones
        /// passed in, though some reuse the same inner list or array.
        /// </summary>
        public class BowProc
        {
            #region ProcessingFunctions
            /// <summary>
            /// Zero weights are dropped, and indices are added in increasing order, so the result
            /// is already sorted. The stored length is copied, not recomputed.
            /// </summary>
            public static Tuple<List<Tuple<int, double>>, double> BowVectorMakeSparse(Tuple<double[], double> bowVecFull)
            {
                List<Tuple<int, double>> bowVecSparse = new List<Tuple<int, double>>();
                double[] vec = bowVecFull.Item1;
                for (int i = 0; i < vec.Length; i++)
                    if (vec[i] != 0) bowVecSparse.Add(new Tuple<int, double>(i, vec[i]));

                return new Tuple<List<Tuple<int, double>>, double>(bowVecSparse, bowVecFull.Item2);
            }

            public static Tuple<double[], double> BowVectorMakeNonSparse(Tuple<List<Tuple<int, double>>, double> bowVecSparse, int termCount)
            {
                // Indices must be below termCount, and a repeated index keeps its last weight.
                double[] vec = new double[termCount];
                foreach (Tuple<int, double> word in bowVecSparse.Item1)
                    vec[word.Item1] = word.Item2;

                return new Tuple<double[], double>(vec, bowVecSparse.Item2);
            }

            public static Tuple<List<Tuple<int, double>>, double> SparseVectorOrder(Tuple<List<Tuple<int, double>>, double> bowVecSparse)
            {
                // OrderBy is stable, so entries with equal indices keep their relative order.
                return new Tuple<List<Tuple<int, double>>, double>(bowVecSparse.Item1.OrderBy(tup => tup.Item1).ToList(), bowVecSparse.Item2);
            }

            public static Tuple<List<Tuple<int, double>>, double> VectorCalcLength(Tuple<List<Tuple<int, double>>, double> bowVecSparse, int lengthNorm)
            {
                double length = 0;
                // Lp length of the weights. Example: [3, 4] gives 5 for p=2 and 7 for p=1. For
                // p=1, the weights are summed as they are, without absolute values.
                length = Math.Pow(bowVecSparse.Item1.Sum(word => Math.Pow(word.Item2, lengthNorm)), 1.0 / lengthNorm);
                return new Tuple<List<Tuple<int, double>>, double>(bowVecSparse.Item1, length);
            }

            public static List<Tuple<List<Tuple<int, double>>, double>> BowSpaceCalcLengths(List<Tuple<List<Tuple<int, double>>, double>> bowSp, int lengthNorm)
            {
                List<Tuple<List<Tuple<int, double>>, double>> ret = new List<Tuple<List<Tuple<int, double>>, double>>();
                foreach (var bowVec in bowSp)
                    ret.Add(VectorCalcLength(bowVec, lengthNorm));
                return ret;
            }

            public static Tuple<double[], double> VectorCalcLength(Tuple<double[], double> bowVecFull, int lengthNorm)
            {
                double length;
                length = Math.Pow(bowVecFull.Item1.Sum(word => Math.Pow(word, lengthNorm)), 1.0 / lengthNorm);
                return new Tuple<double[], double>(bowVecFull.Item1, length);
            }

            /// <summary>
            /// A zero vector is returned unscaled instead of divided by zero.
            /// </summary>
            public static Tuple<double[], double> Normalize(Tuple<double[], double> bowVecFull, int lengthNorm)
            {
                double newLen = VectorCalcLength(bowVecFull, lengthNorm).Item2;
                if (newLen == 0) newLen = 1;
                // The result reports length 1 even when a zero vector was left unscaled.
                return new Tuple<double[], double>(bowVecFull.Item1.Select(w => w / newLen).ToArray(), 1);
            }


            /// <summary>
            /// Every vector is divided by its own lengthNorm length and by the vector count, then
            /// summed. The result's length is reported as 1 whether or not it really is.
            /// </summary>
            public static Tuple<double[], double> SumNorm(List<Tuple<double[], double>> bowSp, int lengthNorm)
            {
                // bowSp needs at least one vector, and every vector must be at least as long as
                // the first.
                var len = bowSp[0].Item1.Length;
                double[] ret = new double[len];

                double voteCount = bowSp.Count();
                foreach (var vec in bowSp)
                {
                    // Example: [1, 3] and [2, 2] both have L1 length 4, so each gets factor 1/2/4
                    // = 0.125, giving [0.375, 0.625].
                    double factor = 1.0 / voteCount / VectorCalcLength(vec, lengthNorm).Item2;
                    for (int i = 0 ; i < len; i++) ret[i] += factor * vec.Item1[i];
                }
                return new Tuple<double[], double>(ret, 1);
            }

            public static List<Tuple<double[], double>> BowSpaceCalcLengths(List<Tuple<double[], double>> bowSp, int lengthNorm)
            {
                List<Tuple<double[], double>> ret = new List<Tuple<double[], double>>();
                foreach (var bowVec in bowSp)
                    ret.Add(VectorCalcLength(bowVec, lengthNorm));
                return ret;
            }

            public static double DotProductSimilarity(Tuple<double[], double> bowVecFull, Tuple<List<Tuple<int, double>>, double> bowVecSparse, bool cosine = false)
            {
                double dotProduct = 0;
                var b = bowVecFull.Item1;
                // The sparse entries may come in any order here, but each index must lie within
                // the dense array.
                foreach (var word in bowVecSparse.Item1)
                    dotProduct += (word.Item2 * b[word.Item1]);
                // In cosine mode, dividing by zero lengths yields NaN.
                return dotProduct / (cosine ? bowVecFull.Item2 * bowVecSparse.Item2 : 1);
            }

            public static double DotProductSimilarity(Tuple<double[], double> bowVecFull1, Tuple<double[], double> bowVecFull2, bool cosine = false)
            {
                double dotProduct = 0;
                var b = bowVecFull1.Item1;
                var d = bowVecFull2.Item1;
                // The first vector's length drives the loop, so the second must be at least as
                // long.
                var len = b.Length;
                for (int i = 0; i < len; i++)
                {
                    dotProduct += b[i] * d[i];
                }
                return dotProduct / (cosine ? bowVecFull1.Item2 * bowVecFull2.Item2 : 1);
            }

            /// <summary>
            /// This is a merge join over two lists sorted by index. Unsorted input silently misses
            /// matches.
            /// </summary>
            public static double DotProductSimilarity(Tuple<List<Tuple<int, double>>, double> bowVecSparse1, Tuple<List<Tuple<int, double>>, double> bowVecSparse2, bool cosine = false)
            {
                double dotProduct = 0;
                var b = bowVecSparse1.Item1;
                var d = bowVecSparse2.Item1;
                int bi, di;
                bi = di = 0;
                int bLen, dLen;
                bLen = b.Count;
                dLen = d.Count;

                // If either list is empty, 0 is returned even in cosine mode, before any division.
                if(bLen == 0 || dLen == 0) return 0d;

                Tuple<int, double> tb, td;
                tb = b[0];
                td = d[0];
                while (bi < bLen && di < dLen) 
                {
                    // Both indices advance on a match. Otherwise only the side with the smaller
                    // index moves, so each pair of equal indices is multiplied once.
                    if (tb.Item1 == td.Item1)
                    {
                        dotProduct += tb.Item2 * td.Item2;
                        if (++bi < bLen) tb = b[bi];
                        if (++di < dLen) td = d[di];
                    }
                    else if (tb.Item1 < td.Item1)
                    {
                        if (++bi < bLen) tb = b[bi];
                    }
                    else
                    {
                        if (++di < dLen) td = d[di];
                    }
                }
                // Cosine mode divides by both stored lengths, which must be L2 norms for the
                // result to be a true cosine.
                return dotProduct / (cosine ? bowVecSparse1.Item2 * bowVecSparse2.Item2 : 1);
            }
            #endregion

        }

        /// <summary>
        /// Builds three ensemble heuristics per vote partition, and there is one partition, a
        /// third: a top-position vote count, a normalized Borda position score, and a combination
        /// of both. All input heuristics must score the same terms in the same order, because
        /// orgPos from one ranking indexes the shared counters.
        /// </summary>
        public static HashSet<Heuristic> GenerateEnsembleHevristics(ProcessingObject procs, List<Heuristic> hevristics, StringBuilder sbOut, string hvrBaseName, int numOfTermsIncludedInPartitioning)
        {
            HashSet<Heuristic> newHvrs = new HashSet<Heuristic>();
            // An empty input returns an empty set and prints nothing.
            if (hevristics.Count == 0) return newHvrs;
            // Only the top 1/3 of numOfTermsIncludedInPartitioning positions in each ranking
            // counts as a vote. Example: 300 terms give the top 100.
            double[] votesCountParts = { 3 };
            // number of parts by which we cut set in sequence finnaly voting process is from topmost to the middle
            int[] votesCounts = votesCountParts.Select(part => (int)(numOfTermsIncludedInPartitioning / part)).ToArray();
            // The integer cast in votesCounts truncates, so 100 terms give 33 voting positions.
            Program.ConsoleWrite(procs, string.Format("Constructing ensemble heuristics for {0} existing heuristics.", hevristics.Count()));
            // The dataset name and term list of every new heuristic are taken from the first input
            // heuristic.
            string hvrDsName = hevristics.First().dsName;
            var hvrs = hevristics.ToArray();
            int termCount = hvrs[0].scores.Count();

            // The suffix tells whether the votes partitioned the full term list or a reduced one.
            string partOfWhat = numOfTermsIncludedInPartitioning == hevristics[0].scores.Count() ? "_OfAllTerms" : "_OfIntersectTerms";

            // Example: base name "X" gives "X_Votes_1/3_OfAllTerms". The Pos heuristic's name
            // carries neither the partition nor the suffix.
            Heuristic[] votedCountHvr
                = votesCounts.Select((voteCount, index) => new Heuristic(hvrDsName, hvrBaseName + "_Votes_1/" +
                                                                          votesCountParts[index] + partOfWhat, hvrs[0].terms)).ToArray();
            Heuristic[] posHvr = votesCounts.Select((voteCount, index) => new Heuristic(hvrDsName, hvrBaseName + "_Pos", hvrs[0].terms)).ToArray();
            Heuristic[] votedCountPosHvr
                = votesCounts.Select((voteCount, index) => new Heuristic(hvrDsName, hvrBaseName + "_VotesAndPos_1/" +
                                                                          votesCountParts[index] + partOfWhat, hvrs[0].terms)).ToArray();

            // The three heuristics of each partition are added to the set that is returned.
            for (int i = 0 ; i < votesCounts.Length; i++)
            {
                newHvrs.Add(votedCountHvr[i]);
                newHvrs.Add(posHvr[i]);
                newHvrs.Add(votedCountPosHvr[i]);
            }

            // Sets the flags and positions on all new heuristics before any scores are written.
            foreach(Heuristic hvr in newHvrs)
            {
                for (int i = 0 ; i < termCount; i++)
                {
                    // positive flags are copied from the first heuristic, and orgPos is set to the
                    // term position so rankings can be traced back.
                    hvr.scores[i].positive = hvrs[0].scores[i].positive;
                    hvr.scores[i].orgPos = i;
                }
            }


            // Scores are ordered descending when the dataset name ends with "_Desc", with ties
            // broken by original id as the SameScoreInnerOrdering argument requests.
            Heuristic.Score[][] sortedHvrs
                = hvrs.Select(hvr =>
                                Heuristic.OrderScoresExact(hvr.scores, hvr.dsName.EndsWith("_Desc"), Heuristic.SameScoreInnerOrdering.originalId)).ToArray();

            List<Heuristic.Score[]> sortedHvrsBIG = new List<Heuristic.Score[]>();
            // The ranking list used for counting holds the same rankings as sortedHvrs.
            sortedHvrsBIG.AddRange(sortedHvrs);

            int[,] freqsCounts = new int[votesCounts.Length, termCount];
            int[] freqs = new int[termCount];

            foreach (var sortedHvr in sortedHvrsBIG)
            {
                // iterToVotesCounts is the rank, 0 for the top term.
                for (int iterToVotesCounts = 0 ; iterToVotesCounts < termCount; iterToVotesCounts++)
                {
                    int pos = sortedHvr[iterToVotesCounts].orgPos;
                    // This is a Borda-style position score: first place earns termCount points,
                    // last place earns 1. Dividing by termCount times the number of heuristics
                    // keeps the result in (0,1].
                    freqs[pos] += (termCount - iterToVotesCounts);
                    // A term gains one vote per ranking in which its rank is below the partition's
                    // vote count.
                    for (int iterPunishingAlg = 0; iterPunishingAlg < votesCounts.Length; iterPunishingAlg++)
                        if (iterToVotesCounts < votesCounts[iterPunishingAlg])
                            freqsCounts[iterPunishingAlg, pos]++;
                }
            }

            // The maximum possible points: termCount per ranking times the number of rankings.
            double mul = termCount * sortedHvrs.Count();

            // With one partition this loop runs once. The Pos values would be the same for every
            // partition.
            for (int iterPunishingAlg = 0 ; iterPunishingAlg < votesCounts.Length; iterPunishingAlg++)
            {
                for (int iterTerms = 0 ; iterTerms < termCount; iterTerms++)
                {
                    votedCountHvr[iterPunishingAlg].scores[iterTerms].value = freqsCounts[iterPunishingAlg, iterTerms];
                    // Example: 10 terms and 3 heuristics ranking a term 1st, 2nd and 1st give 10 +
                    // 9 + 10 = 29 points over a mul of 30, a Pos score of 0.967. With a vote count
                    // of 3 the term is in every top three, so the combined score is 3 + 29/31 =
                    // 3.935.
                    posHvr[iterPunishingAlg].scores[iterTerms].value = freqs[iterTerms] / mul;
                    // The vote count is the integer part and the position score the fraction, so
                    // positions only break ties between equal vote counts. The report relies on
                    // this split, so the fraction stays below 1 even for a term ranked first by all.
                    votedCountPosHvr[iterPunishingAlg].scores[iterTerms].value = freqsCounts[iterPunishingAlg, iterTerms] + freqs[iterTerms] / (mul + 1);
                }
            }

            Program.ConsoleWrite(procs, ".");
            // A null sbOut skips the report.
            if (sbOut != null)
            {
                // The report is written only for the last ensemble created. The order of a HashSet
                // is not guaranteed by contract.
                StringBuilder sb = CreateOutputHeuristicVotes(sortedHvrs, newHvrs.Last(), hevristics.Select(heur => heur.attrName).ToArray(), votesCounts.Last());
                // The report is appended after any earlier text in sbOut.
                sbOut.Append(sb);
            }
            Program.ConsoleWriteLine(procs, " Done.");
            return newHvrs;
        }

        /// <summary>
        /// Writes a header naming the dataset, the ensemble and its member heuristics, then a
        /// histogram of vote counts. It ends with one line per term in ensemble order, listing the
        /// members that placed the term in their top topBest.
        /// </summary>
        private static StringBuilder CreateOutputHeuristicVotes(Heuristic.Score[][] scoresAndAlphabet, Heuristic hvr, string[] heuristicNames, int topBest)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();

            sb.AppendLine(new string('#', 100));
            sb.AppendLine("Dataset Name      : " + hvr.dsName);
            sb.AppendLine("Ensamble Name     : " + hvr.attrName);
            sb.AppendLine("Element Heuristics: ");
            foreach (var heurName in heuristicNames) sb.AppendLine("                    - " + heurName);

            // The ensemble's own ranking, in the same order and tie rule as the member rankings.
            var ll1 = Heuristic.OrderScoresExact(hvr.scores, hvr.dsName.EndsWith("_Desc"), Heuristic.SameScoreInnerOrdering.originalId);

            StringBuilder strb = new StringBuilder();
            // Pads term names to the longest so the VotedBy column lines up.
            int padding = hvr.terms.Max(term => term.Length);


            // create hashsets so that SingleOccurrence (T/F) can be computed with O(1) instead of O(n)
            HashSet<int>[] setsPOS = new HashSet<int>[heuristicNames.Length];
            // setsPOS[i] holds the term positions that heuristic i ranks in its top topBest, so
            // scoresAndAlphabet must follow the order of heuristicNames.
            for (int i = 0 ; i < heuristicNames.Length; i++)
            {
                setsPOS[i] = new HashSet<int>();
                // Assumes topBest does not exceed the length of every ranking.
                for (int r = 0 ; r < topBest; r++)
                    setsPOS[i].Add(scoresAndAlphabet[i][r].orgPos);
            }

            // -1 is no possible vote count, so the first row always opens a class heading.
            int curr_vl = -1;
            Dictionary<int, int> histOfVotesForClasses = new Dictionary<int, int>();

            for (int r = 0 ; r < ll1.Count(); r++)
            {
                // The integer part of an ensemble score is its vote count, so rows are grouped
                // into vote classes. This matches the layout of votedCountPosHvr.
                int vl = (int)(Math.Floor(ll1[r].value));
                // Rows are sorted by score, so rows with equal vote counts are adjacent and each
                // class gets one heading.
                if (curr_vl != vl)
                {
                    sb2.AppendLine(new string('-', 50) + " Class " + vl + " Votes " + new string('-', 50));
                    curr_vl = vl;
                    if (!histOfVotesForClasses.ContainsKey(vl)) histOfVotesForClasses[vl] = 0;
                }
                // Counts rows per vote class for the statistics printed before the list.
                histOfVotesForClasses[vl]+=1;
                strb.Clear();
                // Lists, in the order of heuristicNames, the members that gave this term a top
                // vote.
                for (int pos = 0 ; pos < heuristicNames.Length; pos++)
                    if (setsPOS[pos].Contains(ll1[r].orgPos)) strb.AppendFormat(" & {0}", heuristicNames[pos]);
                    
                string listHevr = strb.ToString();
                // Strips the leading " & " left by the first append.
                if (listHevr.Length > 0) listHevr = listHevr.Substring(3);

                // Row format: rank padded to 4, vote count padded to 2, the fractional position
                // score to four decimals, and the term with " [BTERM]" appended when its positive
                // flag is set.
                sb2.AppendFormat("{0}. Votes: {1} Inner Class Score:{2} Term: {3} VotedBy: {4}",
                                                                    r.ToString().PadLeft(4),
                                                                    Math.Floor(ll1[r].value).ToString().PadLeft(2),
                                                                    (ll1[r].value - Math.Floor(ll1[r].value)).ToString("0.0000"),
                                                                    (hvr.terms[ll1[r].orgPos] + (ll1[r].positive ? " [BTERM]" : "")).PadRight(padding), listHevr);
                sb2.AppendLine();
            }

            // The statistics go into sb before the body sb2 is appended, so they appear above the
            // term list.
            sb.AppendLine("Votes statistics: ");
            foreach (var kvp in histOfVotesForClasses)
            {
                sb.AppendLine("                    - " + kvp.Key + " votes: " + kvp.Value + " terms");
            }
            sb.Append(sb2.ToString());

            return sb;
        }


    }
}
