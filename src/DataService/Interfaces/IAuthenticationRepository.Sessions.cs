using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IAuthenticationRepository
    {
        /// <summary>
        /// The user's standing: null for an unknown user, ISVALIDUSER "YES" while the account is
        /// active and signed in.
        /// </summary>
        Task<ValidCredential?> Validateuserallsession(string username);

        /// <summary>
        /// The group that holds the system, 0 when none does.
        /// </summary>
        Task<int> GetSystemGroupId(string username, int target_id, string session_id);

        /// <summary>
        /// The user and session, encrypted with the active token key, for the other members of a
        /// group.
        /// </summary>
        Task<string> GeneratePayLoad(string username, string session_id);

        /// <summary>
        /// AccessGranted while the account is active and signed in; IsRoot for the first user.
        /// Null for an unknown user.
        /// </summary>
        Task<ValidCredential?> ValidateUser(string username, string session_id);
    }
}
