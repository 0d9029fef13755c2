using System.Collections.Generic;

namespace BTermDiscovery
{
    /// <summary>
    /// One term found in a text: its preprocessed form and its place [StartIndex, EndIndex) in the original text.
    /// </summary>
    public class ParsedWord
    {
        public string Text;
        public int StartIndex;
        public int EndIndex;
    }

    /// <summary>
    /// One document of a domain with its terms and the html views the web application makes of it.
    /// </summary>
    public class DomainBow
    {
        public int id;
        public string stringId;
        public string text;
        public int domain;
        public string bowText;
        public List<ParsedWord> terms;
        public List<ParsedWord> termsHtml;
        public string html;
        public string htmlShort;
        public double[] quality;
    }

    /// <summary>
    /// The parsed documents with their domains and the vocabulary of their terms.
    /// </summary>
    public class ParsedDocList
    {
        public List<DomainBow> docs;
        public string[] domains;
        public Dictionary<int, string> idToTerm;
        public Dictionary<string, int> termToId;
        public HashSet<int>[] domainTermId;
        public VocabularyBuilder<string> vocBuilder;
    }

    /// <summary>
    /// Online databases the documents can be retrieved from.
    /// </summary>
    public enum QueryDB
    {
        PubMed,
        EPO
    }
}
