// Part of the management agent stand-in: USB redirection (list; connect an image to an instance,
// disconnect it), text redirection (list; enable, disable an instance) and what a boot-to-text
// session asks (firmware, ports, boot and function status, booting an image with the console
// redirected to text, the kind of management controller, the boot configuration functions).
using Newtonsoft.Json.Linq;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    public record UsbService(int InstanceNumber, string ElementName)
    {
        /// <summary>The URL of the image connected; null while none is.</summary>
        public string? Image { get; set; }
    }

    public record TextService(int InstanceNumber, string ElementName, int PortNumber)
    {
        public bool Enabled { get; set; }
    }

    public List<UsbService> UsbServices { get; } = new() { new(1, "USB Redirection CD/DVD"), new(2, "USB Redirection Floppy/Disk") };
    public List<TextService> TextServices { get; } = new() { new(1, "Serial over LAN", 16994) };

    /// <summary>Fibre Channel ports: the system has one internal port.</summary>
    public List<(bool External, string Name)> FcPorts { get; } = new() { (false, "FC Port 1") };

    public string KeyboardMouse { get; set; } = "USB";
}

public static partial class Commands
{
    private static string State(bool enabled) => enabled ? "Enabled" : "Disabled";

    internal static JObject Members(IEnumerable<JObject> members) => new JObject { ["Members"] = new JArray(members) };

    public static JObject usbRedirection(JObject request, ManagedSystem system) => Members(system.UsbServices.Select(u => new JObject
    {
        ["ConnectionMode"] = "Listen",
        ["ElementName"] = u.ElementName,
        ["EnabledState"] = State(u.Image != null),
        ["InstanceNumber"] = u.InstanceNumber,
        ["RedirectionName"] = u.Image ?? "",
        ["RequestedState"] = State(u.Image != null),
    }));

    /// <summary>The remote console's predefined command lists the USB redirections.</summary>
    public static JObject predefinedcommand(JObject request, ManagedSystem system) => usbRedirection(request, system);

    /// <summary>The text redirections: the BIOS console that a boot-to-text session uses.</summary>
    public static JObject getbioscommandfile(JObject request, ManagedSystem system) => Members(system.TextServices.Select(t => new JObject
    {
        ["ElementName"] = t.ElementName,
        ["Name"] = system.Name + " text console " + t.InstanceNumber,
        ["EnabledState"] = State(t.Enabled),
        ["RequestedState"] = State(t.Enabled),
        ["ProtocolType"] = "SOL",
        ["PortNumber"] = t.PortNumber,
        ["TerminationSequence"] = "~.",
        ["TextFlowType"] = "VT100",
        ["InstanceNumber"] = t.InstanceNumber,
    }));

    public static JObject NotifyUserOfGetUsbRedirection(JObject request, ManagedSystem system) => RedirectImage(request, system, true);

    public static JObject NotifyUserOfRevokeUsbRedirection(JObject request, ManagedSystem system) => RedirectImage(request, system, false);

    /// <summary>Connects the image at URL to the USB redirection instance, or disconnects its image.</summary>
    private static JObject RedirectImage(JObject request, ManagedSystem system, bool connect)
    {
        int instance = (int?)request["InstanceNumber"] ?? 0;
        string url = (string?)request["URL"] ?? "";
        var usb = system.UsbServices.FirstOrDefault(u => u.InstanceNumber == instance);
        if (usb == null || (connect ? url.Length == 0 : usb.Image == null))
        {
            return Refused(usb == null ? "No USB redirection instance " + instance + " on " + system.Name : connect ? "No image URL" : "No image is connected to " + usb.ElementName);
        }
        usb.Image = connect ? url : null;
        return new JObject { ["ErrorCode"] = 0, ["ErrorMessage"] = (connect ? "Connected " + url + " to " : "Disconnected the image of ") + usb.ElementName };
    }

    public static JObject NotifyUserOfGetText(JObject request, ManagedSystem system) => RedirectText(request, system, true);

    public static JObject NotifyUserOfRevokeText(JObject request, ManagedSystem system) => RedirectText(request, system, false);

    private static JObject RedirectText(JObject request, ManagedSystem system, bool enable)
    {
        int instance = (int?)request["InstanceNumber"] ?? 0;
        var text = system.TextServices.FirstOrDefault(t => t.InstanceNumber == instance);
        if (text == null)
        {
            return Refused("No text redirection instance " + instance + " on " + system.Name);
        }
        text.Enabled = enable;
        return new JObject { ["ErrorCode"] = 0, ["ErrorMessage"] = text.ElementName + " " + State(enable).ToLowerInvariant() };
    }

    public static JObject firmwareinventory(JObject request, ManagedSystem system) => Firmware(system, f => true);

