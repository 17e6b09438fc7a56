/*
 * Json.NET target for a redirection or KVM service entry. Every key is matched in lowercase, and
 * the whole object is built only through its one constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelsaNix.Models;

public partial class BoottoBIOSMember
{
    [JsonProperty("creationclassname")]
    public string? CreationClassName { get; set; }
    [JsonProperty("elementname")]
    public string? ElementName { get; set; }
    [JsonProperty("enabledstate")]
    public string? EnabledState { get; set; }
    [JsonProperty("id")]
    public string? Id { get; set; }
    /// <summary>
    /// Not nullable, so it reads 0 when no value is supplied.
    /// </summary>
    [JsonProperty("instancenumber")]
    public int InstanceNumber { get; set; }
    [JsonProperty("kvmprotocol")]
    public string? KVMProtocol { get; set; }
    [JsonProperty("maxcurrentenabledsaps")]
    public string? MaxCurrentEnabledSAPs { get; set; }
    [JsonProperty("name")]
    public string? Name { get; set; }
    /// <summary>
    /// Parsed through SingleOrArrayConverter&lt;string&gt;, with the result kept as a list.
    /// </summary>
    [JsonProperty("redirectionservicetype")]
    [JsonConverter(typeof(SingleOrArrayConverter<string>))]
    public List<string>? RedirectionServiceType { get; set; }
    [JsonProperty("sharingmode")]
    public string? SharingMode { get; set; }

    /// <summary>
    /// This class has no parameterless constructor, so Json.NET builds instances through this one.
    /// It pairs each JSON key with the parameter of the same name, ignoring case, so "kvmprotocol"
    /// fills kVMProtocol. A key missing from the payload passes null, or 0 for instanceNumber.
    /// </summary>
    public BoottoBIOSMember(string creationClassName,
                            string elementName,
                            string enabledState,
                            string id,
                            int instanceNumber,
                            string kVMProtocol,
                            string maxCurrentEnabledSAPs,
                            string name,
                            List<string> redirectionServiceType,
                            string sharingMode)
    {
        CreationClassName = creationClassName;
        ElementName = elementName;
        EnabledState = enabledState;
        Id = id;
        InstanceNumber = instanceNumber;
        KVMProtocol = kVMProtocol;
        MaxCurrentEnabledSAPs = maxCurrentEnabledSAPs;
        Name = name;
        RedirectionServiceType = redirectionServiceType;
        SharingMode = sharingMode;
    }
}
