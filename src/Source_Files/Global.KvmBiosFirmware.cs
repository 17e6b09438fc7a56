namespace MelsaNix.Source_Files
{
    public partial class Global
    {
        // Agent command names and actions of KVM redirection, boot to BIOS and firmware.
        public const string kvmredirectionaction = "kvmredirectionaction";
        public const string startoskvm = "startoskvm";
        public const string ipinterface = "ipinterface";
        public const string applysoftwareupgrade = "applysoftwareupgrade";

        /// <summary>
        /// The token of a firmware request that RestGet_API_for_data_UsingMachinename's data replaces.
        /// </summary>
        public const string SubData_Place_Holder = "{SubData}";
    }
}
