using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

/// <summary>
/// Power states of systems the agent stand-in answers for (loopback addresses of their own, so that
/// no other test changes their state), stored as discovery stores them.
/// </summary>
[Collection("api")]
public class PowerTests(ApiFixture api)
{
    /// <summary>
    /// Inserts only when no row has this dnsname, so a repeated call returns the existing system
    /// instead of failing or adding a duplicate. Starts the stored state at 'On'.
    /// </summary>
    private async Task<int> AddSystemAsync(string name, string owner = "admin")
    {
        await api.ExecuteAsync("insert into systems (is_secure, dnsname, ip4address, last_powerstate, last_update, owner) " +
            "select false, @n, @n, 'On', now(), @o where not exists (select 1 from systems where dnsname = @n)", ("n", name), ("o", owner));
        // Reads the id in a separate query because the insert above may have inserted nothing.
        return (int)(await api.ExecuteAsync("select system_id from systems where dnsname = @n", ("n", name)))!;
    }

    private static async Task<string> CurrentState(HttpClient client, string name) =>
        (await (await client.PostAsJsonAsync("api/power/currentpowerstatus", new { hostname = name, target_id = 0, username = "admin" })).Content.ReadFromJsonAsync<string>())!;

    [Fact]
    public Task AvailableStatesAreListedWithTheirLabels() => api.SignedIn(async client =>
    {
        var states = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/power/availablepowerstatus", new { hostname = "127.0.0.51", target_id = 7, username = "admin", session_id = "1", group_name = "", connection_id = "none" }));
        var shutDown = states.Single(s => (int)s["power_state_value"]! == 12);
        Assert.Equal("Shut down", (string?)shutDown["humanreadableoutput"]);
        Assert.Equal(7, (int)shutDown["system_id"]!);
        // Code 3 must not be offered. The failure test below sends the same code.
        Assert.DoesNotContain(states, s => (int)s["power_state_value"]! == 3);
    });

