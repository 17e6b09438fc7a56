using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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

        // What discovery reports. The members that name a column above are that column; the
        // others are not stored.
        [NotMapped] public string? username { get => owner; set => owner = value; }
        [NotMapped] public string? ipaddress { get => ip4address; set => ip4address = value; }
        [NotMapped] public string? IP { get => ip4address; set => ip4address = value; }
        [NotMapped] public string? OS { get => operating_system; set => operating_system = value; }
        [NotMapped] public string? VendorName { get => product_vendor; set => product_vendor = value; }
        [NotMapped] public DateTime? lastupdatetime { get => last_update; set => last_update = value ?? DateTime.Now; }
        [NotMapped] public string? groupname { get; set; }
        [NotMapped] public string? displayname { get; set; }
        [NotMapped] public string? healthstatus { get; set; }
        [NotMapped] public string? system_name { get; set; }
        [NotMapped] public string? bios { get; set; }
        [NotMapped] public string? ostype { get; set; }
        [NotMapped] public string? systemid { get; set; }
        [NotMapped] public string? timezoneoffset { get; set; }
        [NotMapped] public string? createdby { get; set; }
        [NotMapped] public string? modifiedby { get; set; }
        [NotMapped] public DateTime createdtime { get; set; }
        [NotMapped] public DateTime modifiedtime { get; set; }
        [NotMapped] public string? os_properties { get; set; }
        [NotMapped] public string? os_oemproperties { get; set; }
        [NotMapped] public string? ServiceTag { get; set; }
        [NotMapped] public string? DeviceType { get; set; }
        [NotMapped] public string? DeviceTypeValue { get; set; }
        [NotMapped] public string? PowerState { get; set; }
        [NotMapped] public string? HealthStatus { get; set; }
        [NotMapped] public int has_credentials { get; set; }
        [NotMapped] public int has_access { get; set; }
        [NotMapped] public int is_online { get; set; }
        [NotMapped] public bool IsManaged { get; set; }
    }
}
