using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository
{
    public partial class UtilitiesRepository
    {
        /// <summary>
        /// How long a browser waits in the lobby for the external viewer to close.
        /// </summary>
        private static readonly TimeSpan LobbyTimeout = TimeSpan.FromSeconds(30);

        public async Task<List<Imagefiledata>> GetSoftwareFiles()
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            // An inner join, so an image whose category id has no category row is left out.
            // Ordering by id keeps the list stable between calls.
            return await (from i in context.Set<tblSoftwareImages>()
                          join c in context.Set<tblSoftwareImageCategory>() on i.image_category_id equals c.image_category_id
                          orderby i.image_id
                          select new Imagefiledata { id = i.image_id, name = i.image_name!, url = i.image_url!, category = c.image_category_name! }).ToListAsync();
        }

        /// <summary>
        /// The viewer's handshake: marks its tracked process closed; false when none is tracked.
        /// </summary>
        public async Task<bool> Updatestatus(int process_id, string browser_session_id, int system_id)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            // Writes straight to the database without loading rows. Every matching row is closed,
            // and the result is true when at least one row changed.
            return await context.Set<tblexternalapp_status>()
                .Where(a => a.process_id == process_id && a.browser_session_id == browser_session_id && a.system_id == system_id)
                .ExecuteUpdateAsync(a => a.SetProperty(s => s.is_closed, true)) > 0;
        }

        /// <summary>
        /// Starts tracking an external process as open.
        /// </summary>
        public async Task<bool> AddexternalThread(int process_id, string browser_session_id, int system_id)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            context.Set<tblexternalapp_status>().Add(new tblexternalapp_status { process_id = process_id, browser_session_id = browser_session_id, system_id = system_id });
            return await context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Long poll: answers "closed" as soon as the tracked process is closed, or "open" when
        /// LobbyTimeout passes first.
        /// </summary>
        public async Task<string> Waiting(int process_id, string browser_session_id, int system_id)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            // Local clock. A clock change while waiting can make the wait shorter or longer than
            // LobbyTimeout.
            var until = DateTime.Now + LobbyTimeout;
            // AnyAsync queries the database on every round. At one check per half second, that is
            // about 60 queries before "open".
            while (!await context.Set<tblexternalapp_status>().AnyAsync(a => a.process_id == process_id && a.browser_session_id == browser_session_id && a.system_id == system_id && a.is_closed))
            {
                if (DateTime.Now > until)
                {
                    return "open";
                }
                // There is no cancellation, so a browser that goes away still keeps this loop
                // running until the timeout.
                await Task.Delay(500);
            }
            return "closed";
        }

        public async Task<(string? error, string systemName)> GetSystemName(string systemName, int target_id, string username)
        {
            using var contexts = new DbContextFactory();
            var system = await contexts.GetContext(Global.SelectedDatabase).Set<tblsystems>()
                .FirstOrDefaultAsync(s => s.system_id == target_id && (s.dnsname == systemName || s.ip4address == systemName));
            // The row must match both the id and the name or address. The DNS name is returned, or
            // the IPv4 address when the DNS name is null.
            return system == null ? ("System not found: " + systemName, systemName) : (null, system.dnsname ?? system.ip4address!);
        }

        public Task<string> RestGet_API_for_data_UsingMachinename(string request, string systemName, string username, tblsystems? machine)
        {
            var document = JObject.Parse(request);
            // The machine's DNS name wins over the given name. When the machine has none, the
            // given name is sent.
            document["SystemName"] = machine?.dnsname ?? systemName;
            return RestRequestAsync(Global.ConstructHttpRequest(document.ToString()), (string)document["Command"]!);
        }
    }
}
