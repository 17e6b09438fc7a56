/*
 * Declares KVM-redirection access for a target system: reading members live or from JSON text, and
 * connecting or disconnecting one instance. The connect call takes its action as the last
 * argument, after connection_id.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IKVMRedirectionRepository
    {
        public Task<List<KVMRedirectionMember>?> GetKVMRedirection(string systemName, int target_id, string username, string session_id, string group_name, string connection_id);
        public Task<List<KVMRedirectionMember>?> GetKVMRedirectionfromDB(string system_name, int system_id, string json_response, string user_id);
        public Task<Members?> KVMConnectDisconnect(string systemName, int target_Id, int instanceNumber, string username, string session_id, string group_name, string connection_id, string action);
        public Task<string?> GetContentType(string path);
    }
}
