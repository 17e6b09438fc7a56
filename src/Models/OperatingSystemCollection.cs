/*
 * A collection of operating system members, with its odata identifier and type, id and name.
 */
using Newtonsoft.Json;

namespace MelsaNix.Models
{
    public class OperatingSystemCollection
    {
        public string? _odata_id { get; set; }

        public string? _odata_type { get; set; }

        public string? Id { get; set; }

        public List<OperatingSystemMember>? Members { get; set; }

        public string? Name { get; set; }
    }
}
