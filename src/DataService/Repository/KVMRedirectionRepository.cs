/*
 * Runs KVM redirection requests against a managed host, records each one as an event and reports
 * the outcome to one SignalR client. The two live methods follow the same path: check the system
 * name, open an incomplete event with Addevents(..., true), build a JSON request with
 * GetvalidJSON, send it through RestRequestAsync, run Global.CheckHostError on the parsed reply,
 * then close the event with Addevents(..., false), reread that row and push a Message to
 * connection_id. GetKVMRedirection lists the supported redirection instances from a live reply.
 * GetKVMRedirectionfromDB applies the same filter to a reply the caller already holds.
 * KVMConnectDisconnect returns connection details for one instance.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public class KVMRedirectionRepository : IKVMRedirectionRepository
    {
        /// <summary>
        /// Every query passes Global.SelectedDatabase to this selector to choose which store is
        /// read or written.
        /// </summary>
        private readonly IDBSelector _context;
        /// <summary>
        /// Each request method rebuilds this field just before calling RestRequestAsync, so no
        /// method reads a value left here by an earlier call.
        /// </summary>
        HttpWebRequest httprequest;
        private FileInfo[] FilesFromAMCISO;

        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
        private readonly ILogger<KVMRedirectionRepository> _logger;
        /// <summary>
        /// Used only to push a Message to the single client named by a connection id, never to a
        /// group.
        /// </summary>
        private IHubContext<NotifyHub, INotifyHub> _hubContext;

        public KVMRedirectionRepository(IDBSelector _context, ILogger<KVMRedirectionRepository> logger,
            IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository,
            IHubContext<NotifyHub, INotifyHub> hubContext

            )
        {
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            this._context = _context;
            _logger = logger;
            this._hubContext = hubContext;
        }

        #region KVM Redirection

        /// <summary>
        /// Returns the supported instances from a live reply. An invalid system name throws
        /// ArgumentException before any event or log is written. An empty result does not throw:
        /// the event is closed as failed and the empty list is returned, unlike
        /// GetKVMRedirectionfromDB.
        /// </summary>
        public async Task<List<KVMRedirectionMember>> GetKVMRedirection(string systemName, int target_id, string username, string session_id, string group_name, string connection_id)
        {

            List<KVMRedirectionMember> Sys_Member_List = new List<KVMRedirectionMember>();
            CommandError commandError = new CommandError();
            string json_response = null;
            string json_request = string.Empty;

            JArray responseJsonToken = new JArray();
            // When validation succeeds, the name returned here replaces the caller's, so the
            // events, logs and request below all use it.
            var ValidCredentials = await utilitiesRepository.GetSystemName(systemName, target_id, username);
            if (string.IsNullOrEmpty(ValidCredentials.error))
            {
                systemName = ValidCredentials.systemName;
            }
            else
            {
                throw new ArgumentException(ValidCredentials.error);
            }
            // The opening row has is_completed false and is_success false. Its id ties the closing
            // update at the end to the same row. json_request is still empty because the request
            // is only built afterwards.
            var startEvent = new Events
            {
                system_id = target_id,
                system_name = systemName,
                profile_name = "boottobios",
                group_name = group_name,
                session_id = session_id,
                action_type = "kvmredirection",
                user_id = username,
                is_success = false,
                is_completed = false,
                date_created = DateTime.Now,
                json_request = json_request,
                json_response = string.Empty,
                is_viewed = false
            };
            var eventId = await utilitiesRepository.Addevents(startEvent, true);

            //AddLog to Log Console
            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "KVM Redirection", $"KVM Redirection Operation Started on :{systemName}", systemName, username);

            // Lists every instance, so it passes instance number 0 and an empty action, whereas
            // KVMConnectDisconnect passes a real instance and action.
            json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName, Global.kvmredirectionaction, Global.startoskvm, 0, null, string.Empty, string.Empty);

            httprequest = Global.ConstructHttpRequest(json_request);

            json_response = await utilitiesRepository.RestRequestAsync(httprequest, Global.kvmredirectionaction);
            var responseObject = JObject.Parse(json_response);

            //validate for WSMANFault
            try
            {
                // Any fault or unreachable-host condition is logged here, closes the pending event
                // as failed, tells the caller's connection, and is rethrown with an "Error: " prefix.
                Global.CheckHostError(responseObject, systemName);
            }
            catch (Exception WsManFault)
            {
                var resp = await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "KVM Redirection", $"{systemName} : {WsManFault.Message}", systemName, username);
                await utilitiesRepository.Addevents(new Events { event_id = eventId, information = $"KVM Redirection failed on : {systemName}", is_completed = true, json_response = json_response }, false);
                // Sends the client the stored event row, read back by id, rather than the object
                // built above. FirstAsync throws if that row cannot be found.
                await HandlerWebSocket.NotifyToClient(_hubContext, utilitiesRepository, await _context.Query<Events>(Global.SelectedDatabase).FirstAsync(a => a.event_id == eventId), connection_id);
                throw new Exception($"Error: {WsManFault.Message}");
            }

            // The Members array is serialized and deserialized again to turn the untyped JArray
            // into typed KVMRedirectionMember objects.
            responseJsonToken = (JArray)responseObject["Members"];
            var jsonResult = JsonConvert.SerializeObject(responseJsonToken);
            var kvmRedirectionMembers = JsonConvert.DeserializeObject<List<KVMRedirectionMember>>(jsonResult);
            foreach (KVMRedirectionMember element in kvmRedirectionMembers)
            {
                // An element is kept if its ElementName is one of the two listed names, or if its
                // KVMProtocol is one of the three listed protocols. For example, an element with
                // any other name but KVMProtocol "VNC-RFB-BDA" is kept.
                if (element.ElementName == "Realtek KVM" || element.ElementName == "Realtek Hardware KVM" || 
                element.KVMProtocol == "VNC-RFB-DWB" || element.KVMProtocol == "VNC-RFB-BDA" || element.KVMProtocol == "VNC-RFB-AMF")
                {
                    // Rebuilt through the constructor, so only these ten properties are carried
                    // into the returned list.
                    Sys_Member_List.Add(new KVMRedirectionMember(element.CreationClassName, element.ElementName, element.EnabledState, element.Id, element.InstanceNumber, element.KVMProtocol, element.MaxCurrentEnabledSAPs, element.Name, element.RedirectionServiceType, element.SharingMode));
                }
            }

            // Success means at least one supported instance was found. A count of 0 records the
            // event as failed, although the host answered without a fault.
            string information = Sys_Member_List.Count > 0 ? $"KVM Redirection completed on : {systemName}" : $"KVM Redirection failed on : {systemName}";
            // This closing update reuses eventId. It stores action_type "action", while the
            // opening row used "kvmredirection", and profile_name stays "boottobios".
            var events = new Events
            {
                event_id = eventId,
                system_id = target_id,
                system_name = systemName,
                profile_name = "boottobios",
                action_type = "action",
                session_id = session_id,
                group_name = group_name,
                information = information,
                user_id = username,
                is_success = Sys_Member_List.Count > 0,
                is_completed = true,
                json_response = json_response,
                is_viewed = false
            };
            // The id returned by the update is the one used to reread the row for the message.
            eventId = await utilitiesRepository.Addevents(events, false);
            // FirstOrDefaultAsync may return null. The Message fields below dereference ev, so the
            // row must exist at this point.
            var ev = await _context.Query<Events>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.event_id == eventId);
            var message = new Message()
            {
                profile_name = "kvmredirection",
                information = information,
                event_id = eventId,
                system_id = ev.system_id,
                system_name = ev.system_name,
                group_name = ev.group_name,
                session_id = ev.session_id,
                user_id = ev.user_id,
                is_success = ev.is_success,
                json_response = ev.json_response,
                is_viewed = ev.is_viewed,
                action_type = ev.action_type,
                date_created = ev.date_created,
                date_modified = ev.date_modified
            };
            // Sent only after the event is closed, so the client sees the final state.
            await _hubContext.Clients.Client(connection_id).BroadcastMessage(message);
            return Sys_Member_List;
        }
        /// <summary>
        /// Works only on a stored reply: it sends no request, writes no event or log and notifies
        /// no client. Every failure inside the try, whether a parse error, a host error or no
        /// supported instance, is rethrown as ArgumentException with the same message.
        /// </summary>
        public async Task<List<KVMRedirectionMember>> GetKVMRedirectionfromDB(string system_name, int system_id, string json_response, string user_id)
        {
            int count = 0;
            List<KVMRedirectionMember> Sys_Member_List = new List<KVMRedirectionMember>();
            try
            {
                string nestedArrayMemberAsString = string.Empty;
                JArray responseJsonToken = new JArray();
                string JSONStringLine = string.Empty; JObject o = null;


                // JObject.Parse throws on a reply that is not a JSON object, and the outer catch
                // turns that into an ArgumentException.
                o = JObject.Parse(json_response);

                #region Check if null, WSMANFAULT or Host is unreachable
                try
                {
                    Global.CheckHostError(o, system_name);
                }
                catch (Exception Ex)
                {

                    // Adds the "Error: " prefix. The outer catch then keeps this message and
                    // changes only the exception type.
                    throw new Exception($"Error: {Ex.Message}");
                }
                #endregion

                responseJsonToken = (JArray)o["Members"];

                var jsonResult = JsonConvert.SerializeObject(responseJsonToken);
                var kvmRedirectionMembers = JsonConvert.DeserializeObject<List<KVMRedirectionMember>>(jsonResult);

                // Uses the same supported-instance filter as GetKVMRedirection, so both methods
                // accept exactly the same elements.
                foreach (KVMRedirectionMember element in kvmRedirectionMembers)
                {
                    if (element.ElementName == "Realtek KVM" || element.ElementName == "Realtek Hardware KVM" || 
                    element.KVMProtocol == "VNC-RFB-DWB" || element.KVMProtocol == "VNC-RFB-BDA" || element.KVMProtocol == "VNC-RFB-AMF")
                    {
                        Sys_Member_List.Add(new KVMRedirectionMember(element.CreationClassName, element.ElementName, element.EnabledState, element.Id, element.InstanceNumber, element.KVMProtocol, element.MaxCurrentEnabledSAPs, element.Name, element.RedirectionServiceType, element.SharingMode));
                        count++;
                    }
                }

                // count always equals Sys_Member_List.Count. When it is zero, this method throws
                // instead of returning an empty list.
                if (count == 0)
                {
                    throw new ArgumentException("Supported KVM Redirection Instance not found.");
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }

            return Sys_Member_List;
        }

        /// <summary>
        /// Maps a path's file extension to a MIME type with the ASP.NET Core default table. For
        /// example, "report.pdf" gives "application/pdf", while an unknown or missing extension
        /// gives "application/octet-stream". Nothing is awaited, so the result is computed
        /// synchronously.
        /// </summary>
        public async Task<string> GetContentType(string path)
        {
            var provider = new FileExtensionContentTypeProvider();
            string contentType;
            if (!provider.TryGetContentType(path, out contentType))
            {
                contentType = "application/octet-stream";
            }
            return contentType;

        }

        /// <summary>
        /// Asks the host to connect or disconnect (action) a KVM session of the given instance and
        /// returns its connection details, joined with the cloud server settings. The finally block always closes the
        /// event and notifies the caller, even when the request throws.
        /// </summary>
        public async Task<Members> KVMConnectDisconnect(string systemName, int target_Id, int instanceNumber, string username, string session_id, string group_name, string connection_id, string action)
        {
            // Filled from the first reply element only. members1 stays null until that happens,
            // and it is the value returned.
            Members members = new Members();
            CommandError commandError = new CommandError();
            string json_response = null;
            string json_request = string.Empty;
            Members members1 = null;
            // Starts true and is cleared only by a catch block. The finally block reads it to
            // decide how the event is recorded.
            bool isSuccess = true;
            // Remains 0 if a failure happens before Addevents returns. The finally block still
            // writes its closing update with that id.
            int eventId = 0;
            try
            {
                try
                {
                    //create a log
                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "KVM Redirection", $"KVM redirection Operation Started on :{systemName}", systemName, username);
                    var startEvent = new Events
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
                    eventId = await utilitiesRepository.Addevents(startEvent, true);

                    //Check remote provisioning status
                    var system = await _context.Query<tblsystems>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.ip4address == systemName);

                    if (system != null && system.system_environment == "AD")
                    {
                        systemName = system.dnsname;
                    }

                    // Unlike the listing request, this one carries the chosen instanceNumber and
                    // the connect or disconnect action.
                    json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName, Global.kvmredirectionaction, Global.startoskvm, instanceNumber, null, action, string.Empty);

                    httprequest = Global.ConstructHttpRequest(json_request);

                    json_response = await utilitiesRepository.RestRequestAsync(httprequest, "kvmredirectionaction");
                    var responseObject = JObject.Parse(json_response);
                    try
                    {
                        Global.CheckHostError(responseObject, systemName);
                    }
                    catch (Exception ex)
                    {
                        // The host error is logged here before the rethrow. The outer catch then
                        // wraps it, so the caller receives an ArgumentException whose message
                        // starts with "Error: ".
                        await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "KVM Redirection", $"{systemName} : {ex.Message}", systemName, username);
                        isSuccess = false;
                        throw new Exception($"Error: {ex.Message}");
                    }
                    JArray? responseJsonTokenArray = (JArray)responseObject["Members"];
                    var jsonResult = JsonConvert.SerializeObject(responseJsonTokenArray);
                    var objs = JsonConvert.DeserializeObject<List<Members?>>(jsonResult);
                    // The first settings row supplies the cloud server name, port and certificate,
                    // CA and key file names that are added to the result.
                    var settings = await _context.Query<tblDashSettings>(Global.SelectedDatabase).FirstOrDefaultAsync();
                    // The loop breaks after the first element, so any later members are ignored.
                    // If the array is empty, members1 stays null while isSuccess stays true.
                    foreach (var element in objs)
                    {
                        members.executableName = element.executableName;
                        members.hostName = element.hostName;
                        members.port = element.port;
                        members.isSuccessful = element.isSuccessful;
                        members.acmsServer = settings.cloud_server_name;
                        members.acmsCertFileName = settings.cloud_cert_file;
                        members.acmsCAFileName = settings.cloud_ca_file;
                        members.acmsKeyFileName = settings.cloud_key_file;
                        members.acmsPort = settings.cloud_server_port;

                        members1 = members;
                        break;
                    }

                }
                catch (Exception ex)
                {
                    // Any failure, a host error or another, marks the event as failed.
                    isSuccess = false;
                    throw new ArgumentException(ex.Message);
                }
            }
            finally
            {
                // Runs after both success and failure, so every call closes its event and notifies
                // the caller once.
                string information = isSuccess ? $"KVM Redirection completed on : {systemName}" : $"KVM Redirection failed on : {systemName}";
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
                    is_success = isSuccess,
                    is_completed = true,
                    json_response = json_response,
                    is_viewed = false
                };
                eventId = await utilitiesRepository.Addevents(events, false);
                // The row is reread by the id returned from the update, the same way
                // GetKVMRedirection does it, so the message reflects the stored values.
                var ev = await _context.Query<Events>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.event_id == eventId);
                var message = new Message()
                {
                    profile_name = "kvmredirection",
                    information = information,
                    event_id = eventId,
                    system_id = ev.system_id,
                    system_name = ev.system_name,
                    group_name = ev.group_name,
                    session_id = ev.session_id,
                    user_id = ev.user_id,
                    is_success = ev.is_success,
                    json_response = ev.json_response,
                    is_viewed = ev.is_viewed,
                    action_type = ev.action_type,
                    date_created = ev.date_created,
                    date_modified = ev.date_modified
                };
                await _hubContext.Clients.Client(connection_id).BroadcastMessage(message);
            }
            // Reached only when no exception was thrown. The result is null when the reply held no
            // members.
            return members1;
        }

        #endregion KVM Redirection
    }
}
