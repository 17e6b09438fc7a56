// Part of the management agent stand-in: KVM redirection (list, connect, disconnect), IP
// interfaces and firmware (inventory, install an image).
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Sockets;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    public record KvmService(int InstanceNumber, string ElementName, string KVMProtocol)
    {
        public bool Connected { get; set; }
    }

    public record FirmwareElement(int InstanceNumber, string ElementName)
    {
        public string VersionString { get; set; } = "1.0.0";
    }

    /// <summary>Each system offers these KVM redirection services; connecting one enables it.</summary>
    public List<KvmService> KvmServices { get; } = new()
    {
        new(1, "Realtek Hardware KVM", "VNC-RFB-AMF"),
        new(2, "KVM Redirection Service", "VNC-RFB-DWB"),
        new(3, "Console KVM", "VNC-RFB"),
    };

    /// <summary>Firmware of the system; installing an image sets its version to the image's name.</summary>
    public List<FirmwareElement> Firmware { get; } = new() { new(1, "System BIOS"), new(2, "Management Controller") };
}

public static partial class Commands
{
    /// <summary>
    /// Instance 0 lists the KVM redirection services. Another instance is connected or
    /// disconnected as InstanceValue says; the reply names the viewer and where it connects.
    /// </summary>
    public static JObject kvmredirectionaction(JObject request, ManagedSystem system)
    {
        int instance = (int?)request["InstanceNumber"] ?? 0;
        if (instance == 0)
        {
            return new JObject
            {
                ["Members"] = new JArray(system.KvmServices.Select(s => new JObject
                {
                    ["CreationClassName"] = "CIM_KVMRedirectionSAP",
                    ["ElementName"] = s.ElementName,
                    ["EnabledState"] = s.Connected ? "Enabled" : "Disabled",
                    ["Id"] = "KVMRedirectionSAP" + s.InstanceNumber,
                    ["InstanceNumber"] = s.InstanceNumber,
                    ["KVMProtocol"] = s.KVMProtocol,
                    ["MaxCurrentEnabledSAPs"] = "1",
                    ["Name"] = system.Name + " KVM " + s.InstanceNumber,
                    ["RedirectionServiceType"] = new JArray("Other"),
                    ["SharingMode"] = "Shared",
                })),
            };
        }
        var service = system.KvmServices.FirstOrDefault(s => s.InstanceNumber == instance);
        if (service == null)
        {
            return Refused("No KVM redirection instance " + instance + " on " + system.Name);
        }
        string operation = ((string?)request["InstanceValue"] ?? "").ToLowerInvariant();
        if (operation != "connect" && operation != "disconnect")
        {
            return Refused("Unknown KVM action: " + operation);
        }
        bool connect = operation == "connect";
        bool succeeded = connect || service.Connected;
        service.Connected = connect;
        return new JObject
        {
            ["Members"] = new JArray(new JObject
            {
                ["executableName"] = "KVMViewer.exe",
                ["hostName"] = system.Name,
                ["port"] = (5900 + instance).ToString(),
                ["isSuccessful"] = succeeded,
            }),
        };
    }

    public static JObject ipinterface(JObject request, ManagedSystem system)
    {
        var address = system.Address.AddressFamily == AddressFamily.InterNetwork ? system.Address : IPAddress.Loopback;
        return new JObject
        {
            ["Members"] = new JArray(new JObject { ["IPv4Address"] = address.ToString(), ["ElementName"] = "Management IP Interface", ["InstanceNumber"] = 1 }),
        };
    }

    /// <summary>
    /// Instance 0 reads the firmware inventory; another instance installs the image at URL on it.
    /// </summary>
    public static JObject applysoftwareupgrade(JObject request, ManagedSystem system)
    {
        int instance = (int?)request["InstanceNumber"] ?? 0;
        if (instance == 0)
        {
            var inventory = firmwareinventory(request, system);
            inventory["ErrorCode"] = 0;
            inventory["ErrorMessage"] = "";
            return inventory;
        }
        var element = system.Firmware.FirstOrDefault(f => f.InstanceNumber == instance);
        string image = Path.GetFileNameWithoutExtension((string?)request["URL"] ?? "");
        if (element == null || image.Length == 0)
        {
            return Refused(element == null ? "No firmware instance " + instance + " on " + system.Name : "No image URL");
        }
        element.VersionString = image;
        return new JObject { ["ErrorCode"] = 0, ["ErrorMessage"] = "Installed " + image + " on " + element.ElementName };
    }

    /// <summary>The agent's own refusal of a request, at the top level of its reply.</summary>
    private static JObject Refused(string message) => new JObject { ["ErrorCode"] = 1, ["ErrorMessage"] = message };
}
