/*
 * One backup setting per row, keyed by backup_id: a name, whether it is active, an interval name,
 * a day count, and who created and last changed it and when.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblApplicationBackup
    {
        [Key]
        public int backup_id { get; set; }

        public string? backup_name { get; set; }

        public bool is_active { get; set; }

        public string? backup_interval_name { get; set; }

        public DateTime date_created { get; set; }

        public string? owner { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }
        public int scheduled_days { get; set; }
    }
}
