/*
 * Exposes three authenticated POST endpoints under api/BootToTextImage that parse a JSON body and
 * forward its fields to the injected IBootToTextImageRepository. connectdisconnect and
 * usbredirection read the same host, target, user, session, group and connection fields with null
 * checks and defaults. connectdisconnect also requires a url. boottotextfromdb reads four required
 * fields describing a stored response. Each action applies the same first-Role-claim gate and body
 * null check before parsing.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// The [controller] token resolves to BootToTextImage. Authorize applies to all three actions
    /// before the per-action role check runs.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class BootToTextImageController : ControllerBase
    {
        public string ClientIPAddr { get; private set; }
        /// <summary>
        /// Called by every action in this controller and assigned once in the constructor.
        /// </summary>
        private readonly IBootToTextImageRepository bootToTextImageRepository;
        private readonly IUtilitiesRepository utilitiesRepository;
        public BootToTextImageController(IBootToTextImageRepository _bootToTextImageRepository, IUtilitiesRepository _utilitiesRepository)
        {
            bootToTextImageRepository = _bootToTextImageRepository;
            utilitiesRepository = _utilitiesRepository;
        }

        [HttpPost("connectdisconnect")]
        public async Task<IActionResult> Connectdisconnect(object input)
        {
            var identity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;
            if (identity != null)
            {
                var roleClaim = identity.Claims.Where(x => x.Type == System.Security.Claims.ClaimTypes.Role).FirstOrDefault();
                // Only the first Role claim is checked. A value other than "Standard User" is
                // refused, and a caller with no role claim passes.
                if (roleClaim != null && roleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            // The body arrives as an untyped object, so its text form is re-parsed; anything other
            // than a JSON object throws here.
            var inputs = JObject.Parse(input.ToString());
            var hostname = (JValue)inputs["hostname"];
            var targetId = (JValue)inputs["target_id"];
            // url is read with Value<string> and no null check, so it is required even though
            // every other field in this action is optional.
            var Url = inputs["url"].Value<string>();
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
                // A JSON number or numeric string converts, for example {"target_id": 5} gives 5.
                // An absent key leaves 0, and a value beyond the int range throws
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
            // Url goes second, between the host name and the target id.
            var output = await bootToTextImageRepository.GetBootToText(hostName, Url, Targetid, userName, sessionid, groupname, connectionid);
            return Ok(output);
        }

        [HttpPost("usbredirection")]
        public async Task<IActionResult> GetUSBRedirection(object input)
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
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }

            var inputs = JObject.Parse(input.ToString());

            // Same field set and null-checked defaults as connectdisconnect, minus the url, so
            // even an empty JSON object reaches the repository with target id 0 and null strings.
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


            var output = await bootToTextImageRepository.GetUSBRedirection(hostName, Targetid, userName, sessionid, groupname, connectionid);
            return Ok(output);
        }

        [HttpPost("boottotextfromdb")]
        public async Task<IActionResult> GetUSBredirectionfromDB(object data)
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
            // user_id and json_response must all be present.
            string systemname = system_name.Value<string>();
            int systemid = system_id.Value<int>();
            string userId = user_id.Value<string>();
            string json_Response = json_response.Value<string>();
            // The stored response is passed ahead of the user id, the reverse of the order in
            // which they are read.
            var output = await bootToTextImageRepository.GetUSBredirectionfromDB(systemname, systemid, json_Response, userId);
            return Ok(output);
        }
    }
}
