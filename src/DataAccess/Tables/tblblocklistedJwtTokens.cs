/*
 * Holds JWT strings, each with the user who used it, an active flag and a timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblblocklistedJwtTokens
    {
        [Key]
        public int token_id { get; set; }

        public string? used_by { get; set; }

        public bool is_active { get; set; }

        public string? jwt { get; set; }

        public DateTime timestamp { get; set; }

    }
}
