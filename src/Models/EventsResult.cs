namespace MelsaNix.Models
{
    /// <summary>
    /// An event as it was stored.
    /// </summary>
    public class EventsResult
    {
        public Events EventResult { get; set; } = default!;
    }
}
