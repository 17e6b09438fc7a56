using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IDBSelector
    {
        /// <summary>
        /// The system of that name (DNS name or address) with its stored connection state; null when
        /// no such system was discovered.
        /// </summary>
        Task<ValidCredential?> GetSingleSystem(string systemName);

        /// <summary>
        /// The id of the system with that id or name; 0 when there is none.
        /// </summary>
        Task<int> GetSystemID(int targetId, string systemName);

        Task<tblsystems?> GetSystemDetailsBasedOnSystemName(string systemName);

        /// <summary>
        /// The texts of an event (Events.BootSuccess, ...); "XXXX" in them stands for the system name.
        /// </summary>
        Task<tblMasterEvents> GetMasterEvent(int eventId);
    }
}
