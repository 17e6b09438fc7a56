using MelsaNix.DataService.Interfaces;

namespace MelsaNix.Models
{
    public class SystemInfoDetails
    {
        public bool isDiscovered { get; set; }
        public string? dashport { get; set; }
        public string? dashVersion { get; set; }
        public string? productVendor { get; set; }
        public string? productVersion { get; set; }
        public string? protocolVersion { get; set; }
        public List<string>? securityProfilesList { get; set; }
        public int system_id { get; set; }
        public string? system_name { get; set; }


    }
}
