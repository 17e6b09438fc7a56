namespace MelsaNix.Source_Files
{
    public partial class Global
    {
        /// <summary>
        /// A system's management controller, reached at the system's own name ({0}) on the agent's
        /// port, followed by the request mode.
        /// </summary>
        public const string ManagementControllerUrl = "http://{0}:8080/ilo/";
    }
}
