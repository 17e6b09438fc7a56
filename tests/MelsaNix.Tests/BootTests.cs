using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

/// <summary>
/// Boot configuration of "localhost", a discovered system whose management controller is the
/// stand-in.
/// </summary>
[Collection("api")]
public class BootTests(ApiFixture api)
{
    /// <summary>
    /// Inserts the row only when no "localhost" exists, so each test in the shared database can
    /// call this.
    /// </summary>
    private Task AddSystemAsync() => api.ExecuteAsync("insert into systems (is_secure, dnsname, ip4address, last_powerstate, last_update) " +
        "select false, 'localhost', '127.0.0.1', 'On', now() where not exists (select 1 from systems where dnsname = 'localhost')");

    [Fact]
    public async Task ReadGivesTheDevicesAndTellsTheConnection()
    {
        await AddSystemAsync();
        // The hub starts before the read, so its ConnectionId can go with the request and the
        // notice cannot arrive before the handler is set.
        await using var hub = ApiFixture.Hub(api.Factory);
        // TrySetResult, because later messages would make SetResult throw on a completed source.
        var received = new TaskCompletionSource<JsonElement>();
        hub.On<JsonElement>("GetMessage", message => received.TrySetResult(message));
        await hub.StartAsync();
        var client = await api.SignInAsync();
        try
        {
            var read = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Boot/bootconfig", new { hostname = "localhost", target_id = 0, username = "admin", session_id = "1", group_name = "", connection_id = hub.ConnectionId }));
            Assert.Contains("Hdd", read[0]["bootDevices"]!.Select(d => (string?)d["name"]));
            // Bounded wait, so a notice that never comes fails the test instead of hanging it.
            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("BootConfig", message.GetProperty("method").GetString());
            Assert.Equal("The boot configuration of localhost was read.", message.GetProperty("message").GetString());
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task StoredReplyIsParsedAndHostErrorsRefused()
    {
        var client = await api.SignInAsync();
        try
        {
            // The stored reply uses the controller's Pascal-cased names. The parsed answer comes
            // back camel-cased (bootDevices, name).
            string stored = "{\"ElementName\":\"Boot\",\"BootDevices\":[{\"Name\":\"Pxe\",\"Value\":1}]}";
            var parsed = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Boot/bootconfigfromdb", new { system_name = "localhost", system_id = 1, user_id = "admin", json_response = stored }));
            Assert.Equal("Pxe", (string?)parsed.Single()["bootDevices"]![0]!["name"]);
            // A stored reply that holds an error object gives 400 and a general message, not the
            // controller's text.
            var refused = await client.PostAsJsonAsync("api/Boot/bootconfigfromdb", new { system_name = "localhost", system_id = 1, user_id = "admin", json_response = "{\"error\":{\"ErrorCode\":-1,\"ErrorMessage\":\"Host is unreachable\"}}" });
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Boot operation failed.", await refused.Content.ReadAsStringAsync());
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task ChangedOrderIsReadBackAndMissingDevicesRefused()
    {
        await AddSystemAsync();
        var client = await api.SignInAsync();
        try
        {
            // selectedinstence: 0 current boot, 1 provision boot menu.
            async Task<JArray> Change(int selectedinstence, params string[] bootorder) => await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Boot/changebootconfig", new
            {
                systemname = "localhost", username = "admin", target_id = 0, selectedinstence, bootorder, session_id = "2", group_name = "", connection_id = "none",
                otherparams = new Dictionary<string, bool> { ["isDefaultconfiguration"] = false, ["isNextConfiguration"] = true, ["IsNextSingleConfiguration"] = false },
            }));
            // An empty array means the change raised no errors.
            Assert.Empty(await Change(1, "Pxe", "Usb"));
            var read = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Boot/bootconfig", new { hostname = "localhost", target_id = 0, username = "admin", session_id = "2", group_name = "", connection_id = "none" }));
            // Only the first two devices are checked: the two sent, in the order sent. Devices not
            // named may follow them.
            Assert.Equal(new[] { "Pxe", "Usb" }, read[0]["bootDevices"]!.Take(2).Select(d => (string?)d["name"]));
            // Of several devices left for the current boot, the first is the override target.
            Assert.Empty(await Change(0, "Pxe,NotBooted"));
            // The system has no floppy drive: the controller refuses it in a boot order and as the next boot's target.
            Assert.Equal("Value not correct in BIOS", (string?)(await Change(1, "Floppy", "Hdd")).Single()["message"]);
            Assert.Equal("Value not correct in BIOS", (string?)(await Change(0, "Floppy")).Single()["message"]);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
