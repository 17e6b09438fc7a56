/*
 * A system's current power state, with its odata identifier and type, id and name.
 */
namespace MelsaNix.Models
{
    public class PowerStatus
    {
        public string? _odata_id { get; set; }

        public string? _odata_type { get; set; }

        public string? Id { get; set; }

        public string? Name { get; set; }

        public string? PowerState { get; set; }

    }
}
