/*
 * Runs BTermDiscovery's PubMed retrieval against the service that the web site's start script
 * provides. It checks reported record counts, the tab-separated document lines built from the
 * records, the progress value, and how ids and records are fetched in pages. Both tests sit in the
 * web collection, so xUnit runs them one after another with the other tests in that collection.
 */
using System.Linq;
using System.Text;
using BTermDiscovery;
using Xunit;

namespace Tests
{
    /// <summary>Online retrieval against the PubMed stand-in, which the web site's start script starts.</summary>
    [Collection("web")]
    public class PubMedRetrievalTests
    {
        static QueryOnline Query(string label, string query, int limit)
        {
            // Each query searches PubMed only, with at most limit records.
            return new QueryOnline { label = label, query = query, limitPerSource = limit, sources = new[] { QueryDB.PubMed } };
        }

        [Fact]
        public void RunRetrievesBothDomains()
        {
            var procs = new ProcessingObject { sbConsole = new StringBuilder(), domainsWords = new string[0], ensembleDefin = Program.ensDefinition,
                bTerms = "serotonin", minFrequency = 2, nGram = 2, domain1Query = Query("MIG", "migraine attacks", 100), domain2Query = Query("MAG", "Magnesium", 100) };
            Program.Run(procs);
            var log = procs.sbConsole.ToString();
            Assert.Contains("Found 7 records matching the query \"migraine attacks\"", log);
            Assert.Contains("Found 14 records matching the query \"Magnesium\"", log);
            // documentSource holds one line per record: a source id, the !label and then the title
            // and text. The 7 and 14 records give 21 lines.
            var lines = procs.documentSource.Trim().Split('\n');
            Assert.Equal(21, lines.Length);
            Assert.StartsWith("Pubmed:21000102\t!MIG\tPlatelet aggregation during migraine attacks Platelet", lines[0]);
            Assert.Equal(14, lines.Count(l => l.Contains("\t!MAG\t")));
            // Progress is expected to stand at 80 once the run finishes.
            Assert.Equal(80, procs.progressPercent);

            // A query with no matches logs "Found 0 records" and "No data!" rather than throwing.
            procs = new ProcessingObject { sbConsole = new StringBuilder(), domain1Query = Query("X", "no such words", 10) };
            Program.Run(procs);
            Assert.Contains("Found 0 records", procs.sbConsole.ToString());
            Assert.Contains("No data!", procs.sbConsole.ToString());
        }

        [Fact]
        public void FetchHonoursTheLimitAndPages()
        {
            var procs = new ProcessingObject { sbConsole = new StringBuilder(), sbConsoleActive = true };
            var sb = new StringBuilder();
            // The log shows ids fetched two at a time and records in pages of two, the last page
            // being 5-5. One line per record is appended to sb.
            Assert.Equal(5, RetrievePM.FetchAllArticles(procs, "magnesium", 5, 2, 2, 3, "L", 0, true, sb));
            var log = procs.sbConsole.ToString();
            Assert.Contains("Retrieved 2 of 5 Pubmed Ids", log);
            Assert.Contains("Retrieved 5 of 5 Pubmed Ids", log);
            Assert.Contains("Retrieving records 1-2 of 5", log);
            Assert.Contains("Retrieving records 5-5 of 5", log);
            Assert.Equal(5, sb.ToString().Trim().Split('\n').Length);
            // GetResults returns the total match count, 14, regardless of any limit.
            Assert.Equal(14, RetrievePM.GetResults("magnesium"));
        }
    }
}
