/*
 * Two POST actions parse a JSON body by hand and pass its fields to the log entry repository,
 * returning the repository result with a 200 status. Both first apply a role gate that lets a
 * caller through when it has no role claim or its first role claim is "Standard User". The first
 * action tolerates absent keys by defaulting to null or zero. The second reads every key directly,
 * so each key must be present and convertible.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace MelsaNix.Controllers
{
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class LogentryController : ControllerBase
    {
        private readonly ILogentryRepository logentryRepository; private readonly IUtilitiesRepository utilitiesRepository;
        public LogentryController(ILogentryRepository _logentryRepository, IUtilitiesRepository _utilitiesRepository)
        {
            logentryRepository = _logentryRepository;
            utilitiesRepository = _utilitiesRepository;
        }

        [HttpPost]
        [Route("logentry")]
        public async Task<IActionResult> GetLogentry(object input)
        {
            ClaimsIdentity identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                // Only the first role claim counts: a user whose first role is "Standard User"
                // passes whatever roles follow, while a user who lists it second is refused.
                Claim role = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (role != null)
                {
                    if (role.Value != "Standard User")
                    {
                        throw new AccessViolationException("Action is invalid");
                    }
                }
            }
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }

            // The bound body is re-read as JSON text, and each value is cast to JValue. The cast
            // gives null for an absent key but throws InvalidCastException when the key holds an
            // object or array.
            dynamic obj = JObject.Parse(input.ToString());

            JValue hostname = (JValue)obj["hostname"];
            JValue target_id = (JValue)obj["target_id"];
            JValue username = (JValue)obj["username"];
            JValue session_id = (JValue)obj["session_id"];
            JValue group_name = (JValue)obj["group_name"];
            JValue connection_id = (JValue)obj["connection_id"];

            string _hostname = null;
            int _target_id = 0;
            string _username = null;
            string _session_id = null;
            string _group_name = null;
            string _connection_id = null;

            // A key sent as JSON null still gives a non-null JValue, so {"hostname": null} yields
            // "" through Convert.ToString, whereas an absent hostname stays null.
            if (hostname != null)
            {
                _hostname = Convert.ToString(hostname.Value);
            }

            if (target_id != null)
            {
                // Both 7 and "7" give 7, absent target_id stays 0, and a non-numeric string throws
                // FormatException.
                _target_id = Convert.ToInt32(target_id.Value);
            }
            if (username != null)
            {
                _username = Convert.ToString(username.Value);
            }
            if (session_id != null)
            {
                _session_id = Convert.ToString(session_id.Value);
            }
            if (group_name != null)
            {
                _group_name = Convert.ToString(group_name.Value);
            }
            if (connection_id != null)
            {
                _connection_id = Convert.ToString(connection_id.Value);
            }


            var logreport = await logentryRepository.GetLogentry(_hostname, _target_id, _username, _session_id, _group_name, _connection_id);


            return Ok(logreport);
        }


        [HttpPost]
        [Route("logentryfromdb")]
        public async Task<IActionResult> GetLogentryfromDB(object data)
        {

            ClaimsIdentity identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                Claim role = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (role != null)
                {
                    if (role.Value != "Standard User")
                    {
                        throw new AccessViolationException("Action is invalid");
                    }
                }
            }
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var obj = JObject.Parse(data.ToString());

            string _system_name = obj["system_name"].Value<string>();
            int _system_id = obj["system_id"].Value<int>();
            // The user_id value becomes the user name and is passed last, after json_response, to
            // match the repository's parameter order rather than the reading order.
            string _user_name = obj["user_id"].Value<string>();
            string _json_response = obj["json_response"].Value<string>();

            var logreport = await logentryRepository.GetLogentryfromDB(_system_name, _system_id, _json_response, _user_name);

            return Ok(logreport);
        }
    }

}
