/*
 * Collects the settings for one processing run. These are a starting point, an uploaded or local
 * file, and a label, query, database, limit, cache flag and keyword for each of two domains. It
 * also holds three outlier sets with heuristic names and flags, b-term and stopword text, and
 * preprocessing options such as minimum frequency, n-gram size, stemmer and heuristic names. The
 * constructor supplies defaults so an unbound instance starts in a usable state.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace BTermServices.Models
{
    public class SimpleModel
    {
        /// <summary>
        /// Empty is the first member and so has value 0, making it the default even without the
        /// constructor's explicit assignment.
        /// </summary>
        public enum StartingPoint { Empty, MigMag, AutCal, Last }
        public StartingPoint StartPoint { get; set; }

        /// <summary>
        /// HttpPostedFileBase comes from System.Web, tying this property to ASP.NET request
        /// handling; LocalFile is a separate string.
        /// </summary>
        public HttpPostedFileBase PostedFile { get; set; }
        public string LocalFile { get; set; }

        public string Domain1Label { get; set; }
        public string Domain2Label { get; set; }
        public string Domain1Query { get; set; }
        public string Domain2Query { get; set; }
        public string Domain1DB { get; set; }
        public string Domain2DB { get; set; }
        public int Domain1Limit { get; set; }
        public int Domain2Limit { get; set; }
        public bool Domain1UseCached { get; set; }
        public bool Domain2UseCached { get; set; }
        public bool UseDatabases { get; set; }
        public string Domain1Keyword { get; set; }
        public string Domain2Keyword { get; set; }

        public bool percInOutlyerExt1 { get; set; }
        public bool percInOutlyerExt2 { get; set; }
        public bool percInOutlyerExt3 { get; set; }
        public string OutlierSet1 { get; set; }
        public string OutlierSet2 { get; set; }
        public string OutlierSet3 { get; set; }
        public string OutlierHeurisicName1 { get; set; }
        public string OutlierHeurisicName2 { get; set; }
        public string OutlierHeurisicName3 { get; set; }

        public string Bterms { get; set; }
        public string Stopwords { get; set; }
        public bool StopwordsNgrams { get; set; }
        public string SubmitStartAll { get; set; }

        public int MinFrequency { get; set; }
        public int NGram { get; set; }
        public bool ApperMin1EveryDomain { get; set; }
        public bool NoMin1EveryDomainForPreproc { get; set; }
        public bool PenalizeNotAppearMin1EveryDomain { get; set; }
        public string Stemmer { get; set; }
        public bool OnlyPreprocess { get; set; }
        public string[] Heuristics { get; set; }

        /// <summary>
        /// Defaults are a limit of 1000 per domain, cached data on, databases off, the "lemmatizer"
        /// stemmer, minimum frequency 2, NGram 3, ApperMin1EveryDomain true and
        /// NoMin1EveryDomainForPreproc false.
        /// </summary>
        public SimpleModel()
        {
            // Properties not assigned here keep C# defaults: the percInOutlyerExt flags,
            // StopwordsNgrams, PenalizeNotAppearMin1EveryDomain and OnlyPreprocess are false,
            // while strings and Heuristics stay null.
            this.StartPoint = StartingPoint.Empty;
            this.Domain1Limit = 1000;
            this.Domain2Limit = 1000;
            this.Domain1UseCached = true;
            this.Domain2UseCached = true;
            this.UseDatabases = false;
            this.Stemmer = "lemmatizer";
            this.MinFrequency = 2;
            this.NGram = 3;
            this.ApperMin1EveryDomain = true;
            this.NoMin1EveryDomainForPreproc = false;
            // Bterms and LocalFile are set to null explicitly, matching their default.
            this.Bterms = null;
            this.LocalFile = null;
        }
    }
}
