using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelsaNix.DataAccess.Tables
{
    /// <summary>
    /// Settings row; ports are strings and the four file fields hold certificate and key file
    /// references for mutual auth and cloud mode.
    /// </summary>
    public class tblDashSettings
    {
        [Key]
        public int id { get; set; }

        public string? http_port { get; set; }

        public string? https_port { get; set; }

        public bool is_mutual_authentication_enabled { get; set; }

        public bool is_cloud_managebility_enabled { get; set; }

        public string? cloud_server_name { get; set; }

        public string? cloud_server_port { get; set; }

        public string? cloud_cert_file { get; set; }

        public string? cloud_ca_file { get; set; }

        public string? mutual_auth_file { get; set; }

        public string? cloud_key_file { get; set; }

        public bool accept_selfsigned_cert { get; set; }

        /// <summary>
        /// The network interface whose address the service uses; null means any.
        /// </summary>
        public string? default_interface { get; set; }

        /// <summary>
        /// Seconds a console waits after a redirection is connected or disconnected; -1 means the
        /// settings must be read again. Not stored: no wait.
        /// </summary>
        [NotMapped] public int ConnectWaitingTime { get; set; }

        // The console buttons a boot-to-text session offers. Not stored: none is offered.
        [NotMapped] public bool on { get; set; }
        [NotMapped] public bool onoff { get; set; }
        [NotMapped] public bool start { get; set; }
        [NotMapped] public bool stop { get; set; }
        [NotMapped] public bool upgrade { get; set; }
        [NotMapped] public bool update { get; set; }
        [NotMapped] public bool declassify { get; set; }
        [NotMapped] public bool locate { get; set; }
        [NotMapped] public bool clearcontact { get; set; }
        [NotMapped] public bool clearsn { get; set; }
        [NotMapped] public bool testalert { get; set; }
        [NotMapped] public bool iclmgmt { get; set; }
        [NotMapped] public bool delterm { get; set; }
        [NotMapped] public bool restart { get; set; }

    }
}
