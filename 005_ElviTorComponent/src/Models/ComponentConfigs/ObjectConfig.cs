namespace ElviTor.Component.Models.ComponentConfigs
{
    /// <summary>
    /// The shared object a component creates or works on.
    /// </summary>
    public class ObjectConfig
    {
        public string Category { get; set; }

        public string ObjectType { get; set; }

        public string ObjectName { get; set; }

        public string ObjectFullName { get; set; }
    }
}
