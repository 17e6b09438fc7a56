/*
 * Declares log reads, either in full or paged by LogParameters, with optional filtering by name,
 * custom-log selection and menu name. It also covers severity lookup and adding a log report for a
 * group.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Helper;
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface ILogRepository
    {
        public Task<IEnumerable<LogDetails>> GetAllLogs(bool isfiltering, string filtername, bool iscustomlogs, string? menuName = null);
        public Task<PagedList<LogDetails>> GetAllLogsPaged(bool isfiltering, string filtername, bool iscustomlogs, LogParameters parameters, string? menuName = null);

        public Task<List<tblMasterSeverity>?> Masterseverity();

        Task<List<LogDetails>?> AddlogReport(string toFilterData, string groupname, string loggedusername, int menuid, bool edit,int group_id);
    }
}
