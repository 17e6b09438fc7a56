/*
 * Lists severities keyed by severity_id, each with a name, an active flag, and who created and
 * last changed it and when.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblMasterSeverity
    {
        [Key]
        public int severity_id { get; set; }

        public string? severity_name { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }

        public bool is_active { get; set; }
    }
}
