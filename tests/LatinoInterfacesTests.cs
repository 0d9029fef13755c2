/*
 * Checks the LatinoCF document-corpus widgets on a three-document text. Each line holds a name, a
 * tab, !-prefixed labels and then the body. The tests load the corpus from a file, a string and
 * XML, read labels and text blocks under feature conditions, and add, compute and split by
 * document features. They also evaluate conditions directly and cover the integer range,
 * flattening and binary save/load helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Latino;
using Latino.Workflows.TextMining;
using LatinoInterfaces;
using Xunit;

namespace Tests
{
    public class LatinoInterfacesTests
    {
        const string Text = "T1\t!sport !news Team won.\nT2\t!politics Vote held.\nT3\t!sport Club lost.";

        [Fact]
        public void CorpusLoadsFromFileAndStringAndGivesPlainTexts()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, Text);
            // With both flags on, the corpus source is just the file name, and labels are read
            // from the ! words and joined by a space.
            var adc = LatinoCF.LoadADC(file, true, true);
            Assert.Equal(Path.GetFileName(file), adc.Features.GetFeatureValue("source"));
            Assert.Equal(new[] { "sport news", "politics", "sport" }, LatinoCF.ExtractDocumentsFeatures(adc, "labels"));
            // With both flags off, the whole line, including name and labels, stays in the text
            // block.
            var plain = LatinoCF.LoadADCFromString(Text, false, false);
            Assert.Equal("T1\t!sport !news Team won.", ((List<string>)LatinoCF.GetDocStrings(plain, "TextBlock", null, " ", false))[0]);
            // The condition empties T2's text instead of dropping the document, so T2 keeps its
            // key with "". The true flag gives a dictionary keyed by document name, where the text
            // block now holds only the body.
            var withIds = (Dictionary<string, string>)LatinoCF.GetDocStrings(adc, "TextBlock", "-labels=politics", "|", true);
            Assert.Equal(new[] { "T1", "T2", "T3" }, withIds.Keys.ToArray());
            Assert.Equal("Team won.", withIds["T1"]);
            Assert.Equal("", withIds["T2"]);
            var back = LatinoCF.LoadADCFromXml(LatinoCF.SaveADCToXml(adc));
            // Saving the reloaded corpus reproduces the same XML.
            Assert.Equal(LatinoCF.SaveADCToXml(adc), LatinoCF.SaveADCToXml(back));
            // An empty condition string filters nothing.
            Assert.Equal("Club lost.", ((List<string>)LatinoCF.GetDocStrings(back, "TextBlock", "", " ", false))[2]);
        }

        [Fact]
        public void FeaturesAreExtractedAddedComputedAndSplit()
        {
            var adc = LatinoCF.LoadADCFromString(Text, true, true);
            // Values are prefixed with g_ and assigned to documents in order. T3, which has no
            // value, gets no feature, and the input corpus itself is left unchanged.
            var added = LatinoCF.AddDocumentsFeatures(adc, new List<string> { "a", "b" }, "grp:value", "g_");
            Assert.Equal(new[] { "g_a", "g_b", null }, LatinoCF.ExtractDocumentsFeatures(added, "grp:value"));
            Assert.Null(adc.Documents[0].Features.GetFeatureValue("grp:value"));
            added = LatinoCF.AddDocumentsFeatures(added, new List<string> { "x", "y", "z" }, "grp:name", "");
            // For T1, {grp} resolves to the same value as {grp:value}, g_a, and {grp:name}
            // resolves to x.
            var computed = LatinoCF.AddComputedFeatures(added, "out", "{grp:name}={grp}/{grp:value}", "grp");
            Assert.Equal("x=g_a/g_a", computed.Documents[0].Features.GetFeatureValue("out"));
            // A placeholder the group does not supply is rejected. The message shows the template
            // after {grp} became {0}.
            var e = Assert.Throws<Exception>(() => LatinoCF.AddComputedFeatures(added, "out", "{grp} {other}", "grp"));
            Assert.Contains("converted to '{0} {other}'", e.Message);
            // T2 lacks the sport label. T1 has it but also has grp:value g_a, so the plus
            // condition overrides the minus and T1 passes. T3 goes to the rest, which keeps the
            // corpus-level source feature.
            var split = LatinoCF.SplitDocumentsByFeatureValue(computed, "-labels=sport +grp:value=g_a", false);
            Assert.Equal(new[] { "T1", "T2" }, ((DocumentCorpus)split["adcFiltered"]).Documents.Select(d => d.Name));
            Assert.Equal(new[] { "T3" }, ((DocumentCorpus)split["adcRest"]).Documents.Select(d => d.Name));
            Assert.Equal("string", ((DocumentCorpus)split["adcRest"]).Features.GetFeatureValue("source"));
            // With the true flag, no rest corpus is returned.
            Assert.Null(LatinoCF.SplitDocumentsByFeatureValue(computed, "-labels", true)["adcRest"]);
        }

        [Fact]
        public void FeatureConditions()
        {
            var features = new Features();
            features.SetFeatureValue("F", "V");
            // Reports whether the condition string excludes a feature set holding only F=V.
            Func<string, bool> fails = c => TextBlockAnnotationService.FeatureConditionsFail(TextBlockAnnotationService.GetFeatureConditionsDict(c), features, false);
            // A bare minus excludes any value, "-F=W" excludes only W, and an absent feature never
            // trips a minus. A matching plus overrides a failing minus, while a plus for an absent
            // feature does not.
            Assert.True(fails("-F"));
            Assert.True(fails("-F=V"));
            Assert.False(fails("-F=W"));
            Assert.False(fails("-G"));
            Assert.False(fails("-F +F"));
            Assert.True(fails("-F +G"));
            // With the last argument true, "+G" alone fails for features without G.
            Assert.True(TextBlockAnnotationService.FeatureConditionsFail(TextBlockAnnotationService.GetFeatureConditionsDict("+G"), features, true));
        }

        [Fact]
        public void HelpersRangeFlattenSaveAndLoad()
        {
            // The stop value is exclusive. A start past the stop gives an empty list, and a step
            // of 0 throws ArgumentOutOfRangeException.
            Assert.Equal(new[] { 0, 3, 6, 9 }, LatinoCF.GenerateIntegerRange(0, 10, 3));
            Assert.Empty(LatinoCF.GenerateIntegerRange(5, 1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => LatinoCF.GenerateIntegerRange(0, 10, 0));
            // Nested lists and dictionary values are flattened in order into one string array.
            Assert.Equal(new[] { "a", "b", "c", "d" }, LatinoCF.FlattenObjectToStringArray(new object[] { "a", new List<string> { "b" }, new Dictionary<string, object> { { "k", new[] { "c", "d" } } } }));
            var vec = new SparseVector<double>(new[] { new IdxDat<double>(2, 1.5) });
            foreach (var compress in new[] { true, false })
            {
                // Each compression setting round-trips when Load is given the same flag as Save.
                var back = (SparseVector<double>)LatinoCF.Load(LatinoCF.Save(vec, compress), compress);
                Assert.Equal(1.5, back[2]);
            }
            Assert.Equal(1.5, ((SparseVector<double>)LatinoCF.Load(LatinoCF.Save(vec)))[2]);
        }
    }
}
