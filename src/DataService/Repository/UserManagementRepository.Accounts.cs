using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Npgsql;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Text;

namespace MelsaNix.DataService.Repository
{
    public partial class UserManagementRepository : IUserManagementRepository
    {
        private readonly IDBSelector dBSelector;
        private readonly IConfiguration Configuration;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly ILogger<UserManagementRepository> _logger;
        private readonly IHostApplicationLifetime _lifeTime;

        public UserManagementRepository(IDBSelector _dBSelector, IConfiguration configuration, IUtilitiesRepository _utilitiesRepository, ILogger<UserManagementRepository> logger, IHostApplicationLifetime lifeTime)
        {
            dBSelector = _dBSelector;
            Configuration = configuration;
            utilitiesRepository = _utilitiesRepository;
            _logger = logger;
            _lifeTime = lifeTime;
        }

        /// <summary>
        /// Attempts left out of three; 0 means the account is locked.
        /// </summary>
        public int GetRemainingAttempts(int attempts)
        {
            // Clamped at zero: 0 attempts gives 3, 2 gives 1, and 3 or more give 0. A negative
            // count gives more than 3, for example -1 gives 4.
            return Math.Max(0, 3 - attempts);
        }

        private Task<tbleportalusers?> FindUser(string username)
        {
            // Both sides are lowered, so names that differ only in case match, and the first such
            // row wins.
            return dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Signs the user in and records the session and the address it came from.
        /// </summary>
        public async Task<Userinformation?> UserInformation(string username, string session_id, string password, string jwttoken, IPAddress iPAddress, string challenge)
        {
            // Without a token the credentials go through VerifyUserInformation. With a token, only
            // Validaterequest decides, and a failing token returns null before any session is
            // written.
            if (string.IsNullOrEmpty(jwttoken))
            {
                await VerifyUserInformation(username, password, challenge);
            }
            else if (!await Validaterequest(jwttoken))
            {
                return null;
            }
            // The session is recorded only when session_id parses as an int. Otherwise sign-in
            // goes on with no session row, and request_from is null when no address is given.
            if (int.TryParse(session_id, out int sessionId))
            {
                dBSelector.Add(Global.SelectedDatabase, new tblValidsessions { session_id = sessionId, request_from = iPAddress?.ToString() });
                await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            }
            // Matched case-insensitively like FindUser; null when no portal user has that name.
            return (await GetPortalusers(string.Empty)).FirstOrDefault(u => u.username.ToLower() == username.ToLower());
        }

        public async Task<string?> RefreshToken(string username, string token)
        {
            var user = await GetbyUsername(username);
            if (user == null || !await Validaterequest(token))
            {
                return null;
            }
            // FirstAsync throws when no role row has the user's role_id.
            var role = await dBSelector.Query<tblportalusersroles>(Global.SelectedDatabase).FirstAsync(r => r.role_id == user.role_id);
            return await new JwtService(Configuration, dBSelector).RefreshJWT(username, role.role_name);
        }

        /// <summary>
        /// Signs the user out: the session is closed and the tokens refreshed for it stop applying.
        /// </summary>
        public async Task<bool> ExpireToken(string username)
        {
            var user = await FindUser(username);
            if (user == null)
            {
                return false;
            }
            // Closing the session makes Validaterequest refuse every token of this user. Marking
            // the active token rows inactive keeps those exact tokens refused even after a later
            // sign-in reopens the session.
            user.session_active = false;
            var tokens = await dBSelector.Query<tblblocklistedJwtTokens>(Global.SelectedDatabase).Where(t => t.used_by == user.username && t.is_active).ToListAsync();
            tokens.ForEach(t => t.is_active = false);
            // A single save writes both the closed session and the stopped tokens.
            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "User signed out: " + user.username, "Settings", user.username);
            return true;
        }

