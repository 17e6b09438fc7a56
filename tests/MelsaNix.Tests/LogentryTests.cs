using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

[Collection("api")]
public class LogentryTests(ApiFixture api)
{
    /// <summary>
    /// The body shared by the log-entry requests; the group name is fixed.
    /// </summary>
    private static object Request(string hostname, int targetId, string username) => new { hostname, target_id = targetId, username, session_id = "1", group_name = "MainGroup", connection_id = "" };

    [Fact]
    public async Task SystemLogEntriesAreListedWithSeverities()
    {
        // A user name used by no other test, so adding the user cannot clash within the shared
        // database.
        await api.AddUserAsync("erin10", "Erin#Pass1");
        var client = await api.SignInAsync("erin10", "Erin#Pass1");
        int id = (int)(await api.ExecuteAsync("insert into systems (is_secure, dnsname, ip4address, last_update) values (false, 'logs10-host', '127.0.0.2', now()) returning system_id"))!;
        var entries = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentry", Request("logs10-host", id, "erin10")));
        Assert.Equal(new[] { "Information", "Warning", "Error" }, entries.Select(e => (string)e["sev"]!));
        Assert.Equal("127.0.0.2 started", (string)entries[0]["msg"]!);
        // Times read as two-digit day and month, four-digit year and 24-hour time.
        Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$", (string)entries[0]["ts"]!);
        // Adding an entry must leave the first three as they were: new entries come after the old
        // ones.
        Stubs.Agent.ManagedSystem.Find("127.0.0.2")!.AddLogEntry(5, "Power supply 2 lost");
        var again = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentry", Request("logs10-host", id, "erin10")));
        Assert.Equal(entries.ToString(), new JArray(again.Take(3)).ToString());
        // Four rows after two reads: the second read stores only the new entry, not the first
        // three again.
        Assert.Equal("1 2 4 4", await api.ExecuteAsync("select string_agg(\"SEV\"::text, ' ' order by \"SL\") from events_mast where \"SYSTEM_ID\" = @s", ("s", id.ToString())));
        await client.PostAsync("api/UserManagement/logout", null);
    }

    [Fact]
    public async Task EntriesOfEverySystemListedAreGathered()
    {
        await api.AddUserAsync("ivan10", "Ivan#Pass1");
        var client = await api.SignInAsync("ivan10", "Ivan#Pass1");
        // With an empty hostname, the systems are taken from this file next to the test binary. It
        // is reset to "[]" in finally so later tests see no systems.
        string listed = Path.Combine(AppContext.BaseDirectory, "Source_Files", "Systems.json");
        File.WriteAllText(listed, new JArray(new JObject { ["Host_Name"] = "127.0.0.61", ["System_ID"] = 1, ["Status"] = "Active" }, new JObject { ["Host_Name"] = "127.0.0.62", ["System_ID"] = 2, ["Status"] = "Active" }).ToString());
        try
        {
            var entries = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentry", new { hostname = "", target_id = 0, username = "ivan10", session_id = "1", group_name = "Lab", connection_id = "" }));
            // Only the " started" entries are compared, since each system may report more.
            Assert.Equal(new[] { "127.0.0.61 started", "127.0.0.62 started" }, entries.Select(e => (string)e["msg"]!).Where(m => m.EndsWith(" started")));
        }
        finally
        {
            File.WriteAllText(listed, "[]");
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task StoredReplyIsRead()
    {
        await api.AddUserAsync("fred10", "Fred#Pass1");
        var client = await api.SignInAsync("fred10", "Fred#Pass1");
        var members = new JArray(
            new JObject { ["InstanceNumber"] = 1, ["RecordID"] = "1", ["RecordData"] = "minor", ["PerceivedSeverity"] = "3", ["CreationTimeStamp"] = "20240102030405.000000+000", ["LogName"] = "SEL" },
            new JObject { ["InstanceNumber"] = 2, ["RecordID"] = "2", ["RecordData"] = "critical", ["PerceivedSeverity"] = "6", ["CreationTimeStamp"] = "unknown", ["LogName"] = "SEL" },
            new JObject { ["InstanceNumber"] = 3, ["RecordID"] = "3", ["RecordData"] = "other", ["PerceivedSeverity"] = "7", ["CreationTimeStamp"] = "20240102030405", ["LogName"] = "SEL" });
        var entries = await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentryfromdb", new { system_name = "stored", system_id = 1, user_id = "fred10", json_response = new JObject { ["Members"] = members }.ToString() }));
        // A CIM time such as 20240102030405 becomes 02/01/2024 03:04:05, with or without the
        // fraction and offset. "unknown" becomes 00/00/0000 00:00:00. Severities 3, 6 and 7 list
        // as Warning, Error and Information.
        Assert.Equal(new[] { "Warning 02/01/2024 03:04:05", "Error 00/00/0000 00:00:00", "Information 02/01/2024 03:04:05" }, entries.Select(e => e["sev"] + " " + e["ts"]));
        await client.PostAsync("api/UserManagement/logout", null);
    }

    [Fact]
    public async Task UnknownSystemsAndOtherUsersGetNoEntries()
    {
        await api.AddUserAsync("gina10", "Gina#Pass1");
        var client = await api.SignInAsync("gina10", "Gina#Pass1");
        await api.AddUserAsync("hank10", "Hank#Pass1");
        int far = (int)(await api.ExecuteAsync("insert into systems (is_secure, dnsname, ip4address, last_update) values (false, 'far10-host', 'far10-host.invalid', now()) returning system_id"))!;
        int near = (int)(await api.ExecuteAsync("insert into systems (is_secure, dnsname, ip4address, last_update) values (false, 'near10-host', '127.0.0.3', now()) returning system_id"))!;
        // An unknown name, a system whose address does not resolve, and a username other than the
        // signed-in one each get an empty list.
        Assert.Empty(await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentry", Request("nohost10", 0, "gina10"))));
        Assert.Empty(await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentry", Request("far10-host", far, "gina10"))));
        Assert.Empty(await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentry", Request("near10-host", near, "hank10"))));
        // The same system asked for by its own user is listed, so the empty list above comes from
        // the user, not the system.
        Assert.NotEmpty(await ApiFixture.ReadArray(await client.PostAsJsonAsync("api/Logentry/logentry", Request("near10-host", near, "gina10"))));
        await client.PostAsync("api/UserManagement/logout", null);
    }
}
