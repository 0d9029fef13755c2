namespace SmoothInterfaces
{
    /// <summary>
    /// Kinds of interfaces the factory can generate.
    /// </summary>
    public enum InterfaceTypes
    {
        ClowdFlows,
        ClowdFlowsJson,
        ClowdFlowsPy,
        WebService
    }
}
