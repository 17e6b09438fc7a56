/*
 * Exposes authenticated endpoints under api/groups that unpack a JSON body and pass the values to
 * one injected group-header repository, returning its result as the response. Most POST actions
 * follow the same steps: reject a null body, reparse it into a JObject, read named keys, then
 * await the matching repository call. The menu write actions and the password lookup first run a
 * role check on the caller's claims. The event-removal actions instead require the body's user id
 * to match the caller's name-identifier claim. Apart from the repository reference, the controller
 * keeps no state of its own.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.StaticFiles;
using Serilog;
using System.Security.Cryptography;
using Microsoft.VisualBasic;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// [Authorize] on the class covers every action, so a request must be authenticated before any
    /// role or identity check below runs.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/groups")]
    public  class GroupsHeaderController : ControllerBase
    {
        /// <summary>
        /// Set once through the constructor. Each action awaits one method on it and hands back
        /// whatever that method returns.
        /// </summary>
        private readonly IGroupHeaderRepository? groupRepository;

        public GroupsHeaderController(IGroupHeaderRepository _groupRepository)
        {
            this.groupRepository = _groupRepository;

        }

        [HttpPost("groupitems")]
        public async Task<IActionResult> GetGroupItems(object data)
        {
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            // The body is bound as a plain object, so it is turned back into text and parsed
            // again. If a key is absent, the Value<string>() read throws, while a JSON null gives
            // a null string.
            JObject jsonObject = JObject.Parse(data.ToString());
            string headername = jsonObject["headername"].Value<string>();
            string systemname = jsonObject["systemname"].Value<string>();

            // Both names go to the repository exactly as sent, with no trimming or change of case.
            var result = await groupRepository.GetGroupItems(headername,systemname);
            
            return Ok(result);
        }

        [HttpPost("addmenuitem")]
        public async Task<IActionResult> AddMenu(object data)
        {
            // This role gate is shared by the write actions. Only the first role claim is read,
            // and the request is refused when that claim exists and is anything other than
            // "Standard User". A caller with no role claim, or whose identity is not a
            // ClaimsIdentity, passes. With roles "Standard User" then "Admin", the first one wins
            // and the call goes ahead.
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            // The role check runs before parsing, so a refused caller is turned away even if the
            // body is malformed.
            JObject jsonObject = JObject.Parse(data.ToString());
            string headername = jsonObject["headername"].Value<string>();
            string menuname = jsonObject["menuname"].Value<string>();
            // The username comes from the body, not from the caller's claims, so the repository
            // receives whatever name the client sends.
            string username = jsonObject["username"].Value<string>();
            var result = await groupRepository.AddMenuItem(headername,menuname,username);
            
            return Ok(result);
        }

        [HttpPost("menunamebyid")]
        public async Task<IActionResult> GetMenuNameById(object data)
        {
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            // Value<int>() converts the token, so both 7 and "7" give 7. Text that is not a number
            // throws.
            int menuid = jsonObject["menuid"].Value<int>();
            var result = await groupRepository.GetMenuNameById(menuid);
            return Ok(result);
        }

        [HttpPost("menuidbyname")]
        public async Task<IActionResult> GetIdByMenuname(object data)
        {
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            string menuname = jsonObject["menuname"].Value<string>();
            var result = await groupRepository.GetIdByMenuname(menuname);
            return Ok(result);
        }

        [HttpPost("groupheaderidbymenuid")]
        public async Task<IActionResult> GetGroupHeaderIdByMenuId(object data)
        {
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            int menuid = jsonObject["menuid"].Value<int>();
            var result = await groupRepository.GetGroupHeaderIdByMenuId(menuid);
            // Unlike its siblings, this action returns a JsonResult, which always writes JSON
            // instead of going through content negotiation.
            return new JsonResult(result);
        }

        [HttpPost("updatemenuname")]
        public async Task<IActionResult> UpdateMenuNameById(object data)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            // These keys are camel-case (menuId, menuName), while other actions use menuid.
            // JObject key lookup is case-sensitive, so a body that sends menuid fails this read.
            int menuId = jsonObject["menuId"].Value<int>();
            string menuName = jsonObject["menuName"].Value<string>();
            string headername = jsonObject["headername"].Value<string>();
            string username = jsonObject["username"].Value<string>();
            var result = await groupRepository.UpdateMenuNameById(menuId,menuName,headername,username);

            return Ok(result);
        }

        [HttpPost("removemenu")]
        public async Task<IActionResult> RemoveMenuItem(object data)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            int menuId = jsonObject["menuId"].Value<int>();
            string username = jsonObject["username"].Value<string>();
            var result = await groupRepository.RemoveMenuItem(menuId , username);
            return Ok(result);
        }
        /// <summary>
        /// Takes no input and has no role check, so any authenticated caller gets the count.
        /// </summary>
        [HttpGet("softwarecount")]
        public async Task<IActionResult> GetSoftwareImagesCount()
        {
            var result = await groupRepository.GetSoftwareImagesCount();
            return Ok(result);
        }

        [HttpPost("eventtracking")]
        public async Task<IActionResult> GeteventTrackingdetails(object data)
        {
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            // The body's username key is passed on as the user id and is not compared with the
            // caller's claims.
            string user_id = jsonObject["username"].Value<string>();
            var result = await groupRepository.GeteventTrackingdetails(user_id);
            
            return Ok(result);
        }

        [HttpPost("removeevents")]
        public async Task<IActionResult> RemoveEvents(object data)
        {
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            int event_id = jsonObject["event_id"].Value<int>();
            int system_id = jsonObject["system_id"].Value<int>();
            string user_id = jsonObject["user_id"].Value<string>();
            string profilename =jsonObject["profile_name"].Value<string>();
            string action_type  = jsonObject["action_type"].Value<string>();
            // This identity check replaces the role gate. The body's user_id must equal the
            // caller's name-identifier claim, ignoring case, so "Alice" matches "alice". A
            // mismatch throws before the repository is called. All five keys are read first, so a
            // missing key fails before this check.
            if (!string.Equals(user_id, User.FindFirstValue(ClaimTypes.NameIdentifier), StringComparison.OrdinalIgnoreCase))
            {
                throw new AccessViolationException("Action is invalid");
            }
            var result = await groupRepository.RemoveEvents(event_id,  system_id, action_type, user_id, profilename);

            return Ok(result);
        }

        [HttpPost("removeallevents")]
        public async Task<IActionResult> RemoveAllEvents(object data)
        {
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            string user_id = jsonObject["user_id"].Value<string>();
            if (!string.Equals(user_id, User.FindFirstValue(ClaimTypes.NameIdentifier), StringComparison.OrdinalIgnoreCase))
            {
                throw new AccessViolationException("Action is invalid");
            }
            // Removes every event for the user id, after the same identity match used by
            // RemoveEvents.
            var result = await groupRepository.RemoveAllEvents(user_id);

            return Ok(result);
        }

        /// <summary>
        /// system_id is bound from the URL segment. A non-numeric segment fails model binding,
        /// which [ApiController] answers with a 400 before the action runs.
        /// </summary>
        [HttpGet("getpassword/{system_id}")]
        public async Task<IActionResult> Getpassword(int system_id)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            var result = await groupRepository.Getpassword(system_id);
            return Ok(result);
        }

        [HttpPost("adsearch")]
        public async Task<IActionResult> GetUserInfoforSearch(object inputs)
        {
            if (inputs == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            // Unlike the Value<string>() actions, reading through a JValue cast tolerates a
            // missing fetch key: the lookup yields null and fetch stays empty. A JSON null also
            // gives an empty string, because Convert.ToString turns a null value into "". An
            // object or array under fetch fails the cast.
            JObject jsonObject = JObject.Parse(inputs.ToString());
            string fetch = string.Empty;
            var fetchs = (JValue)jsonObject["fetch"];
            if (fetchs != null)
            {
                fetch = Convert.ToString(fetchs.Value);
            }
            var result = await groupRepository.GetUserInfoforSearch(fetch);
            return Ok(result);
        }

        [HttpPost("globalsearch")]
        public async Task<IActionResult> GetGlobalResultforSearch(object inputs)
        {
            if (inputs == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(inputs.ToString());
            string fetch = string.Empty;
            var fetchs = (JValue)jsonObject["fetch"];
            if (fetchs != null)
            {
                fetch = Convert.ToString(fetchs.Value);
            }
            // Parsing is identical to adsearch; only the repository call differs.
            var result = await groupRepository.GetGlobalResultforSearch(fetch);
            return Ok(result);
        }
    }
}
