using System.Net;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IUtilitiesRepository
    {
        /// <summary>
        /// RestRequestAsync for the named user's request.
        /// </summary>
        public Task<string> RestRequestAsync(HttpWebRequest request, string command, string username);
    }
}
