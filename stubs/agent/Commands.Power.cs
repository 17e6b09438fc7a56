// Part of the management agent stand-in: power states.
using Newtonsoft.Json.Linq;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    /// <summary>The DMTF power state codes a system supports, with their names; a new system is on.</summary>
    public static readonly Dictionary<int, string> PowerStateNames = new()
    {
        [2] = "On", [5] = "Power Cycle (Off Soft)", [8] = "Off - Soft", [10] = "Master Bus Reset",
        [12] = "Off - Soft Graceful", [14] = "Master Bus Reset Graceful", [15] = "Power Cycle (Off - Soft Graceful)",
    };

    public int PowerState { get; set; } = 2;
    public List<int> AvailablePowerStates { get; } = new() { 2, 5, 8, 10, 12, 14, 15 };

    /// <summary>Every name this machine was reached by (a group request names it by its address).</summary>
    public IEnumerable<ManagedSystem> SameMachine => systems.Values.Where(s => s.Address.Equals(Address));
}

public static partial class Commands
{
    public static JObject powerstatus(JObject request, ManagedSystem system)
    {
        var reply = availablepowerstates2(request, system);
        reply["Id"] = system.PowerState;
        reply["Name"] = system.Name;
        reply["PowerState"] = ManagedSystem.PowerStateNames[system.PowerState];
        return reply;
    }

    public static JObject availablepowerstates2(JObject request, ManagedSystem system)
    {
        return new JObject
        {
            ["Available Power States"] = new JArray(system.AvailablePowerStates.Select(code => new JObject
            {
                ["Code"] = code.ToString(),
                ["Name"] = ManagedSystem.PowerStateNames[code],
                ["Description"] = "Set the power to " + ManagedSystem.PowerStateNames[code],
            })),
        };
    }

    /// <summary>
    /// Puts the system in the requested state, whether it is named alone or by its address in a
    /// group request; a state the system does not support is refused.
    /// </summary>
    public static JObject applypowerstate(JObject request, ManagedSystem system)
    {
        int code = (int?)request["PowerStateCode"] ?? 0;
        if (!system.AvailablePowerStates.Contains(code))
        {
            return new JObject { ["ErrorCode"] = 1, ["ErrorMessage"] = "Power state " + code + " is not supported by " + system.Name };
        }
        foreach (var same in system.SameMachine)
        {
            same.PowerState = code;
        }
        return new JObject { ["ErrorCode"] = 0, ["ErrorMessage"] = "Power state of " + system.Name + " set to " + ManagedSystem.PowerStateNames[code] };
    }
}
