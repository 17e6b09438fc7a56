/*
 * Handles system endpoints under api/system: listing and filtering systems, fetching inventory and
 * details by name, resolving a system name to its id, updating tag information, and removing or
 * moving a system between menus. Every action parses its JSON body into a JObject, reads named
 * keys and forwards them to the injected system repository, returning 200 OK with the result.
 * Remove and move check the caller's role claim first and throw unless the claim is absent or
 * equals Standard User.
 */
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;

namespace MelsaNix.Controllers
{
    
    [Route("api/system")]
    [ApiController]
    [Authorize]
    public class SystemController : ControllerBase
    {
        private readonly ISystemRepository systemRepository;


        public SystemController(ISystemRepository _systemRepository)
        {
            systemRepository = _systemRepository;
        }

        [Route("all")]
        [HttpPost]
        public async Task<IActionResult> GetAllSystems(Object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            var name = (string?)jObject["filtername"];
            // menuid and isfiltering are cast directly, so they must be present as an integer and
            // a boolean; filtername may be absent and arrives as null. The repository takes the id
            // first, then the flag, then the name.
            int id = (int)jObject["menuid"];
            bool isfiltering = (bool)jObject["isfiltering"];
            var result = await systemRepository.GetAllTargets(id, isfiltering, name);
            return Ok(result);
        }


        [Route("inventory")]
        [HttpPost]
        public async Task<IActionResult> GetSystemInventory(Object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            // The key is read as spelled, invenotryname, and a body without that exact key yields
            // a null name.
            var name = (string?)jObject["invenotryname"];
            var result = await systemRepository.GetSystemInventory(name);
            return Ok(result);
        }

        [Route("tags")]
        [HttpPost]
        public async Task<IActionResult> AddTags(Object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            // Each field is read as a JValue and converted with Convert, so a missing key gives 0
            // for the ids and an empty string for category and tags instead of an error.
            var tags = (JValue?)jObject["tagsinformation"];
            var targetid = (JValue?)jObject["targetid"];
            var imageid = (JValue?)jObject["imageid"];
            var category = (JValue?)jObject["category"];

            var result = await systemRepository.UpdateTagInformation(Convert.ToInt32(targetid), Convert.ToInt32(imageid), Convert.ToString(category), Convert.ToString(tags));
            return Ok(result);
        }

        [Route("gettargetid")]
        [HttpPost]
        public async Task<IActionResult> GettargetId(Object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            // This action and gettargetdetails both take the system name from the systemname key.
            var targetname = (string?)(jObject["systemname"]);
            var result = await systemRepository.GetTargetId(targetname);
            return Ok(result);
        }

        [Route("gettargetdetails")]
        [HttpPost]
        public async Task<IActionResult> GettargetDetails(Object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            var targetname = (string?)(jObject["systemname"]);
            var result = await systemRepository.GettargetDetails(targetname);
            return Ok(result);
        }

        [Route("removesystem")]
        [HttpPost]
        public async Task<IActionResult> Removesystem(Object inputs)
        {
            // Only a role claim with a value other than Standard User blocks the removal; no role
            // claim means the request proceeds.
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var userRole = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRole != null)
                {
                    if (userRole.Value != "Standard User")
                    {
                        throw new System.AccessViolationException("Action is invalid");
                    }
                }
            }
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            // selectedtargetid and menuid are cast directly and must be integers, while groupname
            // may be absent and then passes null; the repository receives them as target, menu,
            // group.
            int targetid = (int)(jObject["selectedtargetid"]);
            string groupname = (string?)(jObject["groupname"]);
            int menuid = (int)(jObject["menuid"]);

            var result = await systemRepository.Removesystem(targetid, menuid, groupname);
            return Ok(result);
        }

        [Route("movesystem")]
        [HttpPost]
        public async Task<IActionResult> Movesystem(Object inputs)
        {
            // Same role check as removal: a non-Standard User role claim throws before the body is
            // read.
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var userRole = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRole != null)
                {
                    if (userRole.Value != "Standard User")
                    {
                        throw new System.AccessViolationException("Action is invalid");
                    }
                }
            }
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            // Both ids are cast directly and must be integers; they are passed to the repository
            // as menuid first, then targetid.
            int menuid = (int)(jObject["menuid"]);
            int targetid = (int)(jObject["targetid"]);

            var result = await systemRepository.Movesystem(menuid, targetid);
            return Ok(result);
        }
    }

}
