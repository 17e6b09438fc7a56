/*
 * Exposes authenticated endpoints under api/BootToBIOS. Four POST actions parse a JSON body and
 * forward named fields to the injected IBootToBIOSRepository, and two GET actions pass route
 * values to IUtilitiesRepository. The POST actions share one pattern: a role gate on the first
 * Role claim, a null check on the body, re-parsing of the body text as a JObject, then field
 * reads. boottobios and boottobiosconnectdisconnect read fields with null checks and defaults,
 * while boottobiosfromdb and ipinterface require every field they read. The GET actions handshake
 * and waitinglobby skip the role gate and the body and return the repository result as JSON.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// Routes resolve to api/BootToBIOS/... Authorize covers every action, including the two GET
    /// actions that have no role check of their own.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class BootToBIOSController : ControllerBase
    {
        public string ClientIPAddr { get; private set; }
        /// <summary>
        /// Serves the four POST actions. utilitiesRepository is called only by handshake and
        /// waitinglobby.
        /// </summary>
        private readonly IBootToBIOSRepository bootToBIOSRepository;
        private readonly IUtilitiesRepository utilitiesRepository;
        public BootToBIOSController(IBootToBIOSRepository _bootToBIOSRepository, IUtilitiesRepository _utilitiesRepository)
        {
            bootToBIOSRepository = _bootToBIOSRepository;
            utilitiesRepository = _utilitiesRepository;
        }
        [HttpPost("boottobios")]
        public async Task<IActionResult> GetBootToBIOS(object input)
        {
            var identity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;
            if (identity != null)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == System.Security.Claims.ClaimTypes.Role).FirstOrDefault();
                // Only the first Role claim counts. Any value other than "Standard User" is
                // refused, and a caller without a role claim passes.
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }

            // The untyped body is converted to text and parsed again, so it must be a JSON object
            // or parsing throws.
            var inputs = JObject.Parse(input.ToString());

            // Missing keys come back as null and leave the defaults below unchanged. For example,
            // a body of {"hostname":"h1"} reaches the repository with target id 0 and every other
            // value null.
            var hostname = (JValue)inputs["hostname"];
            var targetId = (JValue)inputs["target_id"];
            var username = (JValue)inputs["username"];
            var sessionId = (JValue)inputs["session_id"];
            var groupName = (JValue)inputs["group_name"];
            var connectionId = (JValue)inputs["connection_id"];

            string? hostName = null;
            int Targetid = 0;
            string? userName = null;
            string? sessionid = null;
            string? groupname = null;
            string? connectionid = null;

            if (hostname != null)
            {
                hostName = Convert.ToString(hostname.Value);
            }
            if (targetId != null)
            {
                // Accepts a JSON number or a numeric string. A value beyond the int range throws
                // OverflowException.
                Targetid = Convert.ToInt32(targetId.Value);
            }
            if (username != null)
            {
                userName = Convert.ToString(username.Value);
            }
            if (sessionId != null)
            {
                sessionid = Convert.ToString(sessionId.Value);
            }
            if (groupName != null)
            {
                groupname = Convert.ToString(groupName.Value);
            }
            if (connectionId != null)
            {
                connectionid = Convert.ToString(connectionId.Value);
            }


            var output = await bootToBIOSRepository.GetBootToBIOS(hostName, Targetid, userName, sessionid, groupname, connectionid);
            return Ok(output);
        }

        [HttpPost("boottobiosfromdb")]
        public async Task<IActionResult> GetBootToBIOSfromDB(object data)
        {
            var identity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;
            if (identity != null)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == System.Security.Claims.ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }


            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            var inputs = JObject.Parse(data.ToString());

            var system_name = (JValue)inputs["system_name"];
            var system_id = (JValue)inputs["system_id"];
            var user_id = (JValue)inputs["user_id"];
            var json_response = (JValue)inputs["json_response"];

            // There are no null checks before these typed reads, so system_name, system_id,
            // user_id and json_response are all required.
            string systemname = system_name.Value<string>();
            int systemid = system_id.Value<int>();
            string userId = user_id.Value<string>();
            string json_Response = json_response.Value<string>();
            // json_Response is passed before userId, the reverse of the order in which they are
            // read.
            var output = await bootToBIOSRepository.GetBootToBIOSfromDB(systemname, systemid, json_Response, userId);
            return Ok(output);
        }

        [HttpPost("ipinterface")]
        public async Task<IActionResult> GetBootToBIOSIPinterface(object data)
        {
            var identity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;
            if (identity != null)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == System.Security.Claims.ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            var inputs = JObject.Parse(data.ToString());

            // Reads through Value<T> directly with no casts or null checks, so hostname, target_id
            // and username must all be present. This action reads no session, group or connection
            // id.
            var hostname = inputs["hostname"].Value<string>();
            var target_id = inputs["target_id"].Value<int>();
            var userName = inputs["username"].Value<string>();

            var output = await bootToBIOSRepository.GetBootToBIOSIPinterface(hostname, target_id, userName);
            return Ok(output);
        }
        [HttpPost("boottobiosconnectdisconnect")]
        public async Task<IActionResult> BootToBIOSConnectDisconnect(object data)
        {
            var identity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;
            if (identity != null)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == System.Security.Claims.ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            var inputs = JObject.Parse(data.ToString());

            var hostname = (JValue)inputs["hostname"];
            var targetId = (JValue)inputs["target_id"];
            // action and instencenumber are read only by this endpoint. The other six fields
            // follow the same null-checked pattern as boottobios.
            var action = (JValue)inputs["action"];
            var instencenumber = (JValue)inputs["instencenumber"];
            var username = (JValue)inputs["username"];
            var sessionId = (JValue)inputs["session_id"];
            var groupName = (JValue)inputs["group_name"];
            var connectionId = (JValue)inputs["connection_id"];

            string? hostName = null;
            int targetid = 0;
            string? Action = null;
            int InstenceNumber = 0;
            string? userName = null;
            string? sessionid = null;
            string? groupname = null;
            string? connectionid = null;

            if (hostname != null)
            {
                hostName = Convert.ToString(hostname.Value);
            }

            if (targetId != null)
            {
                targetid = Convert.ToInt32(targetId.Value);
            }

            if (action != null)
            {
                Action = Convert.ToString(action.Value);
            }

            if (instencenumber != null)
            {
                // When instencenumber is absent, InstenceNumber stays 0, the same default as
                // targetid.
                InstenceNumber = Convert.ToInt32(instencenumber.Value);
            }
            if (username != null)
            {
                userName = Convert.ToString(username.Value);
            }
            if (sessionId != null)
            {
                sessionid = Convert.ToString(sessionId.Value);
            }
            if (groupName != null)
            {
                groupname = Convert.ToString(groupName.Value);
            }
            if (connectionId != null)
            {
                connectionid = Convert.ToString(connectionId.Value);
            }

            // Action is passed before targetid here, while the other repository calls put the
            // target id right after the host name.
            var output = await bootToBIOSRepository.BootToBIOSConnectDisconnect(hostName, Action, targetid, InstenceNumber, userName, sessionid, groupname, connectionid);
            return Ok(output);
        }

        /// <summary>
        /// Route values bind from the path, so a GET to api/BootToBIOS/handshake/12/abc/3 calls
        /// Updatestatus with process 12, browser session "abc" and system 3. A non-numeric process
        /// or system segment fails model binding.
        /// </summary>
        [HttpGet("handshake/{process_id}/{browser_session_id}/{system_id}")]
        public async Task<IActionResult> Updatestatus(int process_id, string browser_session_id, int system_id)
        {
            var output = await utilitiesRepository.Updatestatus(process_id, browser_session_id, system_id);
            // JsonResult serialises the repository output directly, while the POST actions wrap
            // theirs with Ok.
            return new JsonResult(output);
        }

        /// <summary>
        /// Same route shape and binding as handshake, but it forwards to Waiting on the same
        /// repository.
        /// </summary>
        [HttpGet("waitinglobby/{process_id}/{browser_session_id}/{system_id}")]
        public async Task<IActionResult> Waiting(int process_id, string browser_session_id, int system_id)
        {
            var output = await utilitiesRepository.Waiting(process_id, browser_session_id, system_id);
            return new JsonResult(output);
        }
    }
}
