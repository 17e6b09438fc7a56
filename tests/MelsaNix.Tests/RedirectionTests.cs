using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

/// <summary>KVM redirection, boot to BIOS and the external viewer's handshake, on a system of the agent stand-in.</summary>
[Collection("api")]
public class RedirectionTests(ApiFixture api)
{
    /// <summary>The system of these tests: a loopback address of its own, so the stand-in's state of it is theirs.</summary>
    public const string Host = "127.0.0.7";

    /// <summary>
    /// Plain insert with no existence check. Each call adds a new row, even for a host already
    /// stored, and returns that row's id.
    /// </summary>
    public static async Task<int> AddSystemAsync(ApiFixture api, string host = Host) =>
        (int)(await api.ExecuteAsync("insert into systems (dnsname, ip4address, is_secure, last_update) values (@h, @h, false, now()) returning system_id", ("h", host)))!;

    /// <summary>The body of an action on the system, as the client sends it.</summary>
    public static object Action(int systemId, string action = "", int instance = 0, string hostname = Host, string url = "") =>
        new { hostname, target_id = systemId, username = "admin", session_id = "s7", group_name = "g7", connection_id = "c7", action, instencenumber = instance, url };

    /// <summary>
    /// Fails with the server's text as the message. An empty body yields JSON null, because
    /// JToken.Parse throws on empty text.
    /// </summary>
    public static async Task<JToken> PostAsync(HttpClient client, string route, object body)
    {
        var response = await client.PostAsJsonAsync(route, body);
        string text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, text);
        return text.Length == 0 ? JValue.CreateNull() : JToken.Parse(text);
    }

    /// <summary>The agent's reply stored with the last event of that profile, posted back as the client does.</summary>
    public static async Task<JToken> FromStoredReplyAsync(ApiFixture api, HttpClient client, string route, int systemId, string profile, string host = Host)
    {
        // Takes the newest event of the profile, so the reply read back is the one the preceding
        // live call stored.
        var reply = await api.ExecuteAsync("select json_response from events_tracking where system_id = @s and profile_name = @p order by event_id desc limit 1", ("s", systemId), ("p", profile));
        // Returns JSON null when no such event exists, because PostAsync turns an empty body into
        // null.
        return await PostAsync(client, route, new { system_name = host, system_id = systemId, user_id = "admin", json_response = reply });
    }

    public static async Task SignOutAsync(HttpClient client) => await client.PostAsync("api/UserManagement/logout", null);

    [Fact]
    public async Task KvmInstancesAreListedLiveAndFromTheStoredReply()
    {
        int id = await AddSystemAsync(api);
        var client = await api.SignInAsync();
        try
        {
            var live = await PostAsync(client, "api/KVMRedirection/kvmredirection", Action(id));
            Assert.Equal(new[] { 1, 2 }, live.Select(m => (int)m["instanceNumber"]!));
            var stored = await FromStoredReplyAsync(api, client, "api/KVMRedirection/kvmredirectionfromdb", id, "boottobios");
            // Compares serialized text, so the stored reply must yield the same fields in the same
            // order.
            Assert.Equal(live.ToString(), stored.ToString());
        }
        finally { await SignOutAsync(client); }
    }

    [Fact]
    public async Task KvmInstanceIsConnectedAndDisconnected()
    {
        int id = await AddSystemAsync(api);
        // The cloud server name and port in dash_settings come back as acmsServer and acmsPort.
        await api.ExecuteAsync("update dash_settings set cloud_server_name = 'cloud.test', cloud_server_port = '8443'");
        var client = await api.SignInAsync();
        try
        {
            var connected = await PostAsync(client, "api/KVMRedirection/kvmconnectdisconnect", Action(id, "connect", 2));
            // Instance 2 is reached on port 5902. Instance 3 on 5903 in the boot-to-BIOS test.
            Assert.Equal((Host, "5902", true, "cloud.test", "8443"), ((string)connected["hostName"]!, (string)connected["port"]!, (bool)connected["isSuccessful"]!, (string)connected["acmsServer"]!, (string)connected["acmsPort"]!));
            async Task<string> StateAsync() => (string)(await PostAsync(client, "api/KVMRedirection/kvmredirection", Action(id))).Single(m => (int)m["instanceNumber"]! == 2)["enabledState"]!;
            Assert.Equal("Enabled", await StateAsync());
            Assert.True((bool)(await PostAsync(client, "api/KVMRedirection/kvmconnectdisconnect", Action(id, "disconnect", 2)))["isSuccessful"]!);
            Assert.Equal("Disabled", await StateAsync());

            var unknown = await client.PostAsJsonAsync("api/KVMRedirection/kvmconnectdisconnect", Action(id, "connect", 9));
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Equal($"Error: {Host}: No KVM redirection instance 9 on {Host}", (string)(await ApiFixture.ReadJson(unknown))["error"]!);
        }
        finally { await SignOutAsync(client); }
    }

    [Fact]
    public async Task ViewerAndFilesAreDownloaded()
    {
        // The viewer is served from AppSettings:Filepath/kvmhandler.
        string folder = Path.Combine(api.Factory.Services.GetRequiredService<IConfiguration>()["AppSettings:Filepath"]!, "kvmhandler");
        byte[] viewer = "#!/bin/sh\necho viewer\n"u8.ToArray();
        // The fileUrl is a path relative to the working directory, pointing at a script copied
        // into the test output.
        string script = Path.GetRelativePath(Directory.GetCurrentDirectory(), Path.Combine(AppContext.BaseDirectory, "Scripts", "7_software.sql"));
        var client = await api.SignInAsync();
        try
        {
            // Runs before the folder and file exist, so the missing file gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/KVMRedirection/downloadfile?file=KVMViewer.exe")).StatusCode);
            Directory.CreateDirectory(folder);
            await File.WriteAllBytesAsync(Path.Combine(folder, "KVMViewer.exe"), viewer);
            Assert.Equal(viewer, await client.GetByteArrayAsync("api/KVMRedirection/downloadfile?file=KVMViewer.exe"));
            Assert.Contains("get_softwares_filtered", await client.GetStringAsync("api/KVMRedirection?fileUrl=" + Uri.EscapeDataString(script)));
            // A path leaving the base directory is answered 404, like a missing file.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/KVMRedirection?fileUrl=" + Uri.EscapeDataString("../outside.txt"))).StatusCode);
        }
        finally { await SignOutAsync(client); }
        // A readonly user is refused with an error body, not a status code.
        await api.AddUserAsync("rob", "Rob#Pass1", "readonly");
        var reader = await api.SignInAsync("rob", "Rob#Pass1");
        try
        {
            Assert.Equal("Action is invalid", (string)(await ApiFixture.ReadJson(await reader.GetAsync("api/KVMRedirection?fileUrl=" + Uri.EscapeDataString(script))))["error"]!);
        }
        finally { await SignOutAsync(reader); }
    }

    [Fact]
    public async Task BootToBiosInstancesInterfacesAndConnection()
    {
        int id = await AddSystemAsync(api);
        var client = await api.SignInAsync();
        try
        {
            var live = await PostAsync(client, "api/BootToBIOS/boottobios", Action(id));
            Assert.Equal(new[] { 2, 3 }, live.Select(m => (int)m["instancenumber"]!));
            Assert.Equal(live.ToString(), (await FromStoredReplyAsync(api, client, "api/BootToBIOS/boottobiosfromdb", id, "boottobios")).ToString());

            var ipinterface = Assert.Single(await PostAsync(client, "api/BootToBIOS/ipinterface", Action(id)));
            Assert.Equal((Host, 1), ((string)ipinterface["iPv4Address"]!, (int)ipinterface["instanceNumber"]!));

            var connected = await PostAsync(client, "api/BootToBIOS/boottobiosconnectdisconnect", Action(id, "connect", 3));
            Assert.Equal(("5903", true), ((string)connected["port"]!, (bool)connected["isSuccessful"]!));
        }
        finally { await SignOutAsync(client); }
    }

    [Fact]
    public async Task HandshakeClosesTheWaitingLobby()
    {
        int id = await AddSystemAsync(api);
        // An open external-app row for process 77 and session browser7. The lobby waits until it
        // is closed.
        await api.ExecuteAsync("insert into externalapp_status (process_id, browser_session_id, system_id, is_closed) values (77, 'browser7', @s, false)", ("s", id));
        var client = await api.SignInAsync();
        try
        {
            // Not awaited. The lobby request is still pending while the handshake is sent.
            var waiting = client.GetStringAsync($"api/BootToBIOS/waitinglobby/77/browser7/{id}");
            // Time-based: shows that the lobby waits rather than returning at once.
            await Task.Delay(1000);
            Assert.False(waiting.IsCompleted);
            // The KVM handshake closes the row the BIOS lobby waits on, so both controllers share
            // externalapp_status.
            Assert.Equal("true", await client.GetStringAsync($"api/KVMRedirection/handshake/77/browser7/{id}"));
            Assert.Equal("\"closed\"", await waiting);
            // No row exists for process 78, so its handshake answers false.
            Assert.Equal("false", await client.GetStringAsync($"api/BootToBIOS/handshake/78/browser7/{id}"));
        }
        finally { await SignOutAsync(client); }
    }

    [Fact]
    public async Task UnknownSystemsAndUnsupportedInstancesAreRefused()
    {
        int id = await AddSystemAsync(api);
        var client = await api.SignInAsync();
        try
        {
            var unknown = await client.PostAsJsonAsync("api/KVMRedirection/kvmredirection", Action(id, hostname: "elsewhere.invalid"));
            Assert.Equal("System not found: elsewhere.invalid", (string)(await ApiFixture.ReadJson(unknown))["error"]!);
            // A stored system that does not answer: the event opened for the query is closed as failed.
            int unreachable = await AddSystemAsync(api, "unreachable7.invalid");
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/KVMRedirection/kvmredirection", Action(unreachable, hostname: "unreachable7.invalid"))).StatusCode);
            Assert.Equal(true, await api.ExecuteAsync("select is_completed from events_tracking where system_id = @s and action_type = 'kvmredirection'", ("s", unreachable)));

            // A member that the boot-to-BIOS parsing does not accept. With no other member, the
            // whole reply is refused.
            string realtekOnly = new JObject { ["Members"] = new JArray(new JObject { ["ElementName"] = "Realtek KVM", ["KVMProtocol"] = "VNC-RFB-AMF", ["InstanceNumber"] = 1 }) }.ToString();
            var refused = await client.PostAsJsonAsync("api/BootToBIOS/boottobiosfromdb", new { system_name = Host, system_id = id, user_id = "admin", json_response = realtekOnly });
            Assert.Equal("Supported KVM Redirection Instance not found.", (string)(await ApiFixture.ReadJson(refused))["error"]!);
        }
        finally { await SignOutAsync(client); }
    }
}
