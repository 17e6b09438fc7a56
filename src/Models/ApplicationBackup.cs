/*
 * Describes one named backup with an interval name, an active flag, an owner and the creation and
 * modification details.
 */
using System;

namespace MelsaNix.Models;

public partial class ApplicationBackup
{
    public int backup_id { get; set; }

    public string backup_name { get; set; }

    public bool is_active { get; set; }

    public string backup_interval_name { get; set; }

    public DateTime date_created { get; set; }

    public string owner { get; set; }

    public string user_modified { get; set; }

    /// <summary>
    /// Held as text, while date_created is a DateTime.
    /// </summary>
    public string date_modified { get; set; }
}
