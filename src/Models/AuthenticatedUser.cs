/*
 * Carries a stored login together with its scheme id and name, its owner and its audit fields. EF
 * Core maps it without a key, so rows can be queried but are not tracked for updates.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.Models;

[Keyless]
public partial class AuthenticatedUser
{
    /// <summary>
    /// The explicit default gives 0 or null, the same as leaving the initializer out.
    /// </summary>
    public int authentication_id { get; set; } = default;

    public string? identifier { get; set; } = default;

    public int scheme_id { get; set; }

    public string? scheme_name { get; set; }

    public string? username { get; set; } = default;

    public string? password { get; set; }

    public string? owner { get; set; } = default;

    public DateTime date_created { get; set; }

    public string? user_modified { get; set; }

    public DateTime date_modified { get; set; }

    public bool is_active { get; set; }
}
