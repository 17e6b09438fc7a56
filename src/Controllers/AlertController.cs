/*
 * Receives alert filter requests as JSON bodies on four POST routes, checks the caller's role,
 * reads named fields out of the body and passes them to IAlertRepository with the caller's remote
 * IP address. Whatever the repository returns is sent back as a 200 response. Every action runs
 * the same role check and the same null-body check before it parses anything. The actions differ
 * in how strict the parsing is: GetFiltercollection gives missing fields a default, while the
 * other three expect every field they read to be present.
 */
using MelsaNix.DataAccess;
using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Claims;

namespace MelsaNix.Controllers
{

    /// <summary>
    /// Every action needs an authenticated user, and the role checks inside the actions narrow this
    /// further. With [controller] in the template, the routes start with api/Alert.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class AlertController : ControllerBase
    {
        #region "Local Variables"
        private readonly IAlertRepository alertRepository;
        private readonly IUtilitiesRepository utilitiesRepository;
        #endregion
        #region "Controllers"
        /// <summary>
        /// Both repositories come from dependency injection and are kept for the life of the
        /// controller instance.
        /// </summary>
        public AlertController(IAlertRepository _alertRepository, IUtilitiesRepository _utilitiesRepository)
        {
            alertRepository = _alertRepository;
            utilitiesRepository = _utilitiesRepository;
        }
        #endregion
        #region "Methods"
        /// <summary>
        /// Method to Get Filtercollection
        /// </summary>
        /// <returns>An IActionResult containing a list of filter data.</returns>
        [HttpPost("filtercollection")]
        public async Task<IActionResult> GetFiltercollection([FromBody] dynamic data)
        {
            #region "Check Permissions"
            // Only the first role claim is looked at. A request passes when the identity is not a
            // ClaimsIdentity, when it has no role claim, or when that claim is exactly "Standard
            // User" (case-sensitive). Any other role value throws AccessViolationException instead
            // of returning a result.
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userRoleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRoleClaim != null && userRoleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            #endregion
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            // The body is turned back into JSON text and parsed as a JObject so that fields can be
            // read by name. JObject.Parse throws if the body is not a JSON object, for example
            // when it is an array.
            var jsonObject = JObject.Parse(data.ToString()!);
            // Each field is optional here: the indexer yields null for an absent key. The cast
            // throws InvalidCastException if the value is an object or an array rather than a
            // plain value.
            JValue? hostnameval = (JValue?)jsonObject["hostname"];
            JValue? target_idval = (JValue?)jsonObject["target_id"];
            JValue? usernameval = (JValue?)jsonObject["username"];
            JValue? session_idval = (JValue?)jsonObject["session_id"];
            JValue? group_nameval = (JValue?)jsonObject["group_name"];
            JValue? connection_idval = (JValue?)jsonObject["connection_id"];

            // These are the values used when a field is absent: null for the strings and 0 for
            // target_id.
            string? hostname = null;
            int target_id = 0;
            string? username = null;
            string? session_id = null;
            string? group_name = null;
            string? connection_id = null;
            #region "Getting data from request"
            if (hostnameval != null)
            {
                hostname = Convert.ToString(hostnameval.Value);
            }
            if (target_idval != null)
            {
                // Convert.ToInt32 accepts a number or a numeric string, so 7 and "7" both give 7.
                // A non-numeric string such as "abc" throws FormatException.
                target_id = Convert.ToInt32(target_idval.Value);
            }
            if (usernameval != null)
            {
                username = Convert.ToString(usernameval.Value);
            }
            if (session_idval != null)
            {
                session_id = Convert.ToString(session_idval.Value);
            }
            if (group_nameval != null)
            {
                group_name = Convert.ToString(group_nameval.Value);
            }
            if (connection_idval != null)
            {
                connection_id = Convert.ToString(connection_idval.Value);
            }
            #endregion
            // The caller's address is taken from the connection, not from the body.
            var ipaddress = HttpContext.Connection.RemoteIpAddress!;
            var res = await alertRepository.GetFiltercollection(hostname, target_id, ipaddress, username, session_id, group_name, connection_id);
            return Ok(res);
        }
        /// <summary>
        /// Method to Get Filtercollection from DB
        /// </summary>
        /// <returns>An IActionResult containing a list of filter data.</returns>
        [HttpPost("filtercollectionfromdb")]
        public async Task<IActionResult> GetfiltercollectionfromDB([FromBody] dynamic data)
        {
            #region "Check Permissions"
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userRoleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRoleClaim != null && userRoleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            #endregion
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var ipaddress = HttpContext.Connection.RemoteIpAddress!;
            var jsonObject = JObject.Parse(data.ToString()!);
            // Every field is required here, and each one is read under a different name from the
            // one it gets locally: system_name becomes systemname, system_id becomes targetid,
            // user_id becomes userid, json_response becomes jsondata and json_response2 becomes
            // status_json.
            string systemname = ((JValue)jsonObject["system_name"]!).Value<string>()!;
            // Value<int>() converts the token, so both 15 and "15" give 15.
            int targetid = ((JValue)jsonObject["system_id"]!).Value<int>()!;
            string userid = ((JValue)jsonObject["user_id"]!).Value<string>()!;
            string jsondata = ((JValue)jsonObject["json_response"]!).Value<string>()!;
            string status_json = ((JValue)jsonObject["json_response2"]!).Value<string>()!;

            // The arguments are passed in a different order from the one the fields are read in:
            // the two JSON strings come before userid.
            var res = await alertRepository.filtercollectionfromDB(systemname, targetid, jsondata, status_json, userid, ipaddress);
            return Ok(res);
        }
        /// <summary>
        /// Method for subscribing Filter Collection
        /// </summary>
        [HttpPost("subscribefiltercollection")]
        public async Task<IActionResult> SubscribeFiltercollection([FromBody] dynamic inputs)
        {
            #region "Check Permissions"
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userRoleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRoleClaim != null && userRoleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            #endregion
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var jsonObject = JObject.Parse(inputs.ToString()!);
            // All six values and both arrays must be in the body. The null-forgiving operators
            // only affect compiler warnings and add no check at run time.
            JValue? systemname = (JValue?)jsonObject["systemname"]!;
            JValue? targetid = (JValue?)jsonObject["target_id"]!;
            JValue? username = (JValue?)jsonObject["username"]!;
            JValue? session_id = (JValue?)jsonObject["session_id"]!;
            JValue? group_nameval = (JValue?)jsonObject["group_name"]!;
            JValue? connection_id = (JValue?)jsonObject["connection_id"]!;
            // The array under filtercollection is passed to the repository first, and the one
            // under unsuscribedcollection (spelled that way in the JSON) is passed second. Each
            // element is mapped onto a Filtercollection by property name.
            JArray alertfilter = (JArray?)jsonObject["filtercollection"]!;
            JArray Unsuscribeddata = (JArray?)jsonObject["unsuscribedcollection"]!;
            List<Filtercollection> alertfiltercollection = alertfilter.ToObject<List<Filtercollection>>()!;
            List<Filtercollection> filtercollection = Unsuscribeddata.ToObject<List<Filtercollection>>()!;
            var ipaddress = HttpContext.Connection.RemoteIpAddress!;
            // JValue.ToString gives the plain value without JSON quotes, so "srv01" arrives as
            // srv01. Convert.ToInt32 works on the JValue itself because it implements
            // IConvertible, so 42 and "42" both give 42.
            var res = await alertRepository.SubscribeFiltercollection(systemname.ToString()!, Convert.ToInt32(targetid),
                alertfiltercollection, filtercollection, ipaddress, username.ToString()!,
                session_id.ToString()!, group_nameval.ToString()!, connection_id.ToString()!);
            return Ok(res);
        }
        /// <summary>
        /// Method for unsubscribing Filter Collection
        /// </summary>
        [HttpPost("unsubscribefiltercollection")]
        public async Task<IActionResult> UnsubscribeFiltercollection([FromBody] dynamic inputs)
        {
            #region "Check Permissions"
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userRoleClaim = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRoleClaim != null && userRoleClaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            #endregion
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            var jsonObject = JObject.Parse(inputs.ToString()!);
            // Reads the same fields as SubscribeFiltercollection except connection_id, which is
            // neither read nor passed on.
            JValue? systemname = (JValue?)jsonObject["systemname"]!;
            JValue? targetid = (JValue?)jsonObject["target_id"]!;
            JValue? username = (JValue?)jsonObject["username"]!;
            JValue? session_id = (JValue?)jsonObject["session_id"]!;
            JValue? group_nameval = (JValue?)jsonObject["group_name"]!;
            // In this route, the list handed to UnsubscribeFiltercollection sits under the key
            // filtercollection, not under unsuscribedcollection as in the subscribe route.
            JArray Unsuscribeddata = (JArray?)jsonObject["filtercollection"]!;
            List<Filtercollection> filtercollection = Unsuscribeddata.ToObject<List<Filtercollection>>()!;
            var ipaddress = HttpContext.Connection.RemoteIpAddress!;
            var res = await alertRepository.UnsubscribeFiltercollection(systemname.ToString()!, Convert.ToInt32(targetid), filtercollection, ipaddress, username.ToString()!,
                session_id.ToString()!, group_nameval.ToString()!);
            return Ok(res);
        }
        #endregion
    }
}
