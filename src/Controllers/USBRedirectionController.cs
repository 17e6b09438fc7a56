/*
 * Exposes authenticated HTTP endpoints that take JSON request bodies and route parameters, turn
 * them into typed arguments, and pass them to the USB redirection and utilities repositories.
 * Every action except the last two rejects callers whose first role claim is not "Standard User".
 * Two actions read JSON fields one by one: a missing key becomes null or 0, and a present key is
 * converted. The handshake and waiting-lobby GET actions need no body and return the repository
 * result as JSON.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Security.Claims;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// Class-level [Authorize] means every action needs an authenticated caller. The role checks
    /// inside the first four actions narrow access further.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class USBRedirectionController : ControllerBase
    {
        /// <summary>
        /// Both repositories come from dependency injection and are the only collaborators. The
        /// controller holds no per-request state of its own.
        /// </summary>
        private readonly IUSBRedirectionRepository usbredirectionRepository;
        private readonly IUtilitiesRepository utilitiesRepository;
        public string ClientIPAddr { get; private set; }
        /// <summary>
        /// Constructor of USBRedirection Controller
        /// </summary>
        /// <param name="_usbredirectionRepository"></param>
        /// <param name="_utilitiesRepository"></param>
        public USBRedirectionController(IUSBRedirectionRepository _usbredirectionRepository, IUtilitiesRepository _utilitiesRepository)
        {
            usbredirectionRepository = _usbredirectionRepository;
            utilitiesRepository = _utilitiesRepository;
        }

        /// <summary>
        /// Get USB Devices Using Thick Client Front-End
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("usbredirection")]
        public async Task<IActionResult> GetUSBRedirection([FromBody] object input)
        {
            // Only the first role claim is checked. With role "Administrator" the request throws,
            // with "Standard User" it continues, and an identity with no role claim passes the
            // check.
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            // A null body is refused before parsing. Here it throws AccessViolationException,
            // while the other body-taking actions throw ArgumentException.
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }

            // The body object is turned back into JSON text and parsed. A body whose top level is
            // not a JSON object makes JObject.Parse throw.
            var intermediateObject = JObject.Parse(input.ToString());

            // Each lookup gives null when the key is absent. The JValue cast throws if the key
            // holds an object or array instead of a scalar.
            JValue hostname = (JValue)intermediateObject["hostname"];
            JValue target_id = (JValue)intermediateObject["target_id"];
            JValue username = (JValue)intermediateObject["username"];
            JValue session_id = (JValue)intermediateObject["session_id"];
            JValue group_name = (JValue)intermediateObject["group_name"];
            JValue connection_id = (JValue)intermediateObject["connection_id"];

            // These defaults are what the repository receives for any absent key: null for the
            // strings and 0 for target_id.
            string? pv_hostname = null;
            int pn_target_id = 0;
            string? pv_username = null;
            string? pv_session_id = null;
            string? pv_group_name = null;
            string? pv_connection_id = null;

            // A key present with JSON null holds a JValue whose Value is null, so Convert.ToString
            // gives an empty string rather than null.
            if (hostname != null)
                pv_hostname = Convert.ToString(hostname.Value);

            // Both JSON 42 and string "42" become 42, and JSON null becomes 0. A non-numeric
            // string throws FormatException, and a number beyond the int range throws
            // OverflowException.
            if (target_id != null)
                pn_target_id = Convert.ToInt32(target_id.Value);
           
            if (username != null)
            {
                pv_username = Convert.ToString(username.Value);
            }
            if (session_id != null)
                pv_session_id = Convert.ToString(session_id.Value);

            if (group_name != null)
                pv_group_name = Convert.ToString(group_name.Value);

            if (connection_id != null)
                pv_connection_id = Convert.ToString(connection_id.Value);

            // The six values are passed in the same order they were read.
            List<USBRedirectionMember> usbredirection = await usbredirectionRepository.GetUSBRedirection(pv_hostname,
                pn_target_id, pv_username, pv_session_id, pv_group_name, pv_connection_id);

            return Ok(usbredirection);
        }

        [HttpPost("usbredirectionfromdb")]
        public async Task<IActionResult> GetUSBredirectionfromDB([FromBody] object data)
        {
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            // Unlike GetUSBRedirection, a null body here throws ArgumentException.
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            var intermediateObject = JObject.Parse(data.ToString());

            // Unlike the other body-taking actions, these four reads have no null checks, so the
            // body is expected to carry every key. Value<int> converts system_id, so a string "7"
            // also yields 7.
            string? system_name = ((JValue)intermediateObject["system_name"]).Value<string>();
            int system_id = ((JValue)intermediateObject["system_id"]).Value<int>();
            string? user_id = ((JValue)intermediateObject["user_id"]).Value<string>();
            string? json_response = ((JValue)intermediateObject["json_response"]).Value<string>();

            // Argument order differs from the read order: json_response is passed before user_id.
            List<USBRedirectionMember> usbredirection = await usbredirectionRepository.GetUSBredirectionfromDB(system_name, system_id, json_response, user_id);

            return Ok(usbredirection);
        }

        /// <summary>
        /// Get Software file from Database
        /// </summary>
        /// <returns></returns>
        [HttpGet("getsoftwarefiles")]
        public async Task<IActionResult> GetSoftwareFiles()
        {
            // Same first-role-claim check as the POST actions. This action takes no input and only
            // lists the software files from the utilities repository.
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            // The list is returned as is, so an empty list produces an empty JSON array.
            List<Imagefiledata> softwarefiles = await utilitiesRepository.GetSoftwareFiles();

            return Ok(softwarefiles);
        }

        /// <summary>
        /// Get Connect/Disconnect Message
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost("connectdisconnect")]
        public async Task<IActionResult> ConnectDisconnect([FromBody] object data)
        {
            // Same role check as the other actions: only a missing role claim or "Standard User"
            // gets through.
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            var intermediateObject = JObject.Parse(data.ToString());

            // Key names such as "instencenumber" must match the JSON sent by clients exactly,
            // because lookups are case-sensitive.
            JValue systemname = (JValue)intermediateObject["systemname"];
            JValue target_id = (JValue)intermediateObject["target_id"];
            JValue url = (JValue)intermediateObject["url"];
            JValue action = (JValue)intermediateObject["action"];
            JValue instencenumber = (JValue)intermediateObject["instencenumber"];
            JValue username = (JValue)intermediateObject["username"];
            JValue session_id = (JValue)intermediateObject["session_id"];
            JValue group_name = (JValue)intermediateObject["group_name"];
            JValue connection_id = (JValue)intermediateObject["connection_id"];

            string? pv_systemname = null;
            int pn_target_id = 0;
            string? pv_url = null;
            string? pv_action = null;
            int pn_instencenumber = 0;
            string? pv_username = null;
            string? pv_session_id = null;
            string? pv_group_name = null;
            string? pv_connection_id = null;

            if (systemname != null)
                pv_systemname = Convert.ToString(systemname.Value);

            if (target_id != null)
                pn_target_id = Convert.ToInt32(target_id.Value);
            if (url != null)
                pv_url = Convert.ToString(url.Value);

            if (action != null)
                pv_action = Convert.ToString(action.Value);

            // Same int conversion rules as target_id: an absent key leaves 0, and JSON null also
            // gives 0.
            if (instencenumber != null)
                pn_instencenumber = Convert.ToInt32(instencenumber.Value);

            if (username != null)
                pv_username = Convert.ToString(username.Value);

            if (session_id != null)
                pv_session_id = Convert.ToString(session_id.Value);

            if (group_name != null)
                pv_group_name = Convert.ToString(group_name.Value);

            if (connection_id != null)
                pv_connection_id = Convert.ToString(connection_id.Value);
            // The nine values go to the repository in read order. Its CommandError result, which
            // may be null, is handed straight to Ok.
            CommandError? usbredirection = await usbredirectionRepository.ConnectDisconnect(pv_systemname, pn_target_id, pv_url,
            pv_action, pn_instencenumber, pv_username, pv_session_id, pv_group_name, pv_connection_id);

            return Ok(usbredirection);
        }

        /// <summary>
        /// Listening from back-end to clients for Connect/Disconnect and also for Status
        /// </summary>
        /// <param name="process_id"></param>
        /// <param name="browser_session_id"></param>
        /// <param name="system_id"></param>
        /// <returns></returns>
        [HttpGet("handshake/{process_id}/{browser_session_id}/{system_id}")]
        public async Task<IActionResult> Updatestatus(int process_id, string browser_session_id, int system_id)
        {
            // This action has no role check, only the class-level authentication. Under
            // [ApiController], a non-integer process_id or system_id segment fails model binding
            // and returns 400 before this line runs.
            var response = await utilitiesRepository.Updatestatus(process_id, browser_session_id, system_id);

            return new JsonResult(response);
        }

        /// <summary>
        /// Waiting in Browsers using long polling to get the connect/disconnect message
        /// </summary>
        /// <param name="process_id"></param>
        /// <param name="browser_session_id"></param>
        /// <param name="system_id"></param>
        /// <returns></returns>
        [HttpGet("waitinglobby/{process_id}/{browser_session_id}/{system_id}")]
        public async Task<IActionResult> Waiting(int process_id, string browser_session_id, int system_id)
        {
            // The call is awaited without a timeout here, so any wait for a connect or disconnect
            // message depends on the repository's Waiting method. Its result is returned as JSON.
            var response = await utilitiesRepository.Waiting(process_id, browser_session_id, system_id);
            return new JsonResult(response);
        }
    }
}
