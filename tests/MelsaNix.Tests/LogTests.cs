using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

[Collection("api")]
public class LogTests(ApiFixture api)
{
    [Fact]
    public async Task LogsOfEarlierActionsAreListedFilteredAndPaged()
    {
        // 101 rows: even n get severity 2 and odd n get 1, so 50 rows have severity 2 and 51 have
        // severity 1.
        await api.ExecuteAsync("insert into activity_log (severity, source, short_description, date_created, date_modified) " +
            "select case when n % 2 = 0 then 2 else 1 end, 'pager', 'entry ' || n, now(), now() from generate_series(1, 101) n");
        var client = await api.SignInAsync();
        try
        {
            // Adding a group is logged as Information under the signed-in user; the filter below
            // must find that entry.
            await client.PostAsJsonAsync("api/groups/addmenuitem", new { headername = "systems", menuname = "Logged group", username = "admin" });
            var all = JArray.Parse(await (await client.PostAsJsonAsync("api/logs/all", new { menuName = "", filtername = "", isfiltering = false, iscustomlogs = false })).Content.ReadAsStringAsync());
            Assert.Contains(all, l => (string)l["short_description"]! == "Added new Group: Logged group" && (string)l["severity"]! == "Information");
            // Filtering ignores case: "logged GROUP" still finds the entry.
            var found = JArray.Parse(await (await client.PostAsJsonAsync("api/logs/all", new { menuName = "", filtername = "logged GROUP", isfiltering = true, iscustomlogs = false })).Content.ReadAsStringAsync());
            Assert.Equal("admin", (string)found.Single()["owner"]!);

            var first = await client.PostAsJsonAsync("api/logs/allpaged", new { menuName = "pager", filtername = "", isfiltering = false, iscustomlogs = false, pagenumber = 0 });
            // Pages hold 100 rows and numbering starts at 0. For 101 rows that gives 2 pages: 100
            // rows, then 1.
            Assert.Equal(100, JArray.Parse(await first.Content.ReadAsStringAsync()).Count);
            var paging = JObject.Parse(first.Headers.GetValues("X-Pagination").Single());
            Assert.Equal((101, 2, true, false), ((int)paging["TotalCount"]!, (int)paging["TotalPages"]!, (bool)paging["HasNext"]!, (bool)paging["HasPrevious"]!));
            var last = await client.PostAsJsonAsync("api/logs/allpaged", new { menuName = "pager", filtername = "", isfiltering = false, iscustomlogs = false, pagenumber = 1 });
            Assert.Single(JArray.Parse(await last.Content.ReadAsStringAsync()));

            var filter = new { groupName = "Pager errors", chosenSources = new[] { "pager" }, selectedRadio = 2 };
            // selectedRadio 2 keeps the 50 severity-2 rows, which list as "Error". Saving a report
            // answers with its rows.
            var saved = JArray.Parse(await (await client.PostAsJsonAsync("api/logs/addlogreport", new { toFilterData = filter, groupname = "Pager errors", loggedusername = "admin", menuid = 3, isedit = false, group_id = 0 })).Content.ReadAsStringAsync());
            Assert.Equal(50, saved.Count);
            var errors = JArray.Parse(await (await client.PostAsJsonAsync("api/logs/all", new { menuName = "Pager errors", filtername = "", isfiltering = false, iscustomlogs = true })).Content.ReadAsStringAsync());
            Assert.Equal(50, errors.Count);
            Assert.All(errors, l => Assert.Equal("Error", (string)l["severity"]!));
            // Rows were inserted with now(), so a start date of today keeps all 101.
            var today = new { groupName = "Pager today", chosenSources = new[] { "pager" }, startDate = DateTime.Today };
            Assert.Equal(101, JArray.Parse(await (await client.PostAsJsonAsync("api/logs/addlogreport", new { toFilterData = today, groupname = "Pager today", loggedusername = "admin", menuid = 3, isedit = false, group_id = 0 })).Content.ReadAsStringAsync()).Count);

            var severities = JArray.Parse(await (await client.GetAsync("api/logs/masterseverity")).Content.ReadAsStringAsync());
            Assert.Equal(["Information", "Error", "Warning"], severities.Select(s => (string)s["severity_name"]!));
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
