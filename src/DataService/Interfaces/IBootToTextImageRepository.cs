/*
 * Declares reads for boot-to-text and USB redirection on a target system. GetBootToText also takes
 * a URL and returns a nullable DashResponse.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IBootToTextImageRepository
    {

        public Task<DashResponse?> GetBootToText(string systemname, string url, int target_id, string username, string session_id, string group_name, string connection_id);
        public Task<List<USBRedirectionMember>?> GetUSBRedirection(string systemName, int target_id, string username, string session_id, string group_name, string connection_id);
        /// <summary>
        /// Receives JSON as a string argument in place of the session and connection ids.
        /// </summary>
        public Task<List<USBRedirectionMember>?> GetUSBredirectionfromDB(string system_name,int system_id, string json_response,string user_id);
    }
}
