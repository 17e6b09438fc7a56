/*
 * Exposes authenticated discovery endpoints under api/discover that turn loosely typed JSON bodies
 * into plain arguments for IDiscoverRepository and return its results. Each POST action runs the
 * same sequence: check the caller's first role claim, reject a null body, reparse the body as a
 * JObject, pick out named fields, then await one repository call and wrap the result in Ok or
 * JsonResult. Targets can be a single host name or IP, a from/to IP range, or an Active Directory
 * domain, and stored IP ranges can be added, removed and listed. The controller holds no state
 * beyond the injected repository.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json.Linq;
using System.Security.Claims;
namespace MelsaNix.Controllers
{
    /// <summary>
    /// Class-level Authorize means every action requires an authenticated caller, including the GET
    /// allipranges route, which has no role check of its own.
    /// </summary>
    [Authorize]
    [Route("api/discover")]
    [ApiController]
    public class DisoverController : ControllerBase
    {
        /// <summary>
        /// Injected repository that does the discovery and IP range work; the controller only
        /// parses input and forwards it.
        /// </summary>
        private readonly IDiscoverRepository discoverRepository;

        public DisoverController(IDiscoverRepository _discoverRepository)
        {
            discoverRepository = _discoverRepository;
        }

        [HttpPost("nameorip")]
        public async Task<IActionResult> DiscoverByNameOrIp([FromBody]object data)
        {
            // Only the first Role claim is examined. If its value is anything other than "Standard
            // User", an AccessViolationException is thrown, while a caller with no Role claim or a
            // non-claims identity continues. The same block is repeated in every POST action.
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
            // A null body throws ArgumentException before any parsing is attempted.
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            // The body is bound as object, so it is turned back into JSON text with ToString and
            // reparsed to read fields by key.
            JObject jsonObject = JObject.Parse(data.ToString());
            // Reads selectedHostOrIp, username, selectedradioitem and connection_id as strings and
            // passes them unchanged to DiscoverByNameOrIp, whose SystemInfoDetails is returned as
            // 200 OK.
            string hostName = jsonObject["selectedHostOrIp"].Value<string>();
            string username = jsonObject["username"].Value<string>();
            string selectedradioitem = jsonObject["selectedradioitem"].Value<string>();
            string connection_id = jsonObject["connection_id"].Value<string>();
            SystemInfoDetails systemInfo = await discoverRepository.DiscoverByNameOrIp(hostName, username, selectedradioitem, connection_id);
            return Ok(systemInfo);
        }
        /// <summary>
        /// Same flow as nameorip but without a connection_id, calling DiscoverInfo with host,
        /// username and selectedradioitem.
        /// </summary>
        [HttpPost("info")]
        public async Task<IActionResult> DiscoverInfo([FromBody]object data)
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
            string host_name = jsonObject["selectedHostOrIp"].Value<string>();
            string username = jsonObject["username"].Value<string>();
            string selectedradioitem = jsonObject["selectedradioitem"].Value<string>();
            SystemInfoDetails systemInfo = await discoverRepository.DiscoverInfo(host_name, username, selectedradioitem);
            return Ok(systemInfo);
        }
        /// <summary>
        /// Needs only selectedHostOrIp and returns the tblsystems row the repository looks up for
        /// that host.
        /// </summary>
        [HttpPost("systeminfo")]
        public async Task<IActionResult> GetsystemInfo([FromBody] object data)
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
            string hostName = jsonObject["selectedHostOrIp"].Value<string>();
            tblsystems tblsystems = await discoverRepository.GetsystemInfo(hostName);
            return Ok(tblsystems);
        }

        /// <summary>
        /// Expects a nested ipRange object plus username, e.g. {"ipRange": {...}, "username": "u"}.
        /// The repository's string result is wrapped in JsonResult so it is written as a JSON
        /// string.
        /// </summary>
        [HttpPost("addiprange")]
        [Produces(typeof(string))]
        public async Task<IActionResult> AddIpRange([FromBody] object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(inputs.ToString());
            JObject iprange = jsonObject["ipRange"].Value<JObject>();
            // ToObject maps the ipRange properties onto IPRange by matching names, so only keys
            // that match IPRange members fill it.
            var ipInfo = iprange.ToObject<IPRange>();


            string username = jsonObject["username"].Value<string>();
            string result = await discoverRepository.AddIPRange(ipInfo, username);
            return new JsonResult(result);
        }
        /// <summary>
        /// Reads the integer ipRangeid and returns the repository's bool as a JSON true or false.
        /// </summary>
        [HttpPost("removeiprange")]
        [Produces(typeof(bool))]
        public async Task<IActionResult> RemoveIpRange([FromBody] object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(inputs.ToString());
            int id = jsonObject["ipRangeid"].Value<int>();
            bool result = await discoverRepository.RemoveIpRange(id);
            return new JsonResult(result);
        }

        /// <summary>
        /// This GET overload shares the name AddIpRange and is told apart from the POST action by
        /// its route and empty parameter list. It returns the IPInfo from GetAllIPRangesDetails as
        /// JSON.
        /// </summary>
        [HttpGet("allipranges")]
        public async Task<IActionResult> AddIpRange()
        {
            IPInfo ipInfo = await discoverRepository.GetAllIPRangesDetails();
            return new JsonResult(ipInfo);
        }
        [HttpPost("systemrange")]
        public async Task<IActionResult> SystemsRange([FromBody] object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(inputs.ToString());
            // Casting a missing key to JValue yields null, which is what the checks below test.
            // ipRangeFrom, ipRangeTo and username are required, while connection_id is optional.
            var startRange = (JValue)jsonObject["ipRangeFrom"];
            var endRange = (JValue)jsonObject["ipRangeTo"];
            var username = (JValue)jsonObject["username"];
            var connection_id = (JValue)jsonObject["connection_id"];
            if (startRange == null)
                throw new ArgumentException("From Range is empty");
            if (endRange == null)
                throw new ArgumentException("To Range is empty");
            if (username == null)
                throw new ArgumentException("Username is empty");

            List<SystemInfoDetails> systems = await discoverRepository.GetAllSystemsFromRange(startRange.Value.ToString(), endRange.Value.ToString(), username.Value.ToString(), connection_id?.ToString());
            return Ok(systems);
        }
        [HttpPost("activedirectorydiscover")]
        public async Task<IActionResult> GetADSystems([FromBody] object inputs)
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
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(inputs.ToString());
            // domainName and username are required and checked in the same way as in systemrange.
            var domainName = (JValue)jsonObject["domainName"];
            var username = (JValue)jsonObject["username"];
            var connection_id = (JValue)jsonObject["connection_id"];
            if (domainName == null)
                throw new ArgumentException("Domain Name is empty");
            if (username == null)
                throw new ArgumentException("Username is empty");

            // GetDomainComputers receives the domain, username and connection_id text, and its
            // list of strings is returned as 200 OK.
            List<string> systems = await discoverRepository.GetDomainComputers(domainName.Value.ToString(), username.Value.ToString(),connection_id.ToString());
            return Ok(systems);
        }
    }
}
