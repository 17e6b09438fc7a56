using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Shared helpers: activity logs, events, hashing, and the requests sent to the management agent.
    /// Each database call makes its own context, because range discovery calls these helpers from
    /// many tasks at once.
    /// </summary>
    public partial class UtilitiesRepository : IUtilitiesRepository
    {
        private readonly IConfiguration Configuration;

        public UtilitiesRepository(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public async Task<bool> AddLogs(LogSeverity logSeverity, string source, string component, string description, string inputs, string username)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            context.Set<tblActivityLog>().Add(new tblActivityLog
            {
                severity = (int)logSeverity,
                log_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                source = source,
                component = component,
                short_description = description,
                system = inputs,
                owner = username,
                date_created = DateTime.Now,
                user_modified = username,
                date_modified = DateTime.Now,
            });
            return await context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Opens an event (is_new) or closes it. Closing changes only what the closing call sets, and
        /// an event whose opening failed (id 0) is stored whole so that callers can read it back.
        /// </summary>
        public async Task<int> Addevents(Events events, bool is_new)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            var stored = is_new ? null : await context.Set<Events>().FirstOrDefaultAsync(e => e.event_id == events.event_id);
            if (stored == null)
            {
                events.event_id = 0;
                events.date_created = events.date_created == default ? DateTime.Now : events.date_created;
                context.Set<Events>().Add(events);
            }
            else
            {
                stored.information = events.information;
                stored.is_success = events.is_success;
                stored.is_completed = events.is_completed;
                stored.json_response = events.json_response;
                stored.date_modified = events.date_modified ?? DateTime.Now;
            }
            await context.SaveChangesAsync();
            return stored?.event_id ?? events.event_id;
        }

        /// <summary>
        /// Lower-case hex of HMAC-SHA256(key = salt, message), both as UTF-8.
        /// </summary>
        public string ComputeHmacSha256(string message, string salt)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(salt));
            return Convert.ToHexStringLower(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
        }
    }
}
