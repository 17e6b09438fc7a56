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
    /// Info is non-nullable yet stays null when the reply omits it.
    /// </summary>
    public DiscoveryInfo Info { get; set; } = default!;
}

public class DiscoveryInfo
{
    public string DASHVersion { get; set; }
    public string ProductVendor { get; set; }
    public string ProductVersion { get; set; }
    public string ProtocolVersion { get; set; }
    /// <summary>
    /// Several security profiles can be listed for each device.
    /// </summary>
    public List<string> SecurityProfile { get; set; }
}
