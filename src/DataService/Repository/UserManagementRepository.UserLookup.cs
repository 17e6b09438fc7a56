/*
 * Looks up one portal user by username, keeping only users whose role_id matches a row in the
 * roles table, and returns a new user object carrying just the identity, contact, status, owner
 * and role fields.
 */
using Microsoft.EntityFrameworkCore;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Source_Files;
using MelsaNix.DataAccess.Tables;
namespace MelsaNix.DataService.Repository
{
    public partial class UserManagementRepository : IUserManagementRepository
    {
        public async Task<tbleportalusers> GetbyUsername(string username)
        {
            // The inner join drops users with no matching role; role columns are not copied into
            // the result.
            var query = dBSelector.Query<tbleportalusers>(Global.SelectedDatabase)
                .Join(
                    dBSelector.Query<tblportalusersroles>(Global.SelectedDatabase),
                    p => p.role_id,
                    u => u.role_id,
                    (p, u) => new { p, u }
                )
                .Where(h => h.p.username == username) // filter by username
                .Select(h => new tbleportalusers
                {
                    user_id = h.p.user_id,
                    username = h.p.username,
                    email = h.p.email,
                    is_active = h.p.is_active,
                    owner = h.p.owner,
                    role_id = h.p.role_id,
                });

            // Yields null when nothing matches, and throws if more than one joined row matches.
            var result = await query.SingleOrDefaultAsync();

            return result;
        }
    }
}
