using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IAuthenticationRepository
    {
        /// <summary>
        /// The credential stored for the system target_id, or null when it has none.
        /// </summary>
        Task<ValidCredential?> GetSystemCredential(string username, int target_id);

        /// <summary>
        /// The stored system whose DNS name or IPv4 address is systemName, or null.
        /// </summary>
        tblsystems? Find_Machine_details(string systemName);
    }
}
