/*
 * One row for each power state a system supports. It is keyed by id and linked through system_id,
 * and holds the state's value, text, description, creation time and optional human-readable
 * output.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelsaNix.Models
{
    public class SupportedPowerStates
    {
        [Key]
        public int id { get; set; }
        public int system_id { get; set; }
        public int power_state_value { get; set; }
        public string text { get; set; }
        public string description { get; set; }
        public DateTime date_created { get; set; }
        public string? humanreadableoutput { get; set; }
    }
}
