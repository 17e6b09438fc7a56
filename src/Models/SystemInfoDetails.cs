/*
 * Discovery and identity details of one system. They include whether it was discovered and is
 * managed, its dashport and dash version, product vendor and version, protocol version and
 * security profiles. The rest are its OS, power and health state, IP address, node key, membership
 * UUID and names. DNSName, HostName and DNSHostname are kept as three separate fields.
 */
using MelsaNix.DataService.Interfaces;

namespace MelsaNix.Models
{
    public class SystemInfoDetails
    {
        /// <summary>
        /// isDiscovered and IsManaged start as false and system_id starts at 0 until set.
        /// </summary>
        public bool isDiscovered { get; set; }
        public string? dashport { get; set; }
        public string? dashVersion { get; set; }
        public string? productVendor { get; set; }
        public string? productVersion { get; set; }
        public string? protocolVersion { get; set; }
        public List<string>? securityProfilesList { get; set; }
        public int system_id { get; set; }
        public string? system_name { get; set; }
        public string? OS { get; set; }
        public DiscoveryConfigGroup? DiscoveryConfigGroup { get; set; }
        public string? VendorName { get; set; }
        public string? DeviceType { get; set; }
        public string? DeviceTypeValue { get; set; }
        public string? PowerState { get; set; }
        public string? HealthStatus { get; set; }
        public bool IsManaged { get; set; }
        public string? IP { get; set; }
        public string? DNSName { get; set; }
        public string? HostName { get; set; }
        public string? NodeKey { get; set; }
        public string? MembershipUUID { get; set; }
        public string? DNSHostname { get; set; }

    }
}
