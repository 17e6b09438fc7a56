using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// Sign-in of portal users (challenge, sign-in, token refresh, sign-out, the first user), the
    /// portal users, the signed-in user's own details, the application settings and backup.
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

        /// <summary>
        /// Reachable without a token. Returns whatever ValidateLoginUser gives for the username.
        /// The login endpoint later takes this challenge back together with the password.
        /// </summary>
        [AllowAnonymous]
        [Route("challenge")]
        [HttpPost]
        public async Task<IActionResult> GetChallenge(Object inputs)
        {
            // The body binds to a plain object and is re-read as JSON text. A missing key casts to
            // a null string and is passed on as null, not rejected here.
            JObject jObject = JObject.Parse(inputs.ToString());
            return Ok(await userManagementRepository.ValidateLoginUser((string)jObject["username"]));
        }

        [AllowAnonymous]
        [Route("login")]
        [HttpPost]
        public async Task<IActionResult> Login(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            // Username, password and challenge are forwarded as sent; the controller checks none
            // of them.
            return Ok(await userManagementRepository.VerifyUserInformation((string)jObject["username"], (string)jObject["password"], (string)jObject["challenge"]));
        }

        [Route("refresh")]
        [HttpPost]
        public async Task<IActionResult> Refresh()
        {
            // Needs a valid token because of the class-level Authorize. The whole Authorization
            // header value is forwarded as received, scheme included.
            return Ok(await userManagementRepository.RefreshToken(User.FindFirstValue(ClaimTypes.NameIdentifier), Request.Headers.Authorization));
        }

        [Route("logout")]
        [HttpPost]
        public async Task<IActionResult> Logout()
        {
            // The name identifier claim of the token, not a body field, decides whose token is
            // expired.
            return Ok(await userManagementRepository.ExpireToken(User.FindFirstValue(ClaimTypes.NameIdentifier)));
        }

        [AllowAnonymous]
        [Route("userexists")]
        [HttpGet]
        public async Task<IActionResult> UserExists()
        {
            // Anonymous, like adminsalt and createadmin, so it answers before any user can sign
            // in.
            return Ok(await userManagementRepository.Userexists());
        }

        [AllowAnonymous]
        [Route("adminsalt")]
        [HttpPost]
        public async Task<IActionResult> GetAdminSalt(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            // Anonymous. Returns what ValidateAdminUser gives for the posted username.
            return Ok(await userManagementRepository.ValidateAdminUser((string)jObject["username"]));
        }

        [AllowAnonymous]
        [Route("createadmin")]
        [HttpPost]
        public async Task<IActionResult> CreateAdmin(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            // Anonymous and without CheckPermissions. Unlike createuser, it goes to
            // CreatePortalUser.
            return Ok(await userManagementRepository.CreatePortalUser((string)jObject["username"], (string)jObject["password"], (string)jObject["email"], (string)jObject["usertype"], (string)jObject["salt"]));
        }

        /// <summary>
        /// Only the role "Standard User" (or a token without a role) may change users and settings.
        /// </summary>
        private void CheckPermissions()
        {
            // Only the first role claim is read. A token with no role claim passes.
            var role = User.FindFirst(ClaimTypes.Role);
            if (role != null && role.Value != "Standard User")
            {
                // Thrown rather than returned as a status; nothing in this controller catches it.
                throw new AccessViolationException("Action is invalid");
            }
        }

        /// <summary>
        /// The null-forgiving operator only silences the compiler. Without the claim, null is
        /// passed on to the repository.
        /// </summary>
        private string CurrentUsername => User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        [Route("users")]
        [HttpGet]
        public async Task<IActionResult> GetUsers()
        {
            // The caller's name comes from the token, never from the request.
            return Ok(await userManagementRepository.GetPortalusers(CurrentUsername));
        }

        [Route("roles")]
        [HttpGet]
        public async Task<IActionResult> GetRoles()
        {
            return Ok(await userManagementRepository.GetUserroles());
        }

        [Route("currentuser")]
        [HttpGet]
        public async Task<IActionResult> GetCurrentUser()
        {
            return Ok(await userManagementRepository.GetCurrentUser(CurrentUsername));
        }

        [Route("usersalt")]
        [HttpPost]
        public async Task<IActionResult> GetUserSalt(Object inputs)
        {
            // The check runs before parsing, so a rejected caller gets the permission error and
            // never a body parse error.
            CheckPermissions();
            JObject jObject = JObject.Parse(inputs.ToString());
            // Every call from this endpoint passes the fixed text "newuser" as the second
            // argument.
            return Ok(await userManagementRepository.ValidatePortalUser((string)jObject["username"], "newuser"));
        }

        [Route("createuser")]
        [HttpPost]
        public async Task<IActionResult> CreateUser(Object inputs)
        {
            CheckPermissions();
            JObject jObject = JObject.Parse(inputs.ToString());
            // Takes the same fields as createadmin, but goes through CreateUser and sits behind
            // CheckPermissions.
            return Ok(await userManagementRepository.CreateUser((string)jObject["username"], (string)jObject["password"], (string)jObject["email"], (string)jObject["usertype"], (string)jObject["salt"]));
        }

        [Route("updateuser")]
        [HttpPost]
        public async Task<IActionResult> UpdateUser(Object inputs)
        {
            CheckPermissions();
            // Body fields map onto tbleportalusers by name. Fields the body leaves out keep the
            // type's defaults.
            var user = JObject.Parse(inputs.ToString()).ToObject<tbleportalusers>();
            // owner always comes from the token and overwrites any owner sent in the body.
            user.owner = CurrentUsername;
            return Ok(await userManagementRepository.UpdatePortalUser(user));
        }

        [Route("deleteuser")]
        [HttpPost]
        public async Task<IActionResult> DeleteUser(Object inputs)
        {
            CheckPermissions();
            var user = JObject.Parse(inputs.ToString()).ToObject<tbleportalusers>();
            // Same owner rule as updateuser.
            user.owner = CurrentUsername;
            return Ok(await userManagementRepository.DeletePortalUser(user));
        }

        [Route("updatecurrentuser")]
        [HttpPost]
        public async Task<IActionResult> UpdateCurrentUser(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            // The (int) cast throws when user_id is missing or null, while the string fields just
            // pass null. There is no CheckPermissions here, so any signed-in role may call it.
            return Ok(await userManagementRepository.updateCurrentUser((int)jObject["user_id"], CurrentUsername, (string)jObject["username"], (string)jObject["email"], (string)jObject["password"], (string)jObject["currentpassword"], (string)jObject["passwordoriginal"], (string)jObject["salt"], (string)jObject["challenge"]));
        }

        [Route("verifypassword")]
        [HttpPost]
        public async Task<IActionResult> VerifyPassword(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            // Only the token's own user is checked; the body cannot name another user.
            return Ok(await userManagementRepository.Verifycurrentpassword(CurrentUsername, (string)jObject["challenge"], (string)jObject["password"]));
        }

        [Route("updatepassword")]
        [HttpPost]
        public async Task<IActionResult> UpdatePassword(Object inputs)
        {
            CheckPermissions();
            JObject jObject = JObject.Parse(inputs.ToString());
            // Sits behind CheckPermissions, unlike updatecurrentuser. user_id is cast the same way
            // and throws when absent.
            return Ok(await userManagementRepository.UpdateuserPassword((int)jObject["user_id"], CurrentUsername, (string)jObject["username"], (string)jObject["email"], (string)jObject["password"], (string)jObject["salt"]));
        }

        [Route("updateemail")]
        [HttpPost]
        public async Task<IActionResult> UpdateEmail(Object inputs)
        {
            JObject jObject = JObject.Parse(inputs.ToString());
            // No permission check. The email is set for the token's user only.
            return Ok(await userManagementRepository.Updateemail(CurrentUsername, (string)jObject["email"]));
        }

        [Route("checkappsettings")]
        [HttpGet]
        public async Task<IActionResult> CheckAppsettings()
        {
            // Any signed-in user may read the settings; changing them needs CheckPermissions.
            return Ok(await userManagementRepository.CheckAppsettings());
        }

        [Route("modifyappsettings")]
        [HttpPost]
        public async Task<IActionResult> ModifyAppsettings()
        {
            CheckPermissions();
            return Ok(await userManagementRepository.ModifyAppsettings());
        }

        /// <summary>
        /// Multipart: the form field "settings" holds {selectedDatabase, serverName,
        /// selectedAuthInstance, username, password}; the files are kept beside the settings.
        /// </summary>
        [Route("updateappsetting")]
        [HttpPost]
        public async Task<IActionResult> UpdateAppsetting()
        {
            CheckPermissions();
            // The "settings" form field must be present and hold a JSON object. Otherwise
            // JObject.Parse throws before the repository is called.
            JObject jObject = JObject.Parse((string)Request.Form["settings"]);
            // All uploaded files are passed on, in the order the form lists them.
            return Ok(await userManagementRepository.UpdateAppsetting(Request.Form.Files.ToList(), (string)jObject["selectedDatabase"], (string)jObject["serverName"], (string)jObject["selectedAuthInstance"], (string)jObject["username"], (string)jObject["password"]));
        }

        [Route("uploadappdata")]
        [HttpPost]
        public async Task<IActionResult> UploadAppdata()
        {
            CheckPermissions();
            // Only the first file is used, and the indexer throws when no file was sent. Linux and
            // every other platform go to different repository methods.
            var file = Request.Form.Files[0];
            return Ok(OperatingSystem.IsLinux() ? await userManagementRepository.UploadAppdata(file) : await userManagementRepository.UploadAppdataWindows(file));
        }

        [Route("verifydatabase")]
        [HttpGet]
        public async Task<IActionResult> VerifyDatabase()
        {
            return Ok(await userManagementRepository.VerifyDatabaseAsync());
        }

        [Route("serveruser")]
        [HttpGet]
        public async Task<IActionResult> GetServerUser()
        {
            return Ok(await userManagementRepository.GetServerUser());
        }

        [Route("sqlinstances")]
        [HttpGet]
        public async Task<IActionResult> GetSqlInstances()
        {
            return Ok(await userManagementRepository.GetLocalSqlInstancesAsync());
        }

        [Route("setbackup")]
        [HttpPost]
        public async Task<IActionResult> SetBackup(Object inputs)
        {
            CheckPermissions();
            JObject jObject = JObject.Parse(inputs.ToString());
            // interval and condition may be null. The (bool) cast throws when is_active is missing
            // or null.
            return Ok(await userManagementRepository.SetApplicationBackup((string)jObject["interval"], (string)jObject["condition"], (bool)jObject["is_active"]));
        }

        [Route("backup")]
        [HttpPost]
        public async Task<IActionResult> Backup()
        {
            CheckPermissions();
            // The caller's name from the token is passed along with the backup request.
            return Ok(await userManagementRepository.ApplicationBackup(CurrentUsername));
        }
    }
}
