using System;

namespace SmoothInterfaces.Attributes
{
	/// <summary>
	/// Use interaction to execute specified action on some device as a direct response to user input.e.g. active button.
	/// Use visualization when the result of executed action should be observed by user (and he possibly makes further actions based on observation).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class IntfMethodAttribute : IntfElementNodeAttribute
	{
		/// <summary>
		/// Needed so the attribute can also be applied with named arguments only.
		/// </summary>
		public IntfMethodAttribute() {

		}

		/// <summary>
		/// Positional form for the common fields; the other properties are set as named arguments,
		/// and staticImage is stored as Image.
		/// </summary>
		public IntfMethodAttribute(string uid, Type category = null, string name = null, string staticImage = null) : this()
		{
			Uid = uid;
			Category = category;
			Name = name;
			Image = staticImage;
		}

		public string Package { get; set; }
		public Type Category {get;set;} //point to inner class from some IntfCategory.Category or directly @IntfCategory.Category
		public string InteractionView {get;set;} //name of the xaml.cs partial class for use in multiple inheritance
		public string Action {get;set;}
		public string PostInteractAction { get; set; }
		public string VisualizationView {get;set;} //name of the xaml.cs partial class for use in multiple inheritance
		public bool HasProgressBar { get; set; }
		public bool OnlyDeclaration { get; set; }
		public string Image { get; set; }
	}
}
