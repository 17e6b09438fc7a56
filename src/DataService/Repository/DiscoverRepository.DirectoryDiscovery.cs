/*
 * Runs Active Directory discovery for one domain and turns device inventory JSON into rows.
 * Discover gets the domain's computers from _adService and probes them through getSystemInfo in
 * sequential batches of 100, with the hosts in a batch probed in parallel. It gathers the non-null
 * results in distinctSystems. Once batching ends, whether it succeeded or failed, it writes a log
 * entry, records an event in two Addevents calls, reads that row back and pushes it over SignalR
 * to the caller's connection. GetEthernetPortInventory and GetFanInventory each take one section
 * of a JSON object and turn selected member properties into tblinventory rows, which they append
 * to the shared lstInventory member.
 */
using MelsaNix.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using MelsaNix.Source_Files;
using System.Net.Http.Headers;
using System.Reflection.Emit;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataAccess;
using MelsaNix.DataService.Repository;
using MelsaNix.DataService.Interfaces;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Computers come from the LDAP path built from domainName, and each is probed under
        /// username. The outcome message goes only to the SignalR client identified by
        /// connection_id. Any failure reaches the caller as an ArgumentException with a fixed
        /// message.
        /// </summary>
        public async Task<List<string>> Discover(string username, string domainName, string connection_id)
        {
            var lstOutput = new List<string>();
            int eventId = 0;
            List<SystemInfoDetails> distinctSystems = new List<SystemInfoDetails>();
            List<DiscoveryMember> member = new List<DiscoveryMember>();
            DiscoveryCollection collection = new DiscoveryCollection();
            List<SystemInfoDetails>? systemInfoDetails = null;
            List<DiscoveryCollection> lstCollection = new List<DiscoveryCollection>();
            // Starts as true, so it only reads false when the batching loop throws outside the
            // per-batch handling.
            bool is_success = true;
            string ldapPath = "LDAP://" + domainName;
            DateTime endTime = DateTime.Now;

            try
            {
                List<ComputerInfo> activeComputers;
                // Every later step depends on this list: its count sets the number of batches, and
                // each entry becomes one probe task.
                activeComputers = await _adService.GetAllComputers(ldapPath);
                _logger.LogInformation("Total systems found on AD " + activeComputers.Count());

                _logger.LogInformation("Active Directory discovery started on domain " + domainName);
                await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Discover", "Active Directory discovery started on  :" + domainName, "Active Directory discovery", username);

                // Takes the first dashboard settings row from the selected database. Its
                // self-signed-certificate flag is turned into 1 or 0 and passed to every
                // getSystemInfo call.
                var authentication = dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).ToList().FirstOrDefault();
                int accept_selfsigned_cert
                = authentication.accept_selfsigned_cert ? 1 : 0;

                int batchSize = 100;
                // Ceiling division, so a partial last batch still counts. With 250 computers, 250
                // / 100 = 2.5 rounds up to 3 batches of 100, 100 and 50. With 0 computers it is 0,
                // which leads to the "Systems Not Discovered" branch.
                int numberOfBatches = (int)Math.Ceiling((double)activeComputers.Count / batchSize);

                if (numberOfBatches > 0)
                {
                    try
                    {
                        try
                        {
                            // The batches run one after another. The next batch starts only after
                            // every task of the current one has finished, so at most 100 probes
                            // are in flight at once.
                            for (int batchIndex = 0; batchIndex < numberOfBatches; batchIndex++)
                            {
                                // Batch batchIndex covers list positions batchIndex*100 up to
                                // batchIndex*100+99. For 250 computers, batch 2 takes positions
                                // 200 to 249.
                                var currentBatch = activeComputers.Skip(batchIndex * batchSize).Take(batchSize).ToList();
                                var tasks = currentBatch.Select(async computer =>
                                {
                                    // Task.Run moves each probe onto the thread pool, so the whole
                                    // batch starts at once instead of waiting on each host in
                                    // turn.
                                    return await Task.Run(async () =>
                                    {
                                        SystemInfoDetails? sysInfo = null;
                                        try
                                        {
                                            // sysInfo was set to null just above, so this check is
                                            // always true and the block always runs.
                                            if (sysInfo == null)
                                            {
                                                // The directory's hostName is used when present.
                                                // Otherwise GetHostnameFromSoftware is asked, using
                                                // the computer name and username. If both give null,
                                                // the computer is skipped and its task returns null.
                                                // The hostname only decides whether the probe
                                                // happens, because getSystemInfo is called with
                                                // computer.Name.
                                                string? hostname = computer.hostName == null ? GetHostnameFromSoftware(computer.Name, username) : computer.hostName;

                                                if (hostname != null)
                                                {
                                                    sysInfo = await getSystemInfo(
                                                        computer.Name.ToString(),
                                                        "discovery",
                                                        username,
                                                        domainName,
                                                        accept_selfsigned_cert);

                                                }
                                            }

                                        }
                                        catch (ConnectorException ex)
                                        {
                                            // Only ConnectorException is caught here, and it turns
                                            // into a null result for this host. Any other
                                            // exception faults the task and is handled by the
                                            // catch around Task.WhenAll.
                                            _logger.LogError($"Error during batch discovery: {ex.Message}");
                                        }
                                        return sysInfo;
                                    });
                                }).ToList();

                                try
                                {
                                    // If any task in the batch faults, WhenAll throws; the catch
                                    // below still keeps the results of the hosts that succeeded.
                                    // Discovery then moves on to the next batch.
                                    var results = await Task.WhenAll(tasks);
                                    // Null results are dropped. These come from hosts with no
                                    // hostname and from hosts whose probe threw a
                                    // ConnectorException.
                                    distinctSystems.AddRange(results.Where(r => r != null));
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogError($"Error during batch discovery: {ex.Message}");
                                    // Result is read only from tasks that completed successfully,
                                    // so reading it does not rethrow the fault of a failed task.
                                    // Hosts whose task faulted add nothing.
                                    distinctSystems.AddRange(tasks.Where(t => t.IsCompletedSuccessfully && t.Result != null).Select(t => t.Result!));
                                }
                            }
                            is_success = true;
                        }
                        catch (Exception ex)
                        {
                            is_success = false;
                            _logger.LogError("AD Error: " + ex.Message);
                            // The original exception is kept only in the log message above. The
                            // caller receives a generic message, and the outer catch replaces it
                            // again with the same text.
                            throw new ArgumentException("Active Directory discovery operation failed.");
                        }
                    }
                    finally
                    {
                        // The finally block runs on both success and failure, so the log entry,
                        // the event row and the SignalR message are produced either way. If it
                        // throws, that exception replaces the ArgumentException thrown above.
                        var information = is_success ? "Active Directory discovery completed on domain " + domainName : "Active Directory discovery failed on domain " + domainName;
                        await utilitiesRepository.AddLogs(is_success ? LogSeverity.Information : LogSeverity.Error, "User Interface", "Discover", information, "Active Directory discovery", username);
                        // The first event row is written as in progress, with is_completed and
                        // is_success both false. Addevents returns its id, which the completed
                        // record below carries.
                        Events events = new Events()
                        {
                            system_id = 0,
                            system_name = "Group",
                            group_name = "Group",
                            profile_name = "discovery",
                            session_id = string.Empty,
                            user_id = username,
                            action_type = "enumeration",
                            is_completed = false,
                            is_success = false,
                            json_request = string.Empty,
                            json_response = string.Empty,
                            is_viewed = false
                        };
                        eventId = await utilitiesRepository.Addevents(events, true);
                        // The completed record repeats the same group and profile fields and adds
                        // the outcome text and the real is_success. It carries the event_id
                        // returned by the first call, and the second call passes false where the
                        // first passed true.
                        events = new Events()
                        {
                            event_id = eventId,
                            system_id = 0,
                            system_name = "Group",
                            group_name = "Group",
                            profile_name = "discovery",
                            action_type = "enumeration",
                            session_id = string.Empty,
                            user_id = username,
                            information = information,
                            is_success = is_success,
                            is_completed = true,
                            json_response = string.Empty,
                            json_request = string.Empty,
                            is_viewed = false
                        };
                        eventId = await utilitiesRepository.Addevents(events, false);

                        // The event is read back from the database, not built from the local
                        // object, so the message also carries stored fields such as date_created
                        // and date_modified.
                        Events eventData = await dBSelector.Query<Events>(Global.SelectedDatabase).Where(a => a.event_id == eventId).FirstOrDefaultAsync();
                        Message message = new Message()
                        {
                            profile_name = "discovery",
                            information = information,
                            event_id = eventId,
                            system_id = eventData.system_id,
                            system_name = eventData.system_name,
                            group_name = eventData.group_name,
                            session_id = eventData.session_id,
                            user_id = eventData.user_id,
                            is_success = eventData.is_success,
                            json_response = eventData.json_response,
                            is_viewed = eventData.is_viewed,
                            action_type = eventData.action_type,
                            date_created = eventData.date_created,
                            date_modified = eventData.date_modified
                        };

                        // Only the client behind connection_id receives the message, not every
                        // connected client.
                        await _hubContext.Clients.Client(connection_id).BroadcastMessage(message);
                        information = null;
                    }
                }
                else
                {
                    // Reached when Active Directory returns no computers. In that case the finally
                    // block never runs, so no event is recorded and no message is sent.
                    throw new ArgumentException("Systems Not Discovered");
                }
            }
            catch (Exception ex)
            {
                // Every exception from the steps above ends here, including the two
                // ArgumentExceptions and any failure in the finally block. The caller always sees
                // the same fixed message, and this exception is not logged here.
                throw new ArgumentException("Active Directory discovery operation failed.");
            }

            return lstOutput;
        }

        /// <summary>
        /// Reads jsonObj["ethernetport"]["Members"] and treats each member as one port. Each
        /// whitelisted property of a member becomes one row with header "Ethernet Port", the
        /// property name as key and its value as text. Two members that each have ElementName and
        /// MACAddress give four rows, with instance_id 0, 0, 1 and 1. Properties outside the list
        /// are ignored.
        /// </summary>
        public async Task<List<tblinventory>> GetEthernetPortInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                List<string> lstval = new List<string>();
                // This is the zero-based index of the current member, so all rows from one port
                // share it.
                int instance_id = 0;
                // If the section is missing or has no values, nothing is added and lstInventory is
                // returned as it stands.
                if (jsonObj["ethernetport"] != null && jsonObj["ethernetport"].HasValues)
                {
                    var ethernetPort = (JObject)jsonObj["ethernetport"];
                    if (ethernetPort != null)
                    {
                        // The hard cast means a non-array "Members" throws InvalidCastException,
                        // which the catch below turns into an ArgumentException.
                        var specs = (JArray)ethernetPort["Members"];
                        if (specs != null)
                        {
                            foreach (var spec in specs)
                            {
                                foreach (var variable in spec)
                                {
                                    var property = ((JProperty)variable);
                                    switch (property.Name)
                                    {
                                        case "ElementName":
                                        case "Speed":
                                        case "MaximumSpeed":
                                        case "LinkTechnology":
                                        case "PortType":
                                        case "MACAddress":
                                        case "NetworkAddress":
                                            if (property.Name == "NetworkAddress")
                                            {
                                                // NetworkAddress may hold several values, so an
                                                // array is flattened into one comma-joined row:
                                                // ["A","B"] becomes "A,B".
                                                if (property.Value.Type == JTokenType.Array)
                                                {

                                                    foreach (var value in ((JArray)spec["NetworkAddress"]))
                                                        lstval.Add(((JValue)value).Value<string>());
                                                    // macaddressValue is not a local. The joined text is
                                                    // stored in that member and then read back for the
                                                    // row.
                                                    macaddressValue = string.Join(",",lstval);
                                                    // lstval is cleared so that the next port's array
                                                    // does not carry over this port's values.
                                                    lstval = new List<string>();
                                                    var tblinventory = new tblinventory()                                                    {
                                                        system_id = target_id,
                                                        instance_id = instance_id,
                                                        header = "Ethernet Port",
                                                        key = property.Name,
                                                        value = macaddressValue,
                                                        date_updated = currentTime
                                                    }; lstInventory.Add(tblinventory);
                                                }
                                                else
                                                {
                                                    tblinventory tblinventory = new tblinventory()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = instance_id,
                                                        header = "Ethernet Port",
                                                        key = ((Newtonsoft.Json.Linq.JProperty)(variable)).Name,
                                                        value = ((Newtonsoft.Json.Linq.JValue)((Newtonsoft.Json.Linq.JProperty)(variable)).Value).Value?.ToString(),
                                                        date_updated = currentTime
                                                    };
                                                    lstInventory.Add(tblinventory);
                                                }
                                            }
                                            else
                                            {
                                                // A property with a JSON null value is stored
                                                // with a null value.
                                                tblinventory tblinventory = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instance_id,
                                                    header = "Ethernet Port",
                                                    key = ((Newtonsoft.Json.Linq.JProperty)(variable)).Name,
                                                    value = ((Newtonsoft.Json.Linq.JValue)((Newtonsoft.Json.Linq.JProperty)(variable)).Value).Value?.ToString(),
                                                    date_updated = currentTime
                                                };
                                                lstInventory.Add(tblinventory);

                                            }
                                            break;
                                    }
                                }
                                // The index advances once per member, even when none of its
                                // properties matched, so instance_id follows the position in the
                                // array.
                                instance_id++;
                            }
                        }
                    }
                }
                // This is the lstInventory member, which the method appends to rather than
                // creates. The same list object is returned.
                return lstInventory;

            }
            catch (Exception ex)
            {
                // Only the message of the original exception is kept. Its type and stack trace are
                // dropped.
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Same mapping as GetEthernetPortInventory, but over fan.Members with header "Fan". Here
        /// OperationalState is the property that may be an array.
        /// </summary>
        public async Task<List<tblinventory>> GetFanInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                List<string> lstval = new List<string>();
                int instance_id = 0;
                // A missing or empty "fan" section adds nothing and returns lstInventory as it
                // stands.
                if (jsonObj["fan"] != null && jsonObj["fan"].HasValues)
                {
                    var fan = (JObject)jsonObj["fan"];
                    if (fan != null)
                    {
                        // As with the ports, a "Members" value that is not an array throws
                        // InvalidCastException and surfaces as an ArgumentException.
                        var specs = (JArray)fan["Members"];
                        if (specs != null)
                        {
                            foreach (var spec in specs)
                            {
                                foreach (var variable in spec)
                                {
                                    var property = ((JProperty)variable);
                                    switch (property.Name)
                                    {
                                        case "ElementName":
                                        case "HealthState":
                                        case "IsVariableSpeed":
                                        case "IsActiveCooling":
                                        case "DesiredSpeed":
                                        case "RequestedState":
                                        case "OperationalState":
                                            if (property.Name == "OperationalState")
                                            {
                                                if (property.Value.Type == JTokenType.Array)
                                                {

                                                    // Each element is read with Value<string>(), so
                                                    // numeric entries become text: [2, 3] is stored as
                                                    // "2,3".
                                                    foreach (var value in ((JArray)spec["OperationalState"]))
                                                        lstval.Add(((JValue)value).Value<string>());
                                                    // fanValue is a class member written here and read
                                                    // straight back for the row.
                                                    fanValue = string.Join(",", lstval);
                                                    // Clearing lstval keeps one fan's states from being
                                                    // joined into the next fan's row.
                                                    lstval = new List<string>();
                                                    var tblinventory = new tblinventory()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = instance_id,
                                                        header = "Fan",
                                                        key = property.Name,
                                                        value = fanValue,
                                                        date_updated = currentTime
                                                    }; lstInventory.Add(tblinventory);
                                                }
                                                else
                                                {
                                                    tblinventory tblinventory = new tblinventory()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = instance_id,
                                                        header = "Fan",
                                                        key = ((Newtonsoft.Json.Linq.JProperty)(variable)).Name,
                                                        value = ((Newtonsoft.Json.Linq.JValue)((Newtonsoft.Json.Linq.JProperty)(variable)).Value).Value?.ToString(),
                                                        date_updated = currentTime
                                                    };
                                                    lstInventory.Add(tblinventory);
                                                }
                                            }
                                            else
                                            {
                                                tblinventory tblinventory = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instance_id,
                                                    header = "Fan",
                                                    key = ((Newtonsoft.Json.Linq.JProperty)(variable)).Name,
                                                    value = ((Newtonsoft.Json.Linq.JValue)((Newtonsoft.Json.Linq.JProperty)(variable)).Value).Value?.ToString(),
                                                    date_updated = currentTime
                                                };
                                                lstInventory.Add(tblinventory);

                                            }
                                            break;
                                    }
                                }
                                // This counts fan members in order, so every row of one fan shares
                                // an instance_id.
                                instance_id++;
                            }
                        }
                    }
                }
                // Rows are appended to the same lstInventory member that the port method fills,
                // and that list is returned.
                return lstInventory;

            }
            catch (Exception ex)
            {
                // The exception is rewrapped with its message only, so the caller cannot see the
                // original exception type.
                throw new ArgumentException(ex.Message);
            }
        }
    }
}
