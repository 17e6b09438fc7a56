using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using static MelsaNix.Tests.RedirectionTests;

namespace MelsaNix.Tests;

/// <summary>
/// USB redirection, text redirection and boot to a text image, on systems of the agent stand-in
/// (loopback addresses of their own, so that each test has the stand-in's state of its system).
/// </summary>
[Collection("api")]
public class RemoteConsoleTests(ApiFixture api)
{
    private const string Image = "https://images.test/isopath/rescue.iso";

    private async Task<int> AddSystemAsync(string host)
    {
        await api.ExecuteAsync("insert into systems (dnsname, ip4address, is_secure, last_update) select @h, @h, false, now() where not exists (select 1 from systems where dnsname = @h)", ("h", host));
        return (int)(await api.ExecuteAsync("select system_id from systems where dnsname = @h", ("h", host)))!;
    }

    /// <summary>The body of an action as the client sends it; the group is "group|id|origin".</summary>
    private static object Body(string host, int id, string group = "All Devices", string action = "", int instance = 0, string url = "", string username = "admin") =>
        new { hostname = host, systemname = host, target_id = id, username, session_id = "s9", group_name = group + "|9|127_0_0_1", connection_id = "c9", action, instencenumber = instance, url };

    private static object Stored(string host, int id, string reply) => new { system_name = host, system_id = id, user_id = "admin", json_response = reply };

