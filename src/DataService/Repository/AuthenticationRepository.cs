/*
 * Reads and writes the authentication settings for the database that `Global.SelectedDatabase`
 * names. It lists schemes, backups and stored credentials. It also builds a combined view of the
 * credentials and the single settings row. `AddAuthData` saves uploaded certificate files,
 * reconciles the submitted credential list against the stored rows (adding, updating and
 * removing), and replaces the settings row. After that it rebuilds `GlobalCache` with a
 * per-credential value from the utilities repository. All queries pass `Global.SelectedDatabase`
 * to the selector, so changing that value between calls redirects every later read and write.
 */
using MelsaNix.DataAccess;
using MelsaNix.DataService.Interfaces;
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;
using MelsaNix.Source_Files;
using System.IO;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;


namespace MelsaNix.DataService.Repository
{
    public partial class AuthenticationRepository : IAuthenticationRepository, IDisposable
    {
        /// <summary>
        /// Not readonly because `Dispose` sets it to null, so a second `Dispose` call skips the
        /// inner dispose.
        /// </summary>
        private IDBSelector _context;
        /// <summary>
        /// Used only in `AddAuthData` to get the context on which the transaction is begun.
        /// </summary>
        private readonly IDbContextFactory _contextFactory;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly ILogger<AuthenticationRepository> _logger;

