namespace ElviTor.Libs
{
    /// <summary>
    /// Kind of a flow step: a plain component, a merged sub-flow, the console (main flow), or a
    /// packaged component.
    /// </summary>
    public enum ComponentType
    {
        common,
        merge,
        console,
        Component
    }
}
