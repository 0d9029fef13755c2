/*
 * Tests the text explorer model. TextExplorerModelHelper, built from a connection string, fills
 * tag clouds, document clouds, not-found lists and an optional term-and-document space for the
 * first DomainNum domains. TextExplorerBinder builds that model from posted form fields. The
 * binder is driven through minimal fake request and context classes that supply only the Form
 * collection. The class sits in the web collection, so its database tests do not run in parallel
 * with the retrieval tests.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using BTermServices.Models;
using Xunit;

namespace Tests
{
    /// <summary>The text explorer against the SQL Server stand-in, which the web site's start script starts.</summary>
    [Collection("web")]
    public class TextExplorerTests
    {
        /// <summary>
        /// Only Form is overridden, so any other request member the binder reached would throw from
        /// the base class.
        /// </summary>
        class FakeRequest : HttpRequestBase
        {
            readonly NameValueCollection form;
            public FakeRequest(NameValueCollection form) { this.form = form; }
            public override NameValueCollection Form { get { return form; } }
        }

        class FakeContext : HttpContextBase
        {
            readonly HttpRequestBase request;
            public FakeContext(NameValueCollection form) { request = new FakeRequest(form); }
            public override HttpRequestBase Request { get { return request; } }
        }

        // the site's connection string (Web.config)
        const string Pubmed = "Data Source = localhost; Initial Catalog = Pubmed; User Id = sa; Password = YOUR_PASSWORD;";

        /// <summary>
        /// Binds with empty route data and a fresh binding context, so the model can come only from
        /// the form fields.
        /// </summary>
        static TextExplorerModel Bind(NameValueCollection form)
        {
            var context = new ControllerContext(new FakeContext(form), new RouteData(), new EmptyController());
            return (TextExplorerModel)new TextExplorerBinder().BindModel(context, new ModelBindingContext());
        }

        class EmptyController : Controller { }

        static DomainModel Domain(string keywords, string docIds, bool visible)
        {
            return new DomainModel(0) { Keywords = keywords, DocIds = docIds, DetailVisible = visible };
        }

        [Fact]
        public void CloudsSpaceAndDocumentsFromTheDatabase()
        {
            var helper = new TextExplorerModelHelper(Pubmed);
            var model = new TextExplorerModel { DomainNum = 2 };
            model.Domains.Add(Domain("migraine nothingword", "21000102, 99", true));
            model.Domains.Add(Domain("magnesium", "", true));
            helper.ProcessModel(model);
            // Keywords and ids that the database lacks are reported back. A domain with nothing
            // missing gets null rather than an empty string.
            Assert.Equal("nothingword", model.Domains[0].KeywordsNotFound);
            Assert.Equal("99", model.Domains[0].DocIdsNotFound);
            Assert.Null(model.Domains[1].KeywordsNotFound);
            Assert.Contains("platelet", model.Domains[0].TagCloud.Words.Keys);
            // The document cloud is keyed by document id.
            Assert.Equal("21000102", model.Domains[0].DocCloud.Words.Keys.First());
            Assert.Contains("magnesium", model.Domains[1].TagCloud.Words.Keys);
            // No space is built unless ExploreSpace is set.
            Assert.Null(model.Space);

            model.ExploreSpace = true;
            helper.ProcessModel(model);
            Assert.True(model.SpaceExplored);
            // Terms take the index of their domain as color, and importance stays within 1..7.
            Assert.Equal(new[] { 0, 1 }, model.Space.Terms.Select(t => t.Color).Distinct().OrderBy(c => c));
            Assert.Contains(model.Space.Docs, d => d.Id == "21000102" && d.Color == 0);
            Assert.All(model.Space.Terms, t => Assert.InRange(t.Importance, 1, 7));
            Assert.Equal("Serotonin and migraine", helper.GetDocument(21000103).Title);
            // A missing id gives a document whose text is a message instead of null or an
            // exception.
            Assert.Equal("A document with given identifier does not exist!", helper.GetDocument(5).Text);
            // the given connection string is the one used
            Assert.ThrowsAny<Exception>(() => new TextExplorerModelHelper("Data Source = 127.0.0.1,1; Initial Catalog = Pubmed; User Id = sa; Password = x; Connect Timeout = 3").GetDocument(21000103));
        }

        [Fact]
        public void BinderReadsTheDomainsOfTheForm()
        {
            // Fields are named Domain_{index}_{property}. DomainNum 2 limits reading to indexes 0
            // and 1, so Domain_3 is ignored. A missing DetailVisible reads as false, and FormId
            // equals the index.
            var model = Bind(new NameValueCollection {
                { "DomainNum", "2" }, { "ExploreSpace", "true" },
                { "Domain_0_Keywords", "a b" }, { "Domain_0_DocIds", "1" }, { "Domain_0_KeywordsTextAreaHight", "3" }, { "Domain_0_DocIdsTextAreaHight", "2" }, { "Domain_0_DetailVisible", "true" },
                { "Domain_1_Keywords", "c" }, { "Domain_1_DocIds", "" }, { "Domain_1_KeywordsTextAreaHight", "4" }, { "Domain_1_DocIdsTextAreaHight", "5" },
                { "Domain_3_Keywords", "skipped" } });
            Assert.Equal(2, model.DomainNum);
            Assert.True(model.ExploreSpace);
            Assert.Equal(new[] { "a b", "c" }, model.Domains.Select(d => d.Keywords));
            Assert.Equal(new[] { true, false }, model.Domains.Select(d => d.DetailVisible));
            Assert.Equal(4, model.Domains[1].KeywordsTextAreaHight);
            Assert.Equal(1, model.Domains[1].FormId);
            // A non-numeric DomainNum yields no domains.
            Assert.Empty(Bind(new NameValueCollection { { "DomainNum", "x" } }).Domains);
        }

        [Fact]
        public void ProcessModelHidesDomainsBeyondTheNumberAndExploringHidesDetails()
        {
            var helper = new TextExplorerModelHelper(Pubmed);
            var model = new TextExplorerModel { DomainNum = 3 };
            model.Domains.Add(Domain("", "", false));
            // Processing pads Domains up to DomainNum with visible domains. Empty keywords produce
            // no tag cloud.
            helper.ProcessModel(model);
            Assert.Equal(3, model.Domains.Count);
            Assert.All(model.Domains, d => Assert.False(d.Hidden));
            Assert.Null(model.Domains[0].TagCloud);
            model.DomainNum = 1;
            model.Domains[1].DetailVisible = true;
            // Lowering DomainNum hides the extra domains instead of removing them, and hiding also
            // clears DetailVisible.
            helper.ProcessModel(model);
            Assert.True(model.Domains[1].Hidden);
            Assert.False(model.Domains[1].DetailVisible);
            Assert.False(model.Domains[0].Hidden);
            model.Domains[0].DetailVisible = true;
            model.ExploreSpace = true;
            // Exploring the space closes every detail view and resets ExploreSpace to false, while
            // Space stays set.
            helper.ProcessModel(model);
            Assert.False(model.Domains[0].DetailVisible);
            Assert.False(model.ExploreSpace);
            Assert.NotNull(model.Space);
        }
    }
}
