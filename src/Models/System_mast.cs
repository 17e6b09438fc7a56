namespace MelsaNix.Models
{
    /// <summary>
    /// A stored system as the log entries of it are saved with.
    /// </summary>
    public class System_mast
    {
        public string? SystemName { get; set; }
    }
}
