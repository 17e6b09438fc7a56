namespace MelsaNix.Models
{
    /// <summary>
    /// A system as the log service is asked about it.
    /// </summary>
    public class Host
    {
        public string? IPADDRESS { get; set; }
    }
}
