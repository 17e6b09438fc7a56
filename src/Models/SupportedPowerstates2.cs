/*
 * A power state read from JSON, with its numeric code, description and name mapped from the
 * lowercase keys.
 */
using MelsaNix.DataService.Interfaces;
using Newtonsoft.Json;

namespace MelsaNix.Models
{
    public class SupportedPowerstates2
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }
    }
}
