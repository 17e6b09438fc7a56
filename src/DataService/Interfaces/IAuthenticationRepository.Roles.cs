using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IAuthenticationRepository
    {
        /// <summary>
        /// The user with the name of the user's role as user_group (null for an unknown user).
        /// </summary>
        Task<ValidCredential> CheckUserRolePermissionByUsername(string username, string databaseChoice);
    }
}
