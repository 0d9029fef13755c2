namespace SmoothInterfaces.Attributes
{
    /// <summary>
    /// Kind of input field; written lower-cased into the JSON, @null as null.
    /// </summary>
    public enum ParamType
    {
        @null,
        Any,
        String,
        Bool,
        SelectBox,
        TextArea,
        Multiline,
        Parameter,
        NoParameter
    }
}
