/*
 * Reads and changes a managed server's boot settings through its remote management controller, and
 * reports the outcome to the browser client over SignalR. GetBootConfig checks the stored
 * connection state, asks the controller for collected information and hands the JSON to
 * GetBootconfigfromDB, which turns it into one BootConfigurationMember. Whether that succeeds or
 * not, it records a success or error event and may push a message to the caller's connection.
 * ChangeBootConfig first fetches the current configuration through GetBootConfig. Depending on the
 * selected instance, it then sends a bootmenu or bootorder command in "cpqlocfg" mode, or builds a
 * JSON fragment of override settings that is wrapped in braces and sent in "C" mode.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Helper;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static MelsaNix.Source_Files.Enumeration;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Boot configuration service; every public method works on one system, identified by its
    /// system name, and reports through the hub to a single client connection.
    /// </summary>
    public class BootRepository : IBootRepository
    {
        private HttpWebRequest httprequest;
        /// <summary>
        /// Database access used for system lookups, system ids and event descriptions.
        /// </summary>
        private readonly IDBSelector context;
        /// <summary>
        /// Used after each fetch to update the session's client resources and to check whether the
        /// address is already authenticated.
        /// </summary>
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
        private readonly ILogger<BootRepository> _logger;
        /// <summary>
        /// Hub context used to send the per-connection "BootConfig" status message.
        /// </summary>
        private IHubContext<NotifyHub, INotifyHub> _hubContext;
        /// <summary>
        /// All collaborators arrive through dependency injection and are only stored here; no work
        /// happens until a method is called.
        /// </summary>
        public BootRepository(IDBSelector _context, ILogger<BootRepository> logger, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository, Microsoft.AspNetCore.SignalR.IHubContext<NotifyHub, INotifyHub> hubContext)
        {
            this.context = _context;
            this.utilitiesRepository = _utilitiesRepository;
            this.authenticateRepository = _authenticateRepository;
            this._logger = logger;
            this._hubContext = hubContext;
        }
        #region FETCH Boot CONFIGURATION
        /// <summary>
        /// Returns the boot configuration as a list that holds at most one member. Any exception
        /// inside the try is caught, so on failure the list comes back empty and the caller learns
        /// of the error only through the hub message. The finally block always picks an event and
        /// updates client resources, and it usually notifies the client, so this method has side
        /// effects even when it is called from ChangeBootConfig.
        /// </summary>
        public async Task<List<BootConfigurationMember>> GetBootConfig(string systemName, int targetid, string username, string session_id, string group_name, string connection_id)
        {
            List<BootConfigurationMember> bootdevices = new List<BootConfigurationMember>();
            bool hasError = false;
            string message = string.Empty;

            try
            {
                ValidCredential validCredential = await context.GetSingleSystem(systemName);
                // A stored state of "failed" or "warning" stops the operation before the
                // controller is contacted; the exception only sets hasError below.
                if (validCredential.connectionstate == "failed" || validCredential.connectionstate == "warning")
                {
                    throw new ArgumentException("Boot operation failed");
                }

                int system_id = await context.GetSystemID(targetid, systemName);
                string json = "Attribute:CollectInformation";
                // The controller request is issued in "C" mode; an empty or null reply counts as a
                // failed fetch.
                string json_response = await new IloRESTAPI(systemName).RunIloRequest(json, "C");
                if (string.IsNullOrEmpty(json_response))
                {
                    throw new ArgumentException("Boot operation failed.");
                }

                bootdevices = await GetBootconfigfromDB(systemName, system_id, json_response, username);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; its only effect is to select the error event in
                // the finally block.
                hasError = true;
            }
            finally
            {
                // The event id chooses which master event text is sent, e.g. a failed fetch uses
                // BootError and its event_desc.
                int eventId = hasError ? (int)Events.BootError : (int)Events.BootSuccess;
                // The system row supplies the IP address that the client resource update and the
                // client message use to identify the machine.
                tblsystems system = await context.GetSystemDetailsBasedOnSystemName(systemName);

                var _event = await context.GetMasterEvent(eventId);
                string eventName = _event.event_desc;

                // Update ClientResource
                string updatedResource = await utilitiesRepository.updateClientResources(session_id, "BootConfig", system.ip_address);

                // When the resource update reports "refresh" and the session is already
                // authenticated for this address, the client is not messaged at all.
                if (updatedResource == "refresh" && utilitiesRepository.IsAlreadyAuthenticated(system.ip_address, session_id))
                {
                }
                else
                {
                    // Success uses the event's additional_details text, and an error uses its
                    // event_desc.
                    message = (hasError) ? eventName : _event.additional_details;
                    // An error whose description is exactly "Failure" becomes a fixed not-found
                    // text. Every other message has "XXXX" replaced with the system name, e.g.
                    // "XXXX booted" for host "srv1" becomes "srv1 booted".
                    message = (hasError && message == "Failure") ?  "Boot Device not found. " : message.Replace("XXXX",systemName);

                    // Only the connection whose id was passed in receives this payload; other
                    // clients in the group are not notified here.
                    await _hubContext.Clients.Client(connection_id).GetMessage(new
                    {
                        method = "BootConfig",
                        user_id = username,
                        system_name = system.ip_address,
                        message = message,
                        event_id = eventId
                    });
                }
            }

            return bootdevices;
        }

        /// <summary>
        /// Parses the controller's JSON, checks it for host errors and deserializes the whole
        /// object into one BootConfigurationMember. The system id and user id parameters are not
        /// read. Any parse or host error surfaces as an ArgumentException with a generic message.
        /// </summary>
        public async Task<List<BootConfigurationMember>> GetBootconfigfromDB(string system_name,int system_id,string json_response, string user_id)
        {
            ValidCredential validCredential = new ValidCredential();
            string message = string.Empty;
           
            List<BootConfigurationMember> bt = new List<BootConfigurationMember>();
            try
            {
                JObject jsonResponse = JObject.Parse(json_response);
                try
                {
                    // A host error reported inside the response is replaced by the generic failure
                    // exception, so its own message is not kept.
                    Global.CheckHostError(jsonResponse, system_name);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Boot operation failed.");
                }

                JArray bootja = (JArray)jsonResponse["BootDevices"];
                // The parsed object is serialized again so that the full response, not just the
                // boot devices array, is mapped onto the member type.
                string bootconfigres = JsonConvert.SerializeObject(jsonResponse);
                try
                {
                    bt.Add(JsonConvert.DeserializeObject<BootConfigurationMember>(bootconfigres));
                }
                catch(Exception ex)
                {
                    // Only conversion errors are rethrown, and the outer catch turns them into the
                    // generic failure. Other deserialization errors are swallowed, and the method
                    // then returns an empty list.
                    if (ex.Message.Contains("Error converting value"))
                    {
                        throw new Exception("Valid Boot devices not found");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Boot operation failed.");
            }

            return bt;
        }
        #endregion

        #region SET Boot CONFIGURATION
        /// <summary>
        /// Applies the requested boot change and returns an empty list on success, or a list
        /// holding one CommandError whose message is the exception text. The current configuration
        /// is fetched first, so bt[0] assumes that fetch worked; if it returned an empty list,
        /// indexing it throws and that exception's message becomes the returned error.
        /// </summary>
        public async Task<List<CommandError>> ChangeBootConfig(string systemName, int targetid, int selectedInstance, string[] bootorder, bool isDefaultconfiguration, bool isNextConfiguration, bool IsNextSingleConfiguration, string username, string session_id, string group_name, string connection_id)
        {
            CommandError error = new CommandError();
            List<CommandError> errorresult = new List<CommandError>();

            bool hasError = false;
            string errormessage = string.Empty;
            bool isBootSet = false;
            string message = string.Empty;

            ValidCredential validCredential = new ValidCredential();
            ValidCredential systemCred;
            string systemstate = string.Empty;
            string bootmode = string.Empty;
            bool iscurrent = false;
            System.TimeSpan duration;
            int systemid = 0;
            string jsonresponse = string.Empty;
            tblsystems system;
            string ttype_name = string.Empty;
            string accType = string.Empty;
            int pid = 0;

            try
            {
                // Get System All Informations
                validCredential = await context.GetSingleSystem(systemName);
                // Same connection state gate as in GetBootConfig, checked again before any change
                // is attempted.
                if (validCredential.connectionstate == "failed" || validCredential.connectionstate == "warning")
                {
                    throw new ArgumentException("Boot operation failed");
                }
                // Get System ID
                systemid = await context.GetSystemID(targetid, systemName);

                // Get Boot Configuration
                List<BootConfigurationMember> bt = await GetBootConfig(systemName, targetid, username, session_id, group_name, connection_id);

                // The device names accepted as boot targets. Their order also fixes which
                // hexadecimal code each name gets in the bootmenu command further down.
                string[] bootarray = new string[] { "BiosSetup", "F11BootMenu", "HttpBoot", "None", "NotBooted", "Pxe", "UefiBootMenu", "UefiHttp", "UefiShell", "uefiTarget", "Usb", "UsbBoot", "CD", "Floppy", "Hdd", "BiosCd", "UsbCd" };

                // For Change Boot configuration  
                if (bt != null)
                {
                    // The current-boot choice with defaults requested clears both override flags
                    // and sends an empty boot order.
                    if (selectedInstance == (int)CommonEnum.SetBootConfig.CurrentBoot && isDefaultconfiguration == true)
                    {
                        // Reading the first trusted module throws if that list is empty, which
                        // ends the change with that exception's message.
                        string tpmstate = bt[0].TrustedModules[0].Status.State;
                        string tpmInterface = bt[0].TrustedModules[0].InterfaceType;
                        jsonresponse = "\"CurrentBootSourceOverrideEnabled\":\"Disabled\",\"BootSourceOverrideEnabled\":\"Disabled\",\"BootOrder\":[]";
                    }
                    else if (selectedInstance == (int)CommonEnum.SetBootConfig.CurrentBoot)
                    {
                        string tpmstate = bt[0].TrustedModules[0].Status.State;
                        string tpmInterface = bt[0].TrustedModules[0].InterfaceType;
                        string currbootmode = bt[0].BootSourceOverrideMode;
                        jsonresponse = "";

                        if (isDefaultconfiguration == false)
                        {
                            // In this branch the caller passes all devices comma-joined in the
                            // first element, e.g. "Pxe,Hdd" becomes ["Pxe","Hdd"].
                            bootorder = bootorder[0].Split(new char[] { ',' });

                            // A single "BiosCd" is replaced by the UEFI-supported targets that
                            // appear in the accepted list, and a single "CD" by the
                            // legacy-supported ones. The match is case-sensitive, so "UsbCd" takes
                            // neither path.
                            if (bootorder.Count() == 1 && bootorder.Any(x => x.Contains("BiosCd")) == true)
                            {
                                bootorder = bt[0].UefiTargetBootSourceOverrideSupported.Where(x => bootarray.Contains(x)).ToArray();
                            }
                            else if (bootorder.Count() == 1 && bootorder.Any(x => x.Contains("CD")) == true)
                            {
                                bootorder = bt[0].BootSourceOverrideSupported.Where(x => bootarray.Contains(x)).ToArray();
                            }
                            else
                            {
                                // With "NotBooted" present, all accepted names are kept in order;
                                // otherwise only the first requested device is kept, e.g.
                                // ["Pxe","Hdd"] becomes ["Pxe"].
                                if (bootorder.Contains("NotBooted"))
                                {
                                    bootorder = bootorder.Where(x => bootarray.Contains(x)).ToArray();
                                }
                                else
                                {
                                    bootorder = new string[] { bootorder[0] };
                                }                                
                            }
                            // The override target is a single device: the first that is left.
                            var orders = bootorder[0];

                            // Without the next-configuration flag only the target is set and the
                            // override mode stays as it is on the controller.
                            if (isNextConfiguration == false)
                            {
                                jsonresponse = "\"BootSourceOverrideTarget\":" + "\"" + orders + "\"" + "";
                            }
                            else if (isNextConfiguration == true)
                            {

                                // The single-configuration flag selects "Continuous" for both
                                // override fields, and its absence selects "Once".
                                if (IsNextSingleConfiguration == true)
                                {
                                    jsonresponse = "\"CurrentBootSourceOverrideEnabled\":\"Continuous\",\"BootSourceOverrideEnabled\":\"Continuous\",\"BootSourceOverrideTarget\":" + "\"" + orders + "\"" + "";
                                }
                                else
                                {
                                    jsonresponse = "\"CurrentBootSourceOverrideEnabled\":\"Once\",\"BootSourceOverrideEnabled\":\"Once\",\"BootSourceOverrideTarget\":" + "\"" + orders + "\"" + "";
                                }
                            }
                        }
                        else if (isDefaultconfiguration == true)
                        {
                            // The default configuration disables both overrides and names "Hdd" as
                            // the target.
                            if (tpmstate == "Disabled" || tpmInterface == "None")
                            {
                                jsonresponse = "\"BootSourceOverrideEnabled\":\"Disabled\",\"CurrentBootSourceOverrideEnabled\":\"Disabled\",\"BootSourceOverrideTarget\":\"Hdd\"";
                            }
                            else
                            {
                                jsonresponse = "\"BootSourceOverrideEnabled\":\"Disabled\",\"CurrentBootSourceOverrideEnabled\":\"Disabled\",\"BootSourceOverrideTarget\":\"Hdd\"";
                            }
                        }
                    }
                }
                // For Execute BIOS Boot configuration
                if (selectedInstance == (int)CommonEnum.SetBootConfig.ProvisionBootmenu && isDefaultconfiguration == false)
                {
                    string json = string.Empty;
                    string[] bootsplitresult = bootorder;
                    string bootType = string.Empty;
                    // A single device maps to a four-digit hex code equal to its 1-based position
                    // in the accepted list, e.g. "Pxe" is sixth and gives "set bootmenu 0x0006".
                    // An unknown name leaves the code empty.
                    if (bootorder.Length == 1)
                    {
                        foreach (string device in bootarray)
                        {
                            if (bootsplitresult.Contains(device))
                            {
                                if (device == "BiosSetup")
                                {
                                    bootType = "0x0001";
                                }
                                else if (device == "F11BootMenu")
                                {
                                    bootType = "0x0002";
                                }
                                else if (device == "HttpBoot")
                                {
                                    bootType = "0x0003";
                                }
                                else if (device == "None")
                                {
                                    bootType = "0x0004";
                                }
                                else if (device == "NotBooted")
                                {
                                    bootType = "0x0005";
                                }
                                else if (device == "Pxe")
                                {
                                    bootType = "0x0006";
                                }
                                else if (device == "UefiBootMenu")
                                {
                                    bootType = "0x0007";
                                }
                                else if (device == "UefiHttp")
                                {
                                    bootType = "0x0008";
                                }
                                else if (device == "UefiShell")
                                {
                                    bootType = "0x0009";
                                }
                                else if (device == "uefiTarget")
                                {
                                    bootType = "0x000a";
                                }
                                else if (device == "Usb")
                                {
                                    bootType = "0x000b";
                                }
                                else if (device == "UsbBoot")
                                {
                                    bootType = "0x000c";
                                }
                                else if (device == "CD")
                                {
                                    bootType = "0x000d";
                                }
                                else if (device == "Floppy")
                                {
                                    bootType = "0x000e";
                                }
                                else if (device == "Hdd")
                                {
                                    bootType = "0x000f";
                                }
                                else if (device == "BiosCd")
                                {
                                    bootType = "0x0010";
                                }
                                else if (device == "UsbCd")
                                {
                                    bootType = "0x0011";
                                }
                            }
                        }
                        json = "set bootmenu " + bootType + "";
                        jsonresponse = await new IloRESTAPI(systemName).RunIloRequest(json, "cpqlocfg");

                        // An empty reply means the command did not complete, and a reply
                        // containing the rejection text means the value was not accepted.
                        if (jsonresponse == "")
                        {
                            throw new ArgumentException("Boot operation failed.");
                        }

                        if (jsonresponse.Contains("Unable to set bootmenu") == true)
                        {
                            throw new ArgumentException("Value not correct in BIOS");
                        }
                    }
                    else
                    {
                        // In this branch bootType is still empty, so the command begins "set
                        // bootorder ,".
                        json = "set bootorder " + bootType + "";
                        json = json + ",";
                        if (bootorder.Length > 1)
                        {
                            // Every requested device must be an accepted name before anything is
                            // sent.
                            if (bootorder.Any(x => !bootarray.Contains(x)))
                            {
                                throw new ArgumentException("Value not correct in BIOS");
                            }
                            // The first entries are joined and the last one is appended after a
                            // comma, e.g. ["Hdd","Pxe","Usb"] gives "set bootorder ,Hdd,Pxe,Usb".
                            string[] combine = bootorder.Take(bootorder.Length - 1).ToArray();
                            // Convert the string[] to a single string with comma-separated values
                            string connectedString = string.Join(",", combine);
                            json = json + connectedString;
                            // Append the last string to the JSON string
                            json = json + "," + bootorder[bootorder.Length - 1] + "";
                            jsonresponse = await new IloRESTAPI(systemName).RunIloRequest(json, "cpqlocfg");

                            if (jsonresponse == "")
                            {
                                throw new ArgumentException("Boot operation failed.");
                            }

                            if (jsonresponse.Contains("Unable to set bootorder") == true)
                            {
                                throw new ArgumentException("Value not correct in BIOS");
                            }
                        }
                    }
                }

                // For the one-time-boot choice the devices arrive as separate elements and are not
                // split on commas here.
                if (selectedInstance == (int)CommonEnum.SetBootConfig.Onetimeboot && isDefaultconfiguration == false)
                {
                    jsonresponse = "";
                    // This keeps the array as passed in, so the length test below still sees the
                    // caller's count after bootorder is reassigned.
                    string[] bootsplitresult = bootorder;
                    string bootTypeprv = string.Empty;

                    // A single "uefiTarget" is replaced by the UEFI-supported targets that appear
                    // in the accepted list, so its first entry becomes the target.
                    if (bootorder.Length == 1 && bootorder.Contains("uefiTarget") == true)
                    {
                        if (bootorder.Contains("NotBooted"))
                        {
                            bootorder = bootorder.Where(x => bootarray.Contains(x)).ToArray();
                        }
                        else
                        {
                            bootorder = bt[0].UefiTargetBootSourceOverrideSupported.Where(x => bootarray.Contains(x)).ToArray();
                        }
                    }
                    else if (bootorder.Length == 1 && (bootorder.Contains("BiosCd") || bootorder.Contains("Hdd")) == true)
                    {
                        if (bootorder.Contains("NotBooted"))
                        {
                            bootorder = bootorder.Where(x => bootarray.Contains(x)).ToArray();
                        }
                        else
                        {
                            bootorder = bt[0].BootSourceOverrideSupported.Where(x => bootarray.Contains(x)).ToArray();
                        }
                    }
                    else
                    {
                        if (bootorder.Contains("NotBooted"))
                        {
                            bootorder = bootorder.Where(x => bootarray.Contains(x)).ToArray();
                        }
                        else
                        {
                            bootorder = new string[] { bootorder[0] };
                        }                       
                    }
            
                    // The target fragment is built only when the caller passed exactly one device,
                    // and an empty target list here would throw on the index.
                    if (bootsplitresult.Count() == 1)
                    {
                        jsonresponse = "";
                        jsonresponse = "\"BootSourceOverrideTarget\":" + "\"" + bootorder[0] + "\"";
                    }
                }

                // The next-boot default clears bootNext, attempts the order once and exits on a
                // failed attempt; it goes out through the shared send step below.
                if (selectedInstance == (int)CommonEnum.SetBootConfig.NextbootDefault)
                {
                    jsonresponse = "";
                    jsonresponse = "\"bootNext\":\"None\",\"bootOrderPolicy\":\"AttemptOnce\",\"exitOnFailedAttempt\":\"True\"";

                }

                // The current-boot, one-time-boot and next-boot-default choices send the settings
                // built above to the controller.
                if (selectedInstance != (int)CommonEnum.SetBootConfig.ProvisionBootmenu && jsonresponse != "")
                {
                    // The accumulated fields are wrapped in braces to form one JSON object; for
                    // instance, a one-time "Pxe" sends {"BootSourceOverrideTarget":"Pxe"}.
                    jsonresponse = await new IloRESTAPI(systemName).RunIloRequest("{" + jsonresponse + "}", "C");
                    // Any reply containing "Unable to set" is reported as a value the BIOS
                    // rejected.
                    if (jsonresponse.Contains("Unable to set") == true)
                    {
                        throw new ArgumentException("Value not correct in BIOS");
                    }
                }

                if (bootmode == "LEGACY BIOS MODE" && selectedInstance == (int)CommonEnum.SetBootConfig.NextbootDefault)
                {

                    jsonresponse = "";
                    jsonresponse = "\"bootNext\":\"None\",\"bootOrderPolicy\":\"AttemptOnce\",\"exitOnFailedAttempt\":\"True\"";

                    // A missing or empty legacy boot order is rejected.
                    if (bt[0].Oem.Hp.LegacyBootOrder == null || bt[0].Oem.Hp.LegacyBootOrder.Count == 0)
                    {
                        throw new ArgumentException("Value not correct in BIOS");
                    }
                    else
                    {
                        // The order is rejected once every entry counted so far is zero, which
                        // happens when all entries are zero, e.g. [0,0,0] but not [0,2,0].
                        int entryCount = bt[0].Oem.Hp.LegacyBootOrder.Count;
                        int zeroCount = 0;
                        foreach (var entry in bt[0].Oem.Hp.LegacyBootOrder)
                        {
                            if (entry == 0)
                            {
                                zeroCount = zeroCount + 1;
                            }
                            if (zeroCount == entryCount)
                            {
                                throw new ArgumentException("Value not correct in BIOS");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A new list replaces any earlier one so the result holds exactly one error
                // carrying the exception's message.
                errorresult = new List<CommandError>();
                error.message = ex.Message;
                errorresult.Add(error);
            }
            return errorresult;
        }
        #endregion
    }
}
