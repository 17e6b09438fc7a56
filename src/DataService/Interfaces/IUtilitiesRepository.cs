/*
 * Declares shared helpers: sending REST requests built as HttpWebRequest, composing JSON commands
 * for a system, looking up credentials, and writing logs and events. It also tracks external
 * processes by process, browser session and system ids and computes an HMAC-SHA256 of a message
 * with a salt.
 */
using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;
using System.Net;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IUtilitiesRepository
    {
        public Task<string> RestRequestAsync(HttpWebRequest request, string command);
        public Task<string> RestGroupAsyncRequest(HttpWebRequest request, string command);
        /// <summary>
        /// This variant takes a DbContext explicitly. GetvalidJSON below takes the same arguments
        /// except the context, and most of them are optional there.
        /// </summary>
        public Task<string> GetvalidJSONForIPRange(string username,DbContext context, int authenticationid, string systemName, string command, string action, int instanceNumber, IPAddress ipaddress, string instanceValue, string URL, int powerstateCode, bool isdiscovering, string discoveryType = "");
        public Task<List<AuthenticatedUser>?> GetAuthenticationDetails();
        public Task<ValidCredential?> Getvalidcredentials(string systemName, int target_id, string selectedradioitem = "");
        public Task<bool> AddLogs(LogSeverity logSeverity, string source, string component, string description, string inputs, string username);

        public Task<int> Addevents(Events events, bool is_new);

        public Task<string> GetvalidJSON(string username, int authenticationid, string systemName, string command, string action, int instanceNumber, IPAddress ipaddress = null, string instanceValue = "", string URL = "", int powerstateCode = 0, bool isdiscovering = false, string discoveryType = "");

        public string Epoch2String(string TS);

        Task<List<Imagefiledata>> GetSoftwareFiles();

        Task<bool> Updatestatus(int process_id, string browser_session_id, int system_id);

        Task<bool> AddexternalThread(int process_id, string browser_session_id, int system_id);

        Task<string> Waiting(int process_id, string browser_session_id, int system_id);

        Task<bool> RebootSystem(string systemName);

        Task<string> GetWebRequestAsync(string url);

        string ShowHTMLHelpTopic(string page, string anchor, string url, string hostname);

        /// <summary>
        /// Synchronous; it returns the digest as a string.
        /// </summary>
        string ComputeHmacSha256(string message, string salt);

        Task<string?> GetEncryptedPassword(string inputJson);

        Task<string> RunExternalProcess(string arguments);

        Task<ValidCredential?> GetvalidADcredentials(string systemName, int target_id, string selectedradioitem = "");

        /// <summary>
        /// Synchronous; it takes start and end addresses as strings and returns a list of strings.
        /// </summary>
        List<string> GetIpRange(string startIp, string endIp);
    }
}
