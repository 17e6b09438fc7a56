using System.Net;

namespace MelsaNix.Tests;

[Collection("api")]
public class SummaryTests(ApiFixture api)
{
    [Fact]
    public async Task CountsFollowTheTables()
    {
        var client = await api.SignInAsync();
        try
        {
            // A client that has not signed in is refused the summary.
            Assert.Equal(HttpStatusCode.Unauthorized, (await api.Factory.CreateClient().GetAsync("api/Summary/summary/admin")).StatusCode);
            var before = await ApiFixture.ReadJson(await client.GetAsync("api/Summary/summary/admin"));
            // Counts are compared before and after because other tests share the database; an 'On'
            // system raises both totals by one.
            await api.ExecuteAsync("insert into systems (is_secure, dnsname, last_powerstate, last_update) values (false, 'summary-host', 'On', now())");
            var after = await ApiFixture.ReadJson(await client.GetAsync("api/Summary/summary/admin"));
            Assert.Equal((long)before["totalsystems"]! + 1, (long)after["totalsystems"]!);
            Assert.Equal((long)before["connectedsystems"]! + 1, (long)after["connectedsystems"]!);
        }
        finally
        {
            // Logging out even on failure keeps the admin free to sign in again, since a live
            // session blocks a new login.
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
