/*
 * Manages portal user accounts and the first-run appsettings setup. A sign-up call
 * (ValidatePortalUser with "newuser", or ValidateAdminUser for the very first account) inserts a
 * placeholder row that has a fresh bcrypt salt and a null password. A later CreateUser or
 * CreatePortalUser call finds that row by case-insensitive username and fills in the bcrypt hash,
 * email and role. For login, ValidateLoginUser or ValidatePortalUser returns a new random
 * challenge together with the stored salt and iterations. The appsettings methods copy
 * appsettings.json into the per-OS settings folder when it is missing; on Windows they also move
 * an existing 1.0 database to 1.1.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using System.Security;
using System.Text;
using Microsoft.Data.SqlClient;
using OperatingSystem = System.OperatingSystem;
using System.Runtime.InteropServices;
using Npgsql;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Provides methods for user management,Authentication
    /// </summary>
    public partial class UserManagementRepository : IUserManagementRepository
    {
        /// <summary>
        /// Returns every user joined to its role, leaving out the caller's own username. Because
        /// the join is an inner join, a row whose role_id matches no role is not returned, for
        /// example a placeholder created with role_id 0 when no role has id 0.
        /// </summary>
        public async Task<List<Userinformation>> GetPortalusers(string username)
        {
            // The username filter is written after the projection but is still part of the same
            // query, so it is applied to the joined rows before they are loaded.
            return await (from s in dBSelector.Query<tbleportalusers>(Global.SelectedDatabase)
                                    join c in dBSelector.Query<tblportalusersroles>(Global.SelectedDatabase) on s.role_id equals c.role_id
                                    select new Userinformation
                                    {
                                        user_id = s.user_id,
                                        usertype = c.role_string,
                                        username = s.username,
                                        email = s.email,
                                        is_active = s.is_active,
                                        created_by = s.owner,
                                        text = c.role_name,
                                        role_id=c.role_id,

                                    }).Where(a => a.username != username).ToListAsync();
        }
        /// <summary>
        /// Converts a SecureString to an unsecured string.
        /// </summary>
        /// <param name="secureString">The SecureString to convert.</param>
        /// <returns>The unsecured string.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the secureString parameter is null.</exception>
        public static string ConvertToUnsecureString(SecureString secureString)
        {
            // The null check runs before any unmanaged memory is allocated, so nothing needs
            // freeing on this path.
            if (secureString == null)
            {
                throw new ArgumentNullException(nameof(secureString));
            }

            var unmanagedString = IntPtr.Zero;
            try
            {
                // The secure contents are copied into an unmanaged UTF-16 buffer, and a managed
                // string is then built from that buffer; the managed string is the only copy that
                // outlives this method.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // The finally block zeroes and frees the unmanaged buffer even when the string
                // conversion throws, so the plain-text characters do not stay in unmanaged memory.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Converts a string to a SecureString.
        /// </summary>
        /// <param name="str">The string to convert.</param>
        /// <returns>The SecureString representation of the string.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the str parameter is null or empty.</exception>
        public static SecureString ConvertToSecureString(string str)
        {
            // An empty string is rejected with the same ArgumentNullException as null, so callers
            // cannot create an empty SecureString here.
            if (string.IsNullOrEmpty(str))
            {
                throw new ArgumentNullException(nameof(str));
            }

            var secureString = new SecureString();
            foreach (char c in str)
            {
                secureString.AppendChar(c);
            }
            // After MakeReadOnly, any later AppendChar or Clear on the returned instance throws.
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// Creates a new user with the given username, password, and email.
        /// </summary>
        /// <param name="username">The user's username.</param>
        /// <param name="password">The user's password.</param>
        /// <param name="email">The user's email.</param>
        /// <param name="salt">The randomly generated salt.</param>
        /// <returns>A boolean indicating whether the user was successfully created.</returns>
        public async Task<bool> CreateUser(string username, string password, string email, string usertype, string salt)
        {
            // Stays false unless a placeholder row exists for this username with a null password.
            bool createduser = false;
            // Both validators throw on failure rather than returning false, so an invalid username
            // or password ends the call with an exception before any query runs.
            this.ValidateuserName(username);
            this.ValidatePassword(password);
            //Fetch role id based on role string
            var userRoleId = await this.dBSelector.Query<tblportalusersroles>(Global.SelectedDatabase).Where(a => a.role_string == usertype.Trim()).FirstOrDefaultAsync();

            // Both sides are lowercased, so "Admin" finds a placeholder stored as "admin".
            tbleportalusers tbleportalusers = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();

            // A null password marks a row from the sign-up step that has not been completed. A row
            // that already has a password is left untouched, and the method returns false.
            if (tbleportalusers != null && tbleportalusers.password == null)
            {
                // The salt passed in carries the bcrypt cost. A salt made by GenerateSalt(10, 'a')
                // gives a "$2a$10$..." hash.
                var hashPassword = BCrypt.Net.BCrypt.HashPassword(password, salt);
                tbleportalusers.username = username;
                // A bcrypt hash is made of ASCII characters only, so encoding it as ASCII bytes
                // loses nothing.
                tbleportalusers.password = Encoding.ASCII.GetBytes(hashPassword);
                tbleportalusers.salt = salt;
                // "10" matches the cost of 10 used by GenerateSalt in this class, and login
                // returns this value to the client.
                tbleportalusers.iterations = "10";
                tbleportalusers.email = email;
                tbleportalusers.date_created = DateTime.Now;
                tbleportalusers.is_active = true;
                // The role found by role_string replaces the placeholder's role_id of 0.
                tbleportalusers.role_id = userRoleId.role_id;
                await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                createduser = true;
                // The row is read again after saving so that the log entry uses the username as
                // stored.
                tbleportalusers = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();

                await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "Portal user created: " + tbleportalusers.username, "Settings", tbleportalusers.username);
            }

            return createduser;
        }

        /// <summary>
        /// Validates the given username.
        /// </summary>
        /// <param name="username">The username to validate.</param>
        /// <returns>A boolean indicating whether the username is valid.</returns>
        public bool ValidateuserName(string username)
        {
            // Returns true whenever it returns at all; every failure is an exception carrying a
            // user-facing message.
            bool isvalid = false;
            // The length is measured after trimming, but the trimmed value is not stored. For
            // example, "  ab  " counts as 2 characters and is rejected, even though it is 6
            // characters long.
            int usernamelength = username.Trim().Length;
            if (usernamelength < 3)
            {
                // A plain Exception is thrown, so callers can tell the two limits apart only by
                // the message text.
                throw new Exception("Username must have minimum 3 characters.");
            }
            else if (usernamelength > 32)
            {
                throw new Exception("Username should not have more than 32 characters.");
            }
            else
                isvalid = true;
            return isvalid;
        }

        /// <summary>
        /// Validates the given password.
        /// </summary>
        /// <param name="password">The password to validate.</param>
        /// <returns>A boolean indicating whether the password is valid.</returns>
        public bool ValidatePassword(string password)
        {
            bool isvalid = false;
            // The raw length is used with no trimming, so spaces count toward the minimum of 8.
            int passwordlength = password.Length;
            if (passwordlength < 8)
            {
                throw new Exception("Password must have minimum 8 characters.");
            }
            else
                isvalid = true;
            return isvalid;
        }
        /// <summary>
        /// Creates a new portal user with the given username, password, email, user type, and salt.
        /// </summary>
        public async Task<bool> CreatePortalUser(string username, string password, string email, string usertype, string salt)
        {
            // Same flow as CreateUser, but this one also resets session_active.
            bool isuserCreated = false;
            // Any exception raised inside this try, validation failures included, is handled by
            // the catch below. The catch removes this username's unfinished row and rethrows.
            try
            {

                // These validators run inside the try, so a failed validation reaches the catch
                // and is reported under its generic message.
                this.ValidateuserName(username);
                this.ValidatePassword(password);
                //Fetch role id based on role string
                var userRoleid = await this.dBSelector.Query<tblportalusersroles>(Global.SelectedDatabase).Where(a => a.role_string == usertype.Trim()).FirstOrDefaultAsync();
                // The lookup is case-insensitive, just as in CreateUser.
                tbleportalusers tbleportalusers = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();
                // Only an unfinished row (null password) is completed; when this condition is
                // false, nothing is written and the method returns false.
                if (tbleportalusers != null && tbleportalusers.password == null)
                {
                    var hashPassword = BCrypt.Net.BCrypt.HashPassword(password, salt);
                    tbleportalusers.password = Encoding.ASCII.GetBytes(hashPassword);
                    tbleportalusers.email = email;
                    tbleportalusers.date_created = DateTime.Now;
                    tbleportalusers.is_active = true;
                    tbleportalusers.salt = salt;
                    tbleportalusers.iterations = "10";
                    // Marks the new account as having no live session.
                    tbleportalusers.session_active = false;
                    tbleportalusers.role_id = userRoleid.role_id;
                    await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    isuserCreated = true;
                    tbleportalusers = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();
                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Portal users", "Portal user created: " + tbleportalusers.username, "Settings", tbleportalusers.username);
                }
            }
            catch (Exception)
            {
                //Removing created user in case of api failure: only the unfinished row (null
                // password), never a completed user.
                dBSelector.RemoveRange(Global.SelectedDatabase, dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.password == null));
                // Every failure, whether a validation message, a missing role or a database error,
                // is rethrown as this one message. The original exception is not attached.
                throw new Exception("Problem while creating user :" + username);
            }
            return isuserCreated;
        }

        /// <summary>
        /// Calculates challenge,password salt and iterations from object
        /// </summary>
        /// <param name="username"> Accepts the parm as user name </param>
        /// <returns> Created and challenge,password salt ,iterations</returns>
        public async Task<CryptoInfo> ValidateLoginUser(string username)
        {
            // Stays null only until the branch below either fills it or throws, so callers never
            // receive null.
            CryptoInfo objCrypto = null;
            this.ValidateuserName(username);
            tbleportalusers objtbleportal = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();

            if (objtbleportal != null)
            {
                objCrypto = new CryptoInfo();
                // A new bcrypt-format salt is generated on each call and used as the login
                // challenge. It is separate from the account's stored salt, which is returned
                // alongside it.
                objCrypto.challenge = BCrypt.Net.BCrypt.GenerateSalt(10, 'a');
                objCrypto.salt = objtbleportal.salt;
                objCrypto.iterations = objtbleportal.iterations;
            }
            else
            {
                // An unknown username is logged as a warning before the exception, so failed
                // lookups leave a trace.
                await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Portal users", "Username is incorrect: " + username, "Settings", username);
                throw new Exception("Username is incorrect");
            }
            return objCrypto;
        }

        /// <summary>
        /// Validates the given username and returns a CryptoInfo object containing the cryptographic information for the user.
        /// </summary>
        /// <param name="username">The username to validate.</param>
        /// <param name="condition">The condition to use for validation.</param>
        /// <returns>A CryptoInfo object containing the cryptographic information for the user.</returns>
        public async Task<CryptoInfo> ValidatePortalUser(string username, string condition)
        {
            // Used only on the new-user branch.
            string salt = string.Empty;
            var maxid = 0;
            this.ValidateuserName(username);
            tbleportalusers objtbleportal = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();
            // The count is taken to decide how to work out the next user_id, because calling Max
            // on an empty table of a non-nullable key would throw.
            var count = this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Count();
            if (count != 0)
            {
                // The next id is the current highest plus one. For example, existing ids 1, 2 and
                // 5 give a new user_id of 6, not 4.
                maxid = dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Max(p => p.user_id);
            }
            else
            {
                maxid = 0;
            }
            CryptoInfo objCrypto;

            // Only the exact, case-sensitive string "newuser" selects sign-up; any other condition
            // value, null included, takes the login branch.
            if (condition == "newuser")
            {
                if (objtbleportal == null)
                {
                    // The salt is made here and stored on the placeholder. The client later gets
                    // the same salt back through the returned CryptoInfo, and CreateUser or
                    // CreatePortalUser receives it as its salt argument.
                    salt = BCrypt.Net.BCrypt.GenerateSalt(10, 'a');
                    objCrypto = new CryptoInfo();
                    objCrypto.challenge = string.Empty;
                    objCrypto.salt = salt;
                    objCrypto.iterations = string.Empty;
                    // The placeholder has a null password and role_id 0. These mark it as
                    // incomplete until a create call fills them in.
                    tbleportalusers tbleportalusers = new tbleportalusers()
                    {
                        user_id = count == 0 ? 1 : maxid + 1,
                        username = username,
                        password = null,
                        salt = salt,
                        iterations = "10",
                        email = string.Empty,
                        date_created = DateTime.Now,
                        is_active = true,
                        session_active = false,
                        role_id = 0,
                    };
                    // The row is saved immediately, so the username is reserved before the
                    // password step. A second "newuser" call for the same name then takes the
                    // "already exists" branch.
                    dBSelector.Add(Global.SelectedDatabase, tbleportalusers);
                    await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                }
                else
                {
                    // A name that differs only in case also counts as existing, because the lookup
                    // lowercases both sides.
                    await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Portal users", "Username already exists: " + objtbleportal.username, "Settings", objtbleportal.username);
                    throw new Exception("Username already exists");
                }
            }
            else
            {
                // This branch reads the stored row directly, so an unknown username is refused here.
                if (objtbleportal == null)
                {
                    throw new Exception("Username is incorrect");
                }
                objCrypto = new CryptoInfo();
                objCrypto.challenge = BCrypt.Net.BCrypt.GenerateSalt(10, 'a');
                objCrypto.salt = objtbleportal.salt;
                objCrypto.iterations = objtbleportal.iterations;
            }
            return objCrypto;
        }

        /// <summary>
        /// Validates an admin user with the given username.
        /// </summary>
        /// <param name="username">The username to validate.</param>
        /// <returns>A string containing the salt.</returns>
        public async Task<string> ValidateAdminUser(string username)
        {
            string createdsalt = string.Empty;
            var maxid = 0;

            // The whole table is loaded just to test whether any row exists. Admin creation is
            // allowed only while the table is completely empty.
            var portalUsers = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).ToListAsync();
            if (portalUsers.Any())
            {
                await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Portal users", "Cannot create multiple Admin users.", "Settings", username);
                throw new Exception("Cannot create multiple Admin users.");
            }
            // Validation runs after the empty-table check, so on a non-empty table even an invalid
            // username gets the "multiple Admin users" error.
            this.ValidateuserName(username);
            tbleportalusers objtbleportal = await this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();
            // The guard above has already found the table empty, so in the normal case count is 0
            // and the new admin gets user_id 1.
            var count = this.dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Count();
            if (count != 0)
            {
                maxid = dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Max(p => p.user_id);
            }
            else
            {
                maxid = 0;
            }
            // Returns the new salt to the caller, who needs it to hash the password in the later
            // create call.
            if (objtbleportal == null)
            {
                createdsalt = BCrypt.Net.BCrypt.GenerateSalt(10, 'a');
                tbleportalusers tbleportalusers = new tbleportalusers()
                {
                    user_id = count == 0 ? 1 : maxid + 1,
                    username = username,
                    password = null,
                    salt = createdsalt,
                    iterations = "10",
                    email = string.Empty,
                    date_created = DateTime.Now,
                    is_active = true,
                    session_active = false,
                    role_id = 0,
                };
                dBSelector.Add(Global.SelectedDatabase, tbleportalusers);
                await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            }
            else
            {
                await utilitiesRepository.AddLogs(LogSeverity.Warning, "User Interface", "Portal users", "Username already exists: " + objtbleportal.username, "Settings", objtbleportal.username);
                throw new Exception("Username already exists");
            }
            return createdsalt;
        }
        /// <summary>
        /// Checks and updates the appsettings.json file.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task<bool> CheckandUpdateAppsettings()
        {
            // Never set to true, so this method returns false on every path that does not throw.
            bool exists = false;
            bool databaseExists = false;
            bool tableExists = false;
            // Check if appsettings.json file exists
            if (!System.IO.File.Exists(System.IO.Path.Combine(OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath, "appsettings.json")))
            {
                // One script folder supplies both build-version.txt and the SQL upgrade scripts,
                // for PostgreSQL and SQL Server alike.
                string scriptfilepath = this.Configuration["AppSettings:WindowsScriptFilepath"];
                // This file is read before the OS check, so if it is missing the method throws
                // even on Linux, before appsettings.json is copied.
                string buildVersion = File.ReadAllText(Path.Combine(scriptfilepath, "build-version.txt"));
                string connectionString = this.Configuration["Locations:PostgreSqlConnectionString"];
                NpgsqlConnectionStringBuilder npgsqlConnectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionString);
                string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // Get the full path to appsettings.json in the application folder 
                string appSettingsPath = System.IO.Path.Combine(currentDirectory, "appsettings.json");
                // The source is the appsettings.json next to the running assembly; the destination
                // is the per-OS settings folder checked above.
                string json = System.IO.File.ReadAllText(appSettingsPath);
                // Copy the appsettings.json file to the settings folder
                if (json != null)
                {
                    // The settings directory is created when needed, so the write below does not
                    // fail on a fresh install.
                    if (!Directory.Exists(OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath))
                    {
                        Directory.CreateDirectory(OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath);
                    }
                    // An existing file is overwritten, but this point is reached only when the
                    // destination file was missing.
                    File.WriteAllText(Path.Combine(OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath, "appsettings.json"), json);
                }

                // On Linux the database upgrade below is skipped entirely.
                if (OperatingSystem.IsLinux())
                {
                    // Asks the host to shut down right after the settings copy.
                    _lifeTime.StopApplication();
                }
                else
                {

                    // The PostgreSQL and SQL Server checks are separate ifs keyed on the same
                    // value, so at most one of them runs. Any other SelectedDatabase value does
                    // only the file copy.
                    if (Global.SelectedDatabase == "postgres")
                    {
                        using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
                        {
                            // The connection first opens on the database named in the configured
                            // connection string, and the query below looks for the "admp" database
                            // from there.
                            connection.Open();

                            // Check if the database exists
                            string query = $"SELECT 1 FROM pg_database WHERE datname='admp'";
                            using (NpgsqlCommand existscommand = new NpgsqlCommand(query, connection))
                            {
                                // ExecuteScalar returns null when the query finds no row, so a
                                // non-null result means "admp" exists.
                                databaseExists = existscommand.ExecuteScalar() != null;
                                if (databaseExists)
                                {
                                    // Set the target database to 'admp'
                                    connection.ChangeDatabase("admp");

                                    // Check if table 'portal_versions' exists
                                    string tableQuery = "SELECT 1 FROM pg_tables WHERE tablename = 'portal_versions'";
                                    using (var tableCommand = new NpgsqlCommand(tableQuery, connection))
                                    {
                                        // The same null test tells whether the portal_versions
                                        // table exists in "admp".
                                        tableExists = tableCommand.ExecuteScalar() != null;
                                        if (tableExists)
                                        {
                                            string version_name = string.Empty;
                                            // Retrieve the latest portal version
                                            string existingDataQuery = "SELECT version_name FROM portal_versions ORDER BY version_id DESC LIMIT 1;";
                                            using (var existingCommand = new NpgsqlCommand(existingDataQuery, connection))
                                            {
                                                using (var reader = existingCommand.ExecuteReader())
                                                {
                                                    // The query returns at most one row, so the loop
                                                    // assigns version_name once at most and leaves it
                                                    // empty when the table has no rows.
                                                    while (reader.Read())
                                                    {
                                                        version_name = reader[0].ToString();
                                                    }
                                                }
                                            }
                                            // An empty table, or any latest version other than
                                            // exactly "1.0", leaves the database unchanged. Once
                                            // the 1.1 row is added, running this again does
                                            // nothing.
                                            if (!string.IsNullOrEmpty(version_name))
                                            {
                                                if (version_name == "1.0")
                                                {
                                                    // The build version is sent as a parameter. The
                                                    // version row is written before the upgrade script
                                                    // runs, so if the script fails, the latest version
                                                    // already reads "1.1".
                                                    using (NpgsqlCommand command = new NpgsqlCommand("INSERT INTO public.portal_versions (version_id, version_name, build_version) VALUES (2,'1.1', @build_version);", connection))
                                                    {
                                                        command.Parameters.AddWithValue("@build_version", buildVersion);
                                                        command.ExecuteNonQuery();
                                                    }
                                                    using (NpgsqlCommand command = new NpgsqlCommand())
                                                    {
                                                        command.Connection = connection;
                                                        // The whole PostgreSQL upgrade script is sent as one
                                                        // command text on the "admp" connection.
                                                        command.CommandText = File.ReadAllText(Path.Combine(scriptfilepath, "2_db_1.1_pg.sql"));
                                                        command.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                            }
                        }
                    }

                    // The SQL Server path uses its own connection-string key but follows the same
                    // steps: find the database, the table and the latest version, then upgrade
                    // from 1.0 to 1.1.
                    if (Global.SelectedDatabase == "mssql")
                    {
                        // This connection string is read only on this branch; the PostgreSQL
                        // string read earlier is not used here.
                        using (SqlConnection connection = new SqlConnection(this.Configuration["Locations:SqlServerConnection"]))
                        {
                            connection.Open();

                            // Check if the database exists
                            string query = $"SELECT 1 FROM sys.databases WHERE name = 'admp'";
                            using (SqlCommand existscommand = new SqlCommand(query, connection))
                            {
                                // sys.databases has a row for "admp" only if it exists, so a
                                // non-null scalar means it does.
                                databaseExists = existscommand.ExecuteScalar() != null;
                                if (databaseExists)
                                {
                                    // Set the target database to 'admp'
                                    connection.ChangeDatabase("admp");

                                    // Check if table 'portal_versions' exists
                                    string tableQuery = "SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'portal_versions'";
                                    using (var tableCommand = new SqlCommand(tableQuery, connection))
                                    {
                                        // INFORMATION_SCHEMA.TABLES is searched by table name
                                        // only, so a portal_versions table in any schema of "admp"
                                        // counts.
                                        tableExists = tableCommand.ExecuteScalar() != null;
                                        if (tableExists)
                                        {
                                            string version_name = string.Empty;
                                            // Retrieve the latest portal version
                                            string existingDataQuery = "SELECT TOP 1 version_name FROM portal_versions ORDER BY version_id DESC";
                                            using (var existingCommand = new SqlCommand(existingDataQuery, connection))
                                            {
                                                using (var reader = existingCommand.ExecuteReader())
                                                {
                                                    while (reader.Read())
                                                    {
                                                        version_name = reader[0].ToString();
                                                    }
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(version_name))
                                            {
                                                if (version_name == "1.0")
                                                {
                                                    // The inserted values match the PostgreSQL branch:
                                                    // id 2, version "1.1" and the build version read
                                                    // from the script folder.
                                                    using (SqlCommand command = new SqlCommand("INSERT INTO portal_versions (version_id, version_name, build_version) VALUES (2, '1.1', @build_version)", connection))
                                                    {
                                                        command.Parameters.AddWithValue("@build_version", buildVersion);
                                                        command.ExecuteNonQuery();
                                                    }
                                                    using (SqlCommand command = new SqlCommand())
                                                    {
                                                        command.Connection = connection;
                                                        // The SQL Server script is sent as a single command
                                                        // text in the same way.
                                                        command.CommandText = File.ReadAllText(Path.Combine(scriptfilepath, "2_db_1.1_mssql.sql"));
                                                        command.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                            }
                        }
                    }

                }
            }
            // The result is wrapped in a completed task; all the file and database work above ran
            // synchronously before this line.
            return Task.FromResult(exists);
        }

        /// <summary>
        /// Modifies the application settings by checking and updating the appsettings.json file.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task<bool> ModifyAppsettings()
        {
            // Becomes true only when appsettings.json is missing at the start of this call.
            bool exists = false;

            // Check if appsettings.json file exists
            if (!System.IO.File.Exists(System.IO.Path.Combine(OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath, "appsettings.json")))
            {
                // The copy and upgrade method repeats the same missing-file check itself and
                // returns a completed task, so its work has finished before this method returns.
                // Its result is not used.
                exists = true;
                // Copy the appsettings.json file and update the database version
                this.CheckandUpdateAppsettings();
            }
            return Task.FromResult(exists);
        }

        /// <summary>
        /// Checks if the appsettings.json file exists.
        /// </summary>
        /// <returns>True if the file exists; otherwise, false.</returns>
        public Task<bool> CheckAppsettings()
        {
            // Returns true only when appsettings.json is present in the settings folder for the
            // current OS (the Linux path on Linux, the Windows path otherwise).
            bool exists = false;
            // Check if appsettings.json file exists
            if (System.IO.File.Exists(System.IO.Path.Combine(OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath, "appsettings.json")))
            {
                exists = true;
            }
            return Task.FromResult(exists);
        }
    }
}
