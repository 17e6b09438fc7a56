/*
 * Turns discovery data from managed systems into flat tblinventory rows, one row per selected
 * property, added to the shared lstInventory list that every method here also returns. Most
 * methods read one named section of an already parsed JSON document, walk its Members array, keep
 * a fixed set of property names, and tag each row with a section header and the member's position
 * as instance_id. Three methods fetch their own data instead: they build a request through
 * utilitiesRepository, store it in the shared httprequest field, send it, and parse the top-level
 * Members array of the reply. The asset parser also writes to the database, copying a manufacturer
 * into the tblsystems row whose dnsname matches the system name. Nothing here clears lstInventory,
 * so calling several of these methods in turn gathers all their rows in one list.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Data;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Claims;
using System.Security.Principal;
using static MelsaNix.Source_Files.Global;
using static System.Collections.Specialized.BitVector32;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Builds "Asset" rows from the "asset" section for ElementName, Manufacturer, Model,
        /// SerialNumber, PartNumber, SKU and Tag, and stamps each with the currentTime argument.
        /// While scanning, it watches for any kept value equal to "Chassis:0". After that value is
        /// seen, the next Manufacturer property it reaches is saved as the chassis of the matching
        /// tblsystems row, at most once per call. The context is used only for that lookup and
        /// save, and the save is awaited before the method goes on.
        /// </summary>
        private async Task<List<tblinventory>> GetAssetAllDetailsForRange(int target_id, DbContext context, string systemName, JObject jsonObj, DateTime currentTime, string selectedradioitem = "")
        {
            // Zero-based index of the current member within Members; it becomes instance_id and
            // advances after every member, even one that adds no rows, so the third of three
            // members always gets 2.
            int count = 0;
            // Set when any kept value equals "Chassis:0" and never reset during the call, so a
            // Manufacturer in a later member also qualifies.
            bool isrootElementisChassis = false;
            // Limits the database write to one per call, even when several Manufacturer properties
            // follow the marker.
            bool isupdatedAlready = false;

            // A missing section, a section with no values, or a section without Members adds no
            // rows; the shared list is still returned unchanged.
            if (jsonObj["asset"] != null)
            {
                if (jsonObj["asset"].HasValues)
                {
                    // The section must be a JSON object. An array passes the HasValues check above
                    // but makes this cast throw.
                    var member = (JObject)jsonObj["asset"];
                    if (member != null)
                    {
                        // A Members value that exists but is not an array makes this cast throw
                        // instead of skipping the section.
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            tblinventory objInventory;
                            foreach (var sub in members)
                            {
                                // Each member is expected to be an object, whose children
                                // enumerate as name/value properties; any other kind of member
                                // fails the JProperty cast.
                                foreach (JProperty item in sub)
                                {
                                    // Only these seven names produce rows, and the test is
                                    // case-sensitive, so "serialnumber" would be skipped.
                                    if (item.Name == "ElementName"|| item.Name == "Manufacturer" || item.Name == "Model"|| item.Name == "SerialNumber"|| item.Name == "PartNumber" || item.Name == "SKU" || item.Name == "Tag")
                                    {
                                        // A property that is JSON null gives a null value. The
                                        // cast throws InvalidCastException when the property
                                        // holds a nested object or array.
                                        objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = "Asset",
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        // Rows are added to the shared field, not to a local list,
                                        // so rows from earlier calls stay ahead of these.
                                        lstInventory.Add(objInventory);
                                        // The marker test runs on every kept property and comes
                                        // before the Manufacturer test. Example: a member
                                        // {ElementName: "Chassis:0", Manufacturer: "X"} stores X
                                        // as the chassis. If Manufacturer is listed before
                                        // ElementName, that member's manufacturer is passed over
                                        // and the next Manufacturer reached is used.
                                        if (((JValue)item.Value).Value?.ToString() == "Chassis:0")
                                        {
                                            isrootElementisChassis = true;
                                        }
                                        if (item.Name == "Manufacturer")
                                        {
                                            // Both conditions are needed: the marker must already
                                            // have been seen, and no earlier Manufacturer in this
                                            // call may have been saved.
                                            if (isrootElementisChassis && !isupdatedAlready)
                                            {
                                                isupdatedAlready = true;
                                                // Looks up the tblsystems row whose dnsname equals
                                                // systemName and updates the first match only.
                                                var serverdata = context.Set<tblsystems>().Where(a => a.dnsname == systemName).FirstOrDefault();
                                                serverdata.chassis = ((JValue)item.Value).Value?.ToString();
                                                // Saving through the supplied context also commits
                                                // any other changes that context is already
                                                // tracking.
                                                await context.SaveChangesAsync();
                                            }
                                        }
                                    }
                                }
                                // Advances per member rather than per row, so all rows from one
                                // member share an instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            // Returns the shared list, which also holds rows added by earlier calls on this
            // instance.
            return lstInventory;
        }
        /// <summary>
        /// Builds lblBios rows from the "bios" section for CurrentBiosVersion, PostCode,
        /// RomVersion, ElementName and Manufacturer. It stamps date_updated with DateTime.Now
        /// instead of the currentTime argument, so these rows can carry a slightly different time
        /// from the asset rows of the same pass. The method contains no await, so it runs to
        /// completion synchronously and returns an already completed task; the same holds for every
        /// section parser below it.
        /// </summary>
        private async Task<List<tblinventory>> GetBiosAllDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // Each guard below skips the section without error: an absent key, an empty value, or
            // no Members array adds nothing.
            if (jsonObj["bios"] != null)
            {
                if (jsonObj["bios"].HasValues)
                {
                    // As with the asset section, a "bios" value that is an array or a scalar with
                    // values fails this cast.
                    var member = (JObject)jsonObj["bios"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Example: a member {"CurrentBiosVersion": "1.2", "PostCode":
                                    // 5} yields two rows, values "1.2" and "5", both with the same
                                    // instance_id.
                                    if (item.Name == "CurrentBiosVersion" || item.Name == "PostCode" || item.Name == "RomVersion" || item.Name == "ElementName" || item.Name == "Manufacturer")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblBios,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Increments even for members that contain none of the five names,
                                // so instance_id numbers stay aligned with positions in Members.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Keeps only ElementName from each member of the "network" section, so it adds at most one
        /// lblNetwork row per member. The currentTime argument is not used for stamping; rows take
        /// DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetNetworkAllDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            if (jsonObj["network"] != null)
            {
                if (jsonObj["network"].HasValues)
                {
                    var member = (JObject)jsonObj["network"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            // If the first member has no ElementName, it adds no row, and the next
                            // member's row still gets instance_id 1.
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Any other property, however many the member has, is ignored.
                                    if (item.Name == "ElementName")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblNetwork,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        // Rows go to the shared lstInventory, after anything added
                                        // by earlier section parsers.
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Counts every member, so the count stays tied to positions in
                                // Members rather than to rows added.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblBattery rows from the "battery" section for ElementName, DeviceID,
        /// NumericSensorCurrentState, HealthState, EnabledState and RequestedState, stamped with
        /// DateTime.Now. It keeps the same six names as the fan parser, but under a different
        /// section key and header.
        /// </summary>
        private async Task<List<tblinventory>> GetBatteryDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // No "battery" key, or one with no values, leaves the list as it was.
            if (jsonObj["battery"] != null)
            {
                if (jsonObj["battery"].HasValues)
                {
                    var member = (JObject)jsonObj["battery"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            // Each member is one battery entry, and its index becomes the
                            // instance_id shared by its rows.
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Numeric states are stored as text through ToString, so a
                                    // HealthState of 5 becomes the value "5".
                                    if (item.Name == "ElementName" || item.Name == "DeviceID" || item.Name == "NumericSensorCurrentState" || item.Name == "HealthState" || item.Name == "EnabledState" || item.Name == "RequestedState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblBattery,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Advances after each member, so the second battery's rows carry
                                // instance_id 1.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Fetches the discoverinfo data for systemName itself instead of reading a supplied
        /// document: it builds the request from the credentials, sends it, and turns the top-level
        /// Members of the reply into "System Information" rows stamped with currentTime. Only the
        /// DashPort and Info properties of each member are used. Info is flattened so that each of
        /// its properties becomes its own row, and a SecurityProfile array is joined into a single
        /// comma-separated value. Any failure, from building the request through parsing, reaches
        /// the caller as a plain Exception carrying only the original message.
        /// </summary>
        private async Task<List<tblinventory>> GetSystemInfoDetails(int target_id, String systemName, DateTime currentTime, tblDashAuthentication credentials, string selectedRadioItem = "")
        {
            try
            {

                CommandError commandError = new CommandError();
                int count = 0;
                // Rebuilt for each property inside the loop, so profiles never carry over from one
                // member to the next.
                List<String> SecurityProfiles = new List<string>();
                tblinventory objInventory = new tblinventory();
                // The final argument is "domain" only when selectedRadioItem is exactly "domain";
                // any other value, including the default empty string, passes an empty string.
                string discoverInfoRequest = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, discoverinfo, string.Empty, 0, null, string.Empty, string.Empty, 0, true, selectedRadioItem == "domain" ? "domain" : "");
               
                // The built request is kept in the shared httprequest field, and the next line
                // sends whatever that field holds.
                httprequest = Global.ConstructHttpRequest(discoverInfoRequest);

                // The reply is read as raw text; JObject.Parse below throws if it is not a JSON
                // object, and the catch then rewraps that error.
                string responsemessage = await utilitiesRepository.RestRequestAsync(httprequest, "discoverinfo");
               
                // Parse the JSON response
                var jsonObj = JObject.Parse(responsemessage);
                // Unlike the section parsers, this reads Members at the top level of the reply
                // rather than under a section name.
                var member = (JArray)jsonObj["Members"];

                // A reply without Members adds no rows and returns the shared list as it is.
                if (member != null)
                {


                    foreach (var sub in member)
                    {

                        foreach (JProperty item in sub)
                        {

                            String key = item.Name;
                            // Resetting here, before the key test, means each SecurityProfile
                            // array is joined on its own.
                            SecurityProfiles = new List<string>();
                            // Every top-level property other than DashPort and Info is skipped.
                            if (key == "DashPort" || key == "Info")

                            {
                                if (key == "Info")
                                {

                                    // item is the Info property, so this loop visits its single
                                    // value, and the inner loop walks that value's own properties.
                                    foreach (var info in item)
                                    {
                                        foreach (var infoProperty in info)
                                        {
                                            string infoPropertyName = ((JProperty)infoProperty).Name;
                                            // SecurityProfile is the only Info property allowed to
                                            // be an array; any other Info property must hold a
                                            // scalar, or its JValue cast throws.
                                            if (infoPropertyName == "SecurityProfile")
                                            {
                                                // The array test decides between joining the entries
                                                // and storing a single scalar.
                                                if (((JProperty)infoProperty).Value.Type == JTokenType.Array)
                                                {
                                                    // Reads the array again by name from the Info object
                                                    // and takes each entry as a string, so ["A","B"]
                                                    // becomes "A,B" and an empty array becomes an empty
                                                    // string.
                                                    foreach (JValue profile in (JArray)info["SecurityProfile"])
                                                    {
                                                        SecurityProfiles.Add(profile.Value<string>());
                                                    }
                                                    // This assigns the shared field
                                                    // securityProfileValue, so the value survives past
                                                    // this call.
                                                    securityProfileValue = string.Join(",", SecurityProfiles);
                                                    // The row key is fixed as "SecurityProfiles"
                                                    // (plural), not the Info property's own name.
                                                    objInventory = new tblinventory
                                                    {
                                                        system_id = target_id,
                                                        instance_id = count,
                                                        header = "System Information",
                                                        key = "SecurityProfiles",
                                                        value = securityProfileValue,
                                                        date_updated = currentTime
                                                    };
                                                    lstInventory.Add(objInventory);
                                                }
                                                else
                                                {
                                                    // A scalar SecurityProfile is stored under its own
                                                    // name, unlike the array case.
                                                    objInventory = new tblinventory
                                                    {
                                                        system_id = target_id,
                                                        instance_id = count,
                                                        header = "System Information",
                                                        key = ((JProperty)infoProperty).Name,
                                                        value = ((JValue)((JProperty)infoProperty).Value).Value?.ToString(),
                                                        date_updated = currentTime
                                                    };
                                                    lstInventory.Add(objInventory);
                                                }
                                            }
                                            else
                                            {
                                                // Any other Info property becomes a row keyed by its
                                                // own name; for example, Info {"Version": "2"} gives
                                                // key Version and value "2".
                                                objInventory = new tblinventory
                                                {
                                                    system_id = target_id,
                                                    instance_id = count,
                                                    header = "System Information",
                                                    key = ((JProperty)infoProperty).Name,
                                                    value = ((JValue)((JProperty)infoProperty).Value).Value?.ToString(),
                                                    date_updated = currentTime
                                                };
                                                lstInventory.Add(objInventory);
                                            }
                                        }
                                    }
                                    // Moves to the member's next property, skipping the DashPort
                                    // branch, since Info has already been handled in full.
                                    continue;
                                }
                                else
                                {
                                    // Reached only for DashPort, whose value is stored directly; a
                                    // JSON null port gives a null value.
                                    objInventory = new tblinventory
                                    {
                                        system_id = target_id,
                                        instance_id = count,
                                        header = "System Information",
                                        key = item.Name,
                                        value = ((JValue)item.Value).Value?.ToString(),
                                        date_updated = currentTime
                                    };
                                    lstInventory.Add(objInventory);
                                }
                            }
                        }

                        // Advances once per member, so a member's DashPort row and all its Info
                        // rows share one instance_id.
                        count++;
                    }
                }
                // Returns the shared list, including rows from any earlier section methods.
                return lstInventory;
            }
            catch (Exception e)
            {

                // Only the message is kept; the original exception type, inner exception and stack
                // trace are not passed to the caller.
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Fetches the powersupply data for one system and, from each top-level member, keeps
        /// ElementName, DeviceID, TotalPower, HealthState, EnabledState and RequestedState as
        /// "Power Supply" rows dated currentTime. It follows the same build, store, send and parse
        /// steps as GetSystemInfoDetails, including the shared httprequest field. Failures are
        /// rethrown as ArgumentException carrying only the original message.
        /// </summary>
        private async Task<List<tblinventory>> GetPowerSupplyDetails(int target_id, String systemName, DateTime currentTime, tblDashAuthentication credentials, string selectedRadioItem = "")
        {
            try
            {
                List<String> SecurityProfiles = new List<string>();

                int count = 0;
                // The domain flag is passed only when selectedRadioItem is "domain"; the range
                // variant below uses "3" as the trigger instead.
                string powersupplyRequest = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, powersupply, string.Empty, 0, null, string.Empty, string.Empty, 0, true, selectedRadioItem == "domain" ? "domain" : "");
                // Replaces whatever request an earlier call left in the shared httprequest field.
                httprequest = Global.ConstructHttpRequest(powersupplyRequest);
                string responsemessage = await utilitiesRepository.RestRequestAsync(httprequest, "powersupply");
                // Parse the JSON response
                var jsonObj = JObject.Parse(responsemessage);
                // The reply carries Members at its top level, so no section name is looked up
                // first.
                var member = (JArray)jsonObj["Members"];

                if (member != null)
                {


                    foreach (var sub in member)
                    {

                        foreach (JProperty item in sub)
                        {

                            String key = item.Name;
                            // Example: a member {"DeviceID": "PSU1", "TotalPower": 750, "Voltage":
                            // 12} yields two rows, "PSU1" and "750"; Voltage is ignored.
                            if (key == "ElementName" || key == "DeviceID" || key == "TotalPower" || key == "HealthState" || key == "EnabledState" || key == "RequestedState")
                            {
                                tblinventory objInventory = new tblinventory
                                {
                                    system_id = target_id,
                                    instance_id = count,
                                    header = "Power Supply",
                                    key = item.Name,
                                    value = ((JValue)item.Value).Value?.ToString(),
                                    date_updated = currentTime
                                };
                                lstInventory.Add(objInventory);
                            }

                        }
                        // One increment per power supply member, so the second supply's rows get
                        // instance_id 1.
                        count++;
                    }
                }
                return lstInventory;
            }
            catch (Exception e)
            {
                // Any error, including a failed request or a cast on a nested value, reaches the
                // caller as ArgumentException.
                throw new ArgumentException(e.Message);

            }
        }
        /// <summary>
        /// Extracts the same fields as GetPowerSupplyDetails, but builds the request through
        /// GetvalidJSONForIPRange, which also receives the caller's context. The domain flag is set
        /// when selectedRadioItem is "3" rather than "domain". Example: passing "domain" here sends
        /// an empty flag, while passing "3" sends "domain".
        /// </summary>
        private async Task<List<tblinventory>> GetPowerSupplyDetailsForRange(int target_id, DbContext context, String systemName, DateTime currentTime, tblDashAuthentication credentials, string selectedRadioItem = "")
        {
            try
            {
                List<String> SecurityProfiles = new List<string>();

                int count = 0;
                // The context is passed straight to the request builder; this method itself makes
                // no database changes.
                string powersupplyRequest = await utilitiesRepository.GetvalidJSONForIPRange(credentials.username, context, credentials.authentication_id, systemName, powersupply, string.Empty, 0, null, string.Empty, string.Empty, 0, true, selectedRadioItem == "3" ? "domain" : "");
                // As in the other fetching methods, the request passes through the shared
                // httprequest field before it is sent.
                httprequest = Global.ConstructHttpRequest(powersupplyRequest);
                string responsemessage = await utilitiesRepository.RestRequestAsync(httprequest, "powersupply");
                // Parse the JSON response
                var jsonObj = JObject.Parse(responsemessage);
                // A reply with no Members adds nothing; one whose Members is not an array throws,
                // and the catch rewraps the error.
                var member = (JArray)jsonObj["Members"];

                if (member != null)
                {


                    foreach (var sub in member)
                    {

                        foreach (JProperty item in sub)
                        {

                            String key = item.Name;
                            // The same six names as the non-range variant, so rows from either
                            // path look alike apart from their source.
                            if (key == "ElementName" || key == "DeviceID" || key == "TotalPower" || key == "HealthState" || key == "EnabledState" || key == "RequestedState")
                            {
                                tblinventory objInventory = new tblinventory
                                {
                                    system_id = target_id,
                                    instance_id = count,
                                    header = "Power Supply",
                                    key = item.Name,
                                    value = ((JValue)item.Value).Value?.ToString(),
                                    date_updated = currentTime
                                };
                                lstInventory.Add(objInventory);
                            }

                        }
                        // Counts members, not rows, so instance_id matches each supply's position
                        // in the reply.
                        count++;
                    }
                }
                return lstInventory;
            }
            catch (Exception e)
            {
                // The rewrap keeps only the message text, as in the non-range variant.
                throw new ArgumentException(e.Message);

            }
        }
        /// <summary>
        /// Builds lblComputerSystem rows from the "computersystem" section, keeping fourteen
        /// properties that cover identity, host status and processor details. Rows are stamped with
        /// DateTime.Now, not currentTime.
        /// </summary>
        private async Task<List<tblinventory>> GetComputersystemDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // A document with no "computersystem" key contributes no rows.
            if (jsonObj["computersystem"] != null)
            {
                if (jsonObj["computersystem"].HasValues)
                {
                    var member = (JObject)jsonObj["computersystem"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            // Usually one member per system, but every member is walked and
                            // numbered the same way.
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Example: {"ProcessorCores": 8, "ProcessorSpeedMhz": 3000}
                                    // yields the values "8" and "3000" as text; names such as
                                    // "ProcessorCache" are not kept.
                                    if (item.Name == "AssetTag" || item.Name == "ElementName" || item.Name == "HardwareUuid" || item.Name == "HostName" || item.Name == "HostStatus" || item.Name == "LastUpdateTime" || item.Name == "Manufacturer" || item.Name == "Model" || item.Name == "ProcessorCores"
                                        || item.Name == "ProcessorCount" || item.Name == "ProcessorInterconnectType" || item.Name == "ProcessorSpeedMhz" || item.Name == "ProcessorThreads" || item.Name == "ProcessorType")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblComputerSystem,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Advances after every member, so a second computer system entry
                                // gets instance_id 1.
                                count++;
                            }
                        }
                    }
                }
            }

            return lstInventory;
        }
        /// <summary>
        /// Builds lblBoot rows from the "bootconfig" section for ElementName, ConfigurationDataRoot
        /// and CurrentBootOrder, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetBootconfigDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {

            int count = 0;
            // Missing or empty "bootconfig" data leaves the list untouched.
            if (jsonObj["bootconfig"] != null)
            {
                if (jsonObj["bootconfig"].HasValues)
                {
                    var member = (JObject)jsonObj["bootconfig"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Each of the three kept values must be a scalar for the
                                    // JValue cast to succeed.
                                    if (item.Name == "ElementName" || item.Name == "ConfigurationDataRoot" || item.Name == "CurrentBootOrder")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblBoot,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Each boot configuration member gets its own instance_id,
                                // starting at 0.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lbldhcp rows from the "dhcpv4" section (the key differs from the method name) for
        /// ElementName, DHCPEnabled, HealthState, EnabledState and RequestedState, stamped with
        /// DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetDHCPDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // The lookup key is exactly "dhcpv4"; a section named "dhcp" would not be found.
            if (jsonObj["dhcpv4"] != null)
            {
                if (jsonObj["dhcpv4"].HasValues)
                {
                    var member = (JObject)jsonObj["dhcpv4"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Boolean values pass through ToString, so DHCPEnabled true is
                                    // stored as "True".
                                    if (item.Name == "ElementName" || item.Name == "DHCPEnabled" || item.Name == "HealthState" || item.Name == "EnabledState" || item.Name == "RequestedState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lbldhcp,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // instance_id advances per DHCP member, so rows from the same
                                // member share one.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblDns rows from the "dnsprotocol" section, keeping only ElementName, so each
        /// member gives at most one row, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetDNSDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // The key is "dnsprotocol", not "dns".
            if (jsonObj["dnsprotocol"] != null)
            {
                if (jsonObj["dnsprotocol"].HasValues)
                {
                    var member = (JObject)jsonObj["dnsprotocol"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Only ElementName is kept; every other DNS property is
                                    // skipped.
                                    if (item.Name == "ElementName")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblDns,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Advances even when a member has no ElementName, leaving a gap in
                                // instance_id numbers across rows.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblEthernet rows from the "ethernet" section for Caption, ElementName,
        /// LinkTechnology, MacAddress and the three state properties, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetEthernetDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // No "ethernet" section means no ethernet rows; nothing is logged or thrown.
            if (jsonObj["ethernet"] != null)
            {
                if (jsonObj["ethernet"].HasValues)
                {
                    var member = (JObject)jsonObj["ethernet"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Example: two adapters, each with MacAddress, give two
                                    // MacAddress rows told apart only by instance_id 0 and 1.
                                    if (item.Name == "Caption" || item.Name == "ElementName" || item.Name == "LinkTechnology" || item.Name == "MacAddress" || item.Name == "HealthState" || item.Name == "EnabledState" || item.Name == "RequestedState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblEthernet,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Counting per member is what keeps one adapter's MAC and states
                                // grouped under the same instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblFan rows from the "fan" section with the same six names as the battery parser,
        /// stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetFanDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "fan" section adds nothing.
            if (jsonObj["fan"] != null)
            {
                if (jsonObj["fan"].HasValues)
                {
                    var member = (JObject)jsonObj["fan"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // NumericSensorCurrentState and the state values are stored as
                                    // the text form of their raw values.
                                    if (item.Name == "ElementName" || item.Name == "DeviceID" || item.Name == "NumericSensorCurrentState" || item.Name == "HealthState" || item.Name == "EnabledState" || item.Name == "RequestedState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblFan,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Each fan gets the next instance_id, starting at 0.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblFiltercollection rows from the "filtercollection" section, keeping ElementName
        /// and FilterCount, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetFiltercollectionDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "filtercollection" section adds no rows.
            if (jsonObj["filtercollection"] != null)
            {
                if (jsonObj["filtercollection"].HasValues)
                {
                    var member = (JObject)jsonObj["filtercollection"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Example: {"ElementName": "All", "FilterCount": 3} yields
                                    // rows with the values "All" and "3".
                                    if (item.Name == "ElementName" || item.Name == "FilterCount")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblFiltercollection,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // The collection's index in Members becomes its instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblIndicationFilter rows from the "indicationfilter" section for ElementName,
        /// Query, QueryLanguage and FilterCollectionSubscriptionsCount, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetIndicationFilterDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // The same quiet skip as the other sections when the key is absent or empty.
            if (jsonObj["indicationfilter"] != null)
            {
                if (jsonObj["indicationfilter"].HasValues)
                {
                    var member = (JObject)jsonObj["indicationfilter"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Query is kept as a single text value; the whole query string
                                    // becomes one row.
                                    if (item.Name == "ElementName" || item.Name == "Query" || item.Name == "QueryLanguage" || item.Name == "FilterCollectionSubscriptionsCount")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblIndicationFilter,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Filters are numbered by position, so a filter's query and
                                // language rows share an instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblIndicationSubscription rows from the "indicationsubscription" section, keeping
        /// ElementName, Name and Status, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetIndicationSubscriptionDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "indicationsubscription" section adds no rows.
            if (jsonObj["indicationsubscription"] != null)
            {
                if (jsonObj["indicationsubscription"].HasValues)
                {
                    var member = (JObject)jsonObj["indicationsubscription"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {
                                    // Both Name and ElementName are kept as separate rows, even
                                    // when their values match.
                                    if (item.Name == "ElementName" || item.Name == "Name" || item.Name == "Status")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblIndicationSubscription,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Each subscription member gets the next instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblIndicatorLED rows from the "indicatorled" section, keeping ElementName and
        /// LightValue, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetIndicatorLEDDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // Absent or empty LED data adds nothing.
            if (jsonObj["indicatorled"] != null)
            {
                if (jsonObj["indicatorled"].HasValues)
                {
                    var member = (JObject)jsonObj["indicatorled"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // A LightValue is stored as the text form of its raw value,
                                    // whether it is a number or a string.
                                    if (item.Name == "ElementName" || item.Name == "LightValue")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblIndicatorLED,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // One instance_id per LED member, so each LED's name and light
                                // value stay paired.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblIpinterface rows from the "ipinterface" section for Caption, ElementName,
        /// IPv4Address, IPv6Address and the three state properties, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetIPInterfaceDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "ipinterface" section adds no rows.
            if (jsonObj["ipinterface"] != null)
            {
                if (jsonObj["ipinterface"].HasValues)
                {
                    var member = (JObject)jsonObj["ipinterface"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // An interface with both IPv4Address and IPv6Address gives two
                                    // address rows under the same instance_id.
                                    if (item.Name == "Caption" || item.Name == "ElementName" || item.Name == "IPv4Address" || item.Name == "IPv6Address" || item.Name == "HealthState" || item.Name == "EnabledState" || item.Name == "RequestedState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblIpinterface,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Counts interfaces by position, starting at 0.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblProtocol rows from the "ipprotocolendpoint" section, keeping Caption,
        /// ElementName, the five sin6_ fields and the three state properties, stamped with
        /// DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetIPConfigurationDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // The key is "ipprotocolendpoint", which differs from the method name.
            if (jsonObj["ipprotocolendpoint"] != null)
            {
                if (jsonObj["ipprotocolendpoint"].HasValues)
                {
                    var member = (JObject)jsonObj["ipprotocolendpoint"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // The sin6_ names must match exactly, underscores and
                                    // lowercase included.
                                    if (item.Name == "Caption" || item.Name == "ElementName" || item.Name == "sin6_flowinfo"
                                        || item.Name == "sin6_scope_id" || item.Name == "sin6_port" || item.Name == "sin6_addr"
                                         || item.Name == "sin6_family" || item.Name == "HealthState" || item.Name == "EnabledState" || item.Name == "RequestedState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblProtocol,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Each endpoint member gets its own instance_id, so its sin6_ rows
                                // can be regrouped.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblKvmRedirection rows from the "kvmredirection" section, keeping only
        /// ElementName, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetKVMRedirectionDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "kvmredirection" section adds nothing.
            if (jsonObj["kvmredirection"] != null)
            {
                if (jsonObj["kvmredirection"].HasValues)
                {
                    var member = (JObject)jsonObj["kvmredirection"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // At most one row per member, since ElementName is the only
                                    // kept name.
                                    if (item.Name == "ElementName")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblKvmRedirection,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Advances per member even when no row is added.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblLogEntry rows from the "logentry" section, keeping only LogCreatedName,
        /// stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetLogEntryDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "logentry" section adds no rows.
            if (jsonObj["logentry"] != null)
            {
                if (jsonObj["logentry"].HasValues)
                {
                    var member = (JObject)jsonObj["logentry"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Only LogCreatedName is kept, not ElementName, unlike most
                                    // sections here.
                                    if (item.Name == "LogCreatedName")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblLogEntry,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // A log with many entries gives one row per entry that has
                                // LogCreatedName, numbered by position.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblMediaRedirection rows from the "mediaredirection" section, keeping only
        /// ElementName, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetMediaRedirectionDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {

            int count = 0;
            // An absent or empty "mediaredirection" section adds nothing.
            if (jsonObj["mediaredirection"] != null)
            {
                if (jsonObj["mediaredirection"].HasValues)
                {
                    var member = (JObject)jsonObj["mediaredirection"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Every other media redirection property is ignored.
                                    if (item.Name == "ElementName")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblMediaRedirection,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Each member's index becomes its instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblManagementData rows from the "managementdata" section, keeping only
        /// ElementName, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetManagementDataDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "managementdata" section adds no rows.
            if (jsonObj["managementdata"] != null)
            {
                if (jsonObj["managementdata"].HasValues)
                {
                    var member = (JObject)jsonObj["managementdata"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // At most one row per member.
                                    if (item.Name == "ElementName")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblManagementData,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Advances per member, so instance_id matches the member's
                                // position.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblOs rows from the "operatingsystem" section for Caption, ElementName, OSName,
        /// OSNumber, OSType and OSVersion, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetOperatingSystemDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "operatingsystem" section adds no rows.
            if (jsonObj["operatingsystem"] != null)
            {
                if (jsonObj["operatingsystem"].HasValues)
                {
                    var member = (JObject)jsonObj["operatingsystem"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Example: {"OSName": "Linux", "OSType": 36} yields the values
                                    // "Linux" and "36", both as text.
                                    if (item.Name == "Caption" || item.Name == "ElementName" || item.Name == "OSName"
                                        || item.Name == "OSNumber" || item.Name == "OSType" || item.Name == "OSVersion")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblOs,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Each operating system entry gets the next instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblPhysicalComputerSystem rows from the "physicalcomputersystemview" section for
        /// Caption, ElementName, BootRomVersion, BootOrder and PowerState, stamped with
        /// DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetPhysicalComputersystemViewDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "physicalcomputersystemview" section adds nothing.
            if (jsonObj["physicalcomputersystemview"] != null)
            {
                if (jsonObj["physicalcomputersystemview"].HasValues)
                {
                    var member = (JObject)jsonObj["physicalcomputersystemview"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // BootOrder must be a scalar here; the JValue cast does not
                                    // accept a nested list.
                                    if (item.Name == "Caption" || item.Name == "ElementName" || item.Name == "BootRomVersion" || item.Name == "BootOrder" || item.Name == "PowerState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblPhysicalComputerSystem,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Counts view members, starting at 0.
                                count++;
                            }
                        }
                    }
                }
            }
            return lstInventory;
        }
        /// <summary>
        /// Builds lblPlatformWatchdog rows from the "platformwatchdog" section for ElementName,
        /// Enabled and the three state properties, stamped with DateTime.Now.
        /// </summary>
        private async Task<List<tblinventory>> GetPlatformWatchdogDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            int count = 0;
            // An absent or empty "platformwatchdog" section adds no rows.
            if (jsonObj["platformwatchdog"] != null)
            {
                if (jsonObj["platformwatchdog"].HasValues)
                {
                    var member = (JObject)jsonObj["platformwatchdog"];
                    if (member != null)
                    {
                        var members = (JArray)member["Members"];

                        if (members != null)
                        {
                            foreach (var sub in members)
                            {
                                foreach (JProperty item in sub)
                                {

                                    // Enabled and EnabledState are both kept as separate rows; a
                                    // boolean Enabled true is stored as "True".
                                    if (item.Name == "ElementName" || item.Name == "Enabled" || item.Name == "HealthState" || item.Name == "EnabledState" || item.Name == "RequestedState")
                                    {
                                        tblinventory objInventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = count,
                                            header = lblPlatformWatchdog,
                                            key = item.Name,
                                            value = ((JValue)item.Value).Value?.ToString(),
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(objInventory);
                                    }
                                }
                                // Advances after each watchdog member, so each watchdog's rows
                                // share one instance_id.
                                count++;
                            }
                        }
                    }
                }
            }
            // Like every section parser here, it returns the shared list rather than a list of
            // only its own rows.
            return lstInventory;
        }

    }
}
