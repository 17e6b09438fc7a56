using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using BCrypt.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.SqlServer.Query.Internal;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using static MelsaNix.DataService.Source_Files.Enums;
namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Builds at most one "Processor" row. Each column is chosen on its own from the first
        /// member that carries a usable value, so on a target with several processors the model,
        /// serial and core count can come from different members. No I/O happens here; the list is
        /// wrapped with Task.FromResult. An empty list comes back when the section is missing or
        /// empty, when Members is absent, or when every field is empty.
        /// </summary>
        private async Task<List<tblinventory>> GetProcessorDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            // Created before the try so that every return path, including the early ones, hands
            // back the same list, which stays empty unless a row was added.
            var inventory_list = new List<tblinventory>();
            try
            {
                // JObject's indexer returns null for a missing key, and HasValues is false for an
                // empty object or array, so both a missing "processor" key and "processor": {} go
                // straight to the empty result.
                if (jsonObj["processor"] != null && jsonObj["processor"].HasValues)
                {
                    // The explicit cast needs the section to be a JSON object; if it is an array
                    // or a primitive the cast throws InvalidCastException, which the
                    // ArgumentException handler below does not catch, so it reaches the caller.
                    JObject? section = (JObject?)jsonObj["processor"];


                    if (section != null)
                    {
                        // A missing "Members" key gives null and an empty result; Members must be
                        // an array for this cast to succeed.
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            // Model wins over ProcessorType. The first member with a non-blank
                            // Model supplies the value; failing that, the first member with a
                            // non-blank ProcessorType does; otherwise the value is "". Example:
                            // members [{Model:" "}, {Model:"Xeon"}] give "Xeon" because
                            // whitespace-only models are skipped, and [{ProcessorType:"CPU"}]
                            // gives "CPU".
                            var processor_model = pmembers.Any(t => t["Model"] != null && !string.IsNullOrWhiteSpace(t["Model"]?.Value<string>())) ? pmembers.First(t => t["Model"] != null && !string.IsNullOrWhiteSpace(t["Model"]?.Value<string>()))["Model"]?.Value<string>():(pmembers.Any(t => t["ProcessorType"] != null && !string.IsNullOrWhiteSpace(t["ProcessorType"]?.Value<string>())) ? pmembers.First(t => t["ProcessorType"] != null && !string.IsNullOrWhiteSpace(t["ProcessorType"]?.Value<string>()))["ProcessorType"]?.Value<string>() : "");
                            // Unlike the model test, this rejects only the exact empty string. A
                            // whitespace-only serial such as " " is accepted and is enough on its
                            // own to create a row. A SerialNumber that is JSON null passes the !=
                            // null check, because the indexer returns a null-typed token rather
                            // than C# null, and it yields null.
                            var processor_serialnumber = pmembers.Any(t => t["SerialNumber"] != null && t["SerialNumber"]?.Value<string>() != string.Empty) ? pmembers.First(t => t["SerialNumber"] != null && t["SerialNumber"]?.Value<string>() != string.Empty)["SerialNumber"]?.Value<string>() : "";
                            // The TDPWatts value is what ends up in the inv_voltage column.
                            var processor_voltage = pmembers.Any(t => t["TDPWatts"] != null && !string.IsNullOrWhiteSpace(t["TDPWatts"]?.Value<string>())) ? pmembers.First(t => t["TDPWatts"] != null && !string.IsNullOrWhiteSpace(t["TDPWatts"]?.Value<string>()))["TDPWatts"]?.Value<string>() : "";
                            var processor_arch = pmembers.Any(t => t["ProcessorArchitecture"] != null && !string.IsNullOrWhiteSpace(t["ProcessorArchitecture"]?.Value<string>())) ? pmembers.First(t => t["ProcessorArchitecture"] != null && !string.IsNullOrWhiteSpace(t["ProcessorArchitecture"]?.Value<string>()))["ProcessorArchitecture"]?.Value<string>() : "";
                            // The member is chosen by its Powerstate, but the value read is that
                            // member's MaxSpeedMHz. Example: [{Powerstate:"NoPower",
                            // MaxSpeedMHz:0}, {Powerstate:"On", MaxSpeedMHz:3200}] gives "3200".
                            // If the chosen member has no MaxSpeedMHz, the result is null. Key
                            // matching is case-sensitive, so a member keyed "PowerState" is never
                            // considered.
                            var processor_frequency = pmembers.Any(t => t["Powerstate"] != null && t["Powerstate"]?.Value<string>() != "NoPower" && t["Powerstate"]?.Value<string>() != string.Empty) ? pmembers.First(t => t["Powerstate"] != null && t["Powerstate"]?.Value<string>() != "NoPower" && t["Powerstate"]?.Value<string>() != string.Empty)["MaxSpeedMHz"]?.Value<string>() : "";
                            // Any present value counts, including 0. Value<string>() turns a JSON
                            // number into its text, so TotalCores 16 becomes "16".
                            var processor_cores = pmembers.Any(t => t["TotalCores"] != null) ? pmembers.First(t => t["TotalCores"] != null)["TotalCores"]?.Value<string>() : "";
                            // Convert.ToString on a string returns it as it is, null included, so
                            // threads follow the same rule as cores.
                            var processor_threads = pmembers.Any(t => t["TotalThreads"] != null) ? Convert.ToString(pmembers.First(t => t["TotalThreads"] != null)["TotalThreads"]?.Value<string>()) : "";

                            // One non-empty field out of the seven is enough for a row. When all
                            // seven are null or "", nothing is added and the caller gets an empty
                            // list.
                            if (!string.IsNullOrEmpty(processor_model) || !string.IsNullOrEmpty(processor_serialnumber) || !string.IsNullOrEmpty(processor_voltage) || !string.IsNullOrEmpty(processor_arch) || !string.IsNullOrEmpty(processor_frequency) || !string.IsNullOrEmpty(processor_cores) || !string.IsNullOrEmpty(processor_threads))
                            {

                                tblinventory processor_inventory = new tblinventory();
                                processor_inventory.target_id = target_id;
                                processor_inventory.component = "Processor";
                                // inv_det_id and blade_id are set to 0 on every row these readers
                                // build.
                                processor_inventory.inv_det_id = 0;
                                processor_inventory.inv_model = processor_model;
                                processor_inventory.inv_serialno = processor_serialnumber;
                                processor_inventory.inv_voltage = processor_voltage;
                                processor_inventory.inv_arch = processor_arch;
                                processor_inventory.inv_frequency = processor_frequency;
                                processor_inventory.inv_cores = processor_cores;
                                processor_inventory.inv_threads = processor_threads;
                                // The status is fixed at "OK" whatever the member data says. Only
                                // Processor and User rows get "OK"; the other components leave it
                                // empty.
                                processor_inventory.inv_status = "OK";
                                // Created and modified both take the caller's currentTime, so all
                                // rows produced in one pass share one timestamp.
                                processor_inventory.date_created = currentTime;
                                processor_inventory.user_modified = "";
                                processor_inventory.date_modified = currentTime;
                                processor_inventory.is_active = true;
                                processor_inventory.blade_id = 0;
                                processor_inventory.discovery_status = true;
                                inventory_list.Add(processor_inventory);
                            }

                        }
                    }
                    return await Task.FromResult(inventory_list);


                }
                return await Task.FromResult(inventory_list);

            }
            catch (ArgumentException)
            {
                // A bare throw keeps the original stack trace. Exceptions of other types are not
                // caught at all and also reach the caller unchanged.
                throw;
            }

        }

        /// <summary>
        /// Builds at most one "Profile" row. ProfileName goes to inv_model, RegOrganization to
        /// inv_serialno, ConformanceLevel to inv_voltage, StatusServiceUri to inv_arch and
        /// SupportServiceUri to inv_frequency. Each value comes from the first member that has the
        /// key, so values may mix members.
        /// </summary>
        private async Task<List<tblinventory>> GetRegisteredProfileDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();
            try
            {
                // Same presence check as the processor reader: a missing key or an empty section
                // returns the empty list without reading further.
                if (jsonObj["registeredProfilesList"] != null && jsonObj["registeredProfilesList"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["registeredProfilesList"];
                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            // Here presence alone decides, with no blank check. A member with
                            // "ProfileName": "" is still chosen first and gives "", even if a
                            // later member has a real name.
                            var profile_name = pmembers.Any(t => t["ProfileName"] != null) ? pmembers.First(t => t["ProfileName"] != null)["ProfileName"]?.Value<string>() : "";
                            var profile_organization = pmembers.Any(t => t["RegOrganization"] != null) ? pmembers.First(t => t["RegOrganization"] != null)["RegOrganization"]?.Value<string>() : "";
                            var profile_level = pmembers.Any(t => t["ConformanceLevel"] != null) ? pmembers.First(t => t["ConformanceLevel"] != null)["ConformanceLevel"]?.Value<string>() : "";
                            var profile_statusurl = pmembers.Any(t => t["StatusServiceUri"] != null) ? pmembers.First(t => t["StatusServiceUri"] != null)["StatusServiceUri"]?.Value<string>() : "";
                            var profile_supporturl = pmembers.Any(t => t["SupportServiceUri"] != null) ? pmembers.First(t => t["SupportServiceUri"] != null)["SupportServiceUri"]?.Value<string>() : "";

                            // Only the name or the organization can cause a row. A conformance
                            // level or service URIs on their own produce an empty list.
                            if (!string.IsNullOrEmpty(profile_name) || !string.IsNullOrEmpty(profile_organization))
                            {

                                tblinventory profile_inventory = new tblinventory();
                                profile_inventory.target_id = target_id;
                                profile_inventory.component = "Profile";
                                profile_inventory.inv_det_id = 0;
                                profile_inventory.inv_model = profile_name;
                                profile_inventory.inv_serialno = profile_organization;
                                profile_inventory.inv_voltage = profile_level;
                                profile_inventory.inv_arch = profile_statusurl;
                                profile_inventory.inv_frequency = profile_supporturl;
                                profile_inventory.inv_cores = "";
                                profile_inventory.inv_threads = "";
                                profile_inventory.inv_status = "";
                                profile_inventory.date_created = currentTime;
                                profile_inventory.user_modified = "";
                                profile_inventory.date_modified = currentTime;
                                profile_inventory.is_active = true;
                                profile_inventory.blade_id = 0;
                                profile_inventory.discovery_status = true;
                                inventory_list.Add(profile_inventory);
                            }

                        }
                    }
                    return await Task.FromResult(inventory_list);


                }
                return await Task.FromResult(inventory_list);

            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Builds at most one "Role" row from roleDetails, storing ID in inv_model and RoleName in
        /// inv_serialno. A row needs one of these two to be non-empty.
        /// </summary>
        private async Task<List<tblinventory>> GetRoleDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();
            try
            {
                if (jsonObj["roleDetails"] != null && jsonObj["roleDetails"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["roleDetails"];
                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            // An ID given as a JSON number is returned as its text, so 3 becomes
                            // "3".
                            var role_id = pmembers.Any(t => t["ID"] != null) ? pmembers.First(t => t["ID"] != null)["ID"]?.Value<string>() : "";
                            var role_name = pmembers.Any(t => t["RoleName"] != null) ? pmembers.First(t => t["RoleName"] != null)["RoleName"]?.Value<string>() : "";
                            var role_description = pmembers.Any(t => t["Description"] != null) ? pmembers.First(t => t["Description"] != null)["Description"]?.Value<string>() : "";


                            if (!string.IsNullOrEmpty(role_id) || !string.IsNullOrEmpty(role_name))
                            {
                                tblinventory role_inventory = new tblinventory();
                                role_inventory.target_id = target_id;
                                role_inventory.component = "Role";
                                role_inventory.inv_det_id = 0;
                                role_inventory.inv_model = role_id;
                                role_inventory.inv_serialno = role_name;
                                role_inventory.inv_voltage = "";
                                role_inventory.inv_arch = "";
                                role_inventory.inv_frequency = "";
                                role_inventory.inv_cores = "";
                                role_inventory.inv_threads = "";
                                role_inventory.inv_status = "";
                                role_inventory.date_created = currentTime;
                                role_inventory.user_modified = "";
                                role_inventory.date_modified = currentTime;
                                role_inventory.is_active = true;
                                role_inventory.blade_id = 0;
                                role_inventory.discovery_status = true;
                                inventory_list.Add(role_inventory);
                            }

                        }
                    }
                    return await Task.FromResult(inventory_list);


                }
                return await Task.FromResult(inventory_list);

            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Builds at most one "Sensors" row. Its exception handling differs from the processor
        /// reader: an ArgumentException whose message is exactly "NA" is absorbed and the list is
        /// returned, while any other ArgumentException is rethrown.
        /// </summary>
        private async Task<List<tblinventory>> GetSensorDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();
            try
            {
                if (jsonObj["SensorList"] != null && jsonObj["SensorList"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["SensorList"];
                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            // SensorDetails is stored in inv_model and also feeds the summary text
                            // in inv_voltage.
                            var sensors_temperature_count = pmembers.Any(t => t["SensorDetails"] != null) ? pmembers.First(t => t["SensorDetails"] != null)["SensorDetails"]?.Value<string>() : "";
                            // PhysicalContext goes to inv_serialno and also counts toward whether
                            // a row is created.
                            var sensors_fan_count = pmembers.Any(t => t["PhysicalContext"] != null) ? pmembers.First(t => t["PhysicalContext"] != null)["PhysicalContext"]?.Value<string>() : "";


                            if (!string.IsNullOrEmpty(sensors_temperature_count) || !string.IsNullOrEmpty(sensors_fan_count))
                            {
                                tblinventory sensor_inventory = new tblinventory();
                                sensor_inventory.target_id = target_id;
                                sensor_inventory.component = "Sensors";
                                sensor_inventory.inv_det_id = 0;
                                sensor_inventory.inv_model = sensors_temperature_count;
                                sensor_inventory.inv_serialno = sensors_fan_count;
                                // Operator precedence makes the test (a + b) == "". Inside this
                                // block at least one value is non-empty, so the test is false and
                                // the text is always "Sensors(" + SensorDetails + ")". Example:
                                // SensorDetails "12" with PhysicalContext "CPU" gives
                                // "Sensors(12)". SensorDetails null with PhysicalContext "CPU"
                                // gives "Sensors()", because concatenating null adds nothing.
                                sensor_inventory.inv_voltage = "Sensor" + (sensors_temperature_count + sensors_fan_count == "" ? "" : ("s(" + sensors_temperature_count + ")"));
                                sensor_inventory.inv_arch = "";
                                sensor_inventory.inv_frequency = "";
                                sensor_inventory.inv_cores = "";
                                sensor_inventory.inv_threads = "";
                                sensor_inventory.inv_status = "";
                                sensor_inventory.date_created = currentTime;
                                sensor_inventory.user_modified = "";
                                sensor_inventory.date_modified = currentTime;
                                sensor_inventory.is_active = true;
                                sensor_inventory.blade_id = 0;
                                sensor_inventory.discovery_status = true;
                                inventory_list.Add(sensor_inventory);
                            }
                        }
                    }
                    // Returns from inside the section branch. When SensorList is missing or empty,
                    // control falls through to the final return instead.
                    return await Task.FromResult(inventory_list);
                }
            }
            catch (ArgumentException err) when (err.Message == "NA")
            {
                // The list is returned as it stood when the exception occurred, which is empty if
                // no row had been added yet.
                return await Task.FromResult(inventory_list);
            }
            catch (ArgumentException)
            {
                throw;
            }
            // Reached only when SensorList is missing or has no values, in which case the list is
            // empty.
            return await Task.FromResult(inventory_list);

        }
        /// <summary>
        /// Builds at most one "Software" row. Manufacturer goes to inv_model, SoftwareVersion to
        /// inv_serialno, the HealtRollup value to inv_voltage and State to inv_arch.
        /// </summary>
        private async Task<List<tblinventory>> GetSoftwareDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();

            try
            {
                if (jsonObj["SoftwareList"] != null && jsonObj["SoftwareList"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["SoftwareList"];

                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            var software_biosType = pmembers.Any(t => t["Manufacturer"] != null) ? pmembers.First(t => t["Manufacturer"] != null)["Manufacturer"]?.Value<string>() : "";
                            var software_biosValue = pmembers.Any(t => t["SoftwareVersion"] != null) ? pmembers.First(t => t["SoftwareVersion"] != null)["SoftwareVersion"]?.Value<string>() : "";
                            var software_HealthValue = pmembers.Any(t => t["HealtRollup"] != null) ? pmembers.First(t => t["HealtRollup"] != null)["HealtRollup"]?.Value<string>() : "";
                            var software_StateValue = pmembers.Any(t => t["State"] != null) ? pmembers.First(t => t["State"] != null)["State"]?.Value<string>() : "";

                            // Any one of the four values being non-empty is enough for a row; the
                            // order in which they are tested has no effect.
                            if (!string.IsNullOrEmpty(software_biosType) || !string.IsNullOrEmpty(software_HealthValue) || !string.IsNullOrEmpty(software_StateValue) || !string.IsNullOrEmpty(software_biosValue))
                            {

                                tblinventory software_inventory = new tblinventory();
                                software_inventory.target_id = target_id;
                                software_inventory.component = "Software";
                                software_inventory.inv_det_id = 0;
                                software_inventory.inv_model = software_biosType;
                                software_inventory.inv_serialno = software_biosValue;
                                software_inventory.inv_voltage = software_HealthValue;
                                software_inventory.inv_arch = software_StateValue;
                                software_inventory.inv_frequency = "";
                                software_inventory.inv_cores = "";
                                software_inventory.inv_threads = "";
                                software_inventory.inv_status = "";
                                software_inventory.date_created = currentTime;
                                software_inventory.user_modified = "";
                                software_inventory.date_modified = currentTime;
                                software_inventory.is_active = true;
                                software_inventory.blade_id = 0;
                                software_inventory.discovery_status = true;
                                inventory_list.Add(software_inventory);
                            }

                        }
                    }
                    return await Task.FromResult(inventory_list);


                }
                return await Task.FromResult(inventory_list);
            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Builds at most one "SSH" row. Port goes to inv_model, ClientAliveCountMax to
        /// inv_serialno, ClientAliveInterval to inv_voltage, IdleTimeout to inv_arch and Timeout to
        /// inv_frequency. Numeric settings come back as text, so Port 22 is stored as "22".
        /// </summary>
        private async Task<List<tblinventory>> GetSSHDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();

            try
            {
                if (jsonObj["sshList"] != null && jsonObj["sshList"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["sshList"];

                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            // Each setting is read from the first member that has its key, so the
                            // port and the timeouts can come from different members when several
                            // are listed.
                            var ssh_port = pmembers.Any(t => t["Port"] != null) ? pmembers.First(t => t["Port"] != null)["Port"]?.Value<string>() : "";
                            var ssh_client_alive_count_max = pmembers.Any(t => t["ClientAliveCountMax"] != null) ? pmembers.First(t => t["ClientAliveCountMax"] != null)["ClientAliveCountMax"]?.Value<string>() : "";
                            var ssh_client_alive_interval = pmembers.Any(t => t["ClientAliveInterval"] != null) ? pmembers.First(t => t["ClientAliveInterval"] != null)["ClientAliveInterval"]?.Value<string>() : "";
                            var ssh_idle_timeout = pmembers.Any(t => t["IdleTimeout"] != null) ? pmembers.First(t => t["IdleTimeout"] != null)["IdleTimeout"]?.Value<string>() : "";
                           var ssh_timeout = pmembers.Any(t => t["Timeout"] != null) ? pmembers.First(t => t["Timeout"] != null)["Timeout"]?.Value<string>() : "";


                            // A row is written when any one of the five settings is non-empty.
                            // When none of the five keys is present, the list stays empty.
                            if (!string.IsNullOrEmpty(ssh_port) || !string.IsNullOrEmpty(ssh_client_alive_count_max) || !string.IsNullOrEmpty(ssh_client_alive_interval) || !string.IsNullOrEmpty(ssh_idle_timeout) || !string.IsNullOrEmpty(ssh_timeout))
                            {

                                tblinventory ssh_inventory = new tblinventory();
                                ssh_inventory.target_id = target_id;
                                ssh_inventory.component = "SSH";
                                ssh_inventory.inv_det_id = 0;
                                ssh_inventory.inv_model = ssh_port;
                                ssh_inventory.inv_serialno = ssh_client_alive_count_max;
                                ssh_inventory.inv_voltage = ssh_client_alive_interval;
                                ssh_inventory.inv_arch = ssh_idle_timeout;
                                ssh_inventory.inv_frequency = ssh_timeout;
                                ssh_inventory.inv_cores = "";
                                ssh_inventory.inv_threads = "";
                                ssh_inventory.inv_status = "";
                                ssh_inventory.date_created = currentTime;
                                ssh_inventory.user_modified = "";
                                ssh_inventory.date_modified = currentTime;
                                ssh_inventory.is_active = true;
                                ssh_inventory.blade_id = 0;
                                ssh_inventory.discovery_status = true;
                                inventory_list.Add(ssh_inventory);
                            }

                        }
                    }
                    return await Task.FromResult(inventory_list);


                }
                return await Task.FromResult(inventory_list);
            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Builds at most one row labelled "telnet". Port goes to inv_model, IdleTimeout to
        /// inv_serialno and Timeout to inv_voltage.
        /// </summary>
        private async Task<List<tblinventory>> GetTelnetDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();

            try
            {
                if (jsonObj["telnetList"] != null && jsonObj["telnetList"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["telnetList"];

                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            var telnet_port = pmembers.Any(t => t["Port"] != null) ? pmembers.First(t => t["Port"] != null)["Port"]?.Value<string>() : "";
                            var telnet_idle_timeout = pmembers.Any(t => t["IdleTimeout"] != null) ? pmembers.First(t => t["IdleTimeout"] != null)["IdleTimeout"]?.Value<string>() : "";
                            var telnet_timeout = pmembers.Any(t => t["Timeout"] != null) ? pmembers.First(t => t["Timeout"] != null)["Timeout"]?.Value<string>() : "";


                            if (!string.IsNullOrEmpty(telnet_port) || !string.IsNullOrEmpty(telnet_idle_timeout) || !string.IsNullOrEmpty(telnet_timeout))
                            {

                                tblinventory telnet_inventory = new tblinventory();
                                telnet_inventory.target_id = target_id;
                                // The label is lower case, unlike "SSH" and the other components,
                                // so any code that matches rows by component text must use
                                // "telnet" exactly.
                                telnet_inventory.component = "telnet";
                                telnet_inventory.inv_det_id = 0;
                                telnet_inventory.inv_model = telnet_port;
                                telnet_inventory.inv_serialno = telnet_idle_timeout;
                                telnet_inventory.inv_voltage = telnet_timeout;
                                telnet_inventory.inv_arch = "";
                                telnet_inventory.inv_frequency = "";
                                telnet_inventory.inv_cores = "";
                                telnet_inventory.inv_threads = "";
                                telnet_inventory.inv_status = "";
                                telnet_inventory.date_created = currentTime;
                                telnet_inventory.user_modified = "";
                                telnet_inventory.date_modified = currentTime;
                                telnet_inventory.is_active = true;
                                telnet_inventory.blade_id = 0;
                                telnet_inventory.discovery_status = true;
                                inventory_list.Add(telnet_inventory);
                            }
                        }
                       
                    }
                    return await Task.FromResult(inventory_list);


                }
                return await Task.FromResult(inventory_list);
            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Builds at most one "Textrediring" row from textrediSettings, recording whether text
        /// redirection data is enabled. Like the sensor reader, it absorbs an ArgumentException
        /// whose message is "NA".
        /// </summary>
        private async Task<List<tblinventory>> GetTextRedirectionDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();
            try
            {

                if (jsonObj["textrediSettings"] != null && jsonObj["textrediSettings"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["textrediSettings"];

                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            // A JSON boolean true comes back from Value<string>() as the string
                            // "True", which is why the mapping below lowercases before comparing.
                            var text_rediring_status = pmembers.Any(t => t["DataEnabled"] != null) ? pmembers.First(t => t["DataEnabled"] != null)["DataEnabled"]?.Value<string>() : "";

                            // Any non-empty DataEnabled creates a row, even a value that maps to
                            // neither Enabled nor Disabled.
                            if (!string.IsNullOrEmpty(text_rediring_status))
                            {

                                tblinventory textrediring_inventory = new tblinventory();
                                textrediring_inventory.target_id = target_id;
                                textrediring_inventory.component = "Textrediring";
                                textrediring_inventory.inv_det_id = 0;
                                // The comparison ignores case through ToLower: "true" or "True"
                                // gives "Enabled" and "false" gives "Disabled". Any other value,
                                // such as "1", still creates the row but with an empty inv_model.
                                textrediring_inventory.inv_model = text_rediring_status.ToLower() == "true" ? "Enabled" : (text_rediring_status.ToLower() == "false" ? "Disabled" : "");
                                textrediring_inventory.inv_serialno = "";
                                textrediring_inventory.inv_voltage = "";
                                textrediring_inventory.inv_arch = "";
                                textrediring_inventory.inv_frequency = "";
                                textrediring_inventory.inv_cores = "";
                                textrediring_inventory.inv_threads = "";
                                textrediring_inventory.inv_status = "";
                                textrediring_inventory.date_created = currentTime;
                                textrediring_inventory.user_modified = "";
                                textrediring_inventory.date_modified = currentTime;
                                textrediring_inventory.is_active = true;
                                textrediring_inventory.blade_id = 0;
                                textrediring_inventory.discovery_status = true;
                                inventory_list.Add(textrediring_inventory);
                            }
                        }

                    }
                    return await Task.FromResult(inventory_list);
                }
                // Reached when textrediSettings is missing or empty.
                return await Task.FromResult(inventory_list);

            }
            catch (ArgumentException err) when (err.Message == "NA")
            {
                return await Task.FromResult(inventory_list);
            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Same flow as the text redirection reader, reading DataEnabled from usbrediSettings and
        /// labelling the row "USBrediring".
        /// </summary>
        private async Task<List<tblinventory>> GetUSBRedirectionDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();
            try
            {

                if (jsonObj["usbrediSettings"] != null && jsonObj["usbrediSettings"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["usbrediSettings"];

                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            var usb_rediring_status = pmembers.Any(t => t["DataEnabled"] != null) ? pmembers.First(t => t["DataEnabled"] != null)["DataEnabled"]?.Value<string>() : "";

                            if (!string.IsNullOrEmpty(usb_rediring_status))
                            {

                                tblinventory usbrediring_inventory = new tblinventory();
                                usbrediring_inventory.target_id = target_id;
                                usbrediring_inventory.component = "USBrediring";
                                usbrediring_inventory.inv_det_id = 0;
                                // Same mapping: "true" in any case gives "Enabled", "false" gives
                                // "Disabled", and any other non-empty value gives an empty
                                // inv_model.
                                usbrediring_inventory.inv_model = usb_rediring_status.ToLower() == "true" ? "Enabled" : (usb_rediring_status.ToLower() == "false" ? "Disabled" : ""); ;
                                usbrediring_inventory.inv_serialno = "";
                                usbrediring_inventory.inv_voltage = "";
                                usbrediring_inventory.inv_arch = "";
                                usbrediring_inventory.inv_frequency = "";
                                usbrediring_inventory.inv_cores = "";
                                usbrediring_inventory.inv_threads = "";
                                usbrediring_inventory.inv_status = "";
                                usbrediring_inventory.date_created = currentTime;
                                usbrediring_inventory.user_modified = "";
                                usbrediring_inventory.date_modified = currentTime;
                                usbrediring_inventory.is_active = true;
                                usbrediring_inventory.blade_id = 0;
                                usbrediring_inventory.discovery_status = true;
                                inventory_list.Add(usbrediring_inventory);
                            }
                        }

                    }
                    return await Task.FromResult(inventory_list);
                }
                return await Task.FromResult(inventory_list);

            }
            catch (ArgumentException err) when (err.Message == "NA")
            {
                return await Task.FromResult(inventory_list);
            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Builds at most one "User" row from the userPresence section, storing the first present
        /// Booleansensor value in inv_model with status "OK".
        /// </summary>
        private async Task<List<tblinventory>> GetUserDetails(int target_id, JObject jsonObj, DateTime currentTime)
        {
            var inventory_list = new List<tblinventory>();
            try
            {
                if (jsonObj["userPresence"] != null && jsonObj["userPresence"].HasValues)
                {
                    JObject? section = (JObject?)jsonObj["userPresence"];


                    if (section != null)
                    {
                        JArray? pmembers = (JArray?)section["Members"];

                        if (pmembers != null)
                        {
                            // The key is matched exactly as "Booleansensor". A JSON boolean comes
                            // back as "True" or "False" and is stored as it is, not mapped to
                            // Enabled or Disabled.
                            var user_Booleansensor = pmembers.Any(t => t["Booleansensor"] != null) ? pmembers.First(t => t["Booleansensor"] != null)["Booleansensor"]?.Value<string>() : "";


                            if (!string.IsNullOrEmpty(user_Booleansensor))
                            {

                                tblinventory user_inventory = new tblinventory();
                                user_inventory.target_id = target_id;
                                user_inventory.component = "User";
                                user_inventory.inv_det_id = 0;
                                user_inventory.inv_model = user_Booleansensor;
                                user_inventory.inv_serialno = "";
                                user_inventory.inv_voltage = "";
                                user_inventory.inv_arch = "";
                                user_inventory.inv_frequency = "";
                                user_inventory.inv_cores = "";
                                user_inventory.inv_threads = "";
                                user_inventory.inv_status = "OK";
                                user_inventory.date_created = currentTime;
                                user_inventory.user_modified = "";
                                user_inventory.date_modified = currentTime;
                                user_inventory.is_active = true;
                                user_inventory.blade_id = 0;
                                user_inventory.discovery_status = true;
                                inventory_list.Add(user_inventory);
                            }

                        }
                    }
                    return await Task.FromResult(inventory_list);


                }
                return await Task.FromResult(inventory_list);

            }
            catch (ArgumentException)
            {
                throw;
            }

        }
        /// <summary>
        /// Purpose: This Method is responsible for getting CPU data
        /// </summary>
        /// <param name="jsonObj"></param>
        /// <returns></returns>
        private async Task<Tuple<Int32?, string?, string?>> GetProcessorDetails(JObject jsonObj)
        {
            // Success leaves the code at 0 and the message null. When the processor section is
            // missing or empty, the result is (0, null, ""), the same as a found but empty value,
            // so the tuple alone cannot tell the two cases apart.
            var ErrorCode = 0;
            string ErrorMessage = null;
            string cpu = string.Empty;
            try
            {
                if (jsonObj["processor"] != null && jsonObj["processor"].HasValues)
                {
                    var section = (JObject?)jsonObj["processor"];

                    if (section != null)
                    {
                        JArray? members = (JArray?)section["Members"];

                        if (members != null)
                        {
                            // Only the first member is read. An empty Members array makes the
                            // index throw, and a member without Stepping makes the Value read
                            // fail; both end in the catch below.
                            cpu = members[0]["Stepping"].Value<string>();
                        }
                        else
                        {
                            // When there is no Members array, the error fields are read from the
                            // top level of the whole object, not from the section. If ErrorCode is
                            // absent or not an integer, the read fails and is converted below.
                            ErrorCode = jsonObj["ErrorCode"].Value<Int32>();
                            ErrorMessage = jsonObj["ErrorMessage"].Value<string>();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Every failure becomes an ArgumentException carrying only the original message,
                // so the original exception type and stack trace are not passed on.
                throw new ArgumentException(exp.Message);
            }
            return new Tuple<Int32?, string?, string?>(ErrorCode, ErrorMessage, cpu);
        }

        /// <summary>
        /// Purpose: This Method is responsible for getting Memeory data
        /// </summary>
        /// <param name="jsonObj"></param>
        /// <returns></returns>
        private async Task<Tuple<Int32?, string?, string?>> GetMemoryDetails(JObject jsonObj)
        {
            // Same contract as the processor tuple reader. Success gives (0, null, value) and a
            // missing memory section gives (0, null, ""). When Members is absent, the top-level
            // ErrorCode and ErrorMessage are returned.
            var ErrorCode = 0;
            string ErrorMessage = null;
            string ram = string.Empty;
            try
            {
                if (jsonObj["memory"] != null && jsonObj["memory"].HasValues)
                {
                    var section = (JObject?)jsonObj["memory"];

                    if (section != null)
                    {
                        JArray? members = (JArray?)section["Members"];

                        if (members != null)
                        {
                            // Only the first member's TotalMemory is returned, as text; a numeric
                            // value is converted, so 16384 becomes "16384".
                            ram = members[0]["TotalMemory"].Value<string>();
                        }
                        else
                        {
                            ErrorCode = jsonObj["ErrorCode"].Value<Int32>();
                            ErrorMessage = jsonObj["ErrorMessage"].Value<string>();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw new ArgumentException(exp.Message);
            }
            return new Tuple<Int32?, string?, string?>(ErrorCode, ErrorMessage, ram);
        }

        /// <summary>
        /// Purpose: This Method is responsible for getting Manufacturer
        /// </summary>
        /// <param name="jsonObj"></param>
        /// <returns></returns>
        private async Task<Tuple<Int32?, string?, string?>> GetAssetDetails(JObject jsonObj)
        {
            // Same contract again, returning the Manufacturer of the first member of the asset
            // section.
            var ErrorCode = 0;
            string ErrorMessage = null;
            string manufacturer = string.Empty;
            try
            {
                if (jsonObj["asset"] != null && jsonObj["asset"].HasValues)
                {
                    var section = (JObject?)jsonObj["asset"];

                    if (section != null)
                    {
                        JArray? members = (JArray?)section["Members"];

                        if (members != null)
                        {
                            // Only the first member counts, and a JSON null Manufacturer yields
                            // null rather than "".
                            manufacturer = members[0]["Manufacturer"].Value<string>();
                        }
                        else
                        {
                            ErrorCode = jsonObj["ErrorCode"].Value<Int32>();
                            ErrorMessage = jsonObj["ErrorMessage"].Value<string>();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw new ArgumentException(exp.Message);
            }
            return new Tuple<Int32?, string?, string?>(ErrorCode, ErrorMessage, manufacturer);
        }

        /// <summary>
        /// Purpose: This Method is responsible for getting MAC Address
        /// </summary>
        /// <param name="jsonObj"></param>
        /// <returns></returns>
        private async Task<Tuple<Int32?, string?, string?>> GetMacDetails(JObject jsonObj)
        {
            // Same contract, returning the MACAddress of the first member of the ethernetport
            // section.
            var ErrorCode = 0;
            string ErrorMessage = null;
            string macaddress = string.Empty;
            try
            {
                if (jsonObj["ethernetport"] != null && jsonObj["ethernetport"].HasValues)
                {
                    var section = (JObject?)jsonObj["ethernetport"];

                    if (section != null)
                    {
                        JArray? members = (JArray?)section["Members"];

                        if (members != null)
                        {
                            // Only the first port's address is returned, so a target with several
                            // ethernet ports reports just one.
                            macaddress = members[0]["MACAddress"].Value<string>();
                        }
                        else
                        {
                            ErrorCode = jsonObj["ErrorCode"].Value<Int32>();
                            ErrorMessage = jsonObj["ErrorMessage"].Value<string>();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // As in the other tuple readers, the exception is rebuilt as an ArgumentException
                // with the same message.
                throw new ArgumentException(exp.Message);
            }
            return new Tuple<Int32?, string?, string?>(ErrorCode, ErrorMessage, macaddress);
        }
        /// <summary>
        /// Purpose: This Method is responsible for getting System powsering details
        /// </summary>
        /// <param name="systemName"></param>
        /// <param name="credentials"></param>
        /// <param name="target_id"></param>
        /// <returns></returns>
        private async Task<Tuple<Int32?, string?, string?>> GetPowerStateDetails(string systemName, tblDashAuthentication credentials, int target_id, string selectedradioitem = "")
        {
            // Starts empty, so a response without Members returns "" as the state together with
            // the error code and message.
            var targetPowerState = string.Empty;

            int ErrorCode = 0;
            string ErrorMessage = null;
            try
            {
                // For an int-backed enum, GetHashCode returns the number itself, so
                // selectedradioitem is compared with Domain's numeric value as text. On a match,
                // Global.Domain is passed as the last argument; otherwise an empty string is
                // passed.
                string request = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, Global.systemname, string.Empty, 0, null, string.Empty, string.Empty, 0, true, selectedradioitem == DiscoverType.Domain.GetHashCode().ToString() ? Global.Domain : "");

                // httprequest is a class field rather than a local, and it is overwritten on every
                // call right before it is sent.
                httprequest = Global.ConstructHttpRequest(request);
                string strPowerstate = await utilitiesRepository.RestRequestAsync(httprequest, "systemname",string.Empty);
                // A response that is not valid JSON makes Parse throw, and the catch turns that
                // into an ArgumentException.
                var jsonresultPowerState = JObject.Parse(strPowerstate);
                var jPowerStateMembers = (JArray?)jsonresultPowerState["Members"];

                if (jPowerStateMembers != null)
                {
                    // Only the first member's PowerState is used; an empty Members array makes the
                    // index throw.
                    targetPowerState = jPowerStateMembers[0]["PowerState"].Value<string>();

                    // The raw state is replaced only by an entry whose value is a
                    // KeyValuePair<string, string> whose key equals the state. The first such
                    // entry wins. If nothing matches, the raw text is returned unchanged.
                    foreach (var item in Technical_To_HumanReadable_Name_Mapping)
                    {
                        if (item.Value is KeyValuePair<string, string> && ((KeyValuePair<string, string>)item.Value).Key == targetPowerState)
                        {
                            targetPowerState = ((KeyValuePair<string, string>)item.Value).Value;
                            break;
                        }
                    }
                }
                else
                {
                    // Without Members, the error code and message come from the top level of the
                    // response, and targetPowerState stays "".
                    ErrorCode = jsonresultPowerState["ErrorCode"].Value<Int32>();
                    ErrorMessage = jsonresultPowerState["ErrorMessage"].Value<string>();
                }


            }
            catch (Exception exp)
            {
                // Transport, parse and missing-key failures all leave as an ArgumentException with
                // only the original message.
                throw new ArgumentException(exp.Message);
            }
            return new Tuple<Int32?, string?, string?>(ErrorCode, ErrorMessage, targetPowerState);
        }
        /// <summary>
        /// Same request and state translation as GetPowerStateDetails, but it never passes a domain
        /// argument to GetvalidJSON, so there is no domain option here.
        /// </summary>
        private async Task<Tuple<Int32?, string?, string?>> GetPowerStateDetailsForRange(string systemName, DbContext context, tblDashAuthentication credentials, int target_id)
        {
            var targetPowerState = string.Empty;

            int ErrorCode = 0;
            string ErrorMessage = null;
            try
            {
                string request = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, Global.systemname, string.Empty, 0, null, string.Empty, string.Empty, 0, true);

                httprequest = Global.ConstructHttpRequest(request);
                string strPowerstate = await utilitiesRepository.RestRequestAsync(httprequest, "systemname",string.Empty);
                var jsonresultPowerState = JObject.Parse(strPowerstate);
                var jPowerStateMembers = (JArray?)jsonresultPowerState["Members"];

                if (jPowerStateMembers != null)
                {
                    targetPowerState = jPowerStateMembers[0]["PowerState"].Value<string>();

                    // The entries keyed 8 and 12 both have the technical name "Off". Which
                    // human-readable name "Off" becomes depends on which of the two the
                    // enumeration reaches first.
                    foreach (var item in Technical_To_HumanReadable_Name_Mapping)
                    {
                        if (item.Value is KeyValuePair<string, string> && ((KeyValuePair<string, string>)item.Value).Key == targetPowerState)
                        {
                            targetPowerState = ((KeyValuePair<string, string>)item.Value).Value;
                            break;
                        }
                    }
                }
                else
                {
                    ErrorCode = jsonresultPowerState["ErrorCode"].Value<Int32>();
                    ErrorMessage = jsonresultPowerState["ErrorMessage"].Value<string>();
                }


            }
            catch (Exception exp)
            {
                throw new ArgumentException(exp.Message);
            }
            return new Tuple<Int32?, string?, string?>(ErrorCode, ErrorMessage, targetPowerState);
        }
        /// <summary>
        /// Purpose: This Method is responsible for Doing mapping
        /// string -> dictionary where key component and values will be another component
        /// dictionary (name is Target/current power State)
        /// key string will be in Technical Name and values string will be in humanreadable name
        /// </summary>
        public void Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary()
        {
            // The integer keys take no part in the lookup; the power-state loops enumerate the
            // entries and compare only the technical name in each pair. This method must run
            // before those calls, or every raw state is returned unchanged.
            Technical_To_HumanReadable_Name_Mapping.Add(2, new KeyValuePair<string, string>("On", "Power On"));
            Technical_To_HumanReadable_Name_Mapping.Add(3, new KeyValuePair<string, string>("Sleeping Lightly", "Sleep Light"));
            Technical_To_HumanReadable_Name_Mapping.Add(4, new KeyValuePair<string, string>("Sleeping", "Sleep"));
            Technical_To_HumanReadable_Name_Mapping.Add(5, new KeyValuePair<string, string>("Power Cycle (Off Soft)", "Immediate Power Reset"));
            // This technical name contains an en dash, so a raw state written with a plain hyphen
            // does not match it. The entry keyed 13 uses a plain hyphen.
            Technical_To_HumanReadable_Name_Mapping.Add(6, new KeyValuePair<string, string>("Power Off – Hard", "Power Off – Hard"));
            Technical_To_HumanReadable_Name_Mapping.Add(7, new KeyValuePair<string, string>("Hibernating", "Hibernate"));
            Technical_To_HumanReadable_Name_Mapping.Add(8, new KeyValuePair<string, string>("Off", "Immediate Power Off"));
            Technical_To_HumanReadable_Name_Mapping.Add(9, new KeyValuePair<string, string>("Power Cycle (Off Hard)", "Power Cycle (Off Hard)"));
            Technical_To_HumanReadable_Name_Mapping.Add(10, new KeyValuePair<string, string>("Master Bus Reset", "Immediate Warm Reset"));
            Technical_To_HumanReadable_Name_Mapping.Add(11, new KeyValuePair<string, string>("Diagnostic Interrupt (NMI)", "Immediate Diagnostic Interrupt"));
            // Shares the technical name "Off" with the entry keyed 8, so only one of "Immediate
            // Power Off" and "Shut down" can ever be produced for that state.
            Technical_To_HumanReadable_Name_Mapping.Add(12, new KeyValuePair<string, string>("Off", "Shut down"));
            Technical_To_HumanReadable_Name_Mapping.Add(13, new KeyValuePair<string, string>("Power Off - Hard Graceful", "Power Off - Hard Graceful"));
            Technical_To_HumanReadable_Name_Mapping.Add(14, new KeyValuePair<string, string>("Master Bus Reset Graceful", "Warm Restart"));
            // Also written with an en dash, while the entry keyed 16 uses plain hyphens.
            Technical_To_HumanReadable_Name_Mapping.Add(15, new KeyValuePair<string, string>("Power Cycle (Off – Soft Graceful)", "Restart"));
            Technical_To_HumanReadable_Name_Mapping.Add(16, new KeyValuePair<string, string>("Power Cycle (Off - Hard Graceful)", "Power Cycle (Off - Hard Graceful)"));
        }
        /// <summary>
        /// Unlike the other readers, it has no try/catch, so request and parse errors reach the
        /// caller with their own types. It returns the Members array, or null when the response has
        /// none.
        /// </summary>
        private async Task<JArray> GetOperatingSystem(string systemName, tblDashAuthentication credentials, string selectedRadioItem = "")
        {
            // A selectedRadioItem of exactly "3" passes "domain" as the last argument; any other
            // value passes an empty string.
            string request = await utilitiesRepository.GetvalidJSON(credentials.username, credentials.authentication_id, systemName, Global.operatingsystem, string.Empty, 0, null, string.Empty, string.Empty, 0, true, selectedRadioItem == "3" ? "domain" : "");
            httprequest = Global.ConstructHttpRequest(request);
            string strResult = await utilitiesRepository.RestRequestAsync(httprequest, "operatingsystem");
            var jsonresult = JObject.Parse(strResult);
            var jMembers = (JArray?)jsonresult["Members"];

            return jMembers;
        }
        /// <summary>
        /// Requests discovery info with an empty user name and authentication id 0, so no stored
        /// credentials are used. acceptSelfSignedCert and selectedradioitem do not affect the
        /// request.
        /// </summary>
        private async Task<JArray> GetSystemInfoDetails(string systemName, int acceptSelfSignedCert, string username, string selectedradioitem)
        {
            // The empty array is replaced by whatever Members holds once the host check passes, so
            // the result can be null when the response has no Members. Every failure ends in an
            // exception rather than this default.
            JArray jMembers = new JArray();
            try
            {
                string? request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName, Global.discoverinfo, string.Empty, 0, null, string.Empty, string.Empty, 0, true, "");
                httprequest = Global.ConstructHttpRequest(request);
                string response = await utilitiesRepository.RestRequestAsync(httprequest, "discoverinfo");

                var discoverInfo = JObject.Parse(response);
                try
                {
                    // Any exception from the host check is logged here with the system name and
                    // then rethrown as a plain Exception whose message is prefixed "Error: ".
                    Global.CheckHostError(discoverInfo, systemName);
                }
                catch (Exception err)
                {
                    await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", nameof(Discover), $"{systemName} : {err.Message}", systemName, username);
                    throw new Exception($"Error: {err.Message}");
                }
                jMembers = (JArray?)discoverInfo["Members"];
            }

            catch (Exception exp)
            {
                // Example trace: the host check fails with "X". The inner handler logs
                // "{systemName} : X" and throws "Error: X"; this handler then logs " : Error: X"
                // with an empty system name and throws a new Exception("Error: X"). A host error
                // is therefore logged twice, while a request or parse failure is logged once,
                // here.
                await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", nameof(Discover), $" : {exp.Message}", "", username);
                // Rethrown as a base Exception carrying only the message, not as the
                // ArgumentException that most methods here use.
                throw new Exception(exp.Message);
            }
            return jMembers;
        }

        /// <summary>
        /// Deletes the saved range with the given id and returns true. When no such range exists,
        /// it returns false without touching the database.
        /// </summary>
        public async Task<bool> RemoveIpRange(int rangeid)
        {
            bool issuccess = false;
            try
            {
                // SingleOrDefaultAsync throws if more than one row has this id; that error, like
                // any other here, becomes an ArgumentException.
                tblSavedIPRanges? objIPRange = await dBSelector.Query<tblSavedIPRanges>(Global.SelectedDatabase).Where(a => a.iprange_id == rangeid).SingleOrDefaultAsync();
                if (objIPRange != null)
                {
                    // Remove only marks the row; nothing is deleted until SaveChangesAsync runs.
                    dBSelector.Remove(Global.SelectedDatabase, objIPRange);

                    await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    issuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
            return issuccess;
        }

        /// <summary>
        /// Saves a new IP range and returns its name. Names must be unique: an existing range with
        /// the same name causes an ArgumentException with the message "IP range name already
        /// exists".
        /// </summary>
        public async Task<string> AddIPRange(IPRange ipRange, string username)
        {
            try
            {
                string result = string.Empty;
                // The duplicate check runs synchronously against the database before the insert,
                // and the name comparison follows the database's own string comparison rules.
                tblSavedIPRanges? existingRange = dBSelector.Query<tblSavedIPRanges>(Global.SelectedDatabase).Where(a => a.iprange_name == ipRange.IPRangeName).FirstOrDefault();
                if (existingRange == null)
                {
                    // DateTime.Now is the server's local time; created and modified receive the
                    // same value.
                    DateTime currentTime = DateTime.Now;

                    tblSavedIPRanges? objIPRange = new tblSavedIPRanges();
                    objIPRange.iprange_id = 0;
                    objIPRange.iprange_name = ipRange.IPRangeName;
                    objIPRange.iprange_from = ipRange.IPRangeFrom;
                    objIPRange.iprange_to = ipRange.IPRangeTo;
                    // The creating user is recorded both as the owner and as the last modifier.
                    objIPRange.owner = username;
                    objIPRange.date_created = currentTime;
                    objIPRange.user_modified = username;
                    objIPRange.date_modified = currentTime;
                    objIPRange.is_active = true;

                    dBSelector.Add(Global.SelectedDatabase, objIPRange);
                    await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    // The result is the name the caller supplied, returned only after the save
                    // succeeds.
                    result = objIPRange.iprange_name;
                    return await Task.FromResult(result);
                }
                else
                {
                    // Thrown inside the try, so the catch below wraps it in a new
                    // ArgumentException with the same message.
                    throw new ArgumentException("IP range name already exists");
                }

            }
            catch (Exception ex)
            {
                // Every failure, including the duplicate-name case, reaches the caller as an
                // ArgumentException carrying just the message.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Returns all saved ranges ordered by name, together with the DNS domain of the machine
        /// running this code.
        /// </summary>
        public async Task<IPInfo> GetAllIPRangesDetails()
        {
            try
            {
                // The domain comes from the local host's network configuration, not from the
                // database or any target, and it may be empty.
                string? domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

                // The projection and ordering are part of the database query, so only the four
                // listed columns are read and rows arrive sorted by name. An empty table gives an
                // empty list.
                List<IPRange>? ipRanges = await dBSelector.Query<tblSavedIPRanges>(Global.SelectedDatabase).Select(b => new IPRange
                {
                    IPRangeId = b.iprange_id,
                    IPRangeName = b.iprange_name,
                    IPRangeFrom = b.iprange_from,
                    IPRangeTo = b.iprange_to
                }
                ).OrderBy(b => b.IPRangeName).ToListAsync();
                var objIPInfo = new IPInfo
                {
                    DomainName = domainName,
                    iPRange = ipRanges,


                };
                // The list and domain are returned together; any failure, from the network
                // properties or the query, is rethrown below as an ArgumentException.
                return await Task.FromResult(objIPInfo);
            }
            catch (Exception exp)
            {
                throw new ArgumentException(exp.Message);
            }
        }

        /// <summary>
        /// Returns the first tblsystems row whose dnsname equals systemname, or null when there is
        /// none. The query has no ordering, so when several rows share the name it does not decide
        /// which one comes back.
        /// </summary>
        public async Task<tblsystems> GetsystemInfo(string systemname)
        {

            tblsystems? objtblsystems = null;
            try
            {
                objtblsystems = await dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(a => a.dnsname == systemname).FirstOrDefaultAsync();
            }

            catch (Exception exp)
            {
                // Query failures are rewrapped as an ArgumentException with the original message.
                throw new ArgumentException(exp.Message);
            }
            return objtblsystems;
        }
    }
   
}
