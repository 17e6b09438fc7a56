namespace MelsaNix.Models
{
    /// <summary>
    /// Outcome of a command: error code and messages, the command's type and result, and the code
    /// and status described below.
    /// </summary>
    public class CommandError
    {
        public int errorCode { get; set; }
        public string? errorMessage { get; set; }
        public string? verboseMessage { get; set; }
        public string? viewer { get; set; }
        public string? IPAddress { get; set; }
        public string? commandType { get; set; }
        public string? commandResult { get; set; }
        public string? message { get; set; }
        /// <summary>
        /// The HTTP status name of the outcome ("OK", "Forbidden", ...).
        /// </summary>
        public string? code { get; set; }
        /// <summary>
        /// "Success" when the system did what was asked.
        /// </summary>
        public string? status { get; set; }
    }
}
