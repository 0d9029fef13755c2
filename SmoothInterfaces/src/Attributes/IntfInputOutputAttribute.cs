/*
 * Adds a variable name and short name to the element-node attribute data that input attributes
 * build on.
 */
namespace SmoothInterfaces.Attributes
{
    public class IntfInputOutputAttribute : IntfElementNodeAttribute
    {
        private string m_Variable;
        private string m_ShortName;
        
        public string Variable { get => m_Variable; set => m_Variable = value; }
        public string ShortName { get => m_ShortName; set => m_ShortName = value; }
    }
}
