using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using SmoothInterfaces.Attributes;
using SmoothInterfaces.ParseNodes;
using SmoothInterfaces.Formatters;

namespace SmoothInterfaces
{
	public static class AssemblyParser
	{
		#region PACKAGE LIFETIME: The Compile format uses package system
		/// <summary>
		/// Parses the calling assembly, using the loaded formatter.
		/// </summary>
		/// <param name="parseTreeFormatterDict"></param>
		/// <param name="splitPackages">Only put in "true" for Compile format, which puts all parse trees in a dictionary.</param>
		/// <returns>Dictionary of Package Name to Parsed Output string</returns>
		public static Dictionary<string, string> ParseAndFormat(Dictionary<string, IParseTreeFormatter> parseTreeFormatterDict, bool splitPackages = false)
		{
			// Refers to the assembly of the method that called this overload.
			return ParseAndFormat(Assembly.GetCallingAssembly(), parseTreeFormatterDict, splitPackages);
		}
		/// <summary>
		/// Parses the given assembly, using the loaded formatter.
		/// </summary>
		/// <param name="parseTreeFormatterDict"></param>
		/// <param name="splitPackages">Only put in "true" for Compile format, which puts all parse trees in a dictionary.</param>
		/// <returns>Dictionary of (Format Key + Package Name) to Parsed Output string</returns>
		public static Dictionary<string, string> ParseAndFormat(Assembly assembly, Dictionary<string, IParseTreeFormatter> parseTreeFormatterDict, bool splitPackages = false)
		{
			//Add packages.
			var dict = new Dictionary<string, string>();
			if (splitPackages)
			{
				var parseTreeDict = Parse(assembly);
				// Keys take the form "formatterKey|packageName".
				foreach (var parseTreeFormatterPair in parseTreeFormatterDict)
					foreach (var parseTreePair in parseTreeDict)
						dict[parseTreeFormatterPair.Key + "|" + parseTreePair.Key] = parseTreeFormatterPair.Value.Format(parseTreePair.Value);
			}

			//If there's only a General, or no packages, then so that the Directory Name doesn't get an underscore, don't include the package name.
			if (!splitPackages || dict.Count == 0)
			{
				var parseTree = Parse(assembly, null);
				foreach (var parseTreeFormatterPair in parseTreeFormatterDict)
					dict[parseTreeFormatterPair.Key] = parseTreeFormatterPair.Value.Format(parseTree);
			}

			return dict;
		}
		
		/// <summary>
		/// Applies to the Compile format: Loops through and parses an assembly for every package name.
		/// </summary>
		public static Dictionary<string, ParseTree> Parse(Assembly assembly)
		{
			var dict = new Dictionary<string, ParseTree>();

			var packages = GetAllPackageNames(assembly);
			foreach (var package in packages)
				dict[package] = Parse(assembly, package);
			return dict;
		}

		public static string[] GetAllPackageNames(Assembly assembly)
		{
			var packages = new Dictionary<string, bool>();
			foreach (var type in assembly.GetTypes())
			{
				if (type.GetCustomAttributes(typeof(IntfServiceAttribute), false).Length > 0)
				{
					var intfServiceAttrib = (IntfServiceAttribute)type.GetCustomAttributes(typeof(IntfServiceAttribute), false)[0];
					
					// GetMethods returns public methods, including inherited ones. With
					// GenerateAllMethods set, inherited ones also contribute packages.
					foreach (var method in type.GetMethods())
					{
						//Get the method package attribute, otherwise go with the default for this class.
						if (intfServiceAttrib.GenerateAllMethods || method.GetCustomAttributes(typeof(IntfMethodAttribute), false).Length > 0)
						{
							var methodAttribs = method.GetCustomAttributes(typeof(IntfMethodAttribute), false);
							var intfMethodAtrib = methodAttribs.Length > 0 ? (IntfMethodAttribute)methodAttribs[0] : null;
							string package = null;
							// The package comes from the method attribute, then from the service
							// attribute, then from the type name.
							if (intfMethodAtrib == null || string.IsNullOrEmpty(intfMethodAtrib.Package))
								if (string.IsNullOrEmpty(intfServiceAttrib.Package))
									package = type.Name;
								else
									package = intfServiceAttrib.Package;
							else
								package = intfMethodAtrib.Package;
							if (!packages.ContainsKey(package))
							{
								packages[package] = true;
							}
						}
					}
				}
			}
			var array = new string[packages.Keys.Count];
			packages.Keys.CopyTo(array, 0);
			return array;
		}
		#endregion

