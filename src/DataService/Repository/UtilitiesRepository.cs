using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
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
        /// The request document for the agent: the command, every argument given, and the system's
        /// credentials (the given authentication, else the one stored for the system). For
        /// HealthDetail and the other Global.ReplyCommands the request is sent here and the agent's
        /// reply is returned.
        /// </summary>
        public async Task<string> GetvalidJSON(string username, int authenticationid, string systemName, string command, string action, int instanceNumber, IPAddress ipaddress = null, string instanceValue = "", string URL = "", int powerstateCode = 0, bool isdiscovering = false, string discoveryType = "")
        {
            using var contexts = new DbContextFactory();
            return await GetvalidJSONForIPRange(username, contexts.GetContext(Global.SelectedDatabase), authenticationid, systemName, command, action, instanceNumber, ipaddress, instanceValue, URL, powerstateCode, isdiscovering, discoveryType);
        }

        public async Task<string> GetvalidJSONForIPRange(string username, DbContext context, int authenticationid, string systemName, string command, string action, int instanceNumber, IPAddress ipaddress, string instanceValue, string URL, int powerstateCode, bool isdiscovering, string discoveryType = "")
        {
            if (authenticationid == 0)
            {
                authenticationid = await (from s in context.Set<tblsystems>()
                                          join c in context.Set<tblSystemCredentials>() on s.system_id equals c.system_id
                                          where s.dnsname == systemName || s.ip4address == systemName
                                          select c.authentication_id).FirstOrDefaultAsync();
            }
            var credential = await context.Set<tblDashAuthentication>().FirstOrDefaultAsync(a => a.authentication_id == authenticationid);
            var settings = await context.Set<tblDashSettings>().OrderByDescending(a => a.id).FirstOrDefaultAsync();
            string json = new JObject
            {
                ["Command"] = command,
                ["SystemName"] = systemName,
                ["UserName"] = credential?.username ?? username,
                ["Password"] = credential?.password ?? string.Empty,
                ["Action"] = action,
                ["InstanceNumber"] = instanceNumber,
                ["IPAddress"] = ipaddress?.ToString(),
                ["InstanceValue"] = instanceValue,
                ["URL"] = URL,
                ["PowerStateCode"] = powerstateCode,
                ["IsDiscovering"] = isdiscovering,
                ["DiscoveryType"] = discoveryType,
                ["Transport"] = string.IsNullOrEmpty(settings?.https_port) ? "Http" : "Https",
                ["AcceptSelfSigned"] = settings?.accept_selfsigned_cert ?? true,
            }.ToString(Formatting.None);
            return Global.ReplyCommands.Contains(command) ? await RestRequestAsync(Global.ConstructHttpRequest(json), command) : json;
        }

        /// <summary>
        /// Sends a request to the agent and gives its reply, or the error document of AMPRestHost.
        /// </summary>
        public Task<string> RestRequestAsync(HttpWebRequest request, string command)
        {
            return Task.Run(() => new AMPRestHost().CallRestApi(request));
        }

        /// <summary>
        /// The same for a request that acts on a whole group.
        /// </summary>
        public Task<string> RestGroupAsyncRequest(HttpWebRequest request, string command)
        {
            return RestRequestAsync(request, command);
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