    [Fact]
    public Task StoredReplyIsParsedAndHostErrorsRefused() => api.SignedIn(async client =>
    {
        // The label asserted below, "Restart", is neither the Name nor the Description. It is
        // derived from Code 15.
        string stored = "{\"Available Power States\":[{\"Code\":\"15\",\"Name\":\"Power Cycle\",\"Description\":\"Restart it\"}]}";
        var parsed = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/power/powerstatusfromdb", new { system_name = "127.0.0.51", system_id = 7, user_id = "admin", json_response = stored }));
        Assert.Equal("Restart", (string?)parsed.Single()["humanreadableoutput"]);
        // A reply that carries ErrorCode is refused as a whole with 400 and a generic message, not
        // parsed.
        var refused = await client.PostAsJsonAsync("api/power/powerstatusfromdb", new { system_name = "127.0.0.51", system_id = 7, user_id = "admin", json_response = "{\"ErrorCode\":5,\"ErrorMessage\":\"Access denied\"}" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Power operation failed.", await refused.Content.ReadAsStringAsync());
    });

    [Fact]
    public async Task AppliedStateIsReportedAndTheConnectionTold()
    {
        // Start the hub before the change so that ConnectionId exists and can be sent as
        // connection_id.
        int id = await AddSystemAsync("127.0.0.52");
        await using var hub = ApiFixture.Hub(api.Factory);
        var received = new TaskCompletionSource<JsonElement>();
        // TrySetResult keeps the first broadcast and ignores any later one without throwing.
        hub.On<JsonElement>("BroadcastMessage", message => received.TrySetResult(message));
        await hub.StartAsync();
        await api.SignedIn(async client =>
        {
            var applied = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/power/changecurrentpowerstate", new { hostname = "127.0.0.52", target_id = id, powerstatecode = 8, username = "admin", session_id = "1", group_name = "", connection_id = hub.ConnectionId }));
            Assert.Equal(0, (int)applied.Single()["errorCode"]!);
            // The bounded wait makes a missing broadcast fail the test instead of hanging it.
            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("Power state change completed on : 127.0.0.52", message.GetProperty("information").GetString());
            Assert.True(message.GetProperty("is_success").GetBoolean());
            Assert.Equal("Off - Soft", await CurrentState(client, "127.0.0.52"));
        });
    }

    [Fact]
    public Task UnsupportedCodeFailsAndTheEventIsClosedAsFailed() => api.SignedIn(async client =>
    {
        var refused = await client.PostAsJsonAsync("api/power/changecurrentpowerstate", new { hostname = "127.0.0.53", target_id = 0, powerstatecode = 3, username = "admin", session_id = "1", group_name = "", connection_id = "none" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Power operation failed.", await refused.Content.ReadAsStringAsync());
        Assert.Equal("On", await CurrentState(client, "127.0.0.53"));
        // The failed event is still completed and keeps its request.
        Assert.Equal(true, await api.ExecuteAsync("select is_completed and not is_success and json_request is not null from events_tracking where system_name = '127.0.0.53'"));
    });

    [Fact]
    public Task RefreshStoresTheStatesOfTheUsersSystems() => api.SignedIn(async client =>
    {
        await AddSystemAsync("127.0.0.54", "poweruser");
        // Set to 'Unknown' so the final assertion shows that the refresh wrote the state.
        await api.ExecuteAsync("update systems set last_powerstate = 'Unknown' where dnsname = '127.0.0.54'");
        // Without a session the refresh is refused before any system is touched.
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Factory.CreateClient().PostAsJsonAsync("api/power/alltargetcurrentpowerstatus", new { username = "poweruser" })).StatusCode);
        var systems = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/power/alltargetcurrentpowerstatus", new { username = "poweruser" }));
        Assert.Equal("127.0.0.54", (string?)systems.Single()["dnsname"]);
        Assert.Equal("On", await api.ExecuteAsync("select last_powerstate from systems where dnsname = '127.0.0.54'"));
    });

    [Fact]
    public Task GroupStatesAreTheOnesEveryMemberSupportsAndAllMembersChange() => api.SignedIn(async client =>
    {
        foreach (string name in new[] { "127.0.0.55", "127.0.0.56", "127.0.0.55" })
        {
            await client.PostAsJsonAsync("api/discover/nameorip", new { selectedHostOrIp = name, username = "admin", selectedradioitem = "1", connection_id = "" });
        }
        // Returns the rows discovery created, because AddSystemAsync inserts only when none
        // exists.
        int first = await AddSystemAsync("127.0.0.55"), second = await AddSystemAsync("127.0.0.56");
        // "on conflict do nothing" lets a rerun against the same database reuse group 505.
        await api.ExecuteAsync("insert into group_names (group_id, group_name, menu_id, owner, date_created, date_modified, is_active, show_chart) values (505, 'power lab', 1, 'admin', now(), now(), true, false) on conflict do nothing");
        await api.ExecuteAsync("insert into group_systems values (505, @a), (505, @b) on conflict do nothing", ("a", first), ("b", second));
        var common = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/power/currentgrouppowerstatus", new { groupid = 505 }));
        // Only codes every member supports, in ascending order.
        Assert.Equal(new[] { 2, 5, 8, 10, 12, 14, 15 }, common.Select(s => (int)s["power_state_value"]!));
        Assert.Equal("Shut down", (string?)common.Single(s => (int)s["power_state_value"]! == 12)["humanreadableoutput"]);
        Assert.Equal(7L, await api.ExecuteAsync("select count(*) from supported_powerstate where system_id = @a", ("a", first)));
        var applied = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/power/changegrouppowerstate", new { groupid = 505, powerstatecode = 12, username = "admin", session_id = "1" }));
        Assert.Equal("Group Power operation \"Shut down\" has been initialized.", (string?)applied.Single()["errorMessage"]);
        // Code 12 ("Shut down") puts every member into "Off - Soft Graceful".
        Assert.Equal("Off - Soft Graceful", await CurrentState(client, "127.0.0.55"));
        Assert.Equal("Off - Soft Graceful", await CurrentState(client, "127.0.0.56"));
        // Removing a system also deletes its supported_powerstate rows.
        await client.PostAsJsonAsync("api/system/removesystem", new { selectedtargetid = second, groupname = "All Devices", menuid = 2 });
        Assert.Equal(0L, await api.ExecuteAsync("select count(*) from supported_powerstate where system_id = @b", ("b", second)));
    });

    [Fact]
    public async Task DefaultRouteIsForbidden()
    {
        // An unsigned client. The default route answers 403 with a problem detail.
        var response = await api.Factory.CreateClient().GetAsync("api/Default");
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal("This is default route to API", (string?)(await ApiFixture.ReadJson(response))["detail"]);
    }
}
