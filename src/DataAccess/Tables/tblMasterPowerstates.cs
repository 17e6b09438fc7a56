/*
 * Lists power states keyed by the dmtf_state number, each with a state name, a friendly name and a
 * description.
 */
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblMasterPowerstates
    {
        [Key]
        public int dmtf_state { get; set; }

        public string? power_state { get; set; }

        public string? friendly_name { get; set; }

        public string? description { get; set; }

        public string? dummy { get; set; }
    }
}
