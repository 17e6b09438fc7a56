/*
 * Declares target-system management: listing targets by optional menu and filter, reading
 * inventory, updating tags, removing or moving a system between menus, and looking up a system's
 * id or details by name.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface ISystemRepository
    {
        public Task<IEnumerable<Systems>> GetAllTargets(int? menuid, bool isfiltering, string filtername);
        public Task<IEnumerable<tblinventory>> GetSystemInventory(string inventoryname);

        public Task<bool> UpdateTagInformation(int targetid, int imageid, string category, string jtagsinformation);

        public Task<bool> Removesystem(int selectedtargetid, int menuid, string groupname);

        public Task<int> GetTargetId(string systemname);
        public Task<tblsystems?> GettargetDetails(string systemName);
        public Task<bool> Movesystem(int menuid, int targetid);
    }
}
