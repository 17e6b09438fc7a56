/*
 * Serves the boot-to-text remote console page and its USB redirection list for one managed system,
 * found by its DNS name. Both public entry points start the same way. They reduce a
 * domain-qualified username to its bare name, look up its role and check the session. When the
 * session has a TPRNO, they also open an activity event whose id goes to every later remote call.
 * GetBootToText then combines several JSON replies from GetvalidJSON with database settings into
 * one DashResponse. GetUSBRedirection sends one request and passes the reply to
 * GetUSBredirectionfromDB for parsing. Callers see every failure as an ArgumentException that
 * carries the original message.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Service;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public partial class BootToTextImageRepository : IBootToTextImageRepository
    {
        /// <summary>
        /// Used by the queries here and passed on to BootconfigInvoke; every query picks its
        /// database with Global.SelectedDatabase.
        /// </summary>
        private readonly IDBSelector _context;
        /// <summary>
        /// Instance state set by GetUSBRedirection, so each call replaces the request built by the
        /// one before.
        /// </summary>
        private HttpWebRequest httprequest;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
        private readonly ILogger<BootToTextImageRepository> _logger;
        /// <summary>
        /// Filled only by Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary and
        /// keyed by power state number; each value is an anonymous object with TS and OOB labels.
        /// </summary>
        Dictionary<int, object> Technical_To_HumanReadable_Name_Mapping = new Dictionary<int, object>();
        private IHubContext<NotifyHub, INotifyHub> _hubContext;
        private readonly IDiscoverRepository discoverRepository;

        public BootToTextImageRepository(IDBSelector _context, ILogger<BootToTextImageRepository> logger, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository, IHubContext<NotifyHub, INotifyHub> hubContext, IDiscoverRepository _discoverRepository)
        {
            discoverRepository = _discoverRepository;
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            this._context = _context;
            _logger = logger;
            _hubContext = hubContext;
        }

        /// <summary>
        /// Builds the boot-to-text page data. Every remote call below gets the same target_id,
        /// stored DNS name, username, eventId and restrictedMode, so a restricted user's calls all
        /// carry the RESTRICTED marker.
        /// </summary>
        public async Task<DashResponse> GetBootToText(string systemName, string url, int target_id, string username, string session_id, string group_name, string connection_id)
        {
            string dashJsonResponse; string usbRedirectionJsonResponse; string ExternalNicResponse; string ExternalFCPortResponse; string InternalfcResponse; string BootConfig_status;
            string bareUsername = string.Empty; bool result;
            string redirectionType = string.Empty; bool TceSmrControlFunc = false;  // To decide to check keyboard and mouse request sent updation status
            BootConfigDetails keyboardandmouse = null; // To get keyboard and mouse request sent details
            BootConfigDetails functionstatus = null;
            int eventId = 0; 
            Events eveObj = new Events();
            DashResponse dashobj = null;
            string buttonsList = "";

            try
            {
                string restrictedMode = string.Empty;
                // A null or empty username skips authentication and forces result to false, so the
                // call always ends with the Invalid Session id exception.
                if (username == null || username == "")
                {
                    result = false; username = "Anybody"; session_id = "86516516516";
                }
                else
                {
                    // A domain-qualified name is lowercased and split on a backslash or //, and
                    // the second segment becomes the bare name. For example, CORP\Alice becomes
                    // corp\alice with bareUsername alice. The lowercased full name is what every
                    // later call receives.
                    if (username.Contains("\\"))
                    {
                        username = username.ToLower();
                        string[] UserstringSeperator = new string[] { "//", "\\" };
                        string[] structureList = username.Split(UserstringSeperator, StringSplitOptions.None);
                        bareUsername = structureList[1];
                    }
                    else
                    {
                        bareUsername = username;
                    }

                    // The role is looked up by the bare name, but the session check below uses the
                    // full username together with that role's group.
                    ValidCredential valid = await authenticateRepository.CheckUserRolePermissionByUsername(bareUsername, MelsaNix.Source_Files.Global.SelectedDatabase);

                    result = await utilitiesRepository.CheckSessionId(username, session_id, valid.user_group);
                    // This null check comes after CheckSessionId, so that call may receive a null
                    // group. It only protects the comparison below, where a group equal to
                    // restricted after trimming and ignoring case sets RESTRICTED.
                    if (valid.user_group == null)
                    {
                        valid.user_group = "";
                    }
                    if (valid.user_group.ToLower().Trim() == "restricted")
                    {
                        restrictedMode = "RESTRICTED";
                    }
                }

                if (result)
                {
                    // A TPRNO of "0" opens no event and leaves eventId at 0; the catch block
                    // relies on that to know there is no event to update.
                    string tprno = await utilitiesRepository.Get_TPRNO_AccordingSession(username, session_id, MelsaNix.Source_Files.Global.SelectedDatabase);

                    if (tprno != "0")
                    {
                        eveObj = (await discoverRepository.Insert_ADMP_Events(systemName, "Remote Access - Boot to Text", "This remote access activity was initiated by Admin", username, tprno)).EventResult; // log the activity
                        eventId = eveObj.id;
                    }

                    // getDns and buttons are the same query on tblsystems. Each ToList() re-runs
                    // the IQueryable, so every [0] below queries again, and an unknown system name
                    // makes [0] throw into the catch block.
                    IEnumerable<tblsystems> getDns = from q in _context.Query<tblsystems>(MelsaNix.Source_Files.Global.SelectedDatabase)
                                                     where q.dnsname == systemName
                                                     select q;
                    IEnumerable<tblDashSettings> dashsettings = from q in _context.Query<tblDashSettings>(MelsaNix.Source_Files.Global.SelectedDatabase)
                                                                select q;
                    IEnumerable<tblsystems> buttons = from q in _context.Query<tblsystems>(MelsaNix.Source_Files.Global.SelectedDatabase)
                                                      where q.dnsname == systemName
                                                      select q;

                    // Because of the descending order on settings_id, [0] is the row with the
                    // highest id; an empty settings table throws here.
                    IEnumerable<tblsettings> settingsdb = (from q in _context.Query<tblsettings>(MelsaNix.Source_Files.Global.SelectedDatabase)
                                                           select q).OrderByDescending(p => p.settings_id);
                    // A button_dependency of "0" requests Global.firmwareinventory; any other
                    // value, including null, requests Global.firmwareinventoryforbootconfig.
                    if (settingsdb.ToList()[0].button_dependency == "0")
                    {
                        dashJsonResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.firmwareinventory, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);
                    }
                    else
                    {
                        dashJsonResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.firmwareinventoryforbootconfig, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);
                    }

                    // The calls run strictly one after another, each awaited before the next; an
                    // exception from any of them skips the rest and goes to the catch block.
                    usbRedirectionJsonResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.usbRedirection, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);

                    ExternalNicResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.getexternalnic, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);

                    ExternalFCPortResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.getexternalfcport, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);

                    InternalfcResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.getinternalfcport, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);

                    BootConfig_status = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.BootConfigStatus, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);

                    ContinueTextRedirectionResponse continuetextRedirectionResponse = await GetContinueTextRedirection(url, getDns.ToList()[0].dnsname, restrictedMode, target_id, username, eventId);

                    string textRedirectionResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.getbioscommandfile, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);

                    string functionResponse = await utilitiesRepository.GetvalidJSON(null, target_id, getDns.ToList()[0].dnsname, MelsaNix.Source_Files.Global.getfunctionstatus, string.Empty, 0, null, string.Empty, username, eventId, false, restrictedMode);

                    // Both branches call the same constructor. For SQLite the five tblsystems
                    // button fields are passed as they are, while for any other database each goes
                    // through Convert.ToBoolean first.
                    if (MelsaNix.Source_Files.Global.SelectedDatabase.ToLower() == "sqlite")
                    {
                        dashobj = new DashResponse(url, dashJsonResponse, usbRedirectionJsonResponse, ExternalNicResponse, ExternalFCPortResponse, InternalfcResponse, BootConfig_status, continuetextRedirectionResponse, textRedirectionResponse, functionResponse, username,
                                                dashsettings.ToList()[0].on, dashsettings.ToList()[0].onoff, dashsettings.ToList()[0].start,
                                                dashsettings.ToList()[0].stop, dashsettings.ToList()[0].upgrade, dashsettings.ToList()[0].update,
                                                dashsettings.ToList()[0].declassify, dashsettings.ToList()[0].locate, dashsettings.ToList()[0].clearcontact, dashsettings.ToList()[0].clearsn,
                                                dashsettings.ToList()[0].testalert, dashsettings.ToList()[0].iclmgmt, dashsettings.ToList()[0].delterm, dashsettings.ToList()[0].restart,
                                                buttons.ToList()[0].support_kvm_ilo5_bootconfig, buttons.ToList()[0].tce_support_prof, buttons.ToList()[0].irc_support_prof, buttons.ToList()[0].enable_time_out, buttons.ToList()[0].time_out_in_minutes
                                                );
                    }
                    else
                    {
                        dashobj = new DashResponse(url, dashJsonResponse, usbRedirectionJsonResponse, ExternalNicResponse, ExternalFCPortResponse, InternalfcResponse, BootConfig_status, continuetextRedirectionResponse, textRedirectionResponse, functionResponse, username,
                        dashsettings.ToList()[0].on, dashsettings.ToList()[0].onoff, dashsettings.ToList()[0].start,
                        dashsettings.ToList()[0].stop, dashsettings.ToList()[0].upgrade, dashsettings.ToList()[0].update,
                        dashsettings.ToList()[0].declassify, dashsettings.ToList()[0].locate, dashsettings.ToList()[0].clearcontact, dashsettings.ToList()[0].clearsn,
                        dashsettings.ToList()[0].testalert, dashsettings.ToList()[0].iclmgmt, dashsettings.ToList()[0].delterm, dashsettings.ToList()[0].restart,
                        Convert.ToBoolean(buttons.ToList()[0].support_kvm_ilo5_bootconfig), Convert.ToBoolean(buttons.ToList()[0].tce_support_prof),
                        Convert.ToBoolean(buttons.ToList()[0].irc_support_prof), Convert.ToBoolean(buttons.ToList()[0].enable_time_out), Convert.ToBoolean(buttons.ToList()[0].time_out_in_minutes)
                        );
                    }

                    // A new HardwareConfigurationRepository is built on each call from the global
                    // dbselector, not from _context. Its reply must parse as JSON. A reply with an
                    // error key sets bmo_type to the hp_iLo value and any other reply sets the
                    // Hp_Oa value, both read from dashobj.firmwarecollection.
                    HardwareConfigurationRepository bmotypeinfo = new HardwareConfigurationRepository(MelsaNix.Source_Files.Global.dbselector, _logger, utilitiesRepository);
                    string response = await bmotypeinfo.GetBMOType(getDns.ToList()[0].dnsname, restrictedMode, target_id, username, eventId);
                    JObject bmotyperesponse = JObject.Parse(response);

                    if (bmotyperesponse.ContainsKey("error"))
                    {
                        dashobj.bmo_type = dashobj.firmwarecollection.hp_iLo;
                    }
                    else
                    {
                        dashobj.bmo_type = dashobj.firmwarecollection.Hp_Oa;
                    }


                    // A keyboard_and_mouse_technique of "0" passes KeyboardMouseTechnique to
                    // BootconfigInvoke, and any other value passes AdminKeyboardMouseTechnique;
                    // both branches copy the same three fields.
                    if (settingsdb.ToList()[0].keyboard_and_mouse_technique == "0")
                    {
                        keyboardandmouse = BootconfigInvoke(_context, target_id, systemName, username, "KeyboardMouseTechnique");
                        dashobj.keyboard_and_mouse.keyboardandmouse = keyboardandmouse.keyboardandmouse;
                        dashobj.keyboard_and_mouse.isTceSmrRequest = keyboardandmouse.isTceSmrRequest;
                        dashobj.keyboard_and_mouse.custClassName = keyboardandmouse.custClassName;
                    }
                    else
                    {
                        keyboardandmouse = BootconfigInvoke(_context, target_id, systemName, username, "AdminKeyboardMouseTechnique");
                        dashobj.keyboard_and_mouse.keyboardandmouse = keyboardandmouse.keyboardandmouse;
                        dashobj.keyboard_and_mouse.isTceSmrRequest = keyboardandmouse.isTceSmrRequest;
                        dashobj.keyboard_and_mouse.custClassName = keyboardandmouse.custClassName;
                    }

                    // The Functionenable lookup comes after the keyboard-and-mouse values, and
                    // only its functionenable field is copied onto the response.
                    functionstatus = BootconfigInvoke(_context, target_id, systemName, username, "Functionenable");
                    dashobj.functionenable = functionstatus.functionenable;

                    return dashobj;
                }
                else
                {
                    // Caught by the catch block below and thrown again with the same message.
                    throw new ArgumentException("Invalid Session id");
                }
            }
            catch (Exception ex)
            {
                // Every failure in the try block lands here, a failed session check included. The
                // event is updated and a fault recorded only if an event was opened; the rethrow
                // keeps only the message, dropping the original exception type and stack trace.
                _logger.LogInformation("Exception Caught in Repository GetBootToText: " + ex.Message);

                if (username == null || username == "")
                {
                    username = "Anybody";
                }
                if (eventId != 0)
                {
                    // The event is closed with the exception message and Global.basesettings[9],
                    // and the fault goes under the Failed_To_Connect_SSH_image name.
                    await discoverRepository.Update_ADMP_Events(ex.Message, MelsaNix.Source_Files.Global.basesettings[9], "", eveObj);
                    await discoverRepository.Insert_ADMP_Faults(systemName, "Failed_To_Connect_SSH_image", ex.Message, username);
                }

                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the USB redirection entries for one system after the same username, role and
        /// session checks as GetBootToText. The request comes from
        /// Global.ConstructHttpRequestForRemoteConsole with the predefinedcommand action and is
        /// sent with the BootToText tag.
        /// </summary>
        public async Task<List<USBRedirectionMember>> GetUSBRedirection(string systemName, int target_id, string username, string session_id, string group_name, string connection_id)
        {
            try
            {
                string eventAffectedIP; int eventId = 0; bool result;
                string ValidateHost = "predefinedcommand " + systemName + " " + username + "/" + session_id;
                string bareUsername = String.Empty;
                Events eveObj = new Events();
                string restrictedMode = string.Empty;

                // As in GetBootToText, an empty username forces result to false, so the call ends
                // with the Invalid Session id exception.
                if (username == null || username == "")
                {
                    result = false; username = "Anybody"; session_id = "86516516516";
                }
                else
                {
                    if (username.Contains("\\"))
                    {
                        username = username.ToLower();
                        string[] UserstringSeperator = new string[] { "//", "\\" };
                        string[] structureList = username.Split(UserstringSeperator, System.StringSplitOptions.None);
                        bareUsername = structureList[1];
                    }
                    else
                    {
                        bareUsername = username;
                    }

                    ValidCredential valid = await authenticateRepository.CheckUserRolePermissionByUsername(bareUsername, MelsaNix.Source_Files.Global.SelectedDatabase);

                    result = await utilitiesRepository.CheckSessionId(username, session_id, valid.user_group);
                    if (valid.user_group == null)
                    {
                        valid.user_group = "";
                    }
                    if (valid.user_group.ToLower().Trim() == "restricted")
                    {
                        restrictedMode = "RESTRICTED";
                    }
                }

                if (result)
                {
                    string TPRNO = await utilitiesRepository.Get_TPRNO_AccordingSession(username, session_id, MelsaNix.Source_Files.Global.SelectedDatabase);
                    // The event is opened under the same Remote Access - Boot to Text title that
                    // GetBootToText uses.
                    if (TPRNO != "0")
                    {
                        eveObj = (await discoverRepository.Insert_ADMP_Events(systemName, "Remote Access - Boot to Text", "This remote access activity was initiated by Admin", username, TPRNO)).EventResult; // log the activity
                        eventId = eveObj.id;
                    }

                    // The request is kept in the shared httprequest field before it is sent.
                    httprequest = MelsaNix.Source_Files.Global.ConstructHttpRequestForRemoteConsole("predefinedcommand", systemName);
                    string jsonResponse = await utilitiesRepository.RestRequestAsync(httprequest, "BootToText", username, eventId, restrictedMode);
                    return await GetUSBredirectionfromDB(systemName, target_id, jsonResponse, username);
                }
                else
                {
                    // A failed session check is logged and thrown right here; the catch below only
                    // rewraps it.
                    _logger.LogInformation("Exception Caught in Repository GetUSBRedirection: Invalid Session id");

                    if (username == null || username == "")
                    {
                        username = "Anybody";
                    }
                    if (eventId != 0)
                    {
                        await discoverRepository.Update_ADMP_Events("Invalid Session id", MelsaNix.Source_Files.Global.basesettings[9], "", eveObj);
                        await discoverRepository.Insert_ADMP_Faults(systemName, "Failed_To_Connect_SSH_image", "Invalid Session id", username);
                    }
                    throw new ArgumentException("Invalid Session id");
                }
            }

            catch (Exception ex)
            {
                // Any exception, the one thrown above included, is rewrapped as a new
                // ArgumentException with the same message, so callers always see
                // ArgumentException.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Despite its name, builds the list only from the json_response text and makes no database
        /// query. After Global.CheckHostError passes, each element of the Members array becomes one
        /// USBRedirectionMember, with InstanceNumber read as an int and the other five fields as
        /// strings.
        /// </summary>
        public async Task<List<USBRedirectionMember>> GetUSBredirectionfromDB(string system_name, int system_id, string json_response, string user_id)
        {
            List<USBRedirectionMember> objects = new List<USBRedirectionMember>();
            try
            {
                string eventAffectedIP = string.Empty;
                Newtonsoft.Json.Linq.JArray instances = new Newtonsoft.Json.Linq.JArray();

                JObject jsonResult = JObject.Parse(json_response);

                try
                {
                    // A host error is rethrown with an Error: prefix, and the outer catch keeps
                    // that message, so the caller reads Error: followed by the original text.
                    Global.CheckHostError(jsonResult, system_name);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: " + ex.Message);
                }

                // If the reply has no Members array, instances is null and the loop throws. The
                // outer catch then rethrows, so a partial list is never returned.
                instances = (Newtonsoft.Json.Linq.JArray)jsonResult["Members"];
                objects = new List<USBRedirectionMember>();

                foreach (JToken instance in instances)
                {

                    objects.Add(new USBRedirectionMember(
                         instance["ConnectionMode"].Value<string>(),
                         instance["ElementName"].Value<string>(),
                         instance["EnabledState"].Value<string>(),
                         instance["InstanceNumber"].Value<int>(),
                         instance["RedirectionName"].Value<string>(),
                         instance["RequestedState"].Value<string>()));
                }

            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }

            return objects;
        }
        /// <summary>
        /// Adds labels for power state numbers 2 through 16, and several numbers share a TS label
        /// (8 and 12 both give Off). Dictionary.Add rejects duplicate keys, so a second call on the
        /// same instance throws ArgumentException at key 2.
        /// </summary>
        public void Initialize_TargetCurrentPowerState_MappingToHumanReadable_Dictionary()
        {
            Technical_To_HumanReadable_Name_Mapping.Add(2, new { TS = "On", OOB = "Power On" });
            Technical_To_HumanReadable_Name_Mapping.Add(3, new { TS = "Sleeping Lightly", OOB = "Sleep Light" });
            Technical_To_HumanReadable_Name_Mapping.Add(4, new { TS = "Sleeping", OOB = "Sleep" });
            Technical_To_HumanReadable_Name_Mapping.Add(5, new { TS = "Power Cycle (Off Soft)", OOB = "Immediate Power Reset" });
            Technical_To_HumanReadable_Name_Mapping.Add(6, new { TS = "Power Off – Hard", OOB = "Power Off – Hard" });
            Technical_To_HumanReadable_Name_Mapping.Add(7, new { TS = "Hibernating", OOB = "Hibernate" });
            Technical_To_HumanReadable_Name_Mapping.Add(8, new { TS = "Off", OOB = "Immediate Power Off" });
            Technical_To_HumanReadable_Name_Mapping.Add(9, new { TS = "Power Cycle (Off Hard)", OOB = "Power Cycle (Off Hard)" });
            Technical_To_HumanReadable_Name_Mapping.Add(10, new { TS = "Master Bus Reset", OOB = "Immediate Warm Reset" });
            Technical_To_HumanReadable_Name_Mapping.Add(11, new { TS = "Diagnostic Interrupt (NMI)", OOB = "Immediate Diagnostic Interrupt" });
            Technical_To_HumanReadable_Name_Mapping.Add(12, new { TS = "Off", OOB = "Shut down" });
            Technical_To_HumanReadable_Name_Mapping.Add(13, new { TS = "Power Off - Hard Graceful", OOB = "Power Off - Hard Graceful" });
            Technical_To_HumanReadable_Name_Mapping.Add(14, new { TS = "Master Bus Reset Graceful", OOB = "Warm Restart" });
            Technical_To_HumanReadable_Name_Mapping.Add(15, new { TS = "Power Cycle (Off – Soft Graceful)", OOB = "Restart" });
            Technical_To_HumanReadable_Name_Mapping.Add(16, new { TS = "Power Cycle (Off - Hard Graceful)", OOB = "Power Cycle (Off - Hard Graceful)" });
        }
    }
}