        /// <summary>
        /// A token is valid while its user's session is open and it is not a token that was stopped
        /// at sign-out.
        /// </summary>
        public async Task<bool> Validaterequest(StringValues token)
        {
            string jwt = token.ToString();
            // "Bearer " is 7 characters and is matched in any case, so a full header value and a
            // bare token give the same jwt.
            jwt = jwt.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? jwt.Substring(7).Trim() : jwt;
            var handler = new JwtSecurityTokenHandler();
            if (!handler.CanReadToken(jwt))
            {
                return false;
            }
            // ReadJwtToken leaves claim types as written in the payload, so the short "nameid"
            // form is checked alongside the long NameIdentifier URI.
            string? username = handler.ReadJwtToken(jwt).Claims.FirstOrDefault(c => c.Type == "nameid" || c.Type == System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            var user = username == null ? null : await FindUser(username);
            // Only tokens stored with is_active false are refused here; a token with no row passes
            // this check.
            bool stopped = await dBSelector.Query<tblblocklistedJwtTokens>(Global.SelectedDatabase).AnyAsync(t => t.jwt == jwt && !t.is_active);
            return user != null && user.session_active && !stopped;
        }

        public async Task<bool> AddSessionid(string sessionid)
        {
            // int.Parse throws on a non-numeric id, whereas UserInformation skips it. Returns true
            // when at least one row was written.
            dBSelector.Add(Global.SelectedDatabase, new tblValidsessions { session_id = int.Parse(sessionid) });
            return await dBSelector.SaveChangesAsync(Global.SelectedDatabase) > 0;
        }

        public async Task<bool> Userexists()
        {
            // True once any user row exists, whether active or not.
            return await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).AnyAsync();
        }

        public async Task<List<tblportalusersroles>?> GetUserroles()
        {
            return await dBSelector.Query<tblportalusersroles>(Global.SelectedDatabase).OrderBy(r => r.role_id).ToListAsync();
        }

        public async Task<tbleportalusers> GetCurrentUser(string username)
        {
            return await GetbyUsername(username);
        }

