/*
 * One master group per row: a name, a menu_id, a query string, an active flag and audit columns;
 * tblGroupNames has the same columns plus two more.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataAccess.Tables
{
    public class tblMasterGroupNames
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
    }
}