    /// <summary>The firmware that boot configuration needs: the BIOS.</summary>
    public static JObject firmwareinventoryforbootconfig(JObject request, ManagedSystem system) => Firmware(system, f => f.ElementName.Contains("BIOS"));

    private static JObject Firmware(ManagedSystem system, Func<ManagedSystem.FirmwareElement, bool> which) =>
        Members(system.Firmware.Where(which).Select(f => new JObject { ["ElementName"] = f.ElementName, ["VersionString"] = f.VersionString, ["InstanceNumber"] = f.InstanceNumber }));

    public static JObject getexternalnic(JObject request, ManagedSystem system) => Members(new[]
    {
        new JObject { ["ElementName"] = "Ethernet Port 1", ["IPv4Address"] = system.Address.ToString(), ["PermanentAddress"] = "0200" + Convert.ToHexString(system.Address.MapToIPv4().GetAddressBytes()) },
    });

    public static JObject getexternalfcport(JObject request, ManagedSystem system) => FcPorts(system, true);

    public static JObject getinternalfcport(JObject request, ManagedSystem system) => FcPorts(system, false);

    private static JObject FcPorts(ManagedSystem system, bool external) =>
        Members(system.FcPorts.Where(p => p.External == external).Select((p, i) => new JObject { ["ElementName"] = p.Name, ["InstanceNumber"] = i + 1 }));

    /// <summary>How the system boots next, from its management controller's settings.</summary>
    public static JObject BootConfigStatus(JObject request, ManagedSystem system) => new JObject
    {
        ["BootSourceOverrideTarget"] = system.BootSettings["BootSourceOverrideTarget"]!.DeepClone(),
        ["BootSourceOverrideEnabled"] = system.BootSettings["BootSourceOverrideEnabled"]!.DeepClone(),
    };

    private static IEnumerable<(string Name, bool Enabled)> Functions(ManagedSystem system) => new[]
    {
        ("USB Redirection", system.UsbServices.Any(u => u.Image != null)),
        ("Text Redirection", system.TextServices.Any(t => t.Enabled)),
        ("KVM Redirection", system.KvmServices.Any(k => k.Connected)),
    };

    public static JObject getfunctionstatus(JObject request, ManagedSystem system) =>
        Members(Functions(system).Select(f => new JObject { ["Name"] = f.Name, ["EnabledState"] = State(f.Enabled) }));

    /// <summary>
    /// Boots the system from the image at URL with its console redirected to text: the image goes
    /// to the first USB redirection without one, the first text redirection is enabled and USB is
    /// the device of the next boot.
    /// </summary>
    public static JObject continuetextredirection(JObject request, ManagedSystem system)
    {
        string url = (string?)request["URL"] ?? "";
        if (url.Length == 0)
        {
            return Refused("No image URL");
        }
        var usb = system.UsbServices.FirstOrDefault(u => u.Image == null) ?? system.UsbServices[0];
        var text = system.TextServices[0];
        usb.Image = url;
        text.Enabled = true;
        system.BootSettings["BootSourceOverrideTarget"] = "Usb";
        system.BootSettings["BootSourceOverrideEnabled"] = "Once";
        return new JObject
        {
            ["ImageURL"] = url,
            ["UsbInstanceNumber"] = usb.InstanceNumber,
            ["TextInstanceNumber"] = text.InstanceNumber,
            ["PortNumber"] = text.PortNumber,
            ["BootSourceOverrideTarget"] = "Usb",
        };
    }

    /// <summary>A system in an enclosure (chassis type 17) is managed by its Onboard Administrator.</summary>
    public static JObject getbmotype(JObject request, ManagedSystem system) =>
        system.DeviceType == "17" ? new JObject { ["BMOType"] = "OA" } : Error(1, system.Name + " has no Onboard Administrator");

    /// <summary>
    /// The boot configuration function named by Action: the keyboard and mouse technique of the
    /// console (the user's or the administrator's) or the functions enabled.
    /// </summary>
    public static JObject bootconfiginvoke(JObject request, ManagedSystem system)
    {
        string function = (string?)request["Action"] ?? "";
        if (function == "Functionenable")
        {
            return new JObject { ["functionenable"] = string.Join(",", Functions(system).Where(f => f.Enabled).Select(f => f.Name)) };
        }
        if (function != "KeyboardMouseTechnique" && function != "AdminKeyboardMouseTechnique")
        {
            return Refused("Unknown boot configuration function: " + function);
        }
        bool admin = function.StartsWith("Admin");
        return new JObject { ["keyboardandmouse"] = system.KeyboardMouse, ["isTceSmrRequest"] = admin, ["custClassName"] = admin ? "AdminConsole" : "Console" };
    }
}
