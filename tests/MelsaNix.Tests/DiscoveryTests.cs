using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

[Collection("api")]
public class DiscoveryTests(ApiFixture api)
{
    /// <summary>
    /// Request body shared by the discovery endpoints; every call uses "1" except the info probe.
    /// </summary>
    private static object System(string host, string radio = "1") => new { selectedHostOrIp = host, username = "admin", selectedradioitem = radio, connection_id = "" };

    private Task<object?> Count(string sql, string value) => api.ExecuteAsync(sql, ("v", value));

    [Fact]
    public Task DiscoverByNameStoresTheSystemOnceAndReadsItBack() => api.SignedIn(async client =>
    {
        var found = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/discover/nameorip", System("localhost")));
        Assert.Equal("localhost", (string)found["hostName"]!);
        Assert.Equal("localhost", (string)found["dnsName"]!);
        Assert.Equal("127.0.0.1", (string)found["ip"]!);
        Assert.Equal("On", (string)found["powerState"]!);
        Assert.Equal("Desktop", (string)found["deviceTypeValue"]!);

        // A second discovery of the same host must update the existing row, not add one; the count
        // below proves it.
        await client.PostAsJsonAsync("api/discover/nameorip", System("localhost"));
        Assert.Equal(1L, await Count("select count(*) from systems where dnsname = @v", "localhost"));

        var stored = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/discover/systeminfo", System("localhost")));
        Assert.Equal("127.0.0.1", (string)stored["ip4address"]!);
        Assert.Equal("On", (string)stored["last_powerstate"]!);
        Assert.Equal("admin", (string)stored["owner"]!);
    });

    [Fact]
    public Task SupportedStateWithoutAMasterEntryIsStoredOnce() => api.SignedIn(async client =>
    {
        // Code 15, taken out of the master table, stands for a code that the table lacks.
        await api.ExecuteAsync("update master_powerstates set dmtf_state = -15 where dmtf_state = 15");
        // The master table is shared by the whole collection, so the code is put back in finally
        // even when discovery throws.
        try
        {
            await client.PostAsJsonAsync("api/discover/nameorip", System("127.0.0.57"));
            // Discovered twice, so a count of one at the end shows the state is stored once and
            // not once per discovery.
            await client.PostAsJsonAsync("api/discover/nameorip", System("127.0.0.57"));
        }
        finally
        {
            await api.ExecuteAsync("update master_powerstates set dmtf_state = 15 where dmtf_state = -15");
        }
        Assert.Equal(1L, await Count("select count(*) from supported_powerstate p join systems s on s.system_id = p.system_id where s.dnsname = @v and p.power_state_value = 15", "127.0.0.57"));
    });

    [Fact]
    public Task DiscoverOfAnUnknownNameAnswersNothingAndStoresNothing() => api.SignedIn(async client =>
    {
        // A name under the reserved .invalid domain never resolves: the answer is 204 and no row
        // is written.
        var response = await client.PostAsJsonAsync("api/discover/nameorip", System("no-such-host.invalid"));
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Equal(0L, await Count("select count(*) from systems where dnsname = @v", "no-such-host.invalid"));
    });

    [Fact]
    public Task InfoProbesAndRegistersTheSystem() => api.SignedIn(async client =>
    {
        var info = await ApiFixture.ReadJson(await client.PostAsJsonAsync("api/discover/info", System("127.0.0.3", "2")));
        Assert.True((bool)info["isDiscovered"]!);
        Assert.Equal("623", (string)info["dashport"]!);
        Assert.Equal("Dell Inc.", (string)info["productVendor"]!);
        // max(system_id) picks the newest row for the address if earlier runs left others. The
        // bigint cast makes the helper return a long.
        Assert.Equal((long)(int)info["system_id"]!, await Count("select max(system_id)::bigint from systems where ip4address = @v", "127.0.0.3"));

        var refused = await client.PostAsJsonAsync("api/discover/info", System("no-such-host.invalid", "1"));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("Discovery operation failed.", (string)(await ApiFixture.ReadJson(refused))["error"]!);
    });

    [Fact]
    public Task SavedRangesAreAddedListedAndRemoved() => api.SignedIn(async client =>
    {
        foreach (var name in new[] { "lab-a", "lab-b" })
        {
            var added = await client.PostAsJsonAsync("api/discover/addiprange", new { ipRange = new { IPRangeName = name, IPRangeFrom = "127.0.0.20", IPRangeTo = "127.0.0.29" }, username = "admin" });
            Assert.Equal(name, await added.Content.ReadFromJsonAsync<string>());
        }
        // The name alone must be unique: a different address range under "lab-a" is still refused.
        var duplicate = await client.PostAsJsonAsync("api/discover/addiprange", new { ipRange = new { IPRangeName = "lab-a", IPRangeFrom = "127.0.0.1", IPRangeTo = "127.0.0.2" }, username = "admin" });
        Assert.Equal("IP range name already exists", (string)(await ApiFixture.ReadJson(duplicate))["error"]!);

        var ranges = (JArray)(await ApiFixture.ReadJson(await client.GetAsync("api/discover/allipranges")))["iPRange"]!;
        // Filtered to "lab-" names because other tests may leave ranges; the two must list in the
        // order added.
        Assert.Equal(new[] { "lab-a", "lab-b" }, ranges.Select(r => (string)r["ipRangeName"]!).Where(n => n.StartsWith("lab-")));
        int id = (int)ranges.First(r => (string)r["ipRangeName"]! == "lab-a")["ipRangeId"]!;
        Assert.True(await (await client.PostAsJsonAsync("api/discover/removeiprange", new { ipRangeid = id })).Content.ReadFromJsonAsync<bool>());
        // Removing an id that is already gone answers false, not an error.
        Assert.False(await (await client.PostAsJsonAsync("api/discover/removeiprange", new { ipRangeid = id })).Content.ReadFromJsonAsync<bool>());
        Assert.Equal(0L, await Count("select count(*) from saved_ipranges where iprange_name = @v", "lab-a"));
    });

    [Fact]
    public Task RangeScanDiscoversEveryAddress() => api.SignedIn(async client =>
    {
        // Both ends are included: .10 to .12 gives three systems, in address order.
        var found = await client.PostAsJsonAsync("api/discover/systemrange", new { ipRangeFrom = "127.0.0.10", ipRangeTo = "127.0.0.12", username = "admin", connection_id = "" });
        var systems = JArray.Parse(await found.Content.ReadAsStringAsync());
        Assert.Equal(new[] { "127.0.0.10", "127.0.0.11", "127.0.0.12" }, systems.Select(s => (string)s["ip"]!));
        Assert.Equal(3L, await api.ExecuteAsync("select count(*) from systems where dnsname in ('127.0.0.10', '127.0.0.11', '127.0.0.12')"));
    });
}