        public async Task<bool> UpdatePortalUser(tbleportalusers tbleportalusers)
        {
            var user = await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.user_id == tbleportalusers.user_id);
            if (user == null)
            {
                return false;
            }
            // Runs before any field is assigned, so an exception from it leaves the tracked user
            // unmodified.
            this.ValidateuserName(tbleportalusers.username);
            user.username = tbleportalusers.username;
            user.email = tbleportalusers.email;
            user.is_active = tbleportalusers.is_active;
            // A role_id of 0 keeps the user's current role.
            user.role_id = tbleportalusers.role_id == 0 ? user.role_id : tbleportalusers.role_id;
            user.date_modified = DateTime.Now;
            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "Portal user updated: " + user.username, "Settings", tbleportalusers.owner ?? user.username);
            return true;
        }

        public async Task<bool> DeletePortalUser(tbleportalusers tbleportalusers)
        {
            var user = await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.user_id == tbleportalusers.user_id);
            if (user == null)
            {
                return false;
            }
            // The removed entity stays in memory, so its username can still be logged after the
            // save.
            dBSelector.Remove(Global.SelectedDatabase, user);
            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "Portal user deleted: " + user.username, "Settings", tbleportalusers.owner ?? user.username);
            return true;
        }

        public async Task<bool> Updateemail(string username, string email)
        {
            var user = await FindUser(username);
            if (user == null)
            {
                return false;
            }
            user.email = email;
            user.date_modified = DateTime.Now;
            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "Email updated: " + user.username, "Settings", user.username);
            return true;
        }

        /// <summary>
        /// Sets another user's password (plain text, hashed here with the given bcrypt salt) and
        /// e-mail.
        /// </summary>
        public async Task<bool> UpdateuserPassword(int userid, string loggedinusername, string username, string email, string password, string salt)
        {
            var user = await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.user_id == userid);
            if (user == null)
            {
                return false;
            }
            // Checked before hashing, so the stored hash and salt change only for a password that
            // gets past it.
            this.ValidatePassword(password);
            // The salt must be a bcrypt salt string. The hash text is ASCII, so storing its ASCII
            // bytes loses nothing, and the salt is kept beside it.
            user.password = Encoding.ASCII.GetBytes(BCrypt.Net.BCrypt.HashPassword(password, salt));
            user.salt = salt;
            user.email = email;
            user.date_modified = DateTime.Now;
            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "Password updated: " + user.username, "Settings", loggedinusername);
            return true;
        }

        /// <summary>
        /// Updates the signed-in user. currentpassword is the challenge response for the current
        /// password; password is the new one in plain text and confirmpassword its repetition.
        /// </summary>
        public async Task<bool> updateCurrentUser(int userid, string loggedinusername, string username, string email, string password, string currentpassword, string confirmpassword, string salt, string challenge)
        {
            // The row must match both the id and the signed-in name, so only one's own account can
            // be changed. Any other id returns false.
            var user = await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.user_id == userid && a.username.ToLower() == loggedinusername.ToLower());
            if (user == null)
            {
                return false;
            }
            // Checked before anything is assigned; a wrong current password throws rather than
            // returning false, so callers can tell it from a missing user.
            if (!await Verifycurrentpassword(loggedinusername, challenge, currentpassword))
            {
                throw new Exception("Current password is incorrect");
            }
            this.ValidateuserName(username);
            // An empty new password keeps the stored hash and salt; only the name and e-mail
            // change.
            if (!string.IsNullOrEmpty(password))
            {
                this.ValidatePassword(password);
                if (password != confirmpassword)
                {
                    throw new Exception("Passwords do not match");
                }
                user.password = Encoding.ASCII.GetBytes(BCrypt.Net.BCrypt.HashPassword(password, salt));
                user.salt = salt;
            }
            user.username = username;
            user.email = email;
            user.date_modified = DateTime.Now;
            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "Portal user updated: " + username, "Settings", loggedinusername);
            return true;
        }

        /// <summary>
        /// challenge is the challenge this session was given; password is the response to it.
        /// </summary>
        public async Task<bool> Verifycurrentpassword(string username, string challenge, string password)
        {
            var user = await FindUser(username);
            // The expected response is the HMAC-SHA256 of the stored hash text under the
            // challenge, so the plain password is never used here. An unknown user or a null
            // stored password gives false.
            return user?.password != null && ChallengeResponseMatches(utilitiesRepository.ComputeHmacSha256(Encoding.UTF8.GetString(user.password), challenge), password);
        }

        /// <summary>
        /// Whether the product database "admp" exists on the configured server (asked of the
        /// server's own database, since "admp" may be missing).
        /// </summary>
        public async Task<bool> VerifyDatabaseAsync()
        {
            // Only the exact string "mssql" selects SQL Server; any other value goes to
            // PostgreSQL.
            if (Global.SelectedDatabase == "mssql")
            {
                // The catalog is replaced by master so the connection opens even when admp does
                // not exist.
                using var sqlConnection = new Microsoft.Data.SqlClient.SqlConnection(new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(Configuration["Locations:SqlServerConnection"]) { InitialCatalog = "master" }.ConnectionString);
                await sqlConnection.OpenAsync();
                using var sqlCommand = new Microsoft.Data.SqlClient.SqlCommand("SELECT 1 FROM sys.databases WHERE name = @name", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@name", "admp");
                // ExecuteScalar returns null when no row matches, which means the database is
                // absent.
                return await sqlCommand.ExecuteScalarAsync() != null;
            }
            // The database is replaced by "postgres" for the same reason master is used above.
            using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Configuration["Locations:PostgreSqlConnectionString"]) { Database = "postgres" }.ConnectionString);
            await connection.OpenAsync();
            using var command = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", connection);
            command.Parameters.AddWithValue("@name", "admp");
            return await command.ExecuteScalarAsync() != null;
        }

        /// <summary>
        /// Writes the chosen database and its server into the settings-folder appsettings.json, and
        /// keeps the uploaded files beside it.
        /// </summary>
        public async Task<bool> UpdateAppsetting(List<IFormFile> files, string selectedDatabase, string serverName, string selectedAuthInstance, string username, string password)
        {
            string folder = OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath;
            string path = Path.Combine(folder, "appsettings.json");
            Directory.CreateDirectory(folder);
            // The existing settings file is the base when present. Otherwise the copy in the
            // application folder is the base, so the first write carries its other settings over.
            // Invalid JSON throws here.
            var settings = JObject.Parse(File.Exists(path) ? File.ReadAllText(path) : File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            // Locations is created when absent; the cast throws if it exists but is not an object.
            var locations = (JObject)(settings["Locations"] ??= new JObject());
            locations["SelectedDatabase"] = selectedDatabase;
            if (selectedDatabase == "mssql")
            {
                // Only "Windows" selects integrated security; username and password are then
                // ignored.
                locations["SqlServerConnection"] = selectedAuthInstance == "Windows"
                    ? $"Server={serverName};Database=admp;Integrated Security=True;TrustServerCertificate=True"
                    : $"Server={serverName};Database=admp;User Id={username};Password={password};TrustServerCertificate=True";
            }
            else
            {
                locations["PostgreSqlConnectionString"] = $"Host={serverName};Database=admp;Username={username};Password={password}";
            }
            // A null list is treated as no files.
            foreach (var file in files ?? new List<IFormFile>())
            {
                await SaveAppdata(file, folder);
            }
            // Written after the files, so if saving a file throws, appsettings.json is left as it
            // was.
            await File.WriteAllTextAsync(path, settings.ToString());
            return true;
        }

        public Task<bool> UploadAppdata(IFormFile formFile)
        {
            return SaveAppdata(formFile, Global.linuxappSettingsPath);
        }

        public Task<bool> UploadAppdataWindows(IFormFile formFile)
        {
            return SaveAppdata(formFile, Global.windowsappSettingsPath);
        }

        private static async Task<bool> SaveAppdata(IFormFile formFile, string folder)
        {
            Directory.CreateDirectory(folder);
            // GetFileName drops any directory part of the uploaded name, so the file lands in
            // folder. File.Create overwrites a file of the same name.
            using var stream = File.Create(Path.Combine(folder, Path.GetFileName(formFile.FileName)));
            await formFile.CopyToAsync(stream);
            return true;
        }

        /// <summary>
        /// Keeps one backup schedule: interval is the schedule's name (Daily, Weekly, Monthly) and
        /// backupName the name of the backup.
        /// </summary>
        public async Task<bool> SetApplicationBackup(string interval, string backupName, bool is_active)
        {
            // The row with the lowest backup_id is the one schedule kept; a new row is made only
            // when none exists.
            var backup = await dBSelector.Query<tblApplicationBackup>(Global.SelectedDatabase).OrderBy(a => a.backup_id).FirstOrDefaultAsync();
            if (backup == null)
            {
                backup = new tblApplicationBackup { date_created = DateTime.Now, owner = "system" };
                dBSelector.Add(Global.SelectedDatabase, backup);
            }
            backup.backup_interval_name = interval;
            backup.backup_name = backupName;
            backup.is_active = is_active;
            backup.date_modified = DateTime.Now;
            // date_modified changes on every call, so saving an existing row always reports a
            // change.
            return await dBSelector.SaveChangesAsync(Global.SelectedDatabase) > 0;
        }

        /// <summary>
        /// Writes a script of the database into the backups folder of the application data.
        /// </summary>
        public async Task<bool> ApplicationBackup(string username)
        {
            string folder = Path.Combine(Global.appDataPath, "backups");
            Directory.CreateDirectory(folder);
            // Names resolve to the second, so two backups within the same second target the same
            // file.
            string file = Path.Combine(folder, "admp_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".sql");
            bool done;
            if (Global.SelectedDatabase == "mssql")
            {
                done = await GenerateFullSqlScript(Configuration["Locations:SqlServerConnection"], file);
            }
            else
            {
                var builder = new NpgsqlConnectionStringBuilder(Configuration["Locations:PostgreSqlConnectionString"]);
                var start = new System.Diagnostics.ProcessStartInfo("pg_dump") { RedirectStandardError = true };
                // ArgumentList passes each item as its own argument, so values with spaces need no
                // quoting.
                foreach (var argument in new[] { "-h", builder.Host, "-p", builder.Port.ToString(), "-U", builder.Username, "-f", file, builder.Database })
                {
                    start.ArgumentList.Add(argument);
                }
                // pg_dump takes no password argument; the environment variable lets it run without
                // prompting.
                start.Environment["PGPASSWORD"] = builder.Password;
                // pg_dump must be findable on PATH; Process.Start throws when it is not.
                using var process = System.Diagnostics.Process.Start(start);
                await process.WaitForExitAsync();
                // Only exit code 0 counts as a written backup.
                done = process.ExitCode == 0;
            }
            await utilitiesRepository.AddLogs(done ? LogSeverity.Information : LogSeverity.Error, "User Interface", "Application backup", (done ? "Backup written: " : "Backup failed: ") + file, "Settings", username);
            return done;
        }

        /// <summary>
        /// The account the server runs under.
        /// </summary>
        public Task<string?> GetServerUser()
        {
            return Task.FromResult<string?>(Environment.UserName);
        }
    }
}
