// Part of the management agent stand-in: the management controller of each system (a device these
// machines lack). The API reaches it at http://<system name>:8080/ilo/<mode> with a command as the
// body, so the system is the name the request was sent to. It keeps the system's boot settings: in
// mode "C", "Attribute:CollectInformation" reads them and a JSON document changes them; in mode
// "cpqlocfg", "set bootmenu <code>" chooses the device of the next boot and "set bootorder ,A,B"
// puts those devices first in the boot order. A device the system cannot boot from is refused.
using Newtonsoft.Json.Linq;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    /// <summary>The system's boot devices, in boot order.</summary>
    public List<string> BootOrder { get; set; } = new() { "Hdd", "Pxe", "Usb", "CD" };

    /// <summary>The controller's boot override settings; a new system boots as its order says.</summary>
    public JObject BootSettings { get; } = new()
    {
        ["BootSourceOverrideMode"] = "UEFI",
        ["BootSourceOverrideTarget"] = "None",
        ["BootSourceOverrideEnabled"] = "Disabled",
        ["BootSourceOverrideSupported"] = new JArray("None", "Pxe", "Usb", "CD", "Hdd", "BiosSetup", "UefiShell"),
        ["UefiTargetBootSourceOverrideSupported"] = new JArray("Hdd", "Pxe"),
        ["TrustedModules"] = new JArray(new JObject { ["InterfaceType"] = "TPM2_0", ["Status"] = new JObject { ["State"] = "Enabled" } }),
    };
}

public static class ManagementController
{
    /// <summary>The devices of the boot menu codes: code 0x0001 is the first.</summary>
    private static readonly string[] BootMenuDevices = { "BiosSetup", "F11BootMenu", "HttpBoot", "None", "NotBooted", "Pxe", "UefiBootMenu", "UefiHttp", "UefiShell", "uefiTarget", "Usb", "UsbBoot", "CD", "Floppy", "Hdd", "BiosCd", "UsbCd" };

    public static string Run(string host, string mode, string command)
    {
        var system = ManagedSystem.Find(host);
        if (system == null)
        {
            return "Host is unreachable: " + host;
        }
        lock (system)
        {
            if (mode == "C" && command == "Attribute:CollectInformation")
            {
                return Read(system).ToString();
            }
            if (mode == "C" && command.StartsWith('{'))
            {
                return Change(system, JObject.Parse(command));
            }
            if (mode == "cpqlocfg" && command.StartsWith("set bootmenu "))
            {
                return SetBootMenu(system, command.Substring("set bootmenu ".Length));
            }
            if (mode == "cpqlocfg" && command.StartsWith("set bootorder "))
            {
                return SetBootOrder(system, command.Substring("set bootorder ".Length).Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            return "Unknown command: " + command;
        }
    }

    private static JObject Read(ManagedSystem system)
    {
        var reply = new JObject
        {
            ["ElementName"] = "Boot configuration of " + system.Name,
            ["InstanceId"] = system.Name + ":BootConfigSetting",
            ["IsCurrentConfiguration"] = "true",
            ["IsDefaultConfiguration"] = "true",
            ["IsNextConfiguration"] = "true",
            ["BootDevices"] = new JArray(system.BootOrder.Select((name, i) => new JObject { ["Name"] = name, ["Value"] = i + 1 })),
        };
        reply.Merge(system.BootSettings);
        return reply;
    }

    private static bool CanBootFrom(ManagedSystem system, string device)
    {
        return system.BootSettings["BootSourceOverrideSupported"]!.Concat(system.BootSettings["UefiTargetBootSourceOverrideSupported"]!).Any(d => (string?)d == device);
    }

    /// <summary>Takes the settings as given, unless the boot target is one the system lacks.</summary>
    private static string Change(ManagedSystem system, JObject settings)
    {
        string? target = (string?)settings["BootSourceOverrideTarget"];
        if (target != null && !CanBootFrom(system, target))
        {
            return "Unable to set boot override target " + target;
        }
        system.BootSettings.Merge(settings, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        return "Boot settings changed";
    }

    private static string SetBootMenu(ManagedSystem system, string code)
    {
        string? device = BootMenuDevices.Where((name, i) => code == "0x" + (i + 1).ToString("x4")).FirstOrDefault();
        if (device == null || !CanBootFrom(system, device))
        {
            return "Unable to set bootmenu " + code;
        }
        system.BootSettings["BootSourceOverrideTarget"] = device;
        system.BootSettings["BootSourceOverrideEnabled"] = "Once";
        return "Next boot from " + device;
    }

    private static string SetBootOrder(ManagedSystem system, string[] devices)
    {
        string? missing = devices.FirstOrDefault(d => !system.BootOrder.Contains(d));
        if (devices.Length == 0 || missing != null)
        {
            return "Unable to set bootorder: " + missing + " is not a boot device";
        }
        system.BootOrder = devices.Union(system.BootOrder).ToList();
        return "Boot order " + string.Join(",", system.BootOrder);
    }
}
