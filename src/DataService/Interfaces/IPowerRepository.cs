/*
 * Declares power-state access for single systems and groups: listing supported states, reading the
 * current state, applying a state code, and rebuilding supported states from JSON text.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IPowerRepository
    {
        Task<List<SupportedPowerStates>?> GetavailablePowerstatus(string systemname, int target_id, string username, string session_id, string group_name, string connection_id);

        Task<string?> GetCurrentPowerstatus(string systemName, int target_id, string username);

        /// <summary>
        /// This overload takes no arguments and its list elements are nullable, unlike the username
        /// overload below.
        /// </summary>
        Task<List<tblsystems?>> GetAllTargetCurrentPowerstatus();
        Task<List<SupportedPowerStates>?> GetCurrentGroupPowerstatus(int groupid);
        /// <summary>
        /// The group form takes no group_name or connection_id, only the group id, state code,
        /// username and session.
        /// </summary>
        Task<List<CommandError>?> ApplyGrouppowerState(int groupid, int powerstateCode, string username, string session_id);
        Task<List<CommandError>?> ApplypowerState(string systemName, int powerstateCode, int target_id, string username, string session_id, string group_name, string connection_id);

        Task<List<tblsystems>?> GetAllTargetCurrentPowerstatus(string username);

        Task<List<SupportedPowerStates>?> GetavailablePowerstatusDB(string system_name, int system_id, string json_response, string user_id);
    }
}
