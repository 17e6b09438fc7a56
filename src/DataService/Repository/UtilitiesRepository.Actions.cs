using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Net;

namespace MelsaNix.DataService.Repository
{
    public partial class UtilitiesRepository
    {
        private static Task<tbleportalusers?> FindActiveUser(DbContext context, string username)
        {
            // Only active users match, and the name is compared case-insensitively.
            return context.Set<tbleportalusers>().FirstOrDefaultAsync(u => u.username!.ToLower() == username.ToLower() && u.is_active);
        }

        public async Task<ValidCredential> CheckConnection(string username, string session_id, string group_name, int target_id, string systemName, string connection_id)
        {
            // The context is disposed before the remote request, so no database connection is held
            // while waiting on it.
            using (var contexts = new DbContextFactory())
            {
                if (await FindActiveUser(contexts.GetContext(Global.SelectedDatabase), username) == null)
                {
                    // An unknown user and an inactive one both report LockedUser.
                    return new ValidCredential { status = "LockedUser", message = "User " + username + " is locked" };
                }
            }
            var reply = JObject.Parse(await RestRequestAsync(Global.ConstructHttpRequest(await GetvalidJSON(username, 0, systemName, Global.powerstatus, string.Empty, 0)), Global.powerstatus));
            try
            {
                // Only CheckHostError is caught; a reply that is not JSON makes JObject.Parse
                // throw to the caller.
                Global.CheckHostError(reply, systemName);
            }
            catch (Exception e)
            {
                return new ValidCredential { status = "NoResponse", message = e.Message };
            }
            return new ValidCredential { status = "Connected" };
        }

        public async Task<CommandError> ProcessRequest(string method, string deviceAddress, string username, string amtUserName, string amtPassword, int instance, int target_id, string systemName, string URL = "")
        {
            var request = JObject.Parse(await GetvalidJSON(username, 0, deviceAddress, method, method, instance, null, string.Empty, URL));
            // These overwrite whatever credentials GetvalidJSON put in the request.
            request["UserName"] = amtUserName;
            request["Password"] = amtPassword;
            var reply = JObject.Parse(await RestRequestAsync(Global.ConstructHttpRequest(request.ToString()), method));
            // A nested "error" object is read when present, otherwise the reply itself. A missing
            // ErrorCode counts as 0, which is Success.
            var error = reply["error"] as JObject ?? reply;
            int code = (int?)error["ErrorCode"] ?? 0;
            return new CommandError
            {
                errorCode = code,
                errorMessage = (string?)error["ErrorMessage"],
                status = code == 0 ? "Success" : "Failed",
                code = (code == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest).ToString(),
            };
        }

        public async Task SaveNotifications_System(Events events, string systemName, string session_id, string username, string source, bool Sendsuccess, bool Sendinfo, bool SenderrorinBulk, bool SendSuccessinBulk, bool Sendinfoinbulk, int[] targetIds)
        {
            foreach (int target_id in targetIds)
            {
                // One event per target id, so an empty array writes nothing; "{User}" in the
                // description becomes the username.
                await Addevents(new Events
                {
                    system_id = target_id, system_name = systemName, group_name = events.group_name ?? "", profile_name = events.profile_name ?? "", action_type = events.action_type ?? "",
                    information = events.eventDescr.Replace("{User}", username), session_id = session_id ?? "", user_id = username, is_success = Sendsuccess, is_completed = true,
                }, true);
            }
        }

        public void SaveNotifications_Error(string eventId, string? eventName, string description, string systemName, string severity, string session_id, string username, string source, bool Sendsuccess, bool Senderror, bool Senderrorinbulk, bool Sendinfoinbulk, bool Sendsuccessinbulk)
        {
            // Blocks the calling thread until the event is written.
            Addevents(new Events
            {
                system_name = systemName, group_name = "", profile_name = eventName ?? "", action_type = eventName ?? "", information = description,
                session_id = session_id ?? "", user_id = username, is_success = false, is_completed = true,
            }, true).GetAwaiter().GetResult();
        }

        public Task EventsSave(Events events)
        {
            return Addevents(events, true);
        }

        public async Task<bool> CheckSessionId(string username, string session_id, string? user_group)
        {
            using var contexts = new DbContextFactory();
            // session_id and user_group are not compared; only an open session on an active user
            // counts.
            return (await FindActiveUser(contexts.GetContext(Global.SelectedDatabase), username))?.session_active == true;
        }

        public async Task<string> Get_TPRNO_AccordingSession(string username, string session_id, string databaseChoice)
        {
            using var contexts = new DbContextFactory();
            var user = await FindActiveUser(contexts.GetContext(databaseChoice), username);
            // "0" covers an unknown user, an inactive one and a closed session alike.
            return user?.session_active == true ? user.user_id.ToString() : "0";
        }
    }
}
