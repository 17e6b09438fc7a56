/*
 * Declares log-entry reads for a target system, either live with session, group and connection ids
 * or from JSON text and a user id.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface ILogentryRepository
    {
        public Task<List<LogEntry>?> GetLogentry(string systemName, int target_id, string username, string session_id, string group_name, string connection_id);
        public Task<List<LogEntry>?> GetLogentryfromDB(string system_name, int system_id, string json_response, string user_id);
    }
}
