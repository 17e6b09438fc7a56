/*
 * Serves log queries and one save action. Two POST actions forward a menu name, a filter name and
 * two flags to the log repository: one returns everything at once, and the other returns a
 * fixed-size page with its paging metadata in a response header. A third forwards a filter object
 * and group details to AddlogReport, and a GET returns the Masterseverity result without any
 * input. Each POST reads every key directly from its JSON body, so all keys must be present and
 * convertible, and only the save action applies the role gate.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Helper;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace MelsaNix.Controllers
{
    [Authorize]
    [Route("api/logs")]
    [ApiController]
    public class LogsController : ControllerBase
    {
        private readonly ILogRepository logRepository;

        public LogsController(ILogRepository _logRepository)
        {
            logRepository = _logRepository;
        }



        [HttpPost]
        [Route("all")]
        public async Task<IActionResult> GetAllLogs(object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var obj = JObject.Parse(inputs.ToString());
            string menuName = obj["menuName"].Value<string>();
            string filtername = obj["filtername"].Value<string>();
            // The booleans may arrive as JSON true/false or as strings such as "true"; a JSON null
            // for menuName or filtername reads as a null string.
            bool isfiltering = obj["isfiltering"].Value<bool>();
            bool iscustomlogs = obj["iscustomlogs"].Value<bool>();
            var logreport = await logRepository.GetAllLogs(isfiltering, filtername, iscustomlogs, menuName);
            return Ok(logreport);
        }


        [HttpPost]
        [Route("allpaged")]
        public async Task<IActionResult> GetAllLogsPaged(object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var obj = JObject.Parse(inputs.ToString());
            string menuName = obj["menuName"].Value<string>();
            string filtername = obj["filtername"].Value<string>();
            bool isfiltering = obj["isfiltering"].Value<bool>();
            bool iscustomlogs = obj["iscustomlogs"].Value<bool>();
            int pagenumber = obj["pagenumber"].Value<int>();
            // The caller's page number is zero-based, so 0 becomes PageNumber 1. With PageSize
            // fixed at 100, pagenumber 2 asks for entries 201 to 300.
            var logParameters = new LogParameters
            {
                PageNumber = pagenumber + 1,
                PageSize = 100
            };

            var data = await logRepository.GetAllLogsPaged(isfiltering, filtername, iscustomlogs, logParameters, menuName);
            // Only the paging properties are serialized into the X-Pagination header; the body
            // carries the returned data itself.
            var metadata = new
            {
                data.TotalCount,
                data.PageSize,
                data.CurrentPage,
                data.TotalPages,
                data.HasNext,
                data.HasPrevious
            };
            Response.Headers.Add("X-Pagination", JsonConvert.SerializeObject(metadata));
            return Ok(data);
        }
        [HttpPost]
        [Route("addlogreport")]

        public async Task<IActionResult> AddlogReport(object inputs)
        {
            // Same role gate as the other controllers: a caller passes with no role claim, or when
            // its first role claim is "Standard User".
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
            // toFilterData must be a JSON object; it reaches the repository as re-serialized JSON
            // text rather than as a parsed token.
            var tablevalue = obj["toFilterData"].Value<JObject>();
            string groupname = obj["groupname"].Value<string>();
            string loggedusername = obj["loggedusername"].Value<string>();
            int menuId = obj["menuid"].Value<int>();
            bool isEdit = obj["isedit"].Value<bool>();
            // A missing menuid, isedit or group_id, or a value such as "abc" for menuid, throws
            // before the repository is called.
            int group_id = obj["group_id"].Value<int>();
            var logreport = await logRepository.AddlogReport(tablevalue.ToString(), groupname, loggedusername, menuId, isEdit, group_id);
            return Ok(logreport);
        }
        [HttpGet]
        [Route("masterseverity")]
        public async Task<IActionResult> Masterseverity()
        {
            // Any authenticated caller reaches this; there is no body or role check.
            var reports = await logRepository.Masterseverity();
            return Ok(reports);
        }

    }
}
