using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataService.Repository
{
    public partial class DBSelectorRepository
    {
        private IQueryable<tblsystems> SystemsNamed(string systemName)
        {
            // Shared by the lookups below. A name matches either the DNS name or the IPv4 address.
            return Query<tblsystems>(Global.SelectedDatabase).Where(s => s.dnsname == systemName || s.ip4address == systemName);
        }

        /// <summary>
        /// A system with a recorded error status is one whose connection failed.
        /// </summary>
        public async Task<ValidCredential?> GetSingleSystem(string systemName)
        {
            // An error_status of null or 0 maps to a null connectionstate; any other value maps to
            // "failed". No matching system gives a null result.
            return await SystemsNamed(systemName)
                .Select(s => new ValidCredential { connectionstate = s.error_status == null || s.error_status == 0 ? null : "failed" })
                .FirstOrDefaultAsync();
        }

        public async Task<int> GetSystemID(int targetId, string systemName)
        {
            // Matches by id or by name. Callers passing 0 as targetId match by name only, unless
            // some system has id 0. Returns 0 when nothing matches.
            return await Query<tblsystems>(Global.SelectedDatabase)
                .Where(s => s.system_id == targetId || s.dnsname == systemName || s.ip4address == systemName)
                .Select(s => s.system_id).FirstOrDefaultAsync();
        }

        public async Task<tblsystems?> GetSystemDetailsBasedOnSystemName(string systemName)
        {
            return await SystemsNamed(systemName).FirstOrDefaultAsync();
        }

        public async Task<tblMasterEvents> GetMasterEvent(int eventId)
        {
            // The interpolated string makes eventId a SQL parameter. SingleAsync throws when the
            // event is absent or appears more than once.
            return await GetOrCreateContext(Global.SelectedDatabase).Database
                .SqlQuery<tblMasterEvents>($"select event_id, event_desc, additional_details from master_events where event_id = {eventId}")
                .SingleAsync();
        }
    }
}
