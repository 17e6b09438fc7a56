/*
 * Runs one discovery of the host named by systemData. It logs the start, builds and sends a JSON
 * discover request over REST, checks the reply for host errors, deserializes its members and
 * passes them to DiscoverSystems inside a database transaction, then returns the first system
 * produced. Whatever happens, the finally block stores an in-progress event and then a completion
 * event, reads the stored event back, pushes it to the caller's SignalR connection and writes a
 * closing log. The isSuccess flag, cleared by the catch blocks, is the state that turns those
 * records into a failure report.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using BCrypt.Net;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Discover hosts in the network using the hostname/IP parameter. 
        /// </summary>
        /// <param name="connection_id">SignalRConnection ID Provided By Signalr Library</param>
        /// <param name="system_id"></param>
        /// <param name="systemData">Ip/Hostname of the systems to discover</param>
        /// <param name="username"></param>
        /// <param name="selectedradioitem">Radio button item selected.</param>
        /// <returns>The discovered system.</returns>
        public async Task<SystemInfoDetails> Discover(string connection_id, int system_id, string systemData, string username, string selectedradioitem)
        {
            #region  Declare Variables
            // Overwritten by each Addevents call; the value from the second call selects the event
            // row read back for the SignalR message.
            int eventId = 0;
            // Starts true so the finally block reports success unless a catch block clears it.
            bool isSuccess = true;
            // request and response are declared outside the try so the finally block can store
            // whatever was produced before a failure; response stays null if the REST call never
            // returned.
            string request = string.Empty;
            string response = null;
            DiscoveryCollection discoveryCollection = new DiscoveryCollection();
            SystemInfoDetails discoveredSystem;
            #endregion

            try
            {
                try
                {
                    var authentication = dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).ToList().FirstOrDefault();

                    int accept_selfsigned_cert = authentication.accept_selfsigned_cert ? 1 : 0;

                    _ = await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Discover", $"Discovery started on machine {systemData}", systemData, username);

                    // Captured before the request is sent and passed to DiscoverSystems, so it
                    // marks when discovery began rather than when the reply arrived.
                    DateTime discoveryInitiatedTime = DateTime.Now;

                    // Only the host and the discover action are supplied; the remaining arguments
                    // are empty strings, zeros, null or true.
                    request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemData, Global.discover, string.Empty, 0, null, string.Empty, string.Empty, 0, true, "");

                    // httprequest is not declared in this method, so the value lives on the
                    // instance rather than in a local.
                    httprequest = Global.ConstructHttpRequest(request);

                    response = await utilitiesRepository.RestRequestAsync(httprequest, "Discover");

                    List<DiscoveryMember> filteredDiscoveryMembers = new List<DiscoveryMember>();

                    // The reply is parsed here only for the host-error check; the typed model is
                    // read separately below. Invalid JSON throws and ends in the outer catch.
                    JObject discoveryResponse = JObject.Parse(response);

                    try
                    {
                        Global.CheckHostError(discoveryResponse, systemData);
                    }
                    catch (Exception ex)
                    {
                        _ = await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Discover", systemData + " : " + ex.Message, systemData, username);

                        throw new Exception("Discovery operation is failed.");
                    }

                    discoveryCollection = (DiscoveryCollection)JSONDoubleSerializable.ReadToObject(response, typeof(DiscoveryCollection));

                    filteredDiscoveryMembers = discoveryCollection.Members;

                    List<SystemInfoDetails> systemInfoDetailsList = null;

                    SystemInfoDetails systemInfoDetails = null;

                    // A null member list is treated as an undiscovered host: it is logged as a
                    // warning and the method fails.
                    if (filteredDiscoveryMembers is not null)
                    {
                        var context = _contextFactory.GetContext(Global.SelectedDatabase);
                        // The transaction on the selected database's context is committed only
                        // after DiscoverSystems returns and its first result is read.
                        using (var transaction = context.Database.BeginTransaction())
                        {
                            try
                            {
                                systemInfoDetailsList = await DiscoverSystems(discoveryInitiatedTime, discoveryCollection, filteredDiscoveryMembers, username, selectedradioitem);

                                // An empty result list makes this index throw, which lands in the
                                // catch below and rolls the transaction back.
                                systemInfoDetails = systemInfoDetailsList[0];

                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                // rollback all database operations if any error occurs during
                                // the transaction
                                transaction.Rollback();
                                // A failure sets isSuccess to false, which turns the event and
                                // closing log into a failure report.
                                isSuccess = false;
                                throw new ArgumentException("Discovery operation is failed.");
                            }
                        }

                    }
                    else
                    {
                        _ = await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Discover", systemData + " :System Not Discovered", systemData, username);

                        throw new ArgumentException("System Not Discovered");
                    }
                    // Task.FromResult only wraps the value, so awaiting it yields
                    // systemInfoDetails unchanged.
                    discoveredSystem = await Task.FromResult(systemInfoDetails);
                }
                catch (Exception ex)
                {
                    // Also catches the exceptions thrown above for a host error, a rolled-back
                    // transaction or an undiscovered host. In every case the caller receives the
                    // same generic ArgumentException after the finally block runs.
                    isSuccess = false;
                    throw new ArgumentException("Discovery operation is failed.");
                }
            }
            finally
            {
                // Chooses the completion or failure wording that goes into the second event and
                // the SignalR message.
                string information = isSuccess ? $"Discovery completed on system :{systemData}" : $"Discovery failed on system: {systemData}";
                #region Fire SignalR Event

                // The first event is always recorded as incomplete and unsuccessful with an empty
                // response. Addevents receives true here and false for the completion record.
                var discoverevents = new Events
                {
                    system_id = 0,
                    system_name = systemData,
                    group_name = "Discovery",
                    profile_name = "Discovery",
                    session_id = string.Empty,
                    user_id = username,
                    action_type = "enumeration",
                    is_completed = false,
                    is_success = false,
                    json_request = request,
                    json_response = string.Empty,
                    is_viewed = false
                };

                // fire signalr - events
                eventId = await utilitiesRepository.Addevents(discoverevents, true);

                #endregion

                #region Add Events
                // Reuses the id returned for the first event and carries the real outcome, the
                // information text and the raw response.
                discoverevents = new Events
                {
                    event_id = eventId,
                    system_id = 0,
                    system_name = systemData,
                    group_name = "discovery",
                    profile_name = "discovery",
                    action_type = "enumeration",
                    session_id = string.Empty,
                    user_id = username,
                    information = information,
                    is_success = isSuccess,
                    is_completed = true,
                    json_response = response,
                    json_request = request,
                    is_viewed = false
                };

                // fire signalr - events
                eventId = await utilitiesRepository.Addevents(discoverevents, false);

                #endregion

                // Reads the stored row back so the message carries values held by the database,
                // such as date_created and date_modified, alongside the values set above.
                var eventDetails = await dBSelector.Query<Events>(Global.SelectedDatabase).Where(a => a.event_id == eventId).FirstOrDefaultAsync();

                // fire signalr - client
                await _hubContext.Clients.Client(connection_id).BroadcastMessage(new Message()
                {
                    profile_name = "discovery",
                    information = information,
                    event_id = eventId,
                    system_id = eventDetails.system_id,
                    system_name = eventDetails.system_name,
                    group_name = eventDetails.group_name,
                    session_id = eventDetails.session_id,
                    user_id = eventDetails.user_id,
                    is_success = eventDetails.is_success,
                    json_response = eventDetails.json_response,
                    is_viewed = eventDetails.is_viewed,
                    action_type = eventDetails.action_type,
                    date_created = eventDetails.date_created,
                    date_modified = eventDetails.date_modified,

                });


                // Severity follows isSuccess: Information on success, Error on failure.
                _ = await utilitiesRepository.AddLogs(isSuccess ? LogSeverity.Information : LogSeverity.Error, "User Interface", "Discover", "System discovery completed on: " + systemData, systemData, username);

                information = null;
            }
            // Reached only when no exception escaped. Every failure path throws, so
            // discoveredSystem has been assigned by this point.
            return discoveredSystem;
        }
    }
}
