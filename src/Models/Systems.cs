/*
 * A system row keyed by system_id. It holds addresses in both IP versions, DNS name and MAC, last
 * known power state, operating system, environment, memory, processor and chassis. It also holds
 * its error status and message, labels, owner and last update time.
 */
using MelsaNix.Helper;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelsaNix.Models
{
    public class Systems
    {
        [Key]
        public int system_id { get; set; }
        public bool is_secure { get; set; }
        public string? dnsname { get; set; }
        public string? ip4address { get; set; }
        public string? ip6address { get; set; }
        public string? last_powerstate { get; set; }
        public string? operating_system { get; set; }
        public string? system_environment { get; set; }
        public string? mac_address { get; set; }
        public string? total_memory { get; set; }
        /// <summary>
        /// Nullable, so a system without an error can have no error status instead of 0.
        /// </summary>
        public int? error_status { get; set; }
        public string? error_message { get; set; }
        public string processor { get; set; }
        public string chassis { get; set; }
        public DateTime last_update { get; set; }
        public string? labels { get; set; }
        public string? owner { get; set; }

    }
}
