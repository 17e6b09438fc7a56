/*
 * Declares text-redirection access for a target system: reading the collection live or from JSON
 * text, and connecting or disconnecting one instance, which returns a nullable DashResponse.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface ITextRedirectionRepository
    {
        public Task<TextRedirectionCollection?> GetTextRedirection(string systemName, int target_id, string username, string session_id, string group_name, string connection_id);
        public Task<TextRedirectionCollection?> GetTextredirectionfromDB(string system_name, int system_id, string json_response, string user_id);
        public Task<DashResponse?> ConnectDisconnect(string systemName, int target_id, string action, int instanceNumber, string username, string session_id, string group_name, string connection_id);
    }
}
