/*
 * Holds stored credentials in two forms: as an entity (tblDashAuthentication, the type of the
 * dash_authentication set) and as a plain copy with the same members (DashAuthentication). It also
 * defines two shapes that carry transport, port, certificate-file and cloud-server settings
 * together with a list of credentials. Those two shapes have the same scalar members in a
 * different order; one lists tblDashAuthentication rows and the other lists AuthenticatedUser
 * objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelsaNix.Models;
namespace MelsaNix.DataAccess.Tables
{
    public class tblDashAuthentication
    {
        [Key]
        public int authentication_id { get; set; }

        public string? identifier { get; set; }

        /// <summary>
        /// A plain int; the model declares no relationship, so EF Core checks nothing about what it
        /// refers to.
        /// </summary>
        public int scheme_id { get; set; }

        public string? username { get; set; }

        public string? password { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }

        public bool is_active { get; set; }
    }

    /// <summary>
    /// No DbSet of the context names this type; its members match tblDashAuthentication one for
    /// one, so the two stay interchangeable only while both change together.
    /// </summary>
    public class DashAuthentication
    {
        [Key]
        public int authentication_id { get; set; }

        public string? identifier { get; set; }

        public int scheme_id { get; set; }

        public string? username { get; set; }

        public string? password { get; set; }

        public string? owner { get; set; }

        public DateTime date_created { get; set; }

        public string? user_modified { get; set; }

        public DateTime date_modified { get; set; }

        public bool is_active { get; set; }
    }

    public class DashCredentials
    {
        public string? transport { get; set; }
        /// <summary>
        /// The port is text, not a number, so nothing here checks its range.
        /// </summary>
        public string? port { get; set; }
        public bool isselfsigned { get; set; }
        public bool ismutualauth { get; set; }
        public string? cloud_server_name { get; set; }
        public string? cloud_server_port { get; set; }
        public bool iscloudenabled { get; set; }
        public string? cloud_cert_file { get; set; }

        public string? cloud_ca_file { get; set; }

        public string? mutual_auth_file { get; set; }

        public string? cloud_key_file { get; set; }
        public List<tblDashAuthentication>? tblDashAuthentications { get; set; }

    }

    public class DashCredentialsDetails
    {
        public string? transport { get; set; }
        public string? port { get; set; }
        public bool isselfsigned { get; set; }
        public bool ismutualauth { get; set; }
        public bool iscloudenabled { get; set; }
        public string? cloud_cert_file { get; set; }

        public string? cloud_ca_file { get; set; }

        public string? mutual_auth_file { get; set; }

        public string? cloud_key_file { get; set; }

        public string? cloud_server_name { get; set; }

        public string? cloud_server_port { get; set; }

        public List<AuthenticatedUser>? tblDashAuthentications { get; set; }

    }
}
