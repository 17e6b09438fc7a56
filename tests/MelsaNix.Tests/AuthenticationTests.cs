using System.Net.Http.Json;
using MelsaNix.Helper;
using MelsaNix.Source_Files;
using Newtonsoft.Json.Linq;

namespace MelsaNix.Tests;

/// <summary>The credentials and settings used to reach the managed systems (api/authentication).</summary>
[Collection("api")]
public class AuthenticationTests(ApiFixture api)
{
    /// <summary>
    /// Wraps any object as JSON in a multipart field named "settings", the shape addauthdata reads;
    /// files are added to the same form.
    /// </summary>
    private static MultipartFormDataContent Settings(object settings) =>
        new() { { new StringContent(JObject.FromObject(settings).ToString()), "settings" } };

    [Fact]
    public async Task CredentialsAreAddedListedMaskedAndRemoved()
    {
        // A fresh temp directory on every run, set before any request, so the certificate check
        // below can only pass for the file this test uploads.
        Global.appDataPath = Directory.CreateTempSubdirectory("melsanix").FullName;
        var client = await api.SignInAsync();
        try
        {
            var schemes = JArray.Parse(await client.GetStringAsync("api/authentication/schemes"));
            // The scheme id is looked up by name, so the test does not depend on the id the seed
            // data gives Digest.
            int digest = (int)schemes.Single(s => (string)s["scheme_name"]! == "Digest")["scheme_id"]!;
            var added = Settings(new
            {
                transport = "Https", isselfsigned = false, ismutualauth = true,
                tblDashAuthentications = new[]
                {
                    new { identifier = "rack-1", scheme_id = digest, username = "dash1", password = "Secret#1", owner = "admin" },
                    new { identifier = "rack-2", scheme_id = digest, username = "dash2", password = "Secret#2", owner = "admin" },
                },
            });
            added.Add(new ByteArrayContent("pem"u8.ToArray()), "pemfile", "mutual.pem");
            Assert.Equal("User Added Successfully", await (await client.PostAsync("api/authentication/addauthdata", added)).Content.ReadFromJsonAsync<string>());

            var details = JObject.Parse(await client.GetStringAsync("api/authentication/authdata"));
            // With Https transport and mutual auth the stored port reads back as 664; the later
            // Http post must change it to 623.
            Assert.Equal("664", (string)details["port"]!);
            Assert.Equal("mutual.pem", (string)details["mutual_auth_file"]!);
            Assert.True(File.Exists(Path.Combine(Global.appDataPath, "cloudcertificates", "mutual.pem")));
            var credentials = (JArray)details["tblDashAuthentications"]!;
            Assert.Equal(2, credentials.Count);
            Assert.All(credentials, c => Assert.Equal("********", (string)c["password"]!));
            var first = credentials.Single(c => (string)c["identifier"]! == "rack-1");
            string id = (string)first["authentication_id"]!;
            // The cache holds each password encrypted with its credential id as key, so decrypting
            // with that id must give back the plain text.
            string encrypted = (string)GlobalCache.Get(id);
            Assert.Equal("Secret#1", AesEncryptionService.DecryptString(id, encrypted));

            // The entry goes back as it was listed, with the masked "********" password. The
            // stored password must stay Secret#1, and the cache entry is encrypted again, so it
            // differs.
            first["username"] = "dash1b";
            // rack-2 is left out of this post, and it must disappear: the list sent replaces the
            // stored list.
            await client.PostAsync("api/authentication/addauthdata", Settings(new { transport = "Http", tblDashAuthentications = new[] { first } }));
            Assert.NotEqual(encrypted, (string)GlobalCache.Get(id));
            details = JObject.Parse(await client.GetStringAsync("api/authentication/authdata"));
            Assert.Equal("623", (string)details["port"]!);
            var kept = Assert.Single((JArray)details["tblDashAuthentications"]!);
            Assert.Equal("dash1b", (string)kept["username"]!);
            Assert.Equal("admin", (string)kept["owner"]!);
            Assert.Equal("Secret#1", await api.ExecuteAsync("select password from dash_authentication where authentication_id = @id", ("id", int.Parse(id))));

            var replaced = new { identifier = "rack-3", scheme_id = digest, username = "dash3", password = "Secret#3", owner = "admin" };
            // An entry without an authentication_id is added as new, and every entry not sent is
            // dropped.
            await client.PostAsync("api/authentication/addauthdata", Settings(new { transport = "Http", tblDashAuthentications = new[] { replaced } }));
            Assert.Equal("rack-3", (string)Assert.Single((JArray)JObject.Parse(await client.GetStringAsync("api/authentication/authdata"))["tblDashAuthentications"]!)["identifier"]!);
        }
        finally
        {
            await client.PostAsync("api/UserManagement/logout", null);
        }
    }
}
