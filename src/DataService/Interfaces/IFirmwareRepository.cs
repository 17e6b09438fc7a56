/*
 * Declares firmware access for a target system: reading the software inventory live or from JSON
 * text, and applying an upgrade from a URL to one instance, which returns a nullable CommandError.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IFirmwareRepository
    {
        public Task<List<SoftwareMember>?> GetFirmwareInventory(string systemName, int target_id, string username, string session_id, string group_name, string connection_id);
        public Task<List<SoftwareMember>?> GetsoftwareupgradefromDB(string system_name, int system_id, string json_response, string user_id);
        public Task<CommandError?> Applysoftwareupgrade(string systemName, int target_Id, string URL, int instanceNumber, string username, string session_id, string group_name, string connection_id);
    }
}
