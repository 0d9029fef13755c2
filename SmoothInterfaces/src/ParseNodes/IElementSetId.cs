namespace SmoothInterfaces.ParseNodes
{
    /// <summary>
    /// An element whose numeric id is set from its Uid.
    /// </summary>
    public interface IElementSetId
    {
        int Id { get; set; }
        string Uid { get; }
    }
}
