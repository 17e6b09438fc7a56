/*
 * Connection details of a member: executable name, host and port, acms server, port, key,
 * certificate and CA file names, and a success flag.
 */
using MelsaNix.DataService.Interfaces;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.Models
{
    public class Members
    {
        public string? executableName { get; set; }
        public string? hostName { get; set; }
        public string? port { get; set; }
        public bool isSuccessful { get; set; }
        public string? acmsServer { get; set; }
        public string? acmsPort { get; set; }
        public string? acmsKeyFileName { get; set; }
        public string? acmsCertFileName { get; set; }
        public string? acmsCAFileName { get; set; }
    }
}
