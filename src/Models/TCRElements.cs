/*
 * Optional string settings: host, port, protocol, username, password, message and an other-type
 * description. The port is held as text.
 */
using MelsaNix.DataService.Interfaces;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.Models
{
    public class TCRElements
    {
        public string? HostName { get; set; }
        public string? Message { get; set; }
        public string? OtherTypeDescription { get; set; }
        public string? Password { get; set; }
        public string? Port { get; set; }
        public string? Protocol { get; set; }
        public string? Username { get; set; }
        
    }
}
