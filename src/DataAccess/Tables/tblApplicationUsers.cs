/*
 * Tracks login attempts per user_id: when they happened, how many there were and where they came
 * from; the columns are the same as in tblinvalidLogins.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblApplicationUsers
    {
        [Key]
        public int user_id { get; set; }

        public string? username { get; set; }

        public bool is_active { get; set; }

        public DateTime loginattempted_time { get; set; }

        public int number_of_attempts { get; set; }

        public string? request_from { get; set; }
    }
}
