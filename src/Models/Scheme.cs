/*
 * A scheme row keyed by scheme_id, with its name, owner, creation time and active flag; the
 * modifying user and the modification time are nullable.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelsaNix.Models
{
    public class Scheme
    {
        [Key]
        public int scheme_id { get; set; }
        public string scheme_name { get; set; }
        public string owner { get; set; }
        public DateTime date_created { get; set; }
        public string? user_modified { get; set; }
        public DateTime? date_modified { get; set; }
        public bool is_active { get; set; }
        
    }
}
