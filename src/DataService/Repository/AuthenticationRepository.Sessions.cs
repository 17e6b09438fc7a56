using MelsaNix.DataAccess.Tables;
using MelsaNix.Helper;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository
{
    public partial class AuthenticationRepository
    {
        private Task<tbleportalusers?> FindPortalUser(string username)
        {
            // Plain equality on username, unlike the ToLower match in
            // CheckUserRolePermissionByUsername. Null when no row matches.
            return _context.Query<tbleportalusers>(Global.SelectedDatabase).FirstOrDefaultAsync(u => u.username == username);
        }

        public async Task<ValidCredential?> Validateuserallsession(string username)
        {
            var user = await FindPortalUser(username);
            // ISVALIDUSER is "YES" only when is_active and session_active are both true. An
            // unknown user gives null, not "NO".
            return user == null ? null : new ValidCredential { Username = user.username, ISVALIDUSER = user.is_active && user.session_active ? "YES" : "NO" };
        }

        public Task<int> GetSystemGroupId(string username, int target_id, string session_id)
        {
            // Only target_id filters. The result is 0 when the system is in no group; when it is
            // in several, one of them is returned in no set order.
            return _context.Query<tblGroupSystems>(Global.SelectedDatabase).Where(g => g.system_id == target_id).Select(g => g.group_id).FirstOrDefaultAsync();
        }

        public Task<string> GeneratePayLoad(string username, string session_id)
        {
            // Compact JSON, for example {"username":"a","session_id":"s1"}, encrypted with
            // whatever key Global reports as active at the moment of the call.
            string payload = new JObject { ["username"] = username, ["session_id"] = session_id }.ToString(Newtonsoft.Json.Formatting.None);
            // The work is synchronous; the Task only wraps the finished string.
            return Task.FromResult(AesEncryptionService.EncryptString(new Global().GetActiveTokenKey(), payload));
        }

        public async Task<ValidCredential?> ValidateUser(string username, string session_id)
        {
            var user = await FindPortalUser(username);
            if (user == null)
            {
                return null;
            }
            // Root means no user has a smaller user_id, so only the user with the lowest id is
            // root.
            bool isRoot = !await _context.Query<tbleportalusers>(Global.SelectedDatabase).AnyAsync(u => u.user_id < user.user_id);
            // AccessGranted needs both is_active and session_active.
            return new ValidCredential { Username = user.username, AccessGranted = user.is_active && user.session_active, IsRoot = isRoot };
        }
    }
}
