/*
 * Declares system discovery by name, IP address, IP range or domain. It also stores and removes IP
 * ranges and records a system's last power state.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IDiscoverRepository
    {
        public Task<SystemInfoDetails?> DiscoverByNameOrIp(string systemName, string username, string selectedradioitem, string connection_id);

        /// <summary>
        /// This overload has no username or connection id and returns the same nullable
        /// SystemInfoDetails.
        /// </summary>
        public Task<SystemInfoDetails?> DiscoverByNameOrIp(string systemData, string selectedradioitem);
        public Task<string> AddIPRange(IPRange ipRange, string username);
        public Task<tblsystems?> GetsystemInfo(string systemname);
        public Task<IPInfo?> GetAllIPRangesDetails();
        public Task<SystemInfoDetails?> DiscoverInfo(string systemname, string username, string selectedradioitem);
        /// <summary>
        /// Takes the start and end addresses of a range as strings and returns a list whose entries
        /// may be null.
        /// </summary>
        Task<List<SystemInfoDetails?>> GetAllSystemsFromRange(string jipRangeFrom, string jipRangeTo, string jusername, string connection_id);
        Task<bool> UpdateLastPowerState(string systemData, string currentpowerstate, string selectedradioitem);

        /// <summary>
        /// Removes a stored range by its integer id and reports the outcome as a bool.
        /// </summary>
        Task<bool> RemoveIpRange(int rangeid);
        Task<List<string>?> GetDomainComputers(string domainName, string username, string connection_id);
        Task<List<string>?> GetDomainComputerNames(string domainName);
    }
}
