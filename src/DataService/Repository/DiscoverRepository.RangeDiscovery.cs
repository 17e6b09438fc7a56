/*
 * Runs a network discovery over a range of IP addresses and turns battery discovery JSON into
 * inventory rows. DiscoverByRange expands the range into addresses and probes them in batches of
 * concurrent tasks through IsHostReachable and discoverOOB. It keeps the non-null results, then
 * logs completion, writes an event record, reads it back and pushes it to one SignalR connection.
 * extractBatteryDetails turns each entry of a battery Members array into key/value rows, appends
 * them to the lstInventory field and numbers the entries by their position.
 */
using MelsaNix.DataAccess;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Returns only hosts that were reachable and whose discoverOOB call produced a result;
        /// unreachable hosts and per-host exceptions are dropped rather than failing the run.
        /// </summary>
        public async Task<List<SystemInfoDetails>> DiscoverByRange(string jusername, List<DiscoveryMember> jMembers, DateTime current_time, string jipRangeFrom, string jipRangeTo, string selectedradioitem, string connection_id)
        {
            int eventId = 0;
            var fetchResult = new List<SystemInfoDetails>();

            // Get authentication settings
            var authentication = dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).ToList().FirstOrDefault();
            bool accept_selfsigned_cert = authentication.accept_selfsigned_cert == true;

            // Log the range discovery
            await utilitiesRepository.AddLogs(LogSeverity.Information,
                "User Interface", "Discover",
                $"Range discovery initiated from {jipRangeFrom} to {jipRangeTo}", "Range discovery", jusername);

            // Generate IP range list
            List<string> ipList = utilitiesRepository.GetIpRange(jipRangeFrom, jipRangeTo);

            try
            {
                try
                {
                    // Scan in batches to avoid overwhelming the network
                    int batchSize = 100; // Adjust based on system capabilities
                    // Ceiling division: for example, 250 addresses give 2.5, rounded up to 3
                    // batches of 100, 100 and 50. An empty range gives zero batches and an empty
                    // result.
                    int totalBatches = (int)Math.Ceiling((double)ipList.Count / batchSize);

                    for (int i = 0; i < totalBatches; i++)
                    {
                        // Batches run one after another and only addresses within a batch are
                        // probed concurrently, so at most batchSize probes are in flight at once.
                        var batchIps = ipList.Skip(i * batchSize).Take(batchSize).ToList();
                        var tasks = batchIps.Select(async ipAddress =>
                        {
                            try
                            {
                                // Check if host is reachable by attempting to connect
                                if (await IsHostReachable(ipAddress))
                                {
                                    // Every found host is attributed to the first member's id,
                                    // parsed as int. If jMembers is empty or the id is not
                                    // numeric, the catch below turns that host into a null result.
                                    return await discoverOOB(jusername, int.Parse(jMembers[0].id.ToString()), ipAddress, current_time);
                                }
                                return null;
                            }
                            catch (Exception)
                            {
                                // Host not reachable or other network issues
                                return null;
                            }
                        }).ToList();

                        try
                        {
                            // Waits for the whole batch before the next one starts. Each task
                            // catches its own exceptions, so failures arrive as null entries,
                            // which the filter removes.
                            var batchResults = await Task.WhenAll(tasks);
                            // Filter out failed discoveries and add to results
                            fetchResult.AddRange(batchResults.Where(r => r != null));
                        }
                        catch (Exception ex)
                        {
                            // A failed batch is logged and skipped, so its hosts are missing from
                            // the result while later batches still run.
                            _logger.LogError($"Error during batch discovery: {ex.Message}");
                            // Continue with other batches
                        }
                    }
                }
                catch (Exception e)
                {
                    // Rethrows as ArgumentException with the original message appended; the
                    // finally block runs before this exception leaves the method.
                    throw new ArgumentException("IP Range discovery operation failed." + e.Message);
                }
            }
            finally
            {
                // The finally block runs whether the scan completed or threw, so the completion
                // log, the events and the client notification are also produced after a failure.
                string description = $"Range discovery completed on range from {jipRangeFrom} to {jipRangeTo}";

                // Log the discovery results
                await utilitiesRepository.AddLogs(LogSeverity.Information,
                    "User Interface", "Discover", description, "Range discovery", jusername);

                // Send notification to UI
                Events events = new Events()
                {
                    system_id = 0,
                    system_name = "Group",
                    group_name = "Group",
                    profile_name = "discovery",
                    session_id = string.Empty,
                    user_id = jusername,
                    action_type = "enumeration",
                    is_completed = false,
                    is_success = false,
                    json_request = string.Empty,
                    json_response = string.Empty,
                    is_viewed = false
                };
                // The first Addevents call, passed true, stores a not-yet-completed event and
                // returns its id. That id identifies the completed version of the same event built
                // next.
                eventId = await utilitiesRepository.Addevents(events, true);

                events = new Events()
                {
                    event_id = eventId,
                    system_id = 0,
                    system_name = "Group",
                    group_name = "Group",
                    profile_name = "discovery",
                    action_type = "enumeration",
                    session_id = string.Empty,
                    user_id = jusername,
                    information = description,
                    is_success = true,
                    is_completed = true,
                    json_response = "success",
                    json_request = string.Empty,
                    is_viewed = false,
                };
                // The second call carries the returned event_id, is_success and is_completed set,
                // and false as its flag. The id it returns selects the stored row that is read
                // back below.
                eventId = await utilitiesRepository.Addevents(events, false);

                // Re-reading the stored row gives the message the database's date_created and
                // date_modified values instead of values built here.
                events = await dBSelector.Query<Events>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.event_id == eventId);
                var messages = new Message()
                {
                    profile_name = "discovery",
                    information = description,
                    event_id = eventId,
                    system_id = events.system_id,
                    system_name = events.system_name,
                    group_name = events.group_name,
                    session_id = events.session_id,
                    user_id = events.user_id,
                    is_success = events.is_success,
                    json_response = events.json_response,
                    is_viewed = events.is_viewed,
                    action_type = events.action_type,
                    date_created = events.date_created,
                    date_modified = events.date_modified
                };

                // Sends the message only to the client identified by connection_id, not to every
                // client of the hub.
                await _hubContext.Clients.Client(connection_id).BroadcastMessage(messages);
                description = null;
            }

            return await Task.FromResult(fetchResult);
        }

        #region Extract Details

        /// <summary>
        /// Extract the Battery attributes from the results, and perform queries
        /// </summary>
        /// <param name="jsonObj"></param>
        /// <param name="target_id"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public async Task<List<tblinventory>> extractBatteryDetails(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                // i is the entry's position in Members and becomes instance_id, so rows from the
                // second battery carry instance_id 1.
                int i = 0;
                List<string> val = new List<string>();
                tblinventory inventory = new tblinventory();

                // Without a battery node that has values, nothing is added and lstInventory is
                // returned as it stands.
                if (jsonObj["battery"] != null && jsonObj["battery"].HasValues)
                {
                    // This cast throws when Members is present but is not an array; the catch
                    // below rethrows that as ArgumentException.
                    var members = (JArray)jsonObj["battery"]["Members"];
                    if (members != null)
                    {
                        foreach (JToken item in members)
                        {
                            foreach (JProperty attribute in item)
                            {
                                val = new List<string>();
                                // Only the listed property names produce rows, and any other
                                // property of an entry is ignored.
                                switch (attribute.Name)
                                {
                                    case "ElementName":
                                    case "DeviceID":
                                    case "BatteryStatus":
                                    case "OperationalState":
                                    case "HealthState":
                                    case "EnabledState":
                                    case "RequestedState":
                                    case "Chemistry":
                                        // An array-valued property yields one row whose value is
                                        // the entry's OperationalState array, joined with commas.
                                        // A scalar property is stored from its own value.
                                        if (attribute.Value.Type == JTokenType.Array)
                                        {
                                            var operationalstateobj = (JArray)item["OperationalState"];
                                            // Extract "Discontinued" value from JArray
                                            foreach (JValue embedded_item in operationalstateobj)
                                            {
                                                val.Add(embedded_item.Value<string>());
                                            }

                                            // operationalStateValue is a field, not a local, so
                                            // the last joined string stays on the instance after
                                            // the call.
                                            operationalStateValue = string.Join(",", val);

                                            val = new List<string>();
                                            inventory = new tblinventory
                                            {
                                                system_id = target_id,
                                                instance_id = i,
                                                header = "Battery",
                                                key = attribute.Name,
                                                value = operationalStateValue,
                                                date_updated = currentTime
                                            };
                                            // Rows go into the lstInventory field rather than a
                                            // local list, and that same list object is what the
                                            // method returns.
                                            lstInventory.Add(inventory);

                                        }
                                        else
                                        {
                                            // Scalar values are stored through ToString, or as
                                            // null for a JSON null. A nested object fails the
                                            // JValue cast and ends in the catch.
                                            inventory = new tblinventory
                                            {
                                                system_id = target_id,
                                                instance_id = i,
                                                header = "Battery",
                                                key = attribute.Name,
                                                value = ((JValue)attribute.Value).Value?.ToString(),
                                                date_updated = currentTime
                                            };
                                            lstInventory.Add(inventory);
                                        }

                                        break;


                                }
                            }
                            // Incremented after every entry, including entries that produced no
                            // rows, so instance ids always match array positions.
                            ++i;
                        }
                    }
                }

                return lstInventory;
            }
            catch (Exception e)
            {
                // Only the message is carried over; the original exception type and stack trace
                // are not attached as an inner exception.
                throw new ArgumentException(e.Message);
            }
        }

        #endregion
    }
}
