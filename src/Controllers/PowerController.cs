/*
 * Serves power-state requests: reading the available states of a target, forwarding a
 * json_response for a system, reading the current state of one target, of all targets for a
 * username or of a group, and applying a new state code to a target or a group. Each action parses
 * the JSON body with JObject and returns the power repository's result unchanged. The two actions
 * that take session and connection ids read optional keys through JValue casts with null or zero
 * defaults, while the others read required keys directly. Every action except the all-targets
 * query first applies the shared role gate.
 */
using MelsaNix.DataAccess.Tables;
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
    [Route("api/power")]
    [ApiController]
    public class PowerController : ControllerBase
    {
        private readonly IPowerRepository powerRepository;

        public PowerController(IPowerRepository _powerRepository)
        {
            powerRepository = _powerRepository;
        }

        [HttpPost]
        [Route("availablepowerstatus")]
        public async Task<IActionResult> GetavailablePowerstatus(object input)
        {

            // Only the first role claim is checked. Roles ordered "Standard User" then another
            // pass, a different first role throws AccessViolationException before the body is
            // read, and a caller with no role claim passes.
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
            // A null body is reported here as AccessViolationException; the other actions in this
            // class use ArgumentException for the same case.
            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }

            dynamic obj = JObject.Parse(input.ToString());

            // Casting to JValue gives null for an absent key and succeeds for scalars, but a key
            // holding an object or array throws InvalidCastException.
            JValue hostname = (JValue)obj["hostname"];
            JValue target_id = (JValue)obj["target_id"];
            JValue username = (JValue)obj["username"];
            JValue session_id = (JValue)obj["session_id"];
            JValue group_name = (JValue)obj["group_name"];
            JValue connection_id = (JValue)obj["connection_id"];

            // Absent keys keep these values: target_id becomes 0 and the strings stay null.
            string _hostname = null;
            int _target_id = 0;
            string _username = null;
            string _session_id = null;
            string _group_name = null;
            string _connection_id = null;

            // A key sent as JSON null still yields a non-null JValue whose Value is null.
            // Convert.ToString then returns "", so {"hostname": null} differs from omitting
            // hostname.
            if (hostname != null)
            {
                _hostname = Convert.ToString(hostname.Value);
            }

            if (target_id != null)
            {
                // Convert.ToInt32 takes numbers or numeric strings, so 12 and "12" both give 12,
                // and 2.6 rounds to 3; non-numeric text throws FormatException.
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


            // The six values reach the repository in the order they were read.
            var availablepowerstatusreport = await powerRepository.GetavailablePowerstatus(_hostname, _target_id, _username, _session_id, _group_name, _connection_id);


            return Ok(availablepowerstatusreport);
        }

        [HttpPost]
        [Route("powerstatusfromdb")]
        public async Task<IActionResult> GetavailablePowerstatusDB(object data)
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

            // Value<T> is called on each indexer result directly, so a missing key or an
            // unconvertible value throws instead of defaulting. user_id supplies the user name,
            // which is passed last, after json_response.
            string _system_name = obj["system_name"].Value<string>();
            int _system_id = obj["system_id"].Value<int>();
            string _user_name = obj["user_id"].Value<string>();
            string _json_response = obj["json_response"].Value<string>();


            var availablepowerstatusreport = await powerRepository.GetavailablePowerstatusDB(_system_name, _system_id, _json_response, _user_name);

            return Ok(availablepowerstatusreport);
        }

        [HttpPost]
        [Route("currentpowerstatus")]
        public async Task<IActionResult> GetCurrentPowerstatus(object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            // All three keys are required; target_id must convert to int, so "5" works and "five"
            // throws.
            var obj = JObject.Parse(inputs.ToString());
            string hostname = obj["hostname"].Value<string>();
            int target_id = obj["target_id"].Value<int>();
            string username = obj["username"].Value<string>();
            var currentpowerstatusreport = await powerRepository.GetCurrentPowerstatus(hostname, target_id, username);
            // JsonResult always writes JSON, bypassing the content negotiation that Ok uses
            // elsewhere.
            return new JsonResult(currentpowerstatusreport);
        }

        [HttpPost]
        [Route("alltargetcurrentpowerstatus")]
        public async Task<IActionResult> GetAllTargetCurrentPowerstatus(object inputs)
        {
            // This action skips the role gate; only a non-null body with a username key is needed.
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var obj = JObject.Parse(inputs.ToString());
            string username = obj["username"].Value<string>();
            var alltargetcurrentstatus = await powerRepository.GetAllTargetCurrentPowerstatus(username);
            // Returned through JsonResult like GetCurrentPowerstatus, so the output is JSON
            // regardless of the request's Accept header.
            return new JsonResult(alltargetcurrentstatus);
        }

        [HttpPost]
        [Route("currentgrouppowerstatus")]
        public async Task<IActionResult> GetCurrentGroupPowerstatus(object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var obj = JObject.Parse(inputs.ToString());
            // groupid is the only input and must convert to int.
            int groupid = obj["groupid"].Value<int>();
            var currentpowerstatusreport = await powerRepository.GetCurrentGroupPowerstatus(groupid);
            // Unlike the single-target query, the group result goes through Ok and content
            // negotiation.
            return Ok(currentpowerstatusreport);

        }

        [HttpPost]
        [Route("changecurrentpowerstate")]
        public async Task<IActionResult> ApplypowerState(object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            dynamic obj = JObject.Parse(inputs.ToString());

            // Parsing matches GetavailablePowerstatus, with powerstatecode added. An absent
            // powerstatecode reaches the repository as 0, and "2" or 2 both become 2.
            JValue hostname = (JValue)obj["hostname"];
            JValue target_id = (JValue)obj["target_id"];
            JValue powerstatecode = (JValue)obj["powerstatecode"];
            JValue username = (JValue)obj["username"];
            JValue session_id = (JValue)obj["session_id"];
            JValue group_name = (JValue)obj["group_name"];
            JValue connection_id = (JValue)obj["connection_id"];

            string _hostname = null;
            int _target_id = 0;
            int _powerstatecode = 0;
            string _username = null;
            string _session_id = null;
            string _group_name = null;
            string _connection_id = null;

            if (hostname != null)
            {
                _hostname = Convert.ToString(hostname.Value);
            }

            if (target_id != null)
            {
                _target_id = Convert.ToInt32(target_id.Value);
            }
            if (powerstatecode != null)
            {
                _powerstatecode = Convert.ToInt32(powerstatecode.Value);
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

            // The repository takes powerstatecode second and target_id third, unlike the read
            // order above.
            var commandErrors = await powerRepository.ApplypowerState(_hostname, _powerstatecode, _target_id, _username, _session_id, _group_name, _connection_id);
            return Ok(commandErrors);
        }

        [HttpPost]
        [Route("changegrouppowerstate")]
        public async Task<IActionResult> ApplyGrouppowerState(object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var obj = JObject.Parse(inputs.ToString());

            // Unlike ApplypowerState, all four keys are required here. session_id may be JSON
            // null, which reads as a null string, but omitting it throws.
            int _groupid = obj["groupid"].Value<int>();
            int _powerstatecode = obj["powerstatecode"].Value<int>();
            string _username = obj["username"].Value<string>();
            string _session_id = obj["session_id"].Value<string>();

            // Whatever the repository returns is sent with a 200 status.
            var commandErrors = await powerRepository.ApplyGrouppowerState(_groupid, _powerstatecode, _username, _session_id);
            return Ok(commandErrors);

        }

    }
}
