/*
 * Fetches a system's current power state and its supported power-state codes through two REST
 * requests built from the dashboard credentials. Any code not yet stored for the target is added
 * to tblSupportedPowerStates. Separately, the processor section of an inventory JSON object is
 * turned into tblinventory rows. Both methods use class-level fields rather than locals:
 * httprequest for the outgoing request, lstInventory and processorValue for the inventory rows.
 * Any exception from either method is rethrown as an ArgumentException carrying only the original
 * message.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Returns (errorcode, errormessage, powerstate). For example, a response whose PowerState
        /// is "On" gives (0, null, "On"), while an error response with errorCode 5 gives (5, its
        /// message, ""). The second request for available states runs in both cases.
        /// </summary>
        public async Task<Tuple<int?, string, string>> GetPowerstatus(tblDashAuthentication credentials, string systemName, int target_id)
        {
            int errorcode = 0;
            string errormessage = null;
            string powerstate = string.Empty;
            try
            {
                // The request text is built for the Global.powerstatus command and stored in the
                // shared httprequest field, which the second request later overwrites.
                var requestBody = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, Global.powerstatus, string.Empty, 0);
                httprequest = Global.ConstructHttpRequest(requestBody);
                var responsebody = await utilitiesRepository.RestRequestAsync(httprequest,"powerstatus"); // returns null or string response..
                PowerStatus powerStatus = new PowerStatus();
                // Deserialize the JSON response into the PowerStatus class
                var commanderror = (CommandError)JSONDoubleSerializable.ReadToObject(responsebody, typeof(CommandError));
                // The response is read as a PowerStatus only when it carries no error message and
                // a zero error code. Otherwise powerStatus stays the freshly constructed instance.
                if (commanderror.errorMessage == null && commanderror.errorCode == 0)
                    powerStatus = (PowerStatus)JSONDoubleSerializable.ReadToObject(responsebody, typeof(PowerStatus));
                var jsonObj = JObject.Parse(responsebody);
                if (powerStatus.PowerState != null)
                    powerstate = powerStatus.PowerState;
                else
                {
                    // The error fields are copied only when no power state was obtained, so a
                    // present PowerState wins over any error values.
                    errorcode = commanderror.errorCode;
                    errormessage = commanderror.errorMessage;
                }
                #region Also refresh Available power states
                // This value is reassigned for each mapped code, so after the loop it holds the
                // name mapped from the last recognised code.
                string selectedpowerstate = string.Empty;
                List<SupportedPowerStates> lstSupportedPowerStates = new List<SupportedPowerStates>();
                var requestBody2 = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, Global.availablepowerstates2, string.Empty, 0);
                httprequest = Global.ConstructHttpRequest(requestBody2);
                var responsebody2 = await utilitiesRepository.RestRequestAsync(httprequest,"availablepowerstates"); // returns null or string response.
                jsonObj = JObject.Parse(responsebody2);
                // Get the "AvailablePowerStates" array from the JSON
                var availablePowerStates = (JArray)jsonObj["Available Power States"];
                if (availablePowerStates != null)
                {
                    // The JArray is serialized back to text and then deserialized, which turns the
                    // loosely typed tokens into a typed list of SupportedPowerstates2.
                    dynamic serializedStates = JsonConvert.SerializeObject(availablePowerStates);
                    List<SupportedPowerstates2> supportedStates = JsonConvert.DeserializeObject<List<SupportedPowerstates2>>(serializedStates);
                    foreach (var selectedsupportedstate in supportedStates)
                    {
                        dynamic availablestates = new ExpandoObject();
                        // If a code has no entry in the mapping, selectedpowerstate keeps whatever
                        // the previous code set. Codes are stored whether or not they are mapped.
                        if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(selectedsupportedstate.Code))
                        {
                            // The mapping value is read through dynamic, so powerStateToApply is
                            // resolved at run time. A mapped entry without that member throws, and
                            // the whole call fails.
                            Technical_To_HumanReadable_Name_Mapping.TryGetValue(selectedsupportedstate.Code, out availablestates);
                            selectedpowerstate = availablestates.powerStateToApply;
                        }
                        // Any stored row of this code for this target counts as present, whether
                        // or not tblMasterPowerstates knows the code.
                        var storedCodes = await dBSelector.Query<tblSupportedPowerStates>(Global.SelectedDatabase)
                                .Where(sp => sp.power_state_value == selectedsupportedstate.Code
                                            && sp.system_id == target_id)
                                .Select(sp => new { sp.power_state_value })
                                .ToListAsync();
                        // A new row is added only when the query found none for this code and
                        // target, so repeated calls do not duplicate stored codes. The row is
                        // passed to dBSelector.Add with id 0 and the current local time.
                        if (!storedCodes.Any())
                        {
                            tblSupportedPowerStates o = new tblSupportedPowerStates()
                            {
                                id = 0,
                                system_id = target_id,
                                power_state_value = selectedsupportedstate.Code,
                                date_created = DateTime.Now
                            };
                            dBSelector.Add(Global.SelectedDatabase, o);
                        }
                    }
                }
                else
                {
                    // Handle the case where the Available Power States section is not found.
                    _logger.LogInformation("No Power instence found for system : " + systemName);
                }
                #endregion
            }
            catch (Exception exe)
            {
                // Wrapping keeps only the message, so the original exception type and stack trace
                // are not carried to the caller.
                throw new ArgumentException(exe.Message);
            }
            return new Tuple<int?, string, string>(errorcode, errormessage, powerstate);
        }
        /// <summary>
        /// Appends one tblinventory row per whitelisted property of each processor member to the
        /// shared lstInventory field and returns that field. Rows already in the list before the
        /// call are returned along with the new ones.
        /// </summary>
        public async Task<List<tblinventory>> GetProcessorSectionInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                List<string> operationalStates = new List<string>();
                tblinventory o;
                int instance_id = 0;
                // A processor key whose value is empty or has no children adds nothing, and the
                // list is returned unchanged.
                if (jsonObj["processor"] != null && jsonObj["processor"].HasValues)
                {
                    // If processor is an array rather than an object, this cast throws and the
                    // call ends in an ArgumentException.
                    JObject processorSection = (JObject)jsonObj["processor"];
                    if (processorSection != null)
                    {
                        // Get the inner object that contains the data
                        JArray processorMembers = (JArray)processorSection["Members"];
                        if (processorMembers != null)
                        {
                            // Each member must be a JSON object, because its children are
                            // enumerated as JProperty. Any other token type fails the cast.
                            foreach (JToken item in processorMembers) // It will always be an array.
                            {
                                // Iterate through each JToken in the outerArray
                                foreach (JProperty element in item) // May or may not be an array.
                                {
                                    string name = element.Name;
                                    // Check if the name is one of the specified names
                                    if (name == "ElementName" || name == "Family" || name == "Stepping" ||
                                         name == "CPUStatus" || name == "CurClockSpeed" || name == "MaxClockSpeed" ||
                                         name == "ExtBusSpeed" || name == "LoadPercent" || name == "HealthState" ||
                                         name == "OperationalState" || name == "EnabledState" || name == "RequestedState")
                                    {
                                        // Process the token or do something with it                                    
                                        if (name == "OperationalState")
                                        {
                                            // An array value is stored as one comma-joined row.
                                            // For example, ["OK","Degraded"] becomes
                                            // "OK,Degraded". Each element must be a JValue or the
                                            // loop throws.
                                            if (element.Value.Type == JTokenType.Array)
                                            {
                                                // It's an array
                                                foreach (JValue operationalState in (JArray)item["OperationalState"])
                                                {
                                                    // Do something with the value (add to list, etc.)
                                                    operationalStates.Add(operationalState.Value<string>());
                                                }
                                                // operationalStates is declared outside the member
                                                // loop, so it is reset after each join to keep one
                                                // processor's states out of the next one's row.
                                                processorValue = string.Join(",", operationalStates);
                                                operationalStates = new List<string>();
                                                o = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instance_id,
                                                    header = "Processor",
                                                    key = name,
                                                    value = processorValue,
                                                    date_updated = currentTime
                                                };
                                                lstInventory.Add(o);
                                            }
                                            else
                                            {
                                                // A single OperationalState value is stored like any
                                                // other primitive property, with its text form or
                                                // null.
                                                o = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instance_id,
                                                    header = "Processor",
                                                    key = element.Name,
                                                    value = ((JValue)element.Value).Value?.ToString(),
                                                    date_updated = currentTime
                                                };
                                                lstInventory.Add(o);
                                            }
                                        }
                                        else
                                        {
                                            // The value must be a JSON primitive; an object or
                                            // array here fails the cast and the whole call fails.
                                            // A JSON null is stored as a null value.
                                            o = new tblinventory()
                                            {
                                                system_id = target_id,
                                                instance_id = instance_id,
                                                header = "Processor",
                                                key = element.Name,
                                                value = ((JValue)element.Value).Value?.ToString(),
                                                date_updated = currentTime
                                            };
                                            lstInventory.Add(o);
                                        }
                                    }
                                }
                                // The counter advances once per member, whether or not any of its
                                // properties matched. The first member is therefore instance 0 and
                                // the third is instance 2, which keeps rows aligned with positions
                                // in Members.
                                instance_id++;
                            }
                        }
                    }
                }
                // The returned reference is the shared field itself, so later calls to this method
                // add to the same list.
                return lstInventory;
            }
            catch (Exception exe)
            {
                throw new ArgumentException(exe.Message);
            }
        }
    }
}
