/*
 * Checks the analysis, term, document, download and display-settings pages after a complete
 * processing run over the bundled document file. ProcessedSession submits the run in a fresh
 * session and blocks until the pushed progress reaches 100. Each test therefore starts from
 * finished results and checks the returned HTML with substring and regular-expression matches.
 * DisplaySettingsSaveAndReset needs no run and uses a bare session.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    [Collection("web")]
    public class WebAnalysisTests
    {
        /// <summary>
        /// Every call starts a new session and a full processing run, so each test that uses it
        /// pays for a whole run.
        /// </summary>
        static HttpClient ProcessedSession()
        {
            var client = WebSiteFixture.NewSession();
            var form = new MultipartFormDataContent();
            // Two B-terms separated by a newline, minimum frequency 2, n-grams up to 3, the
            // lemmatizer, and one outlier heuristic over documents 7, 11 and 24.
            foreach (var f in new Dictionary<string, string> {
                { "LocalFile", Path.Combine(WebSiteFixture.Site, "Content/Data/MigMag/Documents.txt") }, { "Bterms", "serotonin\nstress" },
                { "MinFrequency", "2" }, { "NGram", "3" }, { "Stemmer", "lemmatizer" },
                { "percInOutlyerExt1", "true" }, { "OutlierHeurisicName1", "svmOutlier" }, { "OutlierSet1", "7, 11, 24" } })
                form.Add(new StringContent(f.Value), f.Key);
            client.PostAsync("Home/Processing", form).Wait();
            int lastId;
            // Blocks until BarProgress reaches 100. The returned log and lastId are not needed
            // here.
            WebSiteFixture.PollToEnd(client, out lastId);
            return client;
        }

        static string Get(HttpClient client, string url) { return WebSiteFixture.Get(client, url); }

        [Fact]
        public void AnalysisPagesShowTheRun()
        {
            var client = ProcessedSession();
            var analysis = Get(client, "Home/Analysis");
            Assert.Contains("ens:ensemble_VotesAndPos_1/3_OfAllTerms", analysis);
            // The two "positive" rows are counted over the first page and the page starting at
            // position 50, since they may fall on either page.
            Assert.Equal(2, Regex.Matches(analysis, "class=\"positive\"").Count + Regex.Matches(Get(client, "Home/Analysis?position=50"), "class=\"positive\"").Count);
            // The query "seroto" lists serotonin but not stress.
            Assert.Contains("?term=serotonin\">serotonin</a>", Get(client, "Home/Analysis?termQuery=seroto"));
            Assert.DoesNotContain("?term=stress", Get(client, "Home/Analysis?termQuery=seroto"));
            var term = Get(client, "Home/TermAnalysis?term=serotonin");
            // Serotonin occurs 6 times in 6 documents, and the term page links each occurrence
            // with markedTerm.
            Assert.Contains("Frequency: 6, document frequency: 6", term);
            Assert.Contains("<tr><td>hvr:freqTerm</td><td>6</td>", term);
            Assert.Equal(6, Regex.Matches(term, "markedTerm=serotonin").Count);

            Assert.Contains("documents 1 - 32 of 32", Get(client, "Home/DocumentsAnalysis"));
            // Keeps only domain MAG, sorted by ascending position, 5 per page. The summary reports
            // 16 matches, and row 16 must come before row 17.
            var mag = Get(client, "Home/DocumentList?OrderBy=pos&Order=asc&FilterBy=dmn&FilterDmn=MAG&ViewCount=5&TargetListId=docList");
            Assert.Contains("documents 1 - 5 of 16", mag);
            Assert.True(mag.IndexOf("<td>16</td><td>16</td>") < mag.IndexOf("<td>17</td><td>17</td>"));
            // Paging goes through the list id "docList" stored by the previous request, so it
            // depends on that DocumentList call coming first.
            Assert.Contains("documents 6 - 10 of 16", Get(client, "Home/DocumentNavig?start=5&listId=docList"));
            // Filtering by the term gives 6 documents, the same as its document frequency.
            Assert.Contains("of 6", Get(client, "Home/DocumentList?FilterBy=trm&FilterTrm=serotonin"));
            // the document html: spans of the quality classes over the whole text, and the marked term
            var detail = Get(client, "Home/DocumentDetail?docId=2");
            // Removing every tag from the paragraph gives back the exact sentence, which shows the
            // spans cover the whole text.
            Assert.Equal("Serotonin release from platelets is reduced between migraine attacks.", Regex.Replace(Regex.Match(detail, "<p>(<span.*)</p>").Groups[1].Value, "<[^>]+>", ""));
            // A scored term gets a class from n1s1 to n1s10, while the plain text between terms
            // gets n1s0.
            Assert.Matches("<span class=\"n1s([1-9]|10)\">Serotonin</span>", detail);
            Assert.Contains("<span class=\"n1s0\"> between </span>", detail);
            Assert.Matches("Qualities: average 0\\.\\d{4}, per log length \\d\\.\\d{4}, maximal", detail);
            // each piece of a document counts once with its own quality, so the average stays below the maximum
            for (int docId = 0; docId < 32; docId++)
            {
                // Only the average and maximum are captured; the per-log-length value is matched
                // but not compared.
                var q = Regex.Match(Get(client, "Home/DocumentDetail?docId=" + docId), "average ([\\d.]+), per log length [\\d.]+, maximal ([\\d.]+)");
                // Parsing with the invariant culture reads the dot decimal separator whatever the
                // test machine's locale.
                Assert.True(double.Parse(q.Groups[1].Value, CultureInfo.InvariantCulture) <= double.Parse(q.Groups[2].Value, CultureInfo.InvariantCulture), "document " + docId);
            }
            // With markedTerm, the term is wrapped in a "bterm" span.
            Assert.Contains("<span class=\"bterm\">Serotonin</span> release", Get(client, "Home/DocumentDetail?docId=2&markedTerm=serotonin"));
            Assert.Contains("<td>serotonin</td>", Get(client, "Home/DocumentCharts?docId=2"));
        }

        [Fact]
        public void BTermsChangeFrequenciesAndMarks()
        {
            var client = ProcessedSession();
            // Before the B-terms are redefined, serotonin shows its 6 occurrences.
            Assert.Contains("serotonin</a></td><td>6</td>", Get(client, "Home/BTermDefine"));
            // Three new B-terms, one per line. The multiword one and the one that never occurs
            // must still be listed.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "BTerms", "magnesium\nbrain tissue\nnothing here" } });
            var defined = client.PostAsync("Home/BTermDefined", form).Result.Content.ReadAsStringAsync().Result;
            // The counts are 17 for magnesium, 3 for brain tissue and 0 for a phrase that is
            // absent.
            Assert.Contains("magnesium</a></td><td>17</td>", defined);
            Assert.Contains("brain tissue</a></td><td>3</td>", defined);
            Assert.Contains("nothing here</a></td><td>0</td>", defined);
            var analysis = Get(client, "Home/Analysis") + Get(client, "Home/Analysis?position=50");
            // A multiword term appears in the link with an underscore in place of the space.
            Assert.Matches("<tr class=\"positive\"><td>\\d+</td><td><a href=\"/Home/TermAnalysis\\?term=brain_tissue\"", analysis);
            Assert.Matches("<tr class=\"positive\"><td>\\d+</td><td><a href=\"/Home/TermAnalysis\\?term=magnesium\"", analysis);
            // Only the two new B-terms are marked positive, so the earlier ones no longer count.
            Assert.Equal(2, Regex.Matches(analysis, "class=\"positive\"").Count);
        }

        [Fact]
        public void DownloadsReturnTheirFiles()
        {
            var client = ProcessedSession();
            // Each download must contain a known fragment; for example, the outlier file lists the
            // heuristic, its counts and documents 7, 11 and 24.
            var expected = new Dictionary<string, string> {
                { "DownloadDocFile", "1 !MIG Migraine" }, { "DownloadLndocFile", "1\tMIG\t" }, { "DownloadBowFile", "CLASS\tBOW\tORIGINAL_TITLE\tPREPROCESSED_TITLE" },
                { "DownloadOutlierFile", "svmOutlier (3/0): 7, 11, 24" }, { "DownloadAttributeFile", "id\tc_l_a_s_s\ttitle\t" }, { "DownloadAttributeBinaryFile", "id\tc_l_a_s_s\ttitle\t" },
                { "DownloadAttributeBtermFile", "id\tc_l_a_s_s\ttitle\tBTerm_" }, { "DownloadHvrStatFile", "AuROCAvg" }, { "DownloadHvrScorFile", "TermId\tTerm\t" },
                { "DownloadHvrVoteFile", "Ensamble Name" }, { "DownloadOutliers", "CS (" } };
            foreach (var e in expected)
                Assert.Contains(e.Value, Get(client, "Home/" + e.Key));
            Assert.Contains("BTerm_serotonin", Get(client, "Home/DownloadAttributeBtermFile"));
            // Carriage returns are removed so the check holds for both line-ending styles.
            Assert.Contains("\td\td\td\n", Get(client, "Home/DownloadAttributeBinaryFile").Replace("\r", ""));
        }

        [Fact]
        public void DisplaySettingsSaveAndReset()
        {
            var client = WebSiteFixture.NewSession();
            // A new session gets the default style for the top step.
            Assert.Contains(".n1s10 { color: #990005", Get(client, "Home/DisplaySettings"));
            // With 3 colour steps between black (best) and white (worst), the middle step lies
            // halfway between each pair of values.
            var save = new FormUrlEncodedContent(new Dictionary<string, string> {
                { "Colors.BestColor1", "000000" }, { "Colors.WorstColor1", "FFFFFF" }, { "Colors.Back1", "EEEEEE" }, { "Colors.BestColor2", "2B7535" },
                { "Colors.WorstColor2", "759476" }, { "Colors.Back2", "F0FFF0" }, { "Colors.BTermColor", "878C66" }, { "Colors.BTermBack", "FFFF20" },
                { "BestFontSize", "1.5" }, { "WorstFontSize", "0.8" }, { "BestFontWeight", "700" }, { "WorstFontWeight", "400" }, { "ColorSteps", "3" }, { "Submit", "Save" } });
            var saved = client.PostAsync("Home/DisplaySettingsSubmit", save).Result.Content.ReadAsStringAsync().Result;
            // Step 2 is the midpoint: #808080 between #000000 and #FFFFFF, 1.15em = (1.5 + 0.8) /
            // 2, and weight 550 = (700 + 400) / 2.
            Assert.Contains(".n1s2 { color: #808080; font-size: 1.15em; font-weight: 550; }", saved);
            // The saved styles stay in the session and appear on other pages; step 3 is the best
            // colour.
            Assert.Contains(".n1s3 { color: #000000", Get(client, "Home/Start"));
            // Resetting brings back the default top-step colour.
            var reset = client.PostAsync("Home/DisplaySettingsSubmit", new FormUrlEncodedContent(new Dictionary<string, string> { { "Submit", "Reset to defaults" }, { "ColorSteps", "3" } })).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains(".n1s10 { color: #990005", reset);
        }
    }
}
