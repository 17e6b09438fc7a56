/*
 * ASP.NET Core API controller that receives text-redirection and handshake requests and forwards
 * them to two injected repositories. Each POST action takes the raw request body as an object,
 * turns it into text, parses that into a JObject and reads fixed keys. It converts each value to a
 * string or int, using a default when the key is absent, and passes them positionally to a
 * repository method. The response is that method's result with status 200. The first three actions
 * also check the caller's role claim. The handshake and lobby actions are gated only by the
 * class-level authorization.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// Authorize covers every action below, so each needs an authenticated user. The route resolves
    /// to api/TextRedirection plus the action's own segment.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class TextRedirectionController : ControllerBase
    {

        /// <summary>
        /// Backs the text-redirection lookup, the database variant and the connect/disconnect
        /// action.
        /// </summary>
        private readonly ITextRedirectionRepository textredirectionRepository;
        /// <summary>
        /// Backs the handshake insert/update actions and the waiting-lobby poll.
        /// </summary>
        private readonly IUtilitiesRepository utilitiesRepository;

        /// <summary>
        /// Common code constructor
        /// </summary>
        public TextRedirectionController(ITextRedirectionRepository _textredirectionRepository, IUtilitiesRepository _utilitiesRepository)
        {
            textredirectionRepository = _textredirectionRepository;
            utilitiesRepository = _utilitiesRepository;
        }
        /// <summary>
        ///  Get text redirection detail
        /// </summary>
        [HttpPost("gettextredirection")]
        public async Task<IActionResult> GetTextRedirection(object input)
        {
            // Only the first Role claim is examined. A caller with no role claim, or with the role
            // "Standard User", continues. Any other role value throws instead of returning an
            // error result.
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            // JObject.Parse throws if the body text is not a JSON object.
            JObject jsondata = JObject.Parse(input.ToString());
            // Indexing a missing key yields null, which the checks below turn into a default. A
            // key holding an array or object makes the JValue cast throw.
            var hostName = (JValue)jsondata["hostname"];
            var targetId = (JValue)jsondata["target_id"];
            var username = (JValue)jsondata["username"];
            var sessionId = (JValue)jsondata["session_id"];
            var groupName = (JValue)jsondata["group_name"];
            var connectionId = (JValue)jsondata["connection_id"];

            // These defaults are what the repository receives for absent keys: null for strings
            // and 0 for the target id.
            string hostname = null;
            int targetid = 0;
            string userName = null;
            string sessionid = null;
            string groupname = null;
            string connectionid = null;

            if (hostName != null)
            {
                hostname = Convert.ToString(hostName.Value);
            }
            if (targetId != null)
            {
                // Convert.ToInt32 accepts a JSON number or numeric string, so "42" and 42 both
                // give 42. A JSON null gives 0, and non-numeric text throws FormatException.
                targetid = Convert.ToInt32(targetId.Value);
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

            // All six values are passed even when null or 0, so the repository must handle partial
            // input.
            var textRedirection = await textredirectionRepository.GetTextRedirection(hostname, targetid, userName, sessionid, groupname, connectionid);
            return Ok(textRedirection);
        }

        /// <summary>
        /// Get the text redirection 
        /// </summary>
        [HttpPost("textredirectionfromdb")]
        public async Task<IActionResult> GetTextredirectionfromDB(object data)
        {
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
                // Unlike the sibling actions, an empty body here raises ArgumentException rather
                // than AccessViolationException.
                throw new ArgumentException("inputs are empty");
            }
            JObject jsondata = JObject.Parse(data.ToString());
            // These four keys are read without null checks, so a missing key is not defaulted and
            // the call fails. Value<T> converts where it can, so "7" for system_id gives 7.
            var systemName = ((JValue)jsondata["system_name"]).Value<string>();
            var systemId = ((JValue)jsondata["system_id"]).Value<int>();
            var userId = ((JValue)jsondata["user_id"]).Value<string>();
            var jsonResponse = ((JValue)jsondata["json_response"]).Value<string>();
            // The argument order is system name, id, json_response and then user_id, which differs
            // from the order the keys are read above.
            var textRedirection = await textredirectionRepository.GetTextredirectionfromDB(systemName, systemId, jsonResponse, userId);
            return Ok(textRedirection);
        }

        /// <summary>
        /// Connect/Disconnect Services
        ///  Enable Extended Desktop
        /// </summary>
        [HttpPost("connectdisconnect")]
        public async Task<IActionResult> ConnectDisconnect(object input)
        {
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            JObject jsondata = JObject.Parse(input.ToString());
            var hostName = (JValue)jsondata["hostname"];
            var targetId = (JValue)jsondata["target_id"];
            var action = (JValue)jsondata["action"];
            // The key is spelled "instencenumber", and clients must send exactly that name for it
            // to be picked up.
            var instenceNumber = (JValue)jsondata["instencenumber"];
            var username = (JValue)jsondata["username"];
            var sessionId = (JValue)jsondata["session_id"];
            var groupName = (JValue)jsondata["group_name"];
            var connectionId = (JValue)jsondata["connection_id"];

            string hostname = null;
            int targetid = 0;
            string useraction = null;
            // The instance number defaults to 0 when absent, like the target id.
            int instencenumber = 0;
            string userName = null;
            string sessionid = null;
            string groupname = null;
            string connectionid = null;

            if (hostName != null)
            {
                hostname = Convert.ToString(hostName.Value);
            }
            if (targetId != null)
            {
                targetid = Convert.ToInt32(targetId.Value);
            }
            if (action != null)
            {
                useraction = Convert.ToString(action.Value);
            }
            if (instenceNumber != null)
            {
                instencenumber = Convert.ToInt32(instenceNumber.Value);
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

            // The action string and instance number are forwarded unchanged. Interpreting them,
            // for example as connect versus disconnect, is left to the repository.
            var textRedirection = await textredirectionRepository.ConnectDisconnect(hostname, targetid, useraction, instencenumber, userName, sessionid, groupname, connectionid);
            return Ok(textRedirection);
        }

        /// <summary>
        /// Update handshake status
        /// </summary>
        [HttpPost("updatehandshake")]
        public async Task<IActionResult> Updatestatus(object input)
        {
            // There is no role check here, so any authenticated user may update handshake status.
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            JObject jsondata = JObject.Parse(input.ToString());
            var processId = (JValue)jsondata["process_id"];
            var browsersessionId = (JValue)jsondata["browser_session_id"];
            var systemId = (JValue)jsondata["system_id"];

            int processid = 0;
            // The browser session id defaults to an empty string rather than null, unlike the
            // string fields in the redirection actions.
            string browsersessionid = string.Empty;
            int systemid = 0;

            if (processId != null)
            {
                processid = Convert.ToInt32(processId.Value);
            }
            if (browsersessionId != null)
            {
                browsersessionid = Convert.ToString(browsersessionId.Value);
            }
            if (systemId != null)
            {
                systemid = Convert.ToInt32(systemId.Value);
            }
            // The same three values, with the same defaults, are read by the insert action below.
            // Only the repository method differs.
            var response = await utilitiesRepository.Updatestatus(processid, browsersessionid, systemid);
            return Ok(response);
        }

        /// <summary>
        /// Insert handshake status
        /// </summary>
        [HttpPost("inserthandshake")]
        public async Task<IActionResult> AddexternalThread(object input)
        {
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            JObject jsondata = JObject.Parse(input.ToString());
            var processId = (JValue)jsondata["process_id"];
            var browsersessionId = (JValue)jsondata["browser_session_id"];
            var systemId = (JValue)jsondata["system_id"];

            int processid = 0;
            string browsersessionid = string.Empty;
            int systemid = 0;

            if (processId != null)
            {
                processid = Convert.ToInt32(processId.Value);
            }
            if (browsersessionId != null)
            {
                browsersessionid = Convert.ToString(browsersessionId.Value);
            }
            if (systemId != null)
            {
                systemid = Convert.ToInt32(systemId.Value);
            }
            var response = await utilitiesRepository.AddexternalThread(processid, browsersessionid, systemid);
            // JsonResult serializes the response with status 200 by default, the same outcome as
            // Ok under the usual JSON formatter.
            return new JsonResult(response);
        }
        /// <summary>
        /// Waiting lobby thread
        /// </summary>
        [HttpGet("waitinglobby/{process_id}/{browser_session_id}/{system_id}")]
        public async Task<IActionResult> Waiting(int process_id, string browser_session_id, int system_id)
        {
            // Values come from the URL path rather than a body. Because of ApiController, a
            // non-integer process_id or system_id segment fails model binding and produces an
            // automatic 400 response before this line runs.
            var response = await utilitiesRepository.Waiting(process_id, browser_session_id, system_id);
            return new JsonResult(response);
        }
    }
}
