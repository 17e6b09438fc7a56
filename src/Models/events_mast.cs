using Microsoft.EntityFrameworkCore;

namespace MelsaNix.Models
{
    /// <summary>
    /// A log entry of a system kept in the database: SL is the entry's number on that system.
    /// </summary>
    [PrimaryKey(nameof(SYSTEM_ID), nameof(SL))]
    public class events_mast
    {
        public int SEV { get; set; }
        public string? LN { get; set; }
        public string? MSG { get; set; }
        public int SL { get; set; }
        public string? TS { get; set; }
        public string SYSTEM_ID { get; set; } = default!;
        public string? SYSTEM_NAME { get; set; }
    }
}
