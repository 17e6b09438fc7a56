namespace MelsaNix.Models
{
    public class DashResponse
    {
        public int errorCode { get; set; }
        public string? errorMessage { get; set; }
        public string? verboseMessage { get; set; }
        public string? viewer { get; set; }
        public string? acmsServer { get; set; }
        public string? acmsPort { get; set; }
        public string? acmsKeyFileName { get; set; }
        public string? acmsCertFileName { get; set; }
        public string? acmsCAFileName { get; set; }
        public string? hostName { get; set; }
        public string? message { get; set; }
        public string? otherTypeDescription { get; set; }
        public string? password { get; set; }
        public string? port { get; set; }
        public string? protocol { get; set; }
        public string? username { get; set; }
    }
}
