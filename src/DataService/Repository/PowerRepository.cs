/*
 * Queries and changes the power state of managed systems by building a JSON request through the
 * utilities repository, turning it into an HTTP request with Global.ConstructHttpRequest, sending
 * it, and parsing the JSON reply with Newtonsoft. Numeric power-state codes from replies or from
 * the database are mapped to display labels through a code-keyed dictionary of anonymous objects,
 * which is filled by Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary and read
 * through dynamic. Bulk status refreshes write the reported state into each system row; on an
 * error reply they mark the system Off and remove its inventory rows. Apply operations store an
 * Events row before sending, update that same row in a finally block, read it back and push it to
 * SignalR clients. Most methods log failures and rethrow them as ArgumentException with a generic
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
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Implements IPowerRepository; each instance keeps one code-to-label dictionary that its
    /// methods fill and read.
    /// </summary>
    public class PowerRepository : IPowerRepository
    {

        /// <summary>
        /// Used only by GetCurrentGroupPowerstatus, which gets a DbContext for
        /// Global.SelectedDatabase from it and runs a raw SQL query through that context; the other
        /// methods use _context instead.
        /// </summary>
        private readonly IDbContextFactory? _contextFactory;
        /// <summary>
        /// Maps numeric power-state codes 2 to 16 to anonymous objects with powerState and
        /// powerStateToApply properties. It starts empty and is filled by
        /// Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary. Callers read the
        /// properties through dynamic because the objects have anonymous types.
        /// </summary>
        private Dictionary<int, Object> Technical_To_HumanReadable_Name_Mapping = new Dictionary<int, object>();

        /// <summary>
        /// Database access for every method except GetCurrentGroupPowerstatus; each call passes
        /// Global.SelectedDatabase to choose the database it works on.
        /// </summary>
        private IDBSelector _context;
        private readonly IDiscoverRepository discoverRepository;
        /// <summary>
        /// Shared by all methods. Each method assigns a new request from
        /// Global.ConstructHttpRequest just before passing it to the utilities repository.
        /// </summary>
        private HttpWebRequest httprequest;
        private readonly IUtilitiesRepository? utilitiesRepository;
        private readonly IAuthenticationRepository? authenticateRepository;

        /// <summary>
        /// Typed with DiscoverRepository, so entries written here appear under that logger
        /// category.
        /// </summary>
        private readonly ILogger<DiscoverRepository> _logger;
        /// <summary>
        /// Pushes Message objects to SignalR clients: to one connection for a single-system
        /// operation and to all clients for a group operation.
        /// </summary>
        private Microsoft.AspNetCore.SignalR.IHubContext<
            NotifyHub, INotifyHub> _hubContext;

        /// <summary>
        /// Only stores the injected dependencies and does no I/O. The mapping dictionary stays
        /// empty until a method calls the initializer.
        /// </summary>
        public PowerRepository(IDBSelector _context, 
            IDiscoverRepository _discoverRepository, 
            ILogger<DiscoverRepository> logger,
            IUtilitiesRepository _utilitiesRepository,
            IAuthenticationRepository _authenticateRepository,
            Microsoft.AspNetCore.SignalR.IHubContext<
                NotifyHub, INotifyHub> hubContext, IDbContextFactory contextFactory)
        {
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            discoverRepository = _discoverRepository;
            this._context = _context;
            _hubContext = hubContext;
            _logger = logger;
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// Builds the supported power states for system_id from a JSON reply that has already been
        /// fetched, without contacting the system. Elements of the reply's Available Power States
        /// array are bound to SupportedPowerstates2, whose Code, Name and Description fill each
        /// SupportedPowerStates. A display label is looked up by Code in the field dictionary. A
        /// missing array gives an empty list; a parse error or host error becomes
        /// ArgumentException.
        /// </summary>
        public async Task<List<SupportedPowerStates>> GetavailablePowerstatusDB
            (string system_name, int system_id, string json_response, string user_id)
        {
            SupportedPowerStates supportedState;
            string humanReadableName = string.Empty;
            // Fills the field dictionary so the Code lookups below can find labels.
            Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary();

            List<SupportedPowerStates> powerStatesList = new List<SupportedPowerStates>();
            try
            {
                // A reply that is not valid JSON throws here, and the outer catch turns that into
                // ArgumentException.
                var obj = JObject.Parse(json_response);
               
                try
                {
                    
                        // Global.CheckHostError is expected to throw for a host-level error in the
                        // reply. Any exception here becomes ArgumentException, which the outer
                        // catch then replaces with another ArgumentException carrying the same
                        // message.
                        Global.CheckHostError(obj, system_name);
                    
                }
                catch (Exception)
                {
                    throw new ArgumentException("Power operation failed.");
                }
                // The cast yields null when the key is absent, which leads to the logging branch.
                // A present value that is not an array throws InvalidCastException, which ends in
                // ArgumentException.
                JArray powerstatus = (JArray)obj["Available Power States"];

                if (powerstatus != null)
                {
                    // Round-trips the array through a JSON string so Newtonsoft can bind each
                    // element to SupportedPowerstates2 by property name.
                    var jsonpowerstate = JsonConvert.SerializeObject(powerstatus);
                    

                    List<SupportedPowerstates2> supportedPowerstates = 
                        JsonConvert.DeserializeObject<List<SupportedPowerstates2>>(jsonpowerstate);
                    foreach (var powerstates in supportedPowerstates)
                    {
                        dynamic selectedsupportedstate = new System.Dynamic.ExpandoObject();

                        // For example, Code 8 finds the entry whose powerStateToApply is Immediate
                        // Power Off, and that text becomes humanreadableoutput.
                        if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(powerstates.Code))
                        {
                            Technical_To_HumanReadable_Name_Mapping.TryGetValue(key: powerstates.Code, out selectedsupportedstate);

                            humanReadableName = selectedsupportedstate.powerStateToApply;

                        }

                        // id is 0 and date_created is the local time of this call; text and
                        // description are copied from the reply.
                        supportedState = new SupportedPowerStates()
                        {
                            id = 0,
                            system_id = system_id,
                            power_state_value = powerstates.Code,
                            text = powerstates.Name,
                            description = powerstates.Description,
                            date_created = DateTime.Now,
                            humanreadableoutput = humanReadableName
                        };
                        powerStatesList.Add(supportedState);
                    }
                }
                else
                {
                    // No array means nothing is added, so the caller gets an empty list rather
                    // than an exception.
                    _logger.LogInformation("No Power instence found for system : " + system_name);
                }
            }
            catch (Exception)
            {
                throw new ArgumentException("Power operation failed.");
            }
         
            return powerStatesList;
        }

        /// <summary>
        /// Fetches the system's power status live and turns its Available Power States array into
        /// SupportedPowerStates for target_id. Each element's Code is a string in the reply; it is
        /// converted to an int and looked up in the local table declared below to get the display
        /// label. If the reply has no such array, a not-implemented event is sent to the caller's
        /// connection and an empty list is returned. Any request or parse failure surfaces as
        /// ArgumentException.
        /// </summary>
        public async Task<List<SupportedPowerStates>> GetavailablePowerstatus
    (string systemName, int target_id, string username,
    string session_id, string group_name, string connection_id)
        {
            // This local table hides the field of the same name, so lookups in this method read
            // these powerStateToApply values rather than the field's entries. The description
            // strings are not read here.
            Dictionary<int, Object> Technical_To_HumanReadable_Name_Mapping = new Dictionary<int, object>
            {
                { 2,      new { powerStateToApply = "Power On",                      description = "Set the power to On"} },
                { 3,      new { powerStateToApply = "Sleep Light",                   description = "Set the power to Sleep Light " } },
                { 4,      new { powerStateToApply = "Sleep",                         description = "Set the power to Sleep" } },
                { 5,      new { powerStateToApply = "Immediate Power Reset",         description = "Set the power to Power Cycle (Off Soft)" } },
                { 6,      new { powerStateToApply = "Power Off - Hard",              description = "Set the power to Power Off - Hard" } },
                { 7,      new { powerStateToApply = "Hibernate",                     description = "Set the power to Hibernating" } },
                { 8,      new { powerStateToApply = "Immediate Power Off",           description = "Set the power to Off" } },
                { 9,      new { powerStateToApply = "Power Cycle (Off Hard)",        description = "Set the power to Power Cycle (Off Hard)" } },        
                { 10,     new { powerStateToApply = "Immediate Warm Reset",          description = "Set the power to Master Bus Reset" } },
                { 11,     new { powerStateToApply = "Immediate Diagnostic Interrupt",description = "Set the power to Diagnostic Interrupt (NMI)" } },
                { 12,     new { powerStateToApply = "Shut down",                     description = "Set the power to Off" } },
                { 13,     new { powerStateToApply = "Power Off - Hard Graceful",     description = "Set the power to Power Off - Hard Graceful" } },
                { 14,     new { powerStateToApply = "Warm Restart",                  description = "Set the power to Master Bus Reset Graceful" } },
                { 15,     new { powerStateToApply = "Restart",                       description = "Set the power to Power Cycle (Off – Soft Graceful)" } },
                { 16,     new { powerStateToApply = "Power Cycle (Off - Hard Graceful)",         description = "Set the power to Power Cycle (Off - Hard Graceful)" } },
            };

            SupportedPowerStates supportedState;
            string humanReadableName = string.Empty;
            Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary();
            List<SupportedPowerStates> powerStatesList = new List<SupportedPowerStates>();
            try
            {
                // Asks the utilities repository for the request JSON for the Global.powerstatus
                // command on systemName, using the same argument pattern as the other status
                // queries in this class.
                var Resp = await utilitiesRepository.GetvalidJSON
                    (string.Empty, 0, systemName, Global.powerstatus, string.Empty, 0, null,
                    string.Empty, string.Empty, 0, false,"");
                httprequest = Global.ConstructHttpRequest(Resp);
                // Sends the request and returns the reply as JSON text, which is parsed next.
                var reply = await utilitiesRepository.RestRequestAsync(httprequest, "powerstatus");

                var obj = JObject.Parse(reply);

                try
                {
                    // CheckHostError runs only when the reply has no top-level error key. A reply
                    // that carries error skips the check and is then searched for Available Power
                    // States like any other reply.
                    if (!(obj.ContainsKey("error")))
                    {
                        Global.CheckHostError(obj, systemName);
                    }
                }
                catch (Exception)
                {
                    throw new ArgumentException("Power operation failed.");
                }
                JArray powerstatus = (JArray)obj["Available Power States"];
                if (powerstatus != null)
                {
                    foreach (var powerstates in powerstatus)
                    {
                        dynamic selectedsupportedstate = new System.Dynamic.ExpandoObject();
                        // Code arrives as a string; for example "4" becomes 4, which maps to
                        // Sleep. A missing Code converts to 0, which has no entry. A non-numeric
                        // Code throws FormatException, which ends in ArgumentException.
                        int powerstatecode = Convert.ToInt32((string)powerstates["Code"]);
                        if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(powerstatecode))
                        {
                            Technical_To_HumanReadable_Name_Mapping.TryGetValue(key: powerstatecode, out selectedsupportedstate);

                            humanReadableName = selectedsupportedstate.powerStateToApply;

                        }


                        supportedState = new SupportedPowerStates()
                        {
                            id = 0,
                            system_id = target_id,
                            power_state_value = Convert.ToInt32((string)powerstates["Code"]),
                            text = (string)powerstates["Name"],
                            description = (string)powerstates["Description"],
                            date_created = DateTime.Now,
                            humanreadableoutput = humanReadableName
                        };
                        powerStatesList.Add(supportedState);
                    }
                }
                else
                {
                    // Reports the missing array to the caller's SignalR connection through
                    // HandlerWebSocket instead of failing; the method then returns the empty list.
                    var notimplementedEvent = new Events()
                    {
                        event_id = 0,
                        system_id = target_id,
                        system_name = systemName,
                        profile_name = "power",
                        action_type = "action",
                        session_id = session_id,
                        group_name = group_name,
                        information = "Available power states not implemented",
                        user_id = username,
                        is_success = false,
                        is_completed = false,
                        json_response = "Not implemented",
                        is_viewed = false
                    };

                    await HandlerWebSocket.NotifyToClient(_hubContext, utilitiesRepository,
                        notimplementedEvent, connection_id);
                }
            }
            catch (Exception)
            {
                throw new ArgumentException("Power operation failed.");
            }
            return powerStatesList;
        }

        /// <summary>
        /// Lists the power states a group supports by running the database function
        /// get_group_supported_powerstates through a context from the factory. Each row's value,
        /// text and description are copied, and value is mapped to a powerStateToApply label
        /// through the field dictionary. id, system_id and date_created keep their defaults. There
        /// is no try block, so database errors reach the caller unchanged.
        /// </summary>
        public async Task<List<SupportedPowerStates>> GetCurrentGroupPowerstatus(int groupid)
        {
            DbContext context = _contextFactory.GetContext(Global.SelectedDatabase);
            List<SupportedPowerStates> powerStatesList = new List<SupportedPowerStates>();
            Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary();
            string humanReadableName = string.Empty;
            // For groupid 7 the text sent is select * from get_group_supported_powerstates('7');
            // the number is passed as a quoted literal.
            string query = string.Format("select * from get_group_supported_powerstates('{0}')", groupid);

            // FromSqlRaw maps the function's result columns onto PowerstatesGroup, so the function
            // must return columns that match that entity's properties.
            List<PowerstatesGroup> groupPowerStates = await context.Set<PowerstatesGroup>()
                .FromSqlRaw(query).ToListAsync();
            foreach (var groupPowerState in groupPowerStates)
            {
                SupportedPowerStates supportedState = new SupportedPowerStates();
                dynamic selectedsupportedstate = new System.Dynamic.ExpandoObject();
                if (Technical_To_HumanReadable_Name_Mapping.ContainsKey(groupPowerState.value))
                {
                    Technical_To_HumanReadable_Name_Mapping.TryGetValue(key: groupPowerState.value, out selectedsupportedstate);

                    humanReadableName = selectedsupportedstate.powerStateToApply;
                }
                supportedState.power_state_value = groupPowerState.value;
                supportedState.text = groupPowerState.text;
                supportedState.description = groupPowerState.description;
                supportedState.humanreadableoutput = humanReadableName;
                powerStatesList.Add(supportedState);
            }
            return powerStatesList;
        }

        /// <summary>
        /// Returns the PowerState string that systemName reports, and logs the start, completion
        /// and failures through both the utilities repository and the logger. Request, parse and
        /// logging failures are logged as critical and rethrown as ArgumentException.
        /// </summary>
        public async Task<string> GetCurrentPowerstatus(string systemName, int target_id, string username)
        {
            string powerState = string.Empty;

            try
            {
                await utilitiesRepository.AddLogs(LogSeverity.Information, Global.logsource, "Power",
                    "Getting current power status on :" + systemName, systemName, username);

                _logger.LogInformation("Getting current power status on initialized by " + username);

                var Resp = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName,
                              Global.powerstatus,string.Empty, 0, null, string.Empty, string.Empty, 0, false,"");
                httprequest = Global.ConstructHttpRequest(Resp);
                var reply = await utilitiesRepository.RestRequestAsync(httprequest, "powerstatus");
                
                var obj = JObject.Parse(reply);
                try
                {
                    // A host error here is logged at Error level but does not stop the method; the
                    // reply is still read for PowerState.
                    Global.CheckHostError(obj, systemName);
                }
                catch (Exception ex)
                {
                    await utilitiesRepository.AddLogs(LogSeverity.Error, Global.logsource, "Power",
                    ex.Message + " on " + systemName, systemName, username);
                }

                powerState = (string)obj["PowerState"];
                
                _logger.LogInformation("Getting current power status completed successfully");

                await utilitiesRepository.AddLogs(LogSeverity.Information,
                    Global.logsource, "Power", "Power status retrieved for "
                    + systemName, systemName, username);

                // An empty PowerState is logged as status not supported, but it is still returned
                // to the caller.
                if (powerState == string.Empty)
                {
                    await utilitiesRepository.AddLogs(LogSeverity.Information, Global.logsource, "Power",
                        "Power status Not supported for : " + systemName, systemName, username);
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace go to the logger as one concatenated string before the
                // failure is also written to the utilities log.
                _logger.LogCritical(ex.Message + " Failed for " + systemName + ex.StackTrace);

                await utilitiesRepository.AddLogs(LogSeverity.Error, Global.logsource, "Power",
                    "Power status retrieval failed on :" + systemName + ". Error : " + ex.Message,
                    systemName, username);

                throw new ArgumentException("Getting power status failed.");
            }
            return powerState;
        }

        /// <summary>
        /// Refreshes last_powerstate for every system owned by username, querying each system in
        /// turn. A reply with a nested error object marks the system Off and deletes its inventory
        /// rows at once; a reply with a top-level ErrorCode only marks it Off. When the error code
        /// is 0, the reported PowerState is stored and passed to
        /// discoverRepository.UpdateLastPowerState. The loaded rows are returned with their updated
        /// last_powerstate values.
        /// </summary>
        public async Task<List<tblsystems>> GetAllTargetCurrentPowerstatus(string username)
        {
            string powerState = string.Empty;

            // The owner filter and load run before the try, so a database failure here is not
            // converted to ArgumentException.
            List<tblsystems> allTargets = await _context.Query<tblsystems>(Global.SelectedDatabase).
                Where(a=>a.owner== username).ToListAsync();
            try
            {
                foreach (var target in allTargets)
                {
                    // These are declared inside the loop, so each system starts with errorCode 0
                    // and an empty error object.
                    JObject errorObj = new JObject();

                    int errorCode = 0;
                    string json_response = null;
                    string json_request = string.Empty;
                    // Stays empty and is passed as the last argument to UpdateLastPowerState.
                    string selectedradioitem = string.Empty;
                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Power",
                        "Getting current power status on :" + target.dnsname, target.dnsname, username);
                    _logger.LogInformation("Getting available power status on: " + target.dnsname);
                    json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, target.dnsname,
                              Global.powerstatus, string.Empty, 0, null, string.Empty, string.Empty, 0, false,"");
                    httprequest = Global.ConstructHttpRequest(json_request);
                    json_response = await utilitiesRepository.RestRequestAsync(httprequest, "powerstatus");
                    JObject jsonObj = JObject.Parse(json_response);
                    try
                    {
                        // A host error only adds an Error log entry; the checks for the error and
                        // ErrorCode keys below decide the outcome.
                        Global.CheckHostError(jsonObj, target.dnsname);
                    }
                    catch (Exception ex)
                    {
                        await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Power",
                        ex.Message + " on " + target.dnsname, target.dnsname, username);
                    }

                    // Two reply shapes carry a failure: a nested error object with its own
                    // ErrorCode, or ErrorCode at top level. For example, {"error":{"ErrorCode":1}}
                    // sets errorCode to 1, marks the system Off and removes its inventory, so the
                    // PowerState branch is skipped.
                    if (jsonObj.ContainsKey("error"))
                    {
                        errorObj = (JObject)jsonObj["error"];
                        errorCode = (int)errorObj["ErrorCode"];

                        target.last_powerstate = "Off";
                        var targetId = target.system_id;
                        
                        // Loads this system's inventory rows, queues their removal and saves at
                        // once, so the deletion is committed per system inside the loop.
                        var inventoryList = _context.Query<tblinventory>(Global.SelectedDatabase).Where(p => p.system_id == targetId).ToList();
                        _context.RemoveRange<tblinventory>(Global.SelectedDatabase, inventoryList);
                        await _context.SaveChangesAsync(Global.SelectedDatabase);

                    }
                    else if (jsonObj.ContainsKey("ErrorCode"))
                    {
                        errorCode = (int)jsonObj["ErrorCode"];

                        // Only last_powerstate changes here; unlike the error-object branch,
                        // inventory rows are kept.
                        target.last_powerstate = "Off";
                    }
                    // A nested or top-level ErrorCode of 0 also reaches this branch, which then
                    // replaces the Off set above with PowerState from the reply.
                    if (errorCode == 0)
                    {
                        powerState = (string)jsonObj["PowerState"];

                        _logger.LogInformation("Current power status on : " + target.dnsname + "is " + powerState);
                        target.last_powerstate = powerState;
                       // Persists the reported state by DNS name through the discover repository;
                       // this branch of the method does not call SaveChangesAsync itself.
                       await discoverRepository.UpdateLastPowerState(target.dnsname, target.last_powerstate, selectedradioitem);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure on any system stops the loop for the remaining systems and surfaces as
                // ArgumentException. Inventory deletions already saved for earlier systems are not
                // undone here.
                throw new ArgumentException("Power operation failed.");
            }
            return allTargets;
        }

        /// <summary>
        /// Refreshes last_powerstate for every system regardless of owner and writes nothing to the
        /// utilities log. It differs from the per-user overload in three ways: host errors are
        /// ignored silently, inventory rows are removed for both error shapes, and a system whose
        /// error code is 0 is rediscovered through discoverRepository.DiscoverByNameOrIp. Queued
        /// removals are saved once after the loop, so a failure on any system means that save is
        /// never reached, and the method ends in ArgumentException.
        /// </summary>
        public async Task<List<tblsystems>> GetAllTargetCurrentPowerstatus()
        {
            string powerState = string.Empty;

            List<tblsystems> allTargets;
            try
            {
                allTargets = await _context.Query<tblsystems>(Global.SelectedDatabase).
                    ToListAsync();
                foreach (var target in allTargets)
                {
                    JObject errorObj = new JObject();

                    int errorCode = 0;
                    string json_response = null;
                    string json_request = string.Empty;
                    string selectedradioitem = string.Empty;
                    _logger.LogInformation("Getting available power status on: " + target.dnsname);

                    json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, target.dnsname,
                               Global.powerstatus, string.Empty, 0, null, string.Empty, string.Empty, 0, false, "");
                    httprequest = Global.ConstructHttpRequest(json_request);
                    json_response = await utilitiesRepository.RestRequestAsync(httprequest, "powerstatus");
                    JObject jsonObj = JObject.Parse(json_response);
                    try
                    {
                        // Errors from CheckHostError are swallowed; the key checks below decide
                        // the outcome.
                        Global.CheckHostError(jsonObj, target.dnsname);
                    }
                    catch (Exception)
                    { }

                    if (jsonObj.ContainsKey("error"))
                    {
                        errorObj = (JObject)jsonObj["error"];
                        errorCode = (int)errorObj["ErrorCode"];

                        target.last_powerstate = "Off";
                        var targetId = target.system_id;
                        var inventoryList = _context.Query<tblinventory>(Global.SelectedDatabase)
                            .Where(p => p.system_id == targetId).ToList();
                        // Only queues the removal; the save happens once after the loop.
                        _context.RemoveRange<tblinventory>(Global.SelectedDatabase, inventoryList);

                    }
                    else if (jsonObj.ContainsKey("ErrorCode"))
                    {
                        errorCode = (int)jsonObj["ErrorCode"];

                        target.last_powerstate = "Off";

                        var targetId = target.system_id;
                        var inventoryList = _context.Query<tblinventory>(Global.SelectedDatabase)
                            .Where(p => p.system_id == targetId).ToList();
                        _context.RemoveRange<tblinventory>(Global.SelectedDatabase, inventoryList);
                    }

                    if (errorCode == 0)
                    {
                        powerState = (string)jsonObj["PowerState"];
                        _logger.LogInformation("Current power status on : " + target.dnsname + "is " + powerState);
                        target.last_powerstate = powerState;
                        // Rediscovers the system by DNS name rather than updating only its power
                        // state; selectedradioitem is empty.
                        await discoverRepository.DiscoverByNameOrIp(target.dnsname, selectedradioitem);
                    }
                }
                // Commits the inventory removals queued for all systems in one call.
                await _context.SaveChangesAsync(Global.SelectedDatabase);
            }
            catch (Exception)
            {
                throw new ArgumentException("Power operation failed.");
            }
            return allTargets;
        }

        /// <summary>
        /// Sends one power-state change, powerstateCode, to systemName and reports the result. An
        /// Events row is stored as started before the request. The finally block then updates that
        /// row by eventId with the outcome and raw reply, reads it back, broadcasts it to
        /// connection_id and logs success or failure, whether or not the request threw. The
        /// returned list holds at most one CommandError, built from the reply's top-level ErrorCode
        /// and ErrorMessage.
        /// </summary>
        public async Task<List<CommandError>> ApplypowerState(string systemName, int powerstateCode,
            int target_id, string username, string session_id, string group_name, string connection_id)
        {
            CommandError errorcode = new CommandError();
            int eventId = 0;
            // Starts true and is cleared in each catch before rethrowing, so the finally block
            // sees false whenever an exception left the try.
            bool isSuccess = true;
            string json_response = null;
            string json_request = string.Empty;
            var ErrorCodelist = new List<CommandError>();
            Events powerEvent;
            try
            {
                await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Power",
                    "Power operation started on :" + systemName, systemName, username);

                _logger.LogInformation("Power operation started on: " + systemName);

                // Builds the apply request, with powerstateCode in the argument position that the
                // status queries leave at 0.
                json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, systemName,
                    Global.applypowerstate, string.Empty, 0, null, string.Empty, string.Empty,
                    powerstateCode, false,"");

                powerEvent = new Events()
                {
                    system_id = target_id,
                    system_name = systemName,
                    profile_name = "power",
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
                // Stores the started event and returns its id. The finally block puts that id into
                // event_id, so the second Addevents call, with false, refers to the same event.
                eventId = await utilitiesRepository.Addevents(powerEvent,true);

                httprequest = Global.ConstructHttpRequest(json_request);
                json_response = await utilitiesRepository.RestRequestAsync(httprequest, "applypowerstate");

                JObject jsonObj = JObject.Parse(json_response);
                try
                {
                    // A host error is logged at Error level and thrown; the outer catch replaces
                    // that exception with another ArgumentException carrying the same message.
                    Global.CheckHostError(jsonObj, systemName);
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Power",
                        ex.Message + " on " + systemName, systemName, username);
                    throw new ArgumentException("Power operation failed.");
                }
                // The loop body runs at most once. If the reply has any property, it reads
                // ErrorCode and ErrorMessage from the top-level object and breaks; an empty object
                // leaves the list empty. A missing ErrorCode makes the int cast throw, which ends
                // in ArgumentException.
                foreach (var json in jsonObj)
                {
                    errorcode = new CommandError()
                    {
                        errorCode = (int)jsonObj["ErrorCode"],
                        errorMessage = (string)jsonObj["ErrorMessage"]
                    };
                    ErrorCodelist.Add(errorcode);
                    break;
                }
            }
            catch (Exception)
            {
                isSuccess = false;
                throw new ArgumentException("Power operation failed.");
            }
            finally
            {
                // Runs after both success and failure; the text chosen here fills both the event's
                // information and the broadcast message.
                var completeInfo = isSuccess ?
                                   "Power state change completed on : " + systemName :
                                   "Power state change failed on : " + systemName;
                powerEvent = new Events()
                {
                    event_id = eventId,
                    system_id = target_id,
                    system_name = systemName,
                    profile_name = "power",
                    action_type = "action",
                    session_id = session_id,
                    group_name = group_name,
                    information = completeInfo,
                    user_id = username,
                    is_success = isSuccess,
                    is_completed = true,
                    json_response = json_response,
                    is_viewed = false
                };
                eventId = await utilitiesRepository.Addevents(powerEvent,false);

                // Reads the stored event back so the broadcast carries values from the database,
                // such as date_created and date_modified.
                var retrievedEvent = await _context.Query<Events>(Global.SelectedDatabase).
                        FirstOrDefaultAsync(a => a.event_id == eventId);

                var msg = new Message()
                {
                    profile_name = "power",
                    information = completeInfo,
                    event_id = eventId,
                    system_id = retrievedEvent.system_id,
                    system_name = retrievedEvent.system_name,
                    group_name = retrievedEvent.group_name,
                    session_id = retrievedEvent.session_id,
                    user_id = retrievedEvent.user_id,
                    is_success = retrievedEvent.is_success,
                    json_response = retrievedEvent.json_response,
                    is_viewed = retrievedEvent.is_viewed,
                    action_type = retrievedEvent.action_type,
                    date_created = retrievedEvent.date_created,
                    date_modified = retrievedEvent.date_modified
                };
                // Only the caller's SignalR connection receives this result.
                await _hubContext.Clients.Client(connection_id).BroadcastMessage(msg);

                await utilitiesRepository.AddLogs(isSuccess ? LogSeverity.Information : LogSeverity.Error,
                    "User Interface", "Power",
                    isSuccess ? "Power state change completed on : " + systemName :
                    "Power state change failed on : " + systemName, systemName, username);
            }
            // Reached only when no exception occurred, so callers get either a list or an
            // ArgumentException.
            return ErrorCodelist;
        }

        /// <summary>
        /// Sends powerstateCode to every system in a group, one request at a time, and reports a
        /// single group-level result. Group id 2 is read from the master group names table and
        /// targets all systems. Any other id is read from the group names table and targets the
        /// systems joined through tblGroupSystems. A failure on one system is logged and the loop
        /// continues, so the group result can be a success even when some systems failed.
        /// </summary>
        public async Task<List<CommandError>> ApplyGrouppowerState
            (int groupid, int powerstateCode, string username, string session_id)
        {
            int eventId = 0;
            string json_request = string.Empty;
            string group_name = string.Empty;
            bool isSuccess = true;
            var errorcode = new CommandError();
            var ErrorCodelist = new List<CommandError>();
            List<tblsystems> grouptargetsys;
            Events powerEvent;
            try
            {
                // if selected group type is 2 at that time the group names table changed to master group names table
                if (groupid == 2)
                {
                    // FirstOrDefaultAsync returns null when no row has this id; reading group_name
                    // then throws, which ends in ArgumentException.
                    tblMasterGroupNames groupnamerec = await _context.Query<tblMasterGroupNames>(Global.SelectedDatabase)
                        .FirstOrDefaultAsync(a => a.group_id == groupid);
                    group_name = groupnamerec.group_name;

                    // Projects only ip4address, system_id and dnsname, the fields the loop reads.
                    grouptargetsys = _context.Query<tblsystems>(Global.SelectedDatabase)
                        .Select(t => new tblsystems
                        {
                            ip4address = t.ip4address,
                            system_id = t.system_id,
                            dnsname = t.dnsname
                        }).ToList();
                }
                else
                {
                    tblGroupNames groupnamerec = await _context.Query<tblGroupNames>(Global.SelectedDatabase)
                    .FirstOrDefaultAsync(a => a.group_id == groupid);
                    group_name = groupnamerec.group_name;

                    // The inner join with tblGroupSystems keeps only systems that have a
                    // membership row for groupid. A system with two such rows would appear twice
                    // and be sent the command twice.
                    grouptargetsys = _context.Query<tblsystems>(Global.SelectedDatabase)
                        .Join(_context.Query<tblGroupSystems>(Global.SelectedDatabase),
                        t => t.system_id, gt => gt.system_id, (t, gt) => new { t, gt }).
                        Where(gt => gt.gt.group_id == groupid).Select(t => new tblsystems
                        {
                            ip4address = t.t.ip4address,
                            system_id = t.t.system_id,
                            dnsname = t.t.dnsname
                        }).ToList();
                }

                await utilitiesRepository.AddLogs(LogSeverity.Information,
                    "AMA", "Power", "Group power operation started",
                    "Group power operation", username);
                // json_request is still empty at this point, so the stored group event has no
                // request body.
                powerEvent = new Events()
                {
                    system_id = 0,
                    system_name = "group",
                    profile_name = "group power",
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
                eventId = await utilitiesRepository.Addevents(powerEvent,true);
                _logger.LogInformation("Group power operation started on: " + groupid);
                

                foreach (var target in grouptargetsys)
                {
                    try
                    {
                        _logger.LogInformation("Sending Command: appypowerstate on system " + target.dnsname);

                        // Requests are addressed by ip4address, with group as the final argument,
                        // while the log entries use dnsname.
                        json_request = await utilitiesRepository.GetvalidJSON(string.Empty, 0, target.ip4address,
                                     Global.applypowerstate, string.Empty, 0, null,
                                     string.Empty, string.Empty, powerstateCode, false, "group");
                        httprequest = Global.ConstructHttpRequest(json_request);
                        // The reply is neither parsed nor checked, so a system that answers with
                        // an error is still logged as completed.
                        string json_response = await utilitiesRepository.
                            RestGroupAsyncRequest(httprequest, "applypowerstate");

                        await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Power",
                            "Power operation completed on system :" + target.dnsname,
                            "Group power operation", username);
                    }
                    catch (Exception ex)
                    {
                        await utilitiesRepository.AddLogs(LogSeverity.Error, "AMA", "Power",
                            "Power operation failed on system :" + target.dnsname,
                            "Group power operation", username);
                    }
                }

                // Looks up the requested code in tblMasterPowerstates by dmtf_state to name it in
                // the returned message. An unknown code gives null, and reading friendly_name then
                // throws, which ends in ArgumentException.
                tblMasterPowerstates masterstaterec = await _context.Query<tblMasterPowerstates>(Global.SelectedDatabase)
                   .FirstOrDefaultAsync(a => a.dmtf_state == powerstateCode);

                // errorCode is 0 whenever the loop finishes, because per-system failures were
                // absorbed. For a friendly_name X, the message reads Group Power operation "X" has
                // been initialized.
                errorcode = new CommandError()
                {
                    errorCode = 0,
                    errorMessage = "Group Power operation \"" + masterstaterec.friendly_name + "\" has been initialized."
                };
                ErrorCodelist.Add(errorcode);
            }
            catch (Exception)
            {
                isSuccess = false;
                throw new ArgumentException("Group power operation failed.");
            }
            finally
            {
                // group_name is set to the literal group here, while the started event carried the
                // real group name; the real name appears only in information.
                powerEvent = new Events()
                {
                    event_id = eventId,
                    system_id = 0,
                    system_name = "group",
                    profile_name = "group power",
                    action_type = "action",
                    session_id = session_id,
                    group_name = "group",
                    information = "Group power operation completed on " + group_name,
                    user_id = username,
                    is_success = isSuccess,
                    is_completed = true,
                    json_response = string.Empty,
                    is_viewed = false
                };
                // Completes the event stored before the loop, identified by eventId.
                eventId = await utilitiesRepository.Addevents(powerEvent,false);

                var retrievedEvent = await _context.Query<Events>(Global.SelectedDatabase)
                    .FirstOrDefaultAsync(a => a.event_id == eventId);
                var msg = new Message()
                {
                    profile_name = "group power",
                    information = "Group power operation completed on " + group_name,
                    event_id = eventId,
                    system_id = retrievedEvent.system_id,
                    system_name = retrievedEvent.system_name,
                    group_name = retrievedEvent.group_name,
                    session_id = retrievedEvent.session_id,
                    user_id = retrievedEvent.user_id,
                    is_success = retrievedEvent.is_success,
                    json_response = retrievedEvent.json_response,
                    is_viewed = retrievedEvent.is_viewed,
                    action_type = retrievedEvent.action_type,
                    date_created = retrievedEvent.date_created,
                    date_modified = retrievedEvent.date_modified
                };
                // Every connected client receives the group result, unlike the single-system
                // operation, which targets one connection.
                await _hubContext.Clients.All.BroadcastMessage(msg);

                // The log source argument here is group_name, while the per-system entries above
                // use Group power operation.
                await utilitiesRepository.AddLogs(isSuccess ? LogSeverity.Information : LogSeverity.Error, "AMA", "Power",
                            isSuccess ? "Group power operation completed on " + group_name :
                            "Group power operation failed on " + group_name, group_name, username);
            }
            return ErrorCodelist;
        }

        /// <summary>
        /// Adds the codes 2 through 16 to the field dictionary, each with a powerState name for a
        /// reported state and a powerStateToApply label for the action; the methods in this class
        /// read only powerStateToApply. Codes 8 and 12 both have powerState Off but different
        /// action labels: Immediate Power Off and Shut down.
        /// </summary>
        public void Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary()
        {
            Technical_To_HumanReadable_Name_Mapping.Add(2, new { powerState = "On", powerStateToApply = "Power On" });
            Technical_To_HumanReadable_Name_Mapping.Add(3, new { powerState = "Sleeping Lightly", powerStateToApply = "Sleep Light" });
            Technical_To_HumanReadable_Name_Mapping.Add(4, new { powerState = "Sleeping", powerStateToApply = "Sleep" });
            Technical_To_HumanReadable_Name_Mapping.Add(5, new { powerState = "Power Cycle (Off Soft)", powerStateToApply = "Immediate Power Reset" });
            Technical_To_HumanReadable_Name_Mapping.Add(6, new { powerState = "Power Off – Hard", powerStateToApply = "Power Off – Hard" });
            Technical_To_HumanReadable_Name_Mapping.Add(7, new { powerState = "Hibernating", powerStateToApply = "Hibernate" });
            Technical_To_HumanReadable_Name_Mapping.Add(8, new { powerState = "Off", powerStateToApply = "Immediate Power Off" });
            Technical_To_HumanReadable_Name_Mapping.Add(9, new { powerState = "Power Cycle (Off Hard)", powerStateToApply = "Power Cycle (Off Hard)" });
            Technical_To_HumanReadable_Name_Mapping.Add(10, new { powerState = "Master Bus Reset", powerStateToApply = "Immediate Warm Reset"});
            Technical_To_HumanReadable_Name_Mapping.Add(11, new { powerState = "Diagnostic Interrupt (NMI)", powerStateToApply = "Immediate Diagnostic Interrupt" });
            Technical_To_HumanReadable_Name_Mapping.Add(12, new { powerState = "Off", powerStateToApply = "Shut down" });
            Technical_To_HumanReadable_Name_Mapping.Add(13, new { powerState = "Power Off - Hard Graceful", powerStateToApply = "Power Off - Hard Graceful" });
            Technical_To_HumanReadable_Name_Mapping.Add(14, new { powerState = "Master Bus Reset Graceful", powerStateToApply = "Warm Restart" });
            Technical_To_HumanReadable_Name_Mapping.Add(15, new { powerState = "Power Cycle (Off – Soft Graceful)", powerStateToApply = "Restart" });
            Technical_To_HumanReadable_Name_Mapping.Add(16, new { powerState = "Power Cycle (Off - Hard Graceful)", powerStateToApply = "Power Cycle (Off - Hard Graceful)" });
        }
    }
}