        /// <summary>
        /// Read in `AddAuthData` to pick a connection string by database kind before requesting
        /// each credential's cache value.
        /// </summary>
        public IConfiguration Configuration { get; }
        public AuthenticationRepository(IDBSelector _context, ILogger<AuthenticationRepository> logger, IUtilitiesRepository _utilitiesRepository, IConfiguration configuration, IDbContextFactory contextFactory)
        {
            this._context = _context;
            this.utilitiesRepository = _utilitiesRepository;
            this._logger = logger;
            Configuration = configuration;
            this._contextFactory = contextFactory;
        }
        /// <summary>
        /// Returns all schemes sorted by `scheme_id` ascending; an empty table yields an empty
        /// sequence, not null.
        /// </summary>
        public async Task<IEnumerable<Scheme>> GetSchemes()
        {
            return await _context.Query<Scheme>(Global.SelectedDatabase).OrderBy(a => a.scheme_id).ToListAsync();
        }
        /// <summary>
        /// Maps each backup row to the model in `backup_id` order; the only transformation is
        /// turning `date_modified` into text.
        /// </summary>
        public async Task<List<ApplicationBackup>> GetAppBackups()
        {
            List<ApplicationBackup> appBackups = new List<ApplicationBackup>();

            try
            {
                List<tblApplicationBackup> appBackupsTbl = await _context.Query<tblApplicationBackup>(Global.SelectedDatabase).OrderBy(a => a.backup_id).ToListAsync();

                foreach (tblApplicationBackup tblApplicationBackup in appBackupsTbl)
                {
                    // `date_modified` uses a 12-hour clock with an AM/PM designator, so a 14:05
                    // timestamp becomes "2024-03-01 02:05 PM"-style text, and the designator
                    // follows the current culture.
                    ApplicationBackup appBackup = new ApplicationBackup
                    {
                        backup_id = tblApplicationBackup.backup_id,
                        backup_name = tblApplicationBackup.backup_name,
                        is_active = tblApplicationBackup.is_active,
                        backup_interval_name = tblApplicationBackup.backup_interval_name,
                        date_created = tblApplicationBackup.date_created,
                        owner = tblApplicationBackup.owner,
                        user_modified = tblApplicationBackup.user_modified,
                        date_modified = tblApplicationBackup.date_modified.ToString("yyyy-MM-dd hh:mm tt")
                    };
                    appBackups.Add(appBackup);
                }
            }
            catch (Exception ex)
            {
                // Any failure during the query or mapping is rethrown as `ArgumentException`
                // carrying only the original message, so the original exception type and stack are
                // not passed on.
                throw new ArgumentException(ex.Message);
            }
            return appBackups;
        }
        /// <summary>
        /// The projection is done in the query and `AsNoTracking` is set, so the returned models
        /// are detached copies. `AddAuthData` relies on this list as its snapshot of the rows
        /// stored before a save.
        /// </summary>
        public async Task<List<DashAuthentication>> GetCredentials()
        {
            return await _context.Query<tblDashAuthentication>(Global.SelectedDatabase)
                .Select(u => new DashAuthentication
                {
                    authentication_id = u.authentication_id,
                    identifier = u.identifier,
                    scheme_id = u.scheme_id,
                    username = u.username,
                    password = u.password,
                    owner = u.owner,
                    date_created = u.date_created,
                    user_modified = u.user_modified,
                    date_modified = u.date_modified,
                    is_active = u.is_active
                }).AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// Combines the credential list (joined to scheme names) with values from the settings
        /// table into one model for display.
        /// </summary>
        public async Task<DashCredentialsDetails> GetAuthenticationDetails()
        {
            var credentialsDetails = new DashCredentialsDetails();
            // The inner join drops any credential whose `scheme_id` has no matching scheme. The
            // password is replaced by a fixed mask, which `AddAuthData` later treats as "password
            // unchanged".
            var dashAuthentication = await _context.Query<tblDashAuthentication>(Global.SelectedDatabase)
            .Join(_context.Query<Scheme>(Global.SelectedDatabase), d => d.scheme_id, dr => dr.scheme_id, (d, dr) => new AuthenticatedUser
            {
                authentication_id = d.authentication_id,
                scheme_id = dr.scheme_id,
                identifier = d.identifier,
                scheme_name = dr.scheme_name,
                username = d.username,
                password = "********",
                owner = d.owner,
                date_created = d.date_created,
                user_modified = d.user_modified,
                date_modified = d.date_modified,
                is_active = d.is_active

            }).ToListAsync();

            // All settings rows are read; `AddAuthData` keeps at most one by deleting the old rows
            // before adding a new one.
            List<tblDashSettings> dashSettings = await _context.Query<tblDashSettings>(Global.SelectedDatabase).ToListAsync();

            // If several rows exist, each iteration overwrites the same fields, so the last row
            // returned wins.
            if (dashSettings.Any())
            {
                foreach (var dashSetting in dashSettings)
                {
                    // Only emptiness of `https_port` matters here: an empty value yields "623" and
                    // anything else yields "664".
                    credentialsDetails.port = dashSetting.https_port == "" ? "623" : "664";
                    // Round trip with `AddAuthData`: saving transport "Http" stores `http_port` =
                    // "Http", which is non-empty, so it reads back as "Http". Saving "Https"
                    // stores `http_port` = "", which reads back as "Https".
                    credentialsDetails.transport = dashSetting.http_port == "" ? "Https" : "Http";
                    credentialsDetails.isselfsigned = dashSetting.accept_selfsigned_cert;
                    credentialsDetails.ismutualauth = dashSetting.is_mutual_authentication_enabled;
                    credentialsDetails.iscloudenabled = dashSetting.is_cloud_managebility_enabled;
                    credentialsDetails.cloud_server_name = dashSetting.cloud_server_name;
                    credentialsDetails.cloud_server_port = dashSetting.cloud_server_port;
                    credentialsDetails.mutual_auth_file = dashSetting.mutual_auth_file;
                    credentialsDetails.cloud_cert_file = dashSetting.cloud_cert_file;
                    credentialsDetails.cloud_key_file = dashSetting.cloud_key_file;
                    credentialsDetails.cloud_ca_file = dashSetting.cloud_ca_file;
                }
                // The credential list is attached in both branches, so callers get credentials
                // even when no settings row exists.
                credentialsDetails.tblDashAuthentications = dashAuthentication;
            }
            else
            {
                // With no settings row, port and transport are empty strings and self-signed
                // certificates are reported as accepted. The cloud and mutual-auth fields keep
                // their defaults.
                credentialsDetails.port = string.Empty;
                credentialsDetails.transport = string.Empty;
                credentialsDetails.isselfsigned = true;
                credentialsDetails.tblDashAuthentications = dashAuthentication;
            }

            return credentialsDetails;
        }
        /// <summary>
        /// Runs in three stages: save uploaded files and resolve the four certificate file names,
        /// reconcile credentials and replace the settings row inside a transaction, then refresh
        /// `GlobalCache`. On success it returns a fixed message. Every failure surfaces as
        /// `ArgumentException("Unable to process the request")`.
        /// </summary>
        public async Task<string> AddAuthData(DashCredentials dashCredentials, List<IFormFile> files)
        {
            string createdUser = string.Empty;
            string mutualFilePath = string.Empty;
            string cloudcertFilePath = string.Empty;
            string cloudkeyFilePath = string.Empty;
            string cloudcaFilePath = string.Empty;
            try
            {
                // Save files.
                if (files.Any())
                {
                    // Uploaded certificates are stored under a fixed subfolder of
                    // `Global.appDataPath`, created on first use.
                    string folderPath = Path.Combine(Global.appDataPath, "cloudcertificates");
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    DirectoryInfo source = new DirectoryInfo(folderPath);
                    // The directory listing is taken once, before any upload is written, so it
                    // holds only files present at the start of the call.
                    FileInfo[] sourcefiles = source.GetFiles();
                    foreach (IFormFile file in files)
                    {
                        // `Path.GetFileName` strips any directory part from the client-supplied
                        // name, so "certs/a.pem" is saved as "a.pem" directly in the folder.
                        string filename = Path.GetFileName(file.FileName);
                        // An existing file with the same name as the upload is deleted before the
                        // new one is written.
                        foreach (FileInfo sourcefile in sourcefiles)
                        {
                            if (sourcefile.Name == filename)
                            {
                                sourcefile.Delete();
                            }
                        }
                        // The form field name, not the file name, decides which setting the file
                        // fills. A file under any other field name is still written to disk but
                        // not recorded in the settings.
                        switch (file.Name)
                        {
                            case "pemfile":
                                mutualFilePath = filename;
                                break;
                            case "cloudcertfile":
                                cloudcertFilePath = filename;
                                break;
                            case "cloudkeyfile":
                                cloudkeyFilePath = filename;
                                break;
                            case "cloudcafile":
                                cloudcaFilePath = filename;
                                break;
                        }
                        // Each upload is written to the folder under its stripped name; a second
                        // upload with the same name in one request overwrites the first.
                        using (FileStream fs = new FileStream(Path.Combine(folderPath, filename), FileMode.Create))
                        {
                            file.CopyTo(fs);
                        }
                    }
                    // A slot with no upload in this request keeps the name sent in
                    // `dashCredentials`. For example, uploading only "cloudkeyfile" replaces just
                    // the key file name.
                    mutualFilePath = string.IsNullOrEmpty(mutualFilePath) ? dashCredentials.mutual_auth_file : mutualFilePath;
                    cloudcertFilePath = string.IsNullOrEmpty(cloudcertFilePath) ? dashCredentials.cloud_cert_file : cloudcertFilePath;
                    cloudkeyFilePath = string.IsNullOrEmpty(cloudkeyFilePath) ? dashCredentials.cloud_key_file : cloudkeyFilePath;
                    cloudcaFilePath = string.IsNullOrEmpty(cloudcaFilePath) ? dashCredentials.cloud_ca_file : cloudcaFilePath;
                }
                else
                {
                    // Without uploads, all four file names come from the submitted model
                    // unchanged.
                    mutualFilePath = dashCredentials.mutual_auth_file;
                    cloudcertFilePath = dashCredentials.cloud_cert_file;
                    cloudkeyFilePath = dashCredentials.cloud_key_file;
                    cloudcaFilePath = dashCredentials.cloud_ca_file;
                }

                var current_time = DateTime.Now;
                bool rowPresent = false;
                // Snapshot of the stored credentials taken before any change. It is used both to
                // match submitted entries by id and to find stored entries the submission left
                // out.
                List<DashAuthentication> authDetails = await GetCredentials();

                tblDashAuthentication tblAuthUser = null;


                // The transaction is opened on a context from the factory. Rollback in the inner
                // catch undoes only what that transaction covers.
                var transactionContext = _contextFactory.GetContext(Global.SelectedDatabase);
                using (var transaction = transactionContext.Database.BeginTransaction())
                {
                    try
                    {
                        int selectedauthenticationid = 0;
                        tblDashAuthentication tblDashAuthentication = null;
                        tblAuthUser = null;
                        // Update or Save Credentials
                        foreach (var selectedAuth in dashCredentials.tblDashAuthentications)
                        {
                            // Finds the stored row with the same `authentication_id` as the
                            // submitted entry. On a match it keeps a copy and stops; otherwise
                            // `rowPresent` ends false after the last stored row. Example: with
                            // stored ids {1, 2} and submitted {2, 0}, id 2 matches and is updated,
                            // and id 0 matches nothing and is added.
                            foreach (DashAuthentication dbAuth in authDetails)
                            {
                                if (dbAuth.authentication_id == selectedAuth.authentication_id)
                                {
                                    tblAuthUser = new tblDashAuthentication
                                    {
                                        authentication_id = dbAuth.authentication_id,
                                        identifier = dbAuth.identifier,
                                        scheme_id = dbAuth.scheme_id,
                                        username = dbAuth.username,
                                        password = dbAuth.password,
                                        owner = dbAuth.owner,
                                        date_created = dbAuth.date_created,
                                        user_modified = dbAuth.user_modified,
                                        date_modified = current_time,
                                        is_active = dbAuth.is_active
                                    };
                                    selectedauthenticationid = dbAuth.authentication_id;
                                    rowPresent = true;
                                    tblDashAuthentication = tblAuthUser;
                                    break;
                                }
                                else
                                {
                                    // Records the id of a non-matching stored row. This value is
                                    // only read in the update branch, which is reached when a
                                    // match set it to the submitted id.
                                    selectedauthenticationid = dbAuth.authentication_id;
                                    rowPresent = false;
                                }
                            }

                            // Save
                            #region Save
                            if (!rowPresent)
                            {
                                // New credentials get the submitted fields, the current time as
                                // creation date, and are always active. The database assigns the
                                // id, since none is set.
                                var tblUser = new tblDashAuthentication();
                                tblUser.identifier = selectedAuth.identifier;
                                tblUser.scheme_id = selectedAuth.scheme_id;
                                tblUser.username = selectedAuth.username;
                                tblUser.password = selectedAuth.password;
                                tblUser.owner = selectedAuth.owner;
                                tblUser.date_created = current_time;
                                tblUser.is_active = true;

                                _logger.LogInformation("data " + tblUser?.ToString());

                                // Only queues the insert; nothing is written until
                                // `SaveChangesAsync` near the end of the block.
                                _context.Add(Global.SelectedDatabase, tblUser);

                                _logger.LogInformation("Credentials are Added : " + selectedAuth.identifier);
                                await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Settings", "Credentials are Added: " + selectedAuth.identifier, "Settings", selectedAuth.owner);
                            }
                            #endregion
                            #region Update
                            else if (dashCredentials.tblDashAuthentications.Any(x => x.authentication_id == selectedauthenticationid))
                            {
                                // Builds a fresh entity carrying the stored id and hands it to
                                // `Update`, rather than modifying a tracked instance.
                                var tblUser = new tblDashAuthentication();
                                tblUser.authentication_id = selectedAuth.authentication_id;
                                tblUser.identifier = selectedAuth.identifier;
                                tblUser.scheme_id = selectedAuth.scheme_id;
                                tblUser.username = selectedAuth.username;
                                // The stored password is kept when the submitted one equals it or
                                // equals the mask sent by `GetAuthenticationDetails`. Any other
                                // value replaces it.
                                if (selectedAuth.password != tblDashAuthentication.password && selectedAuth.password != "********")
                                {
                                    tblUser.password = selectedAuth.password;
                                }
                                else
                                {
                                    tblUser.password = tblDashAuthentication.password;
                                }
                                // Owner and creation date always come from the stored row, so a
                                // submission cannot change them on update.
                                tblUser.owner = tblDashAuthentication.owner;
                                tblUser.date_created = tblDashAuthentication.date_created;
                                tblUser.user_modified = selectedAuth.user_modified;
                                tblUser.date_modified = current_time;
                                tblUser.is_active = true;

                                _context.Update(Global.SelectedDatabase, tblUser);
                            }
                            #endregion
                            // Ends as the username of the last submitted entry; the outer catch
                            // uses it as the user for the error log.
                            createdUser = selectedAuth.username;
                        }


                        // Save Settings 
                        tblDashSettings objDashSettings = new tblDashSettings();
                        // Exactly one of the two port fields gets its transport name and the other
                        // is left empty. A transport value other than "Https" or "Http" leaves
                        // both empty.
                        objDashSettings.https_port = dashCredentials.transport == "Https" ? "Https" : "";
                        objDashSettings.http_port = dashCredentials.transport == "Http" ? "Http" : "";
                        objDashSettings.is_cloud_managebility_enabled = dashCredentials.iscloudenabled;
                        objDashSettings.is_mutual_authentication_enabled = dashCredentials.ismutualauth;
                        objDashSettings.cloud_server_name = dashCredentials.cloud_server_name;
                        objDashSettings.cloud_server_port = dashCredentials.cloud_server_port;
                        objDashSettings.mutual_auth_file = mutualFilePath;
                        objDashSettings.cloud_cert_file = cloudcertFilePath;
                        objDashSettings.cloud_key_file = cloudkeyFilePath;
                        objDashSettings.cloud_ca_file = cloudcaFilePath;
                        objDashSettings.accept_selfsigned_cert = dashCredentials.isselfsigned;

                        // Existing settings rows are queued for deletion and a single new row is
                        // added, so the table holds one row after the save.
                        List<tblDashSettings> storedSettings = await _context.Query<tblDashSettings>(Global.SelectedDatabase).ToListAsync();

                        if (storedSettings.Any())
                        {
                            _context.RemoveRange(Global.SelectedDatabase, storedSettings);
                        }

                        _context.Add(Global.SelectedDatabase, objDashSettings);

                        // Remove deleted authentications
                        if (authDetails.Any(a => !dashCredentials.tblDashAuthentications.Any(x => x.authentication_id == a.authentication_id))) // If any stored authentication is left out
                        {
                            // Every stored credential whose id is absent from the submission is
                            // deleted, so the submitted list becomes the complete set.
                            foreach (var selectedauthDetails in authDetails)
                            {
                                if (!dashCredentials.tblDashAuthentications.Any(x => x.authentication_id == selectedauthDetails.authentication_id))
                                {
                                    var authToRemove = await _context.Query<tblDashAuthentication>(Global.SelectedDatabase).Where(a => a.authentication_id == selectedauthDetails.authentication_id).FirstOrDefaultAsync();
                                    if (authToRemove != null)
                                    {
                                        _context.Remove(Global.SelectedDatabase, authToRemove);
                                    }

                                    // Only the first system-credentials row with that
                                    // `authentication_id` is removed along with the credential.
                                    var systemCredToRemove = await _context.Query<tblSystemCredentials>(Global.SelectedDatabase).Where(a => a.authentication_id == selectedauthDetails.authentication_id).FirstOrDefaultAsync();
                                    if (systemCredToRemove != null) { _context.Remove(Global.SelectedDatabase, systemCredToRemove); }

                                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Settings", "Credentials removed: " + authToRemove.identifier, "Settings", authToRemove.owner);
                                }
                            }
                        }

                        // All queued inserts, updates and deletes are written in one call, after
                        // the whole reconciliation.
                        await _context.SaveChangesAsync(Global.SelectedDatabase);

                        // Committed before the cache refresh, so the database changes stay even if
                        // the refresh below fails.
                        transaction.Commit();


                        // Get latest credentials
                        var authDetailsUpdated = await _context.Query<tblDashAuthentication>(Global.SelectedDatabase).Select(s => new tblDashAuthentication
                        {
                            username = s.username,
                            password = s.authentication_id.ToString(),
                            authentication_id = s.authentication_id
                        }).ToListAsync();
                        // The cache is emptied and rebuilt from the saved rows, keyed by
                        // `authentication_id` as text. Entries for removed credentials disappear.
                        GlobalCache.Clear();// Clear Cache
                        foreach (var selectedUser in authDetailsUpdated)
                        {
                            InputData inputParameter = new InputData();
                            // Only the literal "postgres" selects the PostgreSQL connection
                            // string; any other value uses the SQL Server one.
                            inputParameter.connectionString = Global.SelectedDatabase == "postgres" ? Configuration["Locations:PostgreSqlConnectionString"] : Configuration["Locations:SqlServerConnection"];
                            inputParameter.authenticationID = selectedUser.authentication_id.ToString();
                            inputParameter.json = string.Empty;
                            inputParameter.selectedDatabase = Global.SelectedDatabase;
                            var paramsJSON = JsonConvert.SerializeObject(inputParameter);
                            // The request and the reply are both JSON-serialized `InputData`. The
                            // value cached is the `authenticationID` field of the reply.
                            var result = await utilitiesRepository.GetEncryptedPassword(paramsJSON);
                            var authBasedOnUser = JsonConvert.DeserializeObject<InputData>(result);
                            GlobalCache.Set(selectedUser.authentication_id.ToString(), authBasedOnUser.authenticationID);
                        }
                    }
                    catch (Exception ex)
                    {
                        // After rollback the original message is logged, and the exception is
                        // replaced by a generic one. The outer catch then logs and rethrows that
                        // generic exception.
                        transaction.Rollback();
                        _logger.LogInformation("Error from Authentication details : " + ex.Message);
                        throw new ArgumentException("Unable to process the request");
                    }
                }

                return "User Added Successfully";
            }
            catch (Exception ex)
            {
                // Writes an error entry through the utilities repository, attributed to the last
                // processed username, which is empty if the failure came before the credential
                // loop.
                await utilitiesRepository.AddLogs(LogSeverity.Error, "User Interface", "Settings", "Settings :" + ex.Message, "Settings", createdUser);
                _logger.LogInformation("Error from Authentication details : " + ex.Message);
                throw new ArgumentException("Unable to process the request");
            }

        }

        #region Dispose
        /// <summary>
        /// `GC.SuppressFinalize` is called although the class declares no finalizer. It stays
        /// harmless for a subclass that adds one.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the selector is disposed; the factory, logger and utilities repository are left to
        /// their owners.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
        #endregion
    }


}
