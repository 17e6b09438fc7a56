/*
 * Serves authentication schemes, application backups and authentication details on GET routes
 * under api/authentication. It also accepts dashboard credentials and optional uploaded files
 * through a form POST. Each action passes straight through to IAuthenticationRepository.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;


namespace MelsaNix.Controllers
{
    /// <summary>
    /// The class-level [Authorize] is the only gate for the three GET actions, while AddAuthData
    /// also checks the role.
    /// </summary>
    [Authorize]
    [Route("api/authentication")]
    [ApiController]
    public class AuthenticationController : ControllerBase
    {
        #region "Local Variables"
        private readonly IAuthenticationRepository authenticateRepository;
        private readonly IUtilitiesRepository utilitiesRepository;
        #endregion

        #region "Contructors"
        public AuthenticationController(IAuthenticationRepository _authenticateRepository, IUtilitiesRepository _utilitiesRepository)
        {
            authenticateRepository = _authenticateRepository;
            utilitiesRepository = _utilitiesRepository;
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Method to Get Schemes
        /// </summary>
        /// <returns>An IEnumerable containing a list of Schemes.</returns>
        [HttpGet("schemes")]
        public async Task<IEnumerable<Scheme>> GetSchemes()
        {
            // The sequence is returned as is, and ASP.NET Core serialises it with a 200 status,
            // just like the Ok results below.
            var res=(await authenticateRepository.GetSchemes());
            return res;
        }
        /// <summary>
        /// Method to Get Application Backups
        /// </summary>
        /// <returns>An IActionResult containing a list of application backups.</returns>
        [HttpGet("backups")]
        public async Task<IActionResult> GetAppBackups()
        {
            var res = (await authenticateRepository.GetAppBackups());
            return Ok(res);
        }
        [HttpGet("authdata")]
        public async  Task<IActionResult> GetAuthenticationDetails()
        {
           var res= (await authenticateRepository.GetAuthenticationDetails());
            return Ok(res);
        }
        [HttpPost]
        [Route("addauthdata")]
        public async Task<IActionResult> AddAuthData()
        {
            #region "Check Permissions"
            // Only the first role claim counts. Any value other than "Standard User" throws, and a
            // caller with no role claim passes.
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
            // Accessing the form data
            var jsonObject = JObject.Parse((string)Request.Form["settings"]);
            //Get the data from the JSON settings
            var dashData = jsonObject.ToObject<DashCredentials>();

            // Reading Request.Form needs a form content type such as multipart/form-data, and the
            // form needs the settings field parsed above. Every uploaded file is copied into this
            // list, which stays empty when no files were sent; the repository receives it either
            // way.
            List<IFormFile> filesList = new List<IFormFile>();

            // Accessing the files
            if (Request.Form.Files.Count > 0)
            {
                foreach (var file in Request.Form.Files)
                {
                    filesList.Add(file);
                }
            }

            // JsonResult serialises the repository result as the response body.
            var result = await authenticateRepository.AddAuthData(dashData, filesList);
            return new JsonResult(result);
        }
        #endregion
    }
}
