/*
 * Declares one call that returns a nullable summary for the given username.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces;

public interface ISummaryDetailsRepository
{
    Task<Summarydetails?> GetSummaryDetails(string username);
}
