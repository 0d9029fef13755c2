/*
 * Turns a bound TextExplorerModel into display data by querying a SQL Server database of
 * documents, sentences and a tf-idf index. ProcessModel is the entry point: it pads and hides
 * domains, builds detail clouds for domains marked DetailVisible, and when ExploreSpace is set
 * runs Explore to place terms and documents for every active domain in a shared SpaceModel. Both
 * paths split the domain text into keyword and document-id sets and resolve them against the
 * Vocabulary and Extract tables. They then rank words and documents by a weighted sentence
 * centroid whose query text GenerateSelect fills in.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using BTermServices.DataSet1TableAdapters;

namespace BTermServices.Models
{
    public class TextExplorerModelHelper
    {
        /// <summary>
        /// One connection per helper is shared by every query; SqlDataAdapter.Fill opens it when it
        /// is closed and closes it again afterwards, so no explicit Open or Close is needed.
        /// </summary>
        SqlConnection sqlConn;

        /// <summary>
        /// Composite format templates filled with string.Format; the numbered slots receive id
        /// lists and numbers, not SQL parameters.
        /// </summary>
        private class SqlQueries
        {
            public const string Extract_GetOne_ById = "SELECT * FROM Extract WHERE PMID={0}";

            public const string Extract_GetSet_ById = "SELECT * FROM Extract WHERE PMID IN ({0})";

            public const string Vocabulay_GetSet_ByWord = "SELECT * FROM Vocabulary WHERE Word in ({0})";

            /// <summary>
            /// First builds a centroid of sentences. For each keyword id in {1}, its top {0}
            /// sentences by fullindextfidf2 tfidf get weight 1/5000, and every sentence of the
            /// documents in {3} gets 1/{2}; the weights are then summed per sentence. A word's
            /// score is the sum over centroid sentences of its fullindextfidf tfidf times the
            /// sentence weight, and the top {4} words come back as vid, word and weight, highest
            /// first.
            /// </summary>
            public const string Vocabulay_Get_ByWordDocId = @"SELECT joinVoc.vid, vocab.word, joinVoc.wgh
FROM (SELECT TOP({4}) ftf.vid, 
             SUM (ftf.tfidf * centroid.wgh) AS wgh 
      FROM   fullindextfidf ftf 
             INNER JOIN (SELECT alls.sid AS sid, 
                                SUM(wgh) AS wgh 
                         FROM   ((SELECT fdoc.sid, 
                                         1.0 / 5000 AS wgh 
                                  FROM   vocabulary AS voc 
                                         CROSS APPLY (SELECT TOP({0}) ftf2.sid 
                                                      FROM   fullindextfidf2 AS ftf2 
                                                      WHERE  voc.vid = ftf2.vid --AND 
                                                      ORDER  BY ftf2.tfidf DESC) AS 
                                                     fdoc 
                                  WHERE  voc.vid IN ({1})) 
                                 UNION 
                                 (SELECT s.sid, 
                                         1.0 / {2}.0 AS wgh 
                                  FROM   sentence AS s 
                                  WHERE  pmid IN ({3})))AS alls 
                         GROUP  BY alls.sid) AS centroid 
               ON ( centroid.sid = ftf.sid ) 
      GROUP  BY ftf.vid ) AS joinVoc 
      INNER JOIN vocabulary as vocab ON (joinVoc.VID = vocab.VID) 
      ORDER BY joinVoc.wgh DESC ";

            /// <summary>
            /// Uses the same centroid as the vocabulary query but sums the sentence weights per
            /// PMID and returns the top {4} documents by that sum; the seed documents themselves
            /// score, since all their sentences are in the centroid.
            /// </summary>
            public const string Documents_Get_ByWordDocId = @"SELECT TOP({4}) snt.PMID, SUM(wgh) AS wgh FROM       (SELECT alls.sid AS sid, 
             SUM(wgh) AS wgh 
      FROM   ((SELECT fdoc.sid, 
                      1.0 / 5000 AS wgh 
               FROM   vocabulary AS voc 
                      CROSS APPLY (SELECT TOP({0}) ftf2.sid 
                                   FROM   fullindextfidf2 AS ftf2 
                                   WHERE  voc.vid = ftf2.vid --AND 
                                   ORDER  BY ftf2.tfidf DESC) AS 
                                  fdoc 
               WHERE  voc.vid IN ({1})) 
              UNION 
              (SELECT s.sid, 
                      1.0 / {2}.0 AS wgh 
               FROM   sentence AS s 
               WHERE  pmid IN ({3})))AS alls 
      GROUP  BY alls.sid) AS centroid      INNER JOIN sentence as snt on (centroid.SID = snt.SID)GROUP BY snt.PMID  ORDER BY SUM(wgh) desc";

        }
        /// <summary>
        /// Only creates the connection object; nothing touches the database until a query method
        /// runs.
        /// </summary>
        public TextExplorerModelHelper(String connectionString)
        {
            sqlConn = new SqlConnection(connectionString);
        }

        /// <summary>
        /// The order of steps matters. Domains are padded so every index below DomainNum exists,
        /// domains past DomainNum are hidden with details off, and detail clouds are built for
        /// active domains with DetailVisible set. Only after that does an explore request switch
        /// details off and run Explore, which replaces each active domain's clouds with new ones.
        /// ExploreSpace is cleared on both branches, and SpaceExplored records whether a space was
        /// built on this call.
        /// </summary>
        public void ProcessModel(TextExplorerModel model)
        {
            while (model.DomainNum > model.Domains.Count) model.Domains.Add(new DomainModel(model.Domains.Count));
            // Example: DomainNum 2 with three bound domains hides Domains[2] and turns off its
            // details.
            for (int i = model.DomainNum; i < model.Domains.Count; i++)
            {
                model.Domains[i].Hidden = true;
                model.Domains[i].DetailVisible = false;
            }
            while (model.DomainNum > model.Domains.Count) model.Domains.Add(new DomainModel(model.Domains.Count));

            for (int i = 0; i < model.DomainNum; i++)
            {
                CheckVisibleDomain(model.Domains[i]);
            }

            if (model.ExploreSpace)
            {
                for (int i = 0; i < model.DomainNum; i++)
                {
                    model.Domains[i].DetailVisible = false;
                }

                Explore(model);
                model.ExploreSpace = false;
                model.SpaceExplored = true;
            }
            else
            {
                // Space is cleared, so a model carries a space only on a call that explored it.
                model.Space = null;
                model.ExploreSpace = false;
                model.SpaceExplored = false;
            }
        }


        /// <summary>
        /// Lays out every active domain's top words and documents as points in one unit-square
        /// space, each point tagged with the domain index as its Color. By default a domain is
        /// centred at (0.5, 0.5) with half-width 0.5, so its points fall in [0, 1).
        /// </summary>
        private void Explore(TextExplorerModel model)
        {
            SpaceModel space = new SpaceModel();
            model.Space = space;
            Random randomGenerator = new Random();
            for (int i = 0; i < model.DomainNum; i++)
            {
                DomainModel domain = model.Domains[i];
                double xStart=0.5;
                double yStart = 0.5;

                double xWidth = 0.5;
                double yWidth = 0.5;

                if (model.DomainNum == 2)
                {
                    // With two domains the centres are x = 1/3 and 2/3, each with half-width 1/3,
                    // so the two clusters overlap around the middle.
                    xStart = 1.0/3*(i+1);
                    xWidth = 1.0 / 3;
                }

                if (model.DomainNum == 3)
                {
                    // With three domains, i = 0, 1, 2 gives xStart 1/3, 1/2, 2/3 and yStart 2/3,
                    // 1/3, 2/3, so the middle domain sits low and the outer two sit high.
                    xStart = 1.0/3 + 1.0/6*i;
                    xWidth = (1.0/3);
                    yStart = 1.0/3*(System.Math.Abs(i-1)+1);					
                    yWidth =1.0/3;
                }

                HashSet<string> keywords = GetKeywords(domain);
                // RetrieveKeywords removes every matched word from keywords, so the set formatted
                // on the next line holds only the words with no match; RetrieveDocIds does the
                // same for docIds.
                HashSet<int> keywordsIds = RetrieveKeywords(keywords);
                domain.KeywordsNotFound = GetCollectionString("{0}", keywords);
                if (string.IsNullOrWhiteSpace(domain.KeywordsNotFound)) domain.KeywordsNotFound = null;
                HashSet<int> docIds = GetDocs(domain);
                HashSet<int> docIdsReal = RetrieveDocIds(docIds);
                domain.DocIdsNotFound = GetCollectionString("{0}", docIds);
                if (string.IsNullOrWhiteSpace(domain.DocIdsNotFound)) domain.DocIdsNotFound = null;
                
                domain.TagCloud = new TagCloudModel();
                // The number of terms requested shrinks as domains are added: 1 domain gives 20 +
                // 2 = 22, 2 give 10 + 4 = 14, and 3 give 6 + 6 = 12 (integer division).
                Dictionary<string, double> vocWeight = RetrieveWeightedVocabulary(docIdsReal, keywordsIds, 20 / model.DomainNum + 2 * model.DomainNum);
                int iCnt = 0;
                foreach (KeyValuePair<string, double> entity in vocWeight)
                {
                    // Summing three uniform draws and subtracting 1.5 gives a value in [-1.5, 1.5)
                    // that clusters near 0; dividing by 1.5 scales it to [-1, 1), which is then
                    // multiplied by the half-width and added to the centre.
                    double rndX = -1.5;
                    for (int p = 0; p < 3; p++) rndX += randomGenerator.NextDouble();
                    rndX /= 1.5;
                    double rndY = -1.5;
                    for (int p = 0; p < 3; p++) rndY += randomGenerator.NextDouble();
                    rndY /= 1.5;
                    // Importance drops by enumeration position. With 22 terms the first gets 1 +
                    // 22*6/22 = 7 and the last gets 1 + 1*6/22 = 1 under integer division. An
                    // empty result skips the loop, so Count is never 0 here.
                    space.Terms.Add(new SpaceTermModel { Term = entity.Key, Id = entity.Key, Importance = 1 + (vocWeight.Count - iCnt++) * 6 / vocWeight.Count, XPosition = (float)(rndX * xWidth + xStart), YPosition = (float)(rndY * yWidth + yStart), Color = i });
                }

                domain.DocCloud = new DocCloudModel();
                // Documents are capped at 500 per domain and placed with the same random spread
                // and the same 1-to-7 importance scale as the terms.
                Dictionary<int, double> docWeights = RetrieveWeightedDocuments(docIdsReal, keywordsIds, 500);
                int iCnt2 = 0;
                foreach (KeyValuePair<int, double> entity in docWeights)
                {
                    double rndX = -1.5;
                    for (int p = 0; p < 3; p++) rndX += randomGenerator.NextDouble();
                    rndX /= 1.5;
                    double rndY = -1.5;
                    for (int p = 0; p < 3; p++) rndY += randomGenerator.NextDouble();
                    rndY /= 1.5;
                    space.Docs.Add(new SpaceDocumentModel { Id = entity.Key.ToString(), Importance = 1 + (docWeights.Count - iCnt2++) * 6 / docWeights.Count, XPosition = (float)(rndX * xWidth + xStart), YPosition = (float)(rndY * yWidth + yStart), Color = i });
                }
            }
        }

        #region DomainCloud

        /// <summary>
        /// For a domain with DetailVisible set, resolves its keywords and document ids, records the
        /// unmatched ones, and fills its tag and document clouds with the top 70 words and 70
        /// documents. Importance runs from 7 for the first entry down toward 1, as in Explore. Any
        /// other domain has both clouds set to null.
        /// </summary>
        private void CheckVisibleDomain(DomainModel domain)
        {
            if (domain.DetailVisible)
            {
                HashSet<string> keywords = GetKeywords(domain);
                string keystring = GetCollectionString("DOMAIN_TAGCLOUD_FOR({0})", keywords);
                HashSet<int> keywordsIds = RetrieveKeywords(keywords);
                domain.KeywordsNotFound = GetCollectionString("{0}", keywords);
                if (string.IsNullOrWhiteSpace(domain.KeywordsNotFound)) domain.KeywordsNotFound = null;
                HashSet<int> docIds = GetDocs(domain);
                string docstring = GetCollectionString("DOMAIN_DOCCLOUD_FOR({0})", docIds);
                HashSet<int> docIdsReal = RetrieveDocIds(docIds);
                domain.DocIdsNotFound = GetCollectionString("{0}", docIds);
                if (string.IsNullOrWhiteSpace(domain.DocIdsNotFound)) domain.DocIdsNotFound = null;
                domain.TagCloud = new TagCloudModel();
                Dictionary<string, double> vocWeight = RetrieveWeightedVocabulary(docIdsReal, keywordsIds, 70);
                int iCnt = 0;
                foreach (KeyValuePair<string, double> entity in vocWeight)
                    domain.TagCloud.Words.Add(entity.Key, new CloudElementModel { Importance = 1 + (vocWeight.Count - iCnt++) * 6 / vocWeight.Count, Text = entity.Key, Id = entity.Key });

                domain.DocCloud = new DocCloudModel();
                Dictionary<int, double> docWeights = RetrieveWeightedDocuments(docIdsReal, keywordsIds, 70);
                int iCnt2 = 0;
                foreach (KeyValuePair<int, double> entity in docWeights)
                    domain.DocCloud.Words.Add(entity.Key.ToString(), new CloudElementModel { Importance = 1 + (docWeights.Count - iCnt2++) * 6 / docWeights.Count, Text = entity.Key.ToString(), Id = entity.Key.ToString() });
            }
            else
            {
                domain.TagCloud = null;
                domain.DocCloud = null;
            }
        }

        /// <summary>
        /// Joins the items with ", ", formatting each through formatInner, then places the joined
        /// text into format. For example, {3, 7} with "{0}" gives "3, 7". An empty set gives format
        /// with an empty slot, which callers test with IsNullOrWhiteSpace.
        /// </summary>
        private string GetCollectionString<T>(string format, HashSet<T> words, string formatInner = "{0}")
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (T ocKey in words)
            {
                stringBuilder.Append(stringBuilder.Length > 0 ? ", " : "").Append(string.Format(formatInner, ocKey.ToString()));
            }
            return string.Format(format, stringBuilder.ToString());
        }

        #endregion

        #region Domain

        /// <summary>
        /// Requires a non-null Keywords. Adjacent separators produce empty tokens, so the set can
        /// contain "" alongside real words; RetrieveKeywords deals with the case where "" is the
        /// only entry.
        /// </summary>
        private HashSet<string> GetKeywords(DomainModel domain)
        {
            HashSet<string> keywords = new HashSet<string>();
            foreach (string keyword in domain.Keywords.Split('_', ' ', ',', '.', ';', ':', '!', '?', '\t', '\n', '\r'))
            {
                string key = keyword.Trim();
                if (!keywords.Contains(key)) keywords.Add(key);
            }
            return keywords;
        }

        /// <summary>
        /// A token that fails TryParse leaves docId at 0, so the test below drops both unparsable
        /// tokens and a literal 0. It also drops the exact value Int32.MinValue. For example, "12,
        /// abc,,7" yields {12, 7}.
        /// </summary>
        private HashSet<int> GetDocs(DomainModel domain)
        {
            HashSet<int> docIds = new HashSet<int>();
            foreach (string docIdString in domain.DocIds.Split('_', ' ', ',','.',';',':','!','?','\t', '\n','\r'))
            {
                if (string.IsNullOrWhiteSpace(docIdString)) continue;
                Int32 docId = Int32.MinValue;
                Int32.TryParse(docIdString  , out docId);
                if (docId > Int32.MinValue && docId != 0)
                    if (!docIds.Contains(docId)) docIds.Add(docId);
            }
            return docIds;
        }

        /// <summary>
        /// Loads one Extract row by PMID. A missing title or abstract is replaced with a fixed
        /// message, and a missing document gives "N/A" with a not-found text, so the result is
        /// never null.
        /// </summary>
        public DocumentModel GetDocument(int docId)
        {

            DocumentModel document = new DocumentModel();
            document.Id = docId;
            DataSet1.ExtractDataTable extractTable = new DataSet1.ExtractDataTable();
            string filer = string.Format(SqlQueries.Extract_GetOne_ById, docId);
            SqlCommand command = new SqlCommand(filer, sqlConn);
            SqlDataAdapter extractAdapter = new SqlDataAdapter(command);
            extractAdapter.Fill(extractTable);

            // If several rows share the PMID, only the first is used.
            if (extractTable.Count() > 0)
            {
                if (extractTable[0].IsTitleNull()) document.Title = "This document does not have a title!";
                else document.Title = extractTable[0].Title;

                if (extractTable[0].IsAbstractNull()) document.Text = "This document does not have an abstract!";
                else document.Text = extractTable[0].Abstract;
            }
            else
            {
                document.Title = "N/A";
                document.Text = "A document with given identifier does not exist!";
            }
            return document;
        }

        #endregion

        #region StoredProcedures

        public HashSet<int> RetrieveKeywords(HashSet<string> keywords)
        {
            HashSet<int> keywordsIds = new HashSet<int>();
            SqlCommand command = new SqlCommand();
            command.Connection = sqlConn;
            List<string> parameterNames = new List<string>();
            foreach (string keyword in keywords)
            {
                string parameterName = "@word" + parameterNames.Count;
                parameterNames.Add(parameterName);
                command.Parameters.AddWithValue(parameterName, keyword);
            }
            string words = string.Join(", ", parameterNames);
            // An IN () list with no entries would not parse, so an empty set, or a set whose only
            // entry is the empty word, gets this fixed literal in the list instead.
            if (parameterNames.Count == 0 || (keywords.Count == 1 && keywords.Contains(""))) words = "'dsfjvcnsdacdrzrwecnklewjfas'";
            string sqlQryWords = string.Format(SqlQueries.Vocabulay_GetSet_ByWord, words);

            command.CommandText = sqlQryWords;
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            DataSet1.VocabularyDataTable vocabulary = new DataSet1.VocabularyDataTable();
            adapter.Fill(vocabulary);
            for (int i = 0; i < vocabulary.Count(); i++)
            {
                DataSet1.VocabularyRow row = vocabulary[i];
                // The match uses the HashSet's ordinal comparison against the returned Word, so a
                // row that the database matched under a different case or spacing is neither
                // removed nor counted.
                if (keywords.Contains(row.Word))
                {
                    keywords.Remove(row.Word);
                    keywordsIds.Add(row.VID);
                }
            }
            return keywordsIds;
        }

        /// <summary>
        /// Keeps the ids that have an Extract row and, like RetrieveKeywords, removes those ids
        /// from the caller's set, leaving only the unknown ids in it.
        /// </summary>
        public HashSet<int> RetrieveDocIds(HashSet<int> docIds)
        {
            HashSet<int> docIdsReal = new HashSet<int>();
            string sIds = GetCollectionString<int>("{0}", docIds);
            // An empty set would leave IN () empty, so -1 is used; it yields no rows unless some
            // PMID is -1.
            if (string.IsNullOrWhiteSpace(sIds)) sIds = "-1";
            string sqlQryTitles = string.Format(SqlQueries.Extract_GetSet_ById, sIds);
            SqlCommand command = new SqlCommand(sqlQryTitles, sqlConn);
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            DataSet1.ExtractDataTable titles = new DataSet1.ExtractDataTable();
            adapter.Fill(titles);
            for (int i = 0; i < titles.Count(); i++)
            {
                DataSet1.ExtractRow row = titles[i];
                if (docIds.Contains(row.PMID))
                {
                    docIds.Remove(row.PMID);
                    docIdsReal.Add(row.PMID);
                }
            }
            return docIdsReal;
        }

        /// <summary>
        /// Runs the centroid vocabulary query and maps each returned word to its weight; at most
        /// numSelected rows come back, highest weight first.
        /// </summary>
        public Dictionary<string, double> RetrieveWeightedVocabulary(HashSet<int> validDocIds, HashSet<int> validKeywordIds, int numSelected)
        {
            String sqlQry = GenerateSelect(validDocIds, validKeywordIds, SqlQueries.Vocabulay_Get_ByWordDocId, numSelected);

            SqlCommand command = new SqlCommand(sqlQry, sqlConn);
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            DataSet1.VocabularyWeightedDataTable words = new DataSet1.VocabularyWeightedDataTable();
            adapter.Fill(words);
            Dictionary<string, double> finalList = new Dictionary<string, double>();
            for (int i = 0; i < words.Count(); i++)
            {
                DataSet1.VocabularyWeightedRow row = words[i];
                finalList.Add(row.Word, row.Wgh);
            }

            return finalList;
        }

        /// <summary>
        /// Runs the centroid document query and maps each returned PMID to its summed weight, at
        /// most numSelected rows.
        /// </summary>
        public Dictionary<int, double> RetrieveWeightedDocuments(HashSet<int> validDocIds, HashSet<int> validKeywordIds, int numSelected)
        {
            String sqlQry = GenerateSelect(validDocIds, validKeywordIds, SqlQueries.Documents_Get_ByWordDocId, numSelected);

            SqlCommand command = new SqlCommand(sqlQry, sqlConn);
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            DataSet1.ExtractWeightedDataTable docs = new DataSet1.ExtractWeightedDataTable();
            adapter.Fill(docs);
            Dictionary<int, double> finalList = new Dictionary<int, double>();
            for (int i = 0; i < docs.Count(); i++)
            {
                DataSet1.ExtractWeightedRow row = docs[i];
                finalList.Add(row.PMID, row.WGH);
            }

            return finalList;
        }

        /// <summary>
        /// Fills the five template slots: {0} sentences per keyword, {1} keyword ids, {2} the
        /// seed-document count, {3} the seed ids and {4} the row limit. Empty id sets become -1,
        /// which matches no rows in the IN lists, unless some id is -1.
        /// </summary>
        private string GenerateSelect(HashSet<int> validDocIds, HashSet<int> validKeywordIds, string selectBase, int numSelected)
        {
            string docIds = GetCollectionString("{0}", validDocIds);
            if (string.IsNullOrWhiteSpace(docIds)) docIds = "-1";

             string keywordIds = GetCollectionString<int>("{0}", validKeywordIds);
            if (string.IsNullOrWhiteSpace(keywordIds)) keywordIds = "-1";
            // The 5000-sentence budget is split across the keywords, so 3 keywords give TOP(1666)
            // each. With 4 seed documents, each of their sentences weighs 1/4.0 = 0.25. The ".0"
            // in the template makes the division floating point.
            int val1 = 5000 / Math.Max(1, validKeywordIds.Count);
            int val2 = Math.Max(1, validDocIds.Count);
            string sqlQry =
                string.Format(selectBase, val1, keywordIds, val2, docIds, numSelected);
            return sqlQry;
        }

        #endregion
    }
}
