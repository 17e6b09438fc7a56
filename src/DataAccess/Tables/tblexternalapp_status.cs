/*
 * Tracks an outside process by its process id, together with a browser session and a system, and
 * records whether it has been closed.
 */
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblexternalapp_status
    {
        [Key]
        public int id { get; set; }

        public int process_id { get; set; }

        public string? browser_session_id { get; set; }

        public int system_id { get; set; }

        public bool is_closed { get; set; }

    }
}
