using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.Helper;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository
{
    public partial class UtilitiesRepository
    {
        public (string, string) Login_Credentials_For_Agent(string ipaddress, string username)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            // Only composed here, not run: it becomes a subquery of the next query. A system
            // matches by IPv4 address or by DNS name.
            var ofSystem = from s in context.Set<tblsystems>()
                           join c in context.Set<tblSystemCredentials>() on s.system_id equals c.system_id
                           where s.ip4address == ipaddress || s.dnsname == ipaddress
                           select c.authentication_id;
            // Credentials tied to the system sort first, then the rest by lowest id. So with no
            // tied credential, any active one is used. With no active row at all, both strings are
            // empty.
            var credential = context.Set<tblDashAuthentication>().Where(a => a.is_active)
                .OrderBy(a => ofSystem.Contains(a.authentication_id) ? 0 : 1).ThenBy(a => a.authentication_id)
                .Select(a => new { a.username, a.password }).FirstOrDefault();
            return (credential?.username ?? string.Empty, credential?.password ?? string.Empty);
        }

        public void updateConnectionState(int target_id, int state)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            var system = context.Set<tblsystems>().FirstOrDefault(s => s.system_id == target_id);
            if (system != null)
            {
                // State 0 is a lost connection: the transport's error code -1; any other state clears it.
                system.error_status = state == 0 ? -1 : null;
                context.SaveChanges();
            }
        }

        public async Task<ValidCredential?> GetConfigureCredentials(string username, string session_id)
        {
            using var contexts = new DbContextFactory();
            var user = await contexts.GetContext(Global.SelectedDatabase).Set<tbleportalusers>().FirstOrDefaultAsync(u => u.username == username && u.session_active);
            // USER_ID is the username encrypted with the active token key. A user without an
            // active session gives null.
            return user == null ? null : new ValidCredential { Username = user.username, USER_ID = AesEncryptionService.EncryptString(new Global().GetActiveTokenKey(), user.username!) };
        }

        /// <summary>
        /// Either name or address matches, and the first row wins. If one system's DNS name equals
        /// another's address, the query does not fix which one that is.
        /// </summary>
        private static Task<tblsystems?> FindSystem(DbContext context, string systemName)
        {
            return context.Set<tblsystems>().FirstOrDefaultAsync(s => s.dnsname == systemName || s.ip4address == systemName);
        }

        public async Task<int?> GetsystemID(string systemName)
        {
            using var contexts = new DbContextFactory();
            return (await FindSystem(contexts.GetContext(Global.SelectedDatabase), systemName))?.system_id;
        }

        public async Task<Models.Host?> GetHost(string systemName, string username, string session_id)
        {
            using var contexts = new DbContextFactory();
            var system = await FindSystem(contexts.GetContext(Global.SelectedDatabase), systemName);
            return system == null ? null : new Models.Host { IPADDRESS = system.ip4address };
        }

        public Task<JArray> GetAllSystems(string json, string username, string session_id)
        {
            // The list is the caller's JSON as sent; text that is not a JSON array throws.
            return Task.FromResult(JArray.Parse(json));
        }

        public async Task<System_mast?> GetSystemDetails(int? system_id)
        {
            using var contexts = new DbContextFactory();
            // A null id matches no row, so the result is null.
            var system = await contexts.GetContext(Global.SelectedDatabase).Set<tblsystems>().FirstOrDefaultAsync(s => s.system_id == system_id);
            return system == null ? null : new System_mast { SystemName = system.dnsname };
        }
    }
}
