namespace Localization.Json
{
    /// <summary>
    /// TypeBased reads "&lt;TypeName&gt;.&lt;culture&gt;.json", CultureBased one "&lt;culture&gt;.json" for all types.
    /// </summary>
    public enum ResourcesType
    {
        TypeBased,
        CultureBased
    }
}
