/*
 * Lists menus keyed by menu_id, the same name as the menu_id column in the group tables, each with
 * a name, owner, dates and an active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblMenuNames
    {
        [Key]
        public int menu_id { get; set; }

        public string? menu_name { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }

        public bool is_active { get; set; }
    }
}
