namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Sends commands to the management controller of one system and gives back its reply text.
    /// The mode says how the controller reads the command: "C" for a read ("Attribute:...") or a
    /// JSON document of settings, "cpqlocfg" for a scripted "set ..." command.
    /// </summary>
    public class IloRESTAPI
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly string systemName;

        public IloRESTAPI(string systemName)
        {
            this.systemName = systemName;
        }

        public async Task<string> RunIloRequest(string command, string mode)
        {
            using var reply = await client.PostAsync(string.Format(Global.ManagementControllerUrl, systemName) + mode, new StringContent(command));
            return await reply.Content.ReadAsStringAsync();
        }
    }
}
