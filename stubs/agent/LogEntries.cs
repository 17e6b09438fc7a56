// Part of the management agent stand-in: the log entries of each system, given by the log route
// that the API reaches through Global.GetUriInfo().
using Newtonsoft.Json.Linq;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    private List<JObject>? logEntries;

    /// <summary>
    /// The system's log; a system's log begins with what happened when it came up.
    /// </summary>
    public List<JObject> LogEntries
    {
        get
        {
            if (logEntries == null)
            {
                logEntries = new();
                AddLogEntry(2, Name + " started");
                AddLogEntry(4, "Fan 1 speed is below the lower threshold");
                AddLogEntry(6, "Temperature 1 is above the upper critical threshold");
            }
            return logEntries;
        }
    }

    /// <summary>
    /// Adds a record; severity is the DMTF perceived severity (2 information, 3 and 4 degraded or
    /// minor, 5 and 6 major or critical).
    /// </summary>
    public void AddLogEntry(int severity, string message)
    {
        int number = LogEntries.Count + 1;
        LogEntries.Add(new JObject
        {
            ["InstanceNumber"] = number,
            ["RecordID"] = "Record:" + number,
            ["RecordData"] = message,
            ["PerceivedSeverity"] = severity.ToString(),
            ["CreationTimeStamp"] = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".000000+000",
            ["LogName"] = "System Event Log",
        });
    }
}

public static class LogEntries
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/Messages/GetLogEntriesnew/{host}/{details}/DLK", (string host) =>
        {
            var system = ManagedSystem.Find(host);
            if (system == null)
            {
                return AgentServer.Reply(Commands.Error(-1, "Host is unreachable: " + host));
            }
            lock (system)
            {
                return AgentServer.Reply(new JObject { ["Members"] = new JArray(system.LogEntries) });
            }
        });
    }
}
