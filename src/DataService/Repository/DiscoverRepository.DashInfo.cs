/*
 * Discovers systems that answer DASH queries, by single name or address, by an IPv4 range or by
 * the computers of a directory domain, and records each discovered system in the systems table.
 * DiscoverInfo and GetAllSystemsFromRange get a JSON array from GetSystemInfoDetails and read
 * Discovered, Info and DashPort from its first element. DiscoverSystemsInfo builds and sends its
 * own discoverinfo request through utilitiesRepository and reads Members from the reply. When a
 * discovered system has no matching row, a tblsystems row is inserted and then read back so the
 * result can carry its system_id. The range and domain paths open a fresh service scope per system
 * so each uses its own AMPWebApiContext, and most outcomes are logged through
 * utilitiesRepository.AddLogs.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository;

public partial class DiscoverRepository : IDiscoverRepository
{
    /// <summary>
    /// Discovers one system and returns its details with its system_id, inserting a row first when
    /// none matches. selectedradioitem chooses the lookup: "1" matches dnsname against the resolved
    /// host name, or against the raw input when DNS failed; "2" matches dnsname against the
    /// resolved name when DNS succeeded; every other case matches ip4address against the raw input.
    /// Any exception is logged with its message and replaced by an ArgumentException with a fixed
    /// text, so the caller does not see the original exception.
    /// </summary>
    public async Task<SystemInfoDetails> DiscoverInfo(string systemname, string username, string selectedradioitem)
    {
        // Stays null when GetSystemInfoDetails returns null, and that null is what the method
        // returns.
        SystemInfoDetails objSystemInfoDetail = null;
        tblsystems? systemDetails = null;
        string dashVersion = string.Empty;
        string productVendor = string.Empty;
        string productVersion = string.Empty;
        string protocolVersion = string.Empty;
        IPHostEntry? hostnameDetails = null;
        string? hostError = string.Empty;
        List<string> securityProfilesList = new List<string>();
        try
        {
            var authsetting = await dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).FirstOrDefaultAsync();
            // An empty settings table is not an error; a default-constructed row supplies the flag
            // below.
            if (authsetting == null)
            {
                authsetting = new tblDashSettings();
            }
            // Turns the setting into the integer flag GetSystemInfoDetails takes: false gives 0
            // and any other value gives 1.
            var acceptSelfSignedCert = authsetting.accept_selfsigned_cert != false ? 1 : 0;
            _logger.LogInformation("Discovery Started on :" + systemname);
            JArray? systemsJson = await GetSystemInfoDetails(systemname, acceptSelfSignedCert, username, selectedradioitem);

            if (systemsJson != null)
            {

                // Only the first element of the array is read; an empty array throws here and ends
                // in the catch at the bottom, which rethrows.
                bool isDiscovered = systemsJson[0]["Discovered"].Value<bool>();
                if (isDiscovered)
                {
                    JToken? infoDetails = systemsJson[0]["Info"];
                    JToken? dashPort = systemsJson[0]["DashPort"];
                    // Without an Info object the version fields stay empty strings and the profile
                    // list stays empty, yet the result is still built as discovered.
                    if (infoDetails != null)
                    {
                        await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discover", systemname + " : System is DASH capable", systemname, username);

                        dashVersion = infoDetails["DASHVersion"].Value<string>();
                        productVendor = infoDetails["ProductVendor"].Value<string>();
                        productVersion = infoDetails["ProductVersion"].Value<string>();
                        protocolVersion = infoDetails["ProtocolVersion"].Value<string>();
                        var securityProfiles = (JArray?)infoDetails["SecurityProfile"];
                        if (securityProfiles != null)
                            foreach (var profile in securityProfiles)
                            {
                                // Each profile is kept as the token's text, so a profile that is
                                // itself an object or array is stored as JSON text.
                                securityProfilesList.Add(profile.ToString());
                            }
                    }

                    objSystemInfoDetail = new SystemInfoDetails
                    {
                        isDiscovered = isDiscovered,
                        dashport = dashPort.Value<string>(),
                        dashVersion = dashVersion,
                        productVendor = productVendor,
                        productVersion = productVersion,
                        protocolVersion = protocolVersion,
                        securityProfilesList = securityProfilesList,
                        system_name = systemname,
                    };

                    // A failed DNS lookup does not stop discovery; its message goes into
                    // hostError, and an empty hostError is the only sign used below that
                    // hostnameDetails may be read.
                    try
                    {
                        hostnameDetails = DNSLookup(systemname);
                    }
                    catch (Exception ex)
                    {
                        hostError = ex.Message;
                    }

                    // With DNS working, options "1" and "2" both search by resolved host name, so
                    // they differ only when the lookup failed.
                    if (selectedradioitem == "1" && string.IsNullOrEmpty(hostError))
                    {
                        systemDetails = dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(p => p.dnsname == hostnameDetails.HostName).FirstOrDefault();
                    }
                    else if (selectedradioitem == "1" && !string.IsNullOrEmpty(hostError))
                    {
                        systemDetails = dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(p => p.dnsname == systemname).FirstOrDefault();
                    }
                    else if (selectedradioitem == "2" && string.IsNullOrEmpty(hostError))
                    {
                        systemDetails = dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(p => p.dnsname == hostnameDetails.HostName).FirstOrDefault();
                    }
                    else
                    {
                        systemDetails = dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(p => p.ip4address == systemname).FirstOrDefault();
                    }
                    // If system is not in the database yet, add it
                    var authsetting2 = await dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).FirstOrDefaultAsync();

                    if (systemDetails == null)
                    {
                        tblsystems objsystems = new tblsystems();
                        // is_secure is true only when the reported DashPort text equals "664"
                        // exactly; any other value, including an empty one, gives false.
                        objsystems.is_secure = objSystemInfoDetail.dashport == "664";
                        // The resolved host name is stored when DNS worked, otherwise the input
                        // exactly as the caller typed it.
                        objsystems.dnsname = string.IsNullOrEmpty(hostError) ? hostnameDetails.HostName : systemname;
                        // This takes the first IPv4 address the lookup returned, or its first
                        // address when it returned none.
                        objsystems.ip4address = string.IsNullOrEmpty(hostError) ? (hostnameDetails.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? hostnameDetails.AddressList[0]).ToString() : systemname;
                        // The new row starts powered "Off" with empty inventory fields; this
                        // method never fills them in.
                        objsystems.last_powerstate = "Off";
                        objsystems.operating_system = string.Empty;
                        objsystems.mac_address = string.Empty;
                        // "cloud" only when a settings row exists and has
                        // is_cloud_managebility_enabled set; an empty settings table gives
                        // "local".
                        objsystems.system_environment = authsetting2 != null && authsetting2.is_cloud_managebility_enabled ? "cloud" : "local";
                        objsystems.total_memory = string.Empty;
                        objsystems.processor = string.Empty;
                        objsystems.product_vendor = objSystemInfoDetail.productVendor;
                        objsystems.error_status = null;
                        objsystems.error_message = string.Empty;
                        // Local time of the server, not UTC.
                        objsystems.last_update = DateTime.Now;
                        objsystems.owner = username;

                        // Saved at once so the query that follows can see the new row and its
                        // generated id.
                        dBSelector.Add(Global.SelectedDatabase, objsystems);
                        await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    }
                    // Assign existing or new ID to the discovered system
                    if (string.IsNullOrEmpty(hostError))
                    {
                        // The row is read again after the possible insert so that a newly added
                        // system carries its database-generated system_id. It matches on the
                        // resolved host name, the same value written to dnsname above.
                        systemDetails = dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(p => p.dnsname == hostnameDetails.HostName).ToList().FirstOrDefault();
                        objSystemInfoDetail.system_id = systemDetails.system_id;
                    }
                    else
                    {
                        // This branch runs only when the lookup failed, so the right-hand side
                        // always reduces to systemname. Option "2" compares it with ip4address and
                        // every other option compares it with dnsname; the insert above stored the
                        // raw input in both columns.
                        systemDetails = dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(p => (selectedradioitem == "2" ? p.ip4address : p.dnsname) == (string.IsNullOrEmpty(hostError) ? hostnameDetails.HostName : systemname)).ToList().FirstOrDefault();
                        objSystemInfoDetail.system_id = systemDetails.system_id;
                    }
                }
                else
                {
                    // A system that is not DASH capable gets only isDiscovered set to false; no
                    // row is written and the other fields keep their defaults.
                    await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Discover", systemname + " : System not DASH capable", systemname, username);
                    objSystemInfoDetail = new SystemInfoDetails
                    {
                        isDiscovered = isDiscovered,
                    };
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged before the throw, so the log keeps the original message that the
            // thrown exception leaves out.
            await utilitiesRepository.AddLogs(LogSeverity.Error, "User Interface", "Discover", "Error on system :" + systemname + " :-" + ex.Message, systemname, username);
            throw new ArgumentException("Discovery operation failed.");
        }
        // Awaiting Task.FromResult completes at once and just yields objSystemInfoDetail.
        return await Task.FromResult(objSystemInfoDetail);
    }

    /// <summary>
    /// Discovers one system on the context and settings the caller passes in, rather than
    /// Global.SelectedDatabase, so callers such as DiscoverSystem can run it on a scope of their
    /// own. It resolves the name, sends a discoverinfo request built by GetvalidJSON, checks the
    /// reply for an error code, stores a missing discovered system, and then returns what
    /// DiscoverByNameOrIpForRangeDiscovery yields. Failures while sending or parsing the request
    /// propagate, while failures after that are logged and the method returns whatever
    /// objSystemInfoDetail held at that moment.
    /// </summary>
    public async Task<SystemInfoDetails> DiscoverSystemsInfo(string systemname, DbContext context, tblDashSettings authentication, string username, string selectedradioitem)
    {
        SystemInfoDetails objSystemInfoDetail = null;
        tblsystems? systemDetails = null;
        var systemsJson = new JArray();
        string dashVersion = string.Empty;
        string productVendor = string.Empty;
        string productVersion = string.Empty;
        string protocolVersion = string.Empty;
        IPHostEntry? hostnameDetails = null;
        string? hostError = string.Empty;
        List<string> securityProfilesList = new List<string>();

        // Reads accept_selfsigned_cert from authentication directly, so a null settings object
        // throws here, outside every try block.
        var acceptSelfSignedCert = authentication.accept_selfsigned_cert != false ? 1 : 0;
        string httpsTransport = authentication.https_port != "" ? authentication.https_port.ToLower() : authentication.http_port.ToLower();
        string queryport = httpsTransport == "http" ? "623" : "664";
        bool hasIPv6 = false;

        try
        {
            // Two lookups: DNSLookup supplies the host name and address list, and GetHostAddresses
            // only sets hasIPv6, which changes how ip4address is picked for a new row. If
            // DNSLookup succeeds and GetHostAddresses throws, hostError is set although
            // hostnameDetails is filled, and the code below treats the lookup as failed.
            hostnameDetails = DNSLookup(systemname);
            IPAddress[] ipAddresses = Dns.GetHostAddresses(systemname);
            foreach (var ip in ipAddresses)
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    hasIPv6 = true;
                    // Goes to the console output, not to the logger or the log table.
                    Console.WriteLine($"IPv6 address found: {ip}");
                }
            }
        }
        catch (Exception ex)
        {
            hostError = ex.Message;
        }
        var selectedSystemName = string.Empty;
        // Option "3" is the domain path and keeps the computer name as the directory returned it;
        // the other options use the name DNS returned when the lookup worked.
        if (selectedradioitem == "3")
        {
            selectedSystemName = systemname;
        }
        else
        {
            selectedSystemName = string.IsNullOrEmpty(hostError) ? hostnameDetails.HostName : systemname;
        }
        _logger.LogInformation("Discovery Started on :" + selectedSystemName);
        await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discover", "Discovery Started on :" + selectedSystemName, selectedSystemName, username);

        // The last argument is "domain" only for option "3" and empty otherwise; the name sent is
        // selectedSystemName, not the raw input.
        string validJSONReq = await utilitiesRepository.GetvalidJSON(string.Empty, 0, selectedSystemName, Global.discoverinfo, string.Empty, 0, null, string.Empty, string.Empty, 0, true, selectedradioitem == "3" ? "domain" : string.Empty);

        // The request is built, sent and parsed before the try block, so a transport failure or a
        // reply that is not a JSON object propagates to the caller instead of being logged here.
        HttpWebRequest? request = Global.ConstructHttpRequest(validJSONReq);
        string json = await utilitiesRepository.RestRequestAsync(request, "discoverinfo");
        JObject? query = JObject.Parse(json);
        // Check if error code is present and not equal to "0"
        try
        {
            // Two reply shapes are accepted: {"error":{"ErrorCode":5}} and {"ErrorCode":5} both
            // set the flag, a zero code in either place leaves it false, and a reply with neither
            // key is read as a success.
            var hasErrorCode = false;
            if (query.ContainsKey("error"))
            {
                JObject? errorObj = (JObject)query["error"];
                int errorCode = errorObj["ErrorCode"].Value<int>();
                if (errorCode != 0)
                {
                    hasErrorCode = true;
                }
            }
            else if (query.ContainsKey("ErrorCode"))
            {
                int errorCode = query["ErrorCode"].Value<int>();

                if (errorCode != 0)
                {
                    hasErrorCode = true;
                }
            }
            if (!hasErrorCode)
            {
                // A reply without Members yields null, both branches are skipped and the method
                // returns null.
                systemsJson = (JArray?)query["Members"];

                if (systemsJson != null)
                {
                    // Only the first member is read, as in DiscoverInfo.
                    bool isDiscovered = systemsJson[0]["Discovered"].Value<bool>();
                    if (isDiscovered)
                    {
                        JToken? infoDetails = systemsJson[0]["Info"];
                        JToken? dashPort = systemsJson[0]["DashPort"];
                        if (infoDetails != null)
                        {
                            await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discover", "System " + selectedSystemName + " is DASH capable", selectedSystemName, username);

                            dashVersion = infoDetails["DASHVersion"].Value<string>();
                            productVendor = infoDetails["ProductVendor"].Value<string>();
                            productVersion = infoDetails["ProductVersion"].Value<string>();
                            protocolVersion = infoDetails["ProtocolVersion"].Value<string>();
                            var securityProfiles = (JArray?)infoDetails["SecurityProfile"];
                            if (securityProfiles != null)
                                foreach (var profile in securityProfiles)
                                {
                                    securityProfilesList.Add(profile.ToString());
                                }
                        }
                        objSystemInfoDetail = new SystemInfoDetails
                        {
                            isDiscovered = isDiscovered,
                            dashport = dashPort.Value<string>(),
                            dashVersion = dashVersion,
                            productVendor = productVendor,
                            productVersion = productVersion,
                            protocolVersion = protocolVersion,
                            securityProfilesList = securityProfilesList,
                            system_name = selectedSystemName,
                        };

                        // Options "2" and "3" search dnsname by the resolved host name when DNS
                        // worked; every other case, option "1" included, searches ip4address by
                        // the raw input.
                        if (selectedradioitem == "2" && string.IsNullOrEmpty(hostError))
                        {
                            systemDetails = await context.Set<tblsystems>().Where(p => p.dnsname == hostnameDetails.HostName).FirstOrDefaultAsync();
                        }
                        else if (selectedradioitem == "3" && string.IsNullOrEmpty(hostError))
                        {
                            systemDetails = await context.Set<tblsystems>().Where(p => p.dnsname == hostnameDetails.HostName).FirstOrDefaultAsync();
                        }
                        else
                        {
                            systemDetails = await context.Set<tblsystems>().Where(p => p.ip4address == systemname).FirstOrDefaultAsync();
                        }
                        var authsetting2 = await context.Set<tblDashSettings>().FirstOrDefaultAsync();

                        // The insert goes through the passed context, so it is saved on that
                        // context's database, not on Global.SelectedDatabase.
                        if (systemDetails == null)
                        {
                            tblsystems objsystems = new tblsystems();
                            objsystems.is_secure = objSystemInfoDetail.dashport == "664";
                            // The resolved host name when DNS worked, otherwise the raw input,
                            // which then also fills ip4address.
                            objsystems.dnsname = string.IsNullOrEmpty(hostError) ? hostnameDetails.HostName : systemname;
                            // When the name also resolves to an IPv6 address, the first IPv4 entry
                            // of the lookup's address list is stored, or its first entry when it has
                            // none.
                            objsystems.ip4address = !string.IsNullOrEmpty(hostError) ? systemname : hasIPv6 ? (hostnameDetails.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? hostnameDetails.AddressList[0]).ToString() : hostnameDetails.AddressList[0].ToString();
                            objsystems.last_powerstate = "Off";
                            objsystems.operating_system = string.Empty;
                            objsystems.mac_address = string.Empty;
                            // Domain discovery marks the row "AD"; all other options give "local",
                            // and the cloud setting is not consulted here.
                            objsystems.system_environment = selectedradioitem == "3" ? "AD" : "local";
                            objsystems.total_memory = string.Empty;
                            objsystems.processor = string.Empty;
                            objsystems.product_vendor = objSystemInfoDetail.productVendor;
                            objsystems.error_status = null;
                            objsystems.error_message = string.Empty;
                            objsystems.last_update = DateTime.Now;
                            objsystems.owner = username;

                            context.Add(objsystems);
                            // Saved before the re-read below so a new row already has its
                            // generated system_id.
                            await context.SaveChangesAsync();
                        }
                        // Assign existing or new ID to the discovered system
                        if (string.IsNullOrEmpty(hostError))
                        {
                            // Reads back by resolved host name, the same value written to dnsname
                            // when DNS worked.
                            systemDetails = context.Set<tblsystems>().Where(p => p.dnsname == hostnameDetails.HostName).ToList().FirstOrDefault();
                            objSystemInfoDetail.system_id = systemDetails.system_id;
                        }
                        else
                        {
                            systemDetails = context.Set<tblsystems>().Where(p => (selectedradioitem == "2" ? p.ip4address : p.dnsname) == (string.IsNullOrEmpty(hostError) ? hostnameDetails.HostName : systemname)).ToList().FirstOrDefault();
                            objSystemInfoDetail.system_id = systemDetails.system_id;
                        }

                        // The final result comes from DiscoverByNameOrIpForRangeDiscovery, given
                        // the raw systemname, the same option and an empty last argument, and is
                        // returned in place of objSystemInfoDetail.
                        var objSystemDiscovery = await DiscoverByNameOrIpForRangeDiscovery(dBSelector, context, systemname, username, selectedradioitem, string.Empty);
                        return objSystemDiscovery;
                    }
                    else
                    {
                        // A reply saying the system is not DASH capable returns at once with empty
                        // fields and no database write.
                        await utilitiesRepository.AddLogs(LogSeverity.Warning, "AMA", "Discover", "System " + selectedSystemName + " is Not DASH capable", selectedSystemName, username);
                        objSystemInfoDetail = new SystemInfoDetails
                        {
                            isDiscovered = isDiscovered,
                            dashport = string.Empty,
                            dashVersion = dashVersion,
                            productVendor = productVendor,
                            productVersion = productVersion,
                            protocolVersion = protocolVersion,
                            securityProfilesList = securityProfilesList,
                            system_name = selectedSystemName,
                        };
                        return objSystemInfoDetail;
                    }
                }
            }
            else
            {
                // A nonzero error code is reported as not DASH capable, and the filled record
                // falls through to the return at the end.
                await utilitiesRepository.AddLogs(LogSeverity.Warning, "AMA", "Discover", "System " + selectedSystemName + " is Not DASH capable", selectedSystemName, username);
                objSystemInfoDetail = new SystemInfoDetails
                {
                    isDiscovered = false,
                    dashport = string.Empty,
                    dashVersion = dashVersion,
                    productVendor = productVendor,
                    productVersion = productVersion,
                    protocolVersion = protocolVersion,
                    securityProfilesList = securityProfilesList,
                    system_name = selectedSystemName,
                };
            }
        }
        catch (Exception ex)
        {
            // Swallowed after logging; no exception reaches the caller from this block.
            await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Discover", selectedSystemName + " : " + ex.Message, selectedSystemName, username);
        }
        return objSystemInfoDetail;
    }

    /// <summary>
    /// Probes addresses that differ only in their last dot-separated part and returns the systems
    /// that were discovered with an Info object. The first three parts always come from
    /// jipRangeFrom, and only the last part of jipRangeTo is used: last parts 5 and 7 probe three
    /// addresses, ending in 5, 6 and 7. Any exception stops the loop, is logged, and the systems
    /// found so far are returned.
    /// </summary>
    public async Task<List<SystemInfoDetails>> GetAllSystemsFromRange(string jipRangeFrom, string jipRangeTo, string jusername, string connection_id)
    {
        List<SystemInfoDetails> discoveredSystems = new List<SystemInfoDetails>();
        await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discovery", "Discovery Task Started for IP ADDRESS RANGE : " + jipRangeFrom + " - " + jipRangeTo + "", "", jusername);
        try
        {
            // Rejects empty or blank bounds and those shorter than three characters; a value with
            // fewer than four dot-separated parts passes this check, then fails at index 3 and
            // reaches the catch.
            if (string.IsNullOrWhiteSpace(jipRangeFrom) || string.IsNullOrWhiteSpace(jipRangeTo) || jipRangeFrom.Length < 3 || jipRangeTo.Length < 3)
            {
                throw new Exception("The provided IP ranges are null or white space.");
            }

            // Define delimiter
            char delimiter = '.';

            // Split IP addresses by dot
            var rangeStart = jipRangeFrom.Split(delimiter);
            var rangeEnd = jipRangeTo.Split(delimiter);
            // Convert.ToInt32 throws on a part that is not a number, ending the run in the catch;
            // a start above the end runs the loop zero times and returns an empty list.
            var rangeStartFinal = rangeStart[3];
            var rangeEndFinal = rangeEnd[3];

            // Loop through the IP range
            for (var currentIP = Convert.ToInt32(rangeStartFinal); currentIP <= Convert.ToInt32(rangeEndFinal); currentIP++)
            {
                // Construct current IP address
                string ip = rangeStart[0] + "." + rangeStart[1] + "." + rangeStart[2] + "." + currentIP;
                SystemInfoDetails? discoveredSystem = null;
                string dashVersion = string.Empty;
                string productVendor = string.Empty;
                string productVersion = string.Empty;
                string protocolVersion = string.Empty;

                // Read again on every address, so a settings change made during a long run applies
                // to the addresses probed after it.
                var dashSettings = await dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).FirstOrDefaultAsync();
                if (dashSettings == null)
                {
                    dashSettings = new tblDashSettings();
                }
                var acceptSelfSignedCert = dashSettings.accept_selfsigned_cert != false ? 1 : 0;
                // Option "0" is passed for every address of the range.
                JArray? systemsJson = await GetSystemInfoDetails(ip, acceptSelfSignedCert, jusername, "0");

                // Unlike DiscoverInfo, an empty array or a missing Discovered value is treated as
                // not capable instead of throwing.
                if (systemsJson != null && systemsJson.Count > 0 && systemsJson[0]["Discovered"] != null)
                {

                    // JToken implements IConvertible, so Convert.ToBoolean reads the token's
                    // value.
                    bool isDiscovered = Convert.ToBoolean(systemsJson[0]["Discovered"]);

                    if (isDiscovered)
                    {
                        JToken? infoDetails = systemsJson[0]["Info"];
                        JToken? dashPort = systemsJson[0]["DashPort"];
                        // A system marked discovered but without Info is neither logged nor added
                        // to the result.
                        if (infoDetails != null)
                        {
                            await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discover", "System " + ip + " is DASH capable", ip, jusername);
                            // Convert.ToString returns an empty string for a missing property
                            // instead of throwing, unlike Value<string>() in the other methods.
                            dashVersion = Convert.ToString(infoDetails["DASHVersion"]);
                            productVendor = Convert.ToString(infoDetails["ProductVendor"]);
                            productVersion = Convert.ToString(infoDetails["ProductVersion"]);
                            protocolVersion = Convert.ToString(infoDetails["ProtocolVersion"]);
                            var securityProfiles = (JArray?)infoDetails["SecurityProfile"];
                            var securityProfilesList = new List<string>();
                            if (securityProfiles != null)
                                foreach (var profile in securityProfiles)
                                {
                                    securityProfilesList.Add(profile.ToString());
                                }

                            discoveredSystem = new SystemInfoDetails
                            {
                                isDiscovered = isDiscovered,
                                dashport = Convert.ToString(dashPort),
                                dashVersion = dashVersion,
                                productVendor = productVendor,
                                productVersion = productVersion,
                                protocolVersion = protocolVersion,
                                securityProfilesList = securityProfilesList,
                                system_name = ip,
                            };
                            // A new scope per address gives each discovery its own context; the
                            // scope is disposed when this block ends.
                            using var scope = _scopeFactory.CreateScope();
                            var context = scope.ServiceProvider.GetRequiredService<AMPWebApiContext>();
                            var objSystemDiscovery = await DiscoverByNameOrIpForRangeDiscovery(dBSelector, context, ip, jusername, "0", "");
                            // The list receives what DiscoverByNameOrIpForRangeDiscovery returns
                            // for this address, with option "0" and an empty last argument.
                            discoveredSystems.Add(objSystemDiscovery);
                        }
                    }
                    else
                    {
                        // Addresses that are not capable are only logged and do not enter the
                        // returned list.
                        await utilitiesRepository.AddLogs(LogSeverity.Warning, "AMA", "Discover", "System " + ip + " is Not DASH capable", ip, jusername);
                        discoveredSystem = new SystemInfoDetails
                        {
                            isDiscovered = isDiscovered,
                            dashport = string.Empty,
                            dashVersion = dashVersion,
                            productVendor = productVendor,
                            productVersion = productVersion,
                            protocolVersion = protocolVersion,
                            system_name = ip,
                        };

                    }
                }
                else
                {
                    // Reached for null, empty or Discovered-less replies, which are logged and
                    // also left out of the returned list.
                    await utilitiesRepository.AddLogs(LogSeverity.Warning, "AMA", "Discover", "System " + ip + " is Not DASH capable", ip, jusername);
                    discoveredSystem = new SystemInfoDetails
                    {
                        isDiscovered = false,
                        dashport = string.Empty,
                        dashVersion = dashVersion,
                        productVendor = productVendor,
                        productVersion = productVersion,
                        protocolVersion = protocolVersion,
                        system_name = ip,
                    };
                }
            }

            // Written only when the loop finished without an exception.
            await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discovery", "Discovery tasks completed", "", jusername);
        }
        catch (Exception ex)
        {
            // Swallowed after logging, so the caller gets the partial list rather than an error.
            await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Discovery", ex.Message, "", jusername);
        }
        return discoveredSystems;
    }

    /// <summary>
    /// Looks up the row whose dnsname equals system on the context of a scope of its own, which is
    /// disposed when the method returns.
    /// </summary>
    private async Task DiscoverAndAddSystemAsync(string system)
    {
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<AMPWebApiContext>();

        var objSystem = await context.systems.Where(p => p.dnsname == system).FirstOrDefaultAsync();
    }

    public async Task<List<string>> GetDomainComputerNames(string domainName)
    {
        var computerNames = new List<string>();

        // Both directory objects are disposed when their using blocks end, after all names have
        // been copied out.
        using (var entry = new DirectoryEntry("LDAP://" + domainName))
        {
            using (var searcher = new DirectorySearcher(entry))
            {
                // Specify the filter to search for computer objects
                searcher.Filter = "(&(objectCategory=computer)(objectClass=computer))";
                // Specify properties to load (name)
                searcher.PropertiesToLoad.Add("name");

                // Execute the search
                SearchResultCollection results = searcher.FindAll();

                // Process the search results
                foreach (SearchResult result in results)
                {
                    // Get the computer's name
                    computerNames.Add(result.Properties["name"][0].ToString());
                }
            }
        }

        return computerNames;
    }

    /// <summary>
    /// Searches the domain like GetDomainComputerNames, then runs discovery on each computer name
    /// in turn and returns the names reached, whether or not each turned out DASH capable. An
    /// exception from the directory or from one discovery stops the loop; it is logged and the
    /// names collected so far are returned.
    /// </summary>
    public async Task<List<string>> GetDomainComputers(string domainName, string username, string connection_id)
    {
        List<string> discoveredSystems = new List<string>();
        try
        {
            await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discovery", "Discovery Task Started for Domain : " + domainName + "", "", username);
            using (var entry = new DirectoryEntry("LDAP://" + domainName))
            {
                using (var searcher = new DirectorySearcher(entry))
                {
                    // Specify the filter to search for computer objects
                    searcher.Filter = "(&(objectCategory=computer)(objectClass=computer))";
                    // Specify properties to load (name)
                    searcher.PropertiesToLoad.Add("name");

                    // Execute the search
                    SearchResultCollection results = searcher.FindAll();

                    // Process the search results
                    foreach (SearchResult result in results)
                    {
                        // Get the computer's name
                        await DiscoverSystem(result.Properties["name"][0].ToString(), username, connection_id, domainName);
                        discoveredSystems.Add(result.Properties["name"][0].ToString());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Discovery", ex.Message, "", username);
        }
        return discoveredSystems;
    }

    /// <summary>
    /// Discovers one computer of a directory domain, on a context of its own.
    /// </summary>
    private async Task DiscoverSystem(string systemname, string username, string connection_id, string domainName)
    {
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<AMPWebApiContext>();
        // Settings come from the new context; if its table is empty, null is passed on and
        // DiscoverSystemsInfo throws before its try block, which stops the loop in
        // GetDomainComputers. Option "3" makes DiscoverSystemsInfo keep the directory name and
        // store the row as "AD".
        await DiscoverSystemsInfo(systemname, context, (await context.Set<tblDashSettings>().FirstOrDefaultAsync())!, username, "3");
    }
}
