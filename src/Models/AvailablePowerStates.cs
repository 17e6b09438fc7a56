/*
 * Holds the power state names a system reports, or null.
 */
using System.Collections.Generic;

namespace MelsaNix.Models;

public partial class AvailablePowerStates
{
    public List<string>? AvailablePowerStatesCodeName { get; set; }
}
