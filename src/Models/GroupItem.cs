/*
 * Group member record linking a group and a system, with an image count, two query strings and a
 * chart flag.
 */
using System.ComponentModel.DataAnnotations;

namespace MelsaNix.Models;

public partial class GroupItem
{
    public int GroupItemId { get; set; }

    public string GroupItemName { get; set; }

    public int GroupId { get; set; }

    public int SystemId { get; set; }

    public int imagecount { get; set; }

    public string Querystring { get; set; }

    public string View_query { get; set; }

    public bool Show_chart { get; set; }
}
