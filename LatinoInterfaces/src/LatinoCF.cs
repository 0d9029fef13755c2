/*
 * Exposes Latino text-mining operations as workflow widgets: the IntfService, IntfMethod,
 * IntfInput and IntfOutput attributes on this static partial class describe each widget, its ports
 * and its parameters, and the method bodies do the work. The helpers turn Latino objects into
 * Base64 strings (optionally GZip compressed) and back, parse enums with a fallback, build integer
 * ranges and flatten hierarchies. The corpus methods load an annotated document corpus from a
 * file, a string or XML, extract plain text per document, and read, add, compute or filter
 * document features. Methods that change features work on a clone and return it, so the input
 * corpus is left as it was, and the Split method fills two new corpora. Widgets marked
 * OnlyDeclaration have bodies that throw on any call, so they serve only as declarations. No
 * fields are shared; every method is static and depends only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Latino;
using Latino.Model;
using Latino.TextMining;
using Latino.Workflows.TextMining;

namespace LatinoInterfaces
{
    using SmoothInterfaces.Attributes;

    using Category;
    using DocumentCorpus = Latino.Workflows.TextMining.DocumentCorpus;

    [IntfService("aafc7d49-19c4-4365-825f-88bb832c0132", Package = "latino")]
    public static partial class LatinoCF
    {
        #region Helper Services
        /// <summary>
        /// Any exception from Enum.Parse gives the fallback: a null, empty or unknown name, or a
        /// TEnumType that is not an enum. The match is case-sensitive, so with members A and B, "a"
        /// returns the fallback. A numeric string such as "5" parses to that value even when no
        /// member has it.
        /// </summary>
        public static TEnumType ParseEnum<TEnumType>(string value, TEnumType fallback)
        {
            try
            {
                return (TEnumType)Enum.Parse(typeof(TEnumType), value);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Serializes the supplied ISerializable Latino object to a GZip compressed Base64 encoded string.
        /// </summary>
        /// <param name="obj">ISerializable object to be serialized.</param>
        /// <returns>GZip compressed Base64 encoded string representation of the serialized object.</returns>
        public static string Save(ISerializable obj)
        {
            // Compression is on by default, so text from this overload must be read with
            // Load(string) or Load(string, true).
            return Save(obj, true);
        }
        /// <summary>
        /// Serializes the supplied ISerializable Latino object to a GZip compressed Base64 encoded string.
        /// </summary>
        /// <param name="obj">ISerializable object to be serialized.</param>
        /// <param name="compress">True if compression is to be used. False if compression shouldn't be used.</param>
        /// <returns>GZip compressed Base64 encoded string representation of the serialized object.</returns>
        public static string Save(ISerializable obj, bool compress)
        {
            // The memory stream collects the bytes that become the Base64 text; when compressing,
            // serialization goes through a GZip layer that writes into it.
            MemoryStream ms = new MemoryStream();
            BinarySerializer bs;
            if (compress)
            {
                // leaveOpen is true so that closing the GZip stream later flushes its data and
                // trailer without disposing the memory stream, which must stay usable for ToArray.
                GZipStream gs = new GZipStream(ms, CompressionMode.Compress, true);
                bs = new BinarySerializer(gs);
            }
            else
            {
                bs = new BinarySerializer(ms);
            }
            bs.WriteObject(obj);
            if (compress)
            {
                // Closing the serializer's stream (the GZip layer) is what completes the
                // compressed data; reading the memory stream before this would give incomplete
                // GZip output.
                bs.Stream.Close();
            }
            // ToArray copies the whole buffer regardless of the stream position, so no rewind is
            // needed.
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Deserializes the supplied GZip compressed Base64 encoded string into an ISerializable Latino object.
        /// </summary>
        /// <param name="orgString">GZip compressed Base64 encoded string representation of a serialized ISerializable object.</param>
        /// <returns>ISerializable Latino object.</returns>
        public static ISerializable Load(string orgString)
        {
            // Pairs with Save(obj), which compresses, so the default here decompresses.
            return Load(orgString, true);
        }
        /// <summary>
        /// Deserializes the supplied GZip compressed Base64 encoded string into an ISerializable Latino object.
        /// </summary>
        /// <param name="orgString">GZip compressed Base64 encoded string representation of a serialized ISerializable object.</param>
        /// <param name="compress">True if compression is used. False if compression isn't used.</param>
        /// <returns>ISerializable Latino object.</returns>
        public static ISerializable Load(string orgString, bool compress)
        {
            // Malformed Base64 makes FromBase64String throw a FormatException before any
            // deserializing starts.
            byte[] bytes = Convert.FromBase64String(orgString);

            MemoryStream ms = new MemoryStream(bytes);

            BinarySerializer bs;
            if (compress)
            {
                // The compress flag must match the one used by Save; a mismatch feeds GZip data to
                // the serializer raw, or raw data to the GZip decoder.
                GZipStream gs = new GZipStream(ms, CompressionMode.Decompress, true);
                bs = new BinarySerializer(gs);
            }
            else
            {
                bs = new BinarySerializer(ms);
            }

            // The result is typed only as ISerializable, so callers cast it to the concrete Latino
            // type they expect.
            return bs.ReadObject<ISerializable>();
        }

        /// <summary>
        /// Thin widget wrapper: the flattening itself is done by HierObjectProcessor and its result
        /// is returned unchanged.
        /// </summary>
        [IntfInput("data", "#in1", "data", "obj", ParamType = ParamType.NoParameter, Order = 1, Required = true)]
        [IntfOutput("flatData", "#out1", "flatData", "obj", Order = 1)]
        [IntfMethod("1d9f109e-8490-4c98-8957-4b0f698ce1bd", typeof(Helpers), "Flatten String Hierarchy", "flatten_string_hierarchy_image.png", Order = 4)]
        public static List<string> FlattenObjectToStringArray(object data)
        {
            return HierObjectProcessor.FlattenObjectToStringArray(data);
        }
        #endregion

        #region Data visualization
        #region PYTHON
        /// <summary>
        /// Declaration-only widget with OnlyDeclaration set; the attributes carry the show_table
        /// action and view name, while the C# body throws on every call.
        /// </summary>
        [IntfMethod("bb74ec59-dba8-461b-ae66-de35a5c3fdea", typeof(Helpers), "Display Table", "table_view_image.png", Action = "show_table", OnlyDeclaration = true, VisualizationView = "show_table", Order = 3)]
        [IntfInput("tbl", "#in1", "Table", "tbl", ParamType = ParamType.NoParameter, Required = true, Order = 1)]
        public static void ShowTable_PYTHON(dynamic tbl)
        {
            throw new Exception("This function should not be called. It is only a function declaration placeholder!");
        }
        #endregion

        #endregion

        #region Generate lists

        /// <summary>
        /// With the default parameters (start 0, stop 10, step 1) the result is 0 through 10,
        /// eleven values, because stop is inclusive.
        /// </summary>
        [IntfMethod("f7d78342-9aea-4e01-b46b-8d20631ee5bf", typeof(Helpers), "Generate Integer Range", "range_create_integers_image.png", Order = 5)]
        [IntfInput("start", "#in1", "Start", "int", ParamType = ParamType.Parameter, Required = true, Default = 0, Parameter = true, Order = 1)]
        [IntfInput("stop", "#in2", "Stop", "int", ParamType = ParamType.Parameter, Required = true, Default = 10, Parameter = true, Order = 2)]
        [IntfInput("step", "#in3", "Step", "int", ParamType = ParamType.Parameter, Required = true, Default = 1, Parameter = true, Order = 3)]
        [IntfOutput("range", "#out1", "Range", "lst", Order = 1)]
        public static List<int> GenerateIntegerRange(int start, int stop, int step)
        {
            List<int> intList = new List<int>();

            // Stop is inclusive. For example, start 0, stop 10, step 3 gives 0, 3, 6, 9, and stop
            // 9 gives the same list. If start is greater than stop, the list is empty. A step of
            // zero or less would never reach stop, so it is refused.
            if (step <= 0)
                throw new ArgumentOutOfRangeException("step", "Step must be greater than zero.");
            // Each pass adds step to the current value and stops once it exceeds stop, so the last
            // element is the largest start + k*step that is not above stop.
            for (var curInt = start; curInt <= stop; curInt = curInt + step)
                intList.Add(curInt);

            return intList;
        }

        #endregion

        #region Python Utils
        #region PYTHON
        /// <summary>
        /// Declaration-only Python widget: the multi input is exposed to the snippet as in1 to inN
        /// and the snippet must assign out1; the C# body throws on every call and the int[]
        /// parameter type is not used.
        /// </summary>
        [
            IntfMethod("b6164644-ff14-4f8f-bdee-ca55da77b57c", typeof(Helpers), "Python Snippet", "python_snippet_image.png",
                Description =
                "Runs python snippet. " +
                "You can use variable which is provided on the input by the name \"in1\" .. \"inN\". " +
                "Whatever you want to otput needs to be asigned to the variable \"out1\" before the code is terminated",
                OnlyDeclaration = true, Action = "python_snippet", Order = 6),
            IntfInput("in", "#in1", "in", "in", Multi = true, ParamType = ParamType.NoParameter, Required = false, Order = 1, Description="input can be accesed as variable \"in1\" .. \"inN\" inside the code"),
            IntfInput(
                "pycode", "#in2", "Python Snippet Code", "py", ParamType = ParamType.Multiline, Required = true,
                Parameter = true, Default = "# This is the Python Code Snippet where you can modify the data however is needed.\r\n" +
                                            "# Varaible \"in1\" .. \"inN\" contains whatever you connected to the input port\r\n" +
                                            "# Whatever is assigned to the variable \"out1\" will be transfered to the output port.\r\n\r\n" +
                                            "out1 = in1", Order=2,
                Description = "Input can be accesed as variable \"in1\" .. \"inN\" inside the code " +
                "and output can be accesed/assigned as variable \"out1\" inside the code."),
            IntfOutput("out", "#out1", "out", "out", Order = 1, Description= "output can be accesed/assigned as variable \"out1\" inside the code")
        ]
        public static void PythonSnippet_PYTHON(int[] @in, string pycode)
        {
            throw new Exception("This function should not be called. It is only a function declaration placeholder!");
        }
        #endregion
        #endregion

        #region Split Objects

        #region PYTHON

        /// <summary>
        /// Declaration-only widget with the split_object action; the attribute parameter takes a
        /// leading dot to pick an object attribute, and the C# body throws on every call.
        /// </summary>
        [IntfMethod("4ae60fcc-ae3a-4609-9ec1-a7724d5ac0c4", typeof(Helpers), "Split Object", "object_split_image.png", Action = "split_object", OnlyDeclaration = true, Order = 7)]
        [IntfInput("object", "#in1", "object", "obj", ParamType = ParamType.NoParameter, Required = true, Order = 1)]
        [IntfInput("attribute", "#in2", "Object Modifier", "atr", ParamType = ParamType.Parameter, Required = true, Order = 2, Parameter = true, Description = "if one wants to extract object's attributes, leading dot should be used.")]      
        [IntfOutput("object", "#out1", "object", "obj", Order = 1)]
        public static void SplitObject_PYTHON(dynamic @object, string attribute)
        {
            throw new Exception("This function should not be called. It is only a function declaration placeholder!");
        }

        #endregion

        #endregion

        #region Load / Save ADC
        /// <summary>
        /// Loads Annotated Document Corpus from file where one document one line layout is assumed.
        /// </summary>
        /// <param name="file">The name of the file</param>
        /// <param name="tabSeparatedTitle">Title represents text before the first tabular.</param>
        /// <param name="leadingLabels">First words in a line with "!" are interpreted as labels.</param>
        /// <returns>Annotated Document Corpus</returns>
        [
            IntfMethod("60e1a6ee-1d9f-4ae6-a5a9-fd06d30d4348", typeof(DataInOut.Latino), "Load Document Corpus From File", "load_adc_from_file_image.png", Order = 4,
                Description = "This widges processes raw text file and loads the texts into ADC (Annotated Document Corpus) structure. The input file contains one document per line - the whole line represents text from the body of a document. " +
                "In case lines contain more document properties (i.e.: ids, titles, labels,...) than other widgets should be used to load ADC structure."),
            IntfInput(
                "file", "#in1", "Raw Text File", "fil", ParamType = ParamType.NoParameter, Required = false,
                Description = "Input Text File: Contains one document per line - the whole line represents text from the body of a document.", Order = 1),
            IntfInput("tabSeparatedTitle", "#in2", "Text before the first tabulator [/t] represents the title of a document",
                "bol", ParamType= ParamType.Bool, Required=true, Parameter = true, Default=false, Order=2),
            IntfInput("leadingLabels", "#in3", "First words in a line (after optional title) with preceding exclamation (!) present labels",
                "bol", ParamType= ParamType.Bool, Required=true, Parameter = true, Default=false, Order=3),
            IntfOutput("adc", "#out1", "Annotated Document Corpus", "adc", Order = 1)
        ]
        public static DocumentCorpus LoadADC(string file, bool tabSeparatedTitle, bool leadingLabels)
        {
            // Each line of the file becomes one document; title and label parsing according to the
            // two flags is left to the DocumentCorpus constructor.
            string[] lines = File.ReadAllLines(file);
            // The corpus gets the file name without its directory and the file's creation time,
            // formatted by ToString in the current culture, as its two descriptive strings.
            return new DocumentCorpus(lines, Path.GetFileName(file), new FileInfo(file).CreationTime.ToString(), tabSeparatedTitle, leadingLabels);
        }

        /// <summary>
        /// Loads Annotated Document Corpus from plain string.
        /// </summary>
        /// <param name="plainString">Text string. Lines are interpreted as documents.</param>
        /// <param name="tabSeparatedTitle">Title represents text before the first tabular.</param>
        /// <param name="leadingLabels">First words in a line with "!" are interpreted as labels.</param>
        /// <returns>Annotated Document Corpus</returns>
        [
            IntfMethod("c35c429d-9d4b-40c4-b699-b7dee25f97a3", typeof(DataInOut.Latino), "Load Document Corpus From String", "load_adc_from_file_image.png", Order = 5,
                Description = "This widges processes raw text file and loads the texts into ADC (Annotated Document Corpus) structure. The input file contains one document per line - the whole line represents text from the body of a document. " +
                "In case lines contain more document properties (i.e.: ids, titles, labels,...) than other widgets should be used to load ADC structure."),
            IntfInput(
                "plainString", "#in1", "String", "str", ParamType = ParamType.Multiline, Required = true,
                Description = "Input Text String: Contains one document per line - the whole line represents text from the body of a document.", Order = 1),
            IntfInput("tabSeparatedTitle", "#in2", "Text before the first tabulator [/t] represents the title of a document",
                "bol", ParamType= ParamType.Bool, Required=true, Parameter = true, Default=false, Order=2),
            IntfInput("leadingLabels", "#in3", "First words in a line (after optional title) with preceding exclamation (!) present labels",
                "bol", ParamType= ParamType.Bool, Required=true, Parameter = true, Default=false, Order=3),
            IntfOutput("adc", "#out1", "Annotated Document Corpus", "adc", Order = 1)
        ]
        public static DocumentCorpus LoadADCFromString(string plainString, bool tabSeparatedTitle, bool leadingLabels)
        {
            // "\r\n" is listed before "\n" so a Windows line break is cut once, not twice;
            // StringSplitOptions.None keeps empty lines, so "a\r\nb\n" gives "a", "b" and a final
            // empty line, and a lone "\r" does not split.
            string[] lines = plainString.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // A string has no file name or creation time, so the fixed texts "string" and
            // "unknown" fill those places.
            return new DocumentCorpus(lines, "string", "unknown", tabSeparatedTitle, leadingLabels);
        }

        /// <summary>
        /// Serialization is left wholly to the corpus; LoadADCFromXml is the reverse step.
        /// </summary>
        [
            IntfMethod("aa63a521-88c5-42c3-a85e-87c0be6288d5", typeof(DataInOut.Latino), "Convert Corpus to XML String", "adc_to_xml_image.png", Order = 1),
            IntfInput("adc", "#in1", "Annotated Document Corpus", "adc", ParamType = ParamType.NoParameter, Required = true, Order = 1),
            IntfOutput("string", "#out1", "XML String", "xml", Order = 1)
        ]
        public static string SaveADCToXml(DocumentCorpus adc)
        {
            return adc.GetXml();
        }

        /// <summary>
        /// Inverse of SaveADCToXml; parsing and any error on bad XML come from
        /// DocumentCorpus.LoadFromXml.
        /// </summary>
        [
            IntfMethod("136d957e-57e1-47da-a6f6-05423d5abb9e", typeof(DataInOut.Latino), "Convert XML String to Corpus", "xml_to_adc_image.png", Order = 2),
            IntfInput("xml", "#in1", "XML String", "xml", ParamType = ParamType.NoParameter, Required = true, Order = 1),
            IntfOutput("adc", "#out1", "Annotated Document Corpus", "adc", Order = 1)
        ]
        public static DocumentCorpus LoadADCFromXml(string xml)
        {
            return DocumentCorpus.LoadFromXml(xml);
        }

        /// <summary>
        /// Extract text from annotated documents within annotated corpus.
        /// </summary>
        /// <param name="adc">Annotated document corpus</param>
        /// <param name="elementAnnotation">Token annotation defined feature condition on tokens</param>
        /// <param name="delimiter">The delimiter for tokens concatenation</param>
        /// <param name="includeDocId">True if function output must include identifier for each document</param>
        /// <returns>List of strings for each document</returns>
        [
            IntfMethod("54f29d7e-a8a6-4cbb-a042-8cdf89328a2b", typeof(DataInOut.Latino), "Get Plain Texts", "adc_to_text_image.png", Order = 3),
            IntfInput("adc", "#in1", "Annotated Document Corpus", "adc", ParamType = ParamType.Parameter, Required = true, Order = 1),
            IntfInput("elementAnnotation", "#in2", "Token Annotation", "str", ParamType = ParamType.NoParameter, Required = true, Default = "TextBlock", Parameter = true, Order = 2),
            IntfInput("elementFeatureConditions", "#in3", "Feature Condition", "str", ParamType = ParamType.Parameter, Required = false, Parameter = true, Description =
            "Condition which tokens to include based on their features.\r\n"+
            "Format examples:\r\n"+
                "-Feature1 (don't include tokens with Feature1 set ta any value)\r\n"+
                "-Feature1=Value1 (don't include tokens with Feature1 set to the value Value1)\r\n"+
                "-Feature1 +Feature2 (don't include tokens with Feature1 set unless it has also Feature2 set)\r\n"+
                "-Feature1=Value1 +Feature2 (don't include tokens with Feature1 set to Value1 unless it has also Feature2 set to any value)...",
                Order = 3),
            IntfInput("delimiter", "#in4", "Delimiter for token concatenation", "str", ParamType = ParamType.Parameter, Required = true, Parameter = true, Order = 4),
            IntfInput("includeDocId", "#in5", "Include Document Identifier", "bol", ParamType = ParamType.Bool, Required = true, Parameter = true, Order = 5),
            IntfOutput("strings", "#out1", "Texts", "str", Order = 1)
        ]
        public static dynamic GetDocStrings(DocumentCorpus adc, string elementAnnotation, string elementFeatureConditions, string delimiter, bool includeDocId)
        {
            // Only documents whose contentType feature is "Text" get text; the others yield an
            // empty string but still keep their place in the array.
            string[] docStrings = GetDocStrings(adc, elementAnnotation, elementFeatureConditions, delimiter, "contentType", "Text");
            if (includeDocId)
            {
                // Indexing docStrings by i works because the overload below returns one entry per
                // document in corpus order; Add throws on two documents with the same Name, and a
                // null Name also throws.
                Dictionary<string, string> retDict = new Dictionary<string, string>();
                for (var i = 0; i < adc.Documents.Count; i++)
                {
                    retDict.Add(adc.Documents[i].Name, docStrings[i]);
                }
                return retDict;
            }
            else
                return new List<string>(docStrings);
        }

        /// <summary>
        /// Returns exactly one entry per document, in corpus order. A document whose
        /// documentFeature value differs from documentFeatureValue yields an empty string. The
        /// comparison is an ordinal string ==, so a missing feature matches only if
        /// GetFeatureValue's result equals the expected value.
        /// </summary>
        public static string[] GetDocStrings(DocumentCorpus adc, string elementAnnotation, string elementFeatureConditions, string delimiter, string documentFeature, string documentFeatureValue)
        {
            // Collects exactly one string per document, so positions in the result match positions
            // in adc.Documents.
            ArrayList<string> docStrings = new ArrayList<string>();
            // The service is built once from the annotation name and feature conditions and reused
            // for every document and block.
            TextBlockAnnotationService annotationService = new TextBlockAnnotationService(elementAnnotation, elementFeatureConditions);
            foreach (Document document in adc.Documents)
            {
                StringBuilder sb = new StringBuilder();
                string featureValue = document.Features.GetFeatureValue(documentFeature);
                // Documents whose feature value does not match skip block collection but still
                // reach the Add below with an empty builder.
                if (featureValue == documentFeatureValue)
                {
                    TextBlock[] blocks = document.GetAnnotatedBlocks(annotationService.Annotation);
                    foreach (TextBlock block in blocks)
                    {
                        // A null text means the service left this block out, so it contributes
                        // neither text nor a delimiter.
                        string text = annotationService.GetText(block);
                        if (text != null)
                        {
                            // The delimiter goes only between included texts: texts "a", null, "b"
                            // with delimiter " " give "a b".
                            if (sb.Length > 0)
                                sb.Append(delimiter);
                            sb.Append(text);
                        }
                    }
                }
                docStrings.Add(sb.ToString());
            }
            return docStrings.ToArray();
        }
        #endregion

        #region Features
        [
            IntfMethod("ec9955a3-263b-49b4-a0ca-b62598962b76", typeof(Category.DocumentCorpus.Latino), "Extract Feature", "adc_extract_feature_image.png", Order = 3),
            IntfInput("adc", "#in1", "Annotated Document Corpus", "adc", ParamType = ParamType.NoParameter, Required = true, Order = 1),
            IntfInput("featureName", "#in2", "Extracted Feature Name", "str", ParamType = ParamType.Parameter, Required = true, Parameter = true, Order = 2),
            IntfOutput("strings", "#out1", "List of Extracted Features", "str", Order = 1)
        ]
        public static List<string> ExtractDocumentsFeatures(DocumentCorpus adc, string featureName)
        {
            // One value per document in corpus order, whatever GetFeatureValue returns for
            // documents that lack the feature.
            List<string> featureValues = new List<string>();
            foreach (Document document in adc.Documents)
            {
                featureValues.Add(document.Features.GetFeatureValue(featureName));
            }
            return featureValues;
        }

        [
            IntfMethod("cbae1835-bbea-43f2-b698-dc02ba106462", typeof(Category.DocumentCorpus.Latino), "Add Feature", "adc_add_feature_image.png", Order = 4),
            IntfInput("adc", "#in1", "Annotated Document Corpus", "adc", ParamType = ParamType.NoParameter, Required = true, Order = 1),
            IntfInput("featureValues", "#in2", "Feature Values (Array of Labels)", "str", ParamType = ParamType.NoParameter, Required = true, Order = 2),
            IntfInput("featureName", "#in3", "New Feature Name", "str", ParamType = ParamType.Parameter, Required = true, Default = "feature", Parameter = true, Order = 3),
            IntfInput("featureValuePrefix", "#in4", "New Feature Value Prefix", "str", ParamType = ParamType.Parameter, Required = false, Parameter = true, Order = 4),
            IntfOutput("adc", "#out1", "Annotated Document Corpus", "adc", Order = 1)
        ]
        public static DocumentCorpus AddDocumentsFeatures(DocumentCorpus adc, List<string> featureValues, string featureName, string featureValuePrefix)
        {
            // Features are set on a clone, so the input corpus keeps its features and the returned
            // corpus carries the new one.
            DocumentCorpus clonedAdc = adc.Clone();
            int counter = 0;
            foreach (Document document in clonedAdc.Documents)
            {
                // Values are matched to documents by position; with fewer values than documents
                // the remaining documents get no feature, and extra values are ignored.
                if (counter >= featureValues.Count)
                {
                    break;
                }
                // A null prefix concatenates as an empty string; prefix "lbl_" and value "pos"
                // give "lbl_pos". The counter moves on only after its value is used as the index.
                document.Features.SetFeatureValue(featureName, featureValuePrefix + featureValues[counter++]);
            }
            return clonedAdc;
        }

        [
            IntfMethod("fc9ccfaa-a2a9-4aad-a975-3e32c86f3477", typeof(Category.DocumentCorpus.Latino), "Add Computed Feature", "adc_add_feature_image.png", Order = 5),
            IntfInput("adc", "#in1", "Annotated Document Corpus", "adc", ParamType = ParamType.NoParameter, Required = true, Order = 1),
            IntfInput("featureName", "#in2", "New Feature Name", "str", ParamType = ParamType.Parameter, Required = true, Default = "feature", Parameter = true, Order = 2),
            IntfInput("featureComputataion", "#in3", "New Feature Computataion", "str", ParamType = ParamType.Parameter, Required = true, Parameter = true, Default = "{feature2:name}{feature3}, {feature1:value}", Order = 3),
            IntfInput("featureSpec", "#in4", "Old Features Specification", "str", ParamType = ParamType.Parameter, Required = true, Parameter = true, Default = "feature1, feature2", Order = 4,
                Description = "Comma separated list of names of old features used in the 'New Feature Computataion'."),
            IntfOutput("adc", "#out1", "Annotated Document Corpus", "adc", Order = 1)
        ]
        public static DocumentCorpus AddComputedFeatures(DocumentCorpus adc, string featureName, string featureComputataion, string featureSpec)
        {
            // Rewrites named placeholders such as {feature1:value} into numbered ones for
            // string.Format and then fills them per document. Worked example with the defaults:
            // spec "feature1, feature2" and computation "{feature2:name}{feature3},
            // {feature1:value}" become "{1}{feature3}, {0}", with index 0 reading feature1:value
            // and index 1 reading feature2:name. The leftover {feature3}, not named in the spec,
            // makes string.Format fail and the catch below reports it.
            DocumentCorpus clonedAdc = adc.Clone();
            // Key is the feature name plus its modifier as written in the computation; value is
            // the bare feature name and the placeholder index, given in order of first match, 0,
            // 1, 2 and so on.
            Dictionary<string, Tuple<string, int>> orderedFeatureSpec = new Dictionary<string, Tuple<string, int>>();
            string[] featureNames = featureSpec.Split(',');
            // The spec is split on commas; blank entries are dropped and the names trimmed, so "
            // feature2" becomes "feature2".
            foreach (string feature in featureNames.Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => name.Trim()))
            {
                // ":name" and ":value" are tried before the bare name so that their braced forms
                // are replaced first; the bare name is tested only against what remains. Contains
                // checks without braces while Replace uses them, so a name inside a longer one,
                // such as feature1 inside {feature10}, can take an index whose placeholder is
                // never written; string.Format then simply ignores that argument.
                foreach (string modifier in new string[] { ":name", ":value", "" })
                {
                    string featureModifier = feature + modifier;
                    if (!orderedFeatureSpec.ContainsKey(featureModifier) && featureComputataion.Contains(featureModifier))
                    {
                        orderedFeatureSpec[featureModifier] = new Tuple<string, int>(feature, orderedFeatureSpec.Count);
                        featureComputataion = featureComputataion.Replace("{" + featureModifier + "}", "{" + orderedFeatureSpec[featureModifier].Item2 + "}");
                    }
                }
            }
            // Sorting by index puts each lookup at the array position equal to its placeholder
            // number.
            var orderedKVPs = orderedFeatureSpec.OrderBy(kvp => kvp.Value.Item2).Select(kvp => new KeyValuePair<string, string>(kvp.Key, kvp.Value.Item1)).ToList();
            foreach (Document document in clonedAdc.Documents)
            {
                var args = orderedKVPs.Select(kvp =>
                {
                    // Every lookup reads either name:name or name:value, so a bare {feature1}
                    // reads the feature named feature1:value.
                    return document.Features.GetFeatureValue(kvp.Value + ":" + (kvp.Key.EndsWith(":name") ? "name" : "value"));
                }).ToArray();
                string featureValue;
                try
                {
                    // Any other brace in the computation is read as a format item, so literal
                    // braces must be written doubled, as {{ and }}.
                    featureValue = string.Format(featureComputataion, args);
                }
                catch
                {
                    // The message shows the computation after renumbering, so remaining
                    // unconverted or malformed placeholders can be seen in it.
                    throw new Exception(string.Format("Seems that your specification of the feature computataion does not mach the specification of feature names. Feature computaation was converted to '{0}' which is not a valid replecement string. Please correct and try again.", featureComputataion));
                }
                document.Features.SetFeatureValue(featureName, featureValue);
            }
            return clonedAdc;
        }

        [
            IntfMethod("a708874c-9ad2-45d6-9657-5fb3dd095688", typeof(Category.DocumentCorpus.Latino), "Split", "adc_split_image.png", Order = 7),
            IntfInput("adc", "#in1", "Annotated Document Corpus", "adc", ParamType = ParamType.NoParameter, Required = true, Order = 1),
            IntfInput("featureCondition", "#in2", "Feature Condition", "str", ParamType = ParamType.Parameter, Required = true, Parameter = true, Order = 2),
            IntfInput("discardFilteredOut", "#in3", "Discard The Rest (The Filtered Out)", "bol", ParamType = ParamType.Bool, Required = true, Parameter = true, Default = false, Order = 3),
            IntfOutput("adcFiltered", "#out1", "Filtered Annotated Document Corpus", "adc", Order = 1),
            IntfOutput("adcRest", "#out2", "The Rest of Annotated Document Corpus", "adc", Order = 2)
        ]
        public static Dictionary<string, object> SplitDocumentsByFeatureValue(DocumentCorpus adc, string featureCondition, bool discardFilteredOut)
        {
            // Passed to FeatureConditionsFail unchanged for every document; nothing in this method
            // sets it to true.
            bool negativeInitCondition = false;
            DocumentCorpus adcFiltered = new DocumentCorpus();
            // When the rest is discarded no second corpus is made, and the returned dictionary
            // then holds null under "adcRest".
            DocumentCorpus adcRest = discardFilteredOut ? null : new DocumentCorpus();
            // Corpus-level features are copied to both outputs, so each result keeps the input
            // corpus's features.
            foreach (var feature in adc.Features)
            {
                adcFiltered.Features.SetFeatureValue(feature.Key, feature.Value);
                if (!discardFilteredOut)
                    adcRest.Features.SetFeatureValue(feature.Key, feature.Value);
            }
            // The condition text is parsed once and the same parsed conditions are checked against
            // each document.
            var conditions = TextBlockAnnotationService.GetFeatureConditionsDict(featureCondition);
            // Documents added to the outputs come from GetWritableCopy().DeepClone(), not from
            // adc.Documents itself.
            foreach (Document document in adc.Documents.GetWritableCopy().DeepClone())
            {
                // A document that does not fail the conditions goes to the filtered corpus; the
                // others go to the rest or, when discarding, are dropped.
                if (!TextBlockAnnotationService.FeatureConditionsFail(conditions, document.Features, negativeInitCondition))
                    adcFiltered.AddDocument(document);
                else if (!discardFilteredOut)
                    adcRest.AddDocument(document);
            }
            // The dictionary keys match the names of the two IntfOutput ports, adcFiltered and
            // adcRest.
            return new Dictionary<string, object>() { { "adcFiltered", adcFiltered }, { "adcRest", adcRest } };
        }
        #endregion
    }
    
}
