using System.Net;
using System.Net.Http.Json;
using MelsaNix.DataService.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using static MelsaNix.Tests.RedirectionTests;

namespace MelsaNix.Tests;

/// <summary>Firmware of a system of the agent stand-in, and the software images kept by the API.</summary>
[Collection("api")]
public class SoftwareTests(ApiFixture api)
{
    [Fact]
    public async Task FirmwareInventoryIsReadAndAnImageApplied()
    {
        // The same host goes to every action and to the stored-reply lookup, so each finds this
        // system.
        const string host = "127.0.0.8";
        int id = await AddSystemAsync(api, host);
        var client = await api.SignInAsync();
        try
        {
            // An inventory read is two steps: post the firmware action, then read the reply stored
            // under "softwareupgrade". Reading it again after apply shows the change.
            async Task<JToken> InventoryAsync()
            {
                await PostAsync(client, "api/Firmware/firmware", Action(id, hostname: host));
                return await FromStoredReplyAsync(api, client, "api/Firmware/firmwareupgradefromdb", id, "softwareupgrade", host);
            }
            Assert.Equal("1.0.0", (string)(await InventoryAsync()).Single(m => (int)m["instanceNumber"]! == 1)["versionString"]!);

            // The version reported after apply is the image file name without its extension:
            // "bios_2.1.bin" becomes "bios_2.1".
            var applied = await PostAsync(client, "api/Firmware/apply", Action(id, instance: 1, hostname: host, url: "https://images.test/isopath/bios_2.1.bin"));
            Assert.Equal(0, (int)applied["errorCode"]!);
            Assert.Equal("bios_2.1", (string)(await InventoryAsync()).Single(m => (int)m["instanceNumber"]! == 1)["versionString"]!);

            // An instance the system lacks gives an error prefixed with the host, not a silent
            // success.
            var unknown = await client.PostAsJsonAsync("api/Firmware/apply", Action(id, instance: 9, hostname: host, url: "https://images.test/isopath/bios_2.1.bin"));
            Assert.Equal($"Error: {host}: No firmware instance 9 on {host}", (string)(await ApiFixture.ReadJson(unknown))["error"]!);
        }
        finally { await SignOutAsync(client); }
    }

    [Fact]
    public async Task ImageIsUploadedListedFilteredAndDeleted()
    {
        // Group and category share id 9007, so an image filed under category 9007 is listed when
        // group 9007 is asked for.
        await api.ExecuteAsync("insert into group_names (group_id, group_name, menu_id, is_active, date_created, date_modified) values (9007, 'Drivers7', 2, true, now(), now())");
        await api.ExecuteAsync("insert into software_image_category (image_category_id, image_category_string, image_category_name) values (9007, 'drivers7', 'Drivers7')");
        var client = await api.SignInAsync();
        try
        {
            Assert.Contains("Drivers7", (await client.GetStringAsync("api/Software/imagecategory")));
            // A browser's folder upload names each file with its folder; the image is the file alone.
            var form = new MultipartFormDataContent
            {
                { new ByteArrayContent("driver bytes"u8.ToArray()), "file", "drivers/netdriver7.bin" },
                { new StringContent("[\"nic\"]"), "array" }, { new StringContent("9007"), "category" }, { new StringContent("admin"), "username" },
                { new StringContent("12"), "filesize" }, { new StringContent("add"), "condition" }, { new StringContent("0"), "imageid" },
            };
            // Success is the plain text "true", not a JSON object.
            var added = await client.PostAsync("api/Software/addsoftwareimages", form);
            Assert.Equal("true", await added.Content.ReadAsStringAsync());

            async Task<string[]> ListAsync(int group, string filter = "") =>
                (await PostAsync(client, "api/Software/biosimages", new { imageid = group, filtername = filter, isfiltering = filter.Length > 0 })).Select(i => (string)i["image_name"]!).ToArray();
            Assert.Equal(new[] { "netdriver7.bin" }, await ListAsync(9007));
            // Filtering group 3 is case-insensitive: "DRIVER7" matches "netdriver7.bin".
            Assert.Contains("netdriver7.bin", await ListAsync(3));
            Assert.Equal(new[] { "netdriver7.bin" }, await ListAsync(3, "DRIVER7"));
            Assert.Empty(await ListAsync(3, "nosuchimage"));
            // An unknown group gives an empty list rather than an error.
            Assert.Empty(await ListAsync(9999));
            using (var scope = api.Factory.Services.CreateScope())
            {
                // The repository reports the category by name, not by id.
                var file = Assert.Single(await scope.ServiceProvider.GetRequiredService<IUtilitiesRepository>().GetSoftwareFiles(), f => f.name == "netdriver7.bin");
                Assert.Equal("Drivers7", file.category);
            }

            // The stored path is read before deleting, so the test can check the file is gone
            // afterwards.
            var path = (string)(await api.ExecuteAsync("select image_path from software_images where image_name = 'netdriver7.bin'"))!;
            Assert.True(File.Exists(path));
            int imageId = (int)(await api.ExecuteAsync("select image_id from software_images where image_name = 'netdriver7.bin'"))!;
            Assert.Equal("true", await (await client.PostAsJsonAsync("api/Software/deletesoftware", new { imageid = imageId })).Content.ReadAsStringAsync());
            // Deleting the image removes the file on disk as well as its row.
            Assert.False(File.Exists(path));
            Assert.Empty(await ListAsync(9007));
        }
        finally { await SignOutAsync(client); }
    }
}
