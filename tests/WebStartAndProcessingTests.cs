/*
 * Defines the "web" test collection, which ties WebSiteFixture to every class that joins it. Also
 * tests the start pages, the Home/Processing form with a bundled path or an uploaded file, the
 * handling of missing or invalid input, and the error page. Post sends each field as multipart
 * form data and can attach a file. Each test then follows the run with WebSiteFixture.PollToEnd
 * before reading the result pages.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Classes marked [Collection("web")] share one WebSiteFixture, created before the first of
    /// their tests and disposed after the last.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebSiteFixture> { }

    [Collection("web")]
    public class WebStartAndProcessingTests
    {
        static readonly string MigMag = Path.Combine(WebSiteFixture.Site, "Content/Data/MigMag/Documents.txt");

        static HttpResponseMessage Post(HttpClient client, Dictionary<string, string> fields, string uploadFile = null)
        {
            var form = new MultipartFormDataContent();
            foreach (var f in fields) form.Add(new StringContent(f.Value), f.Key);
            // The uploaded file is always sent as "upload.txt", which is the name the processing
            // log reports.
            if (uploadFile != null) form.Add(new ByteArrayContent(File.ReadAllBytes(uploadFile)), "PostedFile", "upload.txt");
            return client.PostAsync("Home/Processing", form).Result;
        }

        [Fact]
        public void StartPagesShowTheirPresets()
        {
            var client = WebSiteFixture.NewSession();
            // Each preset page pre-fills the form with its own values.
            Assert.Contains("name=\"SubmitStartAll\"", WebSiteFixture.Get(client, ""));
            Assert.Contains("value=\"Empty\"", WebSiteFixture.Get(client, "Home/StartEmpty"));
            var migMag = WebSiteFixture.Get(client, "Home/StartMigMag");
            Assert.Contains("value=\"migraine\"", migMag);
            Assert.Contains("value=\"svmOutlier\"", migMag);
            Assert.Contains("Content/Data/MigMag/Documents.txt", migMag);
            Assert.Contains("value=\"calcineurin\"", WebSiteFixture.Get(client, "Home/StartAutCal"));
            Assert.Contains("value=\"Empty\"", WebSiteFixture.Get(client, "Home/StartLast"));
            // The session does not follow redirects, so the 302 to the root is visible here.
            var clear = client.GetAsync("Home/ClearSession").Result;
            Assert.Equal(HttpStatusCode.Redirect, clear.StatusCode);
            Assert.Equal("/", clear.Headers.Location.OriginalString);
        }

        [Fact]
        public void ProcessingOfTheBundledFileRunsToTheResults()
        {
            var client = WebSiteFixture.NewSession();
            var page = Post(client, new Dictionary<string, string> {
                { "LocalFile", MigMag }, { "Bterms", "serotonin\nstress" }, { "MinFrequency", "2" }, { "NGram", "3" }, { "Stemmer", "lemmatizer" },
                { "percInOutlyerExt1", "true" }, { "OutlierHeurisicName1", "svm-Outlier" }, { "OutlierSet1", "7, x, 11,24" }, { "SubmitStartAll", "Start" } });
            Assert.Contains("Home/ServerPush", page.Content.ReadAsStringAsync().Result);
            int lastId;
            var log = WebSiteFixture.PollToEnd(client, out lastId);
            Assert.Contains("File Documents.txt uploaded!", log);
            Assert.Contains("Done All", log);
            Assert.Contains("Done All", WebSiteFixture.Get(client, "Home/ProcessLog"));
            Assert.Contains("Home/DownloadHvrScorFile", WebSiteFixture.Get(client, "Home/Finished"));
            // the outlier-set form fields become the specification, and its heuristic joins the ensemble
            Assert.Equal("svm-Outlier (3/0): 7, 11, 24", WebSiteFixture.Get(client, "Home/DownloadOutlierFile").Trim());
            var scores = WebSiteFixture.Get(client, "Home/DownloadHvrScorFile");
            // In the attribute name the hyphen becomes an underscore.
            Assert.Contains("\thvr:outFreqRelsvm_Outlier\t", scores);
            Assert.Contains("\tens:ensemble_Pos\t", scores);
            Assert.Contains("- hvr:outFreqRelsvm_Outlier\n", WebSiteFixture.Get(client, "Home/DownloadHvrVoteFile"));
            // the server-push reply when nothing changed
            Assert.Equal("[{\"ID\":" + (lastId + 1) + ",\"Cmd\":\"#NoCommand#\",\"Params\":\"\"}]", WebSiteFixture.Get(client, "Home/ServerPush?lastId=" + lastId));
        }

        [Fact]
        public void UploadedFileOnlyPreprocessedAndMissingDataEndEarly()
        {
            var client = WebSiteFixture.NewSession();
            // The file is uploaded and only preprocessed, so no heuristics run.
            Post(client, new Dictionary<string, string> { { "MinFrequency", "2" }, { "NGram", "2" }, { "OnlyPreprocess", "true" } }, MigMag);
            int lastId;
            var log = WebSiteFixture.PollToEnd(client, out lastId);
            Assert.Contains("File upload.txt uploaded!", log);
            Assert.Contains("Successfully finished preprocessing!", log);
            Assert.DoesNotContain("Calculating heuristics", log);
            // a bundled-file path outside the site's data folder is not read
            client = WebSiteFixture.NewSession();
            // A bundled-file path outside the data folder is treated as if no data was given.
            Post(client, new Dictionary<string, string> { { "LocalFile", "/etc/hostname" }, { "MinFrequency", "2" }, { "NGram", "2" } });
            Assert.Contains("No data! Either no file or empty file uploaded", WebSiteFixture.PollToEnd(client, out lastId));
            // A non-numeric MinFrequency fails model binding, and the page shows the message with
            // HTML-encoded quotes.
            var invalid = Post(client, new Dictionary<string, string> { { "MinFrequency", "abc" } }).Content.ReadAsStringAsync().Result;
            Assert.Contains("The value &#39;abc&#39; is not valid for MinFrequency.", invalid);
        }

        [Fact]
        public void RerunPreprocessOnlyEmptyOutliersAndUnreadableStyles()
        {
            var client = WebSiteFixture.NewSession();
            Post(client, new Dictionary<string, string> { { "LocalFile", MigMag }, { "MinFrequency", "2" }, { "NGram", "2" }, { "OnlyPreprocess", "true" } });
            int lastId;
            WebSiteFixture.PollToEnd(client, out lastId);
            // A preprocess-only run produces an empty outlier file.
            Assert.Equal("", WebSiteFixture.Get(client, "Home/DownloadOutlierFile"));
            var finished = WebSiteFixture.Get(client, "Home/Finished");
            // The finished page offers the bag-of-words download but none of the heuristic or
            // outlier downloads.
            Assert.Contains("Home/DownloadBowFile", finished);
            Assert.DoesNotContain("Home/DownloadHvr", finished);
            Assert.DoesNotContain("Home/DownloadOutliers", finished);
            // a second run without a new file processes the previous one again
            Post(client, new Dictionary<string, string> { { "MinFrequency", "2" }, { "NGram", "2" }, { "OnlyPreprocess", "true" } });
            Assert.Contains("File Documents.txt uploaded!", WebSiteFixture.PollToEnd(client, out lastId));

            // An unusable colour and an empty font size are saved without an error status.
            var settings = new FormUrlEncodedContent(new Dictionary<string, string> { { "Colors.BestColor1", "blue" }, { "BestFontSize", "" }, { "Submit", "Save" } });
            Assert.Equal(HttpStatusCode.OK, client.PostAsync("Home/DisplaySettingsSubmit", settings).Result.StatusCode);
            var page = WebSiteFixture.Get(client, "Home/DisplaySettings");
            Assert.Contains(".domain1 { background: #FFE4E1; }", page);
            // Because those values are unusable, the top step has no colour or size and only its
            // font weight; the second domain's styles keep a colour.
            Assert.Matches(@"\.n1s10 \{\s+font-weight: 700; \}", page);
            Assert.Contains(".n2s10 { color: #", page);
        }

        [Fact]
        public void UnknownPagesGiveTheErrorPage()
        {
            // This session follows redirects so that the error page's own status and content are
            // returned.
            var client = WebSiteFixture.NewSession(true);
            var missing = client.GetAsync("no/such/page").Result;
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains("The page '/no/such/page' does not exist.", missing.Content.ReadAsStringAsync().Result);
            Assert.Contains("CrossBee ranks the terms", WebSiteFixture.Get(client, "Documents"));
            // A fresh session with no run gets a notice on the finished page instead of results.
            Assert.Contains("No processing has run in this session", WebSiteFixture.Get(client, "Home/Finished"));
        }
    }
}
