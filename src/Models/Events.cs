using System;
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.Models;

public partial class Events
{
    /// <summary>
    /// Event ids whose texts are in master_events.
    /// </summary>
    public const int BootSuccess = 1;
    public const int BootError = 2;

    /// <summary>
    /// Each action on a system is logged here; the second request and response columns hold an
    /// optional follow-up exchange.
    /// </summary>
    [Key]
    public int event_id { get; set; }

    public int system_id { get; set; }

    public string system_name { get; set; } = default!;

    public string group_name { get; set; } = default!;

    public string profile_name { get; set; } = default!;

    public string? information { get; set; }

    public string session_id { get; set; } = default!;

    public string user_id { get; set; } = default!;

    public string action_type { get; set; } = default!;

    public bool is_success { get; set; }

    public string? json_request { get; set; }

    public string? json_request2 { get; set; }

    public string? json_response { get; set; }

    public string? json_response2 { get; set; }

    public bool is_completed { get; set; }

    public bool is_viewed { get; set; }

    public DateTime date_created { get; set; }

    /// <summary>
    /// Null until the event is first modified.
    /// </summary>
    public DateTime? date_modified { get; set; }
}
