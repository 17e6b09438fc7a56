/*
 * A log line serialized under a data contract. Its five members are SL, TS, SEV, LN and MSG, and
 * SL is unsigned.
 */
using System.Runtime.Serialization;

namespace MelsaNix.Models
{
    [DataContract]
    public class LogEntry
    {
        [DataMember]
        public uint SL { get; set; }
        [DataMember]
        public string TS { get; set; }
        [DataMember]
        public string SEV { get; set; }
        [DataMember]
        public string LN { get; set; }
        [DataMember]
        public string MSG { get; set; }
    }
}
