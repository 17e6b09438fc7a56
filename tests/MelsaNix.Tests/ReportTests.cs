using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

[Collection("api")]
public class ReportTests(ApiFixture api)
{
    [Fact]
    public async Task ReportIsSavedReadBackAndRun()
    {
        await api.ExecuteAsync("insert into systems (dnsname, last_powerstate, chassis, is_secure, last_update) values " +
            "('report-b.lab', 'On', 'Desktop', false, now()), ('report-a.lab', 'On', 'Laptop', false, now()), ('report-c.lab', 'Off', 'Desktop', false, now())");
        string[] tokens = ["Power Status", "=", "On", "OrderBy", "System name", "ASC"];
        var client = await api.SignInAsync();
        try
        {
            string query = JToken.Parse(await (await client.PostAsJsonAsync("api/report/getformatedquery", new { inputs = tokens })).Content.ReadAsStringAsync()).ToString();
            Assert.Equal("last_powerstate = \"On\" ORDERBY dnsname ASC", query);
            var saved = await client.PostAsJsonAsync("api/report/addreport", new { headername = "reports", menuname = "Powered on", username = "admin", selectedquery = query, querystring = tokens, condition = true, menuid = 0, show_chart = true });
            int id = int.Parse(await saved.Content.ReadAsStringAsync());

            var stored = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/report/getreportquery", new { headername = id }));
            Assert.Equal(query, (string)stored["querystring"]!);
            Assert.Equal(tokens, JArray.Parse((string)stored["viewquery"]!).Select(t => (string)t!));
            Assert.Equal(id.ToString(), await (await client.PostAsJsonAsync("api/report/getmenuid", new { filtername = "powered ON" })).Content.ReadAsStringAsync());

            foreach (var run in new[] { client.PostAsJsonAsync("api/report/getreport", new { inputs = (string)stored["querystring"]! }), client.PostAsJsonAsync("api/report/filteredreportdata", new { inputs = tokens }) })
            {
                var systems = JArray.Parse(await (await run).Content.ReadAsStringAsync());
                Assert.All(systems, s => Assert.Equal("On", (string)s["last_powerstate"]!));
                var names = systems.Select(s => (string)s["dnsname"]!).ToList();
                Assert.Equal(names.Order(), names);
                Assert.Contains("report-a.lab", names);
                Assert.DoesNotContain("report-c.lab", names);
            }

            string chassis = "chassis = \"Desktop\"";
            var edited = await client.PostAsJsonAsync("api/report/addreport", new { headername = "reports", menuname = "Desktops", username = "admin", selectedquery = chassis, querystring = new[] { "Chassis", "=", "Desktop" }, condition = false, menuid = id, show_chart = false });
            Assert.Equal(id.ToString(), await edited.Content.ReadAsStringAsync());
            Assert.Equal(chassis, (string)(await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/report/getreportquery", new { headername = id })))["querystring"]!);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
