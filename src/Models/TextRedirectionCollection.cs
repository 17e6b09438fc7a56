/*
 * A collection of text redirection members with its odata identifier and type, id and name, plus a
 * username, password and outcome fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelsaNix.Models
{
    public class TextRedirectionCollection
    {
        [JsonProperty("_odata_id")]
        public string? _odata_id { get; set; }

        [JsonProperty("_odata_type")]
        public string? _odata_type { get; set; }

        public string? Id { get; set; }

        /// <summary>
        /// Read from the lowercase "members" key, while the odata keys keep their underscored
        /// names.
        /// </summary>
        [JsonProperty("members")]
        public List<TextRedirectionMember>? Members { get; set; }

        public string? Name { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }

        /// <summary>
        /// The HTTP status name of the outcome ("OK", "Forbidden", ...), with status and message.
        /// </summary>
        public string? code { get; set; }
        public string? status { get; set; }
        public string? message { get; set; }

    }
}
