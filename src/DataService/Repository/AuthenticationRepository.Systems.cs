using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataService.Repository
{
    public partial class AuthenticationRepository
    {
        public async Task<ValidCredential?> GetSystemCredential(string username, int target_id)
        {
            // Returns the first credential row joined to the system. It is null when the system
            // has no credential or the authentication row is missing. The password is returned as
            // stored.
            return await (from c in _context.Query<tblSystemCredentials>(Global.SelectedDatabase)
                          join a in _context.Query<tblDashAuthentication>(Global.SelectedDatabase) on c.authentication_id equals a.authentication_id
                          where c.system_id == target_id
                          select new ValidCredential { Username = a.username, Password = a.password, Authentication_id = a.authentication_id }).FirstOrDefaultAsync();
        }

        public tblsystems? Find_Machine_details(string systemName)
        {
            // Runs synchronously. A name matches either the DNS name or the IPv4 address; when
            // several systems match, one of them is returned.
            return _context.Query<tblsystems>(Global.SelectedDatabase).FirstOrDefault(s => s.dnsname == systemName || s.ip4address == systemName);
        }
    }
}
