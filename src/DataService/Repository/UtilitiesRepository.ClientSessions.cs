using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.Tables;
using MelsaNix.Source_Files;
using System.Collections.Concurrent;

namespace MelsaNix.DataService.Repository
{
    public partial class UtilitiesRepository
    {
        /// <summary>
        /// The last resource each client session showed, per system ("session|ip").
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> clientResources = new();

        /// <summary>
        /// Returns "refresh" when the same resource is asked for twice in a row by one session from
        /// one address; otherwise it returns the resource, which becomes the new last one.
        /// </summary>
        public Task<string> updateClientResources(string session_id, string resource, string ip)
        {
            string key = session_id + "|" + ip;
            string last = clientResources.GetValueOrDefault(key, "");
            clientResources[key] = resource;
            return Task.FromResult(last == resource ? "refresh" : resource);
        }

        public bool IsAlreadyAuthenticated(string ip, string session_id)
        {
            using var contexts = new DbContextFactory();
            // A session id that is not an integer is never authenticated, and the database is not
            // queried for it.
            return int.TryParse(session_id, out int id)
                && contexts.GetContext(Global.SelectedDatabase).Set<tblValidsessions>().Any(s => s.session_id == id && s.request_from == ip);
        }
    }
}
