/*
 * Command-line driver that turns a compiled assembly into generated interface files. It reads an
 * interface type and an assembly path as positional arguments, plus help, split and file-mask
 * options, then loads the assembly and passes it to InterfaceFactory.Get. It writes each returned
 * key and content pair to a file whose name comes from the mask. Any parse, load or write problem
 * is printed to the console and ends the run early.
 */
using System;
using System.IO;
using System.Reflection;
using SmoothInterfaces;

namespace SmoothInterfaces
{
    internal class ConsoleEntryPoint
    {
        /// <summary>
        /// Positional arguments are &lt;interface_type&gt; &lt;assembly_dll_file&gt;, and the
        /// options come from Mono.Options.
        /// </summary>
        static void Main(string[] args)
        {
            // prepare lists of enum names and of output file extenstions
            var enums = Enum.GetNames(typeof (InterfaceTypes));
            // Each enum name goes on its own line with four leading spaces, so the help text lists
            // the supported interface types one per line.
            var enumNames = "";
            foreach (var name in enums)
                enumNames += "    " + name + Environment.NewLine;

            var errMsg = "Command line arguments not used correctly. Please see help using -h option.";
            var helpOutput =
                    @"Program generates interfaces of required types for the given assembly." + Environment.NewLine + Environment.NewLine +
                    @"Usage: SmoothInterfaces.exe <interface_type> <assembly_dll_file> [other_options]" + Environment.NewLine + 
                    @"Currently implemented interface types are:"+Environment.NewLine +
                    enumNames +
                    @"Available options:" + Environment.NewLine +
                    @"-h, --help, -?  :outputs this help" + Environment.NewLine +
                    @"-s, --split     :when multiple projects are produced, it splits them into separate files" + Environment.NewLine +
                    @"-m <filemask> --mask <filemask>" + Environment.NewLine +
                    @"                :generated outputs are being written to filemask formatted files like: '{0}_{2}.{1}'-->"+
                     " 'library_projectName.py' " + Environment.NewLine + Environment.NewLine;

            bool showHelp = false;
            bool splitPackages = false;
            string assemblyFile = null;
            InterfaceTypes? ifType = null;
            // Default mask: {0} is the first '|' part of a project key (name) and {1} is the
            // second (extension), so the key "library|py" becomes "library.py".
            var filemask = "{0}.{1}";
            bool filemaskdefined = false;

            // parse the command line arguments
            var p = new Mono.Options.OptionSet()
                .Add("h|?|help",   v => showHelp = v != null)
                .Add("s|split",    v => splitPackages = v!=null)
                .Add("m|mask=",    v => { filemask = v; filemaskdefined = true; } )
                ;
            // Options are consumed by the OptionSet; whatever is not matched comes back in order
            // as the positional arguments.
            var positionalArgs = p.Parse(args);

            // The split default adds the third key part as a suffix; a mask given with -m is kept
            // as is, even when splitting.
            if (!filemaskdefined && splitPackages)
                filemask = "{0}_{2}.{1}";

            // take the positional arguments
            if (positionalArgs.Count >= 2)
            {
                // The path is only taken when at least two positionals exist; any positional
                // arguments after the second are ignored.
                assemblyFile = positionalArgs[1];

                try
                {
                    // Matching ignores case, so "webservice" selects WebService; a failed parse
                    // leaves ifType null, and the check below reports that.
                    ifType = (InterfaceTypes) Enum.Parse(typeof (InterfaceTypes), positionalArgs[0], ignoreCase: true);
                }
                catch (Exception)
                { /*do nothing, skips to check-if-fail */ }
            }

            // handle command line arguments
            if (showHelp)
            {
                // Help is checked before validation, so -h prints usage even when the other
                // arguments are missing or invalid; the braces in the mask example are printed
                // literally because this string is not formatted.
                Console.WriteLine(helpOutput);
                return;
            }
            // A missing assembly path or an unparsed interface type prints the short error and
            // exits without loading anything.
            if ((assemblyFile == null) || (ifType == null) || (filemask == null))
            {
                Console.WriteLine(errMsg);
                return;
            }

            // Announce setup
            Console.WriteLine("Command line parameter successfully parsed. Proceeding with the following set:");
            Console.WriteLine("    Assembly file:    '{0}'", assemblyFile);
            Console.WriteLine("    Interface type:   {0}", ifType);
            Console.WriteLine("    Output file mask: '{0}'", filemask);
            Console.WriteLine("    Split projects:   {0}", splitPackages ? "yes":"no");


            // load the assembly
            Assembly assembly = null;
            try
            {
                // A load failure (bad path, not an assembly) is reported with its message and ends
                // the run.
                assembly = Assembly.LoadFrom(assemblyFile);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: Assembly file '{0}' could not be loaded. Provided reason: {1}", assemblyFile, e.Message);
                return;
            }
            Console.WriteLine("Assembly successfully loaded. Searching for SmoothInterfaces attributes, parsing assembly and generating code.");

            // do main job: produce interface projects from assembly file
            var ifProjects = InterfaceFactory.Get(ifType.Value, assembly, splitPackages);


            // write them all to files
            foreach (var ifProject in ifProjects)
            {
                // variables: {type}, {format}, {name}
                var keys = ifProject.Key.Split('|');
                // Missing key parts become empty strings; for example, "library|py" with the split
                // mask "{0}_{2}.{1}" gives "library_.py".
                var name = String.Format(filemask,
                         keys.Length>0?keys[0]:"",
                         keys.Length>1?keys[1]:"",
                         keys.Length>2?keys[2]:""
                         );
                try
                {
                    bool sameSilently = false;
                    // Any read failure, such as the file not existing yet, is swallowed and leaves
                    // sameSilently false, so the file gets written.
                    try
                    {
                        if ((File.ReadAllText(name) == ifProject.Value)) sameSilently = true;
                    }
                    catch { }

                    if (sameSilently)
                        Console.WriteLine("    File not written as exactly same file ({0} bytes) already exists at '{1}'.", new FileInfo(name).Length, name);
                    else
                    {
                        // CreateText overwrites an existing file, and the using block flushes and
                        // closes it before its size is read below.
                        using (var file = File.CreateText(name))
                            file.Write(ifProject.Value);
                        Console.WriteLine("    Written {0} bytes to the output file '{1}'.", new FileInfo(name).Length, name);
                    }
                        
                }
                catch (Exception e)
                {
                    // The first failed write stops the loop, so later projects are not written and
                    // the success message is skipped.
                    Console.WriteLine("    Error: Creation or write to file '{0}' failed. Provided reason: {1}", name, e.Message);
                    return;
                }
            }

            Console.WriteLine("SmoothInterfaces interface generation successfully finished.");
        }
    }
    
}
