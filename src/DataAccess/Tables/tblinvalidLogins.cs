/*
 * Counts login attempts per user_id, with the time of the last attempt and where the request came
 * from; because user_id is the key, each user can have only one row.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblinvalidLogins
    {
        [Key]
        public int user_id { get; set; }

        public string? username { get; set; }

        public bool is_active { get; set; }

        public string? request_from { get; set; }

        public DateTime loginattempted_time { get; set; }

        public int number_of_attempts { get; set; }
    }
}
