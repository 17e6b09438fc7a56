using System.Net.Http.Json;

namespace MelsaNix.Tests;

/// <summary>
/// Discovery from the directory domain "localhost" that start.sh serves through slapd
/// (ldap/domain.ldif: the computers 127.0.0.31 and 127.0.0.32, and 127.0.0.33, which is no computer).
/// </summary>
[Collection("api")]
public class DomainDiscoveryTests(ApiFixture api)
{
    [Fact]
    public async Task DomainComputersAreDiscovered()
    {
        var client = await api.SignInAsync();
        try
        {
            var found = await client.PostAsJsonAsync("api/discover/activedirectorydiscover", new { domainName = "localhost", username = "admin", connection_id = "" });
            Assert.Equal("[\"127.0.0.31\",\"127.0.0.32\"]", await found.Content.ReadAsStringAsync());
            Assert.Equal("127.0.0.31,127.0.0.32", await api.ExecuteAsync("select string_agg(dnsname, ',' order by dnsname) from systems where system_environment = 'AD'"));

            // An unknown domain answers an empty list and writes one error to the log. The count
            // is taken before and after because the log is shared.
            string errors = "select count(*) from activity_log where severity = 2 and component = 'Discovery'";
            long before = (long)(await api.ExecuteAsync(errors))!;
            var unknown = await client.PostAsJsonAsync("api/discover/activedirectorydiscover", new { domainName = "nosuch.invalid", username = "admin", connection_id = "" });
            Assert.Equal("[]", await unknown.Content.ReadAsStringAsync());
            Assert.Equal(before + 1, (long)(await api.ExecuteAsync(errors))!);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
