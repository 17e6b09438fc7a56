/*
 * Declares boot-to-BIOS access for a target system: reading its members either live or from JSON
 * text, connecting or disconnecting one instance, and listing IP interfaces.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IBootToBIOSRepository
    {

        public Task<List<BoottoBIOSMember>?> GetBootToBIOS(string systemName, int target_id, string username, string session_id, string group_name, string connection_id);
        public Task<List<BoottoBIOSMember>?> GetBootToBIOSfromDB(string system_name, int system_id, string json_response, string user_id);
        /// <summary>
        /// action picks connect or disconnect; instanceNumber picks the instance on the target.
        /// </summary>
        public Task<Members?> BootToBIOSConnectDisconnect(string systemName, string action, int target_Id, int instanceNumber, string username, string session_id, string group_name, string connection_id);
        /// <summary>
        /// Unlike the other calls here, it takes no session, group or connection id and returns a
        /// non-nullable list.
        /// </summary>
        public Task<List<IPinterface>> GetBootToBIOSIPinterface(string systemName, int target_id, string username);
    }
}
