using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelsaNix.Models
{
    /// <summary>
    /// EventType enum to specify the event severity
    /// </summary>
    public enum LogSeverity
    {
        Information = 1,
        Error = 2,
        Warning = 3
    }


    /// <summary>
    /// Values differ from LogSeverity. Warning is 2 here because it follows Information = 1, and
    /// Error is 4. Casting between the two enums by number mismatches Warning and Error.
    /// </summary>
    public enum Event
    {
        Information = 1,
        Warning,
        Error = 4
    }

}