    [Fact]
    public Task UsbInstancesAreListedLiveAndFromAStoredReply() => api.SignedIn(async client =>
    {
        int id = await AddSystemAsync("127.0.0.91");
        var live = await PostAsync(client, "api/USBRedirection/usbredirection", Body("127.0.0.91", id));
        Assert.Equal(new[] { 1, 2 }, live.Select(m => (int)m["instanceNumber"]!));
        Assert.Equal("Disabled", (string?)live[0]!["enabledState"]);
        // The boot-to-text route returns exactly the USB redirection list.
        Assert.Equal(live.ToString(), (await PostAsync(client, "api/BootToTextImage/usbredirection", Body("127.0.0.91", id))).ToString());

        // Both routes parse the same stored reply shape.
        string reply = "{\"Members\":[{\"ConnectionMode\":\"Listen\",\"ElementName\":\"USB-R\",\"EnabledState\":\"Enabled\",\"InstanceNumber\":3,\"RedirectionName\":\"a.iso\",\"RequestedState\":\"Enabled\"}]}";
        foreach (string route in new[] { "api/USBRedirection/usbredirectionfromdb", "api/BootToTextImage/boottotextfromdb" })
        {
            var stored = (await PostAsync(client, route, Stored("127.0.0.91", id, reply))).Single();
            Assert.Equal((3, "a.iso"), ((int)stored["instanceNumber"]!, (string?)stored["redirectionName"]));
            // An error object in the reply is refused with 400 as "Error: host: message".
            var refused = await client.PostAsJsonAsync(route, Stored("127.0.0.91", id, "{\"error\":{\"ErrorCode\":-1,\"ErrorMessage\":\"Host is unreachable\"}}"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("Error: 127.0.0.91: Host is unreachable", (string?)(await ApiFixture.ReadJson(refused))["error"]);
        }
    });

    [Fact]
    public Task ImageIsConnectedToAUsbInstanceAndDisconnected() => api.SignedIn(async client =>
    {
        int id = await AddSystemAsync("127.0.0.92");
        async Task<JToken> Change(string action) => await PostAsync(client, "api/USBRedirection/connectdisconnect", Body("127.0.0.92", id, action: action, instance: 2, url: Image));
        async Task<JToken> Instance() => (await PostAsync(client, "api/USBRedirection/usbredirection", Body("127.0.0.92", id))).Single(m => (int)m["instanceNumber"]! == 2);

        var connected = await Change("connect");
        // PostAsync has already required a success status. Outcome is reported in status and code.
        Assert.Equal(("Success", "OK"), ((string?)connected["status"], (string?)connected["code"]));
        var instance = await Instance();
        Assert.Equal(("Enabled", Image), ((string?)instance["enabledState"], (string?)instance["redirectionName"]));
        Assert.Equal("Success", (string?)(await Change("disconnect"))["status"]);
        Assert.Equal("Disabled", (string?)(await Instance())["enabledState"]);
        // A second disconnect still returns a success status. The failure is reported only in the
        // body.
        var again = await Change("disconnect");
        Assert.Equal(("Failed", "No image is connected to USB Redirection Floppy/Disk"), ((string?)again["status"], (string?)again["errorMessage"]));
    });

    [Fact]
    public Task TextRedirectionIsListedLiveAndFromAStoredReply() => api.SignedIn(async client =>
    {
        int id = await AddSystemAsync("127.0.0.91");
        var live = await PostAsync(client, "api/TextRedirection/gettextredirection", Body("127.0.0.91", id));
        Assert.Equal("OK", (string?)live["code"]);
        var member = live["members"]!.Single();
        Assert.Equal(("Serial over LAN", 16994, "Disabled"), ((string?)member["enabledName"], (int)member["portNumber"]!, (string?)member["enabledState"]));

        string reply = "{\"Members\":[{\"ElementName\":\"Console\",\"Name\":\"c\",\"EnabledState\":\"Enabled\",\"RequestedState\":\"Enabled\",\"ProtocolType\":\"Telnet\",\"PortNumber\":23,\"TextFlowType\":\"VT100\",\"InstanceNumber\":4}]}";
        var stored = (await PostAsync(client, "api/TextRedirection/textredirectionfromdb", Stored("127.0.0.91", id, reply)))["members"]!.Single();
        Assert.Equal((4, "Telnet"), ((int)stored["instanceNumber"]!, (string?)stored["protocolType"]));
    });

    [Fact]
    public Task TextRedirectionIsConnectedAndDisconnected() => api.SignedIn(async client =>
    {
        int id = await AddSystemAsync("127.0.0.93");
        async Task<JToken> Change(string action, int instance = 1) => await PostAsync(client, "api/TextRedirection/connectdisconnect", Body("127.0.0.93", id, action: action, instance: instance));
        async Task<string?> State() => (string?)(await PostAsync(client, "api/TextRedirection/gettextredirection", Body("127.0.0.93", id)))["members"]![0]!["enabledState"];

        var connected = await Change("connect");
        Assert.Equal(("Success", "Text redirection connected succesfully.."), ((string?)connected["status"], (string?)connected["consoleMessage"]));
        Assert.Equal("Enabled", await State());
        Assert.Equal("Success", (string?)(await Change("disconnect"))["status"]);
        Assert.Equal("Disabled", await State());
        // Instance 5 does not exist. Failed and InternalServerError come in the body of a success
        // response.
        var unknown = await Change("connect", 5);
        Assert.Equal(("Failed", "InternalServerError"), ((string?)unknown["status"], (string?)unknown["code"]));
    });

    [Fact]
    public Task SystemBootsATextImage() => api.SignedIn(async client =>
    {
        int id = await AddSystemAsync("127.0.0.94");
        // No action is sent. The image is attached to USB instance 1, with boot override target
        // "Usb".
        var session = await PostAsync(client, "api/BootToTextImage/connectdisconnect", Body("127.0.0.94", id, url: Image));
        Assert.Equal((Image, Image, 1, "Usb"), ((string?)session["url"], (string?)session["continuetextredirection"]!["imageURL"],
            (int)session["continuetextredirection"]!["usbInstanceNumber"]!, (string?)session["continuetextredirection"]!["bootSourceOverrideTarget"]));
        Assert.Equal(("iLO", "USB", "USB Redirection,Text Redirection"), ((string?)session["bmo_type"], (string?)session["keyboard_and_mouse"]!["keyboardandmouse"], (string?)session["functionenable"]));
        Assert.Equal(2, session["firmware"]!["Members"]!.Count());
        var usb = (await PostAsync(client, "api/USBRedirection/usbredirection", Body("127.0.0.94", id)))[0]!;
        Assert.Equal(("Enabled", Image), ((string?)usb["enabledState"], (string?)usb["redirectionName"]));
        // Exactly one boot-to-text event is recorded for the session.
        Assert.Equal(1L, await api.ExecuteAsync("select count(*) from events_tracking where system_id = @s and action_type = 'Remote Access - Boot to Text'", ("s", id)));

        var unknown = await client.PostAsJsonAsync("api/BootToTextImage/connectdisconnect", Body("127.0.0.95", id, url: Image));
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        foreach (string route in new[] { "api/BootToTextImage/connectdisconnect", "api/BootToTextImage/usbredirection" })
        {
            // An empty username is refused as an invalid session on both routes.
            var anonymous = await client.PostAsJsonAsync(route, Body("127.0.0.94", id, url: Image, username: ""));
            Assert.Equal("Invalid Session id", (string?)(await ApiFixture.ReadJson(anonymous))["error"]);
        }
    });

    [Fact]
    public Task ActionsOutsideTheUsersGroupsOrOnUnknownSystemsAreRefused() => api.SignedIn(async client =>
    {
        int id = await AddSystemAsync("127.0.0.91");
        const string denied = "Target Permission Denied! Please contact Administrator";
        // A group other than "All Devices", or target_id 0, is denied in the body of a success
        // response.
        Assert.Equal(denied, (string?)(await PostAsync(client, "api/USBRedirection/usbredirection", Body("127.0.0.91", id, group: "Lab")))[0]!["message"]);
        Assert.Equal(denied, (string?)(await PostAsync(client, "api/USBRedirection/usbredirection", Body("127.0.0.91", 0)))[0]!["message"]);
        // Text redirection reports the same denial as code "Forbidden".
        Assert.Equal("Forbidden", (string?)(await PostAsync(client, "api/TextRedirection/gettextredirection", Body("127.0.0.91", id, group: "Lab")))["code"]);
        Assert.Equal("Forbidden", (string?)(await PostAsync(client, "api/USBRedirection/connectdisconnect", Body("127.0.0.91", 0, action: "connect", instance: 1, url: Image)))["code"]);

        int unreachable = await AddSystemAsync("unreachable.invalid");
        // An unreachable system is reported as NoResponse, with the host named twice in the
        // message.
        var noResponse = (await PostAsync(client, "api/USBRedirection/usbredirection", Body("unreachable.invalid", unreachable)))[0]!;
        Assert.Equal(("NoResponse", "unreachable.invalid: Host is unreachable: unreachable.invalid"), ((string?)noResponse["status"], (string?)noResponse["message"]));
    });
}
