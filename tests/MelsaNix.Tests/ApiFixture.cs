using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace MelsaNix.Tests;

/// <summary>
/// Starts the management agent stand-in and the API on a fresh PostgreSQL database (the start
/// applies the database script), and signs users in as a client does. The first user, "admin", is
/// created through the first-user routes.
/// </summary>
public class ApiFixture : IAsyncLifetime
{
    public const string Server = "Host=localhost;Port=5432;Username=melsanix;Password=melsanix";
    public const string Database = "admp_test";
    public const string AdminPassword = "Admin#Pass1";
    public string ConnectionString => $"{Server};Database={Database}";
    public WebApplicationFactory<Program> Factory { get; private set; } = null!;
    public WebApplication Agent { get; } = Stubs.Agent.AgentServer.Build("http://localhost:8080");

    public async Task InitializeAsync()
    {
        await Agent.StartAsync();
        await using (var connection = new NpgsqlConnection($"{Server};Database=postgres"))
        {
            await connection.OpenAsync();
            // The connection goes to the postgres maintenance database because a database can't be
            // dropped from a session on it, and "with (force)" ends leftover sessions from an
            // earlier run so the drop succeeds.
            await new NpgsqlCommand($"drop database if exists {Database} with (force); create database {Database}", connection).ExecuteNonQueryAsync();
        }
        // A double underscore stands for a configuration section separator, so this sets
        // Locations:PostgreSqlConnectionString.
        Environment.SetEnvironmentVariable("Locations__PostgreSqlConnectionString", ConnectionString);
        Environment.SetEnvironmentVariable("AppSettings__WindowsScriptFilepath", Path.Combine(AppContext.BaseDirectory, "Scripts"));
        // Each run gets a new empty temporary folder.
        Environment.SetEnvironmentVariable("AppSettings__Filepath", Directory.CreateTempSubdirectory("melsanix").FullName);
        // A settings file of this machine's settings folder would win over the settings above.
        Global.linuxappSettingsPath = Global.windowsappSettingsPath = Directory.CreateTempSubdirectory("melsanix").FullName;
        Factory = new WebApplicationFactory<Program>();
        var client = Factory.CreateClient();
        // The salt comes back as the raw response body and is handed back unchanged to the create
        // route.
        string salt = await (await client.PostAsJsonAsync("api/UserManagement/adminsalt", new { username = "admin" })).Content.ReadAsStringAsync();
        var created = await client.PostAsJsonAsync("api/UserManagement/createadmin", new { username = "admin", password = AdminPassword, email = "admin@localhost", usertype = "standard", salt });
        created.EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync()
    {
        await Factory.DisposeAsync();
        await Agent.DisposeAsync();
    }

    /// <summary>A fresh challenge and the client's response to it for this password.</summary>
    public static async Task<(string challenge, string response, string salt)> RespondAsync(HttpClient client, string username, string password)
    {
        var challenge = await ReadJson(await client.PostAsJsonAsync("api/UserManagement/challenge", new { username }));
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)challenge["challenge"]!));
        // Hashing with the server's stored salt rather than a fresh one gives the same bcrypt
        // string the server keeps, so both sides can compute the same HMAC.
        string hash = BCrypt.Net.BCrypt.HashPassword(password, (string)challenge["salt"]!);
        // The SHA-256 HMAC is 32 bytes, written as 64 lowercase hex characters.
        return ((string)challenge["challenge"]!, Convert.ToHexStringLower(hmac.ComputeHash(Encoding.UTF8.GetBytes(hash))), (string)challenge["salt"]!);
    }

    /// <summary>The response of the sign-in route to the challenge steps for this password.</summary>
    public async Task<HttpResponseMessage> LoginAsync(HttpClient client, string username, string password)
    {
        var (challenge, response, _) = await RespondAsync(client, username, password);
        return await client.PostAsJsonAsync("api/UserManagement/login", new { username, password = response, challenge });
    }

    /// <summary>A client carrying the token of a fresh sign-in.</summary>
    public async Task<HttpClient> SignInAsync(string username = "admin", string password = AdminPassword)
    {
        var client = Factory.CreateClient();
        var login = await LoginAsync(client, username, password);
        login.EnsureSuccessStatusCode();
        // The sign-in route answers with the bare token text, which becomes the bearer header for
        // every later request of this client.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await login.Content.ReadAsStringAsync());
        return client;
    }

    /// <summary>Adds a user (by default a standard one) straight into the database.</summary>
    public async Task AddUserAsync(string username, string password, string usertype = "standard")
    {
        // Work factor 10 and revision "a" match the '10' written to the iterations column below.
        string salt = BCrypt.Net.BCrypt.GenerateSalt(10, 'a');
        // The new id is one above the highest present, so 1 on an empty table; a usertype with no
        // matching role_string leaves role_id null, and the hash is stored as the ASCII bytes of
        // its text.
        await ExecuteAsync("insert into portal_users (user_id, username, password, salt, iterations, email, is_active, session_active, role_id, date_created, date_modified) " +
            "values ((select coalesce(max(user_id), 0) + 1 from portal_users), @u, @p, @s, '10', '', true, false, (select role_id from portal_users_roles where role_string = @r), now(), now())",
            ("u", username), ("p", Encoding.ASCII.GetBytes(BCrypt.Net.BCrypt.HashPassword(password, salt))), ("s", salt), ("r", usertype));
    }

    public async Task<object?> ExecuteAsync(string sql, params (string name, object value)[] parameters)
    {
        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }
        // The scalar is the first column of the first row, or null when the statement returns no
        // rows, as with a plain insert.
        return await command.ExecuteScalarAsync();
    }

    /// <summary>A SignalR client of the hub, as a browser connects it.</summary>
    public static HubConnection Hub(WebApplicationFactory<Program> factory) =>
        new HubConnectionBuilder().WithUrl(new Uri(factory.Server.BaseAddress, "notifyhub"), o =>
        {
            // Requests go through the in-memory test server's handler instead of the network, and
            // long polling is chosen because it needs only ordinary HTTP requests, which that
            // handler carries.
            o.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
            o.Transports = HttpTransportType.LongPolling;
        }).Build();

    /// <summary>Runs a test with a signed-in client, and signs it out afterwards.</summary>
    public async Task SignedIn(Func<HttpClient, Task> test)
    {
        var client = await SignInAsync();
        try
        {
            await test(client);
        }
        finally
        {
            // Signing out in finally ends the session even when the test throws; the logout
            // response isn't checked.
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    public static async Task<JObject> ReadJson(HttpResponseMessage response) => JObject.Parse(await response.Content.ReadAsStringAsync());

    public static async Task<JArray> ReadArray(HttpResponseMessage response) => JArray.Parse(await response.Content.ReadAsStringAsync());
}

/// <summary>
/// Test classes marked with the "api" collection share one fixture instance, so the database is
/// recreated and the first user is created once per run.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture> { }
