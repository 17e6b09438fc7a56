/*
 * A named list of discovery members, tagged with OData id and type strings.
 */
using System.Collections.Generic;

namespace MelsaNix.Models;

public partial class DiscoveryCollection
{
    public string? _odata_id { get; set; }

    public string? _odata_type { get; set; }

    public string name { get; set; }

    /// <summary>
    /// A public field, not a property, and null until it is assigned.
    /// </summary>
    public List<DiscoveryMember> Members;
}
