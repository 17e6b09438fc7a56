/*
 * The filter sent for log queries: a group name, the chosen sources, the selected radio option and
 * a date range.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelsaNix.Models
{
    [DataContract]
    public class LogsfilterOptions
    {
        [DataMember]
        public string? groupName { get; set; }
        [DataMember]
        public List<string>? chosenSources { get; set; }
        [DataMember]
        public int selectedRadio { get; set; }
        /// <summary>
        /// Nullable, so either end of the range can be left out.
        /// </summary>
        [DataMember]
        public DateTime? startDate { get; set; }
        [DataMember]
        public DateTime? endDate { get; set; }
    }
}
