/*
 * One group per row, keyed by group_id and tied to a menu by menu_id; it has every column of
 * tblMasterGroupNames plus a view query and a flag for whether a chart is shown.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblGroupNames
    {
        [Key]
        public int group_id { get; set; }

        public string? group_name { get; set; }

        public int menu_id { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }

        public bool is_active { get; set; }

        public string? query_string { get; set; }

        public string? view_query { get; set; }

        public bool show_chart { get; set; }
    }
}
