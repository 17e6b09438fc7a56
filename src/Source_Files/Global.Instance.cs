using MelsaNix.Helper;

namespace MelsaNix.Source_Files
{
    public partial class Global
    {
        /// <summary>
        /// The client id whose key (made once per process) encrypts the user ids and payloads of
        /// the signed-in users.
        /// </summary>
        public string GetActiveTokenKey() => "ActiveToken";

        public string Decrypt(string cipherText, string key) => AesEncryptionService.DecryptString(key, cipherText);

        /// <summary>
        /// The service that gives the log entries of the systems: the management agent.
        /// </summary>
        public Task<string> GetUriInfo() => Task.FromResult(AgentUrl);
    }
}
