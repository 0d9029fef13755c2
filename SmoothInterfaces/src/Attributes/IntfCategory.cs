namespace SmoothInterfaces.Attributes
{
    /// <summary>
    /// Base class of category classes; nested classes deriving from it are subcategories.
    /// </summary>
    public class IntfCategory : IntfElementNodeAttribute
    {
        public string DefaultWidgetsImage { get; set; }
    }
}
