/*
 * One sensor inventory row keyed by inventoryid: a reading stored as header, key and value with
 * its health state.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelsaNix.Models
{
    public class SensorInventory
    {
        [Key]
        public int inventoryid { get; set; }
        public string? enumeration { get; set; }
        public int instanceid { get; set; }
        public string? header { get; set; }
        public string? key { get; set; }
        public string? value { get; set; }
        public string? healthstate { get; set; }
        /// <summary>
        /// Links the reading to an event; fan inventory rows have no such field.
        /// </summary>
        public int event_id { get; set; }
    }
}
