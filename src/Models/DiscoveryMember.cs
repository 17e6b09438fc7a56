/*
 * Describes one host found by discovery: its DASH port and details, its address and inventory
 * fields, and its power and health state. The small classes below hold the credential description,
 * the config group name and the DASH protocol information.
 */
using System.Collections.Generic;

namespace MelsaNix.Models;

public partial class DiscoveryMember
{
    public string? _odata_id { get; set; }

    public string? _odata_type { get; set; }

    public string HostName { get; set; } = default!;

    public bool Discovered { get; set; }

    public int DashPort { get; set; }

    /// <summary>
    /// default! only quiets warnings, so Info is null until it is assigned.
    /// </summary>
    public DiscoveryInfo Info { get; set; } = default!;

    public int id { get; set; }
    public string? IP { get; set; }
    public string? DNSHostname { get; set; }
    public string? VendorName { get; set; }
    public string? ServiceTag { get; set; }
    public string? OS { get; set; }
    public string? OSFamily { get; set; }
    public string? DeviceType { get; set; }
    public string? PowerState { get; set; }
    public string? HealthStatus { get; set; }
    /// <summary>
    /// Defaults to false until it is set.
    /// </summary>
    public bool IsManaged { get; set; }
    public DiscoveryCredentials? Credentials { get; set; }
    public DiscoveryConfigGroup? DiscoveryConfigGroup { get; set; }
}

public class DiscoveryCredentials
{
    public string? Description { get; set; }
}

public class DiscoveryConfigGroup
{
    public string? Name { get; set; }
}

public class DiscoveryInfo
{
    public string DASHVersion { get; set; }
    public string ProductVendor { get; set; }
    public string ProductVersion { get; set; }
    public string ProtocolVersion { get; set; }
    /// <summary>
    /// Left null unless it is assigned.
    /// </summary>
    public List<string> SecurityProfile { get; set; }
}
