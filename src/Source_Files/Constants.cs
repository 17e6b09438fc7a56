namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Failure messages given to the caller.
    /// </summary>
    public static class Constants
    {
        public const string UnabletoConnect = "Unable to connect to the system";
        public const string InvalidHostId = "Invalid system id";
        public const string InvalidToken = "Invalid user session";
    }
}
