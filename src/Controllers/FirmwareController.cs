/*
 * Exposes authenticated firmware endpoints under api/firmware that read fields from JSON bodies
 * and forward them to IFirmwareRepository. One action gathers a host's firmware inventory, one
 * builds the upgrade list from a stored JSON response, and one applies an upgrade and returns a
 * CommandError result. Every action first applies the same first-role-claim check as the discovery
 * endpoints and rejects a null body. The inventory and apply actions treat each field as optional,
 * leaving strings null and integers 0 when a key is missing.
 */
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;
using System.Data;
using MelsaNix.Models;
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Authorization;
namespace MelsaNix.Controllers
{
    /// <summary>
    /// Authorize requires an authenticated caller for all three actions before their own role
    /// checks run.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class FirmwareController : ControllerBase
    {
        private readonly IFirmwareRepository firmwareRepository;
        private readonly IUtilitiesRepository utilitiesRepository;

        public FirmwareController(IFirmwareRepository _firmwareRepository, IUtilitiesRepository _utilitiesRepository)
        {
            firmwareRepository = _firmwareRepository;
            utilitiesRepository = _utilitiesRepository;
        }

        /// <summary>
        /// Returns the repository's list of SoftwareMember entries for the target described by up
        /// to six optional fields.
        /// </summary>
        [HttpPost("firmware")]
        public async Task<IActionResult> GetFirmwareInventory([FromBody] object input)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims.Where(x => x.Type == ClaimTypes.Role);

                var userclaim = userClaims.FirstOrDefault();
                if (userclaim != null)
                {
                    // A first Role claim other than "Standard User" throws
                    // AccessViolationException, while a caller with no Role claim is let through.
                    if (userclaim.Value != "Standard User") { throw new AccessViolationException("Action is invalid"); }
                }
            }
            if (input == null)
            {
                // A null body here throws AccessViolationException rather than ArgumentException.
                throw new AccessViolationException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(input.ToString());
            var hostnametoken = (JValue)jsonObject["hostname"];
            var target_idtoken = (JValue)jsonObject["target_id"];
            var usernametoken = (JValue)jsonObject["username"];
            var session_idtoken = (JValue)jsonObject["session_id"];
            var group_nametoken = (JValue)jsonObject["group_name"];
            var connection_idtoken = (JValue)jsonObject["connection_id"];
            // These are the defaults for absent keys, so a body with none of these keys still
            // reaches the repository with null strings and a target_id of 0.
            string? hostname = null; int target_id = 0; string? username = null;string session_id = null; string? group_name = null;string? connection_id = null;
            if (hostnametoken!=null)
            {
                hostname = Convert.ToString(hostnametoken.Value);
            }
            if (target_idtoken!=null)
            {
                // JSON integers arrive as long, hence Convert.ToInt32. A numeric string also
                // converts, e.g. "target_id": "3" gives 3, while a non-numeric string throws
                // FormatException.
                target_id = Convert.ToInt32(target_idtoken.Value);
            }
            if (usernametoken != null)
            {
                username = Convert.ToString(usernametoken.Value);
            }
            if (session_idtoken != null)
            {
                session_id = Convert.ToString(session_idtoken.Value);
            }
            if (group_nametoken != null)
            {
                group_name = Convert.ToString(group_nametoken.Value);
            }
            if (connection_idtoken != null)
            {
                connection_id = Convert.ToString(connection_idtoken.Value);
            }

            List<SoftwareMember> softwareMembers = await firmwareRepository.GetFirmwareInventory(hostname, target_id, username, session_id, group_name, connection_id);
            return Ok(softwareMembers);
        }

        /// <summary>
        /// Requires system_name, system_id, user_id and json_response, and returns the
        /// SoftwareMember list the repository builds from them.
        /// </summary>
        [HttpPost("firmwareupgradefromdb")]
        public async Task<IActionResult> GetFirmwareupgradefromDB([FromBody] object data)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims.Where(x => x.Type == ClaimTypes.Role);

                var userclaim = userClaims.FirstOrDefault();
                if (userclaim != null)
                {
                    if (userclaim.Value != "Standard User") { throw new AccessViolationException("Action is invalid"); }
                }
            }
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            string system_name = jsonObject["system_name"].Value<string>();
            int system_id = jsonObject["system_id"].Value<int>();
            string user_id = jsonObject["user_id"].Value<string>();
            string json_response = jsonObject["json_response"].Value<string>();

            // The repository takes json_response before user_id, the reverse of the order in which
            // the fields are read above.
            List<SoftwareMember> softwareMembers = await firmwareRepository.GetsoftwareupgradefromDB(system_name, system_id, json_response, user_id);
            return Ok(softwareMembers);
        }

        /// <summary>
        /// Applies an upgrade to the target described by eight optional fields and returns the
        /// repository's CommandError as 200 OK.
        /// </summary>
        [HttpPost("apply")]
        public async Task<IActionResult> Applysoftwareupgrade([FromBody] object data)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims.Where(x => x.Type == ClaimTypes.Role);

                var userclaim = userClaims.FirstOrDefault();
                if (userclaim != null)
                {
                    if (userclaim.Value != "Standard User") { throw new AccessViolationException("Action is invalid"); }
                }
            }
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            var hostnametoken = (JValue)jsonObject["hostname"];
            var target_idtoken = (JValue)jsonObject["target_id"];
            var urltoken = (JValue)jsonObject["url"];
            var instencenumbertoken = (JValue)jsonObject["instencenumber"];
            var usernametoken = (JValue)jsonObject["username"];
            var sessionIDtoken = (JValue)jsonObject["session_id"];
            var groupnametoken = (JValue)jsonObject["group_name"];
            var connection_idtoken = (JValue)jsonObject["connection_id"];
            // url and instencenumber are added to the inventory fields, and missing keys again
            // leave strings null and integers 0. For example, a body with only hostname and url
            // sends a target_id of 0 and an instencenumber of 0.
            string? hostname = null; int target_id = 0; string? url = null;int instencenumber = 0; string? username = null;string session_id = null; string? group_name = null; string? connection_id = null;
            if (hostnametoken != null)
            {
                hostname = Convert.ToString(hostnametoken.Value);
            }
            if (target_idtoken != null)
            {
                target_id = Convert.ToInt32(target_idtoken.Value);
            }
            if (urltoken != null)
            {
                url = Convert.ToString(urltoken.Value);
            }
            if (instencenumbertoken != null)
            {
                // instencenumber is converted in the same way as target_id, so 2 or "2" both give
                // 2.
                instencenumber = Convert.ToInt32(instencenumbertoken.Value);
            }
            if (usernametoken != null)
            {
                username = Convert.ToString(usernametoken.Value);
            }
            if (sessionIDtoken != null)
            {
                session_id = Convert.ToString(sessionIDtoken.Value);
            }
            if (groupnametoken != null)
            {
                group_name = Convert.ToString(groupnametoken.Value);
            }
            if (connection_idtoken != null)
            {
                connection_id = Convert.ToString(connection_idtoken.Value);
            }

            // Reordering these positional arguments would silently swap values of the same type,
            // since six of them are strings.
            CommandError result = await firmwareRepository.Applysoftwareupgrade(hostname, target_id, url, instencenumber, username,session_id, group_name,connection_id);
            return Ok(result);
        }
    }
}
