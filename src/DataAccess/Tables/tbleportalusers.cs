/*
 * One portal user per row, keyed by user_id: login name, password bytes with salt and iteration
 * text, contact and location details, role, and session state.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tbleportalusers
    {
        [Key]
        public int user_id { get; set; }

        public string? username { get; set; }

        public byte[]? password { get; set; }

        public bool is_active { get; set; }

        public string? email { get; set; }

        public string? department { get; set; }

        public string? city { get; set; }

        public string? state { get; set; }

        public string? country { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public DateTime date_modified { get; set; }

        /// <summary>
        /// Has the same name as the key of tblportalusersroles; the model declares no relationship
        /// between the two.
        /// </summary>
        public int role_id { get; set; }

        /// <summary>
        /// A newly created object starts with no active session.
        /// </summary>
        public bool session_active { get; set; } = false;

        /// <summary>
        /// Stays null until a login time is set.
        /// </summary>
        public DateTime? loggedin_on { get; set; }

        public string? salt { get; set;}
        public string? iterations { get; set;}
    }
}
