/*
 * Describes one USB redirection: its connection mode, element name, enabled and requested states,
 * instance number and redirection name. Alternatively it holds only an outcome as status and
 * message.
 */
namespace MelsaNix.Models
{
    public class USBRedirectionMember
    {
        /// <summary>
        /// A member that carries only an outcome (status and message).
        /// </summary>
        public USBRedirectionMember()
        {
        }

        /// <summary>
        /// Fills the six descriptive properties and leaves status and message null.
        /// </summary>
        public USBRedirectionMember(string? connectionMode,
                                    string? elementName,
                                    string? enabledState,
                                    int instanceNumber,
                                    string? redirectionName,
                                    string? requestedState)
        {
            ConnectionMode = connectionMode;
            ElementName = elementName;
            EnabledState = enabledState;
            InstanceNumber = instanceNumber;
            RedirectionName = redirectionName;
            RequestedState = requestedState;
        }

        public string? ConnectionMode { get; set; }

        public string? ElementName { get; set; }

        public string? EnabledState { get; set; }

        /// <summary>
        /// Nullable, unlike other members' instance numbers, so one built by the parameterless
        /// constructor has no instance number instead of 0.
        /// </summary>
        public int? InstanceNumber { get; set; }

        public string? RedirectionName { get; set; }

        public string? RequestedState { get; set; }

        public string? status { get; set; }

        public string? message { get; set; }

    }
}
