// Stand-in for the LATINO library (namespace Latino.Workflows.TextMining): the annotated document
// corpus, its documents, features and text blocks, with only the members the parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Latino.Workflows.TextMining
{
    public class Features : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> mFeatures = new Dictionary<string, string>();

        public string GetFeatureValue(string name)
        {
            string value;
            return name != null && mFeatures.TryGetValue(name, out value) ? value : null;
        }

        public void SetFeatureValue(string name, string value) { mFeatures[name] = value; }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return mFeatures.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal XElement ToXml()
        {
            return new XElement("Features", mFeatures.Select(f => new XElement("Feature", new XAttribute("name", f.Key), new XAttribute("value", f.Value ?? ""))));
        }

        internal void FromXml(XElement features)
        {
            if (features != null)
                foreach (var f in features.Elements("Feature")) mFeatures[(string)f.Attribute("name")] = (string)f.Attribute("value");
        }
    }

    /// <summary>A span of a document's text covered by one annotation.</summary>
    public class TextBlock
    {
        public TextBlock(string text, int spanStart, int spanEnd, Features features)
        {
            Text = text; SpanStart = spanStart; SpanEnd = spanEnd; Features = features;
        }
        public string Text { get; }
        public int SpanStart { get; }
        public int SpanEnd { get; }
        public Features Features { get; }
    }

    public class Document : ICloneable
    {
        public Document(string name, string text)
        {
            Name = name;
            Text = text ?? "";
            Features.SetFeatureValue("contentType", "Text");
        }

        public string Name { get; set; }
        public string Text { get; }
        public Features Features { get; } = new Features();

        /// <summary>Blocks of the given annotation; each document has one "TextBlock" annotation over its whole text, with the document's features.</summary>
        public TextBlock[] GetAnnotatedBlocks(string annotation)
        {
            // Any other annotation name gives an empty array, because this stub keeps no list of
            // annotations; a LATINO Document returns the blocks of whatever annotations were added
            // to it.
            return annotation == "TextBlock" ? new[] { new TextBlock(Text, 0, Text.Length, Features) } : new TextBlock[0];
        }

        public object Clone()
        {
            var doc = new Document(Name, Text);
            foreach (var f in Features) doc.Features.SetFeatureValue(f.Key, f.Value);
            return doc;
        }
    }

    public class DocumentCorpus
    {
        private readonly ArrayList<Document> mDocuments = new ArrayList<Document>();

        public DocumentCorpus() { }

        /// <summary>
        /// One document per line: an optional title before the first tab, leading "!label" words as
        /// labels (the "labels" feature), the rest as text.
        /// </summary>
        public DocumentCorpus(string[] lines, string source, string timestamp, bool tabSeparatedTitle, bool leadingLabels)
        {
            Features.SetFeatureValue("source", source);
            Features.SetFeatureValue("timestamp", timestamp);
            foreach (var line in lines)
            {
                string title = null, text = line;
                int tab = text.IndexOf('\t');
                if (tabSeparatedTitle && tab >= 0) { title = text.Substring(0, tab); text = text.Substring(tab + 1); }
                var labels = new List<string>();
                if (leadingLabels)
                {
                    var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    labels.AddRange(words.TakeWhile(w => w.StartsWith("!") && w.Length > 1).Select(w => w.Substring(1)));
                    text = string.Join(" ", words.Skip(labels.Count));
                }
                var doc = new Document(title ?? "Document" + (mDocuments.Count + 1), text);
                if (labels.Count > 0) doc.Features.SetFeatureValue("labels", string.Join(" ", labels));
                mDocuments.Add(doc);
            }
        }

        public Features Features { get; } = new Features();

        public ArrayList<Document>.ReadOnly Documents { get { return new ArrayList<Document>.ReadOnly(mDocuments); } }

        public void AddDocument(Document document) { mDocuments.Add(document); }

        public DocumentCorpus Clone()
        {
            var corpus = new DocumentCorpus();
            foreach (var f in Features) corpus.Features.SetFeatureValue(f.Key, f.Value);
            foreach (var doc in mDocuments) corpus.AddDocument((Document)doc.Clone());
            return corpus;
        }

        public string GetXml()
        {
            return new XElement("DocumentCorpus", Features.ToXml(),
                new XElement("Documents", mDocuments.Select(d => new XElement("Document", new XAttribute("name", d.Name), d.Features.ToXml(), new XElement("Text", d.Text))))).ToString();
        }

        public static DocumentCorpus LoadFromXml(string xml)
        {
            var root = XElement.Parse(xml);
            var corpus = new DocumentCorpus();
            corpus.Features.FromXml(root.Element("Features"));
            foreach (var d in root.Element("Documents").Elements("Document"))
            {
                var doc = new Document((string)d.Attribute("name"), (string)d.Element("Text"));
                doc.Features.FromXml(d.Element("Features"));
                corpus.AddDocument(doc);
            }
            return corpus;
        }
    }
}
