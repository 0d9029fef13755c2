using SmoothInterfaces.Attributes;
using System;
using System.Collections.Generic;

namespace SmoothInterfaces.ParseNodes
{
	public class Category : Element<IntfCategory>
	{
		public Category Parent { get; set; }
		public List<Category> SubCategories { get; set; }
		public List<Method> Methods { get; set; }

		/// <param name="defaultImage">The default image for all widgets</param>
		public Category(IntfCategory cat, string defaultImage, Category parent = null)
		{
			Data = cat;
			Parent = parent;
			// Parent is assigned first because its Uid is read here. A category without a Uid is
			// told from its siblings by its class name.
			CorrectUid(Data, Parent==null ? "" : Parent.Data.Uid, "#" + cat.GetType().Name);

			SubCategories = new List<Category>();
			Methods = new List<Method>();

			//Each category has its default image for all widgets under it, if not set already
			if(String.IsNullOrEmpty(cat.DefaultWidgetsImage))
				cat.DefaultWidgetsImage = defaultImage;

			// Runs after the image fallback so nested categories inherit it. Each nested type
			// needs a public parameterless constructor for Activator.
			foreach (var nested in cat.GetType().GetNestedTypes())
			{
				if (typeof(IntfCategory).IsAssignableFrom(nested))
				{
					var subcat = new Category((IntfCategory)Activator.CreateInstance(nested), cat.DefaultWidgetsImage, this);
					SubCategories.Add(subcat);
				}
			}
		}

		/// <summary>
		/// Depth-first pre-order, e.g. with children B (holding C) and D: [self, B, C, D]. Only the
		/// top call adds self.
		/// </summary>
		public List<Category> GetAllRecursive(List<Category> outList = null)
		{
			//If outList is not given, create it and add self
			if (outList == null)
			{
				outList = new List<Category>();
				outList.Add(this);
			}

			//Add subcats
			foreach (var subcat in SubCategories)
			{
				outList.Add(subcat);
				subcat.GetAllRecursive(outList);
			}

			return outList;
		} 

		public bool ContainsAnyMethod()
		{
			//Methods will be passed to different navigable's so only check for methods
			if (Methods.Count > 0)
				return true;

			// Stops at the first subtree holding a method.
			foreach (var subcat in SubCategories)
				if (subcat.ContainsAnyMethod())
					return true;

			return false;
		}
	}
}
