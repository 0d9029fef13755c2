using SmoothInterfaces.ParseNodes;

namespace SmoothInterfaces.Formatters
{
    /// <summary>
    /// Turns a parse tree into the text of one generated file.
    /// </summary>
    public interface IParseTreeFormatter
    {
        string Format(ParseTree wd);
    }
}
