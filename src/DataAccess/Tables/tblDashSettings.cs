using System.ComponentModel.DataAnnotations;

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

    }
}
