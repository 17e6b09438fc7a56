using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MelsaNix.Source_Files
{
    // Discovery: the agent's discovery commands, the maps from the agent's words to the stored ones,
    // and the inventory built from a health reply.
    public partial class Global
    {
        /// <summary>
        /// The account the service runs as; callers that get no user from the client store it.
        /// </summary>
        public static string userName = Environment.UserName;

        public const string discover = "discover";
        public const string discoverinfo = "discoverinfo";
        public const string HealthDetail = "HealthDetail";
        public const string systemname = "systemname";
        public const string operatingsystem = "operatingsystem";
        public const string powersupply = "powersupply";

        /// <summary>The discovery type sent for systems found in a directory domain.</summary>
        public const string Domain = "domain";

        /// <summary>The agent's description of credentials the system refused.</summary>
        public const string invalid_credentials = "Invalid Credentials";

        /// <summary>Inventory key of the system board section (keys are compared lower-cased).</summary>
        public const string BIOS = "bios";
        public const string SystemBoardDisplayName = "System Board";
        public const string BIOSVersion = "BIOSVersion";

        // Inventory section headers.
        public const string lblBios = "Bios";
        public const string lblNetwork = "Network Port";
        public const string lblBattery = "Battery";
        public const string lblComputerSystem = "Computer System";
        public const string lblBoot = "Boot Config";
        public const string lbldhcp = "DHCP Client";
        public const string lblDns = "DNS Client";
        public const string lblEthernet = "Ethernet Port";
        public const string lblFan = "Fan";
        public const string lblFiltercollection = "Filter Collection";
        public const string lblIndicationFilter = "Indication Filter";
        public const string lblIndicationSubscription = "Indication Subscription";
        public const string lblIndicatorLED = "Indicator LED";
        public const string lblIpinterface = "IP Interface";
        public const string lblProtocol = "IP Configuration";
        public const string lblKvmRedirection = "KVM Redirection";
        public const string lblLogEntry = "Log Entry";
        public const string lblMediaRedirection = "Media Redirection";
        public const string lblManagementData = "Management Data";
        public const string lblOs = "Operating System";
        public const string lblPhysicalComputerSystem = "Physical Computer System View";
        public const string lblPlatformWatchdog = "Platform Watchdog";

        /// <summary>The agent's health states (DMTF HealthState names) and the stored ones.</summary>
        public static readonly Dictionary<string, string> ADMP_Health_Status = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Unknown"] = "Unknown", ["OK"] = "Healthy", ["Degraded/Warning"] = "Warning", ["Minor failure"] = "Warning",
            ["Major failure"] = "Critical", ["Critical failure"] = "Critical", ["Non-recoverable error"] = "Critical",
        };

        /// <summary>
        /// The agent's power states (DMTF PowerState names) and the stored ones: every off state is
        /// stored as "Off".
        /// </summary>
        public static readonly Dictionary<string, string> ADMP_PowerState = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Unknown"] = "Unknown", ["On"] = "On", ["Sleeping Lightly"] = "Sleeping Lightly", ["Sleeping"] = "Sleeping",
            ["Power Cycle (Off Soft)"] = "Power Cycle (Off Soft)", ["Off - Hard"] = "Off", ["Hibernating"] = "Hibernating",
            ["Off - Soft"] = "Off", ["Power Cycle (Off Hard)"] = "Power Cycle (Off Hard)", ["Master Bus Reset"] = "Master Bus Reset",
            ["Diagnostic Interrupt (NMI)"] = "Diagnostic Interrupt (NMI)", ["Off - Soft Graceful"] = "Off", ["Off - Hard Graceful"] = "Off",
            ["Master Bus Reset Graceful"] = "Master Bus Reset Graceful", ["Power Cycle (Off - Soft Graceful)"] = "Power Cycle (Off - Soft Graceful)",
            ["Power Cycle (Off - Hard Graceful)"] = "Power Cycle (Off - Hard Graceful)",
        };

        // DMTF chassis package types, by code.
        private static readonly string[] ChassisTypes = { "", "Other", "Unknown", "Desktop", "Low Profile Desktop", "Pizza Box", "Mini Tower", "Tower", "Portable", "LapTop", "Notebook", "Hand Held", "Docking Station", "All in One", "Sub Notebook", "Space-Saving", "Lunch Box", "Main System Chassis" };

        /// <summary>
        /// The name of the agent's device type code; a type that is no known code is kept as given.
        /// </summary>
        public static string? BuildDeviceTypeValue(string? deviceType)
        {
            return int.TryParse(deviceType, out int code) && code > 0 && code < ChassisTypes.Length ? ChassisTypes[code] : deviceType;
        }

        public static string GetSerialNumber(string? serviceTag)
        {
            return (serviceTag ?? string.Empty).Trim();
        }

        /// <summary>
        /// The first IPv4 address of the named network interface, or of any interface when none is
        /// named; empty when there is none.
        /// </summary>
        public static string GetLocalIPv4Address(string? ifaceName)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => string.IsNullOrEmpty(ifaceName) || n.Name == ifaceName)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The inventory of a health reply: one item per section the reply holds, keyed by section
        /// (the system board under BIOS), each listing the section's fields.
        /// </summary>
        public static Dictionary<string, List<tblinventory>> Get_Inventory_By_Inventory_Type(SoftwareInventory.Inventory_Type type, DiscoveryMember member, JObject? fan, JObject? power, JObject? temperature, JObject? systemBoard, JObject? battery, JObject? memory, JObject? storage)
        {
            var sections = new (string key, string name, JObject? detail)[]
            {
                ("fan", lblFan, fan), ("power", "Power Supply", power), ("temperature", "Temperature", temperature),
                (BIOS, SystemBoardDisplayName, systemBoard), ("battery", lblBattery, battery), ("memory", "Memory", memory), ("storage", "Storage", storage),
            };
            return sections.Where(s => s.detail != null).ToDictionary(s => s.key, s => new List<tblinventory>
            {
                new tblinventory
                {
                    header = s.name,
                    display_name = s.name,
                    softwareinventoryinfo = s.detail!.Properties().Select(p => new SOFTWAREINFORMATION { Key = p.Name, Value = p.Value.ToString() }).ToList(),
                },
            });
        }
    }
}
