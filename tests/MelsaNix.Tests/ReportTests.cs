using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

/// <summary>
/// Saving, reading back and running reports built from display tokens.
/// </summary>
[Collection("api")]
public class ReportTests(ApiFixture api)
{
    [Fact]
    public async Task ReportIsSavedReadBackAndRun()
    {
        // report-b is inserted before report-a, so the ascending check is not met by insertion
        // order alone. report-c is Off and must be filtered out.
        await api.ExecuteAsync("insert into systems (dnsname, last_powerstate, chassis, is_secure, last_update) values " +
            "('report-b.lab', 'On', 'Desktop', false, now()), ('report-a.lab', 'On', 'Laptop', false, now()), ('report-c.lab', 'Off', 'Desktop', false, now())");
        string[] tokens = ["Power Status", "=", "On", "OrderBy", "System name", "ASC"];
        var client = await api.SignInAsync();
        try
        {
            // The query comes back as a JSON string. Parsing and ToString unwrap its quotes.
            string query = JToken.Parse(await (await client.PostAsJsonAsync("api/report/getformatedquery", new { inputs = tokens })).Content.ReadAsStringAsync()).ToString();
            // Display names map to columns: "Power Status" becomes last_powerstate, "System name"
            // becomes dnsname, OrderBy becomes ORDERBY.
            Assert.Equal("last_powerstate = \"On\" ORDERBY dnsname ASC", query);
            // menuid 0 creates a report. The body is the new report's id.
            var saved = await client.PostAsJsonAsync("api/report/addreport", new { headername = "reports", menuname = "Powered on", username = "admin", selectedquery = query, querystring = tokens, condition = true, menuid = 0, show_chart = true });
            int id = int.Parse(await saved.Content.ReadAsStringAsync());

            var stored = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/report/getreportquery", new { headername = id }));
            Assert.Equal(query, (string)stored["querystring"]!);
            Assert.Equal(tokens, JArray.Parse((string)stored["viewquery"]!).Select(t => (string)t!));
            // The name lookup ignores case: "powered ON" finds "Powered on".
            Assert.Equal(id.ToString(), await (await client.PostAsJsonAsync("api/report/getmenuid", new { filtername = "powered ON" })).Content.ReadAsStringAsync());

            // Both requests start before either is awaited. The stored query string and the raw
            // tokens must filter and sort alike.
            foreach (var run in new[] { client.PostAsJsonAsync("api/report/getreport", new { inputs = (string)stored["querystring"]! }), client.PostAsJsonAsync("api/report/filteredreportdata", new { inputs = tokens }) })
            {
                var systems = JArray.Parse(await (await run).Content.ReadAsStringAsync());
                Assert.All(systems, s => Assert.Equal("On", (string)s["last_powerstate"]!));
                var names = systems.Select(s => (string)s["dnsname"]!).ToList();
                Assert.Equal(names.Order(), names);
                // Other tests add systems to the same database, so presence is checked instead of
                // an exact list.
                Assert.Contains("report-a.lab", names);
                Assert.DoesNotContain("report-c.lab", names);
            }

            string chassis = "chassis = \"Desktop\"";
            // Passing menuid as the report's id edits it in place. The same id is returned.
            var edited = await client.PostAsJsonAsync("api/report/addreport", new { headername = "reports", menuname = "Desktops", username = "admin", selectedquery = chassis, querystring = new[] { "Chassis", "=", "Desktop" }, condition = false, menuid = id, show_chart = false });
            Assert.Equal(id.ToString(), await edited.Content.ReadAsStringAsync());
            Assert.Equal(chassis, (string)(await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/report/getreportquery", new { headername = id })))["querystring"]!);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task ValuesWithQuotesAndSortAloneRun()
    {
        // The chassis value itself contains a double quote.
        await api.ExecuteAsync("insert into systems (dnsname, chassis, is_secure, last_update) values ('rack-b.lab', '19\" Rack', false, now()), ('rack-a.lab', 'Desktop', false, now())");
        string[] rack = ["Chassis", "=", "19\" Rack"], sorted = ["OrderBy", "System name", "DESC"];
        var client = await api.SignInAsync();
        try
        {
            foreach (var tokens in new[] { rack, sorted })
            {
                string query = JToken.Parse(await (await client.PostAsJsonAsync("api/report/getformatedquery", new { inputs = tokens })).Content.ReadAsStringAsync()).ToString();
                foreach (var run in new[] { client.PostAsJsonAsync("api/report/getreport", new { inputs = query }), client.PostAsJsonAsync("api/report/filteredreportdata", new { inputs = tokens }) })
                {
                    var names = JArray.Parse(await (await run).Content.ReadAsStringAsync()).Select(s => (string)s["dnsname"]!).ToList();
                    // The quoted value matches only rack-b.lab. A sort with no condition returns
                    // every system in descending dnsname order.
                    Assert.Equal(tokens == rack ? new[] { "rack-b.lab" } : names.OrderDescending().ToArray(), names);
                    Assert.Contains("rack-b.lab", names);
                }
            }
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }

    [Fact]
    public async Task MasterReportIsAddedAgainAndUnknownNameFindsNone()
    {
        // An inactive master report, group 40, named "Weekly".
        await api.ExecuteAsync("insert into master_group_names (group_id, group_name, menu_id, owner, date_created, date_modified, is_active) values (40, 'Weekly', 4, 'system', now(), now(), false)");
        var client = await api.SignInAsync();
        try
        {
            var saved = await client.PostAsJsonAsync("api/report/addreport", new { headername = "reports", menuname = "Weekly", username = "admin", selectedquery = "chassis = \"Desktop\"", querystring = new[] { "Chassis", "=", "Desktop" }, condition = true, menuid = 0, show_chart = false });
            // Saving under a master report's name returns the master's id, 40, rather than a new
            // one.
            Assert.Equal("40", await saved.Content.ReadAsStringAsync());
            Assert.Equal("40", await (await client.PostAsJsonAsync("api/report/getmenuid", new { filtername = "weekly" })).Content.ReadAsStringAsync());
            Assert.Equal("chassis = \"Desktop\"", (string)(await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/report/getreportquery", new { headername = 40 })))["querystring"]!);
            // An unknown name yields 0, not an error.
            Assert.Equal("0", await (await client.PostAsJsonAsync("api/report/getmenuid", new { filtername = "no such report" })).Content.ReadAsStringAsync());
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
