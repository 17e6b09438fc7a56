/*
 * Runs KVM redirection operations on a managed host through a REST endpoint: it lists the host's
 * redirection services usable for a BIOS session, lists its IP interfaces, and sends a
 * caller-chosen action for one redirection instance. Each public operation logs its start, builds
 * a JSON request with GetvalidJSON, sends it with RestRequestAsync, passes the parsed reply to
 * Global.CheckHostError and then reads the reply's Members array. GetBootToBIOS hands that reply
 * to GetBootToBIOSfromDB for filtering. BootToBIOSConnectDisconnect merges the first member with
 * cloud server settings read from the database. Both of those operations insert an open Events
 * row, update it in a finally block, read it back and push it to the caller's SignalR connection.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// The parsing and action methods rethrow their failures as ArgumentException. The new
    /// exception carries only the original message.
    /// </summary>
    public class BootToBIOSRepository : IBootToBIOSRepository
    {

        /// <summary>
        /// Every database read passes Global.SelectedDatabase to Query, so the target database is
        /// whatever that global holds when the read runs.
        /// </summary>
        private readonly IDBSelector _context;
        /// <summary>
        /// Each method that sends a request reassigns this field, so it only ever holds the latest
        /// request built on this instance.
        /// </summary>
        private HttpWebRequest httprequest;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
        private IHubContext<NotifyHub, INotifyHub> _hubContext;

        public BootToBIOSRepository(IDBSelector _context, IUtilitiesRepository _utilitiesRepository,
            IAuthenticationRepository _authenticateRepository, IHubContext<NotifyHub, INotifyHub> hubContext)
        {
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            // The parameter has the same name as the field, so the field must be reached through
            // this.
            this._context = _context;
            _hubContext = hubContext;
        }

        /// <summary>
        /// Asks the host live for its KVM redirection services and keeps those that serve
        /// firmware-setup sessions, as GetBootToBIOSfromDB does with a stored reply. The event is
        /// opened first and closed afterwards, and the outcome goes only to the caller's connection.
        /// </summary>
        public async Task<List<BoottoBIOSMember>> GetBootToBIOS(string systemName, int target_id, string username, string session_id, string group_name, string connection_id)
        {
            // The start entry is written before anything that can fail, so it exists even when
            // building or sending the request throws.
            await this.utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Boot to BIOS",
                "Boot to BIOS Operation Started on : " + systemName, systemName, username);
            // The same request string is sent to the host and stored on the event as json_request.
            string json_request = await this.utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName,
                Global.kvmredirectionaction, Global.startoskvm, 0);
            Events events = new Events
            {
                system_id = target_id,
                system_name = systemName,
                profile_name = "boottobios",
                group_name = group_name,
                session_id = session_id,
                user_id = username,
                action_type = "boottobios",
                date_created = DateTime.Now,
                json_request = json_request,
                json_response = string.Empty,
            };
            // True inserts the event as open. The return value is ignored here, and the later
            // lookup uses events.event_id, so it relies on that property being filled in by this
            // call.
            await this.utilitiesRepository.Addevents(events, true);
            // The REST call sits before the try, so if it throws, the finally below does not run
            // and the event is neither completed nor pushed.
            string output = await this.utilitiesRepository.RestRequestAsync(Global.ConstructHttpRequest(json_request), Global.kvmredirectionaction);
            // Null is the failure signal read by the finally: any exception from
            // GetBootToBIOSfromDB leaves it null.
            List<BoottoBIOSMember> boot_to_BIOS = null;
            try
            {
                boot_to_BIOS = await GetBootToBIOSfromDB(systemName, target_id, output, username);
            }
            finally
            {
                // For example, a failed parse on host "pc1" stores "Boot to BIOS failed on : pc1"
                // with is_success false.
                events.information = (boot_to_BIOS != null ? "Boot to BIOS completed on : " : "Boot to BIOS failed on : ") + systemName;
                events.is_success = boot_to_BIOS != null;
                events.is_completed = true;
                // The raw reply is stored whether or not parsing succeeded.
                events.json_response = output;
                await this.utilitiesRepository.Addevents(events, false);
                // FirstAsync throws if no row matches, and an exception thrown inside a finally
                // replaces any exception already propagating from the try.
                var res = await _context.Query<Events>(Global.SelectedDatabase).FirstAsync(a => a.event_id == events.event_id);
                await HandlerWebSocket.NotifyToClient(_hubContext, utilitiesRepository, res, connection_id);
                await this.utilitiesRepository.AddLogs(res.is_success ? LogSeverity.Information : LogSeverity.Warning, "User Interface",
                    "Boot to BIOS", res.information, systemName, username);
            }
            // This line runs only when the try succeeded, so the list is non-null and holds at
            // least one member.
            return boot_to_BIOS;
        }

        /// <summary>
        /// Parses the json_response text; it reads no database and awaits nothing. It returns only
        /// the members whose protocol is VNC-RFB, VNC-RFB-BDA or VNC-RFB-DWB, plus VNC-RFB-AMF
        /// members whose ElementName is not one of the three Realtek names.
        /// </summary>
        public async Task<List<BoottoBIOSMember>> GetBootToBIOSfromDB(string system_name, int system_id, string json_response,
            string user_id)
        {
            List<BoottoBIOSMember> boot_to_BIOS = new List<BoottoBIOSMember>();

            try
            {
                int count = 0;
                JArray items = new JArray();
                string data = null;
                // Text that is not a JSON object throws here and ends up as an ArgumentException
                // from the outer catch.
                JObject members = JObject.Parse(json_response);
                try
                {
                    Global.CheckHostError(members, system_name);
                }
                catch (Exception ex)
                {
                    // Host errors gain an "Error: " prefix here and are then wrapped again by the
                    // outer catch, which keeps that message.
                    throw new Exception("Error: " + ex.Message);
                }
                // If Members is absent, items is null and serializes to "null", which deserializes
                // to a null list. The foreach then throws, and the caller receives an
                // ArgumentException.
                items = (JArray)members["Members"];
                data = JsonConvert.SerializeObject(items);
                // Round-tripping through a string converts the JArray into typed objects by
                // matching property names.
                List<BoottoBIOSMember> res = JsonConvert.DeserializeObject<List<BoottoBIOSMember>>(data);

                foreach (var item in res)
                {
                    // Example: an AMF member named "Realtek KVM" is skipped, while an AMF member
                    // with any other name is kept, and so is every plain VNC-RFB member.
                    if (item.KVMProtocol == "VNC-RFB" || item.KVMProtocol == "VNC-RFB-BDA" || item.KVMProtocol == "VNC-RFB-DWB" ||
                        (item.KVMProtocol == "VNC-RFB-AMF" && item.ElementName != "Realtek KVM" &&
                         item.ElementName != "Realtek Hardware KVM" && item.ElementName != "Realtek Software KVM"))
                    {
                        boot_to_BIOS.Add(new BoottoBIOSMember(item.CreationClassName, item.ElementName, item.EnabledState,
                            item.Id, item.InstanceNumber, item.KVMProtocol, item.MaxCurrentEnabledSAPs, item.Name,
                            item.RedirectionServiceType, item.SharingMode));
                        count++;
                    }
                }

                // Count always equals boot_to_BIOS.Count. An empty Members array, or one whose
                // entries are all filtered out, becomes an error rather than an empty result.
                if (count == 0)
                {
                    throw new ArgumentException("Supported KVM Redirection Instance not found.");
                }
            }
            catch (Exception ex)
            {
                // This also catches the "not found" exception just thrown and rewraps it with the
                // same message.
                throw new ArgumentException(ex.Message);
            }
            return boot_to_BIOS;
        }

        /// <summary>
        /// Records no event and pushes nothing to a client. An empty Members array yields an empty
        /// list, not an error.
        /// </summary>
        public async Task<List<IPinterface>> GetBootToBIOSIPinterface(string systemName, int target_id, string username)
        {
            ValidCredential validCredential = new ValidCredential();
            string json_request = string.Empty;
            await this.utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Boot to BIOS",
                   "Boot to BIOS Operation Started on : " + systemName, systemName, username);

            List<IPinterface> ipinterface = new List<IPinterface>();
            try
            {
                string output = null;
                JArray items = new JArray();
                // Asks for the host's IP interfaces. The remaining arguments are filled with empty
                // or default values.
                json_request = await this.utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName,
                    Source_Files.Global.ipinterface, string.Empty, 0, null, string.Empty, string.Empty, 0, false, "");

                httprequest = Global.ConstructHttpRequest(json_request);
                output = await this.utilitiesRepository.RestRequestAsync(httprequest, "ipinterface");
                JObject members = JObject.Parse(output);
                try
                {
                    Global.CheckHostError(members, systemName);
                }
                catch (Exception ex)
                {
                    // Host errors are logged at Error level under "AMA" before being rethrown.
                    await this.utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Boot to BIOS",
                    systemName + " : " + ex.Message, systemName, username);
                    throw new Exception("Error: " + ex.Message);
                }
                items = (JArray)members["Members"];


                ipinterface = new List<IPinterface>();
                foreach (var item in items)
                {

                    // A member with no IPv4Address or ElementName gives null for that field. A
                    // missing or null InstanceNumber makes the int cast throw, which fails the
                    // whole call.
                    ipinterface.Add(new IPinterface((string)item["IPv4Address"],
                            (string)item["ElementName"],
                            (int)item["InstanceNumber"]));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
            return ipinterface;
        }

        /// <summary>
        /// The action value fills three of GetvalidJSON's arguments, and instanceNumber fills two.
        /// The start log is labelled as a USB redirection change, while the completion log uses the
        /// Boot to BIOS wording.
        /// </summary>
        public async Task<Members> BootToBIOSConnectDisconnect(string systemName, string action, int target_Id, int instanceNumber,
             string username, string session_id, string group_name, string connection_id)
        {
            // This stays 0 if the failure happens before the event is inserted, and the finally
            // below still runs with that value.
            var eventId = 0;
            bool isSuccessful = true;
            string output = null;
            string json_request = string.Empty;
            JArray items = new JArray();
            string data = null;
            JObject members = null;
            Members member = null;
            try
            {
                await this.utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "USB Redirection",
                   "Change USB redirection Operation Started on :" + systemName, systemName, username);

                json_request = await this.utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName,
                    Source_Files.Global.kvmredirectionaction, action, instanceNumber, null, action, action, instanceNumber, false, "");

                httprequest = Global.ConstructHttpRequest(json_request);
                output = await this.utilitiesRepository.RestRequestAsync(httprequest, "kvmredirectionaction");
                // Unlike GetBootToBIOS, the event is created only after the host has replied and
                // the reply has parsed.
                members = JObject.Parse(output);

                Events events = new Events
                {
                    system_id = target_Id,
                    system_name = systemName,
                    profile_name = "boottobios",
                    group_name = group_name,
                    session_id = session_id,
                    user_id = username,
                    action_type = "action",
                    is_completed = false,
                    is_success = false,
                    date_created = DateTime.Now,
                    json_request = json_request,
                    json_response = string.Empty,
                    is_viewed = false
                };

                // The returned id is what the finally uses to update this row.
                eventId = await this.utilitiesRepository.Addevents(events, true);

                try
                {
                    Global.CheckHostError(members, systemName);
                }
                catch (Exception ex)
                {
                    await this.utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "KVM Redirection",
                    systemName + " : " + ex.Message, systemName, username);
                    isSuccessful = false;
                    throw new Exception("Error: " + ex.Message);
                }
                items = (JArray)members["Members"];
                data = JsonConvert.SerializeObject(items);
                List<Members> res = JsonConvert.DeserializeObject<List<Members>>(data);
                // Only the first settings row is read. If the table is empty, dash_setting is null
                // and building the first member throws, which marks the operation failed.
                var dash_setting = await _context.Query<tblDashSettings>(Global.SelectedDatabase)
                    .FirstOrDefaultAsync();

                // Only the first member is used. An empty list leaves member null, which is
                // returned while success is still recorded.
                foreach (var item in res)
                {

                    member = new Members
                    {
                        executableName = item.executableName,
                        hostName = item.hostName,
                        port = item.port,
                        isSuccessful = item.isSuccessful,
                        acmsServer = dash_setting.cloud_server_name,
                        acmsCertFileName = dash_setting.cloud_cert_file,
                        acmsCAFileName = dash_setting.cloud_ca_file,
                        acmsKeyFileName = dash_setting.cloud_key_file,
                        acmsPort = dash_setting.cloud_server_port
                    };
                    break;
                }
            }
            catch (Exception e)
            {
                isSuccessful = false;
                throw new System.ArgumentException(e.Message);
            }
            finally
            {
                
                // isSuccessful stays true unless something above threw (a host error, bad URL,
                // parse error, missing settings row), which records and broadcasts "failed".
                var information = isSuccessful ? "Boot to BIOS completed on : " + systemName :
                "Boot to BIOS  failed on : " + systemName;
                    // A fresh Events object is needed because the one built in the try is out of
                    // scope here. Setting event_id to eventId directs the update to the row
                    // inserted earlier.
                    var events = new Events
                    {
                        event_id = eventId,
                        system_id = target_Id,
                        system_name = systemName,
                        profile_name = "boottobios",
                        action_type = "action",
                        session_id = session_id,
                        group_name = group_name,
                        information = information,
                        user_id = username,
                        is_success = isSuccessful,
                        is_completed = true,
                        json_response = output,
                        is_viewed = false
                    };

                    eventId = await this.utilitiesRepository.Addevents(events, false);
                    // The fields of res are read straight after this lookup, so the updated row
                    // must be found.
                    var res = await _context.Query<Events>(Global.SelectedDatabase)
                                    .Where(a => a.event_id == eventId).FirstOrDefaultAsync();
                    // Information comes from the local value, and every other field comes from the
                    // stored row, so the client sees what was saved.
                    var msg = new Message
                    {
                        profile_name = "boottobios",
                        information = information,
                        event_id = eventId,
                        system_id = res.system_id,
                        system_name = res.system_name,
                        group_name = res.group_name,
                        session_id = res.session_id,
                        user_id = res.user_id,
                        is_success = res.is_success,
                        json_response = res.json_response,
                        is_viewed = res.is_viewed,
                        action_type = res.action_type,
                        date_created = res.date_created,
                        date_modified = res.date_modified
                    };
                    // The message goes straight to the hub client for connection_id rather than
                    // through HandlerWebSocket.NotifyToClient as in GetBootToBIOS.
                    await _hubContext.Clients.Client(connection_id).BroadcastMessage(msg);

                    await this.utilitiesRepository.AddLogs(isSuccessful ? LogSeverity.Information : LogSeverity.Warning, "User Interface",
                        "Boot to BIOS",
                        information, systemName, username);

            }

            // The result is null when the host returned no members. Otherwise it holds the host
            // fields of the first member plus the cloud settings.
            return member;
        }
    }
}
