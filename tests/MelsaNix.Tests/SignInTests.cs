using System.Net;
using System.Net.Http.Json;

namespace MelsaNix.Tests;

[Collection("api")]
public class SignInTests(ApiFixture api)
{
    [Fact]
    public async Task SignInThenSignOutThenSignInAgain()
    {
        await api.AddUserAsync("carol", "Carol#Pass1");
        var client = await api.SignInAsync("carol", "Carol#Pass1");
        // While carol's first session is live, a second login from a fresh client is refused, so
        // only one session per user can be active.
        Assert.Equal("Your session is still active.", (string)(await ApiFixture.ReadJson(await api.LoginAsync(api.Factory.CreateClient(), "carol", "Carol#Pass1")))["error"]!);

        var refreshed = await client.PostAsync("api/UserManagement/refresh", null);
        Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
        // Logout must come after refresh: the refreshed token is the one being ended here.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/UserManagement/logout", null)).StatusCode);
        // After logout the old client's token is refused, so logout really ends the session
        // server-side.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/Summary/summary/carol")).StatusCode);
        // Signing in again succeeds only because logout freed the session that blocked the login
        // above.
        await api.SignInAsync("carol", "Carol#Pass1");
    }

    [Fact]
    public async Task FirstUserRoutesCloseOnceAUserExists()
    {
        var client = api.Factory.CreateClient();
        // The fixture has already created the admin, so userexists is true and the first-user
        // admin-salt route refuses any further admin.
        Assert.True(await client.GetFromJsonAsync<bool>("api/UserManagement/userexists"));
        var refused = await client.PostAsJsonAsync("api/UserManagement/adminsalt", new { username = "second" });
        Assert.Equal("Cannot create multiple Admin users.", (string)(await ApiFixture.ReadJson(refused))["error"]!);
    }

    [Fact]
    public async Task WrongPasswordCountsDownThenLocks()
    {
        await api.AddUserAsync("dave", "Dave#Pass1");
        var client = api.Factory.CreateClient();
        // Each wrong password lowers the remaining count: 2, then 1, and the third failure locks
        // the account.
        foreach (var expected in new[] { "Password is incorrect. Remaining Attempts 2", "Password is incorrect. Remaining Attempts 1", "Your account has been locked. Please try after 3 minutes" })
        {
            var response = await api.LoginAsync(client, "dave", "wrong-password");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(expected, (string)(await ApiFixture.ReadJson(response))["error"]!);
        }
        // Once locked, even the correct password is refused.
        var locked = await api.LoginAsync(client, "dave", "Dave#Pass1");
        Assert.StartsWith("Your account has been locked.", (string)(await ApiFixture.ReadJson(locked))["error"]!);
    }

    [Fact]
    public async Task UnknownUserGetsNoChallenge()
    {
        // An unknown name gets an error, not a challenge.
        var response = await api.Factory.CreateClient().PostAsJsonAsync("api/UserManagement/challenge", new { username = "nobody" });
        Assert.Equal("Username is incorrect", (string)(await ApiFixture.ReadJson(response))["error"]!);
    }
}
