/*
 * One activity log entry per row, keyed by log_id: a severity number, the source, component, short
 * and long text, the system concerned, and audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblActivityLog
    {
        [Key]
        public int log_id { get; set; }

        public int severity { get; set; }

        /// <summary>
        /// Kept as text, unlike the DateTime columns, so it orders and compares as a string.
        /// </summary>
        public string? log_time { get; set; }

        public string? source { get; set; }

        public string? component { get; set; }

        public string? short_description { get; set; }

        public string? long_description { get; set; }

        public string? system { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }
    }
}
