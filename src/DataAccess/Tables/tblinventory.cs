using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    /// <summary>
    /// Key-value inventory item per system and instance, grouped under header.
    /// </summary>
    public class tblinventory
    {
        [Key]
        public int inventory_id { get; set; }

        public int system_id { get; set; }

        public int instance_id { get; set; }

        public string? header { get; set; }

        public string? key { get; set; }

        public string? value { get; set; }

        public DateTime date_updated { get; set; }

        public string? user_modified { get; set; }
    }
}
