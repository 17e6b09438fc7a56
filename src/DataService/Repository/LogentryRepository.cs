/*
 * Gathers management log entries from one system or from every active system in a group, turns
 * them into display form and, for a single system, stores them as events. GetLogentry checks the
 * caller's decrypted credentials and access rights first. It then picks the target hosts and asks
 * the service at Global.GetUriInfo for each host's raw log JSON. Each response goes to
 * GetLogentryfromDB, which maps severity codes to Event names and reformats timestamps. Results
 * build up in the logEntriesList field, so they persist across calls on the same repository
 * instance.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Diagnostics;
using MelsaNix.Source_Files;
using Host = MelsaNix.Models.Host;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Repository that validates the caller, fetches logs over HTTP, notifies SignalR group peers
    /// and hands single-system entries to EventRepository for saving.
    /// </summary>
    public class LogentryRepository : ILogentryRepository
    {
        /// <summary>
        /// Database selector, passed on to EventRepository when single-system entries are saved.
        /// </summary>
        private readonly IDBSelector _context;
        private HttpWebRequest httprequest;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
        /// <summary>
        /// SignalR hub used to tell other members of the caller's group that a group-wide fetch has
        /// started.
        /// </summary>
        private IHubContext<NotifyHub, INotifyHub> _hubContext;
        /// <summary>
        /// Shared result list. The group path appends to it without clearing, while the single-host
        /// path replaces it.
        /// </summary>
        List<LogEntry> logEntriesList = new List<LogEntry>();
        public LogentryRepository(IDBSelector _context, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository, IHubContext<NotifyHub, INotifyHub> hubContext)
        {

            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            this._context = _context;
            this._hubContext = hubContext;
        }
        /// <summary>
        /// Returns the collected entries. It returns the list as it stands when access is denied,
        /// no system id resolves, or an HTTP or parsing step throws inside the request block.
        /// </summary>
        public async Task<List<LogEntry>> GetLogentry(string systemName, int target_id, string username, string session_id, string group_name, string connection_id)
        {
            bool isvalid = true;

            Host host = new();
            try
            {
                string Payload_Token = await authenticateRepository.GeneratePayLoad(username, session_id);
                // The payload token is made before any check, but from here on access stays denied
                // unless a credential branch below grants it.
                isvalid = false;
                var credentials = await utilitiesRepository.GetConfigureCredentials(username, session_id);
                if (credentials != null)
                {
                    string token_key = new Global().GetActiveTokenKey();
                    // The stored USER_ID is encrypted with the active token key, so it must
                    // decrypt to exactly the supplied username to pass.
                    string userid = new Global().Decrypt(credentials.USER_ID, token_key);
                    if ((!string.IsNullOrEmpty(userid)) && (username == userid))
                    {
                        // The account literally named ADMP skips ValidateUser. Every other user
                        // needs AccessGranted or IsRoot.
                        if (userid != "ADMP")
                        {
                            var authenticate = await authenticateRepository.ValidateUser(userid, session_id);
                            if (authenticate != null)
                            {
                                if ((authenticate.AccessGranted == true) || (authenticate.IsRoot == true))
                                {
                                    isvalid = true;
                                }
                            }
                        }
                        else
                        {
                            isvalid = true;
                        }
                    }
                };

                // When the caller is not valid, nothing is fetched and the field's current
                // contents are returned.
                if (isvalid == true)
                {

                    JArray all_systems = new JArray();
                    int? system_id = 0;

                    // MainGroup handles one system: target_id 0 means look the id up by
                    // systemName, and any other value is used directly.
                    if (group_name == "MainGroup")
                    {
                        all_systems = new JArray();
                        if (target_id == 0)
                        {

                            system_id = await utilitiesRepository.GetsystemID(systemName);
                        }
                        else
                        {
                            system_id = target_id;
                        }

                        if (system_id == null || system_id == 0)
                        {
                            // A null or zero id stops here without clearing the field, so entries
                            // from an earlier call on this instance come back.
                            return logEntriesList;
                        }
                        else
                        {
                            host = await utilitiesRepository.GetHost(systemName, username, session_id);
                        }
                    }
                    else
                    {
                        all_systems = await utilitiesRepository.GetAllSystems(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Source_Files", "Systems.json")), username, session_id);
                    }

                    if (host != null || all_systems.Count >= 0)
                    {
                        using (var client = new HttpClient())
                        {
                            try
                            {
                                // Each host request gets 500 ms. A timeout throws, and the catch
                                // below returns whatever has been gathered so far.
                                client.Timeout = TimeSpan.FromMilliseconds(500);
                                string url = await new Global().GetUriInfo();

                                HttpResponseMessage requestmsg;

                                string fin_response = string.Empty;
                                dynamic json_response;


                                if (all_systems.Count > 0)
                                {
                                    // Peers in the group, except the calling connection, get the
                                    // payload token, flagged true with the value 10.
                                    await _hubContext.Clients.GroupExcept(group_name, new[] { connection_id }).ReceiveMessage(group_name, Payload_Token, true, 10, string.Empty, string.Empty);
                                    foreach (var c in all_systems)
                                    {
                                        JObject res = JObject.Parse(c.ToString());

                                        Debug.WriteLine(res["Host_Name"].Value<string>() + " --> " + res["System_ID"].Value<int>());
                                        // Only entries whose Status is exactly "Active" are
                                        // queried. Inactive ones are printed to the debug output
                                        // but skipped.
                                        if (res["Status"].Value<string>() == "Active")
                                        {
                                            host = await utilitiesRepository.GetHost(res["Host_Name"].Value<string>(), username, session_id);

                                            // The host name and the host object serialized to JSON
                                            // are joined straight into the URL path, ending with
                                            // the fixed segment DLK.
                                            requestmsg = await client.GetAsync(url + "/Messages/GetLogEntriesnew/" + res["Host_Name"].Value<string>() + "/" + JsonConvert.SerializeObject(host) + "/" + "DLK");


                                            if (requestmsg.IsSuccessStatusCode)
                                            {
                                                fin_response = await requestmsg.Content.ReadAsStringAsync();
                                                // A failed status only records the reason phrase, so
                                                // that system adds nothing and the loop goes on to
                                                // the next one.
                                                logEntriesList.AddRange(await GetLogentryfromDB(res["Host_Name"].Value<string>(), res["System_ID"].Value<int>(), fin_response, credentials.USER_ID));
                                            }
                                            else
                                            {
                                                json_response = $"Error: {requestmsg.ReasonPhrase}";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // host starts as a new Host rather than null, so this branch
                                    // also runs when a group's system list is empty.
                                    if (host != null)
                                    {
                                        logEntriesList = new List<LogEntry>();
                                        requestmsg = await client.GetAsync(url + "/Messages/GetLogEntriesnew/" + host.IPADDRESS + "/" + JsonConvert.SerializeObject(host) + "/" + "DLK");


                                        if (requestmsg.IsSuccessStatusCode)
                                        {
                                            fin_response = await requestmsg.Content.ReadAsStringAsync();
                                            // Entries fetched for one host replace the list rather
                                            // than adding to it.
                                            logEntriesList = await GetLogentryfromDB(host.IPADDRESS, 1234, fin_response, username);
                                            //saving to database
                                            events_mast ev = new();

                                            EventRepository eventRepository = new EventRepository(_context);
                                            // Saving needs the system's record. Without it the
                                            // entries are still returned but not stored.
                                            System_mast sm=await utilitiesRepository.GetSystemDetails( system_id);
                                            if (sm is not null)
                                            {
                                                for (int i = 0; i < logEntriesList.Count; i++)
                                                {
                                                    ev = new();
                                                    // By now SEV holds an Event name from
                                                    // GetLogentryfromDB, so parsing it back yields the
                                                    // numeric severity. For example, a raw "5" became
                                                    // the name for 4 and is stored as 4.
                                                    ev.SEV = (int)Enum.Parse(typeof(Event), logEntriesList[i].SEV);
                                                    ev.LN = logEntriesList[i].LN;
                                                    ev.MSG = logEntriesList[i].MSG;
                                                    // SL went through a uint cast earlier, and
                                                    // Convert.ToInt32 throws if that value is above
                                                    // int.MaxValue.
                                                    ev.SL = Convert.ToInt32(logEntriesList[i].SL);
                                                    ev.TS = logEntriesList[i].TS;
                                                    ev.SYSTEM_ID = system_id.ToString();
                                                    ev.SYSTEM_NAME = sm.SystemName;

                                                    eventRepository.SaveEvent(ev);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            json_response = $"Error: {requestmsg.ReasonPhrase}";
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure inside the request block ends the call with the
                                // partial list instead of an error.
                                return logEntriesList;
                            }
                            finally
                            {
                                client.Dispose();
                            }
                        }
                    }
                    else
                    {
                        return logEntriesList;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the request block, such as credential or system lookups, are
                // rethrown as a plain Exception carrying only the message.
                throw new Exception(ex.Message);
            }

            return logEntriesList;
        }
        /// <summary>
        /// Turns one host's JSON reply into LogEntry objects. Every member gives exactly one entry,
        /// and entries whose timestamp won't parse get a placeholder.
        /// </summary>
        public async Task<List<LogEntry>> GetLogentryfromDB(string system_name, int system_id, string json_response, string user_id)
        {
            List<LogEntryMember> LogEntries = new List<LogEntryMember>();
            List<LogEntry> logEntriesList = new List<LogEntry>();
            try
            {
                DateTime tim;
                JArray members = new JArray();
                JObject Res = JObject.Parse(json_response);
                try
                {
                    // Host-reported errors are checked before Members is read, and any exception
                    // is rethrown with an "Error: " prefix.
                    Global.CheckHostError(Res, system_name);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: " + ex.Message);
                }

                // A reply without a Members array makes this cast or the loop throw, which ends in
                // the ArgumentException below.
                members = (JArray)Res["Members"];
                LogEntries = new List<LogEntryMember>();
                foreach (JToken m in members)
                {
                    LogEntries.Add(new LogEntryMember(m["InstanceNumber"].Value<int>(), m["RecordID"].Value<string>(), m["RecordData"].Value<string>(), m["PerceivedSeverity"].Value<string>(), m["CreationTimeStamp"].Value<string>(), m["LogName"].Value<string>()));

                }
                List<LogEntry> result1 = new List<LogEntry>();
                LogEntry logEntry = new LogEntry();
                for (int i = 0; i < LogEntries.Count; i++)
                {
                    logEntry = new LogEntry();
                    logEntry.LN = LogEntries[i].LogName;
                    logEntry.MSG = LogEntries[i].RecordData;
                    logEntry.SEV = LogEntries[i].PerceivedSeverity.ToString();
                    // InstanceNumber becomes the sequence number SL through an unchecked uint
                    // cast.
                    logEntry.SL = (uint)LogEntries[i].InstanceNumber;
                    logEntry.TS = LogEntries[i].CreationTimeStamp;

                    result1.Add(logEntry);
                }
                LogEntry currentEntry = new LogEntry();
                for (int i = 0; i < result1.Count; i++)
                {

                    currentEntry = result1[i];

                    try
                    {
                        // Both the timestamp and the format are cut at their first dot, so only
                        // the leading yyyyMMddHHmmss part is parsed and fractions or zone suffixes
                        // are dropped. A null TS also throws here.
                        tim = DateTime.ParseExact(currentEntry.TS.Split(".")[0], "yyyyMMddHHmmss.MMMMMMSUTC".Split(".")[0], null);
                        string strNum = string.Empty;
                        // Raw severities 3 and 4 map to 2, 5 and 6 map to 4, and anything else
                        // maps to 1. Enum.Parse accepts these numeric strings and ToString gives
                        // the Event name.
                        switch (currentEntry.SEV)
                        {
                            case "3":
                                strNum = "2";
                                break;
                            case "4":
                                strNum = "2";
                                break;
                            case "5":
                                strNum = "4";
                                break;
                            case "6":
                                strNum = "4";
                                break;
                            default:
                                strNum = "1";
                                break;
                        }
                        // The / in this format is the current culture's date separator, so the
                        // output is not fixed to slashes.
                        currentEntry.TS = tim.ToString("dd/MM/yyyy HH:mm:ss");
                        Event e = (Event)(Enum.Parse(typeof(Event), strNum));
                        currentEntry.SEV = e.ToString();

                        logEntriesList.Add(currentEntry);
                    }
                    catch (Exception)
                    {
                        // Same severity mapping as above, so a bad timestamp still gives a
                        // correctly classified entry.
                        string strNum = string.Empty;
                        switch (currentEntry.SEV)
                        {
                            case "3":
                                strNum = "2";
                                break;
                            case "4":
                                strNum = "2";
                                break;
                            case "5":
                                strNum = "4";
                                break;
                            case "6":
                                strNum = "4";
                                break;
                            default:
                                strNum = "1";
                                break;
                        }
                        // The placeholder keeps the entry in the list even when its time can't be
                        // shown.
                        currentEntry.TS = "00/00/0000 00:00:00";
                        Event e = (Event)(Enum.Parse(typeof(Event), strNum));
                        currentEntry.SEV = e.ToString();
                        logEntriesList.Add(currentEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the host-error message, leaves as an ArgumentException
                // carrying only the message text.
                throw new ArgumentException(ex.Message);
            }
            return logEntriesList;

        }
 

    }
}
