using MelsaNix.Models;

namespace MelsaNix.DataService.Repository
{
    // Interface members that nothing calls: the fewest lines that let the class implement it.
    public partial class UtilitiesRepository
    {
        /// <summary>
        /// Every member here throws NotImplementedException. Each needs a real body before any
        /// route or caller uses it.
        /// </summary>
        public Task<List<AuthenticatedUser>?> GetAuthenticationDetails() => throw new NotImplementedException();
        public Task<ValidCredential?> Getvalidcredentials(string systemName, int target_id, string selectedradioitem = "") => throw new NotImplementedException();
        public Task<ValidCredential?> GetvalidADcredentials(string systemName, int target_id, string selectedradioitem = "") => throw new NotImplementedException();
        public string Epoch2String(string TS) => throw new NotImplementedException();
        public Task<bool> RebootSystem(string systemName) => throw new NotImplementedException();
        public Task<string> GetWebRequestAsync(string url) => throw new NotImplementedException();
        public string ShowHTMLHelpTopic(string page, string anchor, string url, string hostname) => throw new NotImplementedException();
        public Task<string> RunExternalProcess(string arguments) => throw new NotImplementedException();
    }
}
