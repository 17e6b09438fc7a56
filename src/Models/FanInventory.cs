/*
 * Describes one fan inventory row: a reading stored as header, key and value, with its health
 * state and instance id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.Models
{
    public class FanInventory
    {
        /// <summary>
        /// Entity key, so inventoryid alone identifies the row.
        /// </summary>
        [Key]
        public int inventoryid { get; set; }
        public string? enumeration { get; set; }
        public int instanceid { get; set; }
        public string? header { get; set; }
        public string? key { get; set; }
        public string? value { get; set; }
        public string? healthstate { get; set; }
    }
}
