/*
 * Drives software upgrades on a remote system through its Redfish UpdateService: one method asks
 * for the firmware inventory, one turns a stored inventory response into a list of SoftwareMember,
 * and one applies an upgrade to a chosen instance. The two network methods follow the same path.
 * They log the start, build a request with GetvalidJSON, store a pending event, send the request,
 * and check the reply for a host error. In their finally blocks they store a completion event,
 * read it back from the database and push it to one SignalR connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using MelsaNix.Models;
using Microsoft.AspNetCore.Hosting;
using MelsaNix.Source_Files;
using System.Net;
using Newtonsoft.Json.Linq;
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.SignalR;

namespace MelsaNix.DataService.Repository
{
    public class FirmwareRepository : IFirmwareRepository
    {

        /// <summary>
        /// Used only in the finally blocks, to reload the completion event from
        /// Global.SelectedDatabase before it is broadcast.
        /// </summary>
        private readonly IDBSelector _context;
        /// <summary>
        /// Each upgrade call reassigns this field just before sending, instead of keeping the
        /// request in a local variable.
        /// </summary>
        private HttpWebRequest httprequest;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
        /// <summary>
        /// Sends a Message to the single client connection given by connection_id once an operation
        /// finishes, whether it succeeded or failed.
        /// </summary>
        private IHubContext<NotifyHub, INotifyHub> _hubContext;
        public FirmwareRepository(IDBSelector _context, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository, IHubContext<NotifyHub, INotifyHub> hubContext)
        {
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            this._context = _context;
            _hubContext = hubContext;
        }


		/// <summary>
		/// Requests the firmware inventory for systemName and records the exchange as a
		/// "softwareupgrade" event. Errors reach the caller as ArgumentException, and the client is
		/// notified in every case.
		/// </summary>
		public async Task<List<SoftwareMember>> GetFirmwareInventory(string systemName, int target_id, string username, string session_id, string group_name, string connection_id)
		{
			// These stay 0 or null if something fails early, and the finally block stores whatever
			// they hold at that point.
			int eventId = 0;
			bool isSuccess = true;
			string path = null;
			string json_response = string.Empty;
			try
			{
				try
				{
					await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Software Upgrade", "Software Upgrade Operation Started on :" + systemName, systemName, username);

					Models.ValidCredential credential = await authenticateRepository.GetSystemCredential(username, target_id);
					// Builds the request with instance number 0 and the fixed FirmwareInventory
					// URL on the target host.
					string json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName, Global.applysoftwareupgrade, null, 0, null, string.Empty, "https://" + systemName + "/redfish/v1/UpdateService/FirmwareInventory");
					string replaced_value = await utilitiesRepository.RestGet_API_for_data_UsingMachinename(json_request, systemName, username, authenticateRepository.Find_Machine_details(systemName));
					// Fills the placeholder in the template with data fetched from the machine;
					// only this filled-in text is sent.
					string Request_data = json_request.Replace(Global.SubData_Place_Holder, replaced_value);

					Events _event_data = new Events()
					{
						system_id = target_id,
						system_name = systemName,
						profile_name = "softwareupgrade",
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
					// Passing true stores a pending record (not completed, not successful); the id
					// it returns is carried into the completion record in finally.
					eventId = await utilitiesRepository.Addevents(_event_data, true);
					// path holds the filled-in request, so the completion event stores it as
					// json_request, while the pending event stored the unfilled template.
					path = Request_data;
					httprequest = Global.ConstructHttpRequest(path);
					json_response = await utilitiesRepository.RestRequestAsync(httprequest, "install");
					JObject jsonObj = JObject.Parse(json_response);

					try
					{
						// Throws when the reply reports a host error; the catch below logs it at
						// Error severity and rethrows with an "Error: " prefix.
						Global.CheckHostError(jsonObj, systemName);
					}
					catch (Exception ex)
					{
						isSuccess = false;
						await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Software Upgrade", systemName + " : " + ex.Message, systemName, username);
						throw new Exception("Error: " + ex.Message);
					}

					foreach (KeyValuePair<string, JToken> keyvalue in jsonObj)
					{
						CommandError commandError = new CommandError();
						commandError.errorCode = (int)jsonObj["ErrorCode"];
						commandError.errorMessage = (string)jsonObj["ErrorMessage"];

					}
				}
				catch (Exception ex)
				{
					isSuccess = false;
					// Any failure, including credential or request failures before the host check,
					// clears isSuccess and is rethrown as ArgumentException carrying the same
					// message.
					throw new ArgumentException(ex.Message);
				}
			}
			finally
			{
				// Picks the completed or failed text from isSuccess, so the stored event and the
				// broadcast message agree.
				string info = (isSuccess == true) ? "Software Upgrade enumeration completed on : " + systemName : "Software Upgrade enumeration failed on : " + systemName;

				Events _event_response = new Events()
				{
					event_id = eventId,
					system_id = target_id,
					system_name = systemName,
					group_name = group_name,
					profile_name = "softwareupgrade",
					action_type = "action",
					information = info,
					session_id = session_id,
					user_id = username,
					is_success = isSuccess,
					is_completed = true,
					json_response = json_response,
					json_request = path,
					is_viewed = false
				};
				// eventId now holds the id returned for the completion record, and that id is what
				// the query below looks up.
				eventId = await utilitiesRepository.Addevents(_event_response, false);
				// Reloads the stored row so the message carries values set on save, such as
				// date_created and date_modified.
				Events _notify_event = await _context.Query<Events>(Global.SelectedDatabase).Where(a => a.event_id == eventId).FirstOrDefaultAsync();
				Message message = new Message()
				{
					profile_name = "softwareupgrade",
					information = info,
					event_id = eventId,
					system_id = _notify_event.system_id,
					system_name = _notify_event.system_name,
					group_name = _notify_event.group_name,
					session_id = _notify_event.session_id,
					user_id = _notify_event.user_id,
					is_success = _notify_event.is_success,
					json_response = _notify_event.json_response,
					is_viewed = _notify_event.is_viewed,
					action_type = _notify_event.action_type,
					date_created = _notify_event.date_created,
					date_modified = _notify_event.date_modified
				};
				await _hubContext.Clients.Client(connection_id).BroadcastMessage(message);
				Console.WriteLine("Message");
			}

			return null;
		}

		/// <summary>
		/// Parses a stored inventory response that must contain a "Members" array whose entries
		/// each have ElementName, VersionString and InstanceNumber. Example: two members give a
		/// list of two SoftwareMember, and an empty array gives an empty list.
		/// </summary>
		public async Task<List<SoftwareMember>> GetsoftwareupgradefromDB(string system_name, int system_id, string json_response, string user_id)
        {
            JArray members = new JArray();
            var response_list = new List<SoftwareMember>();
            try
            {
                var reply = JObject.Parse(json_response);

                try
                {
                    // A host error in the stored reply ends parsing before any members are read.
                    Global.CheckHostError(reply, system_name);
                }
                catch (Exception e)
                {
                    throw new Exception("Error: " + e.Message);
                }

                // A missing or non-array "Members" fails here or in the loop, and the outer catch
                // rethrows it as ArgumentException.
                members = (JArray)reply["Members"];
                response_list = new List<SoftwareMember>();

                foreach (JToken item in members)
                {
                    response_list.Add(new SoftwareMember(
                        item["ElementName"].Value<string>(),
                        item["VersionString"].Value<string>(),
                       item["InstanceNumber"].Value<int>()
                        ));
                }
            }
            catch (Exception e)
            {
                // Every parse or lookup failure reaches the caller as ArgumentException with the
                // inner message.
                throw new ArgumentException(e.Message);
            }

            return response_list;
        }

		/// <summary>
		/// Applies an upgrade from URL to the firmware instance given by instanceNumber, which
		/// corresponds to SoftwareMember's InstanceNumber. Returns the ErrorCode and ErrorMessage
		/// reported by the host.
		/// </summary>
		public async Task<CommandError> Applysoftwareupgrade(string systemName, int target_Id, string URL, int instanceNumber, string username, string session_id, string group_name, string connection_id)
		{

			var eventId = 0;
			CommandError error = new CommandError();
			bool isSuccess = true;
			string json_response = null;
			string json_request = string.Empty;

			try
			{
				try
				{
					await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Software Upgrade", "Software Upgrade Operation Started on :" + systemName, systemName, username);

					// Unlike the inventory call, the request built here is sent as is, with no
					// placeholder replacement.
					json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName, Global.applysoftwareupgrade, null, instanceNumber, null, string.Empty, URL);

					Events _event_data = new Events()
					{
						system_id = target_Id,
						system_name = systemName,
						profile_name = "softwareupgrade",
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
					// Stores the pending event before sending, so a record exists even if the
					// request throws.
					eventId = await utilitiesRepository.Addevents(_event_data, true);
					httprequest = Global.ConstructHttpRequest(json_request);
					json_response = await utilitiesRepository.RestRequestAsync(httprequest, "install");
					JObject jsonObj = JObject.Parse(json_response);

					try
					{
						Global.CheckHostError(jsonObj, systemName);
					}
					catch (Exception ex)
					{
						isSuccess = false;
						await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Software Upgrade", systemName + " : " + ex.Message, systemName, username);
						throw new Exception("Error: " + ex.Message);
					}

					// The loop body runs at most once. If the reply object has no properties,
					// error stays the CommandError created at the start.
					foreach (KeyValuePair<string, JToken> keyvalue in jsonObj)
					{
						error = new CommandError();
						error.errorCode = jsonObj["ErrorCode"].Value<int>();
						error.errorMessage = jsonObj["ErrorMessage"].Value<string>();
						break;
					}
				}
				catch (Exception ex)
				{
					isSuccess = false;
					throw new ArgumentException(ex.Message);
				}
			}
			finally
			{
				// Uses the same wording as the inventory operation, so clients see "enumeration"
				// text for an apply as well.
				string info = (isSuccess == true) ? "Software Upgrade enumeration completed on : " + systemName : "Software Upgrade enumeration failed on : " + systemName;


				Events _event_response = new Events()
				{
					event_id = eventId,
					system_id = target_Id,
					system_name = systemName,
					group_name = group_name,
					profile_name = "softwareupgrade",
					action_type = "action",
					information = info,
					session_id = session_id,
					user_id = username,
					is_success = isSuccess,
					is_completed = true,
					json_response = json_response,
					json_request = json_request,
					is_viewed = false
				};

				// Marks the event completed with the reply text, or with null if no reply was
				// received.
				eventId = await utilitiesRepository.Addevents(_event_response, false);
				Events _notify_event = await _context.Query<Events>(Global.SelectedDatabase).Where(a => a.event_id == eventId).FirstOrDefaultAsync();
				Message message = new Message()
				{
					profile_name = "softwareupgrade",
					information = info,
					event_id = eventId,
					system_id = _notify_event.system_id,
					system_name = _notify_event.system_name,
					group_name = _notify_event.group_name,
					session_id = _notify_event.session_id,
					user_id = _notify_event.user_id,
					is_success = _notify_event.is_success,
					json_response = _notify_event.json_response,
					is_viewed = _notify_event.is_viewed,
					action_type = _notify_event.action_type,
					date_created = _notify_event.date_created,
					date_modified = _notify_event.date_modified
				};
				await _hubContext.Clients.Client(connection_id).BroadcastMessage(message);
			}

			// Reached only when nothing was thrown, because an exception passes through the
			// finally block to the caller.
			return error;
		}

	}
}
