using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

/// <summary>
/// Shares the "api" fixture and its database with the other tests in this collection, which
/// therefore do not run in parallel with these.
/// </summary>
[Collection("api")]
public class AlertTests(ApiFixture api)
{
    /// <summary>The test server leaves the caller's address empty; a browser on this machine has this one (IPv4-mapped where the server listens on IPv6).</summary>
    private sealed class FromLoopback(IPAddress address) : IStartupFilter
    {
        /// <summary>
        /// Runs ahead of the app's own pipeline, so the address is set before any middleware,
        /// controller or hub reads it.
        /// </summary>
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, following) => { context.Connection.RemoteIpAddress = address; return following(context); });
            next(app);
        };
    }

    private const string Sink = "http://127.0.0.1:8080/eventsink";

    /// <summary>The API as called from this machine, a client signed in as a new user, the agent's credentials configured, and a system as discovery leaves it.</summary>
    private async Task<(WebApplicationFactory<Program> factory, HttpClient client, int systemId)> StartAsync(string user, string address = "127.0.0.1")
    {
        // A copy of the host per call with its own address; the fixture's factory itself is left
        // as it is.
        var factory = api.Factory.WithWebHostBuilder(b => b.ConfigureServices(s => s.AddSingleton<IStartupFilter>(new FromLoopback(IPAddress.Parse(address)))));
        // Each test uses its own user and host name, since all tests in the collection share one
        // database.
        await api.AddUserAsync(user, "Alert#Pass1");
        var client = factory.CreateClient();
        var login = await api.LoginAsync(client, user, "Alert#Pass1");
        // The login body is the bare token, sent as a Bearer header on every later call.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await login.Content.ReadAsStringAsync());
        await api.ExecuteAsync("insert into dash_authentication (scheme_id, username, password, is_active, date_created, date_modified) values (1, 'agent', 'Agent#1', true, now(), now())");
        int id = (int)(await api.ExecuteAsync("insert into systems (is_secure, dnsname, ip4address, last_update) values (false, @n, '127.0.0.1', now()) returning system_id", ("n", user + "-host")))!;
        return (factory, client, id);
    }

    /// <summary>
    /// Maps the camelCase fields the list returns to the PascalCase shape that subscribe and
    /// unsubscribe read.
    /// </summary>
    private static object Filter(JToken filter) => new { CollectionName = (string)filter["collectionName"]!, InstanceID = (string)filter["instanceID"]!, InstanceNumber = (int)filter["instanceNumber"]! };

    [Fact]
    public async Task FiltersGoToTheCallerAndItsGroup()
    {
        var (factory, client, id) = await StartAsync("alice10");
        await using var hub = ApiFixture.Hub(factory);
        var notified = new TaskCompletionSource<(string, JsonElement)>();
        // Registered before the connection starts so the push cannot be missed. TrySetResult keeps
        // only the first push.
        hub.On<string, JsonElement>("NotifyExistingAlerts", (connection, alerts) => notified.TrySetResult((connection, alerts)));
        await hub.StartAsync();
        await hub.InvokeAsync("JoinGroup", "alerts10");

        var listed = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/Alert/filtercollection", new { hostname = "alice10-host", target_id = id, username = "alice10", session_id = "1", group_name = "alerts10", connection_id = hub.ConnectionId }));
        Assert.Equal(new[] { "Power Alerts", "Temperature Alerts", "Fan Alerts", "Processor Alerts" }, listed["filtercollections"]!.Select(f => (string)f["collectionName"]!));
        // A bounded wait, so a push that never comes fails the test after ten seconds instead of
        // hanging it.
        var (connectionId, sent) = await notified.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(hub.ConnectionId, connectionId);
        Assert.Equal(4, sent.GetProperty("filtercollections").GetArrayLength());
        await client.PostAsync("api/UserManagement/logout", null);
    }

    /// <summary>
    /// The second case checks that an IPv4-mapped IPv6 caller is handled like plain 127.0.0.1.
    /// </summary>
    [Theory]
    [InlineData("bob10", "127.0.0.1")]
    [InlineData("bob11", "::ffff:127.0.0.1")]
    public async Task SubscribeTwoThenUnsubscribeOne(string user, string address)
    {
        var (_, client, id) = await StartAsync(user, address);
        var request = new { hostname = user + "-host", target_id = id, username = user, session_id = "1", group_name = "alerts10", connection_id = "" };
        var filters = (await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/Alert/filtercollection", request)))["filtercollections"]!;

        // Subscribes the first and third collections; the reply holds one result per filter.
        var subscribed = await client.PostAsJsonAsync("api/Alert/subscribefiltercollection", new { systemname = user + "-host", target_id = id, username = user, session_id = "1", group_name = "alerts10", connection_id = "", filtercollection = new[] { Filter(filters[0]!), Filter(filters[2]!) }, unsuscribedcollection = Array.Empty<object>() });
        Assert.Equal(new[] { "Alert Subscribe:Success", "Alert Subscribe:Success" }, JArray.Parse(await subscribed.Content.ReadAsStringAsync()).Select(r => r["commandType"] + ":" + r["commandResult"]));
        var listed = (await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/Alert/filtercollection", request)))["subsribedcollections"]!;
        // 1 and 3 are the instance numbers of those two filters.
        Assert.Equal(new[] { 1, 3 }, listed.Select(s => (int)s["instanceNumber"]!));

        var unsubscribed = await client.PostAsJsonAsync("api/Alert/unsubscribefiltercollection", new { systemname = user + "-host", target_id = id, username = user, session_id = "1", group_name = "alerts10", filtercollection = new[] { Filter(filters[0]!) } });
        Assert.Equal("Alert Unsubscribe", (string)JArray.Parse(await unsubscribed.Content.ReadAsStringAsync()).Single()["commandType"]!);
        listed = (await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/Alert/filtercollection", request)))["subsribedcollections"]!;
        // Only the third collection, Fan Alerts, is left after removing the first.
        Assert.Equal("Fan Alerts", (string)listed.Single()["collectionName"]!);

        // The first filter is already unsubscribed, so the whole request is refused with 400.
        var again = await client.PostAsJsonAsync("api/Alert/unsubscribefiltercollection", new { systemname = user + "-host", target_id = id, username = user, session_id = "1", group_name = "alerts10", filtercollection = new[] { Filter(filters[0]!), Filter(filters[2]!) } });
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        await client.PostAsync("api/UserManagement/logout", null);
    }

    [Fact]
    public async Task UnknownSystemIsRefused()
    {
        var (_, client, _) = await StartAsync("carl10");
        // Target id 0 and an unknown name match no system.
        var subscribed = await client.PostAsJsonAsync("api/Alert/subscribefiltercollection", new { systemname = "nohost", target_id = 0, username = "carl10", session_id = "1", group_name = "alerts10", connection_id = "", filtercollection = new[] { new { CollectionName = "Power Alerts", InstanceID = "FilterCollection:1", InstanceNumber = 1 } }, unsuscribedcollection = Array.Empty<object>() });
        Assert.Equal("Invalid system id", (string)(await ApiFixture.ReadJson(subscribed))["error"]!);
        var listed = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/Alert/filtercollection", new { hostname = "nohost", target_id = 0, username = "carl10", session_id = "1", group_name = "alerts10", connection_id = "" }));
        // An unknown system gives null here, not an empty array.
        Assert.Equal(JTokenType.Null, listed["filtercollections"]!.Type);
        await client.PostAsync("api/UserManagement/logout", null);
    }

    [Fact]
    public async Task StoredRepliesKeepOnlyTheCallersSubscriptions()
    {
        var (_, client, id) = await StartAsync("dora10");
        string filters = "{\"Members\":[{\"CollectionName\":\"Fan Alerts\",\"InstanceID\":\"FilterCollection:3\",\"InstanceNumber\":3}]}";
        // Two subscriptions to the same filter: one to this console's Sink and one elsewhere. Only
        // the Sink one belongs to the caller.
        string subscriptions = "{\"Members\":[{\"Destination\":\"" + Sink + "\",\"FilterName\":\"Fan Alerts\",\"Name\":\"FilterCollection:3\",\"InstanceNumber\":3},"
            + "{\"Destination\":\"http://other-console:8080/eventsink\",\"FilterName\":\"Fan Alerts\",\"Name\":\"FilterCollection:3\",\"InstanceNumber\":3}]}";
        var read = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/Alert/filtercollectionfromdb", new { system_name = "dora10-host", system_id = id, user_id = "dora10", json_response = filters, json_response2 = subscriptions }));
        Assert.Equal(3, (int)read["subsribedcollections"]!.Single()["instanceNumber"]!);

        // A stored error reply comes back as an error carrying the system name and message, rather
        // than being read as filters.
        var failed = await client.PostAsJsonAsync("api/Alert/filtercollectionfromdb", new { system_name = "dora10-host", system_id = id, user_id = "dora10", json_response = "{\"error\":{\"ErrorCode\":-1,\"ErrorMessage\":\"Host is unreachable\"}}", json_response2 = subscriptions });
        Assert.Equal("Error: dora10-host: Host is unreachable", (string)(await ApiFixture.ReadJson(failed))["error"]!);
        await client.PostAsync("api/UserManagement/logout", null);
    }
}
