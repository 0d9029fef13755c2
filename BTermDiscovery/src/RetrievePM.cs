/*
 * Queries PubMed through the Entrez E-utilities SOAP clients, either for hit counts only or for
 * full article records. FetchNumbers builds a tab-separated table by calling GetResults once per
 * cell. FetchAllArticles pages through eSearch to collect PMIDs, then fetches records in batches
 * through FetchRecords, which spaces requests and retries them, and appends one line per retrieved
 * article to the caller's StringBuilder. Progress, status text and cancellation pass through
 * optional delegates. Two helpers send PMID lists to a SQL Server database as a table-valued
 * parameter, either to queue ids or to read stored extracts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Serialization;
using BTermDiscovery.EntrezEUtils;
using BTermDiscovery.EntrezEFetchPubmed;
using System.Threading;

namespace BTermDiscovery
{
    /// <summary>
    /// Holds one article's PMID, its title and the first abstract text segment; title and abstract
    /// are null when PubMed returned none.
    /// </summary>
    class PMExtraxt
    {
        public int PMID;
        public string Title;
        public string Abstract;
    }

    public class RetrievePM
    {
        /// <summary>
        /// Shared by both database helpers; each opens and disposes its own connection with it.
        /// </summary>
        private static string connectionString = "user id=PMCacheAccessUser;password=<password>;server=db.research.example;Trusted_Connection=no;database=PMCache; ";


        /// <summary>
        /// Expects at least three term arrays: query[0] gives row labels, query[1] column labels,
        /// and query[2] one block per entry. Each cell is the PubMed hit count for "row column
        /// block" joined by spaces, so one call is made per cell. For rows {a,b}, columns {x} and
        /// blocks {z}, the text is "z", then a tab and "x", then "a" and "b" each followed by a
        /// count, then a blank line. The same text goes to the console as it is built.
        /// </summary>
        public static string FetchNumbers(string[][] query, ProcessingObject procs)
        {
            int[][] results = new int[query.Length][];
            for (int col = 0; col < query.Length; col++)
				results[col] = new int[query[col].Length];

            StringBuilder res = new StringBuilder();
            for (int L = 0; L < query[2].Length; L++)
            {
                res.AppendLine(query[2][L]);
				Program.ConsoleWriteLine(procs, query[2][L]);
				res.Append("\t");
				Program.ConsoleWrite(procs, "\t");
				for (int col = 0; col < query[1].Length; col++)
				{
					res.Append(query[1][col] + "\t");
					Program.ConsoleWrite(procs, query[1][col] + "\t");
				}
				res.AppendLine();
				Program.ConsoleWriteLine(procs, "");

				for (int row = 0; row < query[0].Length; row++)
				{
					res.Append(query[0][row] + "\t");
					Program.ConsoleWrite(procs, query[0][row] + "\t");
					for (int col = 0; col < query[1].Length; col++)
					{
						// A failed lookup shows as -1 in the table, because that is what
						// GetResults returns.
						int num = GetResults(query[0][row] + " " + query[1][col] + " " + query[2][L]);
						res.Append(num + "\t");
						Program.ConsoleWrite(procs, num + "\t");
					}
					res.AppendLine();
					Program.ConsoleWriteLine(procs, "");
				}
				res.AppendLine();
				Program.ConsoleWriteLine(procs, "");
			}

            return res.ToString();
        }

        /// <summary>
        /// Returns the total hit count that PubMed reports for the query, or -1 when the call
        /// throws or Count is not an integer. RetMax is 1 because only the count is read, not the
        /// id list.
        /// </summary>
        public static int GetResults(string query)
        {
            int result = -1;
            try
            {
                eSearchRequest request = new eSearchRequest();
                request.db = @"pubmed";
                request.term = query;
                request.RetMax = "1";
                request.email = "contact@termtool.example";
                request.tool = "http://www.termtool.example";

                eSearchResult eSearchResult;
                using (EntrezEUtils.eUtilsServiceSoapClient client = new EntrezEUtils.eUtilsServiceSoapClient())
                    eSearchResult = client.run_eSearch(request);

                if (!int.TryParse(eSearchResult.Count, out result))
                    result = -1;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// returns number of retrieved PMIDs with all metadata.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="limitRecords">Limit a number of PMID retrieval</param>
        /// <param name="maxIdsPerOnce">Records Ids to retrieve at once</param>
        /// <param name="maxRecordsPerOnce">Records to retrieve at once</param>
        /// <returns></returns>
        public static int FetchAllArticles(ProcessingObject procs, string query, int limitRecords,
            int maxIdsPerOnce, int maxRecordsPerOnce, int fetchRetry,
            string domainLabel, int addedRows, bool useCache, StringBuilder sbResults,
            Action<double> reportProgress = null, Action<string> reportText = null, Func<bool> isCanceled = null)
        {
            // These defaults let the rest of the method call the delegates without null checks;
            // the default cancel check never cancels.
            if (reportText == null) reportText = (msg => Program.ConsoleWriteLine(procs, msg));
            if (reportProgress == null) reportProgress = (percent => { });
            if (isCanceled == null) isCanceled = new Func<bool>(() => false); 

            eSearchRequest request = new eSearchRequest();
            request.db = "pubmed";
            request.term = query;
            request.RetMax = maxIdsPerOnce.ToString();
            request.email = "contact@termtool.example";
            request.tool = "http://www.termtool.example";
            EntrezEUtils.eUtilsServiceSoapClient client = new EntrezEUtils.eUtilsServiceSoapClient();


            reportText(string.Format("Searching for \"{0}\" in PubMed database.", request.term));
            eSearchResult r_eSearch = null;
            List<int> all_pmids = new List<int>();
            int retStart = 0;
            // count starts at 1 so idsToFetch is at most 1 and the search loop runs once unless
            // limitRecords is 0 or less; the first response replaces count with the real total.
            int count = 1;
            int idsToFetch = Math.Min(limitRecords, count);
            
            //relative work
            double relFullRecords = (double)maxRecordsPerOnce / (maxIdsPerOnce + maxRecordsPerOnce);
            // The two shares sum to 1. The id search phase reports progress up to relFullRecords,
            // and the fetch phase adds up to relPpidFetch. With 10000 ids and 500 records per
            // call, they are about 0.048 and 0.952.
            double relPpidFetch = (double)maxIdsPerOnce / (maxIdsPerOnce + maxRecordsPerOnce);

            try
            {
                // Pages through the search results. With limitRecords 2500, maxIdsPerOnce 1000 and
                // 1800 hits, the loop asks for 1000 ids from 0 and 1000 from 1000. Each request is
                // capped by limitRecords - retStart, not by the hit count. It collects 1800 ids
                // and stops once retStart reaches 2000.
                while (retStart < idsToFetch && !isCanceled())
                {
                    request.RetStart = retStart.ToString();
                    request.RetMax = Math.Min(maxIdsPerOnce, limitRecords - retStart).ToString();
                    r_eSearch = client.run_eSearch(request);
                    // On a non-numeric Count, TryParse sets count to 0, so idsToFetch becomes 0
                    // and the loop ends.
                    int.TryParse(r_eSearch.Count, out count);
                    if (retStart == 0) // first iteration
                        reportText(string.Format("Found {0} records matching the query \"{1}\" in PubMed database.", count, request.term));

                    foreach (string s_id in r_eSearch.IdList)
                    {
                        int id;
                        // Ids that do not parse as int are skipped.
                        if (int.TryParse(s_id, out id))
                            all_pmids.Add(id);
                    }

                    idsToFetch = Math.Min(limitRecords, count);
                    reportText(string.Format("    Retrieved {0} of {1} Pubmed Ids", all_pmids.Count, idsToFetch));
                    reportProgress(idsToFetch == 0 ? relFullRecords : relFullRecords * all_pmids.Count / idsToFetch);
                    retStart += maxIdsPerOnce;
                }

                List<int> cachedPmids = new List<int>();
                Dictionary<int, PMExtraxt> retrievedRecords = new Dictionary<int, PMExtraxt>();

                reportText(string.Format("Starting to retrieve {0} records from PubMed", all_pmids.Count));

                // Starts one hour back so the first FetchRecords call does not wait. It is passed
                // by ref so that each batch's request time paces the next batch.
                DateTime dtPrevQuery = DateTime.Now.Subtract(new TimeSpan(1, 0, 0));
				int addedRowsThis = addedRows;
				for (int from_i = 0; from_i < all_pmids.Count && !isCanceled(); from_i += maxRecordsPerOnce)
                {
					reportText(string.Format("    Retrieving records {0}-{1} of {2} from PubMed", from_i + 1, Math.Min(from_i + maxRecordsPerOnce, all_pmids.Count), all_pmids.Count));
					// addedRowsThis grows by each record retrieved, so the fetch phase adds its share
					// of the reported progress.
					reportProgress(relFullRecords + relPpidFetch * (addedRowsThis - addedRows) / all_pmids.Count);
                    try
                    {
                        // A batch that fails after all retries, or yields a PMID already taken, is
                        // dropped from that point with a message, and the loop moves to the next batch.
                        eFetchResult r_eFetch = FetchRecords(procs, all_pmids.Skip(from_i).Take(maxRecordsPerOnce).ToArray(), ref dtPrevQuery, fetchRetry);
                        List<PMExtraxt> pubMedRecords = new List<PMExtraxt>();
                        // Articles are keyed by the PMID in the response, not by their position in
                        // the requested batch.
                        foreach (PubmedArticleType article in r_eFetch.PubmedArticleSet)
                        {
                            // int.Parse throws on a non-numeric PMID, which ends the batch through
                            // the catch below.
                            int pmid = int.Parse(article.MedlineCitation.PMID.Value);
                            retrievedRecords.Add(pmid, new PMExtraxt()
                            {
                                PMID = pmid,
                                Title = article.MedlineCitation.Article.ArticleTitle == null ? null :
                                                    article.MedlineCitation.Article.ArticleTitle.Value,
                                Abstract = article.MedlineCitation.Article.Abstract == null ||
                                                        article.MedlineCitation.Article.Abstract.AbstractText == null ||
                                                        article.MedlineCitation.Article.Abstract.AbstractText.Length == 0 ? null :
                                                    article.MedlineCitation.Article.Abstract.AbstractText.First().Value,
                            });
                            addedRowsThis++;

                        }
                    }
                    catch (Exception ex)
                    {
                        reportText(string.Format("    Records {0}-{1} of {2} were not all retrieved: {3}", from_i + 1, Math.Min(from_i + maxRecordsPerOnce, all_pmids.Count), all_pmids.Count, ex.Message));
                    }
                }


				int cntTitle = 0;
				int cntAbstract = 0;
				int cntAny = 0;

				//add them to results
				foreach (int pmid in all_pmids)
				{
					// Output follows the order of all_pmids from the search; ids whose records
					// were not retrieved produce no line.
					if (retrievedRecords.ContainsKey(pmid))
					{
						PMExtraxt doc = retrievedRecords[pmid];
						// Title and abstract are joined by one space and trimmed, so a record with
						// neither gives an empty text field. The line is "Pubmed:" with the PMID,
						// a tab, "!" with the domain label, a tab, and then the text.
						string text = ((doc.Title ?? "") + " " + (doc.Abstract ?? "")).Trim();
						sbResults.AppendLine(string.Format("Pubmed:{0}\t!{1}\t{2}", doc.PMID, domainLabel, text));

						if (!string.IsNullOrWhiteSpace(doc.Title))
							cntTitle++;
						if (!string.IsNullOrWhiteSpace(doc.Abstract))
							cntAbstract++;
						if (!string.IsNullOrWhiteSpace(text))
							cntAny++;
					}
				}
				reportText(string.Format("    Done Fetching {0} Articles from PubMed", all_pmids.Count()));
				reportText(string.Format("Done Fetching Articles: NonEmpty Title:{0}, Abstract:{1}, Any:{2}", cntTitle, cntAbstract, cntAny));
				// Full progress is reported only when the run was not canceled, so a canceled run
				// stays at its last fraction.
				if (!isCanceled())
					reportProgress(1.0);
                // The return value is the incoming addedRows plus the number of distinct PMIDs
                // retrieved. If the try throws before this line, the incoming value is returned
                // unchanged.
                addedRows += retrievedRecords.Keys.Count;
            }
            catch (Exception ex) {
                reportText(string.Format("Exception during querying the PubMed! Exception text: {0}", ex.Message));
            }

            return addedRows;
        }

        /// <summary>
        /// Sends the ids to the ToFetch table in one INSERT, passing them as a table-valued
        /// parameter of type dbo.IntList. Any database error is caught and reported through
        /// reportText rather than thrown.
        /// </summary>
        private static void InsertPMIDsToCache(List<int> pmids, Action<string> reportText = null)
        {
            try
            {
                using (SqlConnection dbConnection = new SqlConnection(connectionString))
                {
                    dbConnection.Open();

                    // Drops and recreates the IntList table type before each use, so the type
                    // matches the single int column of the DataTable built below.
                    using (SqlCommand destroyType = new SqlCommand(
                        "IF  EXISTS (SELECT * FROM sys.types st WHERE st.name = N'IntList') DROP TYPE IntList " +
                        "CREATE TYPE IntList AS TABLE(Id int)", dbConnection))
                        destroyType.ExecuteNonQuery();

                    DataTable ids = new DataTable();
                    ids.Columns.Add("id", typeof(int));
                    pmids.ForEach(id => ids.Rows.Add(id));

                    using (SqlCommand storedProcedureCmd = new SqlCommand("INSERT INTO ToFetch (PMID) SELECT * FROM @pmidList", dbConnection))
                    {
                        SqlParameter tvpParam = storedProcedureCmd.Parameters.AddWithValue("pmidList", ids);
                        tvpParam.SqlDbType = SqlDbType.Structured;
                        tvpParam.TypeName = "dbo.IntList";

                        int res = storedProcedureCmd.ExecuteNonQuery();

                        // res is the affected-row count from ExecuteNonQuery, which here is the
                        // number of inserted rows.
                        reportText(string.Format("Inserting {0} records to fetch database!", res));
                    }
                }
            }
            catch (Exception ex)
            {
                reportText(string.Format("Exception during inserting into database records to fetch! Exception text: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Reads stored extracts for the given PMIDs from the Extract table, matching them through
        /// the same table-valued parameter. On a database error it reports the message and returns
        /// whatever records were built before the failure.
        /// </summary>
        private static List<PMExtraxt> GetCachedRecords(List<int> pmids, Action<string> reportText = null)
        {
            List<PMExtraxt> records = new List<PMExtraxt>();
            try
            {
                using (SqlConnection dbConnection = new SqlConnection(connectionString))
                {
                    dbConnection.Open();

                    using (SqlCommand destroyType = new SqlCommand(
                        "IF  EXISTS (SELECT * FROM sys.types st WHERE st.name = N'IntList') DROP TYPE IntList " +
                        "CREATE TYPE IntList AS TABLE(Id int)", dbConnection))
                        destroyType.ExecuteNonQuery();

                    DataTable ids = new DataTable();
                    ids.Columns.Add("id", typeof(int));
                    pmids.ForEach(id => ids.Rows.Add(id));

                    DataTable dt = new DataTable();
                    using (SqlDataAdapter storedProcedureCmd = new SqlDataAdapter(
                        "SELECT * FROM Extract WHERE PMID in (SELECT * FROM @pmidList)",
                        dbConnection))
                    {
                        SqlParameter tvpParam = storedProcedureCmd.SelectCommand.Parameters.AddWithValue("pmidList", ids);
                        tvpParam.SqlDbType = SqlDbType.Structured;
                        tvpParam.TypeName = "dbo.IntList";

                        storedProcedureCmd.Fill(dt);
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        // PMID is unboxed as long and then narrowed, so the column must come back
                        // as a 64-bit integer; a DBNull title or abstract becomes null.
                        records.Add(new PMExtraxt()
                        {
                            PMID = (int)(long)row["PMID"],
                            Title = row["Title"] == DBNull.Value ? null : (string)row["Title"],
                            Abstract = row["Abstract"] == DBNull.Value ? null : (string)row["Abstract"],
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                reportText(string.Format("Exception during querying the database! Exception text: {0}", ex.Message));
            }

            return records;
        }

        /// <summary>
        /// Fetches the full PubMed records for one batch of ids in a single eFetch call and makes
        /// up to errorMayRetry attempts. It returns null when every attempt fails, or when
        /// errorMayRetry is 0 or less. Errors are written to the console, not thrown.
        /// </summary>
        private static eFetchResult FetchRecords(ProcessingObject procs, int[] pmids, ref DateTime dtPrevQuery, int errorMayRetry)
        {
            eFetchRequest request = new eFetchRequest();
            EntrezEFetchPubmed.eUtilsServiceSoapClient client = new EntrezEFetchPubmed.eUtilsServiceSoapClient();

            eFetchResult r_eFetch = null;
			StringBuilder builder = new StringBuilder();
			foreach (int pmid in pmids)
				builder.Append(",").Append(pmid);
				// Drops the leading comma, so ids 5 and 7 become "5,7".
				if (builder.Length > 0) builder.Remove(0, 1);
				request.id = builder.ToString();
				request.email = "contact@termtool.example";
				request.tool = "http://www.termtool.example";

            int error_i = 0;
            while (r_eFetch == null && error_i < errorMayRetry)
            {
                try
                {
					
					// Polls every 100 ms until half a second has passed since dtPrevQuery.
					// dtPrevQuery is updated only after a successful call, so a failed attempt
					// does not reset the wait.
					while (new TimeSpan(DateTime.Now.Ticks - dtPrevQuery.Ticks).TotalSeconds < 0.5) //less than 3 queries per second is allowed
                    {
                        Thread.Sleep(100);
                    }
                    r_eFetch = client.run_eFetch(request);
                    dtPrevQuery = DateTime.Now;
                }
                catch (Exception ex) {
                    error_i++;
					string msg = "[" + DateTime.Now.ToString() + "]: ";
                    // Only the first failure prints the full error text; later failures print just
                    // the attempt number.
                    if (error_i == 1)
                        msg += string.Format("Error happend during retrieving of articles. Program will retry {2} times before continuning with the next set. Error: {3}.", pmids[0], pmids[pmids.Length - 1], errorMayRetry, ex.Message);
                    else
                        msg += string.Format("Retry {0}/{1}", error_i, errorMayRetry, pmids[0], pmids[pmids.Length - 1]);
                    msg += Environment.NewLine;
					Program.ConsoleWriteLine(procs, msg);
                }
            }
            return r_eFetch;
        }
    }
}
