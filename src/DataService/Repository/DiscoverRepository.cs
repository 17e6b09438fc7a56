/*
 * Discovers systems by host name or IP address and records them as tblsystems rows. Each of the
 * three public discovery methods builds a discover request with GetvalidJSON, sends it through
 * RestRequestAsync, checks the reply for host errors and deserializes it into a
 * DiscoveryCollection. When the collection has members, the method opens a transaction and passes
 * them to DiscoverSystems or SystemsDiscoveryForRange. Those helpers turn each member into a row,
 * reading the BIOS version from a health-detail call for Dell members. They then hand the rows to
 * Discover_To_ADMP.Update_Device and StorePowerStates and map them back to SystemInfoDetails.
 * Database access is keyed on Global.SelectedDatabase, through the context factory, dBSelector or
 * a context the caller passes in.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Helper;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        private Dictionary<int, object> Technical_To_HumanReadable_Name_Mapping = new Dictionary<int, object>();
        private List<tblinventory> lstInventory = new List<tblinventory>();
        /// <summary>
        /// Holds the request of the latest discovery call. Each discovery method overwrites it just
        /// before sending, so its value is only meaningful inside that call.
        /// </summary>
        private HttpWebRequest httprequest;
        private readonly IAuthenticationRepository authenticateRepository;
        private readonly IUtilitiesRepository utilitiesRepository;
        private string securityProfileValue, operationalStateValue, softwareProfileValue, selectedbootconfigListValue, macaddressValue, fanValue, kvmredirectionValue, userprofileValue, processorValue, AdvertiseTypeValue, possiblestatesValue;
        private readonly Microsoft.Extensions.Logging.ILogger<DiscoverRepository> _logger;
        private Microsoft.AspNetCore.SignalR.IHubContext<NotifyHub, INotifyHub> _hubContext;
        private readonly IActiveDirectoryService _adService;
        public IConfiguration Configuration { get; }
        private readonly IServiceScopeFactory _scopeFactory;
        /// <summary>
        /// Gives the DbContext for Global.SelectedDatabase. DiscoverByNameOrIp and DiscoverSystems
        /// each ask it for a context, and DiscoverSystems passes its own to Update_Device and
        /// StorePowerStates.
        /// </summary>
        private readonly IDbContextFactory _contextFactory;
        /// <summary>
        /// Reads and saves rows by database name. UpdateLastPowerState and the settings lookups in
        /// the helpers go through it rather than through the context factory.
        /// </summary>
        private readonly IDBSelector dBSelector;
        /// <summary>
        /// Only stores the injected services, and the class keeps no other setup. Every call
        /// afterwards reads the target database from Global.SelectedDatabase at the time it runs,
        /// not at construction.
        /// </summary>
        public DiscoverRepository(IDBSelector _dBSelector, Microsoft.Extensions.Logging.ILogger<DiscoverRepository> logger, IAuthenticationRepository _authenticateRepository, IUtilitiesRepository _utilitiesRepository, Microsoft.AspNetCore.SignalR.IHubContext<NotifyHub, INotifyHub> hubContext, IActiveDirectoryService adService, IConfiguration configuration, IServiceScopeFactory scopeFactory, IDbContextFactory contextFactory)
        {
            authenticateRepository = _authenticateRepository; utilitiesRepository = _utilitiesRepository; _logger = logger; _hubContext = hubContext; _adService = adService;
            Configuration = configuration; _scopeFactory = scopeFactory; dBSelector = _dBSelector; _contextFactory = contextFactory;
        }

        /// <summary>
        /// Resolves a name or address to its host entry through Dns.GetHostEntry. A name that
        /// cannot be resolved makes that call throw a SocketException, which reaches the caller
        /// unhandled.
        /// </summary>
        protected IPHostEntry DNSLookup(string hostNameOrAddress)
        {
            IPHostEntry host = Dns.GetHostEntry(hostNameOrAddress);
            return host;
        }

        /// <summary>
        /// Discovers one target, logs each stage under username, and returns the first discovered
        /// system. On any failure it returns null instead of throwing. The outer catch turns an
        /// exception into an error log plus null, including a missing settings row, a request
        /// failure or a reply that is not valid JSON.
        /// </summary>
        public async Task<SystemInfoDetails> DiscoverByNameOrIp(string systemData, string username, string selectedradioitem, string connection_id)
        {
            try
            {
                int.TryParse(Configuration["timeout"], out int timeout);
                bool transactionStatus = true;
                var context = _contextFactory.GetContext(Global.SelectedDatabase);
                // Takes the first dashboard settings row. If the table is empty, selsettings is
                // null, the next line throws, and the outer catch returns null.
                tblDashSettings selsettings = context.Set<tblDashSettings>().ToList().FirstOrDefault();
                int accept_selfsigned_cert = selsettings.accept_selfsigned_cert == true ? 1 : 0;
                string myipaddress = Global.GetLocalIPv4Address(selsettings.default_interface);

                await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Discover", "Discovery started on machine " + systemData, systemData, username);
                DateTime current_time = DateTime.Now;
                DiscoveryCollection discoveryCollection = new DiscoveryCollection(); string response = null;
                // Builds the discover request for systemData with an empty final argument. The
                // range variant passes "domain" there instead when the radio item is "3".
                string validjson = await utilitiesRepository.GetvalidJSON("", 0, systemData, Global.discover, "", 0, null, "", "", 0, true, String.Empty);
                httprequest = Global.ConstructHttpRequest(validjson);
                response = await utilitiesRepository.RestRequestAsync(httprequest, "Discover");
                List<DiscoveryMember> jMembers = new List<DiscoveryMember>();
                // Parses the reply once as a JObject only for the host-error check. The typed
                // result is deserialized separately from the same string further down.
                JObject discoveryresult = JObject.Parse(response);
                try
                {
                    // A host error found here is only logged as an AMA error, and discovery
                    // carries on with the same reply. Whether any members come back decides the
                    // outcome.
                    Global.CheckHostError(discoveryresult, systemData);
                }
                catch (Exception e)
                {
                    await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Discover", systemData + " : " + e.Message, systemData, username);
                }

                discoveryCollection = (DiscoveryCollection)Source_Files.JSONDoubleSerializable.ReadToObject(response, typeof(DiscoveryCollection));
                jMembers = discoveryCollection.Members;
                List<SystemInfoDetails> objSystemInfoDetailsList = null; SystemInfoDetails objSystemInfoDetail = null;
                // A null Members list means nothing was discovered: a warning is logged and null
                // is returned. An empty but non-null list still goes into the transaction.
                if (jMembers != null)
                {
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // Index 0 is taken because the returned list holds one entry per
                            // member in member order. With an empty member list, indexing 0 throws
                            // ArgumentOutOfRangeException, which lands in the catch, rolls back,
                            // and leaves the result null.
                            objSystemInfoDetailsList = await DiscoverSystems(current_time, discoveryCollection, jMembers, username, selectedradioitem);
                            objSystemInfoDetail = objSystemInfoDetailsList[0];
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            // Rolls back and logs only to the logger, not through AddLogs.
                            // objSystemInfoDetail stays null, so the caller sees null both for a
                            // failed transaction and for no discovery.
                            transaction.Rollback();
                            transactionStatus = false;
                            _logger.LogError("Transaction Error :" + e.Message);
                        }
                    }
                    // Awaiting Task.FromResult just yields the value. This is null when the
                    // transaction failed, otherwise the first discovered system.
                    return await Task.FromResult(objSystemInfoDetail);
                }
                else
                {
                    await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Discover", systemData + " :System Not Discovered", systemData, username);
                    return null;
                }
            }
            catch (Exception ex)
            {
                await utilitiesRepository.AddLogs(LogSeverity.Error, "Discover", "Unhandled Exception", ex.Message, systemData, username);
                return null;
            }
        }
        /// <summary>
        /// Range-discovery variant that works entirely on the context the caller supplies. It reads
        /// settings from that context and opens its transaction on it. It passes systemData on as
        /// ADSystemName, so each row's dnsname defaults to that name instead of the member IP.
        /// Failures return null after an error log, like DiscoverByNameOrIp.
        /// </summary>
        public async Task<SystemInfoDetails> DiscoverByNameOrIpForRangeDiscovery(IDBSelector selector, Microsoft.EntityFrameworkCore.DbContext context, string systemData, string username, string selectedradioitem, string connection_id)
        {
            int timeout = 0;
            bool transactionStatus = true;
            string response = null; DiscoveryCollection discoveryCollection = new DiscoveryCollection();
            try
            {
                tblDashSettings selsettings = context.Set<tblDashSettings>().ToList().FirstOrDefault();
                int accept_selfsigned_cert = selsettings.accept_selfsigned_cert == true ? 1 : 0;
                await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Discover", "Discovery started on machine " + systemData, systemData, username);
                DateTime current_time = DateTime.Now;
                // Selected radio item "3" adds a "domain" argument to the discover request. Any
                // other value sends an empty string, matching the single-target call.
                string validjson = await utilitiesRepository.GetvalidJSON("", 0, systemData, Global.discover, "", 0, null, "", "", 0, true, selectedradioitem == "3" ? "domain" : String.Empty);
                httprequest = Global.ConstructHttpRequest(validjson);
                response = await utilitiesRepository.RestRequestAsync(httprequest, "Discover");
                List<DiscoveryMember> jMembers = new List<DiscoveryMember>();
                JObject discoveryresult = JObject.Parse(response);
                try
                {
                    Global.CheckHostError(discoveryresult, systemData);
                }
                catch (Exception e)
                {
                    await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Discover", systemData + " : " + e.Message, systemData, username);
                }
                discoveryCollection = (DiscoveryCollection)Source_Files.JSONDoubleSerializable.ReadToObject(response, typeof(DiscoveryCollection));
                jMembers = discoveryCollection.Members;
                List<SystemInfoDetails> objSystemInfoDetailsList = null; SystemInfoDetails objSystemInfoDetail = null;
                if (jMembers != null)
                {
                    
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // systemData goes in as ADSystemName, so a non-Dell member stored here
                            // gets dnsname equal to the searched name. For example, searching
                            // "srv01" stores dnsname "srv01" even when the member IP differs.
                            objSystemInfoDetailsList = await SystemsDiscoveryForRange(current_time, context, discoveryCollection, jMembers, username, selectedradioitem, systemData);
                            objSystemInfoDetail = objSystemInfoDetailsList[0];
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                            transactionStatus = false;
                            _logger.LogError("Transaction Error :" + e.Message);
                        }
                    }
                    return await Task.FromResult(objSystemInfoDetail);
                }
                // Reached only when Members is null. The non-null branch always returns from
                // inside the if.
                await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Discover", systemData + " :System Not Discovered", systemData, username);
                return null;
            }
            catch (Exception ex)
            {
                await utilitiesRepository.AddLogs(LogSeverity.Error, "Discover", "Unhandled Exception", ex.Message, systemData, username);
                return null;
            }
        }

        /// <summary>
        /// Sets last_powerstate on the first system whose dnsname equals systemData and saves
        /// through dBSelector. Returns true after a save, or false when no row matches. Any error
        /// is rethrown as an ArgumentException that carries only the original message.
        /// </summary>
        public async Task<bool> UpdateLastPowerState(string systemData, string currentpowerstate, string selectedradioitem)
        {
            DiscoveryCollection discoveryCollection = new DiscoveryCollection();
            bool savestatus = false;
            try
            {
                // Matching is on dnsname, the value the discovery helpers store. This is the
                // member IP, the Dell DNS host name or the range search name, so the lookup key
                // must match whichever one was stored.
                tblsystems systemupdatequery = dBSelector.Query<tblsystems>(Global.SelectedDatabase).Where(p => p.dnsname == systemData).ToList().FirstOrDefault();
                if (systemupdatequery != null)
                {
                    systemupdatequery.last_powerstate = currentpowerstate;
                    await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    savestatus = true;
                }            
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
            return savestatus;
        }
        /// <summary>
        /// Quiet single-target variant for callers without a user or connection. It writes no logs,
        /// and host-error exceptions are swallowed. It records rows under Global.userName. A null
        /// member list gives null, while any failure, including the transaction, surfaces as
        /// ArgumentException "Discovery operation is failed".
        /// </summary>
        public async Task<SystemInfoDetails> DiscoverByNameOrIp(string systemData, string selectedradioitem)
        {
            try
            {
                string response = null;DiscoveryCollection discoveryCollection = new DiscoveryCollection();
                tblDashSettings selsettings = dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).ToList().FirstOrDefault();
                int accept_selfsigned_cert = selsettings.accept_selfsigned_cert == true ? 1 : 0;

                DateTime current_time = DateTime.Now;
                string validjson = await utilitiesRepository.GetvalidJSON("", 0, systemData, Global.discover, "", 0, null, "", "", 0, true, "");
                httprequest = Global.ConstructHttpRequest(validjson);
                response = await utilitiesRepository.RestRequestAsync(httprequest, "Discover");
                List<DiscoveryMember> jMembers = new List<DiscoveryMember>();
                JObject discoveryresult = JObject.Parse(response);
                try
                {
                    Global.CheckHostError(discoveryresult, systemData);
                }
                catch (Exception ex) { }
                discoveryCollection = (DiscoveryCollection)Source_Files.JSONDoubleSerializable.ReadToObject(response, typeof(DiscoveryCollection));
                jMembers = discoveryCollection.Members;
                List<SystemInfoDetails> objSystemInfoDetailsList = null; SystemInfoDetails objSystemInfoDetail = null;
                if (jMembers != null)
                {
                    // The context is fetched only once members exist, and the transaction is
                    // opened on it. DiscoverSystems asks the factory for its own context.
                    var context = _contextFactory.GetContext(Global.SelectedDatabase);
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            objSystemInfoDetailsList = await DiscoverSystems(current_time, discoveryCollection, jMembers, Global.userName, selectedradioitem);
                            objSystemInfoDetail = objSystemInfoDetailsList[0];
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                            // After the rollback, the exception is rethrown as an
                            // ArgumentException. The outer catch then replaces it with another
                            // ArgumentException carrying the same message, so callers never see
                            // the inner cause.
                            throw new ArgumentException("Discovery operation is failed");
                        }
                    }
                }
                return await Task.FromResult(objSystemInfoDetail);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Discovery operation is failed");
            }
        }
        /// <summary>
        /// Turns each discovery member into a tblsystems row, sends all rows to Update_Device,
        /// stores their power states, and returns one SystemInfoDetails per row in member order.
        /// Existing rows are matched by display name only to carry over lastupdatetime and
        /// os_oemproperties. Any exception propagates so the caller's transaction can roll back.
        /// </summary>
        private async Task<List<SystemInfoDetails>> DiscoverSystems(DateTime current_time, DiscoveryCollection discoveryCollection, List<DiscoveryMember> jMembers, String username, string selectedradioitem)
        {
            List<tblsystem_setting_data> retrivedSettings = new List<tblsystem_setting_data>(); string DiscoveryGroup = String.Empty;
            List<tblsystems> lstSystems = new List<tblsystems>();
            List<tblsystems> lstSystems_To_Update = new List<tblsystems>();
            List<tblsystems> lstSystems_To_Insert = new List<tblsystems>();
            List<tblsystem_setting_data> lstsystemdata = new List<tblsystem_setting_data>();
            try
            {
                // This context is the one handed to Update_Device and StorePowerStates, so their
                // writes go through it.
                Microsoft.EntityFrameworkCore.DbContext context = _contextFactory.GetContext(Global.SelectedDatabase);
                tblDashSettings selsettings = dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).ToList().FirstOrDefault();
                int accept_selfsigned_cert = selsettings.accept_selfsigned_cert == true ? 1 : 0;
                string dnsname;
                //Taking a common list which will be inserted or updated
                lstSystems_To_Update = dBSelector.Query<tblsystems>(Global.SelectedDatabase).ToList();
                // The whole tblsystems table is loaded once before this loop, and every member is
                // looked up in that in-memory list rather than queried one by one.
                foreach (DiscoveryMember _member in jMembers)
                {
                    string logmessage = "System " + _member.HostName + " Discovered";
                    // Logs one discovery entry per member before any processing. A member that
                    // later fails still has its log entry written.
                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Discover", logmessage, _member.HostName, username);
                    dnsname = _member.IP;
                    // Matching is by displayname against the member HostName. If several stored
                    // rows share that name, the first one in the loaded list wins.
                    tblsystems existing_system = lstSystems_To_Update.Where(c => c.displayname == _member.HostName).FirstOrDefault();
                    #region "Get BIOSVersion from Health Detail API"
                    // Stays empty for non-Dell members, for a health-detail reply of "{}", and
                    // when no system-board BIOS entry is found. The empty string is stored as the
                    // row's bios.
                    string biosversion = "";
                    // A member without a VendorName counts as not Dell. Only Dell members trigger
                    // the extra health-detail call.
                    if (_member.VendorName?.ToLower().Contains("dell") == true)
                    {
                        string fullString = _member.ServiceTag; string serialNumber = Global.GetSerialNumber(fullString);
                        // For Dell members the DNS host name replaces the IP, both as the address
                        // for the health-detail call and as the stored dnsname. It falls back to
                        // the IP when DNSHostname is null.
                        dnsname = _member.DNSHostname == null ? _member.IP : _member.DNSHostname;
                        string result = await utilitiesRepository.GetvalidJSON("", 0, dnsname, Global.HealthDetail, "", 0, null, "", "", 0, true, String.Empty);
                        // An empty JSON object "{}" means no health detail, and the member is
                        // stored without a BIOS version. Any other reply is logged in full and
                        // parsed.
                        if (result != "{}")
                        {
                            await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discover Member Details",
                            string.Format("{0}|Dell|{1}", _member.HostName, result), _member.IP, Global.userName);
                            var fnresult = JObject.Parse(result);
                            // Each section is cast straight to JObject. A missing key gives null,
                            // while a key holding a non-object value makes the cast throw and
                            // fails the whole discovery.
                            JObject fnFan = (JObject)fnresult["Fan"];
                            JObject fnPower = (JObject)fnresult["Power"];
                            JObject fnTemperature = (JObject)fnresult["Temperature"];
                            JObject fnSystemBoard = (JObject)fnresult["SystemBoard"];
                            JObject fnStorage = (JObject)fnresult["Storage"];
                            JObject fnBattery = (JObject)fnresult["Batteries"];
                            JObject fnMemory = (JObject)fnresult["Memory"];
                            // Groups the health-detail sections into inventory lists keyed by
                            // category. Only the BIOS category is read back here.
                            Dictionary<string, List<tblinventory>> lst = Global.Get_Inventory_By_Inventory_Type(SoftwareInventory.Inventory_Type.DELL_HEALTHDETAIL, _member, fnFan, fnPower, fnTemperature, fnSystemBoard, fnBattery, fnMemory, fnStorage);
                            foreach (KeyValuePair<string, List<tblinventory>> item in lst)
                            {
                                // Keys are lower-cased before the switch, so Global.BIOS must be
                                // the lower-case form for the case to match. A null or empty key
                                // becomes an empty string and falls through.
                                string key = string.IsNullOrEmpty(item.Key) ? string.Empty : item.Key.ToLower();
                                switch (key)
                                {
                                    case Global.BIOS: 
                                        tblinventory systemBoard = item.Value.Where(p => p.display_name == Global.SystemBoardDisplayName).FirstOrDefault();
                                        if (systemBoard != null)
                                        {
                                            foreach (SOFTWAREINFORMATION bios in systemBoard.softwareinventoryinfo)
                                            {
                                               // Every entry is scanned, so if several entries
                                               // carry the BIOSVersion key, the last one's value is
                                               // kept.
                                               if (bios.Key == Global.BIOSVersion) biosversion = bios.Value;                                                
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    #endregion
                    // A member without a discovery config group gets an empty group name. A Dell
                    // member in that case ends up with systemid "@" followed by the user.
                    DiscoveryGroup = _member.DiscoveryConfigGroup == null ? "" : _member.DiscoveryConfigGroup.Name;
                    // A known system keeps its stored lastupdatetime, and only a new one is
                    // stamped with current_time. Created and modified times are still set to
                    // current_time on every row.
                    DateTime? LastUpdatedTime = existing_system != null ? existing_system.lastupdatetime : current_time;
                    string oslowered = _member.OS == null ? String.Empty : _member.OS.ToLower();
                    string oemlowered = _member.VendorName == null ? String.Empty : _member.VendorName.ToLower();
                    // Field mapping, traced per member. A null HealthStatus or PowerState throws
                    // on Trim, and the status tables are looked up with the trimmed text.
                    // has_credentials and has_access are both 0 when Credentials is null or its
                    // Description equals Global.invalid_credentials, else 1. ostype is "DLLinuxOS"
                    // for Dell, else the lower-cased OSFamily. systemid is group@user for Dell,
                    // e.g. "Rack1@admin", or family@user otherwise, e.g. "windows@admin", and
                    // empty when OSFamily is null. os_properties maps an OS containing "windows"
                    // and ".net" to "Windows with .NET", then centos, ubuntu and red hat to their
                    // Linux labels, and anything else, including no OS, to "Linux".
                    tblsystems systemRow = new tblsystems()
                    {
                        dnsname = dnsname,
                        username = username,
                        groupname = "All Systems",
                        displayname = _member.HostName,
                        ipaddress = _member.IP,
                        healthstatus = MelsaNix.Source_Files.Global.ADMP_Health_Status[_member.HealthStatus.Trim()],
                        last_powerstate = MelsaNix.Source_Files.Global.ADMP_PowerState[_member.PowerState.Trim()],
                        has_credentials = _member.Credentials == null || _member.Credentials.Description == Global.invalid_credentials ? 0 : 1,
                        has_access = _member.Credentials == null || _member.Credentials.Description == Global.invalid_credentials ? 0 : 1,
                        is_online = 1,
                        system_name = _member.HostName,
                        bios = biosversion,
                        ostype = _member.VendorName?.ToLower().Contains("dell") == true ? "DLLinuxOS" : (_member.OSFamily == null ? String.Empty : _member.OSFamily.ToLower()),
                        systemid = _member.VendorName?.ToLower().Contains("dell") == true ? DiscoveryGroup + "@" + username : _member.OSFamily == null ? String.Empty : _member.OSFamily.ToLower() + "@" + username,
                        timezoneoffset = "",
                        createdby = username,
                        createdtime = current_time,
                        modifiedby = username,
                        modifiedtime = current_time,
                        lastupdatetime = LastUpdatedTime,
                        os_properties = oslowered.Contains("windows") == true ? (oslowered.Contains(".net") ? "Windows with .NET" : "Windows") : oslowered.Contains("centos") ? "Linux CentOS" : oslowered.Contains("ubuntu") ? "Linux Ubuntu" : oslowered.Contains("red hat") ? "Linux Red Hat" : "Linux",
                        os_oemproperties = existing_system == null ? "" : existing_system.os_oemproperties,
                        OS = _member.OS,
                        ServiceTag = _member.ServiceTag,
                        VendorName = _member.VendorName,
                        DeviceType = _member.DeviceType,
                        DeviceTypeValue = Global.BuildDeviceTypeValue(_member.DeviceType),
                        PowerState = _member.PowerState,
                        HealthStatus = _member.HealthStatus,
                        IsManaged = _member.IsManaged,
                        IP = _member.IP,
                    };
                    // Every member becomes a new row object, whether or not a stored system
                    // matched. Update_Device receives the full list and decides how to write it.
                    lstSystems_To_Insert.Add(systemRow);
                }
                // With no members, nothing is written and the method returns an empty list. The
                // calling code then fails on index 0 and rolls back.
                if (lstSystems_To_Insert.Count > 0)
                {
                    Discover_To_ADMP _discover_to_admp = new Discover_To_ADMP(utilitiesRepository);
                    await _discover_to_admp.Update_Device(lstSystems_To_Insert, RepositoryServices.DataAccessLayer, Global.SelectedDatabase,context,_logger).ConfigureAwait(false);
                    // Runs after Update_Device on the same context, with the same row list and the
                    // radio item that was chosen.
                    await StorePowerStates(context, lstSystems_To_Insert, username, selectedradioitem);
                }
                // DNSName is the stored dnsname; DNSHostname is filled from ipaddress, which holds
                // the IP.
                return lstSystems_To_Insert.Select(p => new SystemInfoDetails()
                {
                    OS = p.OS,
                    DiscoveryConfigGroup = new DiscoveryConfigGroup() { Name = p.systemid },
                    VendorName = p.VendorName,
                    DeviceType = p.DeviceType,
                    DeviceTypeValue = p.DeviceTypeValue == null ? "" : p.DeviceTypeValue,
                    PowerState = p.PowerState,
                    HealthStatus = p.HealthStatus,
                    IsManaged = p.IsManaged,
                    IP = p.IP,
                    DNSName = p.dnsname,
                    HostName = p.displayname,
                    NodeKey = "",
                    MembershipUUID = "",
                    DNSHostname = p.ipaddress
                }).ToList();
            }
            catch (Exception ex)
            {
                // Rethrows so that the caller's catch rolls back the transaction it opened around
                // this call.
                throw ex;
            }
        }
        /// <summary>
        /// Range counterpart of DiscoverSystems that works on the supplied context for the system
        /// list and for the writes. Settings are still read through dBSelector. A non-empty
        /// ADSystemName becomes the default dnsname for every member, and Dell members still
        /// override it with their DNS host name or IP.
        /// </summary>
        private async Task<List<SystemInfoDetails>> SystemsDiscoveryForRange(DateTime current_time,
            Microsoft.EntityFrameworkCore.DbContext context, DiscoveryCollection discoveryCollection, List<DiscoveryMember> jMembers, String username, string selectedradioitem,string ADSystemName="")
        {
            List<tblsystem_setting_data> retrivedSettings = new List<tblsystem_setting_data>(); string DiscoveryGroup = String.Empty;
            List<tblsystems> lstSystems = new List<tblsystems>();
            List<tblsystems> lstSystems_To_Update = new List<tblsystems>();
            List<tblsystems> lstSystems_To_Insert = new List<tblsystems>();
            List<tblsystem_setting_data> lstsystemdata = new List<tblsystem_setting_data>();
            int timeout = 0;
            int.TryParse(Configuration["timeout"], out timeout);
            try
            {
                // A missing settings row makes the next line throw, and the exception propagates
                // out to the caller's rollback.
                tblDashSettings selsettings = dBSelector.Query<tblDashSettings>(Global.SelectedDatabase).ToList().FirstOrDefault();
                int accept_selfsigned_cert = selsettings.accept_selfsigned_cert == true ? 1 : 0;
                string dnsname;

                //Taking a common list which will be inserted or updated
                lstSystems_To_Update = context.Set<tblsystems>().ToList();
                // Existing systems come from the caller's context, loaded once before the loop,
                // rather than from dBSelector as in DiscoverSystems.
                foreach (DiscoveryMember _member in jMembers)
                {
                    if (!string.IsNullOrEmpty(ADSystemName))
                        dnsname = ADSystemName;
                    else
                    dnsname = _member.IP;
                    tblsystems existing_system = lstSystems_To_Update.Where(c => c.displayname == _member.HostName).FirstOrDefault();
                    #region "Get BIOSVersion from Health Detail API"
                    string biosversion = "";
                    // Dell detection is a case-insensitive "dell" substring of VendorName. A null
                    // VendorName skips the health-detail call.
                    if (_member.VendorName?.ToLower().Contains("dell") == true)
                    {
                        string fullString = _member.ServiceTag; string serialNumber = Global.GetSerialNumber(fullString);
                        // For Dell members this replaces ADSystemName as well, so the stored
                        // dnsname is the DNS host name, or the IP when that is null.
                        dnsname = _member.DNSHostname == null ? _member.IP : _member.DNSHostname;
                        string result = await utilitiesRepository.GetvalidJSON("", 0, dnsname, Global.HealthDetail, "", 0, null, "", "", 0, true, String.Empty);
                        // An empty object reply leaves biosversion empty. Any other reply is
                        // logged under Global.userName, not the username passed in.
                        if (result != "{}")
                        {
                            await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discover Member Details",
                            string.Format("{0}|Dell|{1}", _member.HostName, result), _member.IP, Global.userName);
                            var fnresult = JObject.Parse(result);
                            JObject fnFan = (JObject)fnresult["Fan"];
                            JObject fnPower = (JObject)fnresult["Power"];
                            JObject fnTemperature = (JObject)fnresult["Temperature"];
                            JObject fnSystemBoard = (JObject)fnresult["SystemBoard"];
                            JObject fnStorage = (JObject)fnresult["Storage"];
                            JObject fnBattery = (JObject)fnresult["Batteries"];
                            JObject fnMemory = (JObject)fnresult["Memory"];
                            // Same inventory grouping as in DiscoverSystems. Only the system-board
                            // entry under the BIOS key is used.
                            Dictionary<string, List<tblinventory>> lst = Global.Get_Inventory_By_Inventory_Type(SoftwareInventory.Inventory_Type.DELL_HEALTHDETAIL, _member, fnFan, fnPower, fnTemperature, fnSystemBoard, fnBattery, fnMemory, fnStorage);
                            foreach (KeyValuePair<string, List<tblinventory>> item in lst)
                            {
                                string key = string.IsNullOrEmpty(item.Key) ? string.Empty : item.Key.ToLower();
                                switch (key)
                                {
                                    case Global.BIOS:
                                        tblinventory systemBoard = item.Value.Where(p => p.display_name == Global.SystemBoardDisplayName).FirstOrDefault();
                                        if (systemBoard != null)
                                        {
                                            foreach (SOFTWAREINFORMATION bios in systemBoard.softwareinventoryinfo)
                                            {
                                                // If several entries carry the BIOSVersion key, the
                                                // last one's value is kept.
                                                if (bios.Key == Global.BIOSVersion) biosversion = bios.Value;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    #endregion
                    // A null config group gives an empty group name, so systemid for a Dell member
                    // becomes "@" plus the username.
                    DiscoveryGroup = _member.DiscoveryConfigGroup == null ? "" : _member.DiscoveryConfigGroup.Name;
                    // Carries over the stored lastupdatetime for a system matched by display name.
                    // Otherwise it uses the time this discovery started.
                    DateTime? LastUpdatedTime = existing_system != null ? existing_system.lastupdatetime : current_time;
                    string oslowered = _member.OS == null ? String.Empty : _member.OS.ToLower();
                    // The same mapping as in DiscoverSystems applies here, except that a null
                    // VendorName gives an empty ostype. Unknown health or power strings throw
                    // KeyNotFoundException.
                    tblsystems systemRow = new tblsystems()
                    {
                        dnsname = dnsname,
                        username = username,
                        groupname = "All Systems",
                        displayname = _member.HostName,
                        ipaddress = _member.IP,
                        healthstatus = Global.ADMP_Health_Status[_member.HealthStatus.Trim()],
                        last_powerstate = Global.ADMP_PowerState[_member.PowerState.Trim()],
                        has_credentials = _member.Credentials == null || _member.Credentials.Description == Global.invalid_credentials ? 0 : 1,
                        has_access = _member.Credentials == null || _member.Credentials.Description == Global.invalid_credentials ? 0 : 1,
                        is_online = 1,
                        system_name = _member.HostName,
                        bios = biosversion,
                        ostype = _member.VendorName == null ? String.Empty : _member.VendorName.ToLower().Contains("dell") ? "DLLinuxOS" : (_member.OSFamily == null ? String.Empty : _member.OSFamily.ToLower()),
                        systemid = _member.VendorName?.ToLower().Contains("dell") == true ? DiscoveryGroup + "@" + username : _member.OSFamily == null ? String.Empty : _member.OSFamily.ToLower() + "@" + username,
                        timezoneoffset = "",
                        createdby = username,
                        createdtime = current_time,
                        modifiedby = username,
                        modifiedtime = current_time,
                        lastupdatetime = LastUpdatedTime,
                        os_properties = oslowered.Contains("windows") == true ? (oslowered.Contains(".net") ? "Windows with .NET" : "Windows") : oslowered.Contains("centos") ? "Linux CentOS" : oslowered.Contains("ubuntu") ? "Linux Ubuntu" : oslowered.Contains("red hat") ? "Linux Red Hat" : "Linux",
                        os_oemproperties = existing_system == null ? "" : existing_system.os_oemproperties,
                        OS = _member.OS,
                        ServiceTag = _member.ServiceTag,
                        VendorName = _member.VendorName,
                        DeviceType = _member.DeviceType,
                        DeviceTypeValue = Global.BuildDeviceTypeValue(_member.DeviceType),
                        PowerState = _member.PowerState,
                        HealthStatus = _member.HealthStatus,
                        IsManaged = _member.IsManaged,
                        IP = _member.IP,
                    };
                    // Each member adds one row, so the returned list lines up index by index with
                    // jMembers.
                    lstSystems_To_Insert.Add(systemRow);
                }
                // Skips the writes when there are no members. The caller's index 0 access then
                // throws and rolls back.
                if (lstSystems_To_Insert.Count > 0)
                {
                    Discover_To_ADMP _discover_to_admp = new Discover_To_ADMP(utilitiesRepository);
                    // Writes through the caller's context, so the outcome is decided by the
                    // transaction that DiscoverByNameOrIpForRangeDiscovery opened on that same
                    // context.
                    await _discover_to_admp.Update_Device(lstSystems_To_Insert, RepositoryServices.DataAccessLayer, Global.SelectedDatabase, context,_logger).ConfigureAwait(false);
                    // Stores power states for the same rows on the same context, after
                    // Update_Device has run.
                    await StorePowerStates(context, lstSystems_To_Insert, username, selectedradioitem);
                }
                // DNSName carries the stored dnsname, which may be the searched name, and
                // DNSHostname carries the IP. The config group name returns the computed systemid.
                return lstSystems_To_Insert.Select(p => new SystemInfoDetails()
                {
                    OS = p.OS,
                    DiscoveryConfigGroup = new DiscoveryConfigGroup() { Name = p.systemid },
                    VendorName = p.VendorName,
                    DeviceType = p.DeviceType,
                    DeviceTypeValue = p.DeviceTypeValue == null ? "" : p.DeviceTypeValue,
                    PowerState = p.PowerState,
                    HealthStatus = p.HealthStatus,
                    IsManaged = p.IsManaged,
                    IP = p.IP,
                    DNSName = p.dnsname,
                    HostName = p.displayname,
                    NodeKey = "",
                    MembershipUUID = "",
                    DNSHostname = p.ipaddress
                }).ToList();
            }
            catch (Exception ex)
            {
                // Rethrows to the range caller, which rolls back its transaction and returns null
                // after logging.
                throw ex;
            }
        }
    }
}
