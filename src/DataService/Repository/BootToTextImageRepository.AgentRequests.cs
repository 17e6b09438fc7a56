using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Service;
using MelsaNix.Source_Files;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository
{
    public partial class BootToTextImageRepository
    {
        /// <summary>
        /// Sets the system to boot from the image at url with its console redirected to text: the
        /// agent connects the image to a USB redirection, enables a text redirection and makes USB
        /// the next boot device.
        /// </summary>
        public async Task<ContinueTextRedirectionResponse> GetContinueTextRedirection(string url, string systemName, string mode, int target_id, string username, int eventId)
        {
            var reply = JObject.Parse(await utilitiesRepository.GetvalidJSON(username, 0, systemName, Global.continuetextredirection, string.Empty, 0, null, string.Empty, url));
            Global.CheckHostError(reply, systemName);
            return reply.ToObject<ContinueTextRedirectionResponse>()!;
        }

        /// <summary>
        /// Runs a boot configuration function of the system through the agent: its keyboard and
        /// mouse technique ("KeyboardMouseTechnique"), the administrator's
        /// ("AdminKeyboardMouseTechnique") or the functions enabled ("Functionenable").
        /// </summary>
        public BootConfigDetails BootconfigInvoke(IDBSelector context, int target_id, string systemName, string username, string function)
        {
            var reply = JObject.Parse(utilitiesRepository.GetvalidJSON(username, 0, systemName, Global.bootconfiginvoke, function, 0).GetAwaiter().GetResult());
            Global.CheckHostError(reply, systemName);
            return reply.ToObject<BootConfigDetails>()!;
        }
    }
}
