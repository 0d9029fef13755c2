// Stand-in for the PubMed e-utilities SOAP service: a SOAP 1.1 server on 127.0.0.1 that answers the two
// operations the project's clients call (eSearch, eFetch) from a small article file ("PMID<TAB>title<TAB>abstract").
//   PubMedStandIn.exe <port> [articles file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PubMedStandIn
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace ESearch = "http://www.ncbi.nlm.nih.gov/soap/eutils/esearch";
        static readonly XNamespace EFetch = "http://www.ncbi.nlm.nih.gov/soap/eutils/efetch_pubmed";

        class Article { public string Pmid, Title, Abstract; public HashSet<string> Words; }

        static HashSet<string> Words(string text)
        {
            return new HashSet<string>(Regex.Matches(text.ToLowerInvariant(), "[a-z0-9]+").Cast<Match>().Select(m => m.Value));
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8095;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "articles.txt");
            var articles = File.ReadAllLines(file).Select(line => line.Split('\t')).Where(p => p.Length == 3)
                .Select(p => new Article { Pmid = p[0], Title = p[1], Abstract = p[2], Words = Words(p[1] + " " + p[2]) }).ToList();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("PubMed stand-in serving {0} articles on http://127.0.0.1:{1}/", articles.Count, port);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    XElement request = XDocument.Load(context.Request.InputStream).Descendants(Soap + "Body").Single().Elements().First();
                    Func<string, string> field = name => request.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value).FirstOrDefault();
                    XElement result;
                    if (request.DescendantsAndSelf().Any(e => e.Name.LocalName == "eSearchRequest"))
                    {
                        var termWords = Words(field("term") ?? "");
                        // Unlike PubMed's own search, a match here needs every lower-cased word of
                        // the term to occur in the title or abstract, and an empty term finds
                        // nothing.
                        var found = articles.Where(a => termWords.Count > 0 && termWords.All(a.Words.Contains)).ToList();
                        int start, max;
                        if (!int.TryParse(field("RetStart"), out start)) start = 0;
                        if (!int.TryParse(field("RetMax"), out max)) max = 20;
                        result = new XElement(request.Name.Namespace + "eSearchResult",
                            new XElement(ESearch + "Count", found.Count),
                            new XElement(ESearch + "IdList", found.Skip(start).Take(max).Select(a => new XElement(ESearch + "Id", a.Pmid))));
                    }
                    else
                    {
                        // Unlike a real PubMed record, each fetched article carries only its PMID,
                        // title and abstract, with no authors, journal or other fields.
                        var ids = new HashSet<string>((field("id") ?? "").Split(',').Select(id => id.Trim()));
                        result = new XElement(request.Name.Namespace + "eFetchResult", new XElement(EFetch + "PubmedArticleSet",
                            articles.Where(a => ids.Contains(a.Pmid)).Select(a => new XElement(EFetch + "PubmedArticle",
                                new XElement(EFetch + "MedlineCitation",
                                    new XElement(EFetch + "PMID", a.Pmid),
                                    new XElement(EFetch + "Article",
                                        new XElement(EFetch + "ArticleTitle", a.Title),
                                        new XElement(EFetch + "Abstract", new XElement(EFetch + "AbstractText", a.Abstract))))))));
                    }
                    Reply(context, 200, new XElement(Soap + "Envelope", new XElement(Soap + "Body", result)));
                }
                catch (Exception e)
                {
                    Reply(context, 500, new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                        new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message)))));
                }
            }
        }

        static void Reply(HttpListenerContext context, int status, XElement envelope)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), envelope).ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
