/*
 * Declares group-menu and event-tracking operations: adding, renaming and removing menu items
 * under headers, searching, counting software images, and listing or removing tracked events for a
 * user.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface IGroupHeaderRepository
    {
        public Task<IEnumerable<GroupItem>> GetGroupItems(string groupname, string systemname);
        /// <summary>
        /// Adds a menu item under headername for username and returns an int.
        /// </summary>
        public Task<int> AddMenuItem(string headername, string menuname,string username);
        public Task<tblGroupNames?> GetIdByMenuname(string menuname);
        public Task<tblGroupNames?> GetMenuNameById(int menuid);
        public Task<bool> UpdateMenuNameById(int menuid, string menuName, string headername, string username);
        public Task<bool> RemoveMenuItem(int menuid, string username);
        /// <summary>
        /// Removes an event identified by event_id and system_id and returns a nullable list of
        /// events.
        /// </summary>
        Task<List<Events>?> RemoveEvents(int event_id, int system_id, string action_type, string user_id, string profile_name);
        public Task<List<AdContent>?> GetUserInfoforSearch(string search);
        public Task<List<Mastersearchcount>?> GetGlobalResultforSearch(string search);
        public Task<List<SoftwareImagescount>?> GetSoftwareImagesCount();
        Task<int> GetGroupHeaderIdByMenuId(int menuid);
        Task<List<Events>?> GeteventTrackingdetails(string user_id);

        public Task<string?> Getpassword(int system_id);

        public Task<bool> RemoveAllEvents(string user_id);
    }
}
