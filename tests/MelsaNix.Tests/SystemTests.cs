using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

[Collection("api")]
public class SystemTests(ApiFixture api)
{
    /// <summary>
    /// Inserts the system directly and returns its generated id; the name is bound as a parameter.
    /// </summary>
    async Task<int> AddSystem(string name) => (int)(await api.ExecuteAsync(
        "insert into systems (dnsname, ip4address, last_powerstate, is_secure, last_update) values (@n, '127.0.0.1', 'On', false, now()) returning system_id", ("n", name)))!;

    /// <summary>
    /// isfiltering is sent only when a filter is given; an empty filter lists the whole menu.
    /// </summary>
    static async Task<JArray> List(HttpClient client, int menuid, string filter = "") =>
        JArray.Parse(await (await client.PostAsJsonAsync("api/system/all", new { filtername = filter, menuid, isfiltering = filter != "" })).Content.ReadAsStringAsync());

    [Fact]
    public async Task SystemsAreListedFilteredMovedAndRemoved()
    {
        int a = await AddSystem("move-a.lab"), b = await AddSystem("move-b.lab");
        // Gives b an inventory row so removal from all devices can be shown to delete it too.
        await api.ExecuteAsync($"insert into inventory (system_id, instance_id, header, key, value, date_updated) values ({b}, 1, 'CPU', 'Cores', '4', now())");
        var client = await api.SignInAsync();
        try
        {
            // The new group's id comes back as plain text.
            int group = int.Parse(await (await client.PostAsJsonAsync("api/groups/addmenuitem", new { headername = "systems", menuname = "Movers", username = "admin" })).Content.ReadAsStringAsync());
            Assert.Equal("true", await (await client.PostAsJsonAsync("api/system/movesystem", new { menuid = group, targetid = a })).Content.ReadAsStringAsync());
            Assert.Equal(new[] { "move-a.lab" }, (await List(client, group)).Select(s => (string)s["dnsname"]!));
            Assert.Equal(new[] { "move-b.lab" }, (await List(client, 1, "move-b")).Select(s => (string)s["dnsname"]!));
            // b was never moved, so it still appears under menu 2.
            Assert.Contains(await List(client, 2), s => (int)s["system_id"]! == b);

            // Removing from a named group only takes the system out of that group; it is still
            // listed under menu 0.
            await client.PostAsJsonAsync("api/system/removesystem", new { selectedtargetid = a, groupname = "Movers", menuid = group });
            Assert.Empty(await List(client, group));
            Assert.Contains(await List(client, 0), s => (int)s["system_id"]! == a);

            // Removing from "All Devices" deletes the system itself, and with it its inventory
            // rows.
            await client.PostAsJsonAsync("api/system/removesystem", new { selectedtargetid = b, groupname = "All Devices", menuid = 2 });
            Assert.DoesNotContain(await List(client, 0), s => (int)s["system_id"]! == b);
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, await api.ExecuteAsync($"select count(*) from inventory where system_id = {b}"));
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task InventoryGetsADividerWhereTheInstanceOfOneHeaderChanges()
    {
        int id = await AddSystem("inventory.lab");
        // Two instances of Disk and one of CPU, so a change of instance within one header and a
        // change of header can both be seen.
        await api.ExecuteAsync($"insert into inventory (system_id, instance_id, header, key, value, date_updated) values " +
            $"({id}, 1, 'Disk', 'Size', '1', now()), ({id}, 2, 'Disk', 'Size', '2', now() - interval '1 minute'), ({id}, 3, 'CPU', 'Cores', '4', now() - interval '2 minutes')");
        var client = await api.SignInAsync();
        try
        {
            var rows = JArray.Parse(await (await client.PostAsJsonAsync("api/system/inventory", new { invenotryname = "inventory.lab" })).Content.ReadAsStringAsync());
            // A divider row with an empty value and header "Disk" sits between instances 1 and 2
            // of Disk. No divider comes before CPU, where the header changes.
            Assert.Equal(new[] { "1", "", "2", "4" }, rows.Select(r => (string)r["value"]!));
            Assert.Equal(new[] { "Disk", "Disk", "Disk", "CPU" }, rows.Select(r => (string)r["header"]!));
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task TagsAreSetAndSystemsLookedUpByName()
    {
        int id = await AddSystem("tagged.lab");
        var client = await api.SignInAsync();
        try
        {
            // Tags are sent as a JSON array string and come back unchanged as "labels".
            var tags = await client.PostAsJsonAsync("api/system/tags", new { tagsinformation = "[\"rack-7\"]", targetid = id, imageid = 0, category = "allsystems" });
            Assert.Equal("true", await tags.Content.ReadAsStringAsync());
            // Filtering menu 0 also matches tags, not only names.
            Assert.Equal(new[] { id }, (await List(client, 0, "rack-7")).Select(s => (int)s["system_id"]!));
            Assert.Equal(id.ToString(), await (await client.PostAsJsonAsync("api/system/gettargetid", new { systemname = "tagged.lab" })).Content.ReadAsStringAsync());
            var details = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/system/gettargetdetails", new { systemname = "tagged.lab" }));
            Assert.Equal("[\"rack-7\"]", (string)details["labels"]!);

            // An unknown system name gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/system/gettargetid", new { systemname = "nowhere.lab" })).StatusCode);
            // A target id with no system is refused with a message naming the id.
            var unknown = await client.PostAsJsonAsync("api/system/tags", new { tagsinformation = "", targetid = -1, imageid = 0, category = "allsystems" });
            Assert.Equal("Invalid TargetId -1 found", (string)(await ApiFixture.ReadJson(unknown))["error"]!);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
