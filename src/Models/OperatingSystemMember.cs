/*
 * One operating system member: its enabled, requested and transitioning states, the states it may
 * be asked for, and its type, name and instance number.
 */
namespace MelsaNix.Models
{
    public class OperatingSystemMember
    {

        public string? _odata_id { get; set; }

        public string? odatatype { get; set; }

        public List<string>? AvailableRequestedStates { get; set; }

        public string? EnabledState { get; set; }

        public int InstanceNumber { get; set; }

        public string? Name { get; set; }

        public string? OSType { get; set; }

        public string? RequestedState { get; set; }

        public string? TransitioningToState { get; set; }

    }
}
