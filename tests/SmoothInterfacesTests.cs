/*
 * Tests SmoothInterfaces, which turns widget attributes in an assembly into generated files, both
 * through its executable under mono and through AssemblyParser directly. TestTop, UidlessParent
 * and TestWidgets are annotated fixtures in this test assembly, so running the tool on Tests.dll
 * or parsing this assembly sees them. Other tests run the tool on the CrossBee and Latino
 * interface assemblies. Each command test works in a fresh temporary directory and inspects what
 * was written there: a JSON package description, a Python library or a C# wrapper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using SmoothInterfaces;
using SmoothInterfaces.Attributes;
using SmoothInterfaces.ParseNodes;
using Xunit;

namespace Tests
{
    [IntfTopCategory]
    public class TestTop : IntfCategory
    {
        public TestTop() { Uid = "test-top"; Name = "Test"; }
        /// <summary>
        /// Sub is nested in TestTop, and Add's widget is placed in it through its uid starting with
        /// '#'.
        /// </summary>
        public class Sub : IntfCategory { public Sub() { Uid = "#sub"; Name = "Sub"; } }
    }

    /// <summary>
    /// Used only by building a Category over it directly in the parse test.
    /// </summary>
    public class UidlessParent : IntfCategory
    {
        public class First : IntfCategory { }
        public class Second : IntfCategory { }
    }

    /// <summary>
    /// Add carries full attributes except for its third parameter b, which falls back to defaults.
    /// Split and Echo share Add's pkgA_add action, which produces the suffixed collisions. Echo
    /// moves to pkgB, so splitting by package writes two files. Show is declaration-only and does
    /// not appear in the Python output.
    /// </summary>
    [IntfService("test-service", Package = "pkgA")]
    public class TestWidgets
    {
        [IntfMethod("w1", typeof(TestTop.Sub), "Add")]
        [IntfInput("a", "#in1", "A", "int", Parameter = true, ParamType = ParamType.String, Default = 1)]
        [IntfInput("mode", "#in2", "Mode", "md", ParamType = ParamType.SelectBox, SelectBoxValues = new[] { "Plus | plus both | #opt0", "Minus | minus | #opt1" })]
        [IntfOutput("sumValue", "#out1", "Sum")]
        public static int Add(int a, string mode, int b) { return mode == "Minus" ? a - b : a + b; }

        [IntfMethod("w2", typeof(TestTop), Action = "pkgA_add")]
        public static Dictionary<string, object> Split(string text) { return null; }

        [IntfMethod("w3", typeof(TestTop), Action = "pkgA_add", Package = "pkgB")]
        public static string Echo(string text) { return text; }

        [IntfMethod("w4", typeof(TestTop), OnlyDeclaration = true)]
        public static void Show(object o) { }
    }

    public class SmoothInterfacesTests
    {
        /// <summary>
        /// All paths resolve next to the test assembly, so the tool and interface assemblies must
        /// sit in the test output directory.
        /// </summary>
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmoothInterfaces.exe");
        static readonly string Dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.dll");
        static readonly string CrossBeeDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrossBeeInterfaces.dll");
        static readonly string LatinoDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LatinoInterfaces.dll");

        /// <summary>
        /// Runs the tool under mono in dir and returns its standard output. Output is read to the
        /// end before WaitForExit, so a full pipe cannot stall the child. Standard error is not
        /// captured.
        /// </summary>
        static string Run(string dir, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args))
            { WorkingDirectory = dir, RedirectStandardOutput = true, UseShellExecute = false };
            using (var p = Process.Start(psi)) { var o = p.StandardOutput.ReadToEnd(); p.WaitForExit(); return o; }
        }

        static string TempDir()
        {
            // A GUID-based name keeps each test's output files apart.
            var d = Path.Combine(Path.GetTempPath(), "si" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        [Fact]
        public void ClowdFlowsJsonWritesValidJsonWithEveryElement()
        {
            var dir = TempDir();
            Run(dir, "ClowdFlowsJson", LatinoDll);
            // package_data.json is one array of records, each with model and fields entries. The
            // count for each model must match the parsed tree's categories, methods, inputs and
            // outputs.
            var items = (object[])new JavaScriptSerializer().DeserializeObject(File.ReadAllText(Path.Combine(dir, "package_data.json")));
            var models = items.Select(i => (string)((Dictionary<string, object>)i)["model"]).ToList();
            var tree = AssemblyParser.Parse(typeof(LatinoInterfaces.LatinoCF).Assembly, null);
            Assert.Equal(tree.AllCategories.Count, models.Count(m => m == "workflows.category"));
            Assert.Equal(tree.AllMethods.Count, models.Count(m => m == "workflows.abstractwidget"));
            Assert.Equal(tree.AllInputs.Count, models.Count(m => m == "workflows.abstractinput"));
            Assert.Equal(tree.AllOutputs.Count, models.Count(m => m == "workflows.abstractoutput"));
            Assert.Contains(items, i => (string)((Dictionary<string, object>)((Dictionary<string, object>)i)["fields"])["name"] == "Display Table");
        }

        [Fact]
        public void ClowdFlowsPyWritesOneFunctionPerCallableWidget()
        {
            var dir = TempDir();
            Run(dir, "ClowdFlowsPy", Dll);
            var py = File.ReadAllText(Path.Combine(dir, "library.py"));
            // The function is named after the action. Arguments become underscore-prefixed locals,
            // the call goes through WsDefTestWidgets, and the camel-case output sumValue becomes
            // the key sum_value.
            Assert.Contains("def pkgA_add_1(input_dict):", py);
            Assert.Contains("    execResult = WsDefTestWidgets.Add(_a, _mode, _b)\n", py);
            Assert.Contains("    outputDict['sum_value'] = execResult\n", py);
            Assert.DoesNotContain("Show", py);
        }

        [Fact]
        public void ClowdFlowsWritesBothFiles()
        {
            var dir = TempDir();
            Run(dir, "clowdflows", CrossBeeDll);
            var json = File.ReadAllText(Path.Combine(dir, "package_data.json"));
            var py = File.ReadAllText(Path.Combine(dir, "library.py"));
            // Every IntfMethod of CrossBeeIntf must appear by uid in the JSON and as a call in the
            // Python file.
            foreach (var method in typeof(CrossBeeInterfaces.CrossBeeIntf).GetMethods().Where(m => m.GetCustomAttributes(typeof(IntfMethodAttribute), false).Any()))
            {
                Assert.Contains(((IntfMethodAttribute)method.GetCustomAttributes(typeof(IntfMethodAttribute), false)[0]).Uid, json);
                Assert.Contains("WsDefCrossBeeIntf." + method.Name + "(", py);
            }
            Assert.Contains("\"name\": \"Evaluation\"", json);
        }

        [Fact]
        public void WebServiceWritesWrapperWithoutDeclarations()
        {
            var dir = TempDir();
            Run(dir, "WebService", LatinoDll);
            var cs = File.ReadAllText(Path.Combine(dir, "webservice.cs"));
            Assert.Contains("public static class WsDefLatinoCF", cs);
            // Parameter and return types are written with their full names.
            Assert.Contains("public static System.Collections.Generic.List<System.Int32> GenerateIntegerRange(System.Int32 start, System.Int32 stop, System.Int32 step) {", cs);
            Assert.DoesNotContain("ShowTable_PYTHON", cs);
        }

        [Fact]
        public void OptionsSplitMaskHelpAndErrors()
        {
            var dir = TempDir();
            // -s writes one file per package. -m takes a name mask whose {0} and {1} receive the
            // base name and the extension.
            Run(dir, "WebService", Dll, "-s");
            Assert.True(File.Exists(Path.Combine(dir, "webservice_pkgA.cs")));
            Assert.True(File.Exists(Path.Combine(dir, "webservice_pkgB.cs")));
            Run(dir, "WebService", Dll, "-m", "out-{0}.{1}.txt");
            Assert.True(File.Exists(Path.Combine(dir, "out-webservice.cs.txt")));
            Assert.Contains("Usage: SmoothInterfaces.exe", Run(dir, "-h"));
            // An unknown output type and a missing assembly path both print the same usage error.
            Assert.Contains("Command line arguments not used correctly", Run(dir, "NoSuchType", Dll));
            Assert.Contains("Command line arguments not used correctly", Run(dir, "WebService"));
        }

        [Fact]
        public void ParseRulesUidsIdsCollisionsAndDefaults()
        {
            var tree = AssemblyParser.Parse(typeof(TestWidgets).Assembly, null);
            var add = tree.AllMethods.Single(m => m.MethodInfo.Name == "Add");
            // relative uids are combined with the parent's uid, absolute ones stay
            Assert.Equal("w1", add.Uid);
            // A '#' uid is changed by combining it with the parent's uid. Parsing again yields the
            // same value, so generated uids are repeatable.
            Assert.NotEqual("#in1", add.Inputs[0].Uid);
            Assert.Equal(add.Inputs[0].Uid, AssemblyParser.Parse(typeof(TestWidgets).Assembly, null).AllMethods.Single(m => m.MethodInfo.Name == "Add").Inputs[0].Uid);
            // Input ids are unique across the whole tree.
            Assert.Equal(tree.AllInputs.Count, tree.AllInputs.Select(i => i.Id).Distinct().Count());
            // action name collisions get suffixes
            var actions = tree.AllMethods.Select(m => m.Data.Action).ToList();
            Assert.Contains("pkgA_add_1", actions);
            Assert.Contains("pkgA_add_2", actions);
            Assert.Contains("pkgA_add_3", actions);
            // defaults of an input without attribute and of an output without attribute
            var b = add.Inputs[2];
            Assert.Equal("B", b.Data.Name);
            Assert.Equal("b", b.Data.Variable);
            Assert.Equal(3, b.Data.Order);
            Assert.Equal("Plus", add.Inputs[1].Options[0].Data.Name);
            // Each option points back to the input that owns it.
            Assert.Same(add.Inputs[1], add.Inputs[1].Options[0].Parent);
            var echoOut = tree.AllMethods.Single(m => m.MethodInfo.Name == "Echo").Outputs.Single();
            // An output without an attribute takes its name from the return type and uses the
            // variable "out".
            Assert.Equal("String", echoOut.Data.Name);
            Assert.Equal("out", echoOut.Data.Variable);
            // A void method has no outputs.
            Assert.Empty(tree.AllMethods.Single(m => m.MethodInfo.Name == "Show").Outputs);
            // sibling categories without a Uid get different generated ones
            var subs = new Category(new UidlessParent(), "img.png").SubCategories;
            Assert.NotEqual(subs[0].Uid, subs[1].Uid);
        }
    }
}
