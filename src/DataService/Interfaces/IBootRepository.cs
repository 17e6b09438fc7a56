/*
 * Declares boot-configuration access for a target system: reading the boot members either live or
 * from JSON passed in as text, and changing the boot order.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IBootRepository
    {
        public Task<List<BootConfigurationMember>?> GetBootConfig(string systemname, int targetid, string username, string session_id, string group_name, string connection_id);
        public Task<List<BootConfigurationMember>?> GetBootconfigfromDB(string system_name, int system_id, string json_response, string user_id);
        /// <summary>
        /// selectedInstance picks the instance; the three bool flags travel with the new boot order
        /// in bootorder.
        /// </summary>
        public Task<List<CommandError>?> ChangeBootConfig(string systemName, int targetid, int selectedInstance, string[] bootorder, bool isDefaultconfiguration, bool isNextConfiguration, bool IsNextSingleConfiguration, string username, string session_id, string group_name, string connection_id);
    }
}
