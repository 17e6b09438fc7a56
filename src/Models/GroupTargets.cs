/*
 * Links a group header value id to a target id, keyed by group_targets_id.
 */
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.Models;

public partial class GroupTargets
{
    [Key]
    public int group_targets_id { get; set; }

    public int group_header_value_id { get; set; }

    public int targetid { get; set; }
}
