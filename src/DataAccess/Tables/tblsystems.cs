using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    /// <summary>
    /// Managed computer; last_update is non-nullable, so unset rows read as DateTime.MinValue.
    /// </summary>
    public class tblsystems
    {
        [Key]
        public int system_id { get; set; }

        public bool is_secure { get; set; }

        public string? dnsname { get; set; }

        public string? ip4address { get; set; }

        public string? ip6address { get; set; }

        /// <summary>
        /// The IPv4 address under the name some callers use; not a column of its own.
        /// </summary>
        public string? ip_address => ip4address;

        public string? last_powerstate { get; set; }

        public string? operating_system { get; set; }

        public string? mac_address { get; set; }

        public string? total_memory { get; set; }

        /// <summary>
        /// Null means no error status recorded.
        /// </summary>
        public int? error_status { get; set; }

        public string? error_message { get; set; }

        public string? processor { get; set; }

        public string? product_vendor { get; set; }

        public string? chassis { get; set; }

        public string? system_environment { get; set; }

        public DateTime last_update { get; set; }

        public string? labels { get; set; }
        public string? owner { get; set; }
    }
}
