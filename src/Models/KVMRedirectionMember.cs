/*
 * Describes one KVM redirection service read from JSON: its protocol, enabled state, sharing mode,
 * instance number, names and the redirection service types.
 */
using Newtonsoft.Json;

namespace MelsaNix.Models
{
    public class KVMRedirectionMember
    {
        /// <summary>
        /// Sets every property except _odata_id and odatatype. With no parameterless constructor,
        /// Json.NET creates the object through this constructor and fills those two fields
        /// afterwards through their setters.
        /// </summary>
        public KVMRedirectionMember(string creationClassName,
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

        /// <summary>
        /// The explicit JSON names keep the key spellings fixed, whatever the C# property names
        /// are.
        /// </summary>
        [JsonProperty("_odata_id")]
        public string _odata_id { get; set; }

        [JsonProperty("odatatype")]
        public string odatatype { get; set; }


        [JsonProperty("creationClassName")]
        public string CreationClassName { get; set; }

        [JsonProperty("elementName")]
        public string ElementName { get; set; }

        [JsonProperty("enabledState")]
        public string EnabledState { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("instanceNumber")]
        public int InstanceNumber { get; set; }

        [JsonProperty("kvmProtocol")]
        public string KVMProtocol { get; set; }

        [JsonProperty("maxCurrentEnabledSAPs")]
        public string MaxCurrentEnabledSAPs { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The converter accepts either one string or an array. For example "KVM" becomes a
        /// one-item list and ["a","b"] becomes a two-item list.
        /// </summary>
        [JsonProperty("redirectionServiceType")]
        [JsonConverter(typeof(SingleOrArrayConverter<string>))]
        public List<string> RedirectionServiceType { get; set; }

        [JsonProperty("sharingMode")]
        public string SharingMode { get; set; }
    }
}
