/*
 * Each stored row is one key and value under a header, for one system and instance, with when and
 * by whom it was updated. The NotMapped members let the same class carry a fuller inventory item
 * built in memory (model, serial number, processor details, status and a software list), which EF
 * Core neither reads nor writes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelsaNix.Models;

namespace MelsaNix.DataAccess.Tables
{
    public class tblinventory
    {
        [Key]
        public int inventory_id { get; set; }

        public int system_id { get; set; }

        public int instance_id { get; set; }

        public string? header { get; set; }

        /// <summary>
        /// Header, key and value are all free text, so nothing here checks which keys appear.
        /// </summary>
        public string? key { get; set; }

        public string? value { get; set; }

        public DateTime date_updated { get; set; }

        public string? user_modified { get; set; }

        // Inventory items built in memory and never stored as such.
        [NotMapped] public string? display_name { get; set; }
        /// <summary>
        /// Starts as an empty list, so software can be added to a new item without checking for
        /// null.
        /// </summary>
        [NotMapped] public List<SOFTWAREINFORMATION> softwareinventoryinfo { get; set; } = new();
        [NotMapped] public int target_id { get; set; }
        [NotMapped] public int inv_det_id { get; set; }
        [NotMapped] public int blade_id { get; set; }
        [NotMapped] public string? component { get; set; }
        [NotMapped] public string? inv_model { get; set; }
        [NotMapped] public string? inv_serialno { get; set; }
        [NotMapped] public string? inv_voltage { get; set; }
        [NotMapped] public string? inv_arch { get; set; }
        [NotMapped] public string? inv_frequency { get; set; }
        [NotMapped] public string? inv_cores { get; set; }
        [NotMapped] public string? inv_threads { get; set; }
        [NotMapped] public string? inv_status { get; set; }
        [NotMapped] public DateTime date_created { get; set; }
        [NotMapped] public DateTime date_modified { get; set; }
        [NotMapped] public bool is_active { get; set; }
        [NotMapped] public bool discovery_status { get; set; }
    }
}
