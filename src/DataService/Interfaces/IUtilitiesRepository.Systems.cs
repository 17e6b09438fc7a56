using MelsaNix.Models;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IUtilitiesRepository
    {
        /// <summary>
        /// The credentials the agent is reached with: those stored for the system at the caller's
        /// address, else the first active credentials configured; two empty strings when none are.
        /// </summary>
        (string, string) Login_Credentials_For_Agent(string ipaddress, string username);

        /// <summary>
        /// Records the connection state of a system (0: the connection failed) in its error status.
        /// </summary>
        void updateConnectionState(int target_id, int state);

        /// <summary>
        /// USER_ID is the user's name encrypted with the active token key; null unless the user is
        /// signed in.
        /// </summary>
        Task<ValidCredential?> GetConfigureCredentials(string username, string session_id);

        Task<int?> GetsystemID(string systemName);

        /// <summary>
        /// The system of that name or address, or null.
        /// </summary>
        Task<Models.Host?> GetHost(string systemName, string username, string session_id);

        /// <summary>
        /// The systems listed in the given JSON: Host_Name, System_ID, Status.
        /// </summary>
        Task<JArray> GetAllSystems(string json, string username, string session_id);

        Task<System_mast?> GetSystemDetails(int? system_id);
    }
}
