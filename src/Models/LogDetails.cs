/*
 * Maps one log record: its severity as both text and number, its time, source, component, owner,
 * system, short and long descriptions, and creation and modification times.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelsaNix.Models
{
    public class LogDetails
    {
        [Key]
        public int log_id { get; set; }
        public string? severity { get; set; }
        public int severityid { get; set; }
        public string? log_time { get; set; }
        public string? source { get; set; }
        public string? component { get; set; }
        public string? owner { get; set; }
        public string? short_description { get; set; }
        public string? long_description { get; set; }
        public string? system { get; set; }
        /// <summary>
        /// Stored as a datetime2 column; date_modified uses the provider's default type.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime date_created { get; set; }
        public DateTime date_modified { get; set; }
    }
}
