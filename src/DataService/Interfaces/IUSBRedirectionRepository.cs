/*
 * Declares USB-redirection access for a target system: reading members live or from JSON text, and
 * connecting or disconnecting an instance against a URL, which returns a nullable CommandError.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IUSBRedirectionRepository
    {

        public Task<List<USBRedirectionMember>?> GetUSBRedirection(string systemName,int target_id, string username, string session_id, string group_name, string connection_id);
        public Task<List<USBRedirectionMember>?> GetUSBredirectionfromDB(string system_name, int system_id, string json_response, string user_id);
        public Task<CommandError?> ConnectDisconnect(string systemname, int targetid, string url, string action, int instanceNumber, string username, string session_id, string group_name, string connection_id);
    }
}
