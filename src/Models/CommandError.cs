namespace MelsaNix.Models
{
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
    }
}
