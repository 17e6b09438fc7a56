/*
 * Saved address ranges, each with a name, its first and last address, and owner, dates and an
 * active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblSavedIPRanges
    {
        [Key]
        public int iprange_id { get; set; }

        public string? iprange_name { get; set; }

        /// <summary>
        /// Both ends are text, so nothing here checks their format or that the first end comes
        /// before the last.
        /// </summary>
        public string? iprange_from { get; set; }

        public string? iprange_to { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }

        public bool is_active { get; set; }
    }
}
