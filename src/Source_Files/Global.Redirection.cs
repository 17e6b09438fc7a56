using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.DataService.Repository;
using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Net;

namespace MelsaNix.Source_Files
{
    // USB redirection, text redirection and boot to a text image.
    public partial class Global
    {
        // Agent commands of a boot-to-text session: firmware, USB and text redirection ("the BIOS
        // command file"), network and Fibre Channel ports, boot and function status, booting the
        // image, the management controller type and the boot configuration functions.
        public const string firmwareinventory = "firmwareinventory";
        public const string firmwareinventoryforbootconfig = "firmwareinventoryforbootconfig";
        public const string usbRedirection = "usbRedirection";
        public const string getexternalnic = "getexternalnic";
        public const string getexternalfcport = "getexternalfcport";
        public const string getinternalfcport = "getinternalfcport";
        public const string BootConfigStatus = "BootConfigStatus";
        public const string getbioscommandfile = "getbioscommandfile";
        public const string getfunctionstatus = "getfunctionstatus";
        public const string continuetextredirection = "continuetextredirection";
        public const string getbmotype = "getbmotype";
        public const string bootconfiginvoke = "bootconfiginvoke";

        /// <summary>
        /// The commands whose callers read what GetvalidJSON gives as the agent's reply, so it sends
        /// them itself.
        /// </summary>
        public static readonly HashSet<string> ReplyCommands = new()
        {
            HealthDetail, firmwareinventory, firmwareinventoryforbootconfig, usbRedirection, getexternalnic, getexternalfcport,
            getinternalfcport, BootConfigStatus, getbioscommandfile, getfunctionstatus, continuetextredirection, getbmotype, bootconfiginvoke,
        };

        /// <summary>
        /// The status an event of a boot-to-text session is closed with when it fails (setting 9).
        /// </summary>
        public static readonly Dictionary<int, string> basesettings = new() { [9] = "Failed" };

        /// <summary>
        /// The application's data, for code that is handed none.
        /// </summary>
        public static IDBSelector dbselector => new DBSelectorRepository(new DbContextFactory());

        public class TargetSetting
        {
            /// <summary>
            /// While a bulk boot runs on the system, its redirection actions report success without acting.
            /// </summary>
            public bool Bulk_bootTargetsetting { get; set; }
        }

        public class TargetSettings : ConcurrentDictionary<int, TargetSetting>
        {
            public new TargetSetting this[int target_id] => GetOrAdd(target_id, _ => new TargetSetting());
        }

        /// <summary>
        /// The settings of each system by id; a system has its settings from its first use.
        /// </summary>
        public static readonly TargetSettings target_settings = new();

        /// <summary>
        /// The console settings each user works with (Fetch_console_settings reads them).
        /// </summary>
        public static readonly ConcurrentDictionary<string, tblDashSettings> user_settings = new();

        public static void Fetch_console_settings(string username)
        {
            using var contexts = new DbContextFactory();
            user_settings[username] = contexts.GetContext(SelectedDatabase).Set<tblDashSettings>().AsNoTracking().OrderByDescending(s => s.id).First();
        }

        /// <summary>
        /// Whether the user may act on the system within the group: the user's role may run actions
        /// and the group of systems (menu 1) holds the system; a master group holds every system.
        /// </summary>
        public static bool ValidateUserForAction(string username, string group_name, string systemName, bool isAndroidUser)
        {
            using var contexts = new DbContextFactory();
            var context = contexts.GetContext(SelectedDatabase);
            bool mayAct = (from u in context.Set<tbleportalusers>()
                           join r in context.Set<tblportalusersroles>() on u.role_id equals r.role_id
                           where u.username!.ToLower() == username.ToLower() && r.role_name == "Standard User"
                           select u).Any();
            var system = context.Set<tblsystems>().Where(s => s.dnsname == systemName || s.ip4address == systemName).Select(s => s.system_id);
            return mayAct && (context.Set<tblMasterGroupNames>().Any(g => g.menu_id == 1 && g.group_name == group_name)
                || (from g in context.Set<tblGroupNames>()
                    join gs in context.Set<tblGroupSystems>() on g.group_id equals gs.group_id
                    where g.menu_id == 1 && g.group_name == group_name && system.Contains(gs.system_id)
                    select g).Any());
        }

        /// <summary>
        /// Whether the system target_id is stored, so that it can be acted on.
        /// </summary>
        public static bool IsSystemStored(int target_id)
        {
            using var contexts = new DbContextFactory();
            return contexts.GetContext(SelectedDatabase).Set<tblsystems>().Any(s => s.system_id == target_id);
        }

        /// <summary>
        /// The event of an action on a system, with the title and the description of its master event
        /// (eventId in master_events; the title when there is none), "XXXX" replaced by the system.
        /// </summary>
        public static Events CreateEvent(string username, string originIP, string eventName, int eventId, string systemName, string group_name, string requestFrom, int target_id)
        {
            using var contexts = new DbContextFactory();
            string? description = contexts.GetContext(SelectedDatabase).Database
                .SqlQuery<string>($"select event_desc as \"Value\" from master_events where event_id = {eventId}").AsEnumerable().FirstOrDefault();
            return new Events
            {
                eventId = eventId, eventName = eventName, eventDescr = (description ?? eventName).Replace("XXXX", systemName),
                system_id = target_id, system_name = systemName, group_name = group_name, profile_name = eventName, action_type = eventName,
                user_id = username, session_id = "", date_created = DateTime.Now,
            };
        }

        /// <summary>
        /// Records what an event came to in the activity log: its description, on the target, by the user.
        /// </summary>
        public static void UpdateEvent(string description, int eventId, string username, string modifiedBy, string requestFrom, int eventCount, int deviceCount, int processCount, string target, string sessionIDName = "")
        {
            new UtilitiesRepository().AddLogs(LogSeverity.Information, logsource, "Redirection", description, target, username).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The event of a connection to the system target_id that failed (state 0) or was made.
        /// </summary>
        public static Events DeviceConnectivity(string username, string requestFrom, int target_id, int state, string modifiedBy, string action, object? details, string title)
        {
            return new Events
            {
                system_id = target_id, system_name = "", group_name = "", profile_name = title, action_type = action, user_id = username, session_id = "",
                information = title + (state == 0 ? ": the connection failed" : ": connected"), is_success = state != 0, is_completed = true, date_created = DateTime.Now,
            };
        }

        public static void WriteErrorLog(Exception ex, string module, string systemName)
        {
            Serilog.Log.Error(ex, "{Module} on {System}", module, systemName);
        }

        /// <summary>
        /// The text redirection reply as the client gets it.
        /// </summary>
        public static TextRedirectionCollection TextResponse(TextRedirectionCollection response) => response;

        /// <summary>
        /// The request that runs a command on the remote console of a system, through the agent.
        /// </summary>
        public static HttpWebRequest ConstructHttpRequestForRemoteConsole(string command, string systemName)
        {
            return ConstructHttpRequest(new JObject { ["Command"] = command, ["SystemName"] = systemName }.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
