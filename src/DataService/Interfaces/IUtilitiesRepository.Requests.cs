using System.Net;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IUtilitiesRepository
    {
        /// <summary>
        /// RestRequestAsync for the named user's request, in an event and a restricted mode or none.
        /// </summary>
        public Task<string> RestRequestAsync(HttpWebRequest request, string command, string username, int eventId = 0, string mode = "");
    }
}
