/*
 * Carries the reply to a console session request, with error fields, acms connection settings,
 * outcome messages and the data of a boot-to-text session. The long constructor builds the
 * session: it takes the agent's replies as raw JSON strings and parses each into a JToken, so
 * whatever object or array shape arrives is kept as a JSON tree. It also gathers the console
 * buttons into one name-to-flag dictionary. The parameterless constructor leaves those fields
 * unset for replies that fill only outcome or connection fields. Every response, whichever
 * constructor made it, starts with a FirmwareCollection and a BootConfigDetails already created.
 */
using MelsaNix.Service;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Models
{
    public class DashResponse
    {
        /// <summary>
        /// Leaves every property at its default except firmwarecollection and keyboard_and_mouse,
        /// which their initializers create.
        /// </summary>
        public DashResponse()
        {
        }

        /// <summary>
        /// A boot-to-text session: the image, the agent's replies about the system, the console
        /// buttons it offers and what the system supports.
        /// </summary>
        public DashResponse(string url, string firmware, string usbRedirection, string externalNic, string externalFcPort, string internalFcPort, string bootConfigStatus,
            ContinueTextRedirectionResponse continueTextRedirection, string textRedirection, string functionStatus, string username,
            bool on, bool onoff, bool start, bool stop, bool upgrade, bool update, bool declassify, bool locate, bool clearcontact, bool clearsn, bool testalert, bool iclmgmt, bool delterm, bool restart,
            bool support_kvm_ilo5_bootconfig, bool tce_support_prof, bool irc_support_prof, bool enable_time_out, bool time_out_in_minutes)
        {
            this.url = url;
            // Each reply must be a JSON string; a malformed one makes JToken.Parse throw, so the
            // constructor fails and no response is built.
            this.firmware = JToken.Parse(firmware);
            usbredirection = JToken.Parse(usbRedirection);
            externalnic = JToken.Parse(externalNic);
            externalfcport = JToken.Parse(externalFcPort);
            internalfcport = JToken.Parse(internalFcPort);
            bootconfigstatus = JToken.Parse(bootConfigStatus);
            // Already a typed object, so it is stored as given, without parsing.
            continuetextredirection = continueTextRedirection;
            textredirection = JToken.Parse(textRedirection);
            functionstatus = JToken.Parse(functionStatus);
            this.username = username;
            // Keys the fourteen button flags by fixed names; for example stop true and restart
            // false give ["stop"] = true and ["restart"] = false. The keys are distinct, so no
            // entry overwrites another.
            buttons = new Dictionary<string, bool>
            {
                ["on"] = on, ["onoff"] = onoff, ["start"] = start, ["stop"] = stop, ["upgrade"] = upgrade, ["update"] = update, ["declassify"] = declassify,
                ["locate"] = locate, ["clearcontact"] = clearcontact, ["clearsn"] = clearsn, ["testalert"] = testalert, ["iclmgmt"] = iclmgmt, ["delterm"] = delterm, ["restart"] = restart,
            };
            // The support and time-out flags are copied exactly as passed.
            this.support_kvm_ilo5_bootconfig = support_kvm_ilo5_bootconfig;
            this.tce_support_prof = tce_support_prof;
            this.irc_support_prof = irc_support_prof;
            this.enable_time_out = enable_time_out;
            this.time_out_in_minutes = time_out_in_minutes;
        }

        public int errorCode { get; set; }
        public string? errorMessage { get; set; }
        public string? verboseMessage { get; set; }
        public string? viewer { get; set; }
        /// <summary>
        /// Connection settings for the acms server: its address and port and the key, certificate
        /// and CA file names.
        /// </summary>
        public string? acmsServer { get; set; }
        public string? acmsPort { get; set; }
        public string? acmsKeyFileName { get; set; }
        public string? acmsCertFileName { get; set; }
        public string? acmsCAFileName { get; set; }
        public string? hostName { get; set; }
        public string? message { get; set; }
        public string? otherTypeDescription { get; set; }
        public string? password { get; set; }
        public string? port { get; set; }
        public string? protocol { get; set; }
        public string? username { get; set; }

        /// <summary>
        /// The HTTP status name of the outcome, "Success" or "Failed", and what the console and the
        /// system are told.
        /// </summary>
        public string? code { get; set; }
        public string? status { get; set; }
        public string? consoleMessage { get; set; }
        public string? targetMessage { get; set; }

        public string? url { get; set; }
        public JToken? firmware { get; set; }
        public JToken? usbredirection { get; set; }
        public JToken? externalnic { get; set; }
        public JToken? externalfcport { get; set; }
        public JToken? internalfcport { get; set; }
        public JToken? bootconfigstatus { get; set; }
        public ContinueTextRedirectionResponse? continuetextredirection { get; set; }
        public JToken? textredirection { get; set; }
        public JToken? functionstatus { get; set; }
        public Dictionary<string, bool>? buttons { get; set; }
        public bool support_kvm_ilo5_bootconfig { get; set; }
        public bool tce_support_prof { get; set; }
        public bool irc_support_prof { get; set; }
        public bool enable_time_out { get; set; }
        public bool time_out_in_minutes { get; set; }

        /// <summary>
        /// The kind of management controller of the system, one of firmwarecollection's.
        /// </summary>
        public string? bmo_type { get; set; }
        /// <summary>
        /// Created with each response, so it is not null unless reassigned; its defaults hold the
        /// two controller labels.
        /// </summary>
        public FirmwareCollection firmwarecollection { get; set; } = new();
        public BootConfigDetails keyboard_and_mouse { get; set; } = new();
        public string? functionenable { get; set; }
    }

    /// <summary>
    /// The kinds of management controller: a system's own (iLO) or its enclosure's Onboard
    /// Administrator.
    /// </summary>
    public class FirmwareCollection
    {
        /// <summary>
        /// Defaults "iLO" and "OA"; every new FirmwareCollection starts with these two values.
        /// </summary>
        public string hp_iLo { get; set; } = "iLO";
        public string Hp_Oa { get; set; } = "OA";
    }
}
