using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

[Collection("api")]
public class GroupTests(ApiFixture api)
{
    /// <summary>
    /// With systemname null, the list is all groups under the header; with a name, it is the list
    /// for that system.
    /// </summary>
    static async Task<JArray> Items(HttpClient client, string headername, string? systemname = null) =>
        JArray.Parse(await (await client.PostAsJsonAsync("api/groups/groupitems", new { headername, systemname })).Content.ReadAsStringAsync());

    [Fact]
    public async Task GroupIsAddedRenamedLookedUpAndRemoved()
    {
        int system = (int)(await api.ExecuteAsync("insert into systems (dnsname, is_secure, last_update) values ('member.lab', false, now()) returning system_id"))!;
        var client = await api.SignInAsync();
        try
        {
            var added = await client.PostAsJsonAsync("api/groups/addmenuitem", new { headername = "systems", menuname = "Lab One", username = "admin" });
            int id = int.Parse(await added.Content.ReadAsStringAsync());
            // A leading space and a change of case still clash with "Lab One". The message carries
            // the name as sent, so it is trimmed before comparing.
            var again = await client.PostAsJsonAsync("api/groups/addmenuitem", new { headername = "systems", menuname = " lab one", username = "admin" });
            Assert.Equal("lab one group is already exists", ((string)(await ApiFixture.ReadJson(again))["error"]!).Trim());

            var renamed = await client.PostAsJsonAsync("api/groups/updatemenuname", new { menuId = id, menuName = "Lab Two", headername = "systems", username = "admin" });
            // The body is the bare text "true", not a JSON object.
            Assert.Equal("true", await renamed.Content.ReadAsStringAsync());
            var names = (await Items(client, "systems")).Select(g => (string)g["groupItemName"]!).ToList();
            Assert.Contains("Lab Two", names);
            Assert.Contains("All Devices", names);
            Assert.DoesNotContain("Lab One", names);

            Assert.Equal("Lab Two", (string)(await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/groups/menunamebyid", new { menuid = id })))["group_name"]!);
            Assert.Equal(id, (int)(await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/groups/menuidbyname", new { menuname = "Lab Two" })))["group_id"]!);
            // Groups under the "systems" header report header id 1.
            Assert.Equal("1", await (await client.PostAsJsonAsync("api/groups/groupheaderidbymenuid", new { menuid = id })).Content.ReadAsStringAsync());

            // Once the system is moved into the group, that system's own list leaves the group
            // out.
            await client.PostAsJsonAsync("api/system/movesystem", new { menuid = id, targetid = system });
            Assert.DoesNotContain(await Items(client, "systems", "member.lab"), g => (int)g["groupItemId"]! == id);

            Assert.Equal("true", await (await client.PostAsJsonAsync("api/groups/removemenu", new { menuId = id, username = "admin" })).Content.ReadAsStringAsync());
            Assert.DoesNotContain(await Items(client, "systems"), g => (int)g["groupItemId"]! == id);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task MasterGroupIsRemovedAndAddedAgain()
    {
        // Group 41 is inserted straight into the master table, owned by "system", to test removing
        // a group the API did not create.
        await api.ExecuteAsync("insert into master_group_names (group_id, group_name, menu_id, owner, date_created, date_modified, is_active) values (41, 'Site Devices', 1, 'system', now(), now(), true)");
        var client = await api.SignInAsync();
        try
        {
            Assert.Equal("true", await (await client.PostAsJsonAsync("api/groups/removemenu", new { menuId = 41, username = "admin" })).Content.ReadAsStringAsync());
            Assert.DoesNotContain(await Items(client, "systems"), g => (int)g["groupItemId"]! == 41);
            // Adding a name that matches a removed master group brings back id 41 and does not
            // make a new group.
            Assert.Equal("41", await (await client.PostAsJsonAsync("api/groups/addmenuitem", new { headername = "systems", menuname = "Site Devices", username = "admin" })).Content.ReadAsStringAsync());
            Assert.Contains(await Items(client, "systems"), g => (int)g["groupItemId"]! == 41);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task SoftwareCategoriesCountTheirImages()
    {
        var client = await api.SignInAsync();
        try
        {
            int id = int.Parse(await (await client.PostAsJsonAsync("api/groups/addmenuitem", new { headername = "software", menuname = "Drivers", username = "admin" })).Content.ReadAsStringAsync());
            // The id comes from int.Parse, so interpolating it into the SQL can only add a number.
            await api.ExecuteAsync($"insert into software_images (image_name, image_category_id, date_created, date_modified) values ('a.iso', {id}, now(), now()), ('b.iso', {id}, now(), now())");
            var counts = JArray.Parse(await (await client.GetAsync("api/groups/softwarecount")).Content.ReadAsStringAsync());
            Assert.Equal(2, (int)counts.Single(c => (string)c["imagecategoryname"]! == "Drivers")["imagecount"]!);
            var items = await Items(client, "software");
            Assert.Equal(2, (int)items.Single(g => (string)g["groupItemName"]! == "Drivers")["imagecount"]!);
            // The system is placed in group 2. Its software list must still equal the plain list,
            // counts included.
            await api.ExecuteAsync("insert into systems (dnsname, is_secure, last_update) values ('grouped.lab', false, now()); insert into group_systems select 2, system_id from systems where dnsname = 'grouped.lab'");
            Assert.Equal(items.ToString(), (await Items(client, "software", "grouped.lab")).ToString());
            Assert.Contains(await Items(client, "activitylogs", "grouped.lab"), g => (string)g["groupItemName"]! == "All Logs");

            await client.PostAsJsonAsync("api/groups/removemenu", new { menuId = id, username = "admin" });
            // Removing a category also deletes the images filed under it.
            Assert.Equal(0L, await api.ExecuteAsync($"select count(*) from software_images where image_category_id = {id}"));
            Assert.DoesNotContain(await Items(client, "software"), g => (string)g["groupItemName"]! == "Drivers");
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task EventNoticesAreListedAndRemoved()
    {
        // @c sets is_completed; only completed notices are listed, so three inserts give two
        // listed.
        const string insert = "insert into events_tracking (system_id, system_name, group_name, profile_name, information, session_id, user_id, action_type, is_success, is_completed, is_viewed, date_created) " +
            "values (0, '', '', 'p', '', '', 'eve', 'notice', true, @c, false, now()) returning event_id";
        int first = (int)(await api.ExecuteAsync(insert, ("c", true)))!;
        await api.ExecuteAsync(insert, ("c", true));
        await api.ExecuteAsync(insert, ("c", false));
        await api.AddUserAsync("eve", "Eve#Pass1");
        var client = await api.SignInAsync("eve", "Eve#Pass1");
        try
        {
            async Task<JArray> Notices() => JArray.Parse(await (await client.PostAsJsonAsync("api/groups/eventtracking", new { username = "eve" })).Content.ReadAsStringAsync());
            Assert.Equal(2, (await Notices()).Count);
            // removeevents answers with the notices still left.
            var left = JArray.Parse(await (await client.PostAsJsonAsync("api/groups/removeevents", new { event_id = first, system_id = 0, user_id = "eve", profile_name = "p", action_type = "notice" })).Content.ReadAsStringAsync());
            Assert.DoesNotContain(left, e => (int)e["event_id"]! == first);
            Assert.Single(await Notices());
            // An admin clearing eve's notices gets 400 and nothing changes: only eve's own session
            // may clear them.
            await api.SignedIn(async admin => Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/groups/removeallevents", new { user_id = "eve" })).StatusCode));
            Assert.Single(await Notices());
            await client.PostAsJsonAsync("api/groups/removeallevents", new { user_id = "eve" });
            Assert.Empty(await Notices());
            // Only the listed notices go; the uncompleted one was never listed and stays in the
            // table.
            Assert.Equal(1L, await api.ExecuteAsync("select count(*) from events_tracking where user_id = 'eve'"));
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task StoredPasswordOfASystemIsFoundThroughItsCredential()
    {
        int system = (int)(await api.ExecuteAsync("insert into systems (dnsname, is_secure, last_update) values ('secret.lab', false, now()) returning system_id"))!;
        int auth = (int)(await api.ExecuteAsync("insert into dash_authentication (username, password, scheme_id, is_active, date_created, date_modified) values ('u', 'S3cret', 1, true, now(), now()) returning authentication_id"))!;
        await api.ExecuteAsync($"insert into system_credential (system_id, authentication_id) values ({system}, {auth})");
        var client = await api.SignInAsync();
        try
        {
            // The password is found through system_credential and returned as stored.
            Assert.Equal("S3cret", await (await client.GetAsync($"api/groups/getpassword/{system}")).Content.ReadAsStringAsync());
            // An id that matches no system gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/groups/getpassword/-1")).StatusCode);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
        // A readonly user is refused with "Action is invalid" for the same system.
        await api.AddUserAsync("rita", "Rita#Pass1", "readonly");
        var reader = await api.SignInAsync("rita", "Rita#Pass1");
        try
        {
            Assert.Equal("Action is invalid", (string)(await ApiFixture.ReadJson(await reader.GetAsync($"api/groups/getpassword/{system}")))["error"]!);
        }
        finally
        {
            await reader.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task SearchFindsASystemByName()
    {
        await api.ExecuteAsync("insert into systems (dnsname, is_secure, last_update) values ('needle-host.lab', false, now())");
        var client = await api.SignInAsync();
        try
        {
            var found = JArray.Parse(await (await client.PostAsJsonAsync("api/groups/adsearch", new { fetch = "needle" })).Content.ReadAsStringAsync());
            Assert.Equal("needle-host.lab", (string)found.Single()["value"]!);
            Assert.Equal("systems", (string)found.Single()["type"]!);
            var counts = JArray.Parse(await (await client.PostAsJsonAsync("api/groups/globalsearch", new { fetch = "needle" })).Content.ReadAsStringAsync());
            Assert.Equal(1, (int)counts.Single(c => (string)c["grouptype"]! == "systems")["totalcount"]!);

            // "all" is not matched as text: it lists every entry, fixed ones such as "All Logs"
            // included.
            var all = JArray.Parse(await (await client.PostAsJsonAsync("api/groups/adsearch", new { fetch = "all" })).Content.ReadAsStringAsync());
            Assert.Contains(all, c => (string)c["value"]! == "All Logs" && (string)c["type"]! == "logs");
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
