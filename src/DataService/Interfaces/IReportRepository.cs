/*
 * Declares report operations: building a query string from a JArray of filters, storing a report
 * with its query under a menu, and fetching the systems that match a query.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Interfaces
{
    public interface IReportRepository
    {
        Task<IEnumerable<tblsystems?>> GetReportSystems(string combinedQueryString);
        Task<int> AddReport(string headername, string menuname, string username, string selectedquery, bool condition, int menuid, string selectedviewquery, bool show_pie);
        Task<Reportquery?> GetReportquery(int groupid);
        Task<IEnumerable<tblsystems>?> GetreportbasedonQuery(string query);
        Task<string?> Getformatedquery(JArray jArrayfiltercollection);
        Task<int> GetmenuidbasedonSearch(string filtername);
    }
}
