/*
 * Asks a device for its current power state and its list of available power states, using JSON
 * requests built by the utilities repository. It returns the device's state, or the error it
 * reported, as a tuple. For each available code not yet stored for the target, it also queues a
 * supported-power-state row. StorePowerStates runs this for each given system in turn, looking up
 * the system's id by DNS name, and then calls a single save after the loop.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Retrieve Power State information from a device
        /// </summary>
        /// <param name="systemName">Target IP</param>
        public async Task<Tuple<int?, string, string?>> GetPowerState(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            // These defaults are returned when the call succeeds: error code 0 and a null message,
            // with data holding the state text.
            int error_code = 0;
            string? error_message = null;
            string data = string.Empty;
            try
            {
                // A selectedradioitem of "3" passes "domain" as the final argument, and any other
                // value passes an empty string. The second request below is built the same way.
                string? reqstring = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, Global.powerstatus, String.Empty, 0, null, String.Empty, String.Empty, 0, true, selectedradioitem == "3" ? "domain" : String.Empty);
                httprequest = Global.ConstructHttpRequest(reqstring!);
                string response = await utilitiesRepository.RestRequestAsync(httprequest!, "powerstatus");
                PowerStatus powerStatus = new PowerStatus();
                // The response is read as a CommandError before anything else, so a reply from the
                // device carrying an error code or message is never read as a power state.
                CommandError commandError = (CommandError)JSONDoubleSerializable.ReadToObject(response, typeof(CommandError));
                // The response is read as an error first. The power state is parsed only when
                // there is no error message and the code is 0. Otherwise powerStatus keeps
                // PowerState null, and the else branch below returns the error fields.
                if (commandError.errorMessage == null && commandError.errorCode == 0)
                {
                    powerStatus = (PowerStatus)JSONDoubleSerializable.ReadToObject(response, typeof(PowerStatus));
                }
                var joResponse = JObject.Parse(response);
                if (powerStatus.PowerState != null)
                {
                    data = powerStatus.PowerState;
                }
                else
                {
                    // A successful reply with no PowerState also lands here, giving code 0, a null
                    // message and empty data.
                    error_code = commandError.errorCode;
                    error_message = commandError.errorMessage;
                }

                string ApplyingPowerstates = string.Empty;

                // The available-states request is sent even when the power-state request above
                // returned an error.
                string? reqstringsupportedpowerstates2 = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, Global.availablepowerstates2, String.Empty, 0, null, String.Empty, String.Empty, 0, true, selectedradioitem == "3" ? "domain" : String.Empty);
                httprequest = Global.ConstructHttpRequest(reqstringsupportedpowerstates2!);
                response = await utilitiesRepository.RestRequestAsync(httprequest!, "availablepowerstates");
                joResponse = JObject.Parse(response);
                // A missing "Available Power States" key yields null, and only a log line is
                // written. A value that is not an array makes the cast throw, and that exception
                // ends up in the catch below.
                var availablepowerstate = (JArray?)joResponse["Available Power States"];
                if (availablepowerstate != null)
                {
                    // Serialising the JArray and reading it back turns it into typed
                    // SupportedPowerstates2 items.
                    var convavailablepowerstates = JsonConvert.SerializeObject(availablepowerstate);
                    var supportedpowerstates = JsonConvert.DeserializeObject<List<SupportedPowerstates2>>(convavailablepowerstates);

                    foreach (var selectedsupportedstate in supportedpowerstates!)
                    {
                        dynamic pairs = new ExpandoObject();
                        if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(selectedsupportedstate!.Code))
                        {
                            Technical_To_HumanReadable_Name_Mapping.TryGetValue(selectedsupportedstate!.Code, out pairs);
                            ApplyingPowerstates = pairs.powerStateToApply;
                        }
                        // Any stored row of this code counts, whether or not tblMasterPowerstates
                        // knows it. The query is scoped to this target, so other systems' rows
                        // never suppress an insert.
                        List<int> codes = await (from sp in dBSelector.Query<tblSupportedPowerStates>(Global.SelectedDatabase)
                                                 where sp.power_state_value == selectedsupportedstate!.Code
                                                       && sp.system_id == target_id
                                                 select new { power_state_value = sp.power_state_value }).Select(session => session.power_state_value).ToListAsync();

                        // A row is queued only when this target has no stored row with this code.
                        if (!codes.Any())
                        {
                            tblSupportedPowerStates supportedPowerStatesInsert = new tblSupportedPowerStates()
                            {
                                id = 0,
                                system_id = target_id,
                                power_state_value = selectedsupportedstate!.Code,
                                date_created = DateTime.Now
                            };

                            dBSelector.Add<tblSupportedPowerStates>(Global.SelectedDatabase, supportedPowerStatesInsert);
                        }
                    }
                }
                else
                {
                    _logger.LogInformation("No Power instence found for system : " + systemName);
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as an ArgumentException that carries only the original
                // message.
                throw new ArgumentException(ex.Message);
            }
            // The error message can be null here, which is why it is passed with the
            // null-forgiving operator.
            return new Tuple<int?, string, string?>(error_code, error_message!, data);
        }

        /// <summary>
        /// Stores the power states each stored system supports, asked with the credentials its
        /// requests use.
        /// </summary>
        private async Task StorePowerStates(DbContext context, List<tblsystems> systems, string username, string selectedradioitem)
        {
            foreach (tblsystems system in systems)
            {
                // First throws when no stored system has this DNS name, and that ends the loop
                // before the save. The credentials object sets only the username, and the tuple
                // that GetPowerState returns is discarded.
                await GetPowerState(context.Set<tblsystems>().First(p => p.dnsname == system.dnsname).system_id, new tblDashAuthentication { username = username }, system.dnsname, selectedradioitem);
            }
            // One save covers the rows queued for every system. If any GetPowerState call throws,
            // this save is never reached.
            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
        }
    }
}
