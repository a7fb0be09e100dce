namespace ElviTor.Models.BaseComponent
{
    /// <summary>
    /// How a UI form event is acknowledged.
    /// </summary>
    public class AckConfig
    {
        public int ack_type { get; set; }
    }
}
