using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IDBSelector
    {
        /// <summary>
        /// The systems with their id, the name the agent reaches them by (DNS name, else address)
        /// and the credentials stored for them (null when none are).
        /// </summary>
        IQueryable<tblsystems> tblsystems { get; }

        /// <summary>
        /// The portal users.
        /// </summary>
        IQueryable<User> tblusers { get; }
    }
}
