using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces;

/// <summary>
/// Lists and searches computers found in Active Directory, with their availability status.
/// </summary>
public interface IActiveDirectoryService
{
    /// <summary>
    /// Gets all computers from Active Directory and checks their availability status
    /// </summary>
    /// <param name="ouPath">Optional OU path to filter computers (e.g., "LDAP://OU=Computers,DC=domain,DC=com")</param>
    /// <returns>Result containing list of computer information and their availability status</returns>
    Task<List<ComputerInfo>> GetAllComputers(string? ouPath = null);

    /// <summary>
    /// Searches for computers by name or partial name
    /// </summary>
    /// <param name="searchTerm">Search term to match against computer names</param>
    /// <param name="ouPath">Optional OU path to limit the search scope</param>
    /// <returns>Result containing matching computers and their availability</returns>
    Task<List<ComputerInfo>> SearchComputers(string searchTerm, string? ouPath = null);
}
