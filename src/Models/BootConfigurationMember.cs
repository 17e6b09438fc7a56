/*
 * Json.NET targets for a boot configuration payload. Each property reads the key given in its
 * JsonProperty attribute. Trusted modules, vendor data and boot devices deserialize into the small
 * nested classes defined below.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelsaNix.Models;

public partial class BootConfigurationMember
{
    /// <summary>
    /// The key is matched exactly as written, underscores included.
    /// </summary>
    [JsonProperty("_odata_id")]
    public string? _odata_id { get; set; }

    [JsonProperty("odatatype")]
    public string? odatatype { get; set; }

    /// <summary>
    /// Read through SingleOrArrayConverter&lt;BootDevice&gt; rather than the default list handling.
    /// </summary>
    [JsonProperty("bootDevices")]
    [JsonConverter(typeof(SingleOrArrayConverter<BootDevice>))]
    public List<BootDevice>? BootDevices { get; set; }

    [JsonProperty("elementName")]
    public string? ElementName { get; set; }

    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("instanceId")]
    public string? InstanceId { get; set; }

    /// <summary>
    /// A missing key leaves 0, because the property is not nullable.
    /// </summary>
    [JsonProperty("instanceNumber")]
    public int InstanceNumber { get; set; }

    /// <summary>
    /// This flag and the two after it stay as raw strings and are not parsed into booleans.
    /// </summary>
    [JsonProperty("isCurrentConfiguration")]
    public string? IsCurrentConfiguration { get; set; }

    [JsonProperty("isDefaultConfiguration")]
    public string? IsDefaultConfiguration { get; set; }

    [JsonProperty("isNextConfiguration")]
    public string? IsNextConfiguration { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>
    /// The boot override settings of the system's management controller.
    /// </summary>
    [JsonProperty("bootSourceOverrideMode")]
    public string? BootSourceOverrideMode { get; set; }

    /// <summary>
    /// Both supported-override lists are null when their keys are absent.
    /// </summary>
    [JsonProperty("bootSourceOverrideSupported")]
    public List<string>? BootSourceOverrideSupported { get; set; }

    [JsonProperty("uefiTargetBootSourceOverrideSupported")]
    public List<string>? UefiTargetBootSourceOverrideSupported { get; set; }

    [JsonProperty("trustedModules")]
    public List<TrustedModule>? TrustedModules { get; set; }

    /// <summary>
    /// The legacy boot order is reached through Oem, then Hp, then LegacyBootOrder, and any link in
    /// that chain can be null.
    /// </summary>
    [JsonProperty("oem")]
    public BootOem? Oem { get; set; }
}

public partial class TrustedModule
{
    [JsonProperty("interfaceType")]
    public string? InterfaceType { get; set; }

    [JsonProperty("status")]
    public TrustedModuleStatus? Status { get; set; }
}

public partial class TrustedModuleStatus
{
    [JsonProperty("state")]
    public string? State { get; set; }
}

public partial class BootOem
{
    [JsonProperty("hp")]
    public BootOemHp? Hp { get; set; }
}

public partial class BootOemHp
{
    [JsonProperty("legacyBootOrder")]
    public List<int>? LegacyBootOrder { get; set; }
}

public partial class BootDevice
{
    /// <summary>
    /// default! keeps nullable warnings quiet, but Name is still null until JSON fills it.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; } = default!;

    [JsonProperty("value")]
    public int Value { get; set; }
}
