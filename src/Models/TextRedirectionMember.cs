/*
 * One text redirection service: its port number and protocol type, enabled name and state,
 * requested state and text flow type, with its odata identifier and type.
 */
using Newtonsoft.Json;

namespace MelsaNix.Models
{
    public class TextRedirectionMember
    {
        /// <summary>
        /// Copies all ten arguments into their properties. odata_id and odata_type feed _odata_id
        /// and odatatype, and every string may be null.
        /// </summary>
        public TextRedirectionMember(string? odata_id,
                                     string? odata_type,
                                     string? enabledName,
                                     string? enabledState,
                                     int instanceNumber,
                                     string? name,
                                     int portNumber,
                                     string? protocolType,
                                     string? requestedState,
                                     string? textFlowType)
        {
            _odata_id = odata_id;
            odatatype = odata_type;
            EnabledName = enabledName;
            EnabledState = enabledState;
            InstanceNumber = instanceNumber;
            Name = name;
            PortNumber = portNumber;
            ProtocolType = protocolType;
            RequestedState = requestedState;
            TextFlowType = textFlowType;
        }

        [JsonProperty("_odata_id")]
        public string? _odata_id { get; set; }

        [JsonProperty("odatatype")]
        public string? odatatype { get; set; }

        public string? EnabledName { get; set; }

        public string? EnabledState { get; set; }

        /// <summary>
        /// InstanceNumber and PortNumber are plain ints, so they hold whatever is passed and cannot
        /// be null.
        /// </summary>
        public int InstanceNumber { get; set; }

        public string? Name { get; set; }

        public int PortNumber { get; set; }

        public string? ProtocolType { get; set; }

        public string? RequestedState { get; set; }

        public string? TextFlowType { get; set; }
    }
}
