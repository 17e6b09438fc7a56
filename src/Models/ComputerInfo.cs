/*
 * Computer record whose nullable logon date and enabled flag let an unknown value differ from
 * false.
 */
using System;

namespace MelsaNix.Models;

public partial class ComputerInfo
{
    public string Name { get; set; } = default!;

    public string? DistinguishedName { get; set; }

    public string? OperatingSystem { get; set; }

    public DateTime? LastLogon { get; set; }

    public bool? Enabled { get; set; }

    public string? hostName { get; set; }
}
