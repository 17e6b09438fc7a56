// Part of the management agent stand-in: discovery. The systems are this machine reached at a
// loopback name or address, so what they report of their software is this machine's.
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    private static int lastId;

    public int Id { get; } = Interlocked.Increment(ref lastId);
    public string VendorName { get; set; } = "Dell Inc.";
    public string BiosVersion { get; set; } = "1.0.0";
    public string HealthStatus { get; set; } = "OK";

    /// <summary>DMTF chassis package type: 3 is a desktop.</summary>
    public string DeviceType { get; set; } = "3";

    public string ServiceTag => "ST" + Convert.ToHexString(Address.GetAddressBytes());
}

public static partial class Commands
{
    public static JObject discover(JObject request, ManagedSystem system)
    {
        var member = (JObject)discoverinfo(request, system)["Members"]![0]!;
        member["id"] = system.Id;
        member["HostName"] = system.Name;
        member["IP"] = system.Address.ToString();
        member["DNSHostname"] = system.Name;
        member["VendorName"] = system.VendorName;
        member["ServiceTag"] = system.ServiceTag;
        member["OS"] = RuntimeInformation.OSDescription;
        member["OSFamily"] = OperatingSystem.IsWindows() ? "Windows" : "Linux";
        member["DeviceType"] = system.DeviceType;
        member["PowerState"] = ManagedSystem.PowerStateNames[system.PowerState];
        member["HealthStatus"] = system.HealthStatus;
        bool signedIn = !string.IsNullOrEmpty((string?)request["UserName"]);
        member["IsManaged"] = signedIn;
        member["Credentials"] = new JObject { ["Description"] = signedIn ? "Valid Credentials" : "Invalid Credentials" };
        member["DiscoveryConfigGroup"] = new JObject { ["Name"] = (string?)request["DiscoveryType"] == "domain" ? "Domain" : "Default" };
        return new JObject { ["name"] = "Discovery", ["Members"] = new JArray(member) };
    }

    /// <summary>DASH capability; the port follows the transport the request asks for.</summary>
    public static JObject discoverinfo(JObject request, ManagedSystem system)
    {
        bool https = (string?)request["Transport"] == "Https";
        var member = new JObject
        {
            ["Discovered"] = true,
            ["DashPort"] = https ? 664 : 623,
            ["Info"] = new JObject
            {
                ["DASHVersion"] = "1.2.0",
                ["ProductVendor"] = system.VendorName,
                ["ProductVersion"] = system.BiosVersion,
                ["ProtocolVersion"] = "1.0.0",
                ["SecurityProfile"] = new JArray(https ? "HTTPS Digest" : "HTTP Digest"),
            },
        };
        return new JObject { ["Members"] = new JArray(member) };
    }

    /// <summary>The health sections of a Dell system; other vendors have none.</summary>
    public static JObject HealthDetail(JObject request, ManagedSystem system)
    {
        if (!system.VendorName.StartsWith("Dell"))
        {
            return new JObject();
        }
        return new JObject
        {
            ["Fan"] = new JObject(),
            ["Power"] = new JObject { ["PowerState"] = ManagedSystem.PowerStateNames[system.PowerState] },
            ["Temperature"] = new JObject(),
            ["SystemBoard"] = new JObject { ["BIOSVersion"] = system.BiosVersion, ["Manufacturer"] = system.VendorName, ["SerialNumber"] = system.ServiceTag },
            ["Storage"] = new JObject(),
            ["Batteries"] = new JObject(),
            ["Memory"] = new JObject { ["TotalSystemMemory"] = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes },
        };
    }
}
