/*
 * Lists user roles keyed by role_id, each with a role string and a role name.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataAccess.Tables
{
    public class tblportalusersroles
    {
        [Key]
        public int role_id { get; set; }

        public string? role_string { get; set; }

        public string? role_name { get; set; }
    }
}
