/*
 * Stores one set of login credentials for a scheme, along with its transport, port and self-signed
 * flag, and the users and dates that created and last changed it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.Models;

public partial class Authentication
{
    /// <summary>
    /// Marks the primary key EF Core uses for this entity.
    /// </summary>
    [Key]
    public int authentication_id { get; set; } = default;

    /// <summary>
    /// default! only silences nullable warnings, so the value stays null until it is set.
    /// </summary>
    public string identifier { get; set; } = default!;

    public int scheme_id { get; set; }

    public string username { get; set; } = default!;

    public string password { get; set; } = default!;

    public string created_user { get; set; } = default!;

    public DateTime created_date { get; set; }

    public string last_modified_user { get; set; } = default!;

    public DateTime last_modified_date { get; set; }

    public bool is_active { get; set; }

    public string transport { get; set; } = default!;

    /// <summary>
    /// Held as text, not as a number.
    /// </summary>
    public string port { get; set; } = default!;

    public bool isselfsigned { get; set; }
}
