using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataService.Repository
{
    public partial class AuthenticationRepository
    {
        /// <summary>
        /// The username is matched case-insensitively by lowering both sides. user_group is null
        /// when the user or its role row is missing. databaseChoice picks the database here, not
        /// Global.SelectedDatabase.
        /// </summary>
        public async Task<ValidCredential> CheckUserRolePermissionByUsername(string username, string databaseChoice)
        {
            return new ValidCredential
            {
                Username = username,
                user_group = await (from u in _context.Query<tbleportalusers>(databaseChoice)
                                    join r in _context.Query<tblportalusersroles>(databaseChoice) on u.role_id equals r.role_id
                                    where u.username!.ToLower() == username.ToLower()
                                    select r.role_name).FirstOrDefaultAsync(),
            };
        }
    }
}
