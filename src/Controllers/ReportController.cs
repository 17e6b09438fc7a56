/*
 * Exposes report endpoints under api/report for authenticated callers. Each action re-parses its
 * JSON body into a JObject, pulls out one or more named fields and passes them to the injected
 * report repository, returning the result as JSON or 200 OK. The filtered-data action does its own
 * work first: it translates a list of display labels and operators into a space-separated
 * expression, then hands that to the repository. Saving a report first checks the caller's role
 * claim, then reads each optional field with its own default.
 */
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;

namespace MelsaNix.Controllers
{

    
    [Route("api/report")]
    [ApiController]
    [Authorize]
    public class ReportController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor from dependency injection and used by every action.
        /// </summary>
        private readonly IReportRepository? reportRepository;
        /// <summary>
        /// Rebuilt by GetFilteredReportData on each call that carries an inputs array; no other
        /// action reads it.
        /// </summary>
        private List<String>? queryList;

        public ReportController(IReportRepository _reportRepository)
        {
            reportRepository = _reportRepository;
        }

        [Route("getformatedquery")]
        [HttpPost]
        public async Task<IActionResult> Getformatedquery(Object inputs)
        {
          
            // A null body throws instead of returning a result, so no repository call is made.
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            
            // The body is bound as a plain object and turned back into text so Newtonsoft can read
            // it. The inputs key must hold an array or the cast throws, and a missing key passes
            // null on to the repository.
            JObject jObject = JObject.Parse(inputs.ToString());
            JArray? tempinput = (JArray?)jObject["inputs"];

            var result = await reportRepository.Getformatedquery(tempinput);
            return new JsonResult(result);
        }

        [Route("filteredreportdata")]
        [HttpPost]
        public async Task<IActionResult> GetFilteredReportData(object inputs)
        {
            // Stays empty when the body has no inputs array, in which case the repository is
            // called with an empty expression.
            string expression = string.Empty;
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            JArray? tempinput = (JArray?)jObject["inputs"];

            if (tempinput != null)
            {
                queryList = new List<String>();
                foreach (var value in tempinput)
                {
                    // Each token is matched by its exact, case-sensitive text. Four display labels
                    // map to column names, the comparison, sort and logic words pass through as
                    // they are, OrderBy becomes ORDERBY, and anything else is treated as a literal
                    // value.
                    switch (value.ToString())
                    {
                        case "Power Status":
                             queryList.Add("last_powerstate");
                            break;
                        case "Chassis":
                            queryList.Add("chassis");
                         break; 
                        case "Memory":
                            queryList.Add("total_memory");
                            break; 
                        case "System name":
                             queryList.Add("dnsname");
                            break; 
                        // Only =, != and > are recognised as operators; any other operator text
                        // falls to the default case and is quoted like a value.
                        case "=":
                            queryList.Add(value.ToString());
                            break; 
                        case "!=":
                            queryList.Add(value.ToString());
                            break;
                        case ">":
                            queryList.Add(value.ToString());
                            break;
                        case "ASC":
                            queryList.Add(value.ToString());
                            break;
                        case "DESC":
                            queryList.Add(value.ToString());
                            break;
                        case "And":
                            queryList.Add(value.ToString());
                            break;
                        case "Or":
                            queryList.Add(value.ToString());
                            break;
                        case "OrderBy":
                            queryList.Add("ORDERBY");
                            break;
                        default:
                            // Literals are wrapped in double quotes after escaping backslashes
                            // first and then quotes, so the backslashes added for quotes are not
                            // doubled again; for example a"b\c becomes "a\"b\\c".
                            queryList.Add("\"" + value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                            break;
                    }
                }
             

                // Tokens are joined with single spaces; for example ["System name", "=", "web01"]
                // gives dnsname = "web01".
                expression = string.Join(" ", queryList);
            }
            var result= await reportRepository.GetReportSystems(expression);
            return Ok(result);

        }


        [Route("addreport")]
        [HttpPost]
        public async Task<IActionResult> AddReport(Object inputs)
        {
            // A role claim with any value other than Standard User stops the request. A caller
            // with no role claim, or whose identity is not a ClaimsIdentity, goes on.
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
           
            JObject tempInput = JObject.Parse(inputs.ToString());
            // Each field is optional: strings stay null, condition defaults to true, menuid to 0
            // and show_chart to false when the key is absent. A key present with JSON null is a
            // JValue whose Value is null, which Convert turns into false or 0 instead of the
            // default.
            JValue? tempHeaderName = (JValue?)tempInput["headername"];
            string? headername = null;
            string? menuname = null;
            string? username = null;
            string? selectedquery = null;
            string? queryString = null;
            bool isShowChart = false;
            int menuid = 0;
            bool condition = true;
            if (tempHeaderName is not null)
            {
                headername = Convert.ToString(tempHeaderName.Value);
            }
            JValue? tempMenuname = (JValue?)tempInput["menuname"];
            if (tempMenuname is not null)
            {
                menuname = Convert.ToString(tempMenuname.Value);
            }
            JValue? tempUsername = (JValue?)tempInput["username"];
            if (tempUsername is not null)
            {
                username = Convert.ToString(tempUsername.Value);
            }
            JValue? tempQuery = (JValue?)tempInput["selectedquery"];
            if (tempQuery is not null)
            {
                selectedquery = Convert.ToString(tempQuery.Value);
            }
            // querystring must be an array if present, and it is stored as its JSON text rather
            // than as separate items.
            JArray? tempQueryString = (JArray?)tempInput["querystring"];
            if (tempQueryString is not null)
            {
                queryString = Convert.ToString(tempQueryString);
            }
            JValue? tempCondition = (JValue?)tempInput["condition"];
            if (tempCondition is not null)
            {
                condition = Convert.ToBoolean(tempCondition.Value);
            }
            JValue? tempMenuId = (JValue?)tempInput["menuid"];
            if (tempMenuId is not null)
            {
                menuid = Convert.ToInt32(tempMenuId.Value);
            }
            JValue? tempIsShowChart = (JValue?)tempInput["show_chart"];
            if (tempIsShowChart is not null)
            {
                isShowChart = Convert.ToBoolean(tempIsShowChart.Value);
            }
            var result = await reportRepository.AddReport(headername, menuname, username, selectedquery, condition, menuid, queryString, isShowChart);
            return Ok(result);
        }

        [Route("getreportquery")]
        [HttpPost]
        public async Task<IActionResult> GetReportquery(object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject tempInput = JObject.Parse(inputs.ToString());
            // The report id is read from the headername key; a token there that is an object or
            // array makes the JValue cast throw.
            int Id = (int)((JValue?)tempInput["headername"]);

            var result = await reportRepository.GetReportquery(Id);
            return new JsonResult(result);
        }


        [Route("getreport")]
        [HttpPost]
        public async Task<IActionResult> GetreportbasedonQuery(Object query)
        {
            if (query == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(query.ToString());
            // inputs must be a single JSON value, and its ToString text is what the repository
            // receives, so a string arrives without surrounding quotes.
            var tempQuery = (JValue?)jObject["inputs"];

            var result = await reportRepository.GetreportbasedonQuery(tempQuery.ToString());
            return Ok(result);

        }

        [Route("getmenuid")]
        [HttpPost]
        public async Task<IActionResult> GetmenuidbasedonSearch(Object inputs)
        {
            
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jObject = JObject.Parse(inputs.ToString());
            // A missing or null filtername passes null to the repository.
            var name = (string?)jObject["filtername"];
            var result = await reportRepository.GetmenuidbasedonSearch(name);
            return Ok(result);
        }
    }
}
