using System.Net.Http.Json;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

/// <summary>
/// Portal users, the signed-in user's own password and e-mail, the application settings and
/// backup (api/UserManagement). Files go to a folder of this run.
/// </summary>
[Collection("api")]
public class UserManagementTests
{
    /// <summary>
    /// Static, so every test of this class writes into one temporary folder made once per run.
    /// </summary>
    private static readonly string Data = Directory.CreateTempSubdirectory("melsanix").FullName;
    private readonly ApiFixture api;

    public UserManagementTests(ApiFixture api)
    {
        this.api = api;
        // Pointing the global paths here keeps settings, uploads and backups out of real
        // locations; each test instance sets them again before it runs.
        Global.appDataPath = Data;
        Global.linuxappSettingsPath = Global.windowsappSettingsPath = Path.Combine(Data, "settings");
    }

    /// <summary>
    /// Null when the reply has no "error" field.
    /// </summary>
    private static async Task<string?> ErrorOf(HttpResponseMessage response) => (string?)(await ApiFixture.ReadJson(response))["error"];

    [Fact]
    public async Task UserIsCreatedListedUpdatedAndDeleted()
    {
        var admin = await api.SignInAsync();
        try
        {
            // A salt must be requested for the name first and passed back to createuser.
            var salt = (string)(await ApiFixture.ReadJson(await admin.PostAsJsonAsync("api/UserManagement/usersalt", new { username = "erin" })))["salt"]!;
            var created = await admin.PostAsJsonAsync("api/UserManagement/createuser", new { username = "erin", password = "Erin#Pass1", email = "erin@localhost", usertype = "standard", salt });
            Assert.True(await created.Content.ReadFromJsonAsync<bool>());
            var erin = JArray.Parse(await admin.GetStringAsync("api/UserManagement/users")).Single(u => (string)u["username"]! == "erin");
            Assert.Equal("Standard User", (string)erin["text"]!);
            // The user list leaves out the admin.
            Assert.DoesNotContain(JArray.Parse(await admin.GetStringAsync("api/UserManagement/users")), u => (string)u["username"]! == "admin");

            // The read-only role is looked up by role_string rather than by a fixed id.
            int readOnly = (int)JArray.Parse(await admin.GetStringAsync("api/UserManagement/roles")).Single(r => (string)r["role_string"]! == "readonly")["role_id"]!;
            await admin.PostAsJsonAsync("api/UserManagement/updateuser", new { user_id = (int)erin["user_id"]!, username = "erin", email = "erin@example.org", is_active = true, role_id = readOnly });
            erin = JArray.Parse(await admin.GetStringAsync("api/UserManagement/users")).Single(u => (string)u["username"]! == "erin");
            Assert.Equal("Read Only User", (string)erin["text"]!);

            var own = await api.SignInAsync("erin", "Erin#Pass1");
            // The current password travels as a response to a fresh challenge, never as plain
            // text.
            var (challenge, response, ownSalt) = await ApiFixture.RespondAsync(own, "erin", "Erin#Pass1");
            // Empty password fields still let the e-mail change go through.
            var updated = await own.PostAsJsonAsync("api/UserManagement/updatecurrentuser", new { user_id = (int)erin["user_id"]!, username = "erin", email = "erin@own.example", password = "", currentpassword = response, passwordoriginal = "", salt = ownSalt, challenge });
            Assert.True(await updated.Content.ReadFromJsonAsync<bool>());
            Assert.Equal("erin@own.example", (string)(await ApiFixture.ReadJson(await own.GetAsync("api/UserManagement/currentuser")))["email"]!);
            await own.PostAsync("api/UserManagement/logout", null);

            // erin's own session is ended before the admin deletes her.
            Assert.True(await (await admin.PostAsJsonAsync("api/UserManagement/deleteuser", new { user_id = (int)erin["user_id"]! })).Content.ReadFromJsonAsync<bool>());
            Assert.DoesNotContain(JArray.Parse(await admin.GetStringAsync("api/UserManagement/users")), u => (string)u["username"]! == "erin");
        }
        finally
        {
            await admin.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task UserChangesOwnPasswordAndEmail()
    {
        await api.AddUserAsync("gina", "Gina#Pass1");
        var client = await api.SignInAsync("gina", "Gina#Pass1");
        int userId = (int)(await ApiFixture.ReadJson(await client.GetAsync("api/UserManagement/currentuser")))["user_id"]!;
        var (challenge, response, salt) = await ApiFixture.RespondAsync(client, "gina", "Gina#Pass1");
        Assert.True(await (await client.PostAsJsonAsync("api/UserManagement/verifypassword", new { challenge, password = response })).Content.ReadFromJsonAsync<bool>());
        var (wrongChallenge, wrongResponse, _) = await ApiFixture.RespondAsync(client, "gina", "Wrong#Pass1");
        // A wrong password gives false rather than an error.
        Assert.False(await (await client.PostAsJsonAsync("api/UserManagement/verifypassword", new { challenge = wrongChallenge, password = wrongResponse })).Content.ReadFromJsonAsync<bool>());

        await client.PostAsJsonAsync("api/UserManagement/updatepassword", new { user_id = userId, username = "gina", email = "gina@localhost", password = "Gina#Pass2", salt });
        await client.PostAsJsonAsync("api/UserManagement/updateemail", new { email = "gina@example.org" });
        Assert.Equal("gina@example.org", (string)(await ApiFixture.ReadJson(await client.GetAsync("api/UserManagement/currentuser")))["email"]!);
        await client.PostAsync("api/UserManagement/logout", null);

        // Signing in with the new password shows that updatepassword took effect.
        await (await api.SignInAsync("gina", "Gina#Pass2")).PostAsync("api/UserManagement/logout", null);
    }

    [Fact]
    public async Task RefusedNamesAndPasswordsGiveTheirMessages()
    {
        var admin = await api.SignInAsync();
        try
        {
            // " ab " has 4 characters but is refused as under 3, so the name is trimmed before the
            // length check.
            Assert.Equal("Username must have minimum 3 characters.", await ErrorOf(await admin.PostAsJsonAsync("api/UserManagement/usersalt", new { username = " ab " })));
            // 33 characters, one over the limit of 32.
            Assert.Equal("Username should not have more than 32 characters.", await ErrorOf(await admin.PostAsJsonAsync("api/UserManagement/usersalt", new { username = new string('x', 33) })));

            var salt = (string)(await ApiFixture.ReadJson(await admin.PostAsJsonAsync("api/UserManagement/usersalt", new { username = "ivan" })))["salt"]!;
            Assert.Equal("Password must have minimum 8 characters.", await ErrorOf(await admin.PostAsJsonAsync("api/UserManagement/createuser", new { username = "ivan", password = "short", email = "", usertype = "standard", salt })));
            // Once a salt has been issued for "ivan", another salt request treats the name as
            // taken.
            Assert.Equal("Username already exists", await ErrorOf(await admin.PostAsJsonAsync("api/UserManagement/usersalt", new { username = "ivan" })));
            // The refused short password left the first salt usable, so creation with it still
            // succeeds.
            Assert.True(await (await admin.PostAsJsonAsync("api/UserManagement/createuser", new { username = "ivan", password = "Ivan#Pass1", email = "", usertype = "standard", salt })).Content.ReadFromJsonAsync<bool>());

            int adminId = (int)(await ApiFixture.ReadJson(await admin.GetAsync("api/UserManagement/currentuser")))["user_id"]!;
            var (challenge, response, adminSalt) = await ApiFixture.RespondAsync(admin, "admin", "Not#ThePassword");
            var refused = await admin.PostAsJsonAsync("api/UserManagement/updatecurrentuser", new { user_id = adminId, username = "admin", email = "", password = "", currentpassword = response, passwordoriginal = "", salt = adminSalt, challenge });
            // A response built from the wrong current password is refused with this message.
            Assert.Equal("Current password is incorrect", await ErrorOf(refused));
        }
        finally
        {
            await admin.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task ReadOnlyUserMayNotChangeUsersOrCredentials()
    {
        await api.AddUserAsync("frank", "Frank#Pass1");
        // The role is set directly in the database to make frank a read-only user.
        await api.ExecuteAsync("update portal_users set role_id = (select role_id from portal_users_roles where role_string = 'readonly') where username = 'frank'");
        var client = await api.SignInAsync("frank", "Frank#Pass1");
        try
        {
            Assert.Equal("Action is invalid", await ErrorOf(await client.PostAsJsonAsync("api/UserManagement/usersalt", new { username = "frank2" })));
            var form = new MultipartFormDataContent { { new StringContent("{\"tblDashAuthentications\":[]}"), "settings" } };
            // The same refusal guards the authentication settings, not only user management.
            Assert.Equal("Action is invalid", await ErrorOf(await client.PostAsync("api/authentication/addauthdata", form)));
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task SettingsAreWrittenIntoTheSettingsFolder()
    {
        var client = await api.SignInAsync();
        try
        {
            // False here needs no settings file from an earlier test, which is why each test
            // deletes it in finally.
            Assert.False(await client.GetFromJsonAsync<bool>("api/UserManagement/checkappsettings"));
            var form = new MultipartFormDataContent
            {
                { new StringContent("{\"selectedDatabase\":\"postgres\",\"serverName\":\"dbhost\",\"selectedAuthInstance\":\"\",\"username\":\"melsanix\",\"password\":\"melsanix\"}"), "settings" },
                { new ByteArrayContent("cert"u8.ToArray()), "files", "db.pem" },
            };
            Assert.True(await (await client.PostAsync("api/UserManagement/updateappsetting", form)).Content.ReadFromJsonAsync<bool>());
            Assert.True(await client.GetFromJsonAsync<bool>("api/UserManagement/checkappsettings"));
            var written = JObject.Parse(File.ReadAllText(Path.Combine(Data, "settings", "appsettings.json")));
            // The host comes from serverName; the database name is set by the server, not by the
            // form.
            Assert.StartsWith("Host=dbhost;Database=admp;", (string)written["Locations"]!["PostgreSqlConnectionString"]!);
            // Uploaded files land beside the settings file.
            Assert.True(File.Exists(Path.Combine(Data, "settings", "db.pem")));

            var upload = new MultipartFormDataContent { { new ByteArrayContent("data"u8.ToArray()), "file", "appdata.json" } };
            Assert.True(await (await client.PostAsync("api/UserManagement/uploadappdata", upload)).Content.ReadFromJsonAsync<bool>());
            Assert.Equal("data", File.ReadAllText(Path.Combine(Data, "settings", "appdata.json")));
        }
        finally
        {
            // Removing the file lets the next start and checkappsettings behave as if no settings
            // were written.
            File.Delete(Path.Combine(Data, "settings", "appsettings.json"));
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public Task ModifiedSettingsAreWrittenAndTheNextStartUsesThem() => api.SignedIn(async client =>
    {
        string file = Path.Combine(Data, "settings", "appsettings.json");
        try
        {
            // A separate host, so that stopping it leaves the fixture's host running.
            await using (var running = new WebApplicationFactory<Program>())
            {
                var own = running.CreateClient();
                // The token of the signed-in client is reused, so this host needs no sign-in of
                // its own.
                own.DefaultRequestHeaders.Authorization = client.DefaultRequestHeaders.Authorization;
                // Taken before the request: the host that stops disposes its services.
                var lifetime = running.Services.GetRequiredService<IHostApplicationLifetime>();
                Assert.True(await (await own.PostAsync("api/UserManagement/modifyappsettings", null)).Content.ReadFromJsonAsync<bool>());
                Assert.True(File.Exists(file));
                // modifyappsettings writes the file and then asks the host to stop.
                Assert.True(lifetime.ApplicationStopping.IsCancellationRequested);
            }
            var form = new MultipartFormDataContent { { new StringContent("{\"selectedDatabase\":\"postgres\",\"serverName\":\"localhost\",\"selectedAuthInstance\":\"\",\"username\":\"melsanix\",\"password\":\"wrong\"}"), "settings" } };
            await client.PostAsync("api/UserManagement/updateappsetting", form);
            await using var next = new WebApplicationFactory<Program>();
            // The next start reads the written settings with the wrong password and fails to reach
            // the database, which shows the file is used at start.
            Assert.Contains("password authentication failed", Assert.ThrowsAny<Exception>(() => next.CreateClient()).ToString());
        }
        finally
        {
            // Without the file, a start works again (and sets the connection the other tests use).
            File.Delete(file);
            await using var restored = new WebApplicationFactory<Program>();
            // Creating the client forces the start to happen here.
            restored.CreateClient();
        }
    });

    [Fact]
    public async Task BackupSettingIsSavedListedAndRun()
    {
        var client = await api.SignInAsync();
        try
        {
            await client.PostAsJsonAsync("api/UserManagement/setbackup", new { interval = "Weekly", condition = "weekly-backup", is_active = true });
            // Single holds only while no other test adds a backup setting.
            var backup = Assert.Single(JArray.Parse(await client.GetStringAsync("api/authentication/backups")));
            Assert.Equal("Weekly", (string)backup["backup_interval_name"]!);
            Assert.Equal("weekly-backup", (string)backup["backup_name"]!);

            Assert.True(await (await client.PostAsync("api/UserManagement/backup", null)).Content.ReadFromJsonAsync<bool>());
            // The backup is written under the run's folder and holds the portal_users table;
            // Single needs exactly one file there.
            Assert.Contains("portal_users", File.ReadAllText(Directory.GetFiles(Path.Combine(Data, "backups")).Single()));
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
