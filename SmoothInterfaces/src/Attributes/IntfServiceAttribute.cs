using System;

namespace SmoothInterfaces.Attributes
{
    /// <summary>
    /// Marks a class whose methods are exposed as widgets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class IntfServiceAttribute : IntfElementAttribute
    {
        public IntfServiceAttribute()
        {
        }

        public IntfServiceAttribute(string uid)
        {
            Uid = uid;
        }

        public string Package { get; set; }
        public bool GenerateAllMethods { get; set; }
    }
}
