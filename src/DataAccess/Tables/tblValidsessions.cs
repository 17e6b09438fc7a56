/*
 * Records sessions by session_id, with where each request came from.
 */
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.DataAccess.Tables
{
    public class tblValidsessions
    {
        [Key]
        public int session_id { get; set; }

        public string? request_from { get; set; }
    }
}
