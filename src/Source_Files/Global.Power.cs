namespace MelsaNix.Source_Files
{
    public partial class Global
    {
        public const string applypowerstate = "applypowerstate";

        /// <summary>The activity log source of the actions a user starts.</summary>
        public const string logsource = "User Interface";
    }
}
