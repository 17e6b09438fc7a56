
/*
 * Holds one record from a system log: its record data, severity, timestamp and log name, with the
 * identifiers and message details that place it.
 */
namespace MelsaNix.Models
{
    public class LogEntryMember
    {
        /// <summary>
        /// Sets only six of the sixteen properties. The others, including the odata identifiers,
        /// message ID and arguments, stay null until assigned, and the plain int InstanceNumber
        /// takes whatever value is passed.
        /// </summary>
        public LogEntryMember(int instanceNumber,
                              string recordID,
                              string recordData,
                              string perceivedSeverity,
                              string creationTimeStamp,
                              string logName)
        {
            InstanceNumber = instanceNumber;
            RecordID = recordID;
            RecordData = recordData;
            PerceivedSeverity = perceivedSeverity;
            CreationTimeStamp = creationTimeStamp;
            LogName = logName;

        }

        public string? _odata_id { get; set; }
        public string? odatatype { get; set; }
        public string? CreationTimeStamp { get; set; }
        public string? ElementName { get; set; }
        public string? InstanceID { get; set; }
        public int InstanceNumber { get; set; }
        public string? LogInstanceID { get; set; }
        public string? LogName { get; set; }
        public List<string>? MessageArguments { get; set; }
        public string? MessageID { get; set; }
        public string? Name { get; set; }
        public string? OwingEntity { get; set; }
        public string? PerceivedSeverity { get; set; }
        public string? RecordData { get; set; }
        public string? RecordFormat { get; set; }
        public string? RecordID { get; set; }

    }
}
