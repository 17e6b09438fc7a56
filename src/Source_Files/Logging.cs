namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Log lines of the agent exchanges, with the SignalR connection they were made for.
    /// </summary>
    public static class Logging
    {
        public static void AppendLog(string message, string connection_id)
        {
            Serilog.Log.Information("{ConnectionId} {Message}", connection_id, message);
        }
    }
}