		/// <summary>
		/// Parses an assembly, creates a parse tree that contains all interfaces within.
		/// </summary>
		public static ParseTree Parse(Assembly assembly, string package)
		{
			var topCats = FindTopCategoryInAssembly(assembly);

			var rootCats = (from topCat in topCats select new Category(topCat, "", null)).ToList();
			var parseTree = new ParseTree
			{ 
				RootCategories = rootCats,
				AllCategories = (from rootCat in rootCats from cat in rootCat.GetAllRecursive(null) select cat).ToList(),
				AllServices = new List<Service>(),
				AllMethods = new List<Method>(),
				AllInputs = new List<Input>(),
				AllOutputs = new List<Output>(),
				AllOptions = new List<Option>()
			};
			// Throws if two categories share a runtime type, so each category type may appear only
			// once across all root trees.
			var categoryDict = parseTree.AllCategories.ToDictionary(cat => cat.Data.GetType());

			foreach (var type in assembly.GetTypes())
			{
				if (type.GetCustomAttributes(typeof(IntfServiceAttribute), false).Length > 0)
				{
					var intfServiceAttrib = (IntfServiceAttribute)type.GetCustomAttributes(typeof(IntfServiceAttribute), false)[0];
					// FindTopCategoryInAssembly always returns at least one category, so First
					// cannot throw.
					var service = new Service(type, intfServiceAttrib, categoryDict, rootCats.First(), package);
					if (!string.IsNullOrEmpty(package))
					{
						// When filtering by package, a service with matching methods is kept. A
						// service with no matching methods is kept only if its own package
						// matches. With a null package, every service is kept.
						if (service.Methods.Count == 0) //This service is uninteresting if; its package does not match.
						{
							if (service.Data.Package != package)
								continue;
						}
					}
					parseTree.AllServices.Add(service);
					
					var methods = service.Methods;
					parseTree.AllMethods.AddRange(methods);
					foreach (var method in methods)
					{
						var inputs = method.Inputs;
						parseTree.AllInputs.AddRange(inputs);

						foreach (var input in inputs)
							parseTree.AllOptions.AddRange(input.Options);

						parseTree.AllOutputs.AddRange(method.Outputs);
					}
				}
			}
			// Ids are assigned before empty categories are dropped, so a surviving category keeps
			// the same id whether or not others are filtered out.
			SetListIds(parseTree.AllCategories);
			SetListIds(parseTree.AllServices);
			SetListIds(parseTree.AllMethods);
			SetListIds(parseTree.AllInputs);
			SetListIds(parseTree.AllOutputs);
			SetListIds(parseTree.AllOptions);

			var orgCats = parseTree.AllCategories;
			parseTree.AllCategories = new List<Category>();
			foreach (var cat in orgCats)
				if (cat.ContainsAnyMethod())
					parseTree.AllCategories.Add(cat);

			ResolveMethodActionNameCollisions(parseTree.AllMethods);

			return parseTree;
		}

		private static void ResolveMethodActionNameCollisions(IEnumerable<Method> allMethods)
		{
			//Action Name Collisions
			var methodNameDict = new Dictionary<string, Method>();
			foreach (var method in allMethods)
			{
				var i = 2;
				// For three methods with the action "Get", the results are "Get_1", "Get_2" and
				// "Get_3". The first holder is renamed in place, while its key stays "Get", so
				// later duplicates still detect the clash.
				if (methodNameDict.ContainsKey(method.Data.Action))
				{
					var methodWOSuper = methodNameDict[method.Data.Action];
					if (!methodWOSuper.Data.Action.EndsWith("_1"))
						methodWOSuper.Data.Action += "_1";

					// Searches for the lowest free suffix, starting at 2.
					for (; methodNameDict.ContainsKey(method.Data.Action + "_" + i.ToString()); i++)
						//Nothing
					{ }
					method.Data.Action += "_" + i.ToString();
				}
				methodNameDict[method.Data.Action] = method;
			}
		}

		private static List<IntfCategory> FindTopCategoryInAssembly(Assembly assembly)
		{
			var topCats = new List<IntfCategory>();
			foreach (var type in assembly.GetTypes())
			{
				if (type.GetCustomAttributes(typeof(IntfTopCategoryAttribute), false).Length > 0 && type.IsSubclassOf(typeof(IntfCategory)))
				{
					topCats.Add((IntfCategory) Activator.CreateInstance(type));
				}
			}
			if (!topCats.Any())
				topCats.Add(new IntfCategory()); //Empty Category
			return topCats;
		}

		public static void SetListIds<TElement>(List<TElement> list)
			where TElement : IElementSetId
		{
			var dict = new Dictionary<int, bool>();
			using (var md5 = MD5.Create())
			for (var i = 0; i < list.Count; i++)
			{
				var elem = list[i];
				var bytes = md5.ComputeHash(Encoding.ASCII.GetBytes(elem.Uid));
				var id = 0;
				// The 16-byte MD5 hash is summed as four Int32 words. The additions wrap on
				// overflow, because the code is unchecked by default.
				for (var j = 0; j < bytes.Length; j += 4)
					id += BitConverter.ToInt32(bytes, j);
				// Halving keeps the wrapped sum within the int range, so negating it cannot
				// overflow, even for int.MinValue.
				id /= 2;
				if (id < 0)
					id *= -1;
				// A clash is resolved by probing upward, so an element's id can depend on which
				// elements come before it in the list.
				while (dict.ContainsKey(id))
					id += 1;
				dict[id] = true;
				elem.Id = id;
			}
		}
	}
}
