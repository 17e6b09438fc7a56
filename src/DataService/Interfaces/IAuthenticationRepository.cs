/*
 * Declares calls for authentication schemes, application backups and stored credentials;
 * AddAuthData takes uploaded files alongside the credentials and returns a string result.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Microsoft.AspNetCore.Http;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IAuthenticationRepository
    {
        Task<IEnumerable<Scheme>> GetSchemes();
        Task<List<ApplicationBackup>?> GetAppBackups();
        Task<string> AddAuthData(DashCredentials dashCredentials, List<IFormFile> files);
        Task<DashCredentialsDetails> GetAuthenticationDetails();
    }
}
