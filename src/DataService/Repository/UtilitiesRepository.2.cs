using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace MelsaNix.DataService.Repository
{
    // The interface's credential, time, help, web and process helpers.
    public partial class UtilitiesRepository
    {
        public async Task<List<AuthenticatedUser>?> GetAuthenticationDetails()
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            return await context.Set<tblDashAuthentication>().Join(context.Set<Scheme>(), d => d.scheme_id, s => s.scheme_id, (d, s) => new AuthenticatedUser
            {
                authentication_id = d.authentication_id,
                identifier = d.identifier,
                scheme_id = s.scheme_id,
                scheme_name = s.scheme_name,
                username = d.username,
                password = d.password,
                owner = d.owner,
                date_created = d.date_created,
                user_modified = d.user_modified,
                date_modified = d.date_modified,
                is_active = d.is_active,
            }).ToListAsync();
        }

        /// <summary>
        /// The credential stored for a system (by id, else by name), or null when it has none.
        /// </summary>
        public async Task<ValidCredential?> Getvalidcredentials(string systemName, int target_id, string selectedradioitem = "")
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(Global.SelectedDatabase);
            var credential = await (from s in context.Set<tblsystems>()
                                    join c in context.Set<tblSystemCredentials>() on s.system_id equals c.system_id
                                    join a in context.Set<tblDashAuthentication>() on c.authentication_id equals a.authentication_id
                                    where s.system_id == target_id || s.dnsname == systemName
                                    select a).FirstOrDefaultAsync();
            var settings = await context.Set<tblDashSettings>().OrderByDescending(a => a.id).FirstOrDefaultAsync();
            return credential == null ? null : new ValidCredential
            {
                Username = credential.username,
                Password = credential.password,
                Authentication_id = credential.authentication_id,
                IsSelfsigned = settings?.accept_selfsigned_cert ?? true,
                SystemType = selectedradioitem,
            };
        }

        public Task<ValidCredential?> GetvalidADcredentials(string systemName, int target_id, string selectedradioitem = "")
        {
            return Getvalidcredentials(systemName, target_id, selectedradioitem);
        }

        /// <summary>
        /// Seconds since 1970 as local date and time.
        /// </summary>
        public string Epoch2String(string TS)
        {
            return DateTimeOffset.FromUnixTimeSeconds(long.Parse(TS)).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Restarts the system through the agent (Master Bus Reset).
        /// </summary>
        public async Task<bool> RebootSystem(string systemName)
        {
            string request = await GetvalidJSON(string.Empty, 0, systemName, Global.applypowerstate, string.Empty, 0, powerstateCode: 10);
            var reply = JObject.Parse(await RestRequestAsync(Global.ConstructHttpRequest(request), "applypowerstate"));
            return ((int?)(reply["error"] ?? reply)["ErrorCode"] ?? 0) == 0;
        }

        public async Task<string> GetWebRequestAsync(string url)
        {
            using var client = new HttpClient();
            return await client.GetStringAsync(url);
        }

        /// <summary>
        /// The address of a help topic: the page and anchor under the help URL, on the given host.
        /// </summary>
        public string ShowHTMLHelpTopic(string page, string anchor, string url, string hostname)
        {
            var address = new UriBuilder(url) { Host = hostname };
            address.Path = address.Path.TrimEnd('/') + "/" + page;
            address.Fragment = anchor;
            return address.Uri.ToString();
        }

        /// <summary>
        /// Runs a command line (the program, then its arguments) and gives what it wrote.
        /// </summary>
        public async Task<string> RunExternalProcess(string arguments)
        {
            var parts = arguments.Trim().Split(' ', 2);
            using var process = Process.Start(new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : string.Empty) { RedirectStandardOutput = true })!;
            string output = await process.StandardOutput.ReadToEndAsync();
            await process.WaitForExitAsync();
            return output;
        }
    }
}
