/*
 * Exposes three authenticated POST endpoints under api/Boot. Each one reads a boot-configuration
 * request from a JSON body and forwards it to the injected IBootRepository, returning the
 * repository's result as a 200 response. Every action first applies the same role gate. It then
 * turns the untyped body back into text and parses it as a JObject before pulling named fields.
 * bootconfig and changebootconfig carry session, group and connection ids, while bootconfigfromdb
 * carries a system name, a system id, a user id and a stored JSON response.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Json;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// The [controller] token resolves to Boot, so the actions are reached at api/Boot/bootconfig,
    /// api/Boot/bootconfigfromdb and api/Boot/changebootconfig. Authorize rejects unauthenticated
    /// callers before any action runs.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class BootController : ControllerBase
    {
        /// <summary>
        /// Assigned once in the constructor and shared by every action. The controller keeps no
        /// other per-request state.
        /// </summary>
        private readonly IBootRepository bootRepository;

        public BootController(IBootRepository _bootRepository)
        {
            bootRepository = _bootRepository;
        }

        [HttpPost("bootconfig")]
        public async Task<IActionResult> GetBootConfig(object data)
        {
            var identity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;
            if (identity != null)
            {
                // Only the first Role claim is examined. A caller whose first role is anything
                // other than "Standard User" is refused, and a caller with no role claim at all
                // passes.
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

            // The body is bound as a plain object, so it is converted back to JSON text and parsed
            // again. A body that is not a JSON object, such as an array or a bare value, makes
            // JObject.Parse throw.
            var inputs = JObject.Parse(data.ToString());

            // Indexing a missing key yields null, and the cast keeps it null, so absent fields
            // leave the defaults below unchanged. A field holding a nested object or array fails
            // the JValue cast.
            var hostname = (JValue)inputs["hostname"];
            var targetId = (JValue)inputs["target_id"];
            var username = (JValue)inputs["username"];
            var sessionId =  (JValue)inputs["session_id"];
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
                // JSON integers are read as 64-bit values, so {"target_id": 7} gives 7 and a
                // numeric string "7" also converts. A number outside the int range throws
                // OverflowException, and an absent key leaves 0.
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
            var output = await bootRepository.GetBootConfig(hostName, Targetid, userName, sessionid, groupname, connectionid);
            return Ok(output);
        }

        [HttpPost("bootconfigfromdb")]
        public async Task<IActionResult> GetBootconfigfromDB(object data)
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

            // Unlike bootconfig, these reads have no null checks, so system_name, system_id,
            // user_id and json_response are all required.
            string systemname = system_name.Value<string>();
            int systemid = system_id.Value<int>();
            string userId = user_id.Value<string>();
            string json_Response = json_response.Value<string>();
            // The stored response is passed before the user id, the reverse of the order in which
            // the fields are read.
            var output = await bootRepository.GetBootconfigfromDB(systemname, systemid, json_Response, userId);
            return Ok(output);
        }

        [HttpPost("changebootconfig")]
        public async Task<IActionResult> ChangeBootConfig(object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            string? connectionId = null;
            var finalParams = JObject.Parse(inputs.ToString());

            // These four reads have no null checks, so systemname, username, target_id and
            // selectedinstence must all be present.
            var systemname = ((JValue)finalParams["systemname"]).Value<string>();
            var userName = ((JValue)finalParams["username"]).Value<string>();
            var target_id = ((JValue)finalParams["target_id"]).Value<int>();
            var selectedInstence = ((JValue)finalParams["selectedinstence"]).Value<int>();
            var OtherParams = finalParams["otherparams"];
            var otherParamsObject = JObject.Parse(OtherParams.ToString());
            var IsDefaultconfiguration = ((JValue)otherParamsObject["isDefaultconfiguration"]).Value<bool>();
            var IsNextConfiguration = ((JValue)otherParamsObject["isNextConfiguration"]).Value<bool>();
            var IsNextSingleConfiguration = ((JValue)otherParamsObject["IsNextSingleConfiguration"]).Value<bool>();
            var bootorders = (JArray)finalParams["bootorder"];
            // session_id and group_name stay as tokens and become text only at the repository
            // call, through ToString, or null when the key is absent. connection_id goes through
            // Convert.ToString instead.
            var sessionId = (JValue)finalParams["session_id"];
            var groupname = (JValue)finalParams["group_name"];
            var connectionid = (JValue)finalParams["connection_id"];
            if (connectionid != null)
            {
                connectionId = Convert.ToString(connectionid.Value);
            }

            // bootorder must be present as a JSON array. Its items are converted to strings and
            // passed on in array order.
            var bootdevices = bootorders.ToObject<string[]>();

            var output = await bootRepository.ChangeBootConfig(systemname, target_id, selectedInstence, bootdevices, IsDefaultconfiguration, IsNextConfiguration, IsNextSingleConfiguration, userName, sessionId?.ToString(), groupname?.ToString(), connectionId);
            return Ok(output);
        }
    }
}
