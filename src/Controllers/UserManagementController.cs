using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// Sign-in of portal users: challenge, sign-in, token refresh, sign-out, and the first user.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class UserManagementController : ControllerBase
    {
        private readonly IUserManagementRepository userManagementRepository;

        public UserManagementController(IUserManagementRepository _userManagementRepository)
        {
            userManagementRepository = _userManagementRepository;
        }

        [AllowAnonymous]
        [Route("challenge")]
        [HttpPost]
        public async Task<IActionResult> GetChallenge(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            return Ok(await userManagementRepository.ValidateLoginUser((string)jObject["username"]));
        }

        [AllowAnonymous]
        [Route("login")]
        [HttpPost]
        public async Task<IActionResult> Login(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            return Ok(await userManagementRepository.VerifyUserInformation((string)jObject["username"], (string)jObject["password"], (string)jObject["challenge"]));
        }

        [Route("refresh")]
        [HttpPost]
        public async Task<IActionResult> Refresh()
        {
            return Ok(await userManagementRepository.RefreshToken(User.FindFirstValue(ClaimTypes.NameIdentifier), Request.Headers.Authorization));
        }

        [Route("logout")]
        [HttpPost]
        public async Task<IActionResult> Logout()
        {
            return Ok(await userManagementRepository.ExpireToken(User.FindFirstValue(ClaimTypes.NameIdentifier)));
        }

        [AllowAnonymous]
        [Route("userexists")]
        [HttpGet]
        public async Task<IActionResult> UserExists()
        {
            return Ok(await userManagementRepository.Userexists());
        }

        [AllowAnonymous]
        [Route("adminsalt")]
        [HttpPost]
        public async Task<IActionResult> GetAdminSalt(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            return Ok(await userManagementRepository.ValidateAdminUser((string)jObject["username"]));
        }

        [AllowAnonymous]
        [Route("createadmin")]
        [HttpPost]
        public async Task<IActionResult> CreateAdmin(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            return Ok(await userManagementRepository.CreatePortalUser((string)jObject["username"], (string)jObject["password"], (string)jObject["email"], (string)jObject["usertype"], (string)jObject["salt"]));
        }
    }
}
