/*
 * Declares one call that returns a list of tblsystems entries whose element type is nullable.
 */
using MelsaNix.DataAccess.Tables;

namespace MelsaNix.DataService.Interfaces
{
    public interface IDefaultRepository
    {
        Task<List<tblsystems?>> GetAllTargetCurrentPowerstatus();
    }
}
