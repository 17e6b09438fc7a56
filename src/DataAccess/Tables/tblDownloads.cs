/*
 * One downloadable file per row, keyed by download_id: its type, name, size, path, owner, active
 * flag and dates.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblDownloads
    {
        [Key]
        public int download_id { get; set; }

        public string? type { get; set; }

        public string? filename { get; set; }

        /// <summary>
        /// Text, so sizes compare as strings rather than as numbers.
        /// </summary>
        public string? filesize { get; set; }

        public string? path { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public bool is_active { get; set; }

        public DateTime date_modified { get; set; }
    }
}
