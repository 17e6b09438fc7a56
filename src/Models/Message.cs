/*
 * One event notice about a system action: the system, group, profile, session and user involved,
 * the action type, whether it succeeded, finished and was viewed, and up to two JSON responses.
 */
namespace MelsaNix.Models
{
    public class Message
    {
        public string information { get; set; }
        public int system_id { get; set; }
        public int event_id { get; set; }
        public string system_name { get; set; }
        public string group_name { get; set; }
        public string profile_name { get; set; }
        public string session_id { get; set; }
        public string user_id { get; set; }
        public string action_type { get; set; }
        public bool is_success { get; set; }
        public string json_response { get; set; }
        public string? json_response2 { get; set; }
        public bool is_completed { get; set; }
        public bool is_viewed { get; set; }
        public DateTime date_created { get; set; }
        /// <summary>
        /// Nullable, so a record that was never modified has no modification time.
        /// </summary>
        public DateTime? date_modified { get; set; }
    }
}
